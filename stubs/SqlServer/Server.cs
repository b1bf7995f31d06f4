// Stand-in for Microsoft SQL Server, for running ApiUsuarios on a machine without one: not part of the product.
// It speaks the part of SQL Server's wire protocol (TDS 7.4) that the API's SqlClient uses, runs the T-SQL
// script on an in-memory SQLite database, remembers its CREATE PROCEDURE batches and runs them on EXEC.
// Start: dotnet run --project stubs/SqlServer -- src/Database/ApiUsuarios.sql [port]
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class Server
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0x00, 0x04, 0x00 };
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        readonly SqliteConnection db = new("Data Source=:memory:;Foreign Keys=True");
        readonly Dictionary<string, (string[] Parameters, string Body)> procedures = new(StringComparer.OrdinalIgnoreCase);

        public static async Task Main(string[] args)
        {
            var listener = Start(args[0], args.Length > 1 ? int.Parse(args[1]) : 1433);
            Console.WriteLine($"SQL Server stand-in listening on {listener.LocalEndpoint}");
            await Task.Delay(Timeout.Infinite);
        }

        // Loads the script and accepts connections on loopback; port 0 takes a free port.
        public static TcpListener Start(string scriptPath, int port)
        {
            var server = new Server(File.ReadAllText(scriptPath));
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (true) _ = server.Serve(await listener.AcceptTcpClientAsync());
            });
            return listener;
        }

        Server(string script)
        {
            db.Open();
            // The script is split on GO lines, and each batch that is not a procedure is run as
            // SQLite SQL, so it has to be SQL that SQLite accepts, whereas SQL Server runs T-SQL.
            foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                var procedure = Regex.Match(batch, @"CREATE\s+PROC(?:EDURE)?\s+(\w+)(.*?)\bAS\b(.*)", Options);
                // A procedure is only stored as text, and its body is not checked until EXEC,
                // while SQL Server parses it at CREATE.
                if (procedure.Success)
                    procedures[procedure.Groups[1].Value] = (Names(procedure.Groups[2].Value), procedure.Groups[3].Value);
                else if (batch.Trim() != "")
                {
                    using var command = new SqliteCommand(batch, db);
                    command.ExecuteNonQuery();
                }
            }
        }

        static string[] Names(string text) => Regex.Matches(text, @"@\w+").Select(m => m.Value).ToArray();

        async Task Serve(TcpClient client)
        {
            using var _ = client;
            client.NoDelay = true;
            var stream = client.GetStream();
            try
            {
                while (true)
                {
                    var (type, message) = await Read(stream);
                    await Send(stream, Reply(type, message));
                }
            }
            catch (IOException) { } // the client closed the connection
        }

        static async Task<(byte, byte[])> Read(Stream stream)
        {
            var header = new byte[8];
            var message = new MemoryStream();
            do
            {
                await stream.ReadExactlyAsync(header);
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                await stream.ReadExactlyAsync(body);
                message.Write(body);
            } while ((header[1] & 1) == 0);
            return (header[0], message.ToArray());
        }

        static async Task Send(Stream stream, byte[] reply)
        {
            for (var offset = 0; ; offset += 4088)
            {
                var length = Math.Min(4088, reply.Length - offset);
                var last = offset + length == reply.Length;
                byte[] header = [0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)(offset / 4088 + 1), 0];
                await stream.WriteAsync(header.Concat(reply.Skip(offset).Take(length)).ToArray());
                if (last) return;
            }
        }

        byte[] Reply(byte type, byte[] message)
        {
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply);
            try
            {
                switch (type)
                {
                    case 0x12: // PRELOGIN: no encryption, no MARS
                        w.Write(new byte[] { 0x01, 0, 0x0B, 0, 1, 0x04, 0, 0x0C, 0, 1, 0xFF, 0x02, 0x00 });
                        break;
                    case 0x10: // LOGIN7: the collation, LOGINACK and DONE; the login itself is not checked
                        w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                        w.Write(Collation);
                        w.Write(new byte[] { 0, 0xAD, 10, 0, 1, 0x74, 0, 0, 4, 0, 16, 0, 0, 0 });
                        Done(w, 0, 0, 0);
                        break;
                    case 0x01: // SQL batch
                        var start = Headers(message);
                        lock (db) Execute(w, Encoding.Unicode.GetString(message, start, message.Length - start), new());
                        break;
                    case 0x03: // RPC of sp_executesql: the statement, its declarations, then the named values
                        var r = new BinaryReader(new MemoryStream(message));
                        r.ReadBytes(Headers(message) + 6);
                        var parameters = new List<(string Name, object? Value)>();
                        while (r.BaseStream.Position < message.Length)
                            parameters.Add((Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)), Value(r)));
                        lock (db) Execute(w, (string)parameters[0].Value!, parameters.Skip(2).ToDictionary(p => p.Name, p => p.Value));
                        break;
                    default:
                        // Only PRELOGIN, LOGIN7, SQL batch and RPC messages are answered; any
                        // other message type, such as an attention that cancels a request, gets an
                        // error reply here, while SQL Server handles it.
                        throw new NotSupportedException($"TDS message type {type} is not supported");
                }
            }
            catch (Exception e)
            {
                reply.SetLength(0);
                w.Write((byte)0xAA);
                // Every failure is reported as error 50000 at severity 16, carrying the
                // exception's own message, whereas SQL Server reports its own error number and
                // text, such as those of a duplicate-key error.
                w.Write((ushort)(14 + 2 * e.Message.Length));
                w.Write(50000);
                w.Write(new byte[] { 1, 16 });
                w.Write((ushort)e.Message.Length);
                w.Write(Encoding.Unicode.GetBytes(e.Message));
                w.Write(new byte[] { 0, 0 });
                w.Write(1);
                Done(w, 0x02, 0, 0);
            }
            w.Flush();
            return reply.ToArray();
        }

        static int Headers(byte[] message) => BitConverter.ToInt32(message, 0);

        static object? Value(BinaryReader r)
        {
            r.ReadByte(); // status
            var type = r.ReadByte();
            if (type == 0x26)
            {
                r.ReadByte();
                return r.ReadByte() == 0 ? null : r.ReadInt32();
            }
            // Only int, nvarchar and varchar parameters are read; any other type fails the whole
            // request, while SQL Server accepts all of its types in an RPC.
            if (type != 0xE7 && type != 0xA7) throw new NotSupportedException($"parameter type {type:X2} is not supported");
            r.ReadBytes(7);
            var length = r.ReadUInt16();
            return length == 0xFFFF ? null : (type == 0xE7 ? Encoding.Unicode : Encoding.UTF8).GetString(r.ReadBytes(length));
        }

        // EXEC runs a remembered procedure, its arguments bound by position to its own parameter names.
        void Execute(BinaryWriter w, string sql, Dictionary<string, object?> values)
        {
            using var command = new SqliteCommand(sql, db);
            var exec = Regex.Match(sql, @"^\s*EXEC(?:UTE)?\s+(\w+)(.*)", Options);
            if (exec.Success && procedures.TryGetValue(exec.Groups[1].Value, out var procedure))
            {
                command.CommandText = procedure.Body;
                var arguments = Names(exec.Groups[2].Value);
                for (var i = 0; i < arguments.Length; i++)
                    command.Parameters.AddWithValue(procedure.Parameters[i], values[arguments[i]] ?? DBNull.Value);
            }
            else
                foreach (var (name, value) in values) command.Parameters.AddWithValue(name, value ?? DBNull.Value);

            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                var types = Enumerable.Range(0, reader.FieldCount).Select(i => TypeInfo(reader.GetDataTypeName(i).ToUpperInvariant())).ToArray();
                w.Write((byte)0x81);
                w.Write((ushort)types.Length);
                for (var i = 0; i < types.Length; i++)
                {
                    w.Write(0);
                    w.Write((ushort)1); // nullable
                    w.Write(types[i]);
                    w.Write((byte)reader.GetName(i).Length);
                    w.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
                }
                var rows = 0;
                for (; reader.Read(); rows++)
                {
                    w.Write((byte)0xD1);
                    for (var i = 0; i < types.Length; i++) Write(w, types[i], reader, i);
                }
                Done(w, 0x11, 0xC1, rows);
            } while (reader.NextResult());
            Done(w, reader.RecordsAffected < 0 ? 0 : 0x10, 0, Math.Max(reader.RecordsAffected, 0));
        }

        // Columns are typed from SQLite's declared type: INT or INTEGER as int, BIT, DATETIME, anything else as nvarchar.
        static byte[] TypeInfo(string type) =>
            type.StartsWith("INT") ? [0x26, 4] : type == "BIT" ? [0x68, 1] : type == "DATETIME" ? [0x6F, 8] : [0xE7, 0x40, 0x1F, .. Collation];

        static void Write(BinaryWriter w, byte[] type, SqliteDataReader reader, int i)
        {
            var isNull = reader.IsDBNull(i);
            if (type[0] == 0xE7)
            {
                var text = isNull ? null : Encoding.Unicode.GetBytes(reader.GetString(i));
                w.Write((ushort)(text?.Length ?? 0xFFFF));
                w.Write(text ?? []);
                return;
            }
            w.Write((byte)(isNull ? 0 : type[1]));
            if (isNull) return;
            if (type[0] == 0x26) w.Write(reader.GetInt32(i));
            else if (type[0] == 0x68) w.Write(reader.GetBoolean(i));
            else
            {
                var value = reader.GetDateTime(i); // SQLite keeps it as 'yyyy-MM-dd HH:mm:ss'
                w.Write((value.Date - new DateTime(1900, 1, 1)).Days);
                w.Write((uint)(value.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
            }
        }

        static void Done(BinaryWriter w, int status, int command, long rows)
        {
            w.Write((byte)0xFD);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(rows);
        }
    }
}
