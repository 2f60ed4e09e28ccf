/*
 * Builds SQL Server connection strings by putting a given login and password, and optionally a
 * server and database, onto a base connection string.
 */
using AutoMapper;
using System.Data.SqlClient;
using System.Web;

namespace WcfTalvaZa {
    public class SiteConnectionStrings
    {
        public string Users_DBCnnStr;
        public string System_Tables;

        public static string GetSiteConnectionStringsByUser(string ConnectionString, string UserName, string UserPwd)
        {
            // Parses the base string, so its other keywords carry over into the returned string.
            SqlConnectionStringBuilder CnnString = new SqlConnectionStringBuilder(ConnectionString);

            CnnString.UserID = UserName;
            CnnString.Password = UserPwd;

            return CnnString.ConnectionString;
        }

        public static string GetSiteConnectionStrings(string ConnectionString,string Server,string DBName,string UserName, string UserPwd)
        {
            SqlConnectionStringBuilder CnnString = new SqlConnectionStringBuilder(ConnectionString);

            CnnString.UserID = UserName;
            CnnString.Password = UserPwd;
            // Unlike the method above, this one also replaces the server and database, so only the
            // base string's other settings are reused.
            CnnString.DataSource = Server;
            CnnString.InitialCatalog = DBName;
            return CnnString.ConnectionString;
        }
    }
}
