// Part of the SQL Server stand-in (see Program.cs): the T-SQL forms the project uses, run on SQLite.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

/// <summary>
/// Runs the T-SQL forms the project uses on SQLite by rewriting tokens rather than parsing T-SQL,
/// so results, types and errors follow SQLite where SQL Server would differ.
/// </summary>
class Tok
{
	public string Text;
	public char Kind; // w word, v @variable, s 'string', n number, o operator
	public string Up => Text.ToUpperInvariant();
	public bool Is(string s) => string.Equals(Text, s, StringComparison.OrdinalIgnoreCase);
}

enum Kind { Int, Long, Short, Byte, Bool, Double, Decimal, DateTime, String }

class Column
{
	public string Name;
	public Kind Kind;
	public byte Precision = 18, Scale;
	public string Table, BaseName; // browse mode: the base table and column
	public bool Key;
}

class ResultSet
{
	public List<Column> Columns = new();
	public List<object[]> Rows = new();
}

/// <summary>What a batch gave back: result sets and row counts (-1: no count), or the error that stopped it.</summary>
class ResultSink
{
	public List<object> Items = new();
	public string Error;
}

static class Engine
{
	public static string DataFolder;
	public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
	static readonly Regex DateText = new(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d+)?$");
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	public static IEnumerable<string> SplitGo(string script)
	{
		var batch = new StringBuilder();
		foreach (var line in script.Split('\n'))
		{
			if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
			{
				if (batch.ToString().Trim() != "") yield return batch.ToString();
				batch.Clear();
			}
			else batch.Append(line).Append('\n');
		}
		if (batch.ToString().Trim() != "") yield return batch.ToString();
	}

	public static List<Tok> Tokenize(string s)
	{
		var list = new List<Tok>();
		int i = 0;
		while (i < s.Length)
		{
			char c = s[i];
			char next = i + 1 < s.Length ? s[i + 1] : '\0';
			int start = i;
			if (char.IsWhiteSpace(c)) { i++; continue; }
			if (c == '-' && next == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
			if (c == '/' && next == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
			if ((c == 'N' || c == 'n') && next == '\'') { i++; start = i; c = '\''; }
			if (c == '\'')
			{
				i++;
				while (i < s.Length && !(s[i] == '\'' && (i + 1 >= s.Length || s[i + 1] != '\''))) i += s[i] == '\'' ? 2 : 1;
				i++;
				list.Add(new Tok { Text = s.Substring(start, Math.Min(i, s.Length) - start), Kind = 's' });
			}
			else if (c == '[' || c == '"')
			{
				int e = s.IndexOf(c == '[' ? ']' : '"', i + 1);
				i = e < 0 ? s.Length : e + 1;
				list.Add(new Tok { Text = s.Substring(start, i - start), Kind = 'w' });
			}
			else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
			{
				i++;
				while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
				string t = s.Substring(start, i - start);
				list.Add(c == '@' ? new Tok { Text = t.ToUpperInvariant(), Kind = 'v' } : new Tok { Text = t, Kind = 'w' });
			}
			else if (char.IsDigit(c) || (c == '.' && char.IsDigit(next)))
			{
				while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
				if (i < s.Length && (s[i] == 'e' || s[i] == 'E')) { i++; if (i < s.Length && (s[i] == '-' || s[i] == '+')) i++; while (i < s.Length && char.IsDigit(s[i])) i++; }
				list.Add(new Tok { Text = s.Substring(start, i - start), Kind = 'n' });
			}
			else
			{
				string two = s.Substring(i, Math.Min(2, s.Length - i));
				int len = two is "<=" or ">=" or "<>" or "!=" or "||" ? 2 : 1;
				i += len;
				list.Add(new Tok { Text = s.Substring(start, len), Kind = 'o' });
			}
		}
		return list;
	}

	static readonly HashSet<string> Starts = new() { "DECLARE", "EXEC", "EXECUTE" };
	static readonly HashSet<string> AfterShort = new() { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "EXEC", "EXECUTE" };

	/// <summary>Splits a batch at top-level semicolons, before SET outside UPDATE; DECLARE and EXEC statements end where the next statement starts.</summary>
	public static List<List<Tok>> SplitStatements(List<Tok> toks)
	{
		var result = new List<List<Tok>>();
		if (toks.Count > 1 && toks[0].Is("CREATE") && !toks[1].Is("TABLE") && !toks[1].Is("INDEX")) { result.Add(toks); return result; }
		var cur = new List<Tok>();
		int depth = 0;
		foreach (var t in toks)
		{
			if (t.Kind == 'o' && t.Text == ";" && depth == 0)
			{
				if (cur.Count > 0) result.Add(cur);
				cur = new List<Tok>();
				continue;
			}
			if (depth == 0 && t.Kind == 'w' && cur.Count > 0 && (Starts.Contains(t.Up) || (t.Is("SET") && !cur[0].Is("UPDATE")) || (Starts.Contains(cur[0].Up) && AfterShort.Contains(t.Up))))
			{
				result.Add(cur);
				cur = new List<Tok>();
			}
			if (t.Text == "(") depth++;
			if (t.Text == ")") depth--;
			cur.Add(t);
		}
		if (cur.Count > 0) result.Add(cur);
		return result;
	}

	/// <summary>T-SQL to SQLite: NOLOCK hints, DBO., ISNULL, INSERT without INTO, TOP n, + on strings.</summary>
	public static string Translate(List<Tok> t)
	{
		var o = new List<Tok>();
		for (int i = 0; i < t.Count; i++)
		{
			Tok w = t[i];
			bool nolockNext(int k) => k + 2 < t.Count && t[k].Text == "(" && t[k + 1].Is("NOLOCK") && t[k + 2].Text == ")";
			if (w.Is("WITH") && nolockNext(i + 1)) { i += 3; continue; }
			if (nolockNext(i)) { i += 2; continue; }
			if (w.Is("DBO") && i + 1 < t.Count && t[i + 1].Text == ".") { i++; continue; }
			if (w.Kind == 'w' && w.Is("ISNULL")) w = new Tok { Text = "IFNULL", Kind = 'w' };
			// + becomes || only next to a string literal; between two string columns it stays +,
			// which SQLite evaluates as numeric addition, where SQL Server concatenates.
			if (w.Text == "+" && ((o.Count > 0 && o[^1].Kind == 's') || (i + 1 < t.Count && t[i + 1].Kind == 's'))) w = new Tok { Text = "||", Kind = 'o' };
			o.Add(w);
			if (w.Is("INSERT") && i + 1 < t.Count && !t[i + 1].Is("INTO")) o.Add(new Tok { Text = "INTO", Kind = 'w' });
		}
		string limit = "";
		// Only a leading SELECT TOP with a plain number becomes LIMIT; TOP (n), TOP ... PERCENT
		// and TOP inside a subquery pass through unchanged.
		if (o.Count > 2 && o[0].Is("SELECT") && o[1].Is("TOP") && o[2].Kind == 'n')
		{
			limit = " LIMIT " + o[2].Text;
			o.RemoveRange(1, 2);
		}
		return string.Join(" ", o.Select(x => x.Text)) + limit;
	}

	public static object ToSqlite(object v) => v switch
	{
		null or DBNull => DBNull.Value,
		bool b => b ? 1L : 0L,
		DateTime d => d.ToString(DateFormat, Inv),
		decimal m => (double)m,
		float f => (double)f,
		byte or short or int => System.Convert.ToInt64(v),
		_ => v,
	};

	public static Column DeclaredColumn(string name, string decl)
	{
		var col = new Column { Name = name, Kind = Kind.String };
		if (decl == null) return col;
		var m = Regex.Match(decl.ToUpperInvariant(), @"^\s*(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?");
		switch (m.Groups[1].Value)
		{
			case "INT": case "INTEGER": col.Kind = Kind.Int; break;
			case "BIGINT": col.Kind = Kind.Long; break;
			case "SMALLINT": col.Kind = Kind.Short; break;
			case "TINYINT": col.Kind = Kind.Byte; break;
			case "BIT": col.Kind = Kind.Bool; break;
			case "FLOAT": case "REAL": case "DOUBLE": col.Kind = Kind.Double; break;
			case "MONEY": col.Kind = Kind.Decimal; col.Precision = 19; col.Scale = 4; break;
			case "DECIMAL": case "NUMERIC":
				col.Kind = Kind.Decimal;
				if (m.Groups[2].Success) col.Precision = byte.Parse(m.Groups[2].Value);
				if (m.Groups[3].Success) col.Scale = byte.Parse(m.Groups[3].Value);
				break;
			// DATE, SMALLDATETIME and DATETIME2 all report as datetime here, and any type not
			// listed, such as VARCHAR or UNIQUEIDENTIFIER, as a string, whereas SQL Server keeps
			// each declared type.
			case "DATETIME": case "DATE": case "SMALLDATETIME": case "DATETIME2": col.Kind = Kind.DateTime; break;
		}
		return col;
	}

	/// <summary>An expression column takes the type of its values.</summary>
	public static Kind InferKind(IEnumerable<object> values)
	{
		var present = values.Where(v => v != null && v is not DBNull).ToList();
		if (present.Count == 0) return Kind.String;
		if (present.All(v => v is long)) return present.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? Kind.Int : Kind.Long;
		if (present.All(v => v is long || v is double)) return Kind.Double;
		if (present.All(v => v is string s && DateText.IsMatch(s))) return Kind.DateTime;
		return Kind.String;
	}

	public static object Convert(object v, Kind k)
	{
		if (v == null || v is DBNull) return null;
		switch (k)
		{
			case Kind.Int: return System.Convert.ToInt32(v, Inv);
			case Kind.Long: return System.Convert.ToInt64(v, Inv);
			case Kind.Short: return System.Convert.ToInt16(v, Inv);
			case Kind.Byte: return System.Convert.ToByte(v, Inv);
			case Kind.Bool: return v is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : System.Convert.ToInt64(v, Inv) != 0;
			case Kind.Double: return System.Convert.ToDouble(v, Inv);
			case Kind.Decimal: return System.Convert.ToDecimal(v, Inv);
			case Kind.DateTime: return System.Convert.ToDateTime(v, Inv);
			default: return v is double d ? d.ToString("R", Inv) : System.Convert.ToString(v, Inv);
		}
	}
}

/// <summary>One client's database connection: a SQLite file, its transaction, and the statements run on it.</summary>
class Session : IDisposable
{
	readonly SqliteConnection conn;
	SqliteTransaction tx;
	bool fmtOnly, browse;

	public Session(string database)
	{
		conn = new SqliteConnection(new SqliteConnectionStringBuilder
		{
			DataSource = Path.Combine(Engine.DataFolder, database + ".db"),
			Pooling = false,
			DefaultTimeout = 30,
		}.ToString());
		conn.Open();
		// CEILING always returns a double here, so CEILING of an integer gives a float column,
		// where SQL Server keeps the argument's type.
		conn.CreateFunction("CEILING", (object x) => x is null or DBNull ? null : (object)Math.Ceiling(System.Convert.ToDouble(x)));
		conn.CreateFunction("LEN", (object x) => x is null or DBNull ? null : (object)(long)System.Convert.ToString(x).TrimEnd().Length);
		conn.CreateFunction("GETDATE", () => DateTime.Now.ToString(Engine.DateFormat), isDeterministic: false);
		using var cmd = conn.CreateCommand();
		// sysobjects.id here is the object's name rather than SQL Server's integer object id, and
		// syscolumns has only id and name.
		cmd.CommandText = @"PRAGMA journal_mode=WAL;
CREATE TABLE IF NOT EXISTS __PROCEDURES (NAME TEXT PRIMARY KEY, PARAMS TEXT, BODY TEXT);
CREATE TEMP VIEW sysobjects AS SELECT name AS id, name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS xtype
  FROM main.sqlite_master WHERE type IN ('table', 'view') AND substr(name, 1, 2) <> '__' AND name NOT LIKE 'sqlite%';
CREATE TEMP VIEW syscolumns AS SELECT o.id, p.name FROM sysobjects o JOIN pragma_table_info(o.name) p;";
		cmd.ExecuteNonQuery();
	}

	public void Dispose()
	{
		tx?.Dispose();
		conn.Dispose();
	}

	public void Begin() => tx = conn.BeginTransaction();
	public void Commit() { tx?.Commit(); tx = null; }
	public void Rollback() { tx?.Rollback(); tx = null; }

	public void RunBatch(string sql, Dictionary<string, object> vars, ResultSink sink)
	{
		try
		{
			foreach (var st in Engine.SplitStatements(Engine.Tokenize(sql))) Exec(st, vars, sink);
		}
		catch (Exception e)
		{
			sink.Error = e.Message;
		}
	}

	void Exec(List<Tok> st, Dictionary<string, object> vars, ResultSink sink)
	{
		string first = st[0].Up;
		if (first == "DECLARE")
		{
			// Every variable in a DECLARE starts as null; an initializer such as DECLARE @a INT =
			// 5 is not applied, unlike SQL Server.
			foreach (var t in st.Where(t => t.Kind == 'v')) vars[t.Text] = null;
		}
		else if (first is "EXEC" or "EXECUTE")
		{
			CallProcedure(st, vars, sink);
		}
		else if (first == "CREATE" && st.Count > 1 && (st[1].Is("PROCEDURE") || st[1].Is("PROC")))
		{
			StoreProcedure(st);
		}
		else if ((first == "SELECT" || first == "SET") && st.Count > 2 && st[1].Kind == 'v' && st[2].Text == "=")
		{
			Assign(st, vars);
		}
		else if (first == "SET")
		{
			// FMTONLY: result sets without rows; NO_BROWSETABLE: base tables and keys with them. Other options have no counterpart here.
			if (st.Count == 3 && st[1].Is("FMTONLY")) fmtOnly = st[2].Is("ON");
			if (st.Count == 3 && st[1].Is("NO_BROWSETABLE")) browse = st[2].Is("ON");
		}
		else
		{
			using var r = Reader(st, vars);
			if (r.FieldCount == 0)
			{
				sink.Items.Add(first is "INSERT" or "UPDATE" or "DELETE" ? (long)r.RecordsAffected : -1L);
				return;
			}
			var raw = new List<object[]>();
			while (r.Read())
			{
				var row = new object[r.FieldCount];
				r.GetValues(row);
				raw.Add(row);
			}
			var set = new ResultSet { Columns = Columns(r, raw) };
			if (!fmtOnly)
				foreach (var row in raw)
					set.Rows.Add(row.Select((v, i) => Engine.Convert(v, set.Columns[i].Kind)).ToArray());
			sink.Items.Add(set);
		}
	}

	string lastSql;

	SqliteDataReader Reader(List<Tok> st, Dictionary<string, object> vars)
	{
		var cmd = conn.CreateCommand();
		cmd.Transaction = tx;
		cmd.CommandText = lastSql = Engine.Translate(st);
		foreach (var name in st.Where(t => t.Kind == 'v').Select(t => t.Text).Distinct())
			cmd.Parameters.AddWithValue(name, Engine.ToSqlite(Variable(vars, name)));
		return cmd.ExecuteReader();
	}

	static object Variable(Dictionary<string, object> vars, string name) =>
		vars.TryGetValue(name, out var value) ? value : throw new Exception("Must declare the scalar variable \"" + name + "\".");

	/// <summary>The last statement's result columns: the declared SQL type (an expression takes the type of its values)
	/// and, in browse mode, the base table, base column and primary key.</summary>
	List<Column> Columns(SqliteDataReader r, List<object[]> rows)
	{
		var columns = new List<Column>();
		bool prepared = raw.sqlite3_prepare_v2(conn.Handle, lastSql, out var stmt) == raw.SQLITE_OK;
		using (stmt)
			for (int i = 0; i < r.FieldCount; i++)
			{
				string decl = prepared ? raw.sqlite3_column_decltype(stmt, i).utf8_to_string() : null;
				var col = Engine.DeclaredColumn(r.GetName(i), decl);
				if (decl == null) col.Kind = Engine.InferKind(rows.Select(x => x[i]));
				if (prepared && browse && (col.Table = raw.sqlite3_column_table_name(stmt, i).utf8_to_string()) != null)
				{
					col.BaseName = raw.sqlite3_column_origin_name(stmt, i).utf8_to_string();
					raw.sqlite3_table_column_metadata(conn.Handle, null, col.Table, col.BaseName, out _, out _, out _, out int key, out _);
					col.Key = key != 0;
				}
				columns.Add(col);
			}
		return columns;
	}

	/// <summary>SELECT @a = expr, @b = expr [FROM ...] and SET @a = expr: the last row's values go to the variables.</summary>
	void Assign(List<Tok> st, Dictionary<string, object> vars)
	{
		var targets = new List<string>();
		var query = new List<Tok> { new Tok { Text = "SELECT", Kind = 'w' } };
		int depth = 0;
		bool inList = true;
		for (int i = 1; i < st.Count; i++)
		{
			var t = st[i];
			if (t.Text == "(") depth++;
			if (t.Text == ")") depth--;
			if (inList && depth == 0 && t.Is("FROM")) inList = false;
			if (inList && t.Kind == 'v' && i + 1 < st.Count && st[i + 1].Text == "=" && (st[i - 1].Text == "," || i == 1))
			{
				targets.Add(t.Text);
				i++;
				continue;
			}
			query.Add(t);
		}
		object[] last = null;
		using (var r = Reader(query, vars))
			while (r.Read())
			{
				last = new object[r.FieldCount];
				r.GetValues(last);
			}
		if (last != null)
			for (int i = 0; i < targets.Count; i++) vars[targets[i]] = last[i];
	}

	void StoreProcedure(List<Tok> st)
	{
		int j = 2;
		string name = st[j].Text;
		if (j + 2 < st.Count && st[j + 1].Text == ".") { name = st[j + 2].Text; j += 2; }
		j++;
		var pars = new List<string>();
		for (; j < st.Count && !st[j].Is("AS"); j++)
			if (st[j].Kind == 'v') pars.Add(st[j].Text);
		var body = st.Skip(j + 1).ToList();
		if (body.Count > 1 && body[0].Is("BEGIN") && body[^1].Is("END")) body = body.GetRange(1, body.Count - 2);
		using var cmd = conn.CreateCommand();
		cmd.Transaction = tx;
		cmd.CommandText = "INSERT OR REPLACE INTO __PROCEDURES (NAME, PARAMS, BODY) VALUES (@n, @p, @b)";
		cmd.Parameters.AddWithValue("@n", name.ToUpperInvariant());
		cmd.Parameters.AddWithValue("@p", string.Join(",", pars));
		cmd.Parameters.AddWithValue("@b", string.Join(" ", body.Select(t => t.Text)));
		cmd.ExecuteNonQuery();
	}

	/// <summary>EXEC name arg, arg OUTPUT, ...: runs the stored body with the arguments bound by position.</summary>
	void CallProcedure(List<Tok> st, Dictionary<string, object> vars, ResultSink sink)
	{
		int j = 1;
		if (j + 1 < st.Count && st[j].Is("DBO") && st[j + 1].Text == ".") j += 2;
		string name = st[j++].Text.ToUpperInvariant();
		var args = new List<List<Tok>> { new() };
		int depth = 0;
		for (; j < st.Count; j++)
		{
			if (st[j].Text == "(") depth++;
			if (st[j].Text == ")") depth--;
			if (depth == 0 && st[j].Text == ",") args.Add(new List<Tok>());
			else args[^1].Add(st[j]);
		}
		if (args[^1].Count == 0) args.RemoveAt(args.Count - 1);
		string pars, body;
		using (var cmd = conn.CreateCommand())
		{
			cmd.Transaction = tx;
			cmd.CommandText = "SELECT PARAMS, BODY FROM __PROCEDURES WHERE NAME = @n";
			cmd.Parameters.AddWithValue("@n", name);
			using var r = cmd.ExecuteReader();
			if (!r.Read()) throw new Exception("Could not find stored procedure '" + name + "'.");
			pars = r.GetString(0);
			body = r.GetString(1);
		}
		var names = pars == "" ? new string[0] : pars.Split(',');
		var scope = new Dictionary<string, object>();
		// Arguments bind by position only, and a parameter with no argument gets null where SQL
		// Server raises an error; an @name = value argument is not matched by name, and parameter
		// defaults are not stored.
		for (int k = 0; k < names.Length; k++) scope[names[k]] = k < args.Count ? Value(args[k], vars) : null;
		foreach (var statement in Engine.SplitStatements(Engine.Tokenize(body))) Exec(statement, scope, sink);
		for (int k = 0; k < args.Count && k < names.Length; k++)
			if (args[k].Count == 2 && args[k][0].Kind == 'v' && (args[k][1].Is("OUTPUT") || args[k][1].Is("OUT")))
				vars[args[k][0].Text] = scope[names[k]];
	}

	object Value(List<Tok> arg, Dictionary<string, object> vars)
	{
		var a = arg.Where(t => !t.Is("OUTPUT") && !t.Is("OUT")).ToList();
		if (a.Count == 1 && a[0].Kind == 'v') return Variable(vars, a[0].Text);
		a.Insert(0, new Tok { Text = "SELECT", Kind = 'w' });
		using var r = Reader(a, vars);
		return r.Read() ? r.GetValue(0) : null;
	}
}
