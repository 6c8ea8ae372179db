// Stands in for Microsoft SQL Server: runs T-SQL batches, sp_executesql and stored procedures
// of one connection on SQLite; a small interpreter covers DECLARE/SET/IF/WHILE/EXEC/RETURN.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	public class EngineError : Exception
	{
		public int Number;
		public string Procedure;
		/// <summary>
		/// Stays 1 unless a caller sets it, since nothing in Engine records statement positions;
		/// SQL Server reports the line of the failing statement.
		/// </summary>
		public int Line = 1;
		public EngineError(string msg, int number = 50000) : base(msg) { Number = number; }
	}

	public enum Kind { Int, BigInt, Bit, Float, Decimal, DateTime, NVarChar, NVarMax, VarBinary, VarBinMax }

	public class Col
	{
		public string Name;
		public Kind Kind;
		public int Scale;
	}

	public class Result
	{
		public List<Col> Cols;
		public List<object[]> Rows;
		public long Count = -1;
		public ushort CurCmd;
		public EngineError Error;
		public static Result Fail(EngineError e) => new Result { Error = e };
	}

	class Stmt
	{
		public string Kind;
		public List<Tok> Toks;
		public List<Tok> Cond;
		public Stmt Then, Else;
		public List<Stmt> Body;
		public string Source;
	}

	class Ctx
	{
		public Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public List<Result> Results;
		public bool InProc;
		public int? Ret;
		public bool Returned, Break;
	}

	public class Engine : IDisposable
	{
		public static string ConnectionString;
		static long tranCounter;
		static readonly HashSet<string> StartKw = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{ "select", "insert", "update", "delete", "create", "drop", "alter", "declare", "set", "if", "while", "begin", "return",
			  "exec", "execute", "print", "use", "commit", "rollback", "break", "continue" };

		readonly SqliteConnection conn;
		public long TranId;
		bool noCount;

		public static void Init()
		{
			using var c = new SqliteConnection(ConnectionString);
			c.Open();
			using var cmd = c.CreateCommand();
			cmd.CommandText = "PRAGMA journal_mode=WAL; CREATE TABLE IF NOT EXISTS __procs (name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT)";
			cmd.ExecuteNonQuery();
		}

		public Engine()
		{
			conn = new SqliteConnection(ConnectionString);
			conn.Open();
		}

		public void Dispose()
		{
			try { if (TranId != 0) Rollback(); } catch { }
			conn.Dispose();
		}

		public static string ParamName(string n) => (n.StartsWith("@") ? n : "@" + n).ToLowerInvariant();
		public static string FormatDate(DateTime dt) => dt.ToString(TSql.DateFormat, CultureInfo.InvariantCulture);

		// ---- transactions ----

		void Exec(string sql)
		{
			using var cmd = conn.CreateCommand();
			cmd.CommandText = sql;
			cmd.ExecuteNonQuery();
		}

		public long Begin()
		{
			if (TranId != 0)
				throw new EngineError("SqlConnection does not support parallel transactions.", 50000);
			Exec("BEGIN IMMEDIATE");
			TranId = Interlocked.Increment(ref tranCounter);
			return TranId;
		}

		public void Commit()
		{
			if (TranId == 0) throw new EngineError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
			TranId = 0;
			Exec("COMMIT");
		}

		public void Rollback()
		{
			if (TranId == 0) throw new EngineError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
			TranId = 0;
			Exec("ROLLBACK");
		}

		public void Reset(bool keepTransaction)
		{
			if (!keepTransaction && TranId != 0)
				Rollback();
			noCount = false;
		}

		// ---- entry points ----

		public List<Result> RunBatch(string sql, Dictionary<string, object> binds, out int ret)
		{
			var results = new List<Result>();
			ret = 0;
			// The server splits the batch on GO lines here, whereas SQL Server treats GO as a
			// client-tool separator and rejects it inside a batch; after the first failing piece,
			// the later pieces are not run.
			foreach (string batch in Regex.Split(sql, @"^[ \t]*GO[ \t]*;?[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
			{
				var ctx = new Ctx { Results = results };
				if (binds != null)
					foreach (var kv in binds) ctx.Vars[kv.Key] = kv.Value;
				try
				{
					foreach (Stmt s in Parse(batch))
					{
						Run(s, ctx);
						if (ctx.Returned) break;
					}
					ret = ctx.Ret ?? 0;
				}
				catch (EngineError e)
				{
					Program.Log("error: " + e.Message + "\n    batch: " + batch.Trim());
					results.Add(Result.Fail(e));
					break;
				}
			}
			return results;
		}

		public List<Result> RunProcedure(string name, List<KeyValuePair<string, object>> args, out int ret)
		{
			var results = new List<Result>();
			ret = 0;
			try
			{
				ret = CallProc(name, args, results);
			}
			catch (EngineError e)
			{
				Program.Log("error in procedure " + name + ": " + e.Message);
				e.Procedure = name;
				results.Add(Result.Fail(e));
			}
			return results;
		}

		int CallProc(string name, List<KeyValuePair<string, object>> args, List<Result> results)
		{
			name = name.Trim();
			foreach (string p in new[] { "[dbo].", "dbo." })
				if (name.StartsWith(p, StringComparison.OrdinalIgnoreCase)) name = name.Substring(p.Length);
			name = name.Trim('[', ']');
			string pars, body;
			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandText = "SELECT params, body FROM __procs WHERE name = $n";
				cmd.Parameters.AddWithValue("$n", name);
				using var r = cmd.ExecuteReader();
				if (!r.Read())
					throw new EngineError("Could not find stored procedure '" + name + "'.", 2812);
				pars = r.GetString(0);
				body = r.GetString(1);
			}
			var ctx = new Ctx { Results = results, InProc = true };
			int pos = 0;
			foreach (string line in pars.Split('\n', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] f = line.Split('\t');
				string pname = f[0].ToLowerInvariant();
				object value;
				// A named argument that matches no declared parameter is silently ignored here;
				// SQL Server raises an error for an unknown parameter name.
				int idx = args.FindIndex(a => a.Key != null && a.Key == pname);
				if (idx < 0 && pos < args.Count && args[pos].Key == null) idx = pos;
				pos++;
				if (idx >= 0) value = args[idx].Value;
				else if (f.Length > 2 && f[2] != "") value = Scalar(TSql.Tokenize(f[2]), ctx);
				else throw new EngineError("Procedure or function '" + name + "' expects parameter '" + f[0] + "', which was not supplied.", 201);
				ctx.Types[pname] = f[1];
				ctx.Vars[pname] = Coerce(f[1], value);
			}
			foreach (Stmt s in Parse(body))
			{
				Run(s, ctx);
				if (ctx.Returned) break;
			}
			return ctx.Ret ?? 0;
		}

		// ---- parsing ----

		List<Stmt> Parse(string src)
		{
			var t = TSql.Tokenize(src);
			var list = new List<Stmt>();
			int i = 0;
			while (i < t.Count)
			{
				Stmt s = ParseStmt(t, ref i, src);
				if (s != null) list.Add(s);
			}
			return list;
		}

		Stmt ParseStmt(List<Tok> t, ref int i, string src)
		{
			Tok k = t[i];
			if (k.IsOp(";")) { i++; return null; }
			string kw = k.K == TK.Word ? k.Lower : "";
			if (kw == "if" || kw == "while")
			{
				i++;
				var s = new Stmt { Kind = kw, Cond = Collect(t, ref i, null) };
				if (i >= t.Count) throw new EngineError("Incorrect syntax near '" + kw + "'.", 102);
				s.Then = ParseStmt(t, ref i, src);
				while (i < t.Count && t[i].IsOp(";")) i++;
				if (kw == "if" && i < t.Count && t[i].Is("else"))
				{
					i++;
					s.Else = ParseStmt(t, ref i, src);
				}
				return s;
			}
			if (kw == "begin")
			{
				if (i + 1 < t.Count && (t[i + 1].Is("tran") || t[i + 1].Is("transaction")))
				{
					i += 2;
					if (i < t.Count && t[i].K == TK.Word && !StartKw.Contains(t[i].T)) i++;
					// BEGIN TRAN inside T-SQL does nothing in this stub; only Begin, Commit and
					// Rollback called from outside open or end a transaction.
					return new Stmt { Kind = "nop" };
				}
				i++;
				var block = new Stmt { Kind = "block", Body = new List<Stmt>() };
				while (i < t.Count && !t[i].Is("end"))
				{
					Stmt s = ParseStmt(t, ref i, src);
					if (s != null) block.Body.Add(s);
				}
				i++;
				return block;
			}
			if ((kw == "create" || kw == "alter") && i + 1 < t.Count)
			{
				int j = i + 1;
				if (t[j].Is("or") && j + 2 < t.Count) j += 2;
				if (t[j].Is("proc") || t[j].Is("procedure"))
				{
					var s = new Stmt { Kind = "createproc", Toks = t.GetRange(i, t.Count - i), Source = src };
					i = t.Count;
					return s;
				}
			}
			if (k.K != TK.Word)
				throw new EngineError("Incorrect syntax near '" + k.T + "'.", 102);
			return new Stmt { Kind = kw, Toks = Collect(t, ref i, kw) };
		}

		// tokens of one statement (start != null) or of an IF/WHILE condition (start == null)
		static List<Tok> Collect(List<Tok> t, ref int i, string start)
		{
			var list = new List<Tok>();
			if (start != null) list.Add(t[i++]);
			bool seenSelect = start == "select", seenValues = false, seenSet = false;
			int depth = 0, caseDepth = 0;
			while (i < t.Count)
			{
				Tok k = t[i];
				if (depth == 0)
				{
					if (k.IsOp(";")) { if (start != null) i++; break; }
					if (k.Is("case")) caseDepth++;
					else if (k.Is("end")) { if (caseDepth == 0) break; caseDepth--; }
					else if (k.Is("else") && caseDepth == 0) break;
					else if (k.K == TK.Word && caseDepth == 0 && StartKw.Contains(k.T))
					{
						Tok prev = list.Count > 0 ? list[list.Count - 1] : null;
						bool cont = false;
						if (start != null && prev != null)
						{
							if (k.Is("select"))
								cont = (start == "insert" && !seenSelect && !seenValues) || prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect") || (start == "with" && !seenSelect);
							else if (k.Is("set"))
								cont = (start == "update" && !seenSet) || prev.Is("delete") || prev.Is("update");
							else if (k.Is("delete") || k.Is("update"))
								cont = prev.Is("on");
						}
						if (!cont) break;
						if (k.Is("select")) seenSelect = true;
						if (k.Is("set")) seenSet = true;
					}
					if (k.Is("values")) seenValues = true;
				}
				if (k.IsOp("(")) depth++;
				else if (k.IsOp(")")) depth--;
				list.Add(k);
				i++;
			}
			return list;
		}

		// ---- execution ----

		void Run(Stmt s, Ctx ctx)
		{
			if (ctx.Returned || ctx.Break) return;
			List<Tok> t = s.Toks;
			switch (s.Kind)
			{
				// These are skipped. PRINT sends no message, USE switches no database, and COMMIT
				// and ROLLBACK leave the transaction open. CONTINUE does not jump to the next loop
				// pass as it does in SQL Server.
				case "nop": case "print": case "use": case "commit": case "rollback": case "continue":
					return;
				case "break":
					ctx.Break = true; return;
				case "block":
					foreach (Stmt b in s.Body) { Run(b, ctx); if (ctx.Returned || ctx.Break) return; }
					return;
				case "if":
					if (Truth(s.Cond, ctx)) Run(s.Then, ctx);
					else if (s.Else != null) Run(s.Else, ctx);
					return;
				case "while":
					// The loop ends silently after a million passes, a limit SQL Server does not
					// have.
					for (int n = 0; n < 1000000 && Truth(s.Cond, ctx); n++)
					{
						Run(s.Then, ctx);
						if (ctx.Break) { ctx.Break = false; break; }
						if (ctx.Returned) break;
					}
					return;
				case "return":
					ctx.Ret = t.Count > 1 ? Convert.ToInt32(Scalar(t.GetRange(1, t.Count - 1), ctx) ?? 0L) : 0;
					ctx.Returned = true;
					return;
				case "declare":
					foreach (var d in TSql.SplitCommas(t, 1, t.Count))
					{
						if (d.Count < 2 || d[0].K != TK.Param) throw new EngineError("Incorrect syntax near 'DECLARE'.", 102);
						int eq = d.FindIndex(x => x.IsOp("="));
						string type = TSql.Join(eq < 0 ? d.GetRange(1, d.Count - 1) : d.GetRange(1, eq - 1)).ToLowerInvariant();
						// Table and cursor variables give an error here, though SQL Server
						// supports them.
						if (type.StartsWith("table") || type.StartsWith("cursor")) throw new EngineError("DECLARE of a " + type + " variable is not supported by the stand-in.", 50000);
						string name = d[0].Lower;
						ctx.Types[name] = type;
						ctx.Vars[name] = eq < 0 ? null : Coerce(type, Scalar(d.GetRange(eq + 1, d.Count - eq - 1), ctx));
					}
					return;
				case "set":
					if (t.Count > 3 && t[1].K == TK.Param)
					{
						string name = t[1].Lower;
						if (!ctx.Vars.ContainsKey(name)) throw new EngineError("Must declare the scalar variable \"" + t[1].T + "\".", 137);
						var expr = t.GetRange(3, t.Count - 3);
						if (t[2].IsOp("+=") || t[2].IsOp("-="))
						{
							expr.Insert(0, new Tok(TK.Op, "(")); expr.Add(new Tok(TK.Op, ")"));
							expr.Insert(0, new Tok(TK.Op, t[2].T.Substring(0, 1)));
							expr.Insert(0, t[1]);
						}
						ctx.Types.TryGetValue(name, out string type);
						ctx.Vars[name] = Coerce(type, Scalar(expr, ctx));
					}
					else if (t.Count > 2 && t[1].Is("nocount"))
						noCount = t[2].Is("on");
					return;
				case "exec": case "execute":
					Execute(t, ctx);
					return;
				case "createproc":
					CreateProc(s);
					ctx.Results.Add(new Result());
					return;
				case "select":
					int first = 1;
					while (first < t.Count && (t[first].Is("distinct") || t[first].Is("all"))) first++;
					if (first + 1 < t.Count && t[first].K == TK.Param && t[first + 1].IsOp("="))
					{
						SelectAssign(t, first, ctx);
						return;
					}
					break;
			}
			Result r = Query(t, ctx);
			if (noCount && r.Cols == null) r.Count = -1;
			ctx.Results.Add(r);
		}

		void SelectAssign(List<Tok> t, int first, Ctx ctx)
		{
			int depth = 0, e = first;
			for (; e < t.Count; e++)
			{
				if (t[e].IsOp("(")) depth++;
				else if (t[e].IsOp(")")) depth--;
				else if (depth == 0 && t[e].K == TK.Word && (t[e].Is("from") || t[e].Is("where") || t[e].Is("group") || t[e].Is("order") || t[e].Is("having") || t[e].Is("union"))) break;
			}
			var names = new List<string>();
			var q = t.GetRange(0, first);
			foreach (var item in TSql.SplitCommas(t, first, e))
			{
				if (item.Count < 3 || item[0].K != TK.Param || !item[1].IsOp("="))
					throw new EngineError("A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 141);
				if (names.Count > 0) q.Add(new Tok(TK.Op, ","));
				q.AddRange(item.GetRange(2, item.Count - 2));
				names.Add(item[0].Lower);
			}
			q.AddRange(t.GetRange(e, t.Count - e));
			Result r = Query(q, ctx);
			if (r.Rows.Count == 0) return;
			object[] last = r.Rows[r.Rows.Count - 1];
			for (int i = 0; i < names.Count; i++)
			{
				if (!ctx.Vars.ContainsKey(names[i])) throw new EngineError("Must declare the scalar variable \"" + names[i] + "\".", 137);
				ctx.Types.TryGetValue(names[i], out string type);
				ctx.Vars[names[i]] = Coerce(type, last[i] is DateTime d ? FormatDate(d) : last[i]);
			}
		}

		void Execute(List<Tok> t, Ctx ctx)
		{
			int i = 1;
			string retVar = null;
			if (i + 1 < t.Count && t[i].K == TK.Param && t[i + 1].IsOp("=")) { retVar = t[i].Lower; i += 2; }
			if (i >= t.Count) throw new EngineError("Incorrect syntax near 'EXEC'.", 102);
			var name = new StringBuilder(t[i++].T);
			while (i + 1 < t.Count && t[i].IsOp(".")) { name.Append('.').Append(t[i + 1].T); i += 2; }
			var args = new List<KeyValuePair<string, object>>();
			foreach (var a in TSql.SplitCommas(t, i, t.Count))
			{
				if (a.Count == 0) continue;
				var expr = a;
				string pname = null;
				if (a.Count > 2 && a[0].K == TK.Param && a[1].IsOp("=")) { pname = a[0].Lower; expr = a.GetRange(2, a.Count - 2); }
				// OUTPUT markers are dropped, so a procedure never writes values back into the
				// caller's variables as SQL Server does; only the return value reaches retVar.
				expr = expr.Where(x => !x.Is("output") && !x.Is("out")).ToList();
				args.Add(new KeyValuePair<string, object>(pname, Scalar(expr, ctx)));
			}
			int ret = CallProc(name.ToString(), args, ctx.Results);
			if (retVar != null) ctx.Vars[retVar] = (long)ret;
		}

		void CreateProc(Stmt s)
		{
			var t = s.Toks;
			int i = 1;
			if (t[i].Is("or")) i += 2;
			i++;
			string name = t[i++].T;
			while (i + 1 < t.Count && t[i].IsOp(".")) { name = t[i + 1].T; i += 2; }
			int asIdx = -1, depth = 0;
			for (int j = i; j < t.Count; j++)
			{
				if (t[j].IsOp("(")) depth++;
				else if (t[j].IsOp(")")) depth--;
				else if (depth == 0 && t[j].Is("as")) { asIdx = j; break; }
			}
			if (asIdx < 0) throw new EngineError("Incorrect syntax near '" + name + "'.", 102);
			int ps = i, pe = asIdx;
			if (ps < pe && t[ps].IsOp("(")) { int c = TSql.Match(t, ps); if (c < pe) { ps++; pe = c; } }
			var pars = new StringBuilder();
			foreach (var p in TSql.SplitCommas(t, ps, pe))
			{
				if (p.Count < 2 || p[0].K != TK.Param) continue;
				var rest = p.Where(x => !x.Is("output") && !x.Is("out") && !x.Is("readonly")).ToList();
				int eq = rest.FindIndex(x => x.IsOp("="));
				string type = TSql.Join(eq < 0 ? rest.GetRange(1, rest.Count - 1) : rest.GetRange(1, eq - 1)).ToLowerInvariant();
				string def = eq < 0 ? "" : TSql.Join(rest.GetRange(eq + 1, rest.Count - eq - 1));
				pars.Append(p[0].T).Append('\t').Append(type).Append('\t').Append(def).Append('\n');
			}
			string body = s.Source.Substring(t[asIdx].Pos + 2);
			using var cmd = conn.CreateCommand();
			cmd.CommandText = "INSERT OR REPLACE INTO __procs (name, params, body) VALUES ($n, $p, $b)";
			cmd.Parameters.AddWithValue("$n", name);
			cmd.Parameters.AddWithValue("$p", pars.ToString());
			cmd.Parameters.AddWithValue("$b", body);
			cmd.ExecuteNonQuery();
		}

		bool Truth(List<Tok> cond, Ctx ctx)
		{
			var q = new List<Tok> { new Tok(TK.Word, "CASE"), new Tok(TK.Word, "WHEN") };
			q.AddRange(cond);
			q.AddRange(new[] { new Tok(TK.Word, "THEN"), new Tok(TK.Num, "1"), new Tok(TK.Word, "ELSE"), new Tok(TK.Num, "0"), new Tok(TK.Word, "END") });
			return Convert.ToInt64(Scalar(q, ctx) ?? 0L) == 1;
		}

		object Scalar(List<Tok> expr, Ctx ctx)
		{
			if (expr.Count == 1 && expr[0].K == TK.Param)
				return ctx.Vars.TryGetValue(expr[0].Lower, out object v) ? v : throw new EngineError("Must declare the scalar variable \"" + expr[0].T + "\".", 137);
			var q = new List<Tok> { new Tok(TK.Word, "SELECT") };
			q.AddRange(expr);
			Result r = Query(q, ctx);
			object o = r.Rows.Count > 0 ? r.Rows[0][0] : null;
			return o is DateTime d ? FormatDate(d) : o;
		}

		static object Coerce(string type, object v)
		{
			if (v == null || v is DBNull || type == null) return v is DBNull ? null : v;
			var ci = CultureInfo.InvariantCulture;
			try
			{
				if (type.Contains("int") || type.StartsWith("bit"))
				{
					if (v is string s) { s = s.Trim(); v = s == "" ? 0L : long.TryParse(s, NumberStyles.Integer, ci, out long l) ? l : (object)double.Parse(s, ci); }
					long n = Convert.ToInt64(v, ci);
					return type.StartsWith("bit") ? (n != 0 ? 1L : 0L) : n;
				}
				// Decimal, numeric and money values become doubles, so they lose SQL Server's
				// exact decimal arithmetic.
				if (type.StartsWith("float") || type.StartsWith("real") || type.StartsWith("decimal") || type.StartsWith("numeric") || type.Contains("money"))
					return Convert.ToDouble(v, ci);
				if (type.Contains("date"))
					return v is string ds ? TSql.NormalizeDate(ds) : v;
				if (type.Contains("char") || type.Contains("text"))
					return v is double dd ? dd.ToString("R", ci) : Convert.ToString(v, ci);
			}
			catch (FormatException)
			{
				// Every format failure is reported as a conversion from nvarchar, whatever type
				// the value actually had.
				throw new EngineError("Error converting data type nvarchar to " + type + ".", 8114);
			}
			return v;
		}

		// ---- SQLite ----

		Result Query(List<Tok> toks, Ctx ctx)
		{
			string sql = TSql.Rewrite(toks, toks.Any(x => x.K == TK.Str) ? DateColumns(toks) : null);
			using var cmd = conn.CreateCommand();
			cmd.CommandText = sql;
			foreach (Tok p in toks.Where(x => x.K == TK.Param).GroupBy(x => x.Lower).Select(g => g.First()))
			{
				if (!ctx.Vars.TryGetValue(p.Lower, out object v))
					throw new EngineError("Must declare the scalar variable \"" + p.T + "\".", 137);
				cmd.Parameters.AddWithValue(p.Lower, v ?? DBNull.Value);
			}
			var res = new Result();
			string kw = toks[0].Lower;
			res.CurCmd = kw switch { "select" => (ushort)0xC1, "insert" => 0xC3, "delete" => 0xC4, "update" => 0xC5, _ => 0 };
			try
			{
				using var r = cmd.ExecuteReader();
				if (r.FieldCount > 0)
				{
					res.CurCmd = 0xC1;
					ReadRows(r, res);
				}
				else if (res.CurCmd != 0)
					res.Count = Math.Max(r.RecordsAffected, 0);
			}
			catch (SqliteException ex)
			{
				string m = Regex.Replace(ex.Message, @"^SQLite Error \d+: '?(.*?)'?\.?$", "$1");
				// Only these SQLite messages get SQL Server error numbers; the text stays
				// SQLite's, and every other failure is numbered 50000.
				int number = m.Contains("UNIQUE") ? 2627 : m.Contains("NOT NULL") ? 515 : m.Contains("no such table") ? 208 : m.Contains("no such column") ? 207 : m.Contains("syntax error") ? 102 : 50000;
				Program.Log("SQLite refused: " + m + "\n    T-SQL:  " + TSql.Join(toks) + "\n    SQLite: " + sql);
				throw new EngineError(m, number);
			}
			catch (InvalidOperationException ex)
			{
				throw new EngineError(ex.Message, 50000);
			}
			return res;
		}

		// the datetime columns of the tables the statement names
		HashSet<string> DateColumns(List<Tok> toks)
		{
			var res = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			using var cmd = conn.CreateCommand();
			cmd.CommandText = "SELECT m.name, p.name FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table' AND p.type LIKE '%date%'";
			var names = new HashSet<string>(toks.Where(x => x.K == TK.Word || x.K == TK.QIdent).Select(x => x.T), StringComparer.OrdinalIgnoreCase);
			using var r = cmd.ExecuteReader();
			while (r.Read())
				if (names.Contains(r.GetString(0))) res.Add(r.GetString(1));
			return res;
		}

		static readonly Regex CanonicalDate = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");

		static void ReadRows(SqliteDataReader r, Result res)
		{
			int n = r.FieldCount;
			var decl = new string[n];
			for (int i = 0; i < n; i++)
			{
				try { decl[i] = r.GetDataTypeName(i).ToLowerInvariant(); } catch { decl[i] = ""; }
			}
			res.Rows = new List<object[]>();
			while (r.Read())
			{
				var row = new object[n];
				for (int i = 0; i < n; i++)
					row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
				res.Rows.Add(row);
			}
			res.Count = res.Rows.Count;
			res.Cols = new List<Col>();
			var ci = CultureInfo.InvariantCulture;
			for (int c = 0; c < n; c++)
			{
				var col = new Col { Name = r.GetName(c) };
				var vals = res.Rows.Select(x => x[c]).Where(x => x != null).ToList();
				string d = decl[c];
				bool generic = d == "" || d == "integer" || d == "text" || d == "real" || d == "blob";
				if (!generic && d.Contains("int") && d != "bigint") col.Kind = Kind.Int;
				else if (d == "bigint") col.Kind = Kind.BigInt;
				else if (d == "bit") col.Kind = Kind.Bit;
				else if (d.StartsWith("float") || d == "real" || d.StartsWith("double")) col.Kind = Kind.Float;
				else if (d.StartsWith("decimal") || d.StartsWith("numeric") || d.Contains("money")) col.Kind = Kind.Decimal;
				else if (d.Contains("date")) col.Kind = vals.All(v => v is string s && (TSql.TryParseDate(s, out _))) ? Kind.DateTime : Kind.NVarChar;
				else if (!generic && (d.Contains("char") || d.Contains("text") || d.Contains("xml") || d.Contains("uniqueidentifier"))) col.Kind = Kind.NVarChar;
				else if (!generic && (d.Contains("binary") || d.Contains("image"))) col.Kind = Kind.VarBinary;
				else if (vals.Count == 0) col.Kind = d == "integer" ? Kind.Int : Kind.NVarChar;
				else if (vals.All(v => v is long)) col.Kind = Kind.Int;
				else if (vals.All(v => v is long || v is double)) col.Kind = Kind.Float;
				else if (vals.All(v => v is string s && CanonicalDate.IsMatch(s))) col.Kind = Kind.DateTime;
				else if (vals.All(v => v is byte[])) col.Kind = Kind.VarBinary;
				else col.Kind = Kind.NVarChar;
				if (col.Kind == Kind.Int && vals.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue))) col.Kind = Kind.BigInt;
				foreach (object[] row in res.Rows)
				{
					object v = row[c];
					if (v == null) continue;
					switch (col.Kind)
					{
						case Kind.Int: case Kind.BigInt: case Kind.Bit:
							// A non-blank string that is not a number becomes NULL here, where SQL
							// Server would raise a conversion error.
							if (v is string s) v = long.TryParse(s.Trim(), NumberStyles.Integer, ci, out long l) ? l : double.TryParse(s, NumberStyles.Float, ci, out double dv) ? (long)dv : s.Trim() == "" ? 0L : null;
							else if (v is double dd) v = (long)dd;
							else if (v is byte[]) v = null;
							if (col.Kind == Kind.Int && v is long li && (li > int.MaxValue || li < int.MinValue)) col.Kind = Kind.BigInt;
							break;
						case Kind.Float: case Kind.Decimal:
							if (v is string fs) v = double.TryParse(fs, NumberStyles.Float, ci, out double fv) ? fv : null;
							else if (v is byte[]) v = null;
							else v = Convert.ToDouble(v, ci);
							if (col.Kind == Kind.Decimal && v is double x)
							{
								decimal m = (decimal)x;
								v = m;
								// The reported scale comes from the values read and is capped at
								// 10, rather than from a declared column scale as in SQL Server.
								col.Scale = Math.Min(10, Math.Max(col.Scale, (decimal.GetBits(m)[3] >> 16) & 0xFF));
							}
							break;
						case Kind.DateTime:
							TSql.TryParseDate((string)v, out DateTime dt);
							// Dates before 1753-01-01, the lower bound of SQL Server's datetime,
							// are clamped to that date instead of raising an error.
							if (dt < new DateTime(1753, 1, 1)) dt = new DateTime(1753, 1, 1);
							v = dt;
							break;
						case Kind.NVarChar:
							v = v is double sd ? sd.ToString("R", ci) : v is byte[] bb ? "0x" + Convert.ToHexString(bb) : Convert.ToString(v, ci);
							break;
						case Kind.VarBinary:
							if (v is string bs) v = Encoding.UTF8.GetBytes(bs);
							else if (!(v is byte[])) v = Encoding.UTF8.GetBytes(Convert.ToString(v, ci));
							break;
					}
					row[c] = v;
				}
				// The max types are chosen from the lengths of the values read, not from the
				// declared column type.
				if (col.Kind == Kind.NVarChar && res.Rows.Any(x => x[c] is string s && s.Length > 4000)) col.Kind = Kind.NVarMax;
				if (col.Kind == Kind.VarBinary && res.Rows.Any(x => x[c] is byte[] b && b.Length > 8000)) col.Kind = Kind.VarBinMax;
				res.Cols.Add(col);
			}
		}
	}
}
