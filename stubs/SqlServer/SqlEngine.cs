// Stands in for SQL Server: runs the T-SQL subset of scripts and client requests on one SQLite
// database in memory (GO batches, ';' statements, stored procedures, DECLARE/SET/SELECT @v =).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    // An error that reaches the client with a SQL Server error number.
    sealed class SqlError : Exception
    {
        public readonly int Number;

        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    // What one statement gave: a result set when Names is set, else a row count (-1: none).
    sealed class StatementResult
    {
        public string[] Names, Decl;
        public int[] Scales;
        public List<object[]> Rows;
        public long Count = -1;
        public int Command;
    }

    // A procedure from CREATE PROCEDURE: parameters with their default expressions, and the body.
    sealed class Procedure
    {
        public string Name, Body;
        public List<KeyValuePair<string, string>> Params = new List<KeyValuePair<string, string>>();
    }

    sealed class SqlEngine : IDisposable
    {
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        static readonly Regex ProcHead = new Regex(@"^(?:CREATE|ALTER|CREATE\s+OR\s+ALTER)\s+PROC(?:EDURE)?\s+([\w.\[\]#]+)", Options);
        static readonly Regex GoLine = new Regex(@"^[ \t]*GO[ \t]*\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        static readonly Regex Variable = new Regex(@"(?<![@\w])@\w+");
        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        readonly Dictionary<string, Procedure> procs = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
        public readonly object Sync = new object();

        /// <summary>
        /// The ISNULL registered below returns b unchanged. T-SQL's ISNULL converts b to the type
        /// of a, so with a declared varchar(2), ISNULL(a, 'abc') gives 'ab' in SQL Server but 'abc'
        /// here.
        /// </summary>
        public SqlEngine()
        {
            db.Open();
            // T-SQL's ISNULL(a, b): b when a is NULL.
            db.CreateFunction("ISNULL", (object a, object b) => a == null || a is DBNull ? b : a);
        }

        public void Dispose() { db.Dispose(); }

        public static Dictionary<string, object> NewVars()
        {
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        // Runs a script or a client batch; CREATE PROCEDURE takes the rest of its GO batch.
        public void RunBatch(string text, Dictionary<string, object> vars, Action<StatementResult> emit)
        {
            // One vars dictionary serves every GO batch of the text, so a variable declared before
            // a GO is still set after it. In SQL Server each batch starts with no variables, and
            // naming one from an earlier batch raises error 137.
            foreach (string batch in GoLine.Split(Clean(text)))
            {
                // Statements are split only at top-level ';'. Two statements on separate lines
                // without a semicolon therefore reach SQLite as one, while SQL Server accepts them
                // without the separator.
                List<string> parts = SplitTop(batch, ';');
                for (int i = 0; i < parts.Count; i++)
                {
                    // CREATE PROCEDURE is accepted here even after other statements in the same
                    // batch. SQL Server rejects that with error 111, because the procedure must be
                    // the first statement of its batch.
                    if (ProcHead.IsMatch(parts[i].Trim())) { Define(string.Join(";", parts.Skip(i)).Trim()); break; }
                    Run(parts[i].Trim(), vars, emit);
                }
            }
        }

        // Binds the call's parameters by name (an empty name by position), applies defaults and
        // runs the body; answers the variables with their final values.
        public Dictionary<string, object> Call(string name, string[] names, object[] values, Action<StatementResult> emit)
        {
            Procedure p;
            if (!procs.TryGetValue(Normalize(name), out p)) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            var vars = NewVars();
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == "" && i < p.Params.Count) names[i] = p.Params[i].Key;
                // A name that is not one of the procedure's parameters gives error 8144 here. SQL
                // Server answers it with error 8145, which says the name is not a parameter of the
                // procedure.
                if (!p.Params.Any(q => q.Key.Equals(names[i], StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(8144, "Procedure or function " + p.Name + " has too many arguments specified.");
                if (values[i] != null) vars[names[i]] = values[i];
            }
            foreach (KeyValuePair<string, string> q in p.Params)
            {
                if (vars.ContainsKey(q.Key)) continue;
                if (q.Value == null) throw new SqlError(201, "Procedure or function '" + p.Name + "' expects parameter '" + q.Key + "', which was not supplied.");
                vars[q.Key] = Eval(q.Value, vars);
            }
            foreach (string s in SplitTop(p.Body, ';')) Run(s.Trim(), vars, emit);
            return vars;
        }

        void Define(string s)
        {
            Match m = ProcHead.Match(s);
            string rest = s.Substring(m.Length);
            int at = FindWord(rest, "AS");
            if (at < 0) throw new SqlError(156, "Incorrect syntax near the keyword 'PROCEDURE'.");
            var p = new Procedure { Name = Normalize(m.Groups[1].Value), Body = rest.Substring(at + 2).Trim() };
            string list = rest.Substring(0, at).Trim();
            if (list.StartsWith("(") && list.EndsWith(")")) list = list.Substring(1, list.Length - 2);
            foreach (string item in SplitTop(list, ','))
            {
                Match pm = Regex.Match(item.Trim(), @"^(@\w+)\s+.*?(?:=\s*(.*?))?(?:\s+(?:OUTPUT|OUT))?(?:\s+READONLY)?$", Options);
                if (pm.Success) p.Params.Add(new KeyValuePair<string, string>(pm.Groups[1].Value, pm.Groups[2].Success ? pm.Groups[2].Value : null));
            }
            Match body = Regex.Match(p.Body, @"^BEGIN\b(?!\s+TRAN)(.*)\bEND[\s;]*$", Options);
            if (body.Success) p.Body = body.Groups[1].Value;
            procs[p.Name] = p;
        }

        void Run(string s, Dictionary<string, object> vars, Action<StatementResult> emit)
        {
            if (s.Length == 0) return;
            string keyword = Regex.Match(s, @"^\w+").Value.ToUpperInvariant();
            Match m;
            if (keyword == "DECLARE")
            {
                foreach (string item in SplitTop(s.Substring(7), ','))
                {
                    m = Regex.Match(item.Trim(), @"^(@\w+)[^=]*(?:=(.*))?$", Options);
                    if (!m.Success) throw new SqlError(102, "Incorrect syntax near '" + item.Trim() + "'.");
                    // Declaring a variable again overwrites it here, where SQL Server raises error
                    // 134 for a name already declared in the batch.
                    vars[m.Groups[1].Value] = m.Groups[2].Success ? Eval(m.Groups[2].Value, vars) : DBNull.Value;
                }
            }
            else if (keyword == "SET")
            {
                // SET options such as NOCOUNT change nothing here.
                m = Regex.Match(s, @"^SET\s+(@\w+)\s*=(.*)$", Options);
                if (m.Success) vars[Declared(m.Groups[1].Value, vars)] = Eval(m.Groups[2].Value, vars);
            }
            else if (keyword == "SELECT" && Regex.IsMatch(s, @"^SELECT\s+@\w+\s*=(?!=)", Options)) Assign(s, vars);
            else Query(s, vars, emit, keyword);
        }

        // SELECT @a = x, @b = y [FROM ...]: the variables take the last row's values.
        void Assign(string s, Dictionary<string, object> vars)
        {
            string body = s.Substring(6);
            int from = FindWord(body, "FROM");
            string list = from < 0 ? body : body.Substring(0, from), rest = from < 0 ? "" : body.Substring(from);
            var names = new List<string>();
            var exprs = new List<string>();
            foreach (string item in SplitTop(list, ','))
            {
                Match m = Regex.Match(item.Trim(), @"^(@\w+)\s*=(.*)$", Options);
                if (!m.Success) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                names.Add(Declared(m.Groups[1].Value, vars));
                exprs.Add(m.Groups[2].Value);
            }
            using (SqliteCommand cmd = Command("SELECT " + string.Join(", ", exprs) + " " + rest, vars))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                    for (int i = 0; i < names.Count; i++) vars[names[i]] = r.GetValue(i);
            }
        }

        void Query(string s, Dictionary<string, object> vars, Action<StatementResult> emit, string keyword)
        {
            var res = new StatementResult();
            using (SqliteCommand cmd = Command(s, vars))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                int n = r.FieldCount;
                if (n > 0)
                {
                    res.Names = new string[n];
                    res.Decl = new string[n];
                    res.Scales = new int[n];
                    res.Rows = new List<object[]>();
                    for (int i = 0; i < n; i++)
                    {
                        res.Names[i] = r.GetName(i);
                        res.Scales[i] = -1;
                        try { res.Decl[i] = r.GetDataTypeName(i).ToUpperInvariant(); }
                        catch (Exception) { }
                    }
                    DecimalScales(r, res);
                    while (r.Read())
                    {
                        var row = new object[n];
                        r.GetValues(row);
                        res.Rows.Add(row);
                    }
                    res.Count = res.Rows.Count;
                    res.Command = 0xC1;
                }
                else if (keyword == "INSERT" || keyword == "UPDATE" || keyword == "DELETE")
                {
                    res.Count = r.RecordsAffected;
                    res.Command = keyword == "INSERT" ? 0xC3 : keyword == "UPDATE" ? 0xC5 : 0xC4;
                }
            }
            emit(res);
        }

        // The scale of DECIMAL(p,s) table columns, from the declaration that SQLite keeps.
        void DecimalScales(SqliteDataReader r, StatementResult res)
        {
            if (!res.Decl.Any(IsDecimal)) return;
            try
            {
                var schema = r.GetSchemaTable();
                for (int i = 0; i < res.Decl.Length; i++)
                {
                    string table = schema.Rows[i]["BaseTableName"] as string, column = schema.Rows[i]["BaseColumnName"] as string;
                    if (!IsDecimal(res.Decl[i]) || table == null || column == null) continue;
                    using (SqliteCommand cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "SELECT type FROM pragma_table_info($t) WHERE name = $c COLLATE NOCASE";
                        cmd.Parameters.AddWithValue("$t", table);
                        cmd.Parameters.AddWithValue("$c", column);
                        Match m = Regex.Match(Convert.ToString(cmd.ExecuteScalar()), @",\s*(\d+)\s*\)");
                        res.Scales[i] = m.Success ? int.Parse(m.Groups[1].Value) : res.Decl[i].EndsWith("MONEY") ? 4 : 0;
                    }
                }
            }
            catch (Exception) { }
        }

        static bool IsDecimal(string decl)
        {
            return decl == "DECIMAL" || decl == "NUMERIC" || (decl != null && decl.EndsWith("MONEY"));
        }

        object Eval(string expr, Dictionary<string, object> vars)
        {
            using (SqliteCommand cmd = Command("SELECT " + expr, vars)) return cmd.ExecuteScalar() ?? DBNull.Value;
        }

        // The statement with the variables it names bound as parameters, spelled as it spells them.
        SqliteCommand Command(string sql, Dictionary<string, object> vars)
        {
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = sql;
            object v;
            foreach (Match m in Variable.Matches(sql))
                if (!cmd.Parameters.Contains(m.Value) && vars.TryGetValue(m.Value, out v)) cmd.Parameters.AddWithValue(m.Value, v ?? DBNull.Value);
            return cmd;
        }

        static string Declared(string name, Dictionary<string, object> vars)
        {
            if (!vars.ContainsKey(name)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
            return name;
        }

        static string Normalize(string name)
        {
            name = name.Replace("[", "").Replace("]", "");
            return name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? name.Substring(4) : name;
        }

        // Drops comments and the N of N'text' (SQLite text is Unicode already), and quotes the
        // name in ISNULL( calls, since ISNULL is an operator keyword in SQLite.
        static string Clean(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i], next = i + 1 < s.Length ? s[i + 1] : '\0';
                if (c == '\'' || c == '"' || c == '[') { int e = QuoteEnd(s, i); sb.Append(s, i, e - i + 1); i = e; }
                else if (c == '-' && next == '-') { while (i + 1 < s.Length && s[i + 1] != '\n') i++; }
                else if (c == '/' && next == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? s.Length : e + 1; sb.Append(' '); }
                else if (string.Compare(s, i, "ISNULL", 0, 6, StringComparison.OrdinalIgnoreCase) == 0 && (i == 0 || !IsWord(s[i - 1]))
                    && s.Substring(i + 6).TrimStart().StartsWith("(")) { sb.Append("\"ISNULL\""); i += 5; }
                else if (!((c == 'N' || c == 'n') && next == '\'' && (i == 0 || !IsWord(s[i - 1])))) sb.Append(c);
            }
            return sb.ToString();
        }

        // The index of the quote that closes the one at i ('', "" and ]] stand for themselves).
        static int QuoteEnd(string s, int i)
        {
            char end = s[i] == '[' ? ']' : s[i];
            for (i++; i < s.Length; i++)
            {
                if (s[i] != end) continue;
                if (i + 1 < s.Length && s[i + 1] == end) i++;
                else return i;
            }
            return s.Length - 1;
        }

        // Positions outside quotes and parentheses.
        static IEnumerable<int> Top(string s)
        {
            for (int i = 0, depth = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\'' || c == '"' || c == '[') i = QuoteEnd(s, i);
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (depth == 0) yield return i;
            }
        }

        static List<string> SplitTop(string s, char separator)
        {
            var parts = new List<string>();
            int start = 0;
            foreach (int i in Top(s))
            {
                if (s[i] != separator) continue;
                parts.Add(s.Substring(start, i - start));
                start = i + 1;
            }
            parts.Add(s.Substring(start));
            return parts;
        }

        static int FindWord(string s, string word)
        {
            foreach (int i in Top(s))
            {
                if (string.Compare(s, i, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                    && (i == 0 || !IsWord(s[i - 1])) && (i + word.Length >= s.Length || !IsWord(s[i + word.Length]))) return i;
            }
            return -1;
        }

        static bool IsWord(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
        }
    }
}
