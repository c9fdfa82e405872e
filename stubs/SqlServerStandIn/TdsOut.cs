// Stand-in for SQL Server: writes the TDS response tokens (ENVCHANGE, ERROR, DONE, COLMETADATA,
// ROW) of one request; column types come from the SQLite column's declared type, else its value.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

sealed class TdsOut
{
    public readonly MemoryStream Ms = new();
    public readonly BinaryWriter W;
    public bool InProc; // inside an RPC: statements end with DONEINPROC
    int lastDone = -1;

    public TdsOut() => W = new BinaryWriter(Ms, Encoding.Unicode);

    public void BVar(string s)
    {
        W.Write((byte)s.Length);
        W.Write(Encoding.Unicode.GetBytes(s));
    }

    public void EnvChange(byte type, byte[] newValue, int newLen, byte[] oldValue, int oldLen)
    {
        W.Write((byte)0xE3);
        W.Write((ushort)(3 + newValue.Length + oldValue.Length));
        W.Write(type);
        W.Write((byte)newLen);
        W.Write(newValue);
        W.Write((byte)oldLen);
        W.Write(oldValue);
    }

    public void Error(string message, int number = 50000)
    {
        if (message.Length > 4000) message = message[..4000];
        const string server = "SqlServerStandIn";
        W.Write((byte)0xAA);
        W.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
        W.Write(number);
        W.Write((byte)1);  // state
        W.Write((byte)16); // class: the statement failed, the connection stays
        W.Write((ushort)message.Length);
        W.Write(Encoding.Unicode.GetBytes(message));
        BVar(server);
        BVar("");
        // The line number is always 1, where SQL Server reports the line of the failing statement
        // in its batch.
        W.Write(1); // line number
    }

    public void Done(int status, int curCmd, long count, byte token)
    {
        W.Write(token);
        lastDone = (int)Ms.Position;
        W.Write((ushort)status);
        W.Write((ushort)curCmd);
        W.Write(count);
    }

    /// <summary>DONE of one statement; count &lt; 0 when there is no row count.</summary>
    public void StatementDone(string verb, long count)
    {
        int cmd = verb switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
        Done(count >= 0 ? 0x11 : 0x01, cmd, Math.Max(count, 0), InProc ? (byte)0xFF : (byte)0xFD);
    }

    /// <summary>Ends the response: RETURNSTATUS and DONEPROC for an RPC, else the final DONE.</summary>
    public void End(bool rpc, bool error)
    {
        if (rpc)
        {
            W.Write((byte)0x79);
            W.Write(error ? 1 : 0);
            Done(error ? 0x02 : 0, 0xE0, 0, 0xFE);
        }
        else if (error || lastDone < 0) Done(error ? 0x02 : 0, 0, 0, 0xFD);
        else Ms.GetBuffer()[lastDone] &= 0xFE; // the last statement's DONE loses its MORE bit
    }

    /// <summary>COLMETADATA, one ROW per row and DONE with the row count.</summary>
    public void ResultSet(SqliteDataReader r)
    {
        int n = r.FieldCount;
        var decl = new string[n];
        var rows = new List<object[]>();
        while (r.Read())
        {
            var v = new object[n];
            r.GetValues(v);
            rows.Add(v);
            for (int i = 0; i < n; i++)
                if (decl[i] == null) decl[i] = v[i] is DBNull && r.GetDataTypeName(i) == "BLOB" ? null : r.GetDataTypeName(i);
        }
        if (rows.Count == 0)
            for (int i = 0; i < n; i++)
                try { decl[i] = r.GetDataTypeName(i); } catch (InvalidOperationException) { }
        // Convert every value first, so a conversion error leaves nothing half written.
        var kind = new char[n];
        var wide = new bool[n];
        for (int i = 0; i < n; i++)
        {
            kind[i] = Kind(decl[i] ?? "");
            foreach (var row in rows)
            {
                if (row[i] is DBNull) continue;
                var x = row[i] = Convert(kind[i], row[i]);
                wide[i] |= x is long l && (l < int.MinValue || l > int.MaxValue) || x is string s && s.Length > 4000;
            }
        }
        W.Write((byte)0x81);
        W.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            W.Write(0);         // user type
            // Every column is marked nullable, including those SQL Server would report as NOT
            // NULL.
            W.Write((ushort)1); // nullable
            switch (kind[i])
            {
                case 'i': W.Write((byte)0x26); W.Write((byte)(wide[i] ? 8 : 4)); break;
                case 'b': W.Write((byte)0x68); W.Write((byte)1); break;
                case 'f': W.Write((byte)0x6D); W.Write((byte)8); break;
                // Dates are always sent as 8-byte datetime, so date or datetime2 values lose
                // precision to 1/300 second.
                case 'd': W.Write((byte)0x6F); W.Write((byte)8); break;
                default:
                    W.Write((byte)0xE7);
                    W.Write((ushort)(wide[i] ? 0xFFFF : 8000));
                    W.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                    break;
            }
            var name = r.GetName(i);
            BVar(name.Length > 128 ? name[..128] : name);
        }
        foreach (var row in rows)
        {
            W.Write((byte)0xD1);
            for (int i = 0; i < n; i++) Write(kind[i], wide[i], row[i]);
        }
        StatementDone("SELECT", rows.Count);
    }

    static char Kind(string d)
    {
        d = d.ToLowerInvariant();
        bool Has(params string[] w) => w.Any(d.Contains);
        // Decimal, numeric and money columns are sent as float and reach the client as double,
        // where SQL Server sends them as decimal or money.
        return Has("bit", "bool") ? 'b' : Has("int") ? 'i' : Has("real", "floa", "doub", "dec", "num", "money") ? 'f'
            : Has("date", "time") ? 'd' : 's';
    }

    static object Convert(char kind, object v)
    {
        var inv = CultureInfo.InvariantCulture;
        return kind switch
        {
            'i' => System.Convert.ToInt64(v, inv),
            'b' => v is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : System.Convert.ToDouble(v, inv) != 0,
            'f' => System.Convert.ToDouble(v, inv),
            'd' => v is string t ? DateTime.Parse(t, inv) : System.Convert.ToDateTime(v, inv),
            _ => v is byte[] b ? System.Convert.ToHexString(b) : System.Convert.ToString(v, inv),
        };
    }

    void Write(char kind, bool wide, object v)
    {
        if (v is DBNull)
        {
            if (kind != 's') W.Write((byte)0);
            else if (wide) W.Write(ulong.MaxValue);
            else W.Write((ushort)0xFFFF);
            return;
        }
        switch (kind)
        {
            case 'i':
                W.Write((byte)(wide ? 8 : 4));
                if (wide) W.Write((long)v); else W.Write((int)(long)v);
                break;
            case 'b': W.Write((byte)1); W.Write((bool)v ? (byte)1 : (byte)0); break;
            case 'f': W.Write((byte)8); W.Write((double)v); break;
            case 'd':
                var dt = (DateTime)v;
                int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300 / 10_000_000.0);
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                W.Write((byte)8); W.Write(days); W.Write((uint)ticks);
                break;
            default:
                var b = Encoding.Unicode.GetBytes((string)v);
                if (!wide) { W.Write((ushort)b.Length); W.Write(b); break; }
                W.Write((ulong)b.Length);
                if (b.Length > 0) { W.Write(b.Length); W.Write(b); }
                W.Write(0); // PLP terminator
                break;
        }
    }
}
