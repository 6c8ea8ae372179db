// Stands in for Microsoft SQL Server: the TDS 7.4 side of one client connection (MS-TDS):
// PRELOGIN, LOGIN7, SQL batch, RPC (sp_executesql and procedures by name), transaction manager
// requests, attention and the reset-connection flag. Statements go to Engine (SQLite).
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
	public class TdsSession
	{
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
		const byte SELECT_CMD = 0xC1;

		readonly TcpClient client;
		readonly NetworkStream stream;
		readonly int spid;
		int packetSize = 4096;
		Engine engine;
		string database = "master";

		public TdsSession(TcpClient client, int spid)
		{
			this.client = client;
			this.stream = client.GetStream();
			this.spid = spid;
		}

		public void Run()
		{
			try
			{
				while (true)
				{
					if (!ReadMessage(out byte type, out byte status, out byte[] data))
						break;
					if ((status & 0x18) != 0 && engine != null)
						engine.Reset((status & 0x10) != 0);
					try
					{
						switch (type)
						{
							case 0x12: PreLogin(); break;
							case 0x10: Login(data); break;
							case 0x01: Batch(data); break;
							case 0x03: Rpc(data); break;
							case 0x0E: TransactionManager(data); break;
							// Each request is answered in full before the next one is read, so an
							// attention only gets its acknowledging DONE. There is never a running
							// request for it to cancel, as there can be in SQL Server.
							case 0x06: Send(Done(0xFD, 0x20, 0, 0)); break;
							default: throw new EngineError("unsupported request type " + type);
						}
					}
					catch (Exception ex) when (!(ex is IOException || ex is SocketException || ex is ObjectDisposedException))
					{
						Program.Log("session " + spid + ": " + ex.Message);
						Send(Error(ex as EngineError ?? new EngineError(ex.Message)).Concat(Done(0xFD, 0x02, 0, 0)).ToArray());
					}
				}
			}
			catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
			{
			}
			catch (Exception ex)
			{
				Program.Log("session " + spid + " failed: " + ex);
			}
			finally
			{
				engine?.Dispose();
				client.Close();
			}
		}

		// ---- packets ----

		bool ReadMessage(out byte type, out byte status, out byte[] data)
		{
			var ms = new MemoryStream();
			type = 0; status = 0;
			byte[] header = new byte[8];
			bool first = true;
			while (true)
			{
				if (!ReadFull(header, 8)) { data = null; return false; }
				if (first) { type = header[0]; status = header[1]; first = false; }
				int len = (header[2] << 8) | header[3];
				byte[] body = new byte[len - 8];
				if (!ReadFull(body, body.Length)) { data = null; return false; }
				ms.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0)
					break;
			}
			data = ms.ToArray();
			return true;
		}

		bool ReadFull(byte[] buf, int count)
		{
			int off = 0;
			while (off < count)
			{
				int n = stream.Read(buf, off, count - off);
				if (n <= 0) return false;
				off += n;
			}
			return true;
		}

		void Send(byte[] payload)
		{
			int max = packetSize - 8;
			int off = 0;
			byte id = 1;
			do
			{
				int n = Math.Min(max, payload.Length - off);
				bool last = off + n >= payload.Length;
				byte[] pkt = new byte[n + 8];
				pkt[0] = 0x04;
				pkt[1] = (byte)(last ? 0x01 : 0x00);
				pkt[2] = (byte)((n + 8) >> 8);
				pkt[3] = (byte)(n + 8);
				pkt[4] = (byte)(spid >> 8);
				pkt[5] = (byte)spid;
				pkt[6] = id++;
				Buffer.BlockCopy(payload, off, pkt, 8, n);
				stream.Write(pkt, 0, pkt.Length);
				off += n;
			} while (off < payload.Length);
			stream.Flush();
		}

		// ---- login ----

		void PreLogin()
		{
			// options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator
			var opts = new (byte token, byte[] data)[]
			{
				(0, new byte[] { 11, 0, 0x08, 0x34, 0, 0 }),
				(1, new byte[] { 2 }),
				(2, new byte[] { 0 }),
				(3, new byte[0]),
				(4, new byte[] { 0 }),
			};
			var w = new MemoryStream();
			int offset = opts.Length * 5 + 1;
			foreach (var o in opts)
			{
				w.WriteByte(o.token);
				w.WriteByte((byte)(offset >> 8)); w.WriteByte((byte)offset);
				w.WriteByte((byte)(o.data.Length >> 8)); w.WriteByte((byte)o.data.Length);
				offset += o.data.Length;
			}
			w.WriteByte(0xFF);
			foreach (var o in opts)
				w.Write(o.data);
			Send(w.ToArray());
		}

		void Login(byte[] d)
		{
			int requested = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
			string Str(int at) => Encoding.Unicode.GetString(d, BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at)), BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at + 2)) * 2);
			// The user name is only logged and the password is never read, so every login
			// succeeds, unlike SQL Server, which authenticates it. The requested database is also
			// taken as given without checking that it exists.
			string user = Str(40);
			string db = Str(68);
			if (!string.IsNullOrEmpty(db))
				database = db;
			engine = new Engine();
			var w = new TdsWriter();
			w.EnvChange(1, database, "master");
			w.Byte(0xE3); w.UShort(1 + 1 + 5 + 1); w.Byte(7); w.Byte(5); w.Bytes(Collation); w.Byte(0);
			w.EnvChange(2, "us_english", "");
			// LOGINACK
			string prog = "Microsoft SQL Server";
			w.Byte(0xAD); w.UShort(1 + 4 + 1 + prog.Length * 2 + 4);
			w.Byte(1); w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); w.BVarChar(prog); w.Bytes(new byte[] { 11, 0, 0x08, 0x34 });
			int size = requested < 512 ? 4096 : Math.Min(requested, 32767);
			w.EnvChange(4, size.ToString(), packetSize.ToString());
			w.Bytes(Done(0xFD, 0, 0, 0));
			Send(w.ToArray());
			packetSize = size;
			Program.Log("session " + spid + " login user=" + user + " db=" + database);
		}

		// ---- requests ----

		static int SkipAllHeaders(byte[] d)
		{
			if (d.Length >= 4)
			{
				int total = BinaryPrimitives.ReadInt32LittleEndian(d);
				if (total >= 4 && total <= d.Length && total < 1000)
					return total;
			}
			return 0;
		}

		void Batch(byte[] d)
		{
			int off = SkipAllHeaders(d);
			string sql = Encoding.Unicode.GetString(d, off, d.Length - off);
			var results = engine.RunBatch(sql, null, out _);
			var w = new TdsWriter();
			WriteResults(w, results, 0xFD, true);
			Send(w.ToArray());
		}

		void Rpc(byte[] d)
		{
			var r = new TdsReader(d, SkipAllHeaders(d));
			var w = new TdsWriter();
			while (r.Pos < d.Length)
			{
				int nameLen = r.UShort();
				string name;
				if (nameLen == 0xFFFF)
				{
					int procId = r.UShort();
					// Only procedure id 10 (sp_executesql) is recognized. Other well-known ids,
					// such as those of sp_prepexec or sp_execute, are passed on as '#' plus the
					// number.
					name = procId == 10 ? "sp_executesql" : "#" + procId;
				}
				else
					name = r.Unicode(nameLen);
				r.UShort(); // option flags
				var pars = new List<KeyValuePair<string, object>>();
				while (r.Pos < d.Length && d[r.Pos] != 0x80 && d[r.Pos] != 0xFF)
				{
					string pname = r.Unicode(r.Byte());
					// The output-parameter bit in these flags is skipped along with the rest, and
					// no RETURNVALUE tokens are ever written. Output parameters therefore get no
					// values back, as they would from SQL Server.
					r.Byte(); // status flags
					pars.Add(new KeyValuePair<string, object>(pname, r.TypedValue()));
				}
				List<Result> results;
				int ret = 0;
				if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
				{
					string stmt = pars.Count > 0 ? pars[0].Value as string : null;
					var bind = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
					for (int i = 2; i < pars.Count; i++)
						bind[Engine.ParamName(pars[i].Key)] = pars[i].Value;
					results = stmt == null ? new List<Result> { Result.Fail(new EngineError("sp_executesql without statement")) } : engine.RunBatch(stmt, bind, out ret);
				}
				else
				{
					var bind = new List<KeyValuePair<string, object>>();
					foreach (var p in pars)
						bind.Add(new KeyValuePair<string, object>(p.Key == "" ? null : Engine.ParamName(p.Key), p.Value));
					results = engine.RunProcedure(name, bind, out ret);
				}
				WriteResults(w, results, 0xFF, false);
				bool failed = results.Any(x => x.Error != null);
				if (!failed)
				{
					w.Byte(0x79); w.Int(ret);
				}
				bool more = r.Pos < d.Length;
				w.Bytes(Done(0xFE, (ushort)((failed ? 0x02 : 0) | (more ? 0x01 : 0)), 0xE0, 0));
				if (more) r.Byte();
			}
			Send(w.ToArray());
		}

		void TransactionManager(byte[] d)
		{
			var r = new TdsReader(d, SkipAllHeaders(d));
			int req = r.UShort();
			var w = new TdsWriter();
			try
			{
				// Only begin, commit and rollback are handled; save-transaction and
				// distributed-transaction requests get an error. The isolation level and
				// transaction name that follow a begin request are not read.
				switch (req)
				{
					case 5: // begin
						long id = engine.Begin();
						w.Byte(0xE3); w.UShort(1 + 1 + 8 + 1); w.Byte(8); w.Byte(8); w.Long(id); w.Byte(0);
						break;
					case 7: // commit
					case 8: // rollback
						long old = engine.TranId;
						if (req == 7) engine.Commit(); else engine.Rollback();
						if (old != 0)
						{
							w.Byte(0xE3); w.UShort(1 + 1 + 1 + 8); w.Byte((byte)(req == 7 ? 9 : 10)); w.Byte(0); w.Byte(8); w.Long(old);
						}
						break;
					default:
						throw new EngineError("unsupported transaction manager request " + req);
				}
				w.Bytes(Done(0xFD, 0, 0, 0));
			}
			catch (Exception ex)
			{
				w.Bytes(Error(ex as EngineError ?? new EngineError(ex.Message)));
				w.Bytes(Done(0xFD, 0x02, 0, 0));
			}
			Send(w.ToArray());
		}

		// ---- result tokens ----

		void WriteResults(TdsWriter w, List<Result> results, byte doneToken, bool final)
		{
			for (int i = 0; i < results.Count; i++)
			{
				Result res = results[i];
				bool more = !final || i < results.Count - 1;
				if (res.Error != null)
				{
					w.Bytes(Error(res.Error));
					w.Bytes(Done(doneToken, (ushort)(0x02 | (more ? 0x01 : 0)), 0, 0));
					continue;
				}
				if (res.Cols != null)
				{
					WriteMetadata(w, res.Cols);
					foreach (object[] row in res.Rows)
					{
						w.Byte(0xD1);
						for (int c = 0; c < res.Cols.Count; c++)
							WriteValue(w, res.Cols[c], row[c]);
					}
				}
				ushort status = (ushort)((res.Count >= 0 ? 0x10 : 0) | (more ? 0x01 : 0));
				w.Bytes(Done(doneToken, status, res.CurCmd, Math.Max(res.Count, 0)));
			}
			if (final && results.Count == 0)
				w.Bytes(Done(doneToken, 0, 0, 0));
		}

		static void WriteMetadata(TdsWriter w, List<Col> cols)
		{
			w.Byte(0x81); w.UShort(cols.Count);
			foreach (Col c in cols)
			{
				// Flags 0x0009 mark every column nullable, whatever nullability the column was
				// declared with.
				w.Int(0); w.UShort(0x0009);
				switch (c.Kind)
				{
					case Kind.Int: w.Byte(0x26); w.Byte(4); break;
					case Kind.BigInt: w.Byte(0x26); w.Byte(8); break;
					case Kind.Bit: w.Byte(0x68); w.Byte(1); break;
					case Kind.Float: w.Byte(0x6D); w.Byte(8); break;
					// Every decimal column is described with precision 38, whatever its declared
					// precision.
					case Kind.Decimal: w.Byte(0x6A); w.Byte(17); w.Byte(38); w.Byte((byte)c.Scale); break;
					case Kind.DateTime: w.Byte(0x6F); w.Byte(8); break;
					case Kind.NVarChar: w.Byte(0xE7); w.UShort(8000); w.Bytes(Collation); break;
					case Kind.NVarMax: w.Byte(0xE7); w.UShort(0xFFFF); w.Bytes(Collation); break;
					case Kind.VarBinary: w.Byte(0xA5); w.UShort(8000); break;
					case Kind.VarBinMax: w.Byte(0xA5); w.UShort(0xFFFF); break;
				}
				string name = c.Name.Length > 128 ? c.Name.Substring(0, 128) : c.Name;
				w.BVarChar(name);
			}
		}

		static void WriteValue(TdsWriter w, Col c, object v)
		{
			bool isNull = v == null || v is DBNull;
			switch (c.Kind)
			{
				case Kind.Int:
					if (isNull) w.Byte(0); else { w.Byte(4); w.Int((int)Convert.ToInt64(v)); }
					break;
				case Kind.BigInt:
					if (isNull) w.Byte(0); else { w.Byte(8); w.Long(Convert.ToInt64(v)); }
					break;
				case Kind.Bit:
					if (isNull) w.Byte(0); else { w.Byte(1); w.Byte((byte)(Convert.ToInt64(v) != 0 ? 1 : 0)); }
					break;
				case Kind.Float:
					if (isNull) w.Byte(0); else { w.Byte(8); w.Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); }
					break;
				case Kind.Decimal:
					if (isNull) { w.Byte(0); break; }
					decimal m = Math.Round(Convert.ToDecimal(v), c.Scale);
					m *= Pow10(c.Scale);
					int[] bits = decimal.GetBits(decimal.Truncate(m));
					w.Byte(17); w.Byte((byte)(m < 0 ? 0 : 1));
					w.Int(bits[0]); w.Int(bits[1]); w.Int(bits[2]); w.Int(0);
					break;
				case Kind.DateTime:
					if (isNull) { w.Byte(0); break; }
					DateTime dt = (DateTime)v;
					var baseDate = new DateTime(1900, 1, 1);
					int days = (int)(dt.Date - baseDate).TotalDays;
					long ticks = Math.Min(25919999, (long)Math.Round((dt - dt.Date).TotalMilliseconds * 0.3));
					w.Byte(8); w.Int(days); w.Int((int)ticks);
					break;
				case Kind.NVarChar:
					if (isNull) { w.UShort(0xFFFF); break; }
					byte[] s = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
					w.UShort(s.Length); w.Bytes(s);
					break;
				case Kind.VarBinary:
					if (isNull) { w.UShort(0xFFFF); break; }
					byte[] b = (byte[])v;
					w.UShort(b.Length); w.Bytes(b);
					break;
				case Kind.NVarMax:
				case Kind.VarBinMax:
					if (isNull) { w.Long(-1); break; }
					byte[] p = v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
					w.Long(p.Length);
					if (p.Length > 0) { w.Int(p.Length); w.Bytes(p); }
					w.Int(0);
					break;
			}
		}

		static decimal Pow10(int n)
		{
			decimal r = 1;
			for (int i = 0; i < n; i++) r *= 10;
			return r;
		}

		static byte[] Done(byte token, ushort status, ushort curCmd, long count)
		{
			var w = new TdsWriter();
			w.Byte(token); w.UShort(status); w.UShort(curCmd); w.Long(count);
			return w.ToArray();
		}

		static byte[] Error(EngineError e)
		{
			var body = new TdsWriter();
			// Every error is sent with state 1 and severity 16, and with the server name fixed to
			// SqlServerStandIn, whereas SQL Server reports each error's own state and severity.
			body.Int(e.Number); body.Byte(1); body.Byte(16);
			string msg = e.Message.Length > 2000 ? e.Message.Substring(0, 2000) : e.Message;
			body.UShort(msg.Length); body.Bytes(Encoding.Unicode.GetBytes(msg));
			body.BVarChar("SqlServerStandIn"); body.BVarChar(e.Procedure ?? ""); body.Int(e.Line);
			byte[] b = body.ToArray();
			var w = new TdsWriter();
			w.Byte(0xAA); w.UShort(b.Length); w.Bytes(b);
			return w.ToArray();
		}
	}

	public class TdsWriter
	{
		readonly MemoryStream ms = new MemoryStream();
		public void Byte(byte b) => ms.WriteByte(b);
		public void Bytes(byte[] b) => ms.Write(b, 0, b.Length);
		public void UShort(int v) { ms.WriteByte((byte)v); ms.WriteByte((byte)(v >> 8)); }
		public void Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
		public void Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); }
		public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
		public void EnvChange(byte type, string nv, string ov)
		{
			Byte(0xE3); UShort(1 + 1 + nv.Length * 2 + 1 + ov.Length * 2); Byte(type); BVarChar(nv); BVarChar(ov);
		}
		public byte[] ToArray() => ms.ToArray();
	}

	public class TdsReader
	{
		readonly byte[] d;
		public int Pos;
		public TdsReader(byte[] data, int pos) { d = data; Pos = pos; }
		public byte Byte() => d[Pos++];
		public int UShort() { int v = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(Pos)); Pos += 2; return v; }
		public int Int() { int v = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(Pos)); Pos += 4; return v; }
		public long Long() { long v = BinaryPrimitives.ReadInt64LittleEndian(d.AsSpan(Pos)); Pos += 8; return v; }
		public byte[] Take(int n) { byte[] b = d.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
		public string Unicode(int chars) { string s = Encoding.Unicode.GetString(d, Pos, chars * 2); Pos += chars * 2; return s; }

		static ulong LE(byte[] b, int off, int n)
		{
			ulong v = 0;
			for (int i = n - 1; i >= 0; i--) v = (v << 8) | b[off + i];
			return v;
		}

		// TYPE_INFO followed by the value of one RPC parameter (MS-TDS 2.2.5.4 / 2.2.5.5)
		public object TypedValue()
		{
			byte t = Byte();
			switch (t)
			{
				case 0x1F: return null;
				case 0x30: return (long)Byte();
				case 0x32: return (long)(Byte() != 0 ? 1 : 0);
				case 0x34: return (long)(short)UShort();
				case 0x38: return (long)Int();
				case 0x7F: return Long();
				case 0x3B: return (double)BitConverter.Int32BitsToSingle(Int());
				case 0x3E: return BitConverter.Int64BitsToDouble(Long());
				// Money values are returned as double rather than as an exact decimal.
				case 0x3C: { long hi = Int(); long lo = (uint)Int(); return ((hi << 32) | lo) / 10000.0; }
				case 0x7A: return Int() / 10000.0;
				case 0x3D: return FromDateTime(Take(8));
				case 0x3A: { int days = UShort(); int mins = UShort(); return Engine.FormatDate(new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins)); }
				case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
				{
					Byte();
					int len = Byte();
					if (len == 0) return null;
					byte[] b = Take(len);
					switch (t)
					{
						case 0x26: return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b) : len == 4 ? BitConverter.ToInt32(b) : (object)BitConverter.ToInt64(b);
						case 0x68: return (long)(b[0] != 0 ? 1 : 0);
						case 0x6D: return len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
						case 0x6F: return len == 4 ? Engine.FormatDate(new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))) : FromDateTime(b);
						case 0x6E: return len == 4 ? BitConverter.ToInt32(b) / 10000.0 : (((long)BitConverter.ToInt32(b) << 32) | BitConverter.ToUInt32(b, 4)) / 10000.0;
						default: return new Guid(b).ToString().ToUpperInvariant();
					}
				}
				case 0x6A: case 0x6C:
				{
					Byte(); Byte(); int scale = Byte();
					int len = Byte();
					if (len == 0) return null;
					int sign = Byte();
					byte[] b = Take(len - 1);
					decimal m = new decimal((int)LE(b, 0, Math.Min(4, b.Length)), b.Length > 4 ? (int)LE(b, 4, Math.Min(4, b.Length - 4)) : 0, b.Length > 8 ? (int)LE(b, 8, 4) : 0, sign == 0, (byte)scale);
					// Decimal and numeric parameters are returned as double, losing the exactness
					// SQL Server keeps for these types.
					return (double)m;
				}
				case 0x28:
				{
					int len = Byte();
					if (len == 0) return null;
					return Engine.FormatDate(DateTime.MinValue.AddDays(LE(Take(3), 0, 3)));
				}
				case 0x29: case 0x2A: case 0x2B:
				{
					int scale = Byte();
					int len = Byte();
					if (len == 0) return null;
					byte[] b = Take(len);
					int tlen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
					ulong units = LE(b, 0, tlen);
					long ticks = (long)(units * (ulong)Math.Pow(10, 7 - scale));
					if (t == 0x29) return TimeSpan.FromTicks(ticks).ToString();
					var dt = DateTime.MinValue.AddDays(LE(b, tlen, 3)).AddTicks(ticks);
					if (t == 0x2B) dt = dt.AddMinutes((short)LE(b, tlen + 3, 2));
					return Engine.FormatDate(dt);
				}
				case 0xA5: case 0xA7: case 0xAD: case 0xAF: case 0xE7: case 0xEF:
				{
					int max = UShort();
					bool text = t != 0xA5 && t != 0xAD;
					if (text) Take(5);
					byte[] b;
					if (max == 0xFFFF)
					{
						long total = Long();
						if (total == -1) return null;
						var ms = new MemoryStream();
						while (true)
						{
							int chunk = Int();
							if (chunk == 0) break;
							ms.Write(Take(chunk));
						}
						b = ms.ToArray();
					}
					else
					{
						int len = UShort();
						if (len == 0xFFFF) return null;
						b = Take(len);
					}
					if (!text) return b;
					// Char and varchar text is decoded as Latin-1 whatever collation came with it,
					// where SQL Server uses that collation's code page, such as Windows-1252.
					return t == 0xE7 || t == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
				}
				case 0x22: case 0x23: case 0x63:
				{
					Int();
					if (t != 0x22) Take(5);
					int len = Int();
					if (len == -1) return null;
					byte[] b = Take(len);
					return t == 0x22 ? b : t == 0x63 ? Encoding.Unicode.GetString(b) : (object)Encoding.Latin1.GetString(b);
				}
				default:
					throw new EngineError("unsupported parameter type 0x" + t.ToString("X2"));
			}
		}

		static string FromDateTime(byte[] b)
		{
			int days = BitConverter.ToInt32(b, 0);
			uint ticks = BitConverter.ToUInt32(b, 4);
			return Engine.FormatDate(new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0)));
		}
	}
}
