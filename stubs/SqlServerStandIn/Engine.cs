// Stand-in for SQL Server: one SQLite file per database (<data>/<name>.db, created on first use and
// initialised with the --init scripts). Runs T-SQL batches after rewriting the forms the project
// sends: IF [NOT] EXISTS (...) BEGIN ... END [ELSE BEGIN ... END], BEGIN ... END blocks, USE [db],
// SET NOCOUNT, CREATE PROCEDURE (kept in the table standin_procedures, run when called by RPC),
// [db].[dbo]. and [dbo]. prefixes (another database is attached), INSERT without INTO, GETDATE(),
// N'...' literals, text columns of CREATE TABLE made COLLATE NOCASE, and + between the operands
// of a chain that holds a string literal (-> ||).
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

sealed class Engine : IDisposable
{
    public static string Folder;
    public static readonly List<string> InitScripts = new();
    static readonly object FileLock = new();

    SqliteConnection db;
    string dbName;
    bool inTran;
    readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);

    record struct Tok(string T, char K); // K: ' ' blank/comment, w word, i [quoted] name, s string, p @param, n number, o other

    public void Dispose() => db?.Dispose();

    public void Use(string name)
    {
        if (inTran) throw new InvalidOperationException("USE is not supported inside a transaction");
        var c = OpenFile(name);
        db?.Dispose();
        (db, dbName) = (c, name);
        attached.Clear();
    }

    /// <summary>Pooled connection reused: roll back what is open, go back to the login's database.</summary>
    public void Reset(string loginDb)
    {
        if (inTran) Rollback();
        if (!string.Equals(dbName, loginDb, StringComparison.OrdinalIgnoreCase)) Use(loginDb);
    }

    public void Begin()
    {
        // A second BEGIN throws here, whereas SQL Server nests the transaction and only raises
        // @@TRANCOUNT.
        if (inTran) throw new InvalidOperationException("A transaction is already open on this connection");
        Run("BEGIN");
        inTran = true;
    }

    public void Commit()
    {
        if (!inTran) throw new InvalidOperationException("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        Run("COMMIT");
        inTran = false;
    }

    public void Rollback()
    {
        if (!inTran) throw new InvalidOperationException("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        inTran = false;
        Run("ROLLBACK");
    }

    static string PathOf(string name)
    {
        if (name.Length == 0 || name.Contains("..") || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains('\\'))
            throw new ArgumentException($"Invalid database name \"{name}\"");
        return Path.Combine(Folder, name + ".db");
    }

    static SqliteConnection OpenFile(string name)
    {
        var path = PathOf(name);
        lock (FileLock)
        {
            bool fresh = !File.Exists(path);
            var c = new SqliteConnection($"Data Source={path};Pooling=False;Default Timeout=20");
            c.Open();
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=20000;";
                cmd.ExecuteNonQuery();
            }
            if (!fresh) return c;
            try
            {
                var e = new Engine { db = c, dbName = name };
                foreach (var script in InitScripts)
                    foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                        e.Batch(batch, new(), new TdsOut());
                Console.WriteLine($"database {name} created in {path}");
                return c;
            }
            catch (Exception ex)
            {
                c.Dispose();
                foreach (var f in new[] { path, path + "-wal", path + "-shm" }) File.Delete(f);
                throw new InvalidOperationException("init script failed: " + ex.Message, ex);
            }
        }
    }

    void Attach(string name)
    {
        if (attached.Contains(name)) return;
        OpenFile(name).Dispose(); // creates and initialises it when new
        Run($"ATTACH DATABASE @path AS [{name}]", new() { ["@path"] = PathOf(name) });
        attached.Add(name);
    }

    object Run(string sql, Dictionary<string, object> prms = null)
    {
        using var cmd = Command(sql, prms);
        return cmd.ExecuteScalar();
    }

    SqliteCommand Command(string sql, Dictionary<string, object> prms)
    {
        var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        if (prms != null)
            foreach (var (n, v) in prms) cmd.Parameters.AddWithValue(n, v);
        return cmd;
    }

    public void CallProcedure(string name, Dictionary<string, object> prms, TdsOut o)
    {
        var t = Lex(name);
        name = Name(t[^1]);
        string body = null;
        try { body = Run("SELECT body FROM standin_procedures WHERE name=@n", new() { ["@n"] = name }) as string; }
        catch (SqliteException) { } // no procedure was ever created
        Batch(body ?? throw new InvalidOperationException($"Could not find stored procedure '{name}'."), prms, o);
    }

    public void Batch(string sql, Dictionary<string, object> prms, TdsOut o)
    {
        var t = Lex(sql);
        Exec(t, 0, t.Count, prms, o);
    }

    void Exec(List<Tok> t, int i, int b, Dictionary<string, object> prms, TdsOut o)
    {
        while ((i = Sig(t, i, b)) < b)
        {
            string w = Up(t[i]);
            int j = Sig(t, i + 1, b);
            string next = j < b ? Up(t[j]) : "";
            if (w == ";") i++;
            else if (w == "IF")
            {
                int begin = j;
                for (int depth = 0; begin < b && !(depth == 0 && Up(t[begin]) == "BEGIN"); begin++)
                    depth += t[begin].T == "(" ? 1 : t[begin].T == ")" ? -1 : 0;
                if (begin == b) throw new NotSupportedException("IF without BEGIN ... END is not supported");
                bool cond = Run($"SELECT CASE WHEN {Rewrite(t, i + 1, begin)} THEN 1 ELSE 0 END", prms) is long l && l == 1;
                int end = End(t, begin, b);
                int k = Sig(t, end + 1, b);
                if (cond) Exec(t, begin + 1, end, prms, o);
                if (k < b && Up(t[k]) == "ELSE")
                {
                    int eb = Sig(t, k + 1, b);
                    if (eb == b || Up(t[eb]) != "BEGIN") throw new NotSupportedException("ELSE without BEGIN ... END is not supported");
                    end = End(t, eb, b);
                    if (!cond) Exec(t, eb + 1, end, prms, o);
                }
                i = end + 1;
            }
            else if (w == "BEGIN" && next is not ("TRAN" or "TRANSACTION"))
            {
                int end = End(t, i, b);
                Exec(t, i + 1, end, prms, o);
                i = end + 1;
            }
            else if (w == "USE")
            {
                string old = dbName, name = Name(t[j]);
                Use(name);
                o.EnvChange(1, Encoding.Unicode.GetBytes(name), name.Length, Encoding.Unicode.GetBytes(old), old.Length);
                o.StatementDone("", -1);
                i = j + 1;
            }
            else if (w == "SET" && next == "NOCOUNT") i = Sig(t, j + 1, b) + 1;
            else if (w == "CREATE" && next is "PROC" or "PROCEDURE")
            {
                int n = Sig(t, j + 1, b);
                if (IsDbo(t[n]) && t[n + 1].T == ".") n += 2;
                int a = n;
                for (int depth = 0; a < b && !(depth == 0 && Up(t[a]) == "AS"); a++)
                    depth += t[a].T == "(" ? 1 : t[a].T == ")" ? -1 : 0;
                if (a == b) throw new InvalidOperationException("CREATE PROCEDURE without AS");
                Run("CREATE TABLE IF NOT EXISTS standin_procedures(name TEXT PRIMARY KEY COLLATE NOCASE, body TEXT)");
                Run("INSERT INTO standin_procedures VALUES(@n, @b)",
                    new() { ["@n"] = Name(t[n]), ["@b"] = string.Concat(t.Skip(a + 1).Take(b - a - 1).Select(x => x.T)) });
                o.StatementDone("", -1);
                return;
            }
            else
            {
                int e = i;
                for (int paren = 0, cases = 0; e < b; e++)
                {
                    string u = Up(t[e]);
                    if (u == "(") paren++;
                    else if (u == ")") paren--;
                    else if (u == "CASE") cases++;
                    else if (u == "END" && cases > 0) cases--;
                    else if (paren == 0 && cases == 0 && u is ";" or "END" or "ELSE") break;
                }
                if (e == i) throw new InvalidOperationException($"Incorrect syntax near '{t[i].T}'.");
                Statement(t, i, e, w, prms, o);
                i = e;
            }
        }
    }

    void Statement(List<Tok> t, int a, int b, string verb, Dictionary<string, object> prms, TdsOut o)
    {
        using var cmd = Command(Rewrite(t, a, b), prms);
        using var r = cmd.ExecuteReader();
        // Row counts are sent even after SET NOCOUNT ON, since that statement is skipped; SQL
        // Server leaves them out.
        if (r.FieldCount > 0) o.ResultSet(r);
        else o.StatementDone(verb, verb is "INSERT" or "UPDATE" or "DELETE" ? r.RecordsAffected : -1);
    }

    /// <summary>Index of the END closing the BEGIN at t[i] (CASE ... END counted too).</summary>
    static int End(List<Tok> t, int i, int b)
    {
        for (int depth = 0; i < b; i++)
        {
            string u = Up(t[i]);
            if (u == "CASE" || u == "BEGIN" && Up(t[Sig(t, i + 1, b) is var j && j < b ? j : i]) is not ("TRAN" or "TRANSACTION")) depth++;
            else if (u == "END" && --depth == 0) return i;
        }
        throw new InvalidOperationException("Incorrect syntax: BEGIN without END");
    }

    string Rewrite(List<Tok> t, int a, int b)
    {
        var concat = Concatenations(t, a, b);
        var sb = new StringBuilder();
        int s = Sig(t, a, b);
        bool createTable = s < b && Up(t[s]) == "CREATE" && Up(t[Sig(t, s + 1, b)]) == "TABLE";
        for (int i = a; i < b; i++)
        {
            var x = t[i];
            string u = Up(x);
            if (createTable && u is "CHAR" or "VARCHAR" or "NCHAR" or "NVARCHAR" or "TEXT" or "NTEXT")
            {
                // Text columns compare without regard to case, like the server's default collation.
                int e = i + 1;
                if (e < b && t[e].T == "(") while (e < b && t[e++].T != ")") { }
                // SQLite's NOCASE folds only ASCII letters, whereas a case-insensitive SQL Server
                // collation also matches accented and other non-ASCII letters regardless of case.
                sb.Append(string.Concat(t.Skip(i).Take(e - i).Select(y => y.T))).Append(" COLLATE NOCASE");
                i = e - 1;
            }
            else if ((x.K is 'w' or 'i') && i + 3 < b && t[i + 1].T == "." && IsDbo(t[i + 2]) && t[i + 3].T == ".")
            {
                // [db].[dbo].table: the current database, or another one attached under its name
                string name = Name(x);
                if (!name.Equals(dbName, StringComparison.OrdinalIgnoreCase))
                {
                    Attach(name);
                    sb.Append('[').Append(name).Append("].");
                }
                i += 3;
            }
            else if (IsDbo(x) && i + 1 < b && t[i + 1].T == ".") i++;
            else if (u == "GETDATE" && i + 2 < b && t[i + 1].T == "(" && t[i + 2].T == ")")
            {
                // GETDATE() becomes local time as text with milliseconds, whereas SQL Server
                // returns a datetime value.
                sb.Append("strftime('%Y-%m-%d %H:%M:%f','now','localtime')");
                i += 2;
            }
            else if (u == "INSERT") sb.Append(Up(t[Sig(t, i + 1, b) is var j && j < b ? j : i]) == "INTO" ? "INSERT" : "INSERT INTO");
            else if (x.K == 'p') sb.Append(x.T.ToLowerInvariant());
            else sb.Append(concat.Contains(i) ? "||" : x.T);
        }
        return sb.ToString();
    }

    /// <summary>The + of each chain "operand + operand ..." that holds a string literal.</summary>
    static HashSet<int> Concatenations(List<Tok> t, int a, int b)
    {
        var all = new HashSet<int>();
        var chain = new List<int>();
        bool hasString = false;
        string prev = "";
        void Close()
        {
            // A + chain without a string literal stays arithmetic, so adding two string columns
            // alone is summed by SQLite, where SQL Server concatenates them.
            if (hasString) all.UnionWith(chain);
            chain.Clear();
            hasString = false;
        }
        for (int i = Sig(t, a, b); i < b; prev = t[i].T, i = Sig(t, i + 1, b))
        {
            var x = t[i];
            if (x.T == "+") chain.Add(i);
            else if (x.K is 's' or 'i' or 'w' or 'p' or 'n' || x.T == ".")
            {
                if (prev != "+" && prev != "." && x.T != ".") Close();
                hasString |= x.K == 's';
            }
            else Close();
        }
        Close();
        return all;
    }

    static int Sig(List<Tok> t, int i, int b)
    {
        while (i < b && t[i].K == ' ') i++;
        return i;
    }

    static string Up(Tok x) => x.K == 'w' ? x.T.ToUpperInvariant() : x.K == 'o' ? x.T : "";

    static bool IsDbo(Tok x) => (x.K is 'w' or 'i') && Name(x).Equals("dbo", StringComparison.OrdinalIgnoreCase);

    static string Name(Tok x) => x.K == 'i' ? x.T[1..^1].Replace("]]", "]") : x.T;

    static List<Tok> Lex(string s)
    {
        var l = new List<Tok>();
        for (int i = 0, j; i < s.Length; i = j)
        {
            char c = s[i], d = i + 1 < s.Length ? s[i + 1] : '\0';
            char k;
            j = i + 1;
            if (char.IsWhiteSpace(c))
            {
                while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
                k = ' ';
            }
            else if (c == '-' && d == '-') { j = s.IndexOf('\n', i); j = j < 0 ? s.Length : j; k = ' '; }
            else if (c == '/' && d == '*') { j = s.IndexOf("*/", i + 2); j = j < 0 ? s.Length : j + 2; k = ' '; }
            else if (c == '\'' || (c is 'N' or 'n') && d == '\'')
            {
                if (c != '\'') { i++; j++; } // N'...' -> '...'
                while ((j = s.IndexOf('\'', j)) >= 0 && j + 1 < s.Length && s[j + 1] == '\'') j += 2;
                j = j < 0 ? s.Length : j + 1;
                k = 's';
            }
            else if (c is '[' or '"')
            {
                char close = c == '[' ? ']' : '"';
                while ((j = s.IndexOf(close, j)) >= 0 && j + 1 < s.Length && s[j + 1] == close) j += 2;
                j = j < 0 ? s.Length : j + 1;
                k = 'i';
            }
            else if (char.IsLetter(c) || c is '_' or '@' or '#')
            {
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] is '_' or '@' or '#' or '$')) j++;
                k = c == '@' ? 'p' : 'w';
            }
            else if (char.IsDigit(c))
            {
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '.')) j++;
                k = 'n';
            }
            else k = 'o';
            l.Add(new Tok(s[i..j], k));
        }
        return l;
    }
}
