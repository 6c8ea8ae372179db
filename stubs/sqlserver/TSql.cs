// Stands in for Microsoft SQL Server: tokenizer and rewriter that turn the T-SQL the program
// sends into SQLite SQL (only the constructs the program and its schema script use).
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
	public enum TK { Word, QIdent, Str, Num, Param, Var, Op, Raw }

	public class Tok
	{
		public TK K;
		public string T;
		public int Pos;
		public Tok(TK k, string t, int pos = -1) { K = k; T = t; Pos = pos; }
		public bool Is(string word) => K == TK.Word && string.Equals(T, word, StringComparison.OrdinalIgnoreCase);
		public bool IsOp(string op) => K == TK.Op && T == op;
		public string Lower => T.ToLowerInvariant();
		public override string ToString() => TSql.Emit(this);
	}

	public static class TSql
	{
		public const string NowExpr = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

		public static List<Tok> Tokenize(string s)
		{
			var list = new List<Tok>();
			int i = 0, n = s.Length;
			while (i < n)
			{
				char c = s[i];
				if (char.IsWhiteSpace(c)) { i++; continue; }
				if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
				if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
				int start = i;
				if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
				if (c == '\'' || c == '[' || c == '"')
				{
					char close = c == '[' ? ']' : c;
					var sb = new StringBuilder();
					i++;
					while (i < n)
					{
						if (s[i] == close)
						{
							if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
							i++;
							break;
						}
						sb.Append(s[i++]);
					}
					list.Add(new Tok(c == '\'' ? TK.Str : TK.QIdent, sb.ToString(), start));
					continue;
				}
				if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
				{
					if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
					{
						i += 2;
						while (i < n && Uri.IsHexDigit(s[i])) i++;
						string hex = s.Substring(start + 2, i - start - 2);
						list.Add(new Tok(TK.Raw, "X'" + (hex.Length % 2 == 1 ? "0" : "") + hex + "'", start));
						continue;
					}
					while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
					if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2]))))
					{
						i += 2;
						while (i < n && char.IsDigit(s[i])) i++;
					}
					list.Add(new Tok(TK.Num, s.Substring(start, i - start), start));
					continue;
				}
				if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
				{
					bool isVar = c == '@' && i + 1 < n && s[i + 1] == '@';
					i += isVar ? 2 : 1;
					while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$' || s[i] == '#' || s[i] == '@')) i++;
					string w = s.Substring(start, i - start);
					list.Add(new Tok(isVar ? TK.Var : c == '@' ? TK.Param : TK.Word, w, start));
					continue;
				}
				string two = i + 1 < n ? s.Substring(i, 2) : "";
				if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||" || two == "==" || two == "!<" || two == "!>" || two == "+=" || two == "-=")
				{
					list.Add(new Tok(TK.Op, two, start));
					i += 2;
					continue;
				}
				list.Add(new Tok(TK.Op, c.ToString(), start));
				i++;
			}
			return list;
		}

		public static string Emit(Tok t)
		{
			switch (t.K)
			{
				case TK.QIdent: return t.T.Contains(']') ? "\"" + t.T.Replace("\"", "\"\"") + "\"" : "[" + t.T + "]";
				case TK.Str: return "'" + t.T.Replace("'", "''") + "'";
				case TK.Param: return t.T.ToLowerInvariant();
				case TK.Op: return t.T == "!<" ? ">=" : t.T == "!>" ? "<=" : t.T;
				default: return t.T;
			}
		}

		public static string Join(List<Tok> toks)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < toks.Count; i++)
			{
				if (i > 0 && !toks[i].IsOp(".") && !toks[i - 1].IsOp(".")) sb.Append(' ');
				sb.Append(Emit(toks[i]));
			}
			return sb.ToString();
		}

		// index of the token closing the parenthesis opened at 'open'
		public static int Match(List<Tok> t, int open)
		{
			int depth = 0;
			for (int i = open; i < t.Count; i++)
			{
				if (t[i].IsOp("(")) depth++;
				else if (t[i].IsOp(")") && --depth == 0) return i;
			}
			return t.Count - 1;
		}

		// splits t[from..to) at commas of depth 0
		public static List<List<Tok>> SplitCommas(List<Tok> t, int from, int to)
		{
			var res = new List<List<Tok>>();
			var cur = new List<Tok>();
			int depth = 0;
			for (int i = from; i < to; i++)
			{
				if (t[i].IsOp("(")) depth++;
				else if (t[i].IsOp(")")) depth--;
				if (depth == 0 && t[i].IsOp(",")) { res.Add(cur); cur = new List<Tok>(); continue; }
				cur.Add(t[i]);
			}
			res.Add(cur);
			return res;
		}

		static Tok W(string s) => new Tok(TK.Word, s);
		static Tok O(string s) => new Tok(TK.Op, s);
		static Tok R(string s) => new Tok(TK.Raw, s);

		// rewrites one statement's tokens to SQLite SQL
		public static string Rewrite(List<Tok> input, ISet<string> dateColumns = null)
		{
			var t = input.Count > 2 && input[0].Is("create") && input[1].Is("table") ? CreateTable(input) : new List<Tok>(input);
			for (int i = 0; i < t.Count; i++)
			{
				Tok k = t[i];
				// dbo.name, [dbo].[name]
				if ((k.K == TK.Word || k.K == TK.QIdent) && k.T.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < t.Count && t[i + 1].IsOp(".") && (i == 0 || !t[i - 1].IsOp(".")))
				{
					t.RemoveRange(i, 2); i--; continue;
				}
				// type(max)
				if (k.IsOp("(") && i > 0 && t[i - 1].K == TK.Word && i + 2 < t.Count && t[i + 1].Is("max") && t[i + 2].IsOp(")"))
				{
					t.RemoveRange(i, 3); i--; continue;
				}
				if (k.K == TK.Var)
				{
					string v = k.Lower;
					// @@IDENTITY and SCOPE_IDENTITY() both become last_insert_rowid(). Unlike SQL
					// Server, the two therefore do not differ by scope or triggers, and they give
					// 0 rather than NULL when the connection has inserted no row.
					if (v == "@@identity") t[i] = R("last_insert_rowid()");
					continue;
				}
				if (k.K != TK.Word) continue;
				string lw = k.Lower;
				bool call = i + 1 < t.Count && t[i + 1].IsOp("(");
				if (lw == "isnull" && call) t[i] = W("ifnull");
				else if ((lw == "getdate" || lw == "sysdatetime") && call && i + 2 < t.Count && t[i + 2].IsOp(")"))
				{
					t.RemoveRange(i + 1, 2); t[i] = R(NowExpr);
				}
				else if (lw == "current_timestamp") t[i] = R(NowExpr);
				else if (lw == "scope_identity" && call && i + 2 < t.Count && t[i + 2].IsOp(")"))
				{
					t.RemoveRange(i + 1, 2); t[i] = R("last_insert_rowid()");
				}
				else if (lw == "convert" && call) { ConvertCall(t, i); }
				else if (lw == "collate" && i + 1 < t.Count) t[i + 1] = W(t[i + 1].T.IndexOf("_CS", StringComparison.OrdinalIgnoreCase) >= 0 ? "BINARY" : "NOCASE");
			}
			if (dateColumns != null && dateColumns.Count > 0)
				DateLiterals(t, dateColumns);
			Top(t);
			InsertSelectParens(t);
			SelectLists(t);
			EmptyStringCompare(t);
			Concat(t);
			return Join(t);
		}

		// CREATE TABLE: IDENTITY column -> INTEGER PRIMARY KEY AUTOINCREMENT, text columns COLLATE NOCASE
		static List<Tok> CreateTable(List<Tok> t)
		{
			int open = t.FindIndex(k => k.IsOp("("));
			if (open < 0) return new List<Tok>(t);
			int close = Match(t, open);
			string identity = null;
			var cols = new List<List<Tok>>();
			foreach (var it in SplitCommas(t, open + 1, close))
			{
				if (it.Count == 0) continue;
				if (it[0].K == TK.Word && (it[0].Is("constraint") || it[0].Is("primary") || it[0].Is("unique") || it[0].Is("foreign") || it[0].Is("check") || it[0].Is("index")))
				{
					cols.Add(it); continue;
				}
				var col = new List<Tok>(it);
				if (col.Count > 1 && col[1].K == TK.QIdent) col[1] = W(col[1].T);
				if (col.Any(k => k.Is("identity")))
				{
					identity = col[0].T;
					// The IDENTITY seed and increment are dropped, so AUTOINCREMENT starts at 1
					// and steps by 1 where SQL Server would honour, for example, IDENTITY(100,5).
					cols.Add(new List<Tok> { col[0], W("INTEGER"), W("PRIMARY"), W("KEY"), W("AUTOINCREMENT") });
					continue;
				}
				string type = col.Count > 1 ? col[1].Lower : "";
				int te = 2;
				if (te < col.Count && col[te].IsOp("(")) te = Match(col, te) + 1;
				int cl = col.FindIndex(k => k.Is("collate"));
				// Any declared COLLATE clause is removed and every char or text column gets NOCASE
				// instead. A column declared with a case-sensitive collation therefore compares
				// case-insensitively here, unlike in SQL Server.
				if (cl >= 0) col.RemoveRange(cl, Math.Min(2, col.Count - cl));
				if (type.Contains("char") || type.Contains("text"))
					col.InsertRange(Math.Min(te, col.Count), new[] { W("COLLATE"), W("NOCASE") });
				cols.Add(col);
			}
			if (identity != null)
				cols.RemoveAll(it => (it[0].Is("constraint") || it[0].Is("primary")) && it.Any(k => k.Is("primary"))
					&& it.Any(k => (k.K == TK.Word || k.K == TK.QIdent) && k.T.Equals(identity, StringComparison.OrdinalIgnoreCase)));
			var res = t.GetRange(0, open + 1);
			for (int i = 0; i < cols.Count; i++)
			{
				if (i > 0) res.Add(O(","));
				res.AddRange(cols[i]);
			}
			res.Add(O(")"));
			return res;
		}

		// CONVERT(type, expr [, style])
		static void ConvertCall(List<Tok> t, int i)
		{
			int close = Match(t, i + 1);
			var args = SplitCommas(t, i + 2, close);
			if (args.Count < 2 || args[0].Count == 0) return;
			string type = args[0][0].Lower;
			List<Tok> expr = args[1];
			int style = args.Count > 2 && args[2].Count == 1 && args[2][0].K == TK.Num ? int.Parse(args[2][0].T) : -1;
			var repl = new List<Tok>();
			// With a date or time target, only a string literal is normalized. Any other
			// expression is left as it is, where SQL Server would convert its value to the date
			// type.
			if (type.Contains("date") || type == "time")
			{
				if (expr.Count == 1 && expr[0].K == TK.Str)
					repl.Add(new Tok(TK.Str, NormalizeDate(expr[0].T, style)));
				else { repl.Add(O("(")); repl.AddRange(expr); repl.Add(O(")")); }
			}
			else if (type.Contains("char") || type.Contains("text"))
			{
				// Style 126 gives a space between date and time here, where SQL Server's ISO 8601
				// style puts a T. Styles not listed fall back to a plain CAST AS TEXT, which
				// ignores the requested format.
				string fmt = style switch
				{
					120 or 20 => "%Y-%m-%d %H:%M:%S",
					121 or 21 or 126 => "%Y-%m-%d %H:%M:%f",
					23 => "%Y-%m-%d",
					104 => "%d.%m.%Y",
					103 => "%d/%m/%Y",
					101 => "%m/%d/%Y",
					112 => "%Y%m%d",
					108 or 8 => "%H:%M:%S",
					_ => null
				};
				if (fmt != null)
				{
					repl.Add(W("strftime")); repl.Add(O("(")); repl.Add(new Tok(TK.Str, fmt)); repl.Add(O(","));
					repl.AddRange(expr); repl.Add(O(")"));
				}
				else { repl.Add(W("CAST")); repl.Add(O("(")); repl.AddRange(expr); repl.Add(W("AS")); repl.Add(W("TEXT")); repl.Add(O(")")); }
			}
			else
			{
				// Decimal, numeric and money targets become REAL, a binary floating-point type,
				// whereas SQL Server converts them to exact decimal values.
				string target = type.Contains("int") || type == "bit" ? "INTEGER" : type.Contains("binary") ? "BLOB" : "REAL";
				repl.Add(W("CAST")); repl.Add(O("(")); repl.AddRange(expr); repl.Add(W("AS")); repl.Add(W(target)); repl.Add(O(")"));
			}
			t.RemoveRange(i, close - i + 1);
			t.InsertRange(i, repl);
		}

		// a literal stored into or compared with a datetime column becomes a date (text columns keep the text as given)
		static void DateLiterals(List<Tok> t, ISet<string> cols)
		{
			string[] ops = { "=", "!=", "<>", "<", ">", "<=", ">=", "!<", "!>" };
			bool IsCol(int j) => j >= 0 && j < t.Count && (t[j].K == TK.Word || t[j].K == TK.QIdent) && cols.Contains(t[j].T) && !(j + 1 < t.Count && t[j + 1].IsOp("("));
			for (int i = 0; i < t.Count; i++)
			{
				if (t[i].K != TK.Str) continue;
				int r = i + 2;
				while (r + 2 < t.Count && t[r + 1].IsOp(".")) r += 2;
				if ((i >= 2 && t[i - 1].K == TK.Op && ops.Contains(t[i - 1].T) && IsCol(i - 2))
					|| (i + 2 < t.Count && t[i + 1].K == TK.Op && ops.Contains(t[i + 1].T) && IsCol(r)))
					t[i] = new Tok(TK.Str, NormalizeDate(t[i].T));
			}
			// INSERT ... (columns) VALUES (...), (...)
			int open = t.Count > 0 && t[0].Is("insert") ? t.FindIndex(k => k.IsOp("(")) : -1;
			int v = open < 0 ? -1 : Match(t, open) + 1;
			if (v <= 0 || v >= t.Count || !t[v].Is("values")) return;
			var names = SplitCommas(t, open + 1, v - 1).Select(c => c.Count > 0 ? c[c.Count - 1].T : "").ToList();
			int depth = 0, col = 0;
			for (int i = v + 1; i < t.Count; i++)
			{
				if (t[i].IsOp("(")) { if (depth++ == 0) col = 0; }
				else if (t[i].IsOp(")")) depth--;
				else if (depth == 1 && t[i].IsOp(",")) col++;
				else if (depth == 0 && !t[i].IsOp(",")) break;
				else if (depth == 1 && t[i].K == TK.Str && col < names.Count && cols.Contains(names[col]) && (t[i - 1].IsOp("(") || t[i - 1].IsOp(",")) && i + 1 < t.Count && (t[i + 1].IsOp(")") || t[i + 1].IsOp(",")))
					t[i] = new Tok(TK.Str, NormalizeDate(t[i].T));
			}
		}

		// column op '' compares a number column with 0, as SQL Server converts '' to the column's type
		static void EmptyStringCompare(List<Tok> t)
		{
			string[] ops = { "=", "!=", "<>", "<", ">", "<=", ">=" };
			int setStart = -1, setEnd = -1;
			if (t.Count > 0 && t[0].Is("update"))
			{
				setStart = t.FindIndex(k => k.Is("set"));
				setEnd = t.FindIndex(Math.Max(setStart, 0), k => k.Is("where"));
				if (setEnd < 0) setEnd = t.Count;
			}
			for (int i = 2; i < t.Count; i++)
			{
				if (i > setStart && i < setEnd) continue;
				if (t[i].K != TK.Str || t[i].T != "" || t[i - 1].K != TK.Op || !ops.Contains(t[i - 1].T)) continue;
				int s = i - 2;
				if (!(t[s].K == TK.Word || t[s].K == TK.QIdent) || (t[s].K == TK.Word && IsKeyword(t[s].T))) continue;
				if (s >= 2 && t[s - 1].IsOp(".")) s -= 2;
				var x = t.GetRange(s, i - 1 - s);
				var r = new List<Tok> { O("("), W("CASE"), W("WHEN"), W("typeof"), O("(") };
				r.AddRange(x);
				r.AddRange(new[] { O(")"), W("IN"), R("('integer','real')"), W("THEN") });
				r.AddRange(x); r.Add(t[i - 1]); r.Add(new Tok(TK.Num, "0")); r.Add(W("ELSE"));
				r.AddRange(x); r.Add(t[i - 1]); r.Add(t[i]); r.Add(W("END")); r.Add(O(")"));
				t.RemoveRange(s, i - s + 1);
				t.InsertRange(s, r);
				i = s + r.Count - 1;
			}
		}

		// SELECT [DISTINCT] TOP n ... -> SELECT [DISTINCT] ... LIMIT n
		static void Top(List<Tok> t)
		{
			for (int i = 1; i < t.Count; i++)
			{
				if (!t[i].Is("top")) continue;
				if (!(t[i - 1].Is("select") || ((t[i - 1].Is("distinct") || t[i - 1].Is("all")) && i >= 2 && t[i - 2].Is("select")))) continue;
				int end = i + 2;
				List<Tok> n;
				if (i + 1 < t.Count && t[i + 1].IsOp("(")) { int c = Match(t, i + 1); n = t.GetRange(i + 1, c - i); end = c + 1; }
				else n = t.GetRange(i + 1, 1);
				// PERCENT is dropped, so TOP 10 PERCENT keeps 10 rows rather than a tenth of the
				// rows as in SQL Server.
				if (end < t.Count && t[end].Is("percent")) end++;
				t.RemoveRange(i, end - i);
				int depth = 0, j = i;
				for (; j < t.Count; j++)
				{
					if (t[j].IsOp("(")) depth++;
					else if (t[j].IsOp(")")) { if (depth == 0) break; depth--; }
					else if (depth == 0 && (t[j].IsOp(";") || t[j].Is("union") || t[j].Is("except") || t[j].Is("intersect"))) break;
				}
				t.Insert(j, W("LIMIT"));
				t.InsertRange(j + 1, n);
			}
		}

		// INSERT INTO t (cols) (SELECT ...) -> INSERT INTO t (cols) SELECT ...
		static void InsertSelectParens(List<Tok> t)
		{
			for (int i = 0; i < t.Count; i++)
			{
				if (!t[i].Is("insert")) continue;
				int j = i + 1;
				if (j < t.Count && t[j].Is("into")) j++;
				j++;
				while (j + 1 < t.Count && t[j].IsOp(".")) j += 2;
				for (int round = 0; round < 2 && j < t.Count && t[j].IsOp("("); round++)
				{
					int c = Match(t, j);
					if (j + 1 < t.Count && (t[j + 1].Is("select") || t[j + 1].Is("with")))
					{
						t.RemoveAt(c); t.RemoveAt(j);
						break;
					}
					j = c + 1;
				}
			}
		}

		static readonly HashSet<string> ListEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "from", "into", "where", "group", "order", "having", "union", "except", "intersect", "limit" };
		static readonly HashSet<string> NotColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "null", "true", "false", "distinct", "all" };

		// alias = expr -> expr AS alias; bare column references keep the name as written
		static void SelectLists(List<Tok> t)
		{
			for (int i = 0; i < t.Count; i++)
			{
				if (!t[i].Is("select")) continue;
				int s = i + 1;
				while (s < t.Count && (t[s].Is("distinct") || t[s].Is("all"))) s++;
				int depth = 0, e = s;
				for (; e < t.Count; e++)
				{
					if (t[e].IsOp("(")) depth++;
					else if (t[e].IsOp(")")) { if (depth == 0) break; depth--; }
					else if (depth == 0 && (t[e].IsOp(";") || (t[e].K == TK.Word && ListEnd.Contains(t[e].T)))) break;
				}
				var items = SplitCommas(t, s, e);
				var outp = new List<Tok>();
				foreach (var it in items)
				{
					if (outp.Count > 0) outp.Add(O(","));
					if (it.Count >= 3 && (it[0].K == TK.Word || it[0].K == TK.QIdent || (it[0].K == TK.Str)) && it[1].IsOp("=") && !NotColumns.Contains(it[0].T))
					{
						outp.AddRange(it.GetRange(2, it.Count - 2));
						outp.Add(W("AS")); outp.Add(new Tok(TK.QIdent, it[0].T));
						continue;
					}
					outp.AddRange(it);
					bool bare = (it.Count == 1 && (it[0].K == TK.Word || it[0].K == TK.QIdent))
						|| (it.Count == 3 && it[1].IsOp(".") && (it[2].K == TK.Word || it[2].K == TK.QIdent));
					if (bare && !NotColumns.Contains(it[it.Count - 1].T) && !it[it.Count - 1].IsOp("*"))
					{
						outp.Add(W("AS")); outp.Add(new Tok(TK.QIdent, it[it.Count - 1].T));
					}
				}
				t.RemoveRange(s, e - s);
				t.InsertRange(s, outp);
			}
		}

		static bool OperandEnd(Tok k) => k.K == TK.Str || k.K == TK.Num || k.K == TK.Param || k.K == TK.Var || k.K == TK.QIdent || k.K == TK.Raw || k.IsOp(")")
			|| (k.K == TK.Word && !IsKeyword(k.T));

		static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{ "select", "where", "and", "or", "not", "then", "else", "when", "case", "on", "set", "values", "by", "as", "in", "like", "is", "return", "distinct", "between" };
		static bool IsKeyword(string w) => Keywords.Contains(w);
		static readonly HashSet<string> TextFuncs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{ "strftime", "upper", "lower", "ltrim", "rtrim", "trim", "substr", "substring", "replace", "char", "nchar", "left", "right" };

		// '+' joining strings -> '||' (when a chain of '+' has a text operand)
		static void Concat(List<Tok> t)
		{
			bool changed = true;
			while (changed)
			{
				changed = false;
				for (int i = 1; i < t.Count - 1; i++)
				{
					if (!t[i].IsOp("+") || !OperandEnd(t[i - 1])) continue;
					int ls = OperandStart(t, i - 1);
					int re = OperandFinish(t, i + 1);
					// When neither side of a '+' is recognized as text, as with two plain column
					// names, it stays '+'. SQLite treats that as numeric addition, while SQL
					// Server concatenates two string columns.
					if (IsText(t, ls, i - 1) || IsText(t, i + 1, re) || (ls > 0 && t[ls - 1].IsOp("||")) || (re + 1 < t.Count && t[re + 1].IsOp("||")))
					{
						t[i] = O("||"); changed = true;
					}
				}
			}
		}

		static int OperandStart(List<Tok> t, int end)
		{
			int s = end;
			if (t[end].IsOp(")"))
			{
				int depth = 0;
				for (s = end; s >= 0; s--)
				{
					if (t[s].IsOp(")")) depth++;
					else if (t[s].IsOp("(") && --depth == 0) break;
				}
				if (s > 0 && t[s - 1].K == TK.Word && !IsKeyword(t[s - 1].T)) s--;
			}
			while (s >= 2 && t[s - 1].IsOp(".")) s -= 2;
			return Math.Max(s, 0);
		}

		static int OperandFinish(List<Tok> t, int s)
		{
			if (s >= t.Count) return t.Count - 1;
			if (t[s].IsOp("(")) return Match(t, s);
			if (t[s].K == TK.Word && s + 1 < t.Count && t[s + 1].IsOp("(")) return Match(t, s + 1);
			int e = s;
			while (e + 2 < t.Count && t[e + 1].IsOp(".")) e += 2;
			return e;
		}

		static bool IsText(List<Tok> t, int s, int e)
		{
			if (s == e) return t[s].K == TK.Str;
			if (t[s].K == TK.Word && TextFuncs.Contains(t[s].T)) return true;
			if (t[s].Is("cast") && e - 2 >= 0 && t[e - 1].Is("text")) return true;
			if (t[s].IsOp("(") || t[s].Is("ifnull") || t[s].Is("coalesce"))
				for (int i = s; i <= e; i++) if (t[i].IsOp("||")) return true;
			return false;
		}

		// ---- dates ----

		public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
		static readonly string[] DateForms =
		{
			"yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-M-d H:mm:ss", "yyyy-M-d",
			"yyyyMMdd HH:mm:ss.FFFFFFF", "yyyyMMdd HH:mm", "yyyyMMddTHH:mm:ss.FFFFFFF",
			"dd.MM.yyyy HH:mm:ss.FFFFFFF", "d.M.yyyy H:mm:ss", "dd.MM.yyyy HH:mm", "dd.MM.yyyy", "d.M.yyyy",
			"MM/dd/yyyy HH:mm:ss.FFFFFFF", "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm:ss", "MM/dd/yyyy", "M/d/yyyy",
		};
		static readonly HashSet<string> seenForms = new HashSet<string>();

		public static bool TryParseDate(string s, out DateTime dt, int style = -1)
		{
			dt = default;
			// Only the listed forms are recognized. A string that SQL Server would accept as a
			// date in another form, such as one with a month name, is left as text.
			if (s.Length < 8 || s.Length > 30 || !char.IsDigit(s[0])) return false;
			string[] forms = DateForms;
			if (style == 103 || style == 3) forms = new[] { "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss", "d/M/yyyy" };
			else if (style == 112) forms = new[] { "yyyyMMdd" };
			return DateTime.TryParseExact(s.Trim(), forms, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt);
		}

		public static string NormalizeDate(string s, int style = -1)
		{
			if (!TryParseDate(s, out DateTime dt, style)) return s;
			string shape = new string(s.Select(ch => char.IsDigit(ch) ? '9' : ch).ToArray());
			lock (seenForms)
				if (seenForms.Count < 20 && seenForms.Add(shape))
					Program.Log("date literal form seen: '" + s + "'");
			return dt.ToString(DateFormat, CultureInfo.InvariantCulture);
		}
	}
}
