/*
 * Opens a database connection from configuration and hands out text commands on it. The
 * constructor reads the app setting DatabaseConnection and looks up the connection string entry of
 * that name. It then gets the provider factory from that entry's ProviderName and opens the
 * connection at once, so a missing setting or an unreachable server fails during construction.
 * Dispose closes, disposes and clears the connection, so create instances inside a using block.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace WcfTalvaZa
{
    public class DatabaseConnection : IDatabaseConnection, System.IDisposable
    {
        private const string DATABASE_CONNECTION_CONFIG_KEY = "DatabaseConnection";
        private ConnectionInformation connectionInformation;
        private IDbConnection underlyingConnection;

        public DatabaseConnection()
        {
            InitializeConnectionInformation();
            OpenUnderlyingConnection();
        }

        private void OpenUnderlyingConnection()
        {
            underlyingConnection = connectionInformation.CreateConnection();
            underlyingConnection.Open();
            
        }

        public void Close()
        {
            underlyingConnection.Close();
        }

        private void InitializeConnectionInformation()
        {
            connectionInformation = new ConnectionInformation(
                ConfigurationManager.ConnectionStrings[
                    ConfigurationManager.AppSettings[DATABASE_CONNECTION_CONFIG_KEY]]);
        }

        public void Dispose()
        {
            Close();
            underlyingConnection.Dispose();
            underlyingConnection = null;
        }

        #region IDatabaseConnection Implementation

        /// <summary>
        /// Exposes the open connection so callers can work with it directly. After Dispose it
        /// returns null.
        /// </summary>
        public IDbConnection UnderlyingConnection
        {
            get { return underlyingConnection; }
        }

        /// <summary>
        /// Returns a command bound to this connection and preset to plain text. Callers change the
        /// command type when running stored procedures.
        /// </summary>
        public IDbCommand CreateCommandFor(string dynamicSqlExpression)
        {
            var command = underlyingConnection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = dynamicSqlExpression;
            return command;
        }
        
        #endregion

        /// <summary>
        /// Pairs a connection string entry with its provider factory, so connections are created
        /// for whichever provider the configuration names.
        /// </summary>
        private class ConnectionInformation
        {
            private DbProviderFactory providerFactory;
            private ConnectionStringSettings settings;

            public ConnectionInformation(ConnectionStringSettings settings)
            {
                this.settings = settings;
                providerFactory = DbProviderFactories.GetFactory(settings.ProviderName);
            }

            public IDbConnection CreateConnection()
            {
                var connection = providerFactory.CreateConnection();
                connection.ConnectionString = settings.ConnectionString;

                return connection;
            }
        }
    }
}
