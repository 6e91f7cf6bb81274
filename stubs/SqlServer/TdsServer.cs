// SQL Server stand-in. Not SQL Server: a small TDS 7.4 endpoint on 127.0.0.1 that lets the
// project's own System.Data.SqlClient code run unchanged on this machine, with SQLite doing the work.
//
// - Each catalog (Initial Catalog at login) is one SQLite file <data>/<catalog>.db, made from
//   schema.sql when it is new.
// - A stored procedure Name runs the SQLite SQL of procedures/Name.sql, its parameters bound by
//   their @names. Procedure file convention:
//     * a first line "-- parameters: @A, @B" names the parameters of a positional "EXEC Name 1, 2";
//     * a result set whose column names all start with '@' is not sent: its first row sets the
//       Output and InputOutput parameters of those names, and a column [@RETURN_VALUE] sets the
//       return status. InputOutput parameters it does not set come back with their input value.
// - A procedure with no file gets SQL Server's error 2812. Other SQLite errors come back as ERROR
//   tokens with the nearest SQL Server number (see SqlError).
// - No authentication, TLS, MARS or query engine of its own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class TdsServer : IDisposable
    {
        const string ServerName = "SQLSTANDIN";
        readonly TcpListener _listener;
        readonly string _dataDir, _baseDir;
        readonly ConcurrentDictionary<string, int> _calls = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        readonly List<TcpClient> _clients = new List<TcpClient>();
        static readonly object CatalogLock = new object();
        long _nextTransaction;

        static TdsServer()
        {
            SqliteFunction.RegisterFunction(typeof(SchemaName));
        }

        /// <summary>T-SQL's SCHEMA_NAME(): every object of a catalog is in dbo.</summary>
        [SqliteFunction(Name = "SCHEMA_NAME", Arguments = 0, FuncType = FunctionType.Scalar)]
        class SchemaName : SqliteFunction
        {
            public override object Invoke(object[] args) { return "dbo"; }
        }
        volatile bool _stopping;

        /// <param name="dataDir">Folder of the catalogs' SQLite files.</param>
        /// <param name="port">TCP port on 127.0.0.1; 0 takes any free port (see Port).</param>
        /// <param name="baseDir">Folder of schema.sql and procedures/; by default beside this assembly.</param>
        public TdsServer(string dataDir, int port = 0, string baseDir = null)
        {
            _dataDir = dataDir;
            _baseDir = baseDir ?? Path.GetDirectoryName(typeof(TdsServer).Assembly.Location);
            Directory.CreateDirectory(dataDir);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        /// <summary>How many times a procedure was called (RPC or EXEC).</summary>
        public int Calls(string procedure)
        {
            int n; return _calls.TryGetValue(procedure, out n) ? n : 0;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "TDS accept" }.Start();
        }

        public void Stop()
        {
            _stopping = true;
            _listener.Stop();
            lock (_clients) foreach (var c in _clients) c.Close();
        }

        public void Dispose() { Stop(); }

        /// <summary>
        /// Runs a SQL file (seed rows) on a catalog, making the catalog when it is new; $(Port) in
        /// the file stands for this server's port. Call it after Start.
        /// </summary>
        public void Seed(string catalog, string sqlFile)
        {
            using (var conn = OpenCatalog(catalog))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = File.ReadAllText(sqlFile).Replace("$(Port)", Port.ToString());
                cmd.ExecuteNonQuery();
            }
        }

        internal SqliteConnection OpenCatalog(string catalog)
        {
            string file = Path.Combine(_dataDir, Regex.Replace(catalog, @"[^\w.-]", "_") + ".db");
            lock (CatalogLock)
            {
                // Any catalog name opens here, and a new one is built from schema.sql. SQL Server
                // refuses a login to a database that does not exist, with error 4060.
                bool isNew = !File.Exists(file);
                // WAL lets a session read while another one's transaction is open.
                var conn = new SqliteConnection("Data Source=" + file + ";Version=3;Default Timeout=30;Journal Mode=Wal");
                conn.Open();
                if (isNew)
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = File.ReadAllText(Path.Combine(_baseDir, "schema.sql"));
                        cmd.ExecuteNonQuery();
                    }
                return conn;
            }
        }

        void AcceptLoop()
        {
            while (!_stopping)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (_clients) _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true, Name = "TDS session" }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            var session = new Session(this);
            try
            {
                using (client)
                {
                    client.NoDelay = true;
                    session.Run(client.GetStream());
                }
            }
            catch (Exception) when (_stopping) { }
            catch (IOException) { }
            catch (Exception ex)
            {
                Console.Error.WriteLine("SQL Server stand-in: session ended: " + ex);
            }
            finally
            {
                session.Close();
                lock (_clients) _clients.Remove(client);
            }
        }

        /// <summary>What a batch or procedure gave back.</summary>
        class Outcome
        {
            public readonly List<KeyValuePair<List<Column>, List<object[]>>> Results = new List<KeyValuePair<List<Column>, List<object[]>>>();
            public readonly Dictionary<string, object> Outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public int? ReturnStatus;
            public long Affected = -1;
        }

        class SqlError : Exception
        {
            public readonly int Number;
            public readonly string Procedure;
            public SqlError(int number, string message, string procedure = null) : base(message) { Number = number; Procedure = procedure; }

            /// <summary>The SQL Server error nearest to a SQLite one.</summary>
            public static SqlError From(Exception ex, string procedure)
            {
                string m = ex.Message;
                // The message text stays in SQLite's own wording, not SQL Server's, so only the
                // number resembles what SQL Server would report.
                int number = m.Contains("NOT NULL constraint") ? 515
                    : m.Contains("UNIQUE constraint") ? 2627
                    : m.Contains("FOREIGN KEY constraint") ? 547
                    : m.Contains("no such table") ? 208
                    : m.Contains("syntax error") ? 102
                    : 50000;
                return new SqlError(number, m, procedure);
            }
        }

        class Session
        {
            readonly TdsServer _server;
            SqliteConnection _conn;
            string _catalog = "master";
            int _packetSize = 4096;
            long _transaction;
            Stream _stream;

            public Session(TdsServer server) { _server = server; }

            public void Close()
            {
                if (_conn != null) _conn.Dispose();
            }

            public void Run(Stream stream)
            {
                _stream = stream;
                byte type, status;
                byte[] message;
                while ((message = ReadMessage(out type, out status)) != null)
                {
                    var w = new TdsWriter();
                    // A reset-connection request only rolls back the open transaction here. SQL
                    // Server's reset also restores the session's SET options and drops its
                    // temporary tables.
                    if ((status & 0x08) != 0 && (status & 0x10) == 0 && _transaction != 0) EndTransaction("ROLLBACK", w, 10);
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: Login(new TdsReader(message), w); break;
                        case 0x01: Batch(new TdsReader(message), w); break;
                        case 0x03: Rpc(new TdsReader(message), w); break;
                        case 0x0E: TransactionRequest(new TdsReader(message), w); break;
                        case 0x07: BulkLoad(new TdsReader(message), w); break;
                        // An attention only gets its acknowledging DONE. Each request is answered
                        // in full before the next message is read, so nothing is running to
                        // cancel, unlike SQL Server, which stops the running batch.
                        case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                        default: throw new NotSupportedException("unsupported TDS message type " + type);
                    }
                    Send(w.Stream.ToArray());
                }
            }

            byte[] ReadMessage(out byte type, out byte status)
            {
                var body = new MemoryStream();
                var header = new byte[8];
                type = status = 0;
                do
                {
                    if (!ReadExactly(header, 8)) return null;
                    type = header[0]; status |= header[1];
                    int length = header[2] << 8 | header[3];
                    var payload = new byte[length - 8];
                    if (!ReadExactly(payload, payload.Length)) return null;
                    body.Write(payload, 0, payload.Length);
                } while ((status & 0x01) == 0);
                return body.ToArray();
            }

            bool ReadExactly(byte[] buffer, int count)
            {
                for (int read = 0; read < count;)
                {
                    int n = _stream.Read(buffer, read, count - read);
                    if (n <= 0) return false;
                    read += n;
                }
                return true;
            }

            void Send(byte[] data)
            {
                int max = _packetSize - 8, offset = 0;
                byte packetId = 1;
                do
                {
                    int n = Math.Min(max, data.Length - offset);
                    bool last = offset + n >= data.Length;
                    var packet = new byte[n + 8];
                    packet[0] = 0x04; packet[1] = (byte)(last ? 1 : 0);
                    packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
                    packet[6] = packetId++;
                    Buffer.BlockCopy(data, offset, packet, 8, n);
                    _stream.Write(packet, 0, packet.Length);
                    offset += n;
                } while (offset < data.Length);
                _stream.Flush();
            }

            static void PreLogin(TdsWriter w)
            {
                // VERSION, ENCRYPTION (ENCRYPT_NOT_SUP), INSTOPT, MARS (off)
                byte[][] values = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
                // The client's own PRELOGIN options are never read, so every client gets this same
                // answer.
                byte[] tokens = { 0, 1, 2, 4 };
                int offset = tokens.Length * 5 + 1;
                for (int i = 0; i < tokens.Length; i++)
                {
                    w.Byte(tokens[i]); w.Byte(offset >> 8); w.Byte(offset); w.Byte(0); w.Byte(values[i].Length);
                    offset += values[i].Length;
                }
                w.Byte(0xFF);
                foreach (var v in values) w.Bytes(v);
            }

            void Login(TdsReader r, TdsWriter w)
            {
                // Only the packet size and the database name are taken from LOGIN7. User,
                // password, application name, language and the requested TDS version are ignored,
                // and the LOGINACK always reports TDS 7.4.
                r.Position = 8;
                int packetSize = r.Int();
                if (packetSize >= 512 && packetSize <= 32767) _packetSize = packetSize;
                r.Position = 68;
                int offset = r.UShort(), length = r.UShort();
                r.Position = offset;
                if (length > 0) _catalog = r.Unicode(length);
                _conn = _server.OpenCatalog(_catalog);

                w.EnvChange(1, TdsWriter.BVarCharBytes(_catalog), TdsWriter.BVarCharBytes("master"));
                w.EnvChange(7, TdsWriter.BVarByte(TdsType.DefaultCollation), new byte[] { 0 });
                w.EnvChange(4, TdsWriter.BVarCharBytes(_packetSize.ToString()), TdsWriter.BVarCharBytes(_packetSize.ToString()));
                var ack = new TdsWriter();
                ack.Byte(1); ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                ack.BVarChar("Microsoft SQL Server"); ack.Bytes(new byte[] { 11, 0, 0, 0 });
                w.Byte(0xAD); w.UShort((int)ack.Stream.Length); w.Bytes(ack.Stream.ToArray());
                w.Done(0xFD, 0, 0, 0);
            }

            void Batch(TdsReader r, TdsWriter w)
            {
                r.SkipAllHeaders();
                string text = r.Unicode(r.Remaining / 2);
                Respond(w, 0xFD, () =>
                {
                    var outcome = new Outcome();
                    RunBatch(text, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), outcome);
                    return outcome;
                }, null);
            }

            class RpcParameter
            {
                public string Name;
                public bool IsOutput;
                public TdsType Type;
                public object Value;
            }

            void Rpc(TdsReader r, TdsWriter w)
            {
                r.SkipAllHeaders();
                int nameLength = r.UShort();
                // Only procedure id 10 is known by number. Any other id, such as sp_prepare or
                // sp_execute, becomes sp_unknown and so fails with error 2812, while SQL Server
                // runs them.
                string name = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "sp_unknown") : r.Unicode(nameLength);
                r.UShort();
                var parameters = new List<RpcParameter>();
                while (!r.AtEnd)
                {
                    var p = new RpcParameter { Name = r.BVarChar() };
                    p.IsOutput = (r.Byte() & 0x01) != 0;
                    p.Type = TdsType.Read(r);
                    p.Value = p.Type.ReadValue(r);
                    if (p.Name.Length > 0 && !p.Name.StartsWith("@")) p.Name = "@" + p.Name;
                    parameters.Add(p);
                }
                name = name.Split('.').Last().Trim('[', ']');
                var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var p in parameters.Where(p => p.Name.Length > 0)) values[p.Name] = p.Value;
                Respond(w, 0xFE, () =>
                {
                    var outcome = new Outcome();
                    if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                        RunBatch((string)parameters[0].Value, values, outcome);
                    else
                        RunProcedure(name, values, outcome);
                    return outcome;
                }, outcome =>
                {
                    // A RETURNSTATUS token is sent only when the procedure's SQL sets
                    // [@RETURN_VALUE]. SQL Server sends one after every stored procedure call, 0
                    // by default.
                    if (outcome.ReturnStatus.HasValue) { w.Byte(0x79); w.Int(outcome.ReturnStatus.Value); }
                    int ordinal = 0;
                    foreach (var p in parameters)
                    {
                        ordinal++;
                        if (!p.IsOutput) continue;
                        object value;
                        if (!outcome.Outputs.TryGetValue(p.Name, out value)) value = p.Value;
                        w.Byte(0xAC); w.UShort(ordinal - 1); w.BVarChar(p.Name); w.Byte(0x01); w.Int(0); w.UShort(0);
                        p.Type.Write(w); p.Type.WriteValue(w, value);
                    }
                });
            }

            /// <summary>Runs the work and writes its result sets, then the trailing tokens, then the last DONE.</summary>
            void Respond(TdsWriter w, int doneToken, Func<Outcome> work, Action<Outcome> trailer)
            {
                Outcome outcome;
                try { outcome = work(); }
                catch (Exception ex)
                {
                    // A failure drops every result set already gathered for this request. SQL
                    // Server has by then streamed the earlier statements' results, and after many
                    // errors it goes on with the rest of the batch.
                    var error = ex as SqlError ?? SqlError.From(ex, null);
                    w.Error(error.Number, error.Message, ServerName, error.Procedure);
                    w.Done(doneToken, 0x02, 0, 0);
                    return;
                }
                foreach (var result in outcome.Results)
                {
                    w.ColMetadata(result.Key);
                    foreach (var row in result.Value) w.Row(result.Key, row);
                    // Each result set's DONE carries 0xC1, the SELECT command code, whatever
                    // statement produced it.
                    w.Done(doneToken == 0xFE ? 0xFF : 0xFD, 0x01 | 0x10, 0xC1, result.Value.Count);
                }
                if (trailer != null) trailer(outcome);
                w.Done(doneToken, outcome.Affected >= 0 ? 0x10 : 0, 0, Math.Max(outcome.Affected, 0));
            }

            void RunBatch(string text, Dictionary<string, object> values, Outcome outcome)
            {
                text = Regex.Replace(text, @"SET\s+FMTONLY\s+ON\s+(.*?)\s*SET\s+FMTONLY\s+OFF", "$1 LIMIT 0;", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // @@TRANCOUNT can only read 0 or 1 here. SQL Server counts nested BEGIN
                // TRANSACTION levels.
                text = Regex.Replace(text, @"@@trancount", _transaction != 0 ? "1" : "0", RegexOptions.IgnoreCase);
                foreach (string statement in SplitStatements(text))
                {
                    var exec = Regex.Match(statement, @"^\s*EXEC(?:UTE)?\s+([\w\[\].]+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (IsInsertBulk(statement)) continue;
                    // A SET statement other than the FMTONLY pair is dropped without effect. SQL
                    // Server applies it to the session.
                    if (exec.Success)
                        RunExec(exec.Groups[1].Value.Split('.').Last().Trim('[', ']'), exec.Groups[2].Value, values, outcome);
                    else if (!Regex.IsMatch(statement, @"^\s*SET\s", RegexOptions.IgnoreCase))
                        RunSqlite(statement, values, outcome, null);
                }
            }

            /// <summary>EXEC name @p = value, ... or EXEC name value, ...</summary>
            void RunExec(string name, string args, Dictionary<string, object> batchValues, Outcome outcome)
            {
                var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                string[] positional = ProcedureParameters(name);
                int index = 0;
                foreach (string arg in SplitOutside(args, ',').Select(a => a.Trim()).Where(a => a.Length > 0))
                {
                    var named = Regex.Match(arg, @"^(@\w+)\s*=\s*(.*)$", RegexOptions.Singleline);
                    string target = named.Success ? named.Groups[1].Value : index < positional.Length ? positional[index] : "@" + (index + 1);
                    string literal = named.Success ? named.Groups[2].Value.Trim() : arg;
                    values[target] = Literal(literal, batchValues);
                    index++;
                }
                RunProcedure(name, values, outcome);
            }

            static object Literal(string literal, Dictionary<string, object> batchValues)
            {
                if (literal.StartsWith("@")) { object v; return batchValues.TryGetValue(literal, out v) ? v : null; }
                if (literal.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
                var quoted = Regex.Match(literal, @"^N?'(.*)'$", RegexOptions.Singleline);
                if (quoted.Success) return quoted.Groups[1].Value.Replace("''", "'");
                long l;
                if (long.TryParse(literal, out l)) return l;
                return double.Parse(literal, System.Globalization.CultureInfo.InvariantCulture);
            }

            string ProcedureFile(string name)
            {
                return Path.Combine(_server._baseDir, "procedures", name + ".sql");
            }

            string[] ProcedureParameters(string name)
            {
                string file = ProcedureFile(name);
                if (!File.Exists(file)) return new string[0];
                var m = Regex.Match(File.ReadLines(file).FirstOrDefault() ?? "", @"^--\s*parameters:\s*(.*)$", RegexOptions.IgnoreCase);
                return m.Success ? m.Groups[1].Value.Split(',').Select(p => p.Trim()).ToArray() : new string[0];
            }

            void RunProcedure(string name, Dictionary<string, object> values, Outcome outcome)
            {
                _server._calls.AddOrUpdate(name, 1, (k, n) => n + 1);
                string file = ProcedureFile(name);
                if (!File.Exists(file)) throw new SqlError(2812, string.Format("Could not find stored procedure '{0}'.", name));
                RunSqlite(File.ReadAllText(file), values, outcome, name);
            }

            void RunSqlite(string sql, Dictionary<string, object> values, Outcome outcome, string procedure)
            {
                try
                {
                    using (var cmd = _conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        string withoutLiterals = Regex.Replace(sql, @"'[^']*'|--[^\n]*", "");
                        // A name with no value is bound as NULL. SQL Server fails with "Must
                        // declare the scalar variable" for an undeclared variable.
                        foreach (string name in Regex.Matches(withoutLiterals, @"(?<![\w@])@\w+").Cast<Match>().Select(m => m.Value).Distinct())
                        {
                            object v;
                            values.TryGetValue(name, out v);
                            cmd.Parameters.Add(new SqliteParameter(name, Bindable(v)));
                        }
                        using (var reader = cmd.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount == 0) continue;
                                var rows = new List<object[]>();
                                while (reader.Read())
                                {
                                    var row = new object[reader.FieldCount];
                                    reader.GetValues(row);
                                    rows.Add(row);
                                }
                                var names = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetName(i)).ToList();
                                if (names.All(n => n.StartsWith("@")))
                                {
                                    if (rows.Count == 0) continue;
                                    for (int i = 0; i < names.Count; i++)
                                    {
                                        if (names[i].Equals("@RETURN_VALUE", StringComparison.OrdinalIgnoreCase))
                                            outcome.ReturnStatus = Convert.ToInt32(rows[0][i]);
                                        else
                                            outcome.Outputs[names[i]] = rows[0][i];
                                    }
                                    continue;
                                }
                                var columns = new List<Column>();
                                for (int i = 0; i < names.Count; i++)
                                {
                                    int c = i;
                                    var type = DeclaredType(reader, i) ?? TdsType.FromValues(rows.Select(r => r[c]).Where(v => v != null && v != DBNull.Value));
                                    columns.Add(new Column(names[i], type));
                                }
                                outcome.Results.Add(new KeyValuePair<List<Column>, List<object[]>>(columns, rows));
                            } while (reader.NextResult());
                            if (reader.RecordsAffected >= 0) outcome.Affected = Math.Max(outcome.Affected, 0) + reader.RecordsAffected;
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    throw SqlError.From(ex, procedure);
                }
            }

            static TdsType DeclaredType(SqliteDataReader reader, int i)
            {
                string declared;
                try { declared = reader.GetDataTypeName(i); }
                catch (Exception) { return null; }
                return TdsType.FromDeclared(declared);
            }

            /// <summary>A client value as SQLite stores it.</summary>
            static object Bindable(object v)
            {
                if (v == null) return DBNull.Value;
                if (v is bool) return (bool)v ? 1L : 0L;
                if (v is decimal) return (double)(decimal)v;
                if (v is DateTime || v is DateTimeOffset || v is Guid || v is TimeSpan) return TdsType.Text(v);
                return v;
            }

            static IEnumerable<string> SplitStatements(string text)
            {
                return SplitOutside(text, ';').Where(s => s.Trim().Length > 0);
            }

            /// <summary>Splits at a separator outside quotes, brackets and parentheses.</summary>
            static List<string> SplitOutside(string text, char separator)
            {
                var parts = new List<string>();
                var current = new StringBuilder();
                bool quoted = false, bracketed = false;
                int depth = 0;
                foreach (char ch in text)
                {
                    if (ch == '\'' && !bracketed) quoted = !quoted;
                    else if (!quoted && ch == '[') bracketed = true;
                    else if (!quoted && ch == ']') bracketed = false;
                    else if (!quoted && !bracketed && ch == '(') depth++;
                    else if (!quoted && !bracketed && ch == ')') depth--;
                    else if (!quoted && !bracketed && depth == 0 && ch == separator) { parts.Add(current.ToString()); current.Clear(); continue; }
                    current.Append(ch);
                }
                parts.Add(current.ToString());
                return parts;
            }

            void TransactionRequest(TdsReader r, TdsWriter w)
            {
                r.SkipAllHeaders();
                int request = r.UShort();
                try
                {
                    switch (request)
                    {
                        case 5: // TM_BEGIN_XACT
                            Sql("BEGIN");
                            _transaction = Interlocked.Increment(ref _server._nextTransaction);
                            w.EnvChange(8, TdsWriter.BVarByte(BitConverter.GetBytes(_transaction)), new byte[] { 0 });
                            break;
                        case 7: // TM_COMMIT_XACT
                            EndTransaction("COMMIT", w, 9);
                            break;
                        case 8: // TM_ROLLBACK_XACT
                            string savepoint = TransactionName(r);
                            if (savepoint.Length > 0) Sql("ROLLBACK TO \"" + savepoint.Replace("\"", "\"\"") + "\"");
                            else EndTransaction("ROLLBACK", w, 10);
                            break;
                        case 9: // TM_SAVE_XACT
                            Sql("SAVEPOINT \"" + TransactionName(r).Replace("\"", "\"\"") + "\"");
                            break;
                        // Requests such as getting the DTC address, enlisting in a distributed
                        // transaction or promoting one are refused. SQL Server serves them.
                        default: throw new SqlError(50000, "unsupported transaction manager request " + request);
                    }
                }
                catch (Exception ex)
                {
                    var error = ex as SqlError ?? SqlError.From(ex, null);
                    w.Error(error.Number, error.Message, ServerName, null);
                    w.Done(0xFD, 0x02, 0, 0);
                    return;
                }
                w.Done(0xFD, 0, 0, 0);
            }

            /// <summary>SqlClient sends a transaction name with its length in bytes.</summary>
            static string TransactionName(TdsReader r)
            {
                return r.Unicode(r.Byte() / 2);
            }

            void EndTransaction(string sql, TdsWriter w, int envChange)
            {
                long descriptor = _transaction;
                _transaction = 0;
                Sql(sql);
                w.EnvChange(envChange, new byte[] { 0 }, TdsWriter.BVarByte(BitConverter.GetBytes(descriptor)));
            }

            void Sql(string sql)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }

            string _bulkTable;

            /// <summary>The rows of a bulk load, as SqlBulkCopy sends them after its "insert bulk" batch.</summary>
            void BulkLoad(TdsReader r, TdsWriter w)
            {
                if (r.Byte() != 0x81) throw new NotSupportedException("bulk load without COLMETADATA");
                int count = r.UShort();
                var columns = new List<Column>();
                for (int i = 0; i < count; i++)
                {
                    r.Int(); r.UShort();
                    var type = TdsType.Read(r);
                    columns.Add(new Column(r.BVarChar(), type));
                }
                var rows = new List<object[]>();
                while (r.Byte() == 0xD1)
                    rows.Add(columns.Select(c => c.Type.ReadValue(r)).ToArray());
                // Only the COLMETADATA sent with the rows decides the columns. The column list and
                // any WITH options of the preceding "insert bulk" statement are not used, so
                // options such as FIRE_TRIGGERS or CHECK_CONSTRAINTS change nothing here.
                string insert = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", _bulkTable,
                    string.Join(", ", columns.Select(c => "[" + c.Name + "]")),
                    string.Join(", ", columns.Select((c, i) => "@p" + i)));
                Respond(w, 0xFD, () =>
                {
                    // One bulk load is all or nothing, as SQL Server's single batch is.
                    var outcome = new Outcome();
                    Sql("SAVEPOINT bulk");
                    try
                    {
                        foreach (var row in rows)
                            RunSqlite(insert, Enumerable.Range(0, row.Length).ToDictionary(i => "@p" + i, i => row[i], StringComparer.OrdinalIgnoreCase), outcome, null);
                    }
                    catch (Exception)
                    {
                        Sql("ROLLBACK TO bulk");
                        throw;
                    }
                    finally
                    {
                        Sql("RELEASE bulk");
                    }
                    return outcome;
                }, null);
            }

            /// <summary>Catches "insert bulk [table] (...)" before it reaches SQLite.</summary>
            bool IsInsertBulk(string statement)
            {
                var m = Regex.Match(statement, @"^\s*insert\s+bulk\s+(\S+)", RegexOptions.IgnoreCase);
                if (m.Success) _bulkTable = m.Groups[1].Value.Split('.').Last().Trim('[', ']');
                return m.Success;
            }
        }
    }
}
