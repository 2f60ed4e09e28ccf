/*
 * Tests of the data-access helpers as their callers use them, with the settings of App.config,
 * against the SQL Server stand-in and the database that scripts/test.sh starts and seeds.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WcfTalvaZa.Tests
{
    public class DatabaseGatewayTests
    {
        /// <summary>
        /// Builds a typed input parameter with size 0, the form the gateway tests below use for
        /// typed inputs.
        /// </summary>
        private static Parameter Input(string name, object value, DbType type)
        {
            return new Parameter(name, value, type, 0, ParameterDirection.Input);
        }

        [Fact]
        public void QueryForDataTable_loads_the_rows()
        {
            // The seeded Restaurant table is expected to hold exactly two rows, with Da Marco
            // first when ordered by RESTAURANT_ID.
            DataTable table = new DatabaseGateway().QueryForDataTable("SELECT TITLE, HIGHLIGHTS FROM Restaurant ORDER BY RESTAURANT_ID");
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Da Marco", table.Rows[0]["TITLE"]);
        }

        [Fact]
        public void StoredProcedureForDataTable_passes_the_parameters()
        {
            DatabaseGateway gateway = new DatabaseGateway();
            gateway.Parameters.Add(Input("@p_restaurant", 1, DbType.Int32));
            DataTable menu = gateway.StoredProcedureForDataTable("GetRestaurantMenu");
            Assert.Equal(3, menu.Rows.Count);
            Assert.Equal("Carbonara", menu.Rows[0]["PIATTO"]);
            // The bit column is expected to come back as a boolean, with the third menu row stored
            // inactive.
            Assert.Equal(false, menu.Rows[2]["IsActive"]);
        }

        [Fact]
        public void ExecuteStoredProcedure_and_ExecuteNoQuery_write_and_scalars_read_back()
        {
            // Signing up first gives this test its own user id, so its favourite and phone writes
            // touch no seeded user.
            int userId = (int)Service.SignUp("Quinto")["UserId"];
            DatabaseGateway gateway = new DatabaseGateway();
            gateway.Parameters.Add(Input("@p_user", userId, DbType.Int32));
            gateway.Parameters.Add(Input("@p_restaurant", 2, DbType.Int32));
            gateway.ExecuteStoredProcedure("AddToFavourites");
            // Removing index 1 drops @p_restaurant and keeps @p_user as the only parameter for
            // GetFavourites; the expected 2 matches the restaurant just added.
            gateway.Parameters.RemoveAt(1);
            Assert.Equal(2, gateway.ExecuteStoredProcedureScalar("GetFavourites"));

            // Assigning a new list replaces all parameters at once, and the same @id then serves
            // both the UPDATE and the read-back.
            gateway.Parameters = new List<Parameter> { Input("@id", userId, DbType.Int32), Input("@phone", "0039 555", DbType.String) };
            gateway.ExecuteNoQuery("UPDATE Users SET PHONE = @phone WHERE USER_ID = @id");
            Assert.Equal("0039 555", gateway.ExecuteScalar("SELECT PHONE FROM Users WHERE USER_ID = @id"));
            // The same phone must come back when the id is passed through the two-argument
            // Parameter, which gives no DbType.
            gateway.Parameters = new List<Parameter> { new Parameter("@id", userId) };
            Assert.Equal("0039 555", gateway.ExecuteScalar("SELECT PHONE FROM Users WHERE USER_ID = @id"));
        }

        [Fact]
        public void DatabaseConnection_hands_out_commands_on_the_configured_connection()
        {
            using (DatabaseConnection connection = new DatabaseConnection())
            {
                // The connection is expected to be open as soon as it is constructed, before any
                // command is made; the using block disposes it afterwards.
                Assert.Equal(ConnectionState.Open, connection.UnderlyingConnection.State);
                IDbCommand command = connection.CreateCommandFor("SELECT NAME FROM Users WHERE USER_ID = 1");
                Assert.Equal("Marco", command.ExecuteScalar());
            }
        }
    }

    public class SQLServerTests
    {
        private static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString; }
        }

        [Fact]
        public void executeNonQuery_returns_the_output_parameters()
        {
            // A new email on each run means the first call creates the user and the second finds
            // the address already taken.
            string email = Guid.NewGuid().ToString("N") + "@helper.example";
            Func<List<object>> createUser = () =>
            {
                SQLServer sql = new SQLServer();
                foreach (string name in new[] { "@Country", "@Description", "@Name", "@Password", "@Phone" })
                {
                    sql.addParameter(name, SQLServer.SqlDataType.VarChar, SQLServer.SqlParameterDirection.Input, "x");
                }
                sql.addParameter("@Email", SQLServer.SqlDataType.NVarChar, 200, SQLServer.SqlParameterDirection.Input, email);
                sql.addParameter("@Created", SQLServer.SqlDataType.Bit, SQLServer.SqlParameterDirection.Output, false);
                sql.addParameter("@EmailAlreadyUsed", SQLServer.SqlDataType.Bit, SQLServer.SqlParameterDirection.Output, false);
                sql.executeNonQuery("CreateUser");
                Assert.Equal("", sql.ExceptionMessage);
                // ReturnValues is expected to hold the output parameters in the order they were
                // added: @Created, then @EmailAlreadyUsed.
                return sql.ReturnValues;
            };
            Assert.Equal(new object[] { true, false }, createUser());
            Assert.Equal(new object[] { false, true }, createUser());
        }

        [Fact]
        public void scalars_and_tables_come_from_procedures_and_queries()
        {
            SQLServer sql = new SQLServer();
            sql.addParameter("@p_restaurant", SQLServer.SqlDataType.Int, SQLServer.SqlParameterDirection.Input, 1);
            // One addParameter serves both the scalar call and the table call, so the parameter is
            // expected to stay in place between executions until ClearParameters.
            Assert.Equal(1, sql.executeScalar("GetRestaurantMenu"));
            Assert.Equal(3, sql.executeDataTable("GetRestaurantMenu").Rows.Count);

            sql.ClearParameters();
            sql.addParameter("@p_email", SQLServer.SqlDataType.VarChar, SQLServer.SqlParameterDirection.Input, "marco@trattoria.example");
            Assert.Equal(1, sql.executeNonIntegerScalar("RecoverPassword"));

            sql.ClearParameters();
            // With no parameters left, plain SQL text runs, and count(*) must come back as the int
            // 2, the number of seeded restaurants.
            Assert.Equal(2, sql.executeScalarQuery("SELECT count(*) FROM Restaurant"));
            Assert.Equal("Pizza Roma", sql.executeDataTableFromQuery("SELECT TITLE FROM Restaurant WHERE HIGHLIGHTS = '3'").Rows[0][0]);
            Assert.Equal(1, sql.executeNoQuery("UPDATE Restaurant SET SEARCHTEXT = 'pizza' WHERE RESTAURANT_ID = 2"));

            // These parameters are added to the list left empty by ClearParameters above. The null
            // value must come back as DBNull.Value and the bytes unchanged.
            sql.addParameter("@bytes", SQLServer.SqlDataType.VarBinary, SQLServer.SqlParameterDirection.Input, new byte[] { 1, 2, 3 });
            sql.addParameter("@none", SQLServer.SqlDataType.VarChar, SQLServer.SqlParameterDirection.Input, null);
            DataRow row = sql.executeDataTableFromQuery("SELECT @bytes, @none").Rows[0];
            Assert.Equal(new byte[] { 1, 2, 3 }, row[0]);
            Assert.Equal(DBNull.Value, row[1]);
        }

        [Fact]
        public void a_failing_statement_returns_minus_one_or_null_with_the_message()
        {
            // This constructor takes the connection string and a timeout of 30. Each failing call
            // below returns -1 or null instead of throwing, and leaves the error text in
            // ExceptionMessage.
            SQLServer sql = new SQLServer(ConnectionString, 30);
            Assert.Equal(-1, sql.executeNonQuery("NoSuchProcedure"));
            // The object names are matched in lower case, as the database reports them.
            Assert.Contains("nosuchprocedure", sql.ExceptionMessage);
            Assert.Equal(-1, sql.executeScalarQuery("SELECT * FROM NoSuchTable"));
            Assert.Contains("nosuchtable", sql.ExceptionMessage);
            Assert.Null(sql.executeDataTableFromQuery("SELECT * FROM NoSuchTable"));
            Assert.Null(sql.executeNonIntegerScalar("NoSuchProcedure"));
        }

        private static int Favourites(int userId)
        {
            return new SQLServer().executeScalarQuery("SELECT count(*) FROM Favourites WHERE USER_ID = " + userId);
        }

        [Fact]
        public void executeTransaction_commits_all_statements()
        {
            JObject user = Service.SignUp("Rita");
            int userId = (int)user["UserId"];
            string email = (string)user["Email"];
            SQLServer sql = new SQLServer(ConnectionString);
            sql.addSPInTransaction("AddToFavourites");
            sql.addParameterInTransaction(SQLServer.SqlDataType.Int, userId);
            sql.addParameterInTransaction(SQLServer.SqlDataType.Int, 1);
            sql.addSPInTransaction("AddToFavourites");
            sql.addParameterInTransaction(SQLServer.SqlDataType.Int, userId, "@p_user");
            sql.addParameterInTransaction(SQLServer.SqlDataType.Int, 2, "@p_restaurant");
            // The transaction mixes procedures with positional parameters, procedures with named
            // parameters and plain queries; each addParameterInTransaction call follows the
            // addSPInTransaction it belongs to.
            sql.addQueryInTransaction("UPDATE Users SET LAST_LOGIN = 'oggi' WHERE USER_ID = " + userId);
            sql.addSPInTransaction("UpdateUser");
            foreach (object value in new object[] { null, "x", email, "Rita", null, userId })
            {
                sql.addParameterInTransaction(SQLServer.SqlDataType.VarChar, value);
            }
            sql.addSPInTransaction("RemoveFavourite");
            sql.addParameterInTransaction(SQLServer.SqlDataType.Int, userId, "@p_user");
            // A null @p_restaurant must remove nothing, since the assert below still counts both
            // favourites.
            sql.addParameterInTransaction(SQLServer.SqlDataType.Int, null, "@p_restaurant");
            // ExceptionMessage is the assert's failure text, so a failing transaction shows the
            // database error.
            Assert.True(sql.executeTransaction() > 0, sql.ExceptionMessage);
            Assert.Equal(2, Favourites(userId));
            // The nulls given to UpdateUser are expected to leave COUNTRY and PHONE null for this
            // user.
            Assert.Equal(1, sql.executeScalarQuery("SELECT count(*) FROM Users WHERE USER_ID = " + userId + " AND COUNTRY IS NULL AND PHONE IS NULL"));
        }

        [Fact]
        public void executeTransaction_leaves_nothing_behind_when_a_statement_fails()
        {
            int userId = (int)Service.SignUp("Saro")["UserId"];
            SQLServer sql = new SQLServer();
            sql.addSPInTransaction("AddToFavourites");
            sql.addParameterInTransaction(SQLServer.SqlDataType.Int, userId);
            sql.addParameterInTransaction(SQLServer.SqlDataType.Int, 1);
            sql.addSPInTransaction("AddToFavourites");
            sql.addParameterInTransaction(SQLServer.SqlDataType.Int, userId);
            // Restaurant 999 breaks the foreign key, so the whole transaction must fail; the count
            // of 0 below shows the first insert was rolled back too.
            sql.addParameterInTransaction(SQLServer.SqlDataType.Int, 999);
            Assert.Equal(-1, sql.executeTransaction());
            Assert.Contains("favourites_restaurant_id_fkey", sql.ExceptionMessage);
            Assert.Equal(0, Favourites(userId));
        }

        [Fact]
        public void executeTransaction_runs_queries_that_no_semicolon_separates()
        {
            int userId = (int)Service.SignUp("Tina")["UserId"];
            string where = " WHERE USER_ID = " + userId;
            SQLServer sql = new SQLServer(ConnectionString);
            // The two queries end without ';' and must still run as separate statements in one
            // transaction.
            sql.addQueryInTransaction("UPDATE Users SET NAME = NAME + ' T'" + where);
            sql.addQueryInTransaction("UPDATE Users SET LAST_LOGIN = 'ieri'" + where);
            Assert.True(sql.executeTransaction() > 0, sql.ExceptionMessage);
            Assert.Equal(1, sql.executeScalarQuery("SELECT count(*) FROM Users" + where + " AND NAME = 'Tina T' AND LAST_LOGIN = 'ieri'"));
            // Only this query may run now. Had the first two been kept after the commit, NAME
            // would become 'Tina T T' and the count below would be 0.
            sql.addQueryInTransaction("UPDATE Users SET LAST_LOGIN = 'oggi'" + where);
            Assert.True(sql.executeTransaction() > 0, sql.ExceptionMessage);
            Assert.Equal(1, sql.executeScalarQuery("SELECT count(*) FROM Users" + where + " AND NAME = 'Tina T' AND LAST_LOGIN = 'oggi'"));

            SQLServer failing = new SQLServer(ConnectionString);
            failing.addQueryInTransaction("UPDATE Users SET NAME = 'Tina U'" + where);
            // Inserting the seeded email again breaks users_email_key, so the name change queued
            // before it must be rolled back, and the count of 'Tina U' rows stays 0.
            failing.addQueryInTransaction("INSERT INTO Users (EMAIL, PASSWORD) VALUES ('marco@trattoria.example', 'x')");
            Assert.Equal(-1, failing.executeTransaction());
            Assert.Contains("users_email_key", failing.ExceptionMessage);
            Assert.Equal(0, sql.executeScalarQuery("SELECT count(*) FROM Users" + where + " AND NAME = 'Tina U'"));
        }

        [Fact]
        public void GetNextFieldId_gives_the_next_id_or_minus_one_for_an_unknown_column()
        {
            SQLServer sql = new SQLServer(ConnectionString);
            int last = sql.executeScalarQuery("SELECT max(USER_ID) FROM Users");
            // GetNextFieldId is expected to give the current maximum plus one; for example, 8 when
            // the largest USER_ID is 7.
            Assert.Equal(last + 1, sql.GetNextFieldId("Users", "USER_ID"));
            Assert.Equal(-1, sql.GetNextFieldId("Users", "NO_SUCH_COLUMN"));
            // An unknown column gives -1 and leaves this fixed text in ExceptionMessage.
            Assert.Contains("Invalid object or column name.", sql.ExceptionMessage);
        }

        [Fact]
        public void connection_and_login_checks_tell_good_from_bad()
        {
            SQLServer sql = new SQLServer();
            Assert.True(sql.CheckConnection(ConnectionString));
            // The right password for login talvaza passes and a wrong one fails.
            Assert.True(sql.CheckSqlUser(ConnectionString, "talvaza", "talvaza"));
            Assert.False(sql.CheckSqlUser(ConnectionString, "talvaza", "wrong"));
            // Connection strings built from the configured one must connect only with a known user
            // and an existing database.
            Assert.True(sql.CheckConnection(SiteConnectionStrings.GetSiteConnectionStringsByUser(ConnectionString, "talvaza", "talvaza")));
            Assert.False(sql.CheckConnection(SiteConnectionStrings.GetSiteConnectionStringsByUser(ConnectionString, "nobody", "talvaza")));
            Assert.True(sql.CheckConnection(SiteConnectionStrings.GetSiteConnectionStrings(ConnectionString, "127.0.0.1,1433", "talvaza", "talvaza", "talvaza")));
            Assert.False(sql.CheckConnection(SiteConnectionStrings.GetSiteConnectionStrings(ConnectionString, "127.0.0.1,1433", "nodb", "talvaza", "talvaza")));
        }

        [Fact]
        public void values_are_formatted_as_sql_literals()
        {
            SQLServer sql = new SQLServer();
            // A single quote inside the value is doubled and the whole value quoted; true becomes
            // 1, and both DBNull.Value and null become NULL.
            Assert.Equal("'O''Hara'", sql.addParameterInQuery("O'Hara"));
            Assert.Equal("1", sql.addParameterInQuery(true));
            // Dates become 'yyyyMMdd HH:mm:ss.fff' literals, so 40 milliseconds shows as .040.
            Assert.Equal("'20240105 09:03:07.040'", sql.addParameterInQuery(new DateTime(2024, 1, 5, 9, 3, 7, 40)));
            Assert.Equal("NULL", sql.addParameterInQuery(DBNull.Value));
            Assert.Equal("NULL", sql.addParameterInQuery(null));
            Assert.Equal("2.5", sql.addParameterInQuery(2.5m));
            // Data2ODBC writes the ODBC escape form, without milliseconds.
            Assert.Equal("{DT '2024-01-05 09:03:07'}", sql.Data2ODBC(new DateTime(2024, 1, 5, 9, 3, 7)));
            // Casting the literal back through the database must give the same DateTime,
            // milliseconds included.
            Assert.Equal(new DateTime(2024, 1, 5, 9, 3, 7, 40),
                sql.executeDataTableFromQuery("SELECT CAST(" + sql.addParameterInQuery(new DateTime(2024, 1, 5, 9, 3, 7, 40)) + " AS timestamp)").Rows[0][0]);
        }
    }
}
