// STAND-IN, NOT SQL SERVER: a small TDS server for the ZATLAS database, which no machine here can
// run. It listens on 127.0.0.1 (port 1433 unless --port N is given), runs the SQL scripts named
// after the database file once at its start, and hands every statement to SQLite
// (Microsoft.Data.Sqlite) in that file: parameters bound by name, result sets, the real count of
// rows affected, and a SQL error for what SQLite rejects. It serves only what Mono's
// System.Data.SqlClient and FreeTDS's ODBC driver send for this program: pre-login (no
// encryption), LOGIN7, SQL batches and RPC sp_executesql.
// Start: dotnet SqlServerStandIn.dll DATABASE.sqlite [SCRIPT.sql ...] [--port N]
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

static class StandIn
{
    const byte DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };  // SQL_Latin1_General_CP1_CI_AS
    static Encoding s_varchar;
    static SqliteConnection s_db;

    static void Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        s_varchar = Encoding.GetEncoding(1252);
        int port = 1433;
        var files = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else files.Add(args[i]);
        }
        s_db = new SqliteConnection("Data Source=" + files[0]);
        s_db.Open();
        foreach (string script in files.Skip(1))
        {
            using var cmd = s_db.CreateCommand();
            cmd.CommandText = File.ReadAllText(script);
            cmd.ExecuteNonQuery();
        }
        // Listens only on the loopback address and serves every client from one SQLite connection,
        // unlike SQL Server, which accepts remote clients and gives each connection its own
        // session.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", SQLite file " + files[0]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    var reply = new Tokens();
                    switch (type)
                    {
                        case 0x12: reply.PreLogin(); break;
                        case 0x10: Login(reply, message); break;
                        case 0x01: Execute(reply, Encoding.Unicode.GetString(message, SkipHeaders(message), message.Length - SkipHeaders(message)), new List<SqliteParameter>(), 0xFD); break;
                        case 0x03: Rpc(reply, message); break;
                        case 0x06: reply.Done(0xFD, 0x20, 0, 0); break;  // attention: DONE_ATTN
                        default: reply.Done(0xFD, 0, 0, 0); break;
                    }
                    Send(stream, reply.ToArray());
                }
            }
            catch (Exception ex)
            {
                // A request it cannot read ends that connection, not the server.
                Console.Error.WriteLine(ex.Message);
            }
        }
    }

    // One message: packets until the one with the end-of-message bit; the reset bit is ignored.
    static byte[] ReadMessage(Stream stream, out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadFull(stream, header, 8)) return null;
            type = header[0];
            var body = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFull(stream, body, body.Length)) return null;
            message.Write(body, 0, body.Length);
            if ((header[1] & 0x01) != 0) return message.ToArray();
        }
    }

    static bool ReadFull(Stream stream, byte[] buffer, int count)
    {
        for (int read = 0, n; read < count; read += n)
        {
            if ((n = stream.Read(buffer, read, count - read)) == 0) return false;
        }
        return true;
    }

    // Replies go out as tabular-result packets of at most 4096 bytes.
    static void Send(Stream stream, byte[] data)
    {
        int offset = 0;
        byte packetId = 1;
        do
        {
            int size = Math.Min(4088, data.Length - offset);
            bool last = offset + size == data.Length;
            var packet = new byte[size + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((size + 8) >> 8);
            packet[3] = (byte)(size + 8);
            packet[6] = packetId++;
            Buffer.BlockCopy(data, offset, packet, 8, size);
            stream.Write(packet, 0, packet.Length);
            offset += size;
        }
        while (offset < data.Length);
    }

    static int SkipHeaders(byte[] message) => BitConverter.ToInt32(message, 0);

    static void Login(Tokens reply, byte[] login)
    {
        int offset = BitConverter.ToUInt16(login, 68), length = BitConverter.ToUInt16(login, 70);
        // The user name and password are never checked, so any credentials log in, unlike SQL
        // Server, which authenticates them. The database name is used only in the reply.
        string database = length > 0 ? Encoding.Unicode.GetString(login, offset, length * 2) : "master";
        // Any requested database name is confirmed, even one that does not exist, whereas SQL
        // Server fails the login for an unknown database. Every statement still runs against the
        // one SQLite file.
        reply.EnvChange(1, database, "master");
        reply.EnvChangeCollation();
        reply.LoginAck();
        reply.Done(0xFD, 0, 0, 0);
    }

    // RPC: only sp_executesql (id 10), whose first parameter is the statement and second the
    // declarations; the others are bound by name.
    static void Rpc(Tokens reply, byte[] message)
    {
        var p = new Reader(message, SkipHeaders(message));
        int nameLength = p.U16();
        string procedure = nameLength == 0xFFFF ? (p.U16() == 10 ? "sp_executesql" : "?") : p.Unicode(nameLength);
        p.U16();
        var values = new List<KeyValuePair<string, object>>();
        while (p.Position < message.Length)
        {
            string name = p.Unicode(p.U8());
            p.U8();
            values.Add(new KeyValuePair<string, object>(name, p.TypedValue()));
        }
        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
        {
            reply.Error("Could not find stored procedure '" + procedure + "'.");
            reply.Done(0xFE, DoneError, 0, 0);
            return;
        }
        // The declarations in the second value are skipped, so each parameter keeps the type it
        // had on the wire. SQL Server instead types the parameters by those declarations.
        var parameters = values.Skip(2).Select(v => new SqliteParameter(v.Key, v.Value ?? DBNull.Value)).ToList();
        Execute(reply, (string)values[0].Value, parameters, 0xFF);
        reply.ReturnStatus(0);
        reply.Done(0xFE, 0, 0, 0);
    }

    static void Execute(Tokens reply, string sql, List<SqliteParameter> parameters, byte doneToken)
    {
        byte more = doneToken == 0xFF ? DoneMore : (byte)0;
        // One lock serializes every statement from every connection, so requests never run at the
        // same time as they can on SQL Server.
        lock (s_db)
        {
            try
            {
                using var cmd = s_db.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddRange(parameters);
                using var reader = cmd.ExecuteReader();
                do
                {
                    if (reader.FieldCount > 0)
                    {
                        long rows = reply.ResultSet(reader);
                        reply.Done(doneToken, DoneCount | DoneMore, 0xC1, rows);
                    }
                }
                while (reader.NextResult());
                int affected = reader.RecordsAffected;
                reply.Done(doneToken, (byte)((affected >= 0 ? DoneCount : 0) | more), 0, Math.Max(affected, 0));
            }
            catch (SqliteException ex)
            {
                reply.Error(ex.Message);
                reply.Done(doneToken, (byte)(DoneError | more), 0, 0);
            }
        }
    }

    sealed class Reader
    {
        readonly byte[] m_data;
        public int Position;

        public Reader(byte[] data, int position)
        {
            m_data = data;
            Position = position;
        }

        public byte U8() => m_data[Position++];
        public int U16() { Position += 2; return BitConverter.ToUInt16(m_data, Position - 2); }
        public int I32() { Position += 4; return BitConverter.ToInt32(m_data, Position - 4); }
        public string Unicode(int chars) { Position += chars * 2; return Encoding.Unicode.GetString(m_data, Position - chars * 2, chars * 2); }

        byte[] Bytes(int count)
        {
            var bytes = new byte[count];
            Buffer.BlockCopy(m_data, Position, bytes, 0, count);
            Position += count;
            return bytes;
        }

        // A parameter's TYPE_INFO and its value, as SqlClient sends them.
        public object TypedValue()
        {
            byte type = U8();
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: return (long)U8();
                case 0x34: return (long)(short)U16();
                case 0x38: return (long)I32();
                case 0x7F: return BitConverter.ToInt64(Bytes(8), 0);
                case 0x3E: return BitConverter.ToDouble(Bytes(8), 0);
                case 0x26:
                case 0x68:
                case 0x6D:
                    {
                        U8();
                        int length = U8();
                        byte[] b = Bytes(length);
                        if (length == 0) return null;
                        if (type == 0x6D) return length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                        return length == 1 ? b[0] : length == 2 ? BitConverter.ToInt16(b, 0) : length == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                    }
                case 0x6A:
                case 0x6C:
                    {
                        U8();
                        U8();
                        byte scale = U8();
                        int length = U8();
                        if (length == 0) return null;
                        bool negative = U8() == 0;
                        byte[] b = Bytes(length - 1);
                        Array.Resize(ref b, 16);
                        return new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), negative, scale);
                    }
                case 0xA7:
                case 0xAF:
                case 0xE7:
                case 0xEF:
                case 0xA5:
                case 0xAD:
                    {
                        int maxLength = U16();
                        if (type != 0xA5 && type != 0xAD) Bytes(5);
                        byte[] b;
                        if (maxLength == 0xFFFF)
                        {
                            // PLP: total length, then chunks until one of length 0.
                            if (BitConverter.ToInt64(Bytes(8), 0) == -1) return null;
                            var chunks = new MemoryStream();
                            for (int chunk; (chunk = I32()) != 0;) chunks.Write(Bytes(chunk));
                            b = chunks.ToArray();
                        }
                        else
                        {
                            int length = U16();
                            if (length == 0xFFFF) return null;
                            b = Bytes(length);
                        }
                        return Decode(type, b);
                    }
                case 0x23:
                case 0x63:
                    {
                        I32();
                        Bytes(5);
                        int length = I32();
                        return length == -1 ? null : Decode(type, Bytes(length));
                    }
                default:
                    throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
            }
        }

        static object Decode(byte type, byte[] b)
        {
            if (type == 0xA5 || type == 0xAD) return b;
            return type == 0xE7 || type == 0xEF || type == 0x63 ? Encoding.Unicode.GetString(b) : s_varchar.GetString(b);
        }
    }

    sealed class Tokens
    {
        readonly MemoryStream m_out = new MemoryStream();

        public byte[] ToArray() => m_out.ToArray();

        void U8(int value) => m_out.WriteByte((byte)value);
        void U16(int value) => m_out.Write(BitConverter.GetBytes((ushort)value));
        void Bytes(byte[] value) => m_out.Write(value);
        void BVarChar(string value) { U8(value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }

        // Pre-login answer: version, encryption not supported, no instance, no MARS.
        public void PreLogin()
        {
            byte[] options = { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF };
            Bytes(options);
            Bytes(new byte[] { 15, 0, 0x07, 0xD0, 0, 0 });
            Bytes(new byte[] { 0x02, 0x00, 0x00 });
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            U8(0xE3);
            U16(3 + 2 * (newValue.Length + oldValue.Length));
            U8(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChangeCollation()
        {
            U8(0xE3);
            U16(8);
            U8(7);
            U8(5);
            Bytes(Collation);
            U8(0);
        }

        public void LoginAck()
        {
            const string name = "Microsoft SQL Server";
            U8(0xAD);
            // The acknowledgement reports a fixed TDS and server version whatever the client sent,
            // unlike SQL Server, which answers with its own version.
            U16(10 + 2 * name.Length);
            U8(1);
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(name);
            Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        }

        public void Done(byte token, int status, int command, long rows)
        {
            U8(token);
            U16(status);
            U16(command);
            Bytes(BitConverter.GetBytes(rows));
        }

        public void ReturnStatus(int value)
        {
            U8(0x79);
            Bytes(BitConverter.GetBytes(value));
        }

        public void Error(string text)
        {
            const string server = "ZATLAS";
            U8(0xAA);
            U16(4 + 1 + 1 + 2 + 2 * text.Length + 1 + 2 * server.Length + 1 + 4);
            Bytes(BitConverter.GetBytes(50000));
            U8(1);
            U8(16);
            U16(text.Length);
            Bytes(Encoding.Unicode.GetBytes(text));
            BVarChar(server);
            U8(0);
            Bytes(BitConverter.GetBytes(1));
        }

        // Column types follow the declared type's SQLite affinity: INT → bigint; REAL, FLOA,
        // DOUB, NUM, DEC → float; CHAR, TEXT, CLOB → nvarchar; else the first row's value decides.
        public long ResultSet(SqliteDataReader reader)
        {
            var rows = new List<object[]>();
            var declared = new string[reader.FieldCount];
            var kinds = new char[reader.FieldCount];
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                for (int i = 0; rows.Count == 0 && i < declared.Length; i++) declared[i] = reader.GetDataTypeName(i).ToUpperInvariant();
                rows.Add(values);
            }
            for (int i = 0; i < kinds.Length; i++)
            {
                string type = declared[i] ?? reader.GetDataTypeName(i).ToUpperInvariant();
                object sample = rows.Count > 0 ? rows[0][i] : null;
                // Because types follow SQLite affinity, a DECIMAL or NUMERIC column comes back as
                // float and a date or time column as nvarchar text. SQL Server returns the
                // declared type, so a decimal(10,2) value keeps its exact digits there.
                kinds[i] = type.Contains("INT") ? 'i'
                    : new[] { "REAL", "FLOA", "DOUB", "NUM", "DEC" }.Any(type.Contains) ? 'f'
                    : type.Contains("CHAR") || type.Contains("TEXT") || type.Contains("CLOB") ? 's'
                    : sample is byte[] ? 'b' : 's';
            }
            U8(0x81);
            U16(kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                Bytes(new byte[] { 0, 0, 0, 0, 0x01, 0x00 });
                switch (kinds[i])
                {
                    case 'i': U8(0x26); U8(8); break;
                    case 'f': U8(0x6D); U8(8); break;
                    case 'b': U8(0xA5); U16(8000); break;
                    default: U8(0xE7); U16(8000); Bytes(Collation); break;
                }
                BVarChar(reader.GetName(i));
            }
            foreach (object[] values in rows)
            {
                U8(0xD1);
                for (int i = 0; i < kinds.Length; i++)
                {
                    object value = values[i];
                    if (kinds[i] == 'i' || kinds[i] == 'f')
                    {
                        U8(value == DBNull.Value ? 0 : 8);
                        if (value != DBNull.Value) Bytes(kinds[i] == 'i' ? BitConverter.GetBytes(Convert.ToInt64(value)) : BitConverter.GetBytes(Convert.ToDouble(value)));
                        continue;
                    }
                    byte[] b = value == DBNull.Value ? null : kinds[i] == 'b' && value is byte[] bytes ? bytes : Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    U16(b == null ? 0xFFFF : b.Length);
                    if (b != null) Bytes(b);
                }
            }
            return rows.Count;
        }
    }
}
