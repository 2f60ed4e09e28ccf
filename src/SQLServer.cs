/*
 * Wraps ADO.NET access to SQL Server behind one reusable SqlCommand per instance. Stored
 * procedures or text queries run on a connection that each call opens and closes. Callers add
 * typed parameters to the shared command, then call an execute method. Parameters stay on the
 * command across calls until ClearParameters or RemoveParameter removes them. Most failures are
 * caught, their message stored in ExceptionMessage, and signalled by -1 or null. A second path
 * builds a buffer of T-SQL text from EXEC statements, inline literal arguments and raw queries;
 * executeTransaction runs it in one transaction and then empties it.
 */
using System;
using System.Collections.Generic;

//Database Related import
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace WcfTalvaZa
{
    /// <summary>
    /// Each instance owns one SqlCommand and one batch buffer, so every call made on the same
    /// instance shares both.
    /// </summary>
    public class SQLServer
    {
        /// <summary>
        /// Shared by every execute method. Each call overwrites CommandType, CommandText,
        /// Connection and CommandTimeout but leaves Parameters as they are, so parameters added for
        /// one call are sent again on the next unless cleared. Being public, it can also be given
        /// parameters directly.
        /// </summary>
        public SqlCommand oComm = new SqlCommand();
        /// <summary>
        /// Text built by addSPInTransaction, addQueryInTransaction and addParameterInTransaction.
        /// Argument literals end with a ", " that the next append or executeTransaction strips.
        /// </summary>
        private string queryForTransaction = "";
        /// <summary>
        /// appSettings key whose value is the name of the connectionStrings entry that the
        /// parameterless constructor uses, not the connection string itself.
        /// </summary>
        private const string DATABASE_CONNECTION_CONFIG_KEY = "DatabaseConnection";
        /// <summary>
        /// appSettings key holding the command timeout in seconds.
        /// </summary>
        private const string DATABASE_COMMAND_TIMEOUT = "CommandTimeout";

        /// <summary>
        /// Connection string for every connection the execute methods and GetNextFieldId open;
        /// CheckConnection and CheckSqlUser take their own instead.
        /// </summary>
        private string szConnectStr;
        /// <summary>
        /// Message of the latest caught exception. A later successful call does not reset it, so it
        /// describes the current state only right after a call signalled failure.
        /// </summary>
        private string _excMessage = "";

        private List<Object> _returnValues;
        /// <summary>
        /// Output-parameter values from the last successful executeNonQuery. The same list object
        /// is cleared and refilled, so a reference kept by a caller sees later results.
        /// </summary>
        public List<Object> ReturnValues
        {
            get
            {
                if (_returnValues == null)
                {
                    _returnValues = new List<object>();
                }
                return _returnValues;
            }
        }

        public string ExceptionMessage
        {
            get
            {
                return _excMessage;
            }
        }

        /// <summary>
        /// Seconds applied to oComm.CommandTimeout before each execution. It stays 0 when no
        /// timeout is configured, which ADO.NET treats as no time limit.
        /// </summary>
        private int DB_COMMAND_TIMEOUT;

        public SQLServer()
        {
            // Two lookups: the appSettings value names a connectionStrings entry. If that entry is
            // missing the indexer yields null and reading ConnectionString throws, so construction
            // fails here.
            szConnectStr = ConfigurationManager.ConnectionStrings[ConfigurationManager.AppSettings[DATABASE_CONNECTION_CONFIG_KEY]].ConnectionString;
            
            //CommandTimeout
            String strTimeout = System.Configuration.ConfigurationManager.AppSettings[DATABASE_COMMAND_TIMEOUT];
            // A missing or empty setting keeps the timeout at 0; a non-numeric value makes
            // Int32.Parse throw out of the constructor.
            if (String.IsNullOrEmpty(strTimeout)) { /* not timeout in config file */ }
            else { this.DB_COMMAND_TIMEOUT = Int32.Parse(strTimeout); }

            oComm.Parameters.Clear();
        }

        /// <summary>
        /// Uses the given connection string as is; only the timeout still comes from configuration,
        /// with the same parsing rules as the parameterless constructor.
        /// </summary>
        public SQLServer(String strConn)
        {
            szConnectStr = strConn;

            //CommandTimeout
            String strTimeout = System.Configuration.ConfigurationManager.AppSettings[DATABASE_COMMAND_TIMEOUT];
            if (String.IsNullOrEmpty(strTimeout)) { /* not timeout in config file */ }
            else { this.DB_COMMAND_TIMEOUT = Int32.Parse(strTimeout); }

            oComm.Parameters.Clear();
        }

        /// <summary>
        /// Takes both values from the caller and reads nothing from configuration; a timeout of 0
        /// means no limit.
        /// </summary>
        public SQLServer(String strConn, int timeout)
        {
            this.szConnectStr = strConn;
            this.DB_COMMAND_TIMEOUT = timeout;
            oComm.Parameters.Clear();
        }

        /// <summary>
        /// Disposes the shared command when the object is finalized. Connections are never held
        /// between calls, so the command is the only resource kept by the instance.
        /// </summary>
        ~SQLServer()
        {
            oComm.Dispose();
        }




        // -------------------- Functions ------------------------------------------------
        public void Release()
        {
            // Disposes the shared command at once instead of waiting for the finalizer, which
            // disposes it again later.
            oComm.Dispose();
        }

        /// <summary>
        /// Runs szStoredProcedure with whatever parameters are on oComm and returns
        /// ExecuteNonQuery's affected-row count. ADO.NET reports -1 when the procedure returns no
        /// counts, such as under SET NOCOUNT ON, which is the same value used here for failure.
        /// </summary>
        public int executeNonQuery(string szStoredProcedure)
        {
            // A new connection for each call; the finally block closes and disposes it whether
            // execution succeeds or not.
            SqlConnection DBConn = new SqlConnection();

            try
            {
                DBConn.ConnectionString = szConnectStr;
                oComm.CommandType = CommandType.StoredProcedure;
                oComm.CommandText = szStoredProcedure;
                oComm.Connection = DBConn;
                oComm.CommandTimeout = this.DB_COMMAND_TIMEOUT;
                DBConn.Open();

                int retVal = oComm.ExecuteNonQuery();

                // Store Procedure OUTPUT values
                ReturnValues.Clear();
                // Only parameters whose Direction is Output are copied. InputOutput and
                // ReturnValue values stay readable only on oComm.Parameters. Order follows the
                // order parameters were added, e.g. outputs @a then @b give @a's value at index 0.
                foreach (SqlParameter parameter in oComm.Parameters)
                {
                    if (parameter.Direction == ParameterDirection.Output)
                    {
                        ReturnValues.Add(parameter.Value);
                    }
                }

                return retVal;
            }
            
            catch (Exception exc)
            {
                // ReturnValues is cleared only after a successful execution, so on failure it
                // still holds the previous call's values.
                _excMessage = exc.Message;
                return -1;
            }
            finally
            {
                DBConn.Close();
                DBConn.Dispose();
            }            
        }

        /// <summary>
        /// Runs a stored procedure and converts the first cell of the first row to int. With no
        /// rows ExecuteScalar yields null and Convert.ToInt32 gives 0. A DBNull or non-numeric cell
        /// throws inside the try, so the method returns -1.
        /// </summary>
        public int executeScalar(string szStoredProcedure)
        {
            SqlConnection DBConn = new SqlConnection();

            try
            {
                DBConn.ConnectionString = szConnectStr;
                oComm.CommandType = CommandType.StoredProcedure;
                oComm.CommandText = szStoredProcedure;
                oComm.Connection = DBConn;
                DBConn.Open();
                // Setting CommandTimeout after Open still takes effect, since the value is read
                // when the command executes.
                oComm.CommandTimeout = this.DB_COMMAND_TIMEOUT;

                int retVal = Convert.ToInt32(oComm.ExecuteScalar());

                return retVal;
            }
            
            catch (Exception exc)
            {
                _excMessage = exc.Message;
                return -1;
            }
            finally
            {
                DBConn.Close();
                DBConn.Dispose();
            }            
        }

        /// <summary>
        /// Same as executeScalar but runs szQuery as T-SQL text. Any parameters still on oComm are
        /// sent with it, so the text can refer to them by name.
        /// </summary>
        public int executeScalarQuery(string szQuery)
        {
            SqlConnection DBConn = new SqlConnection();

            try
            {
                DBConn.ConnectionString = szConnectStr;
                oComm.CommandType = CommandType.Text;
                oComm.CommandText = szQuery;
                oComm.Connection = DBConn;
                DBConn.Open();
                oComm.CommandTimeout = this.DB_COMMAND_TIMEOUT;

                int retVal = Convert.ToInt32(oComm.ExecuteScalar());

                return retVal;
            }
            
            catch (Exception exc)
            {
                _excMessage = exc.Message;
                return -1;
            }
            finally
            {
                DBConn.Close();
                DBConn.Dispose();
            }            
        }

        /// <summary>
        /// Text counterpart of executeNonQuery: returns the affected-row count or -1, and does not
        /// copy output parameters into ReturnValues.
        /// </summary>
        public int executeNoQuery(string szQuery)
        {
            SqlConnection DBConn = new SqlConnection();

            try
            {
                DBConn.ConnectionString = szConnectStr;
                oComm.CommandType = CommandType.Text;
                oComm.CommandText = szQuery;
                oComm.Connection = DBConn;
                DBConn.Open();
                oComm.CommandTimeout = this.DB_COMMAND_TIMEOUT;

                int retVal = oComm.ExecuteNonQuery();

                return retVal;

            }

            catch (Exception exc)
            {
                _excMessage = exc.Message;
                return -1;
            }
            finally
            {
                DBConn.Close();
                DBConn.Dispose();
            }            
        }

        /// <summary>
        /// Returns ExecuteScalar's value without conversion. The result is DBNull.Value for a SQL
        /// NULL cell, and null both when no row comes back and on failure, so null alone does not
        /// tell those apart.
        /// </summary>
        public Object executeNonIntegerScalar(string szStoredProcedure)
        {
            SqlConnection DBConn = new SqlConnection();

            try
            {
                DBConn.ConnectionString = szConnectStr;
                oComm.CommandType = CommandType.StoredProcedure;
                oComm.CommandText = szStoredProcedure;
                oComm.Connection = DBConn;
                DBConn.Open();
                oComm.CommandTimeout = this.DB_COMMAND_TIMEOUT;

                return oComm.ExecuteScalar();
            }
            catch (Exception exc)
            {
                _excMessage = exc.Message;
                return null;
            }
            finally
            {
                DBConn.Close();
                DBConn.Dispose();
            }            
        }

        /// <summary>
        /// Runs a stored procedure through a SqlDataAdapter and returns only the first result set;
        /// any further result sets are filled into the DataSet and dropped.
        /// </summary>
        public DataTable executeDataTable(string szStoredProcedure)
        {
            SqlDataAdapter oSqlDataAdapter = new SqlDataAdapter();
            SqlConnection DBConn = new SqlConnection();
            DataSet oDataSet = new DataSet();

            try
            {

                DBConn.ConnectionString = szConnectStr;
                oComm.CommandType = CommandType.StoredProcedure;
                oComm.CommandText = szStoredProcedure;
                oComm.Connection = DBConn;
                oComm.CommandTimeout = this.DB_COMMAND_TIMEOUT;

                oSqlDataAdapter.SelectCommand = oComm;
                DBConn.Open();
                // Fill finds the connection already open and leaves it open, so the finally block
                // is what closes it.
                oSqlDataAdapter.Fill(oDataSet);
            }
            catch (Exception exc)
            {
                _excMessage = exc.Message;
                return null;
            }
            finally
            {
                oSqlDataAdapter.Dispose();
                DBConn.Close();
                DBConn.Dispose();
            }
            // Reached only when Fill succeeded. If the procedure produced no result set the
            // DataSet has no tables, and Tables[0] throws here, outside the try, so that exception
            // reaches the caller instead of becoming null.
            return (oDataSet.Tables[0]);
        }

        /// <summary>
        /// Text-query counterpart of executeDataTable, with the same first-table rule and the same
        /// carry-over of parameters left on oComm.
        /// </summary>
        public DataTable executeDataTableFromQuery(string sQuery)
        {
            SqlDataAdapter oSqlDataAdapter = new SqlDataAdapter();
            SqlConnection DBConn = new SqlConnection();
            DataSet oDataSet = new DataSet();

            try
            {
                DBConn.ConnectionString = szConnectStr;
                oComm.CommandType = CommandType.Text;
                oComm.CommandText = sQuery;
                oComm.Connection = DBConn;
                oComm.CommandTimeout = this.DB_COMMAND_TIMEOUT;

                oSqlDataAdapter.SelectCommand = oComm;
                DBConn.Open();
                oSqlDataAdapter.Fill(oDataSet);
            }
            catch (Exception exc)
            {
                _excMessage = exc.Message;
                return null;
            }
            finally
            {
                oSqlDataAdapter.Dispose();
                DBConn.Close();
                DBConn.Dispose();
            }
            return (oDataSet.Tables[0]);
        }

        /// <summary>
        /// Names for SQL Server types that selectParameterType maps one to one onto SqlDbType;
        /// addParameterInTransaction also reads the value to choose date and string literal forms.
        /// </summary>
        public enum SqlDataType
        {
            BigInt,
            Binary,
            Bit,
            Char,
            DateTime,
            Decimal,
            Float,
            Image,
            Int,
            Money,
            NChar,
            NText,
            NVarChar,
            Real,
            SmallDateTime,
            SmallInt,
            SmallMoney,
            Structured,
            Text,
            Timestamp,
            TinyInt,
            UniqueIdentifier,
            VarBinary,
            VarChar,
            Variant
        }

        /// <summary>
        /// Converted to ADO.NET's ParameterDirection by selectParameterDirection.
        /// </summary>
        public enum SqlParameterDirection
        {
            Input,
            InputOutput,
            Output,
            ReturnValue
        }

        /// <summary>
        /// Adds a parameter with an explicit Size; createParameter applies any size of 0 or more.
        /// </summary>
        public void addParameter(string szParameterName, SqlDataType parameterType, int nSize, SqlParameterDirection parameterDirection, Object oValue)
        {
            createParameter(szParameterName, parameterType, nSize, parameterDirection, oValue);
        }

        /// <summary>
        /// Passes -1 as the size, which createParameter reads as leaving Size at its default.
        /// </summary>
        public void addParameter(string szParameterName, SqlDataType parameterType, SqlParameterDirection parameterDirection, Object oValue)
        {
            createParameter(szParameterName, parameterType, -1, parameterDirection, oValue);
        }

        /// <summary>
        /// Appends raw T-SQL on its own lines. A trailing ", " left by the last
        /// addParameterInTransaction is cut first, so the EXEC before it does not end in a comma.
        /// </summary>
        public void addQueryInTransaction(string sQuery)
        {
            if (queryForTransaction.EndsWith(", "))
            {
                queryForTransaction = queryForTransaction.Remove(queryForTransaction.Length - 2);
            }

            queryForTransaction = queryForTransaction + "\n" + sQuery + "\n";
        }

        /// <summary>
        /// Starts a new EXEC in the buffer; arguments follow through addParameterInTransaction.
        /// E.g. addSPInTransaction("p"), then 5 and the string it's, give "\n\nEXEC p 5, 'it''s',
        /// ", which executeTransaction trims to "\n\nEXEC p 5, 'it''s'".
        /// </summary>
        public void addSPInTransaction(string spName)
        {
            if (queryForTransaction.EndsWith(", "))
            {
                queryForTransaction = queryForTransaction.Remove(queryForTransaction.Length - 2);
            }

            queryForTransaction = queryForTransaction + "\n\nEXEC " + spName + " " ;
        }

        /// <summary>
        /// Returns a value as a T-SQL literal for the caller to splice into query text, without
        /// touching the buffer. Booleans become bare 1 or 0, null and DBNull become NULL, text is
        /// single-quoted with inner quotes doubled, and numbers are unquoted.
        /// </summary>
        public string addParameterInQuery(Object oValue)
        {
            string parameter = "";

            // GetTypeCode(null) returns TypeCode.Empty, so a null value reaches the Empty case
            // instead of failing on GetType.
            switch (System.Type.GetTypeCode(oValue == null ? null : oValue.GetType()))
            {
                case TypeCode.Boolean:
                        parameter = (Convert.ToBoolean(oValue) == true) ? "1" : "0";
                    break;

                case TypeCode.Byte:
                        parameter = Convert.ToByte(oValue).ToString();
                    break;

                case TypeCode.Char:
                        parameter = "'" + Convert.ToChar(oValue).ToString().Replace("'", "''") + "'";
                    break;

                case TypeCode.DateTime:
                    {
                        // Builds 'yyyyMMdd HH:mm:ss.fff' by hand, a form SQL Server reads the same
                        // under any language setting. Parts under 10 get a leading zero and
                        // milliseconds are padded to three digits, e.g. month 3, hour 7 and
                        // millisecond 45 give 03, 07 and 045. The year is written unpadded.
                        DateTime value = Convert.ToDateTime(oValue);
                        parameter = "'" + value.Year;
                        parameter += (value.Month.ToString().Length == 1) ? ("0" + value.Month.ToString()) : value.Month.ToString();
                        parameter += (value.Day.ToString().Length == 1) ? ("0" + value.Day.ToString()) : value.Day.ToString();
                        parameter += " ";
                        parameter += (value.Hour.ToString().Length == 1) ? ("0" + value.Hour.ToString()) : value.Hour.ToString();
                        parameter += ":";
                        parameter += (value.Minute.ToString().Length == 1) ? ("0" + value.Minute.ToString()) : value.Minute.ToString();
                        parameter += ":";
                        parameter += (value.Second.ToString().Length == 1) ? ("0" + value.Second.ToString()) : value.Second.ToString();
                        parameter += ".";
                        parameter += (value.Millisecond.ToString().Length == 1) ? ("00" + value.Millisecond.ToString()) : ((value.Millisecond.ToString().Length == 2) ? ("0" + value.Millisecond.ToString()) : value.Millisecond.ToString());
                        parameter += "'";
                        break;
                    }

                case TypeCode.DBNull:
                    parameter = "NULL";
                    break;

                case TypeCode.Decimal:
                        // ToString follows the current culture, so a comma decimal separator is
                        // turned into the dot T-SQL expects, e.g. 1,5 becomes 1.5.
                        parameter = Convert.ToDecimal(oValue).ToString().Replace(',', '.');
                    break;

                case TypeCode.Double:
                        parameter = Convert.ToDouble(oValue).ToString().Replace(',', '.');
                    break;

                case TypeCode.Empty:
                    parameter = "NULL";
                    break;

                case TypeCode.Int16:
                        parameter = Convert.ToInt16(oValue).ToString();
                    break;

                case TypeCode.Int32:
                        parameter = Convert.ToInt32(oValue).ToString();
                    break;

                case TypeCode.Int64:
                        parameter = Convert.ToInt64(oValue).ToString();
                    break;

                case TypeCode.SByte:
                        parameter = Convert.ToSByte(oValue).ToString();
                    break;

                case TypeCode.Single:
                        parameter = Convert.ToSingle(oValue).ToString().Replace(',', '.');
                    break;

                case TypeCode.String:
                        parameter = "'" + Convert.ToString(oValue).Replace("'", "''") + "'";
                    break;

                case TypeCode.UInt16:
                        parameter = Convert.ToUInt16(oValue).ToString();
                    break;

                case TypeCode.UInt32:
                        parameter = Convert.ToUInt32(oValue).ToString();
                    break;

                case TypeCode.UInt64:
                        parameter = Convert.ToUInt64(oValue).ToString();
                    break;

                default:
                        // Any other type, such as Guid or TimeSpan, is written as its ToString
                        // text in single quotes with inner quotes doubled.
                        parameter = "'" + oValue.ToString().Replace("'", "''") + "'";
                    break;
            }

            return parameter;
        }

        /**
         * Add parameter to Store Procedure in transaction.
         * @param SqlDataType Type of parameter (sql db type)
         * @param Object oValue Value of parameter
         */
        public void addParameterInTransaction(SqlDataType parameterType, Object oValue)
        {
            // Appends one positional argument literal to the current EXEC. Unlike
            // addParameterInQuery, Booleans are quoted as '1' or '0', strings declared NVarChar
            // get the N prefix, and DateTime values follow parameterType.
            string parameter = "";
            switch (System.Type.GetTypeCode(oValue == null ? null : oValue.GetType()))
            {
                case TypeCode.Boolean:
                    parameter = "'" + ((Convert.ToBoolean(oValue) == true) ? "1" : "0") + "'";
                    break;

                case TypeCode.Byte:
                    parameter = Convert.ToByte(oValue).ToString();
                    break;

                case TypeCode.Char:
                    parameter = "'" + Convert.ToChar(oValue).ToString().Replace("'", "''") + "'";
                    break;

                case TypeCode.DateTime:
                    {
                        // Only DateTime and SmallDateTime produce a literal; with any other
                        // declared type parameter stays empty and only ", " is appended.
                        if (parameterType == SqlDataType.DateTime)
                        {
                            DateTime value = Convert.ToDateTime(oValue);
                            parameter = "'" + value.Year;
                            parameter += (value.Month.ToString().Length == 1) ? ("0" + value.Month.ToString()) : value.Month.ToString();
                            parameter += (value.Day.ToString().Length == 1) ? ("0" + value.Day.ToString()) : value.Day.ToString();
                            parameter += " ";
                            parameter += (value.Hour.ToString().Length == 1) ? ("0" + value.Hour.ToString()) : value.Hour.ToString();
                            parameter += ":";
                            parameter += (value.Minute.ToString().Length == 1) ? ("0" + value.Minute.ToString()) : value.Minute.ToString();
                            parameter += ":";
                            parameter += (value.Second.ToString().Length == 1) ? ("0" + value.Second.ToString()) : value.Second.ToString();
                            parameter += ".";
                            parameter += (value.Millisecond.ToString().Length == 1) ? ("00" + value.Millisecond.ToString()) : ((value.Millisecond.ToString().Length == 2) ? ("0" + value.Millisecond.ToString()) : value.Millisecond.ToString());
                            parameter += "'";
                        }
                        else if (parameterType == SqlDataType.SmallDateTime)
                        {
                            // SmallDateTime writes only the date as 'yyyyMMdd', so the time of day
                            // is dropped.
                            DateTime value = Convert.ToDateTime(oValue);
                            parameter = "'" + value.Year;
                            parameter += (value.Month.ToString().Length == 1) ? ("0" + value.Month.ToString()) : value.Month.ToString();
                            parameter += (value.Day.ToString().Length == 1) ? ("0" + value.Day.ToString()) : value.Day.ToString();
                            parameter += "'";
                        }
                        break;
                    }

                case TypeCode.DBNull:
                    parameter = "NULL";
                    break;

                case TypeCode.Decimal:
                    parameter = Convert.ToDecimal(oValue).ToString().Replace(',', '.');
                    break;

                case TypeCode.Double:
                    parameter = Convert.ToDouble(oValue).ToString().Replace(',', '.');
                    break;

                case TypeCode.Empty:
                    parameter = "NULL";
                    break;

                case TypeCode.Int16:
                    parameter = Convert.ToInt16(oValue).ToString();
                    break;

                case TypeCode.Int32:
                    parameter = Convert.ToInt32(oValue).ToString();
                    break;

                case TypeCode.Int64:
                    parameter = Convert.ToInt64(oValue).ToString();
                    break;

                case TypeCode.SByte:
                    parameter = Convert.ToSByte(oValue).ToString();
                    break;

                case TypeCode.Single:
                    parameter = Convert.ToSingle(oValue).ToString().Replace(',', '.');
                    break;

                case TypeCode.String:
                    if (parameterType == SqlDataType.NVarChar)
                    {
                        // The N prefix makes the literal nvarchar; without it the literal is
                        // varchar and characters outside the database code page can be lost.
                        parameter = "N'" + Convert.ToString(oValue).Replace("'", "''") + "'";
                    }
                    else
                    {
                        parameter = "'" + Convert.ToString(oValue).Replace("'", "''") + "'";
                    }
                    
                    break;

                case TypeCode.UInt16:
                    parameter = Convert.ToUInt16(oValue).ToString();
                    break;

                case TypeCode.UInt32:
                    parameter = Convert.ToUInt32(oValue).ToString();
                    break;

                case TypeCode.UInt64:
                    parameter = Convert.ToUInt64(oValue).ToString();
                    break;

                default:
                    parameter = "'" + oValue.ToString().Replace("'", "''") + "'";
                    break;
            }

            // The comma is written even after the last argument; the next append or
            // executeTransaction removes it.
            queryForTransaction = queryForTransaction + parameter + ", ";
        }

        /**
         * Add parameter to Store Procedure in transaction.
         * @param SqlDataType Type of parameter (sql db type)
         * @param Object oValue Value of parameter
         * @param string parameterName Name of the parameter
         */
        public void addParameterInTransaction(SqlDataType parameterType, Object oValue, string parameterName)
        {
            // Same literals as the positional overload, but each is prefixed with parameterName
            // and " = ". The name is used as given, so it must carry its '@', e.g. @Id = 5. With a
            // declared date type other than the two handled, only the name and " = " are written.
            string parameter = parameterName + " = ";
            switch (System.Type.GetTypeCode(oValue == null ? null : oValue.GetType()))
            {
                case TypeCode.Boolean:
                    parameter = parameter + "'" + ((Convert.ToBoolean(oValue) == true) ? "1" : "0") + "'";
                    break;

                case TypeCode.Byte:
                    parameter += Convert.ToByte(oValue).ToString();
                    break;

                case TypeCode.Char:
                    parameter = parameter + "'" + Convert.ToChar(oValue).ToString().Replace("'", "''") + "'";
                    break;

                case TypeCode.DateTime:
                    {
                        if (parameterType == SqlDataType.DateTime)
                        {
                            DateTime value = Convert.ToDateTime(oValue);
                            parameter = parameter + "'" + value.Year;
                            parameter += (value.Month.ToString().Length == 1) ? ("0" + value.Month.ToString()) : value.Month.ToString();
                            parameter += (value.Day.ToString().Length == 1) ? ("0" + value.Day.ToString()) : value.Day.ToString();
                            parameter += " ";
                            parameter += (value.Hour.ToString().Length == 1) ? ("0" + value.Hour.ToString()) : value.Hour.ToString();
                            parameter += ":";
                            parameter += (value.Minute.ToString().Length == 1) ? ("0" + value.Minute.ToString()) : value.Minute.ToString();
                            parameter += ":";
                            parameter += (value.Second.ToString().Length == 1) ? ("0" + value.Second.ToString()) : value.Second.ToString();
                            parameter += ".";
                            parameter += (value.Millisecond.ToString().Length == 1) ? ("00" + value.Millisecond.ToString()) : ((value.Millisecond.ToString().Length == 2) ? ("0" + value.Millisecond.ToString()) : value.Millisecond.ToString());
                            parameter += "'";
                        }
                        else if (parameterType == SqlDataType.SmallDateTime)
                        {
                            DateTime value = Convert.ToDateTime(oValue);
                            parameter = parameter + "'" + value.Year;
                            parameter += (value.Month.ToString().Length == 1) ? ("0" + value.Month.ToString()) : value.Month.ToString();
                            parameter += (value.Day.ToString().Length == 1) ? ("0" + value.Day.ToString()) : value.Day.ToString();
                            parameter += "'";
                        }
                        break;
                    }

                case TypeCode.DBNull:
                    parameter += "NULL";
                    break;

                case TypeCode.Decimal:
                    parameter += Convert.ToDecimal(oValue).ToString().Replace(',', '.');
                    break;

                case TypeCode.Double:
                    parameter += Convert.ToDouble(oValue).ToString().Replace(',', '.');
                    break;

                case TypeCode.Empty:
                    parameter += "NULL";
                    break;

                case TypeCode.Int16:
                    parameter += Convert.ToInt16(oValue).ToString();
                    break;

                case TypeCode.Int32:
                    parameter += Convert.ToInt32(oValue).ToString();
                    break;

                case TypeCode.Int64:
                    parameter += Convert.ToInt64(oValue).ToString();
                    break;

                case TypeCode.SByte:
                    parameter += Convert.ToSByte(oValue).ToString();
                    break;

                case TypeCode.Single:
                    parameter += Convert.ToSingle(oValue).ToString().Replace(',', '.');
                    break;

                case TypeCode.String:
                    if (parameterType == SqlDataType.NVarChar)
                    {
                        parameter = parameter + "N'" + Convert.ToString(oValue).Replace("'", "''") + "'";
                    }
                    else
                    {
                        parameter = parameter + "'" + Convert.ToString(oValue).Replace("'", "''") + "'";
                    }

                    break;

                case TypeCode.UInt16:
                    parameter += Convert.ToUInt16(oValue).ToString();
                    break;

                case TypeCode.UInt32:
                    parameter += Convert.ToUInt32(oValue).ToString();
                    break;

                case TypeCode.UInt64:
                    parameter += Convert.ToUInt64(oValue).ToString();
                    break;

                default:
                    parameter = parameter + "'" + oValue.ToString().Replace("'", "''") + "'";
                    break;
            }

            queryForTransaction = queryForTransaction + parameter + ", ";
        }

        /**
         * Execute store procedure in transaction with ReadCommitted isolation.
         */
        public int executeTransaction()
        {
            return this.executeTransaction(IsolationLevel.ReadCommitted);
        }
        /**
         * Execute store procedure in transaction.
         * @param IsolationLevel transactionIsolationLevel
         */
        public int executeTransaction(IsolationLevel transactionIsolationLevel)
        {
            // Runs the whole buffer as one text command inside a transaction at the given
            // isolation level, so its statements commit together or roll back together.
            SqlConnection DBConn = new SqlConnection();
            int ret = 0;

            DBConn.ConnectionString = this.szConnectStr;

            try
            {
                DBConn.Open();
            }
            catch (Exception exc)
            {
                // Returning here skips the block that empties the buffer, so the same batch runs
                // again on the next call.
                DBConn.Close();
                this._excMessage = exc.Message;
                return -1;
            }

            // An exception from BeginTransaction is not caught in this method and reaches the
            // caller.
            SqlTransaction trans = DBConn.BeginTransaction(transactionIsolationLevel);

            try
            {
                // Strips the ", " after the last argument so the final EXEC is well formed.
                if (queryForTransaction.EndsWith(", "))
                {
                    queryForTransaction = queryForTransaction.Remove(queryForTransaction.Length - 2);
                }

                oComm.CommandType = CommandType.Text;
                // Any parameters still on oComm are sent with the batch too, so the text may
                // reference them by name.
                oComm.CommandText = queryForTransaction;
                oComm.Connection = DBConn;
                oComm.Transaction = trans;
                oComm.CommandTimeout = this.DB_COMMAND_TIMEOUT;
                ret = oComm.ExecuteNonQuery();
                trans.Commit();

                // ExecuteNonQuery returns the total rows affected, or -1 when no counts come back.
                // Mapping 0 and -1 to 1 keeps every success positive and distinct from the -1
                // failure code.
                if (ret <= 0)
                {
                    ret = 1;
                }
            }
            catch (Exception exc)
            {
                // Undoes every statement in the batch; -1 is returned regardless of what ret held.
                trans.Rollback();
                this._excMessage = exc.Message;
                return -1;
            }
            finally
            {
                // Emptied after commit and after rollback alike, so a failed batch must be rebuilt
                // before it can be retried.
                queryForTransaction = "";
                if (trans != null)
                {
                    trans.Dispose();
                }
                DBConn.Close();
                DBConn.Dispose();
            }

            return ret;
        }

        // ------------------ Private Functions ------------------------------------------

        private void createParameter(string szParameterName, SqlDataType parameterType, int nSize, SqlParameterDirection parameterDirection, Object oValue)
        {
            // Instantiate new parameter
            SqlParameter parameter = new SqlParameter();

            // Set parameter name
            parameter.ParameterName = szParameterName;

            // Set parameter data type
            parameter.SqlDbType = selectParameterType(parameterType);

            // Set direction of parameter
            parameter.Direction = selectParameterDirection(parameterDirection);

            // Set Size if assigned
            if (nSize > -1)
            {
                // Applied only for nSize of 0 or more; the -1 passed by the four-argument
                // addParameter leaves Size at ADO.NET's default.
                parameter.Size = nSize;
            }

            parameter.IsNullable = true;

            // Each case converts the value to its own CLR type; SqlClient converts it to the
            // SqlDbType set above when the command runs.
            switch (System.Type.GetTypeCode(oValue == null ? null : oValue.GetType()))
            {
                case TypeCode.Boolean:
                    parameter.Value = Convert.ToBoolean(oValue);
                    break;

                case TypeCode.Byte:
                    parameter.Value = Convert.ToByte(oValue);
                    break;

                case TypeCode.Char:
                    parameter.Value = Convert.ToChar(oValue);
                    break;

                case TypeCode.DateTime:
                    parameter.Value = Convert.ToDateTime(oValue);
                    break;

                case TypeCode.DBNull:
                    parameter.Value = Convert.DBNull;
                    break;

                case TypeCode.Decimal:
                    parameter.Value = Convert.ToDecimal(oValue);
                    break;

                case TypeCode.Double:
                    parameter.Value = Convert.ToDouble(oValue);
                    break;

                case TypeCode.Empty:
                    // A null oValue leaves Value null, which SqlClient does not send as SQL NULL.
                    // The procedure sees the parameter as not supplied and uses its default, so
                    // DBNull.Value must be passed for a real NULL.
                    parameter.Value = null;
                    break;

                case TypeCode.Int16:
                    parameter.Value = Convert.ToInt16(oValue);
                    break;

                case TypeCode.Int32:
                    parameter.Value = Convert.ToInt32(oValue);
                    break;

                case TypeCode.Int64:
                    parameter.Value = Convert.ToInt64(oValue);
                    break;

                case TypeCode.SByte:
                    parameter.Value = Convert.ToSByte(oValue);
                    break;

                case TypeCode.Single:
                    parameter.Value = Convert.ToSingle(oValue);
                    break;

                case TypeCode.String:
                    parameter.Value = Convert.ToString(oValue);
                    break;

                case TypeCode.UInt16:
                    parameter.Value = Convert.ToUInt16(oValue);
                    break;

                case TypeCode.UInt32:
                    parameter.Value = Convert.ToUInt32(oValue);
                    break;

                case TypeCode.UInt64:
                    parameter.Value = Convert.ToUInt64(oValue);
                    break;

                case TypeCode.Object:
                    // Object-typed values such as byte[], Guid or a DataTable for a Structured
                    // parameter are passed through unchanged.
                    parameter.Value = oValue;
                    break;

                default:
                    parameter.Value = oValue;
                    break;
            }

            // Added to the shared command, where it stays for every later execute until
            // ClearParameters or RemoveParameter takes it off.
            oComm.Parameters.Add(parameter);
        }

        public void ClearParameters()
        {
            // Needed between unrelated calls so one call's parameters are not sent with the next.
            oComm.Parameters.Clear();
        }
        public void RemoveParameter(string ParamName)
        {
            // Removes by ParameterName, so the name must match the one given to addParameter,
            // including its '@'.
            oComm.Parameters.RemoveAt(ParamName);
        }

        /// <summary>
        /// One-to-one mapping from SqlDataType to SqlDbType; a value outside the enum falls back to
        /// BigInt.
        /// </summary>
        private SqlDbType selectParameterType(SqlDataType parameterType)
        {
            SqlDbType parameter;

            switch (parameterType)
            {
                case SqlDataType.BigInt:
                    parameter = SqlDbType.BigInt;
                    break;

                case SqlDataType.Binary:
                    parameter = SqlDbType.Binary;
                    break;

                case SqlDataType.Bit:
                    parameter = SqlDbType.Bit;
                    break;

                case SqlDataType.Char:
                    parameter = SqlDbType.Char;
                    break;

                case SqlDataType.DateTime:
                    parameter = SqlDbType.DateTime;
                    break;

                case SqlDataType.Decimal:
                    parameter = SqlDbType.Decimal;
                    break;

                case SqlDataType.Float:
                    parameter = SqlDbType.Float;
                    break;

                case SqlDataType.Image:
                    parameter = SqlDbType.Image;
                    break;

                case SqlDataType.Int:
                    parameter = SqlDbType.Int;
                    break;

                case SqlDataType.Money:
                    parameter = SqlDbType.Money;
                    break;

                case SqlDataType.NChar:
                    parameter = SqlDbType.NChar;
                    break;

                case SqlDataType.NText:
                    parameter = SqlDbType.NText;
                    break;

                case SqlDataType.NVarChar:
                    parameter = SqlDbType.NVarChar;
                    break;

                case SqlDataType.Real:
                    parameter = SqlDbType.Real;
                    break;

                case SqlDataType.SmallDateTime:
                    parameter = SqlDbType.SmallDateTime;
                    break;

                case SqlDataType.SmallInt:
                    parameter = SqlDbType.SmallInt;
                    break;

                case SqlDataType.SmallMoney:
                    parameter = SqlDbType.SmallMoney;
                    break;

                case SqlDataType.Text:
                    parameter = SqlDbType.Text;
                    break;

                case SqlDataType.Timestamp:
                    parameter = SqlDbType.Timestamp;
                    break;

                case SqlDataType.TinyInt:
                    parameter = SqlDbType.TinyInt;
                    break;

                case SqlDataType.UniqueIdentifier:
                    parameter = SqlDbType.UniqueIdentifier;
                    break;

                case SqlDataType.VarBinary:
                    parameter = SqlDbType.VarBinary;
                    break;

                case SqlDataType.VarChar:
                    parameter = SqlDbType.VarChar;
                    break;

                case SqlDataType.Variant:
                    parameter = SqlDbType.Variant;
                    break;

                case SqlDataType.Structured:
                    parameter = SqlDbType.Structured;
                    break;

                default:
                    parameter = SqlDbType.BigInt;
                    break;
            }

            return parameter;
        }

        /// <summary>
        /// One-to-one mapping onto ParameterDirection; a value outside the enum falls back to
        /// Input.
        /// </summary>
        private ParameterDirection selectParameterDirection(SqlParameterDirection parameterDirection)
        {
            ParameterDirection parameter;

            switch (parameterDirection)
            {
                case SqlParameterDirection.Input:
                    parameter = ParameterDirection.Input;
                    break;

                case SqlParameterDirection.InputOutput:
                    parameter = ParameterDirection.InputOutput;
                    break;

                case SqlParameterDirection.Output:
                    parameter = ParameterDirection.Output;
                    break;

                case SqlParameterDirection.ReturnValue:
                    parameter = ParameterDirection.ReturnValue;
                    break;
                default:
                    parameter = ParameterDirection.Input;
                    break;
            }

            return parameter;
        }

        /// <summary>
        /// Returns MAX(FieldName) + 1 from TableName on its own connection and command, independent
        /// of oComm and its parameters.
        /// </summary>
        public int GetNextFieldId(string TableName, string FieldName)
        {
            SqlConnection objConn = new SqlConnection(this.szConnectStr);
            try
            {
                objConn.Open();
            }
            catch (System.Data.SqlClient.SqlException sqlExc)
            {
                objConn.Close();
                this._excMessage = sqlExc.Message;
                return -1;
            }
            catch (Exception exc)
            {
                objConn.Close();
                this._excMessage = exc.Message;
                return -1;
            }

            // Names travel as parameters and are checked against sys.columns, and the dynamic
            // SELECT uses only names found there, each wrapped in QUOTENAME. OBJECT_ID resolves
            // TableName, which may carry a schema, and PARSENAME(@FieldName, 1) keeps the last
            // part of a dotted column name. If no column matches, @sql stays NULL and RAISERROR at
            // severity 16 makes ExecuteReader throw, which becomes -1 below.
            string sQuery =
                "DECLARE @sql nvarchar(max); " +
                "SELECT @sql = N'Select MAX(' + QUOTENAME(c.name) + N') + 1 As NextId From ' + QUOTENAME(OBJECT_SCHEMA_NAME(c.object_id)) + N'.' + QUOTENAME(OBJECT_NAME(c.object_id)) " +
                "FROM sys.columns c WHERE c.object_id = OBJECT_ID(@TableName) AND c.name = PARSENAME(@FieldName, 1); " +
                "IF @sql IS NULL RAISERROR(N'Invalid object or column name.', 16, 1) " +
                "ELSE EXEC sp_executesql @sql;";

            SqlCommand objCmd = new SqlCommand(sQuery);
            // A null name is sent as DBNull, so the lookup matches nothing and the call also ends
            // in -1.
            objCmd.Parameters.AddWithValue("@TableName", (object)TableName ?? DBNull.Value);
            objCmd.Parameters.AddWithValue("@FieldName", (object)FieldName ?? DBNull.Value);
            objCmd.Connection = objConn;
            SqlDataReader dr;
            try
            {
                dr = objCmd.ExecuteReader();
            }
            catch (System.Data.SqlClient.SqlException sqlExc)
            {
                objConn.Close();
                this._excMessage = sqlExc.Message;
                return -1;
            }
            catch (Exception exc)
            {
                objConn.Close();
                this._excMessage = exc.Message;
                return -1;
            }

            // For an empty table MAX is NULL, so NULL + 1 is NULL and the cell reads back as
            // DBNull with empty ToString text; the method then returns 1 as the first id.
            // Otherwise a largest value of 41 returns 42.
            if (!dr.Read() || dr == null || dr["NextId"].ToString() == "")
            {
                try { dr.Close(); }
                catch { }
                objConn.Close();
                return 1;
            }
            else
            {
                try
                {
                    // A value above Int32.MaxValue, which a bigint column can hold, makes
                    // Convert.ToInt32 throw. There is no catch here, only the finally that closes
                    // the connection, so that exception reaches the caller.
                    int nNextId = Convert.ToInt32(dr["NextId"].ToString());
                    return nNextId;
                }
                finally
                {
                    objConn.Close();
                }
            }

        }

        /// <summary>
        /// Writes a DateTime as {DT 'YYYY-MM-DD HH:NN:SS'} with every part after the year padded to
        /// two digits and no fractional seconds.
        /// </summary>
        public string Data2ODBC(DateTime oDate)
        {
            try
            {
                string sMask, sDay, sMonth, sHour, sMinute, sSecond;

                // NN marks minutes so it cannot clash with MM for month. Placeholders are replaced
                // in order, and digits already written cannot match a later one, e.g. hour 9 and
                // minute 5 become 09:05.
                sMask = "{DT 'YYYY-MM-DD HH:NN:SS'}";

                sMask = sMask.Replace("YYYY", oDate.Year.ToString());

                sMonth = oDate.Month.ToString();
                if (sMonth.Length == 1) { sMonth = "0" + sMonth; }
                sMask = sMask.Replace("MM", sMonth);

                sDay = oDate.Day.ToString();
                if (sDay.Length == 1) { sDay = "0" + sDay; }
                sMask = sMask.Replace("DD", sDay);

                sHour = oDate.Hour.ToString();
                if (sHour.Length == 1) { sHour = "0" + sHour; }
                sMask = sMask.Replace("HH", sHour);

                sMinute = oDate.Minute.ToString();
                if (sMinute.Length == 1) { sMinute = "0" + sMinute; }
                sMask = sMask.Replace("NN", sMinute);

                sSecond = oDate.Second.ToString();
                if (sSecond.Length == 1) { sSecond = "0" + sSecond; }
                sMask = sMask.Replace("SS", sSecond);

                return sMask;

            }
            catch
            {
                // Any exception while formatting yields an empty string.
                return "";
            }
        }

        /// <summary>
        /// Check the ConnectionString
        /// </summary>
        /// <param name="ConnectionString">string</param>
        /// <returns>bool</returns>
        public bool CheckConnection(string ConnectionString)
        {
            SqlConnection sqlCheckConnection = new SqlConnection();
            // Setting ConnectionString is outside the try, so a malformed string throws to the
            // caller. Only failures to open, such as an unreachable server or rejected
            // credentials, give false.
            sqlCheckConnection.ConnectionString = ConnectionString;
            try
            {
                sqlCheckConnection.Open();
            }
            catch
            {
                sqlCheckConnection.Dispose();
                return false;
            }
            // The connection is opened only as a test and is closed at once.
            sqlCheckConnection.Close();
            sqlCheckConnection.Dispose();
            return true;
        }


        /// <summary>
        /// Check if a sql user is available in the SQL Server with password
        /// </summary>
        /// <param name="ConnectionString">string</param>
        /// <param name="UserName">string</param>
        /// <param name="UserPwd">string</param>
        /// <returns>bool</returns>
        public bool CheckSqlUser(string ConnectionString, string UserName, string UserPwd)
        {
            // Parses ConnectionString, so a malformed one throws here. User ID and Password are
            // then replaced or added and the result is tested by CheckConnection. With Integrated
            // Security enabled, SqlClient ignores these two values.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionString);

            builder.UserID = UserName;
            builder.Password = UserPwd;
            return CheckConnection(builder.ConnectionString);
        }
    }
}
