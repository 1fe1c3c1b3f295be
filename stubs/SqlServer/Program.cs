// Stand-in for SQL Server (TDS front, MariaDB behind).
// It listens on 127.0.0.1 and speaks enough of the TDS protocol for Mono's System.Data.SqlClient and EF6's
// SqlProviderServices: pre-login (no encryption), login, SQL batches, RPC requests (stored procedures and
// sp_executesql) and transaction-manager requests. Every request goes to MariaDB through MySqlConnector, one
// MariaDB connection per client connection. It is not a T-SQL engine: it turns the few T-SQL forms these clients
// send into MariaDB SQL (see TSql below) and calls the MariaDB procedure of the name an RPC request gives.
//
// Usage: dotnet SqlServer.dll <port> "<MySqlConnector connection string>"   (TDS_DEBUG=1 prints every request)
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn;

/// <summary>
/// Imitates a SQL Server front end: Main accepts loopback connections and runs each one on its own
/// background thread as a Session. A Session reads one TDS message at a time. It answers by writing
/// tokens into a TokenWriter buffer, and Flush sends that buffer as reply packets after every
/// request. SQL text goes through TSql.Split and TSql.Translate before MySqlConnector runs it on
/// the session's single MariaDB connection.
/// </summary>
static class Program
{
    public static string ConnectionString;
    public static readonly bool Debug = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("TDS_DEBUG"));

    static void Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: SqlServer <port> \"<MySqlConnector connection string>\"");
            Environment.Exit(2);
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Output parameters of procedures pass through MariaDB session variables (@_tds_oN).
        var csb = new MySqlConnectionStringBuilder(args[1]) { AllowUserVariables = true };
        ConnectionString = csb.ConnectionString;
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{args[0]}, MariaDB database '{csb.Database}'");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }

    public static void Log(string text)
    {
        if (Debug) Console.Error.WriteLine(text);
    }
}

// The column types this stand-in sends (all of them the nullable TDS types).
enum Kind { Bit, Int1, Int2, Int4, Int8, Real, Float, Decimal, DateTime2, NVarChar, NVarCharMax, VarBinaryMax }

record Column(string Name, Kind Kind, int Scale = 0);

record Param(string Name, int Ordinal, bool Output, object Value);

sealed class Session
{
    // packet types
    const int SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
    // tokens
    const int ColMetadata = 0x81, Row = 0xD1, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF, Error = 0xAA,
        EnvChange = 0xE3, LoginAck = 0xAD, ReturnStatus = 0x79, ReturnValue = 0xAC;
    // DONE status bits and the command codes SqlClient looks at
    const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    const int CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;
    // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, ignore case/kana/width, sort id 52 (code page 1252)
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly byte[] Version = { 11, 0, 0x0B, 0xB8 }; // 11.0.3000 (SQL Server 2012)
    static readonly ConcurrentDictionary<string, List<(string Name, string Mode)>> ProcParameters =
        new(StringComparer.OrdinalIgnoreCase);
    static long transactionIds = 0x1000;

    readonly TcpClient client;
    readonly NetworkStream net;
    MySqlConnection db;
    int packetSize = 4096;
    long transaction;
    TokenWriter w = new();
    int lastDone = -1; // where the status of the last DONE token is, to clear its "more" bit

    public Session(TcpClient client)
    {
        this.client = client;
        net = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, data) = ReadMessage();
                if (data == null) break;
                switch (type)
                {
                    case PreLogin: PreLoginReply(); break;
                    case Login7: if (!Login(data)) return; break;
                    case SqlBatch: Batch(data); break;
                    case Rpc: RpcRequest(data); break;
                    case TransactionManager: TransactionRequest(data); break;
                    // This only acknowledges the attention. Each request is read and answered in
                    // full before the next message is read, so nothing is left running to cancel,
                    // whereas SQL Server stops the request in progress.
                    case Attention: WriteDone(Done, DoneAttention, 0, 0); break;
                    default: return;
                }
                Flush();
            }
        }
        catch (Exception e) when (e is IOException or SocketException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    // ---- packets ----

    (int Type, byte[] Data) ReadMessage()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header)) return (0, null);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadExactly(body)) return (0, null);
            message.Write(body);
            if ((header[1] & 1) != 0) return (header[0], message.ToArray());
        }
    }

    bool ReadExactly(byte[] buffer)
    {
        for (int n = 0; n < buffer.Length;)
        {
            int read = net.Read(buffer, n, buffer.Length - n);
            if (read <= 0) return false;
            n += read;
        }
        return true;
    }

    void Flush()
    {
        if (w.Ms.Length == 0) return;
        byte[] data = w.Ms.ToArray();
        w = new TokenWriter();
        lastDone = -1;
        int offset = 0, id = 1;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - offset);
            var packet = new byte[n + 8];
            packet[0] = Reply;
            packet[1] = (byte)(offset + n >= data.Length ? 1 : 0); // end of message
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = (byte)id++;
            Array.Copy(data, offset, packet, 8, n);
            net.Write(packet);
            offset += n;
        } while (offset < data.Length);
    }

    // ---- pre-login and login ----

    void PreLoginReply()
    {
        // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP (the login stays in clear), INSTOPT = 0 (instance matches), MARS off
        var options = new (int Id, byte[] Value)[]
        {
            (0, new byte[] { Version[0], Version[1], Version[2], Version[3], 0, 0 }),
            (1, new byte[] { 2 }), (2, new byte[] { 0 }), (4, new byte[] { 0 })
        };
        int offset = options.Length * 5 + 1;
        foreach (var (id, value) in options)
        {
            w.U8(id); w.U8(offset >> 8); w.U8(offset); w.U8(0); w.U8(value.Length);
            offset += value.Length;
        }
        w.U8(0xFF);
        foreach (var (_, value) in options) w.Raw(value);
    }

    /// <summary>
    /// The user name and password in LOGIN7 are never read, and every login succeeds once MariaDB
    /// accepts the connection. SQL Server checks the credentials instead. Pre-login also offers no
    /// encryption, whereas SQL Server can negotiate TLS.
    /// </summary>
    bool Login(byte[] data)
    {
        int requested = BitConverter.ToInt32(data, 8); // LOGIN7 PacketSize
        try
        {
            db = new MySqlConnection(Program.ConnectionString);
            db.Open();
        }
        catch (Exception e)
        {
            WriteError(18456, "Login failed: " + e.Message, 14);
            WriteDone(Done, DoneError, 0, 0);
            Flush();
            return false;
        }
        int size = requested is >= 512 and <= 32767 ? requested : 4096;
        WriteEnvChange(1, db.Database, "master");
        WriteEnvChange(2, "us_english", "");
        w.Token(EnvChange, () => { w.U8(7); w.U8(Collation.Length); w.Raw(Collation); w.U8(0); });
        WriteEnvChange(4, size.ToString(), "4096");
        w.Token(LoginAck, () =>
        {
            w.U8(1); // SQL_TSQL
            // This always reports TDS 7.4, whatever version the client's LOGIN7 asked for. SQL
            // Server answers with the version it agreed on.
            w.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            w.BVarChar("TDS stand-in for MariaDB");
            w.Raw(Version);
        });
        WriteDone(Done, 0, 0, 0);
        Flush();
        packetSize = size;
        return true;
    }

    // ---- requests ----

    // ALL_HEADERS (its total length comes first) is skipped: the transaction descriptor in it is accepted as it is,
    // since this connection has one MariaDB session and so at most one transaction.
    static int SkipAllHeaders(byte[] data) => BitConverter.ToInt32(data, 0);

    void Batch(byte[] data)
    {
        int at = SkipAllHeaders(data);
        string sql = Encoding.Unicode.GetString(data, at, data.Length - at);
        Program.Log("BATCH " + sql);
        RunText(sql, new List<Param>(), Done);
        if (lastDone >= 0) w.Ms.GetBuffer()[lastDone] &= unchecked((byte)~DoneMore);
        else WriteDone(Done, 0, 0, 0);
    }

    void RpcRequest(byte[] data)
    {
        var r = new Reader(data, SkipAllHeaders(data));
        bool ok;
        try
        {
            int nameLength = r.U16();
            string proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "") : r.Ucs2(nameLength);
            proc = proc.Split('.')[^1].Trim('[', ']');
            r.U16(); // option flags
            var parameters = new List<Param>();
            while (!r.End && r.Peek() < 0x80) // 0x80/0xFF/0xFE would start another RPC of the same request
            {
                string name = r.Ucs2(r.U8());
                int status = r.U8();
                object value = ReadValue(r);
                parameters.Add(new Param(name, parameters.Count, (status & 1) != 0, (status & 2) != 0 ? DBNull.Value : value));
            }
            Program.Log($"RPC {proc}(" + string.Join(", ", parameters.Select(p => $"{p.Name}{(p.Output ? " OUT" : "")}={Show(p.Value)}")) + ")");
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                // @stmt, then @params (the declarations), then the parameters themselves
                ok = RunText(parameters[0].Value as string ?? "", parameters.Skip(2).ToList(), DoneInProc);
                if (ok) { w.U8(ReturnStatus); w.U32(0); }
            }
            else ok = CallProcedure(proc, parameters);
        }
        catch (Exception e)
        {
            Fail(e, DoneInProc);
            ok = false;
        }
        WriteDone(DoneProc, ok ? 0 : DoneError, 0, 0);
    }

    void TransactionRequest(byte[] data)
    {
        var r = new Reader(data, SkipAllHeaders(data));
        int request = r.U16();
        Program.Log("TRANSACTION request " + request);
        try
        {
            switch (request)
            {
                // The isolation level and transaction name that follow the begin request are not
                // read. SQL Server applies the requested isolation level to the new transaction.
                case 5: // begin
                    Execute("START TRANSACTION");
                    transaction = Interlocked.Increment(ref transactionIds);
                    w.Token(EnvChange, () => { w.U8(8); w.U8(8); w.U64((ulong)transaction); w.U8(0); });
                    break;
                case 7: // commit
                case 8: // rollback
                    Execute(request == 7 ? "COMMIT" : "ROLLBACK");
                    w.Token(EnvChange, () => { w.U8(request == 7 ? 9 : 10); w.U8(0); w.U8(8); w.U64((ulong)transaction); });
                    transaction = 0;
                    break;
                default:
                    // Savepoints, promotion and the other transaction-manager requests, which SQL
                    // Server accepts, end here as an error token.
                    throw new NotSupportedException($"transaction manager request {request}");
            }
            WriteDone(Done, 0, 0, 0);
        }
        catch (Exception e)
        {
            Fail(e, Done);
            w.Ms.GetBuffer()[lastDone] &= unchecked((byte)~DoneMore);
        }
    }

    void Execute(string sql)
    {
        using var cmd = new MySqlCommand(sql, db);
        cmd.ExecuteNonQuery();
    }

    // Runs a batch (or the @stmt of sp_executesql) statement by statement; false after an error.
    bool RunText(string tsql, List<Param> parameters, int doneToken)
    {
        foreach (string statement in TSql.Split(tsql))
        {
            try
            {
                RunStatement(statement, parameters, doneToken);
            }
            catch (Exception e)
            {
                Fail(e, doneToken);
                return false;
            }
        }
        return true;
    }

    void RunStatement(string statement, List<Param> parameters, int doneToken)
    {
        string verb = TSql.FirstWord(statement);
        // Session options are ignored, so SET NOCOUNT ON still leaves row counts in every DONE
        // token. SQL Server drops those counts.
        if (verb == "SET" && !statement.TrimStart()[3..].TrimStart().StartsWith('@'))
        {
            // session options (SET NOCOUNT, ANSI_NULLS, ...): nothing to do here
            WriteDone(doneToken, DoneMore, 0, 0);
            return;
        }
        // Any statement containing serverproperty gets one unnamed INT column with the value 3,
        // whatever property or other columns it asks for. SQL Server evaluates the call.
        if (statement.Contains("serverproperty", StringComparison.OrdinalIgnoreCase))
        {
            // EF6 asks once for the engine edition: 3 is an on-premises edition (5 would be Azure)
            var column = new Column("", Kind.Int4);
            WriteColumns(new[] { column });
            w.U8(Row);
            WriteValue(column, 3);
            WriteDone(doneToken, DoneMore | DoneCount, CmdSelect, 1);
            return;
        }
        var bitColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        string sql = TSql.Translate(statement, bitColumns);
        Program.Log("  => " + sql);
        using var cmd = new MySqlCommand(sql, db);
        foreach (var p in parameters)
            cmd.Parameters.AddWithValue(p.Name.StartsWith('@') ? p.Name : "@" + p.Name, p.Value);
        using var reader = cmd.ExecuteReader();
        if (!SendResults(reader, doneToken, bitColumns))
        {
            int count = reader.RecordsAffected;
            int command = verb switch { "INSERT" => CmdInsert, "UPDATE" => CmdUpdate, "DELETE" => CmdDelete, _ => 0 };
            WriteDone(doneToken, DoneMore | (count >= 0 ? DoneCount : 0), command, Math.Max(count, 0));
        }
    }

    // CALL of the MariaDB procedure: the caller's parameters are matched to the declared ones by name; one the caller
    // leaves out gets NULL; OUT/INOUT ones pass through session variables and come back as RETURNVALUE tokens.
    bool CallProcedure(string name, List<Param> parameters)
    {
        var declared = DeclaredParameters(name);
        var args = new List<string>();
        var assignments = new List<string>();
        var outputs = new List<(Param Param, string Variable)>();
        using var cmd = new MySqlCommand("", db);
        for (int i = 0; i < declared.Count; i++)
        {
            var p = parameters.FirstOrDefault(x => x.Name.TrimStart('@').Equals(declared[i].Name, StringComparison.OrdinalIgnoreCase));
            // A declared parameter the caller did not send becomes NULL. SQL Server would use the
            // procedure's default value or fail because the parameter is missing.
            cmd.Parameters.AddWithValue("@_tds_p" + i, p?.Value ?? DBNull.Value);
            if (declared[i].Mode == "IN")
            {
                args.Add("@_tds_p" + i);
                continue;
            }
            assignments.Add($"@_tds_o{i} = @_tds_p{i}");
            args.Add("@_tds_o" + i);
            if (p != null && p.Output) outputs.Add((p, "@_tds_o" + i));
        }
        if (assignments.Count > 0)
        {
            cmd.CommandText = "SET " + string.Join(", ", assignments);
            cmd.ExecuteNonQuery();
        }
        cmd.CommandText = $"CALL `{name.Replace("`", "``")}`({string.Join(", ", args)})";
        Program.Log("  => " + cmd.CommandText);
        using (var reader = cmd.ExecuteReader())
            SendResults(reader, DoneInProc, new HashSet<string>());
        var values = new object[outputs.Count];
        if (outputs.Count > 0)
        {
            cmd.CommandText = "SELECT " + string.Join(", ", outputs.Select(o => o.Variable));
            using var reader = cmd.ExecuteReader();
            reader.Read();
            reader.GetValues(values);
        }
        // The return status is always 0, because MariaDB procedures have no return value. SQL
        // Server sends the value of the procedure's RETURN statement.
        w.U8(ReturnStatus);
        w.U32(0);
        for (int i = 0; i < outputs.Count; i++)
        {
            var column = ColumnFor(outputs[i].Param.Name, values[i]);
            w.U8(ReturnValue);
            w.U16(outputs[i].Param.Ordinal);
            w.BVarChar(outputs[i].Param.Name);
            w.U8(1); // output parameter
            w.U32(0);
            w.U16(1); // nullable
            WriteTypeInfo(column);
            WriteValue(column, values[i]);
        }
        return true;
    }

    List<(string Name, string Mode)> DeclaredParameters(string proc)
    {
        if (ProcParameters.TryGetValue(proc, out var cached)) return cached;
        var list = new List<(string, string)>();
        using var cmd = new MySqlCommand(
            "SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() " +
            "AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION", db);
        cmd.Parameters.AddWithValue("@name", proc);
        using (var reader = cmd.ExecuteReader())
            while (reader.Read()) list.Add((reader.GetString(0), reader.GetString(1)));
        if (list.Count > 0) ProcParameters[proc] = list; // a procedure without parameters (or a missing one) is asked again
        return list;
    }

    // ---- results ----

    // Sends every result set of the reader (COLMETADATA, ROWs, DONE with the row count); false when there was none.
    bool SendResults(MySqlDataReader reader, int doneToken, HashSet<string> bitColumns)
    {
        bool any = false;
        do
        {
            if (reader.FieldCount == 0) continue;
            any = true;
            var schema = reader.GetColumnSchema();
            var columns = schema.Select((c, i) => new Column(c.ColumnName,
                bitColumns.Contains(c.ColumnName) ? Kind.Bit : KindOf(reader.GetFieldType(i), c.ColumnSize ?? 0),
                Math.Clamp(c.NumericScale ?? 4, 0, 28))).ToArray();
            WriteColumns(columns);
            long rows = 0;
            while (reader.Read())
            {
                long mark = w.Ms.Position;
                try
                {
                    w.U8(Row);
                    for (int i = 0; i < columns.Length; i++) WriteValue(columns[i], reader.GetValue(i));
                }
                catch
                {
                    w.Ms.SetLength(mark); // no half-written row before the ERROR token
                    throw;
                }
                rows++;
            }
            WriteDone(doneToken, DoneMore | DoneCount, CmdSelect, rows);
        } while (reader.NextResult());
        return any;
    }

    // The TDS type follows the CLR type MySqlConnector gives (MariaDB TINYINT(1) comes as bool → BIT).
    static Kind KindOf(Type type, int size) => Type.GetTypeCode(type) switch
    {
        TypeCode.Boolean => Kind.Bit,
        TypeCode.Byte => Kind.Int1,
        TypeCode.SByte or TypeCode.Int16 => Kind.Int2,
        TypeCode.UInt16 or TypeCode.Int32 => Kind.Int4,
        TypeCode.UInt32 or TypeCode.Int64 or TypeCode.UInt64 => Kind.Int8,
        TypeCode.Single => Kind.Real,
        TypeCode.Double => Kind.Float,
        TypeCode.Decimal => Kind.Decimal,
        TypeCode.DateTime => Kind.DateTime2,
        _ when type == typeof(byte[]) => Kind.VarBinaryMax,
        _ => size is > 0 and <= 4000 ? Kind.NVarChar : Kind.NVarCharMax,
    };

    static Column ColumnFor(string name, object value) => value switch
    {
        null or DBNull => new Column(name, Kind.NVarChar),
        string s => new Column(name, s.Length <= 4000 ? Kind.NVarChar : Kind.NVarCharMax),
        decimal d => new Column(name, Kind.Decimal, d.Scale),
        _ => new Column(name, KindOf(value.GetType(), 4000)),
    };

    void WriteColumns(Column[] columns)
    {
        w.U8(ColMetadata);
        w.U16(columns.Length);
        foreach (var c in columns)
        {
            w.U32(0); // user type
            w.U16(1); // nullable: SqlClient reads the row data of a column without this flag in the fixed-length format
            WriteTypeInfo(c);
            w.BVarChar(c.Name.Length > 128 ? c.Name[..128] : c.Name);
        }
    }

    void WriteTypeInfo(Column c)
    {
        switch (c.Kind)
        {
            case Kind.Bit: w.U8(0x68); w.U8(1); break; // BITN
            case Kind.Int1: w.U8(0x26); w.U8(1); break; // INTN
            case Kind.Int2: w.U8(0x26); w.U8(2); break;
            case Kind.Int4: w.U8(0x26); w.U8(4); break;
            case Kind.Int8: w.U8(0x26); w.U8(8); break;
            case Kind.Real: w.U8(0x6D); w.U8(4); break; // FLTN
            case Kind.Float: w.U8(0x6D); w.U8(8); break;
            case Kind.Decimal: w.U8(0x6A); w.U8(17); w.U8(38); w.U8(c.Scale); break; // DECIMALN(38, scale)
            case Kind.DateTime2: w.U8(0x2A); w.U8(7); break; // DATETIME2N(7)
            case Kind.NVarChar: w.U8(0xE7); w.U16(8000); w.Raw(Collation); break; // NVARCHAR(4000)
            case Kind.NVarCharMax: w.U8(0xE7); w.U16(0xFFFF); w.Raw(Collation); break; // NVARCHAR(MAX)
            case Kind.VarBinaryMax: w.U8(0xA5); w.U16(0xFFFF); break; // VARBINARY(MAX)
        }
    }

    void WriteValue(Column c, object v)
    {
        if (v is null or DBNull)
        {
            if (c.Kind == Kind.NVarChar) w.U16(0xFFFF);
            else if (c.Kind is Kind.NVarCharMax or Kind.VarBinaryMax) w.U64(ulong.MaxValue);
            else w.U8(0);
            return;
        }
        switch (c.Kind)
        {
            case Kind.Bit: w.U8(1); w.U8(Convert.ToBoolean(v) ? 1 : 0); break;
            case Kind.Int1: w.U8(1); w.U8(Convert.ToByte(v)); break;
            case Kind.Int2: w.U8(2); w.U16(Convert.ToInt16(v)); break;
            case Kind.Int4: w.U8(4); w.U32(Convert.ToInt32(v)); break;
            case Kind.Int8: w.U8(8); w.U64((ulong)Convert.ToInt64(v)); break;
            case Kind.Real: w.U8(4); w.Raw(BitConverter.GetBytes(Convert.ToSingle(v))); break;
            case Kind.Float: w.U8(8); w.Raw(BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case Kind.Decimal:
                {
                    decimal d = Math.Round(Convert.ToDecimal(v), c.Scale);
                    int[] bits = decimal.GetBits(d);
                    var mantissa = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
                    mantissa *= BigInteger.Pow(10, c.Scale - d.Scale);
                    var magnitude = new byte[16];
                    mantissa.ToByteArray(isUnsigned: true).CopyTo(magnitude, 0);
                    w.U8(17); w.U8(d < 0 ? 0 : 1); w.Raw(magnitude);
                    break;
                }
            case Kind.DateTime2:
                {
                    var d = Convert.ToDateTime(v);
                    long time = d.TimeOfDay.Ticks, days = d.Date.Ticks / TimeSpan.TicksPerDay;
                    w.U8(8);
                    for (int i = 0; i < 5; i++) w.U8((int)(time >> (8 * i)));
                    for (int i = 0; i < 3; i++) w.U8((int)(days >> (8 * i)));
                    break;
                }
            case Kind.NVarChar:
                {
                    byte[] b = Encoding.Unicode.GetBytes(Text(v));
                    w.U16(b.Length); w.Raw(b);
                    break;
                }
            case Kind.NVarCharMax: WritePlp(Encoding.Unicode.GetBytes(Text(v))); break;
            case Kind.VarBinaryMax: WritePlp(v as byte[] ?? Encoding.UTF8.GetBytes(Text(v))); break;
        }
    }

    static string Text(object v) => v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture);

    void WritePlp(byte[] b)
    {
        w.U64((ulong)b.Length);
        if (b.Length > 0) { w.U32(b.Length); w.Raw(b); }
        w.U32(0); // terminator chunk
    }

    void WriteDone(int token, int status, int command, long count)
    {
        if (token == Done) lastDone = (int)w.Ms.Position + 1;
        w.U8(token); w.U16(status); w.U16(command); w.U64((ulong)count);
    }

    void WriteEnvChange(int type, string now, string before) =>
        w.Token(EnvChange, () => { w.U8(type); w.BVarChar(now); w.BVarChar(before); });

    void WriteError(int number, string message, int severity = 16) => w.Token(Error, () =>
    {
        w.U32(number); w.U8(1); w.U8(severity);
        w.U16(message.Length); w.Raw(Encoding.Unicode.GetBytes(message));
        w.BVarChar("MariaDB"); w.BVarChar(""); w.U32(1);
    });

    // A MariaDB error (or any other) becomes an ERROR token of class 16 and a DONE with the error bit:
    // SqlClient throws SqlException with the message.
    void Fail(Exception e, int doneToken)
    {
        Program.Log("  !! " + e.Message);
        if (e is not MySqlException) Console.Error.WriteLine(e);
        // The number the client sees in SqlException.Number is MariaDB's error code, or 50000 for
        // other exceptions. Code that tests for SQL Server error numbers will therefore not find
        // them here.
        WriteError(e is MySqlException m ? m.Number : 50000, e.Message);
        WriteDone(doneToken, DoneError | DoneMore, 0, 0);
    }

    // ---- parameter values of RPC requests ----

    static object ReadValue(Reader r)
    {
        int type = r.U8();
        switch (type)
        {
            case 0x26: // INTN
                {
                    r.U8();
                    int n = r.U8();
                    return n switch { 0 => DBNull.Value, 1 => (byte)r.U8(), 2 => (short)r.U16(), 4 => r.I32(), _ => r.I64() };
                }
            case 0x68: // BITN
                r.U8();
                return r.U8() == 0 ? DBNull.Value : r.U8() != 0;
            case 0x6D: // FLTN
                {
                    r.U8();
                    int n = r.U8();
                    return n == 0 ? DBNull.Value : n == 4 ? BitConverter.ToSingle(r.Bytes(4)) : BitConverter.ToDouble(r.Bytes(8));
                }
            case 0x6A: // DECIMALN
            case 0x6C: // NUMERICN
                {
                    r.U8(); r.U8(); // length, precision
                    int scale = r.U8(), n = r.U8();
                    if (n == 0) return DBNull.Value;
                    bool positive = r.U8() == 1;
                    var magnitude = new byte[16];
                    r.Bytes(n - 1).CopyTo(magnitude, 0);
                    return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4),
                        BitConverter.ToInt32(magnitude, 8), !positive, (byte)scale);
                }
            case 0x6E: // MONEYN
                {
                    r.U8();
                    int n = r.U8();
                    if (n == 0) return DBNull.Value;
                    if (n == 4) return r.I32() / 10000m;
                    long high = r.I32(), low = (uint)r.I32();
                    return (high << 32 | low) / 10000m;
                }
            case 0x6F: // DATETIMN
                {
                    r.U8();
                    int n = r.U8();
                    var origin = new DateTime(1900, 1, 1);
                    if (n == 0) return DBNull.Value;
                    if (n == 4) return origin.AddDays(r.U16()).AddMinutes(r.U16());
                    int days = r.I32();
                    long ticks = (uint)r.I32();
                    return origin.AddDays(days).AddTicks((ticks * TimeSpan.TicksPerSecond + 150) / 300);
                }
            case 0x28: // DATEN
                return r.U8() == 0 ? DBNull.Value : DateTime.MinValue.AddDays(r.UInt(3));
            case 0x2A: // DATETIME2N
                {
                    int scale = r.U8(), n = r.U8();
                    if (n == 0) return DBNull.Value;
                    long time = r.UInt(n - 3) * (long)Math.Pow(10, 7 - scale);
                    return new DateTime(r.UInt(3) * TimeSpan.TicksPerDay + time);
                }
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
            case 0xA7: // VARCHAR
            case 0xAF: // CHAR
                {
                    int max = r.U16();
                    r.Bytes(5); // collation
                    byte[] b = max == 0xFFFF ? r.Plp() : r.ShortBytes();
                    if (b == null) return DBNull.Value;
                    return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(1252).GetString(b);
                }
            case 0xA5: // VARBINARY
            case 0xAD: // BINARY
                {
                    int max = r.U16();
                    return (max == 0xFFFF ? r.Plp() : r.ShortBytes()) ?? (object)DBNull.Value;
                }
            default:
                // Types such as UNIQUEIDENTIFIER, TIME and DATETIMEOFFSET are not read, so a
                // parameter of one of them fails the whole RPC request. SQL Server accepts these
                // types.
                throw new NotSupportedException($"parameter of TDS type 0x{type:X2}");
        }
    }

    static string Show(object v) => v switch
    {
        DBNull => "NULL",
        string s => "'" + (s.Length > 200 ? s[..200] + "…" : s) + "'",
        byte[] b => $"<{b.Length} bytes>",
        _ => Text(v),
    };
}

sealed class TokenWriter
{
    public readonly MemoryStream Ms = new();
    public void U8(int v) => Ms.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void U32(long v) { for (int i = 0; i < 4; i++) U8((int)(v >> (8 * i))); }
    public void U64(ulong v) { for (int i = 0; i < 8; i++) U8((int)(v >> (8 * i))); }
    public void Raw(byte[] b) => Ms.Write(b);
    public void BVarChar(string s) { U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

    // a token whose body follows a 2-byte length
    public void Token(int token, Action body)
    {
        U8(token);
        long at = Ms.Position;
        U16(0);
        body();
        long end = Ms.Position;
        Ms.Position = at;
        U16((int)(end - at - 2));
        Ms.Position = end;
    }
}

sealed class Reader
{
    readonly byte[] b;
    int pos;
    public Reader(byte[] b, int pos) { this.b = b; this.pos = pos; }
    public bool End => pos >= b.Length;
    public int Peek() => b[pos];
    public int U8() => b[pos++];
    public int U16() { pos += 2; return b[pos - 2] | b[pos - 1] << 8; }
    public int I32() { pos += 4; return BitConverter.ToInt32(b, pos - 4); }
    public long I64() { pos += 8; return BitConverter.ToInt64(b, pos - 8); }
    public long UInt(int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)b[pos++] << (8 * i); return v; }
    public byte[] Bytes(int n) { pos += n; return b[(pos - n)..pos]; }
    public string Ucs2(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    public byte[] ShortBytes()
    {
        int n = U16();
        return n == 0xFFFF ? null : Bytes(n);
    }

    // partially length-prefixed: total length (or all ones for NULL), chunks, a zero-length chunk
    public byte[] Plp()
    {
        if (BitConverter.ToUInt64(b, pos) == ulong.MaxValue) { pos += 8; return null; }
        pos += 8;
        var data = new MemoryStream();
        for (int n; (n = I32()) > 0;) data.Write(Bytes(n));
        return data.ToArray();
    }
}

// The T-SQL these clients send, turned into MariaDB SQL.
static class TSql
{
    static readonly string[] StatementStarts = { "SELECT", "INSERT", "UPDATE", "DELETE" };

    public static string FirstWord(string sql, int at = 0)
    {
        while (at < sql.Length && char.IsWhiteSpace(sql[at])) at++;
        int start = at;
        while (at < sql.Length && IsWordChar(sql[at])) at++;
        return sql[start..at].ToUpperInvariant();
    }

    static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c is '_' or '@' or '#' or '$';

    // Index of the closing quote/bracket of the one at `at` (a doubled one inside is part of the text).
    static int Closing(string sql, int at, char close)
    {
        for (int i = at + 1; i < sql.Length; i++)
        {
            if (sql[i] != close) continue;
            if (i + 1 < sql.Length && sql[i + 1] == close) { i++; continue; }
            return i;
        }
        return sql.Length - 1;
    }

    // Statements end at ';' or where a line begins with SELECT/INSERT/UPDATE/DELETE outside parentheses
    // (EF6 writes its INSERT and the SELECT of the new key on separate lines, with nothing between).
    public static List<string> Split(string sql)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (c == '\'') i = Closing(sql, i, '\'');
            else if (c == '[') i = Closing(sql, i, ']');
            else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                int end = sql.IndexOf('\n', i);
                i = end < 0 ? sql.Length : end - 1;
            }
            else if (c == '(') depth++;
            else if (c == ')') depth--;
            else if (depth == 0 && (c == ';' || c == '\n' && StatementStarts.Contains(FirstWord(sql, i + 1))))
            {
                parts.Add(sql[start..i]);
                start = i + 1;
            }
        }
        parts.Add(sql[start..]);
        return parts.Where(p => p.Trim().Length > 0).ToList();
    }

    sealed class Level
    {
        public bool Cast;      // the parentheses of CAST( ... AS type)
        public string Limit;   // from SELECT TOP (n) at this level
    }

    // [name] → `name`, [dbo]. / dbo. dropped, N'…' → '…', SELECT TOP (n) … → SELECT … LIMIT n,
    // scope_identity() → LAST_INSERT_ID(), @@ROWCOUNT → ROW_COUNT(), CAST(x AS nvarchar(max)) → CAST(x AS CHAR),
    // CAST(x AS int/bit) → CAST(x AS SIGNED); the alias of a CAST(… AS bit) column goes into bitColumns so that
    // the column is sent as BIT.
    public static string Translate(string sql, HashSet<string> bitColumns)
    {
        var o = new StringBuilder();
        var levels = new List<Level> { new() };
        string previous = "";
        bool bitPending = false;
        int i = 0;
        while (i < sql.Length)
        {
            char c = sql[i];
            if (c == '\'')
            {
                int end = Closing(sql, i, '\'');
                o.Append(sql[i..(end + 1)].Replace("\\", "\\\\")); // a backslash is plain text in T-SQL
                i = end + 1;
                previous = "'";
            }
            else if (c == '[')
            {
                int end = Closing(sql, i, ']');
                string name = sql[(i + 1)..end].Replace("]]", "]");
                i = end + 1;
                if (name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i < sql.Length && sql[i] == '.') { i++; continue; }
                o.Append('`').Append(name.Replace("`", "``")).Append('`');
                previous = name.ToUpperInvariant();
            }
            else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                int end = sql.IndexOf('\n', i);
                i = end < 0 ? sql.Length : end;
            }
            else if (c == '(')
            {
                levels.Add(new Level { Cast = previous == "CAST" });
                o.Append(c);
                i++;
                previous = "(";
            }
            else if (c == ')')
            {
                if (levels.Count > 1)
                {
                    if (levels[^1].Limit != null) o.Append(" LIMIT ").Append(levels[^1].Limit);
                    levels.RemoveAt(levels.Count - 1);
                }
                o.Append(c);
                i++;
                previous = ")";
            }
            else if (IsWordChar(c))
            {
                int end = i;
                while (end < sql.Length && IsWordChar(sql[end])) end++;
                string word = sql[i..end], upper = word.ToUpperInvariant();
                i = end;
                bool dot = i < sql.Length && sql[i] == '.';
                if (upper == "N" && i < sql.Length && sql[i] == '\'') continue;
                if (upper == "DBO" && dot) { i++; continue; }
                if (upper == "TOP" && previous is "SELECT" or "DISTINCT")
                {
                    levels[^1].Limit = ReadTop(sql, ref i);
                    continue;
                }
                if (upper == "AS" && levels[^1].Cast)
                {
                    o.Append(word).Append(' ').Append(CastType(sql, ref i, out bool bit));
                    bitPending |= bit;
                    previous = "";
                    continue;
                }
                if (upper == "AS" && bitPending)
                {
                    bitPending = false;
                    string alias = FirstWord(sql.Replace('[', ' ').Replace(']', ' '), i);
                    if (alias.Length > 0) bitColumns.Add(alias);
                }
                o.Append(upper switch
                {
                    "SCOPE_IDENTITY" => "LAST_INSERT_ID",
                    "@@IDENTITY" => "LAST_INSERT_ID()",
                    "@@ROWCOUNT" => "ROW_COUNT()",
                    _ => word,
                });
                previous = upper;
            }
            else
            {
                o.Append(c);
                i++;
                if (!char.IsWhiteSpace(c)) previous = c.ToString();
            }
        }
        if (levels[0].Limit != null) o.Append(" LIMIT ").Append(levels[0].Limit);
        return o.ToString();
    }

    // TOP (n) or TOP n; i is just after TOP
    static string ReadTop(string sql, ref int i)
    {
        while (char.IsWhiteSpace(sql[i])) i++;
        int start = i;
        if (sql[i] == '(')
        {
            int end = sql.IndexOf(')', i);
            i = end + 1;
            return sql[(start + 1)..end].Trim();
        }
        while (i < sql.Length && IsWordChar(sql[i])) i++;
        return sql[start..i];
    }

    // the type after AS inside CAST( ... ), with its arguments; i is just after AS
    static string CastType(string sql, ref int i, out bool bit)
    {
        while (char.IsWhiteSpace(sql[i])) i++;
        int start = i;
        while (i < sql.Length && IsWordChar(sql[i])) i++;
        string type = sql[start..i].ToUpperInvariant();
        int argsAt = i;
        while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
        if (i < sql.Length && sql[i] == '(') i = sql.IndexOf(')', i) + 1;
        else i = argsAt;
        bit = type == "BIT";
        return type switch
        {
            "NVARCHAR" or "VARCHAR" or "NCHAR" or "CHAR" or "NTEXT" or "TEXT" => "CHAR",
            "BIT" or "INT" or "BIGINT" or "SMALLINT" or "TINYINT" => "SIGNED",
            _ => sql[start..i],
        };
    }
}
