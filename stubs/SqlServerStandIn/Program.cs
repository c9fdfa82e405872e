// Stand-in for SQL Server: listens on 127.0.0.1 and speaks TDS 7.4 as far as System.Data.SqlClient
// uses it (PRELOGIN without TLS, LOGIN7, SQL batches, RPC, transaction requests, attention); each
// statement runs on the SQLite file of the database (see Engine.cs).
// Usage: SqlServerStandIn --port 14330 --data <folder> [--init <script.sql>]...
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
    static int Main(string[] args)
    {
        int port = 14330;
        string data = null;
        try
        {
            for (int i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--data": data = args[++i]; break;
                    case "--init": Engine.InitScripts.Add(File.ReadAllText(args[++i])); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            if (data == null) throw new ArgumentException("--data is required");
        }
        catch (Exception e) when (e is ArgumentException or IndexOutOfRangeException or FormatException or IOException)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine("usage: SqlServerStandIn --port 14330 --data <folder> [--init <script.sql>]...");
            return 2;
        }
        Engine.Folder = Path.GetFullPath(data);
        Directory.CreateDirectory(Engine.Folder);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SqlServerStandIn listening on 127.0.0.1:{port}, databases in {Engine.Folder}");
        for (int spid = 51; ; spid++)
        {
            var client = listener.AcceptTcpClient();
            var session = new TdsSession(client, spid);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }
}

/// <summary>One client connection: reads TDS messages and answers them.</summary>
sealed class TdsSession
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly int spid;
    readonly Engine engine = new();
    int packetSize = 4096;
    string loginDb;
    long tranId;

    public TdsSession(TcpClient client, int spid)
    {
        this.client = client;
        net = client.GetStream();
        this.spid = spid;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, msg) = Read();
                if (msg == null) return;
                var o = new TdsOut();
                if (type == 0x12) PreLogin(o);
                else if (type == 0x10) { if (!Login(msg, o)) { Send(o); return; } }
                else if (type == 0x06) o.Done(0x20, 0, 0, 0xFD); // attention acknowledged
                else
                {
                    if ((status & 0x08) != 0) engine.Reset(loginDb); // RESETCONNECTION of a pooled connection
                    Request(type, msg, o);
                }
                Send(o);
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { engine.Dispose(); client.Dispose(); }
    }

    (byte, byte, byte[]) Read()
    {
        var body = new MemoryStream();
        var h = new byte[8];
        byte type = 0, status = 0, first = 0;
        bool start = true;
        do
        {
            if (!ReadFull(h, start)) return (0, 0, null);
            if (start) { type = h[0]; first = h[1]; }
            start = false;
            status = h[1];
            var data = new byte[(h[2] << 8 | h[3]) - 8];
            ReadFull(data, false);
            body.Write(data);
        } while ((status & 1) == 0);
        return (type, first, body.ToArray());
    }

    bool ReadFull(byte[] b, bool eofOk)
    {
        for (int n = 0, r; n < b.Length; n += r)
            if ((r = net.Read(b, n, b.Length - n)) == 0)
                return n == 0 && eofOk ? false : throw new IOException("connection closed");
        return true;
    }

    void Send(TdsOut o)
    {
        var data = o.Ms.ToArray();
        int pos = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - pos), len = n + 8;
            net.Write(new byte[] { 0x04, (byte)(pos + n == data.Length ? 1 : 0), (byte)(len >> 8), (byte)len, (byte)(spid >> 8), (byte)spid, id++, 0 });
            net.Write(data, pos, n);
            pos += n;
        } while (pos < data.Length);
    }

    static void PreLogin(TdsOut o)
    {
        // Options VERSION, ENCRYPTION (NOT_SUP: no TLS), INSTOPT, MARS; then their data.
        byte[] opts = { 0, 1, 2, 4 }, lens = { 6, 1, 1, 1 };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            o.W.Write(opts[i]);
            o.W.Write(new[] { (byte)(off >> 8), (byte)off, (byte)0, lens[i] });
            off += lens[i];
        }
        o.W.Write((byte)0xFF);
        o.W.Write(new byte[] { 11, 0, 0, 0, 0, 0, 2, 0, 0 });
    }

    bool Login(byte[] m, TdsOut o)
    {
        // Only the packet size and the database name are read from LOGIN7; the user name and
        // password are never checked, unlike SQL Server, which rejects a login it cannot
        // authenticate.
        packetSize = Math.Clamp((int)BitConverter.ToUInt32(m, 8), 512, 32767);
        var db = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), BitConverter.ToUInt16(m, 70) * 2);
        loginDb = db.Length == 0 ? "master" : db;
        try { engine.Use(loginDb); }
        catch (Exception e)
        {
            o.Error($"Cannot open database \"{loginDb}\" requested by the login. {e.Message}", 4060);
            o.Done(0x02, 0, 0, 0xFD);
            return false;
        }
        o.EnvChange(1, Uni(loginDb), loginDb.Length, Uni("master"), 6);
        o.EnvChange(7, Collation, 5, Array.Empty<byte>(), 0);
        const string prog = "SqlServerStandIn";
        o.W.Write((byte)0xAD);
        o.W.Write((ushort)(10 + prog.Length * 2));
        o.W.Write(new byte[] { 1, 0x74, 0, 0, 4 });
        o.BVar(prog);
        o.W.Write(new byte[] { 11, 0, 0, 0 });
        var size = packetSize.ToString();
        o.EnvChange(4, Uni(size), size.Length, Uni("4096"), 4);
        o.Done(0, 0, 0, 0xFD);
        return true;
    }

    static byte[] Uni(string s) => Encoding.Unicode.GetBytes(s);

    void Request(byte type, byte[] m, TdsOut o)
    {
        int p = (int)BitConverter.ToUInt32(m, 0); // skip ALL_HEADERS
        bool rpc = type == 0x03;
        o.InProc = rpc;
        try
        {
            // Bulk load and any other message type end in an error here, whereas SQL Server also
            // accepts the bulk load requests that SqlBulkCopy sends.
            if (type == 0x01) engine.Batch(Encoding.Unicode.GetString(m, p, m.Length - p), new(), o);
            else if (rpc) Rpc(m, p, o);
            else if (type == 0x0E) Transaction(BitConverter.ToUInt16(m, p), o);
            else throw new NotSupportedException($"TDS message type 0x{type:X2} not supported");
            o.End(rpc, false);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("error: " + e.Message);
            o.Error(e.Message);
            o.End(rpc, true);
        }
    }

    /// <summary>
    /// Only begin, commit and rollback are handled; a save point request ends in an error, whereas
    /// SQL Server supports it. The isolation level and transaction name sent with a begin request
    /// are ignored.
    /// </summary>
    void Transaction(int request, TdsOut o)
    {
        var id = BitConverter.GetBytes(tranId);
        switch (request)
        {
            case 5: // TM_BEGIN_XACT
                engine.Begin();
                id = BitConverter.GetBytes(++tranId);
                o.EnvChange(8, id, 8, Array.Empty<byte>(), 0);
                break;
            case 7: // TM_COMMIT_XACT
                engine.Commit();
                o.EnvChange(9, Array.Empty<byte>(), 0, id, 8);
                break;
            case 8: // TM_ROLLBACK_XACT
                engine.Rollback();
                o.EnvChange(10, Array.Empty<byte>(), 0, id, 8);
                break;
            default: throw new NotSupportedException($"Transaction manager request {request} not supported");
        }
    }

    void Rpc(byte[] m, int p, TdsOut o)
    {
        int nameLen = BitConverter.ToUInt16(m, p);
        string proc;
        if (nameLen == 0xFFFF)
        {
            int procId = BitConverter.ToUInt16(m, p + 2);
            // Only sp_executesql is accepted by id; SQL Server also accepts the other well-known
            // procedure ids, such as sp_prepare and sp_execute.
            proc = procId == 10 ? "sp_executesql" : throw new NotSupportedException($"Procedure id {procId} not supported");
            p += 4;
        }
        else { proc = Encoding.Unicode.GetString(m, p + 2, nameLen * 2); p += 2 + nameLen * 2; }
        p += 2; // option flags
        var args = new List<(string, object)>();
        while (p < m.Length && m[p] < 0x80)
        {
            string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2).ToLowerInvariant();
            p += 1 + m[p] * 2 + 1; // name, status flags
            args.Add((name, Value(m, ref p)));
        }
        var prms = new Dictionary<string, object>();
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            for (int i = 2; i < args.Count; i++) prms[args[i].Item1] = args[i].Item2;
            engine.Batch((string)args[0].Item2, prms, o);
        }
        else
        {
            foreach (var (n, v) in args) prms[n.StartsWith('@') ? n : "@" + n] = v;
            engine.CallProcedure(proc, prms, o);
        }
    }

    /// <summary>Reads a parameter's TYPE_INFO and value; gives string, long, double, byte[] or DBNull.</summary>
    static object Value(byte[] m, ref int p)
    {
        byte t = m[p++];
        int len;
        // Decimal, numeric, money, uniqueidentifier, date, time, datetime2 and datetimeoffset
        // parameters are rejected here, although SQL Server accepts them; SqlClient sends a
        // decimal value as decimal, so such a parameter fails in this stub.
        switch (t)
        {
            case 0x30: len = 1; break;            // tinyint
            case 0x34: len = 2; break;            // smallint
            case 0x38: case 0x3B: len = 4; break; // int, real
            case 0x7F: case 0x3E: case 0x3D: len = 8; break; // bigint, float, datetime
            case 0x32: len = 1; t = 0x68; break;  // bit
            case 0x26: case 0x68: case 0x6D: case 0x6F: p++; len = m[p++]; break; // INTN, BITN, FLTN, DATETIMN
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // (n)varchar, (n)char, binary
                {
                    int max = BitConverter.ToUInt16(m, p);
                    p += t is 0xA5 or 0xAD ? 2 : 7; // max length and collation
                    byte[] b;
                    if (max == 0xFFFF) // PLP: nvarchar(max), varchar(max)
                    {
                        ulong total = BitConverter.ToUInt64(m, p);
                        p += 8;
                        if (total == ulong.MaxValue) return DBNull.Value;
                        var ms = new MemoryStream();
                        for (int c; (c = (int)BitConverter.ToUInt32(m, p)) != 0; p += 4 + c) ms.Write(m, p + 4, c);
                        p += 4;
                        b = ms.ToArray();
                    }
                    else
                    {
                        len = BitConverter.ToUInt16(m, p);
                        p += 2;
                        if (len == 0xFFFF) return DBNull.Value;
                        b = m[p..(p += len)];
                    }
                    return t is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : t is 0xA7 or 0xAF ? Encoding.Latin1.GetString(b) : b;
                }
            default: throw new NotSupportedException($"TDS parameter type 0x{t:X2} not supported");
        }
        if (len == 0) return DBNull.Value;
        var s = new ReadOnlySpan<byte>(m, p, len);
        p += len;
        switch (t)
        {
            case 0x68: return s[0] != 0 ? 1L : 0L;
            case 0x6D: case 0x3B: case 0x3E: return len == 4 ? BitConverter.ToSingle(s) : BitConverter.ToDouble(s);
            case 0x6F: case 0x3D:
                var d = len == 4
                    ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(s)).AddMinutes(BitConverter.ToUInt16(s[2..]))
                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(s)).AddTicks(BitConverter.ToUInt32(s[4..]) * 10_000_000L / 300);
                return d.ToString("yyyy-MM-dd HH:mm:ss.fff");
            default: return len switch { 1 => (long)s[0], 2 => (long)BitConverter.ToInt16(s), 4 => (long)BitConverter.ToInt32(s), _ => BitConverter.ToInt64(s) };
        }
    }
}
