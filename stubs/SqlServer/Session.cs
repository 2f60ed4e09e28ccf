/*
 * Part of the SQL Server stand-in: one client connection. It answers PRELOGIN (no encryption),
 * opens the PostgreSQL connection that LOGIN7 names, then runs SQL batches, RPCs
 * (sp_executesql and procedures by name) and transaction requests on it, and sends each result
 * back as TDS tokens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStub
{
    public class Session
    {
        private const int DONE = 0xFD;
        private const int DONEPROC = 0xFE;
        private const int DONEINPROC = 0xFF;
        private const int DONE_MORE = 0x01;
        private const int DONE_ERROR = 0x02;
        private const int DONE_COUNT = 0x10;
        private const int DONE_ATTN = 0x20;
        private const int CMD_SELECT = 0xC1;

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly string pgHost;
        private readonly string pgPort;
        private int packetSize = 4096;
        private NpgsqlConnection connection;
        private NpgsqlTransaction transaction;
        private long transactionId;

        public Session(TcpClient client, string pgHost, string pgPort)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.pgHost = pgHost;
            this.pgPort = pgPort;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte status;
                byte[] message;
                while ((message = ReadMessage(out type, out status)) != null)
                {
                    // Status bit 0x08 asks for a connection reset; this stub only rolls back an
                    // open transaction, while SQL Server also resets the rest of the session's
                    // state, such as temporary tables and SET options.
                    if ((status & 0x08) != 0 && transaction != null)
                    {
                        transaction.Rollback();
                        transaction = null;
                    }
                    TdsWriter reply = new TdsWriter();
                    bool keepOpen = true;
                    switch (type)
                    {
                        case 0x12: PreLogin(reply); break;
                        case 0x10: keepOpen = Login(new TdsReader(message), reply); break;
                        case 0x01: Batch(new TdsReader(message), reply); break;
                        case 0x03: Rpc(new TdsReader(message), reply); break;
                        case 0x0E: TransactionRequest(new TdsReader(message), reply); break;
                        // Attention is only acknowledged here: each request has run to its end
                        // before the next message is read, so nothing is cancelled, whereas SQL
                        // Server stops the batch that is still running.
                        case 0x06: reply.Done(DONE, DONE_ATTN, 0, 0); break;
                        default: throw new NotSupportedException("TDS packet type " + type);
                    }
                    Send(reply.ToArray());
                    if (!keepOpen)
                    {
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine("stand-in session ended: " + exc.Message);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
                client.Close();
            }
        }

        // -------------------- Packets ------------------------------------------------

        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            status = 0;
            do
            {
                if (!ReadExactly(header, 8))
                {
                    return null;
                }
                type = header[0];
                status = (byte)(status | header[1]);
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(body, body.Length))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private void Send(byte[] data)
        {
            int chunk = packetSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        // -------------------- Login ------------------------------------------------

        private static void PreLogin(TdsWriter reply)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then the terminator.
            byte[][] options = {
                new byte[] { 15, 0, 0x07, 0xD0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0 }
            };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                reply.Byte(i);
                reply.Byte(offset >> 8);
                reply.Byte(offset);
                reply.Byte(0);
                reply.Byte(options[i].Length);
                offset += options[i].Length;
            }
            reply.Byte(0xFF);
            foreach (byte[] option in options)
            {
                reply.Raw(option);
            }
        }

        private bool Login(TdsReader login, TdsWriter reply)
        {
            login.Position = 8;
            int requestedSize = login.Int32();
            string user = LoginField(login, 40, false);
            string password = LoginField(login, 44, true);
            string database = LoginField(login, 68, false);

            // The user name and password are checked by PostgreSQL, not by a SQL Server login, and
            // an empty database name opens the PostgreSQL database named after the user instead of
            // the login's default database as on SQL Server.
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = pgHost;
            builder.Port = int.Parse(pgPort);
            builder.Username = user;
            builder.Password = password;
            builder.Database = string.IsNullOrEmpty(database) ? user : database;
            try
            {
                connection = new NpgsqlConnection(builder.ConnectionString);
                connection.Open();
            }
            catch (Exception exc)
            {
                reply.Message(0xAA, 18456, 14, "Login failed for user '" + user + "'. " + exc.Message);
                reply.Done(DONE, DONE_ERROR, 0, 0);
                return false;
            }

            reply.EnvChange(1, builder.Database, "master");
            reply.EnvChange(7, TdsWriter.Collation, new byte[0]);
            reply.Token(0xAD, w =>
            {
                w.Byte(1);
                w.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                w.BVarchar("SQL Server stand-in");
                w.Raw(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            if (requestedSize >= 512 && requestedSize <= 32767)
            {
                reply.EnvChange(4, requestedSize.ToString(), packetSize.ToString());
                packetSize = requestedSize;
            }
            reply.Done(DONE, 0, 0, 0);
            return true;
        }

        private static string LoginField(TdsReader login, int at, bool password)
        {
            login.Position = at;
            int offset = login.UInt16();
            int length = login.UInt16();
            login.Position = offset;
            byte[] raw = login.Bytes(length * 2);
            if (password)
            {
                for (int i = 0; i < raw.Length; i++)
                {
                    byte b = (byte)(raw[i] ^ 0xA5);
                    raw[i] = (byte)((b << 4) | (b >> 4));
                }
            }
            return Encoding.Unicode.GetString(raw);
        }

        // -------------------- Requests ------------------------------------------------

        private void Batch(TdsReader request, TdsWriter reply)
        {
            request.SkipAllHeaders();
            string text = request.Unicode(request.Remaining / 2);
            RunStatements(Translator.Statements(text), new List<NpgsqlParameter>(), reply, DONE);
            reply.Done(DONE, 0, 0, 0);
        }

        private void Rpc(TdsReader request, TdsWriter reply)
        {
            request.SkipAllHeaders();
            int nameLength = request.UInt16();
            string procedure = nameLength == 0xFFFF ? "#" + request.UInt16() : request.Unicode(nameLength);
            request.UInt16();

            List<string> names = new List<string>();
            List<bool> byRef = new List<bool>();
            List<TdsValue> values = new List<TdsValue>();
            while (!request.AtEnd && request.Peek() != 0x80 && request.Peek() != 0xFF)
            {
                names.Add(request.Unicode(request.Byte()));
                byRef.Add((request.Byte() & 0x01) != 0);
                values.Add(request.TypedValue());
            }

            // Of the numbered procedure IDs only 10, sp_executesql, is recognised; any other ID
            // goes on to RunProcedure as a name such as #13, unlike SQL Server, which runs its
            // built-in procedure for that ID, here sp_prepexec.
            if (procedure == "#10" || procedure.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                List<NpgsqlParameter> parameters = new List<NpgsqlParameter>();
                for (int i = 2; i < values.Count; i++)
                {
                    parameters.Add(Parameter(names[i], values[i]));
                }
                // The second sp_executesql argument, the parameter declaration list, is skipped,
                // so parameters keep the types of their TDS values rather than the declared types
                // SQL Server would use.
                RunStatements(Translator.Statements((string)values[0].Value), parameters, reply, DONEINPROC);
            }
            else
            {
                RunProcedure(procedure, names, byRef, values, reply);
            }
            // The return status sent is always 0, unlike SQL Server, which sends the value the
            // procedure RETURNs.
            reply.Byte(0x79);
            reply.Int32(0);
            reply.Done(DONEPROC, 0, 0, 0);
        }

        /// <summary>
        /// Calls the function of a procedure called by name, with its input parameters as named
        /// arguments; by-reference parameters come back from the columns of the same name.
        /// </summary>
        private void RunProcedure(string procedure, List<string> names, List<bool> byRef, List<TdsValue> values, TdsWriter reply)
        {
            List<string> arguments = new List<string>();
            List<NpgsqlParameter> parameters = new List<NpgsqlParameter>();
            bool hasOutput = false;
            for (int i = 0; i < names.Count; i++)
            {
                if (byRef[i])
                {
                    hasOutput = true;
                    continue;
                }
                string bare = names[i].TrimStart('@');
                arguments.Add(Translator.Quote(bare) + " => @" + bare);
                parameters.Add(Parameter(names[i], values[i]));
            }
            string sql = "SELECT * FROM " + Translator.FunctionName(procedure) + "(" + string.Join(", ", arguments) + ")";
            if (!hasOutput)
            {
                RunStatements(new List<string> { sql }, parameters, reply, DONEINPROC);
                return;
            }

            Dictionary<string, object> outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (NpgsqlCommand command = Command(sql, parameters))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            outputs[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Error(reply, exc, DONEINPROC);
                return;
            }
            reply.Done(DONEINPROC, DONE_MORE, 0, 0);
            for (int i = 0; i < names.Count; i++)
            {
                if (byRef[i])
                {
                    object value;
                    outputs.TryGetValue(names[i].TrimStart('@'), out value);
                    reply.ReturnValue(i, names[i], value);
                }
            }
        }

        /// <summary>
        /// Runs the statements of a batch in turn and writes their result sets; the variables it
        /// DECLAREs join the parameters for the rest of the batch. Stops at the first error.
        /// </summary>
        private bool RunStatements(List<string> statements, List<NpgsqlParameter> parameters, TdsWriter reply, int doneToken)
        {
            int index = 0;
            while (index >= 0 && index < statements.Count)
            {
                index = Run(statements, index, true, parameters, reply, doneToken);
            }
            return index >= 0;
        }

        /// <summary>
        /// Runs the statement at index, or only steps over it when run is false, and returns the
        /// index after it, or -1 after an error. IF runs the statement after it when its condition
        /// holds, else the one after ELSE, if an ELSE follows.
        /// </summary>
        private int Run(List<string> statements, int index, bool run, List<NpgsqlParameter> parameters, TdsWriter reply, int doneToken)
        {
            if (index < 0 || index >= statements.Count)
            {
                return index;
            }
            Match condition = Translator.If.Match(statements[index]);
            try
            {
                if (!condition.Success)
                {
                    return run && !Execute(statements[index], parameters, reply, doneToken) ? -1 : index + 1;
                }
                bool holds = run && (bool)Row("SELECT coalesce((" + condition.Groups[1].Value + "), false)", parameters)[0];
                int next = Run(statements, index + 1, holds, parameters, reply, doneToken);
                if (next >= 0 && next < statements.Count && Translator.Else.IsMatch(statements[next]))
                {
                    next = Run(statements, next + 1, run && !holds, parameters, reply, doneToken);
                }
                return next;
            }
            catch (Exception exc)
            {
                Error(reply, exc, doneToken);
                return -1;
            }
        }

        private bool Execute(string sql, List<NpgsqlParameter> parameters, TdsWriter reply, int doneToken)
        {
            List<string> targets = new List<string>();
            string query = Translator.Assignments(sql, targets);
            string executed = Translator.ExecutedSql(sql);
            Match raise = Translator.RaiseError.Match(sql);
            if (Translator.Declare.IsMatch(sql))
            {
                foreach (Match variable in Translator.Variable.Matches(sql))
                {
                    // Every declared variable starts as null text whatever type the DECLARE names,
                    // whereas SQL Server gives each variable its declared type.
                    parameters.Add(new NpgsqlParameter(variable.Groups[1].Value, NpgsqlDbType.Text) { Value = DBNull.Value });
                }
            }
            else if (query != null)
            {
                // Each row assigns its values in turn; with no row the variables keep theirs.
                using (NpgsqlCommand command = Command(query, parameters))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        for (int i = 0; i < targets.Count; i++)
                        {
                            int at = parameters.FindIndex(p => string.Equals(p.ParameterName, targets[i], StringComparison.OrdinalIgnoreCase));
                            if (at < 0)
                            {
                                throw new InvalidOperationException("Must declare the scalar variable \"@" + targets[i] + "\".");
                            }
                            parameters[at] = reader.IsDBNull(i)
                                ? new NpgsqlParameter(targets[i], parameters[at].NpgsqlDbType) { Value = DBNull.Value }
                                : new NpgsqlParameter(targets[i], reader.GetValue(i));
                        }
                    }
                }
            }
            else if (raise.Success)
            {
                object[] values = Row("SELECT " + raise.Groups[1].Value, parameters);
                int severity = Convert.ToInt32(values[1]);
                reply.Message(severity > 10 ? 0xAA : 0xAB, 50000, severity, Convert.ToString(values[0]));
                reply.Done(doneToken, DONE_MORE | (severity > 10 ? DONE_ERROR : 0), 0, 0);
            }
            else if (executed != null)
            {
                string text = Convert.ToString(Row("SELECT " + executed, parameters)[0]);
                return RunStatements(Translator.Statements(text), new List<NpgsqlParameter>(), reply, doneToken);
            }
            else
            {
                using (NpgsqlCommand command = Command(sql, parameters))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    bool results = false;
                    do
                    {
                        if (reader.FieldCount == 0 || (reader.FieldCount == 1 && reader.GetDataTypeName(0) == "void"))
                        {
                            continue;
                        }
                        int rows = WriteResultSet(reader, reply);
                        reply.Done(doneToken, DONE_MORE | DONE_COUNT, CMD_SELECT, rows);
                        results = true;
                    }
                    while (reader.NextResult());
                    if (!results && reader.RecordsAffected >= 0)
                    {
                        reply.Done(doneToken, DONE_MORE | DONE_COUNT, 0, reader.RecordsAffected);
                    }
                }
            }
            return true;
        }

        private object[] Row(string sql, List<NpgsqlParameter> parameters)
        {
            using (NpgsqlCommand command = Command(sql, parameters))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                reader.Read();
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                return values;
            }
        }

        private static int WriteResultSet(NpgsqlDataReader reader, TdsWriter reply)
        {
            int count = reader.FieldCount;
            string[] names = new string[count];
            ColumnKind[] kinds = new ColumnKind[count];
            int[] scales = new int[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = reader.GetName(i);
                kinds[i] = TdsWriter.KindOf(reader.GetFieldType(i));
            }
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[count];
                for (int i = 0; i < count; i++)
                {
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    // Scales come from the values actually returned, the largest per column, not
                    // from the column definitions as SQL Server sends them, so the same query can
                    // report different scales from one call to the next.
                    scales[i] = Math.Max(scales[i], TdsWriter.ScaleOf(row[i]));
                }
                rows.Add(row);
            }
            reply.ColumnMetadata(names, kinds, scales);
            foreach (object[] row in rows)
            {
                reply.Row(kinds, scales, row);
            }
            return rows.Count;
        }

        private void Error(TdsWriter reply, Exception exc, int doneToken)
        {
            PostgresException pg = exc as PostgresException;
            // Every error goes out as number 50000 at severity 16, while SQL Server sends each
            // error's own number and severity, so client code that matches on SqlException.Number
            // sees only 50000 from this stub.
            reply.Message(0xAA, 50000, 16, pg != null ? pg.MessageText : exc.Message);
            reply.Done(doneToken, DONE_ERROR | DONE_MORE, 0, 0);
        }

        private NpgsqlCommand Command(string sql, List<NpgsqlParameter> parameters)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, connection, transaction);
            foreach (NpgsqlParameter parameter in parameters)
            {
                command.Parameters.Add(parameter.Clone());
            }
            return command;
        }

        private static NpgsqlParameter Parameter(string name, TdsValue value)
        {
            NpgsqlParameter parameter = new NpgsqlParameter(name.TrimStart('@'), value.Value ?? DBNull.Value);
            if (value.Value == null)
            {
                parameter.NpgsqlDbType = NullType(value.Type);
            }
            return parameter;
        }

        private static NpgsqlDbType NullType(byte type)
        {
            switch (type)
            {
                case 0x26: return NpgsqlDbType.Integer;
                case 0x68: return NpgsqlDbType.Boolean;
                case 0x6D: return NpgsqlDbType.Double;
                case 0x6A:
                case 0x6C:
                case 0x6E: return NpgsqlDbType.Numeric;
                case 0x6F: return NpgsqlDbType.Timestamp;
                case 0xA5:
                case 0xAD: return NpgsqlDbType.Bytea;
                default: return NpgsqlDbType.Text;
            }
        }

        // -------------------- Transactions ------------------------------------------------

        private void TransactionRequest(TdsReader request, TdsWriter reply)
        {
            request.SkipAllHeaders();
            // Only begin, commit and rollback are handled; the isolation level and name that
            // follow a begin are not read, so the transaction opens at PostgreSQL's default level,
            // and other requests, such as save points, are answered with an error.
            int kind = request.UInt16();
            byte[] descriptor = BitConverter.GetBytes(transactionId);
            try
            {
                switch (kind)
                {
                    case 5:
                        transaction = connection.BeginTransaction();
                        transactionId++;
                        reply.EnvChange(8, BitConverter.GetBytes(transactionId), new byte[0]);
                        break;
                    case 7:
                    case 8:
                        if (transaction != null)
                        {
                            if (kind == 7)
                            {
                                transaction.Commit();
                            }
                            else
                            {
                                transaction.Rollback();
                            }
                            transaction = null;
                        }
                        reply.EnvChange(kind == 7 ? 9 : 10, new byte[0], descriptor);
                        break;
                    default:
                        throw new NotSupportedException("transaction request " + kind);
                }
            }
            catch (Exception exc)
            {
                Error(reply, exc, DONE);
            }
            reply.Done(DONE, 0, 0, 0);
        }
    }
}
