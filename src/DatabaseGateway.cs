/*
 * Runs SQL text and stored procedures through short-lived connections. Each method opens its own
 * DatabaseConnection, builds the command, copies the shared Parameters list onto it, executes it,
 * and disposes everything before returning, so no connection outlives a call. Command timeouts
 * come from the CommandTimeout app setting, which is parsed again on every call.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;

namespace WcfTalvaZa
{
    /// <summary>
    /// Describes one command parameter before it becomes a provider parameter. The two-argument
    /// constructor makes an input parameter with no type, which the provider then infers from the
    /// value; AddParametersToCommand copies the fields as they are and a type only where one is set.
    /// </summary>
    public class Parameter
    {
        public string name;
        public object value;
        public DbType? type;
        public int size;
        public ParameterDirection direction;

        public Parameter(string name, object value)
        {
            this.name = name;
            this.value = value;
            this.direction = ParameterDirection.Input;
        }

        public Parameter(string name, object value, DbType type, int size, ParameterDirection direction)
        {
            this.name = name;
            this.value = value;
            this.type = type;
            this.size = size;
            this.direction = direction;
        }
    }

    public class DatabaseGateway
    {
        const string DATABASE_COMMAND_TIMEOUT = "CommandTimeout";

        /// <summary>
        /// Shared by every call on this gateway. It is not cleared after a command runs, so the
        /// same parameters are applied to later calls until the list is changed or replaced.
        /// </summary>
        private List<Parameter> _parameters = new List<Parameter>();
        public List<Parameter> Parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                _parameters = value;
            }
        }

        /// <summary>
        /// Runs the expression as text, without adding any parameters, and loads all rows into a
        /// new table. DataTable.Load reads the reader to the end, so the table stays usable after
        /// the connection is disposed.
        /// </summary>
        public DataTable QueryForDataTable(string expression)
        {
            using (var connection = new DatabaseConnection())
            {                    
                var table = new DataTable();
                using (var command = connection.CreateCommandFor(expression))
                {
                    command.CommandType = CommandType.Text;
                    // int.Parse throws if the CommandTimeout setting is missing or is not a whole
                    // number, so every method that reads it needs that setting present.
                    command.CommandTimeout = int.Parse(ConfigurationManager.AppSettings[DATABASE_COMMAND_TIMEOUT]);
                    using (var reader = command.ExecuteReader())
                    {
                        table.Load(reader);
                    }

                    return table;
                }
            }
        }

        public DataTable StoredProcedureForDataTable(string storedProcedure)
        {
            using (var connection = new DatabaseConnection())
            {
                var table = new DataTable();
                using (var command = connection.CreateCommandFor(storedProcedure))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = int.Parse(ConfigurationManager.AppSettings[DATABASE_COMMAND_TIMEOUT]);
                    AddParametersToCommand(command);

                    using (var reader = command.ExecuteReader())
                    {
                        table.Load(reader);
                    }

                    return table;
                }
            }
        }

        public void ExecuteStoredProcedure(string storedProcedure)
        {
            using (var connection = new DatabaseConnection())
            {
                using (var command = connection.CreateCommandFor(storedProcedure))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = int.Parse(ConfigurationManager.AppSettings[DATABASE_COMMAND_TIMEOUT]);
                    AddParametersToCommand(command);
                    command.ExecuteNonQuery();
                }
            }
        }

        public void ExecuteNoQuery(string strSql)
        {
            using (var connection = new DatabaseConnection())
            {
                using (var command = connection.CreateCommandFor(strSql))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = int.Parse(ConfigurationManager.AppSettings[DATABASE_COMMAND_TIMEOUT]);

                    AddParametersToCommand(command);

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs text with parameters and returns the first column of the first row, or null when no
        /// row comes back. No timeout is set here, so the provider's default timeout applies.
        /// </summary>
        public object ExecuteScalar(string strSql)
        {
            using (var connection = new DatabaseConnection())
            {
                using (var command = connection.CreateCommandFor(strSql))
                {
                    command.CommandType = CommandType.Text;

                    AddParametersToCommand(command);

                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Works like ExecuteScalar, but runs a stored procedure and uses the configured timeout.
        /// </summary>
        public object ExecuteStoredProcedureScalar(string storedProcedure)
        {
            using (var connection = new DatabaseConnection())
            {
                using (var command = connection.CreateCommandFor(storedProcedure))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = int.Parse(ConfigurationManager.AppSettings[DATABASE_COMMAND_TIMEOUT]);
                    AddParametersToCommand(command);

                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Clears the command's parameters first, so each call starts from the current list only.
        /// It then creates one provider parameter per entry, in list order.
        /// </summary>
        private void AddParametersToCommand(IDbCommand command)
        {
            command.Parameters.Clear();
            IDbDataParameter parameter;
            foreach (Parameter item in _parameters)
            {
                parameter = command.CreateParameter();
                parameter.Value = item.value;
                parameter.ParameterName = item.name;
                parameter.Size = item.size;
                parameter.Direction = item.direction;
                if (item.type.HasValue)
                {
                    parameter.DbType = item.type.Value;
                }
                command.Parameters.Add(parameter);
            }
        }
    }
}
