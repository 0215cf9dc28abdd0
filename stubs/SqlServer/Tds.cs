// Part of the SQL Server stand-in (see Program.cs): the TDS 7.4 messages that System.Data.SqlClient
// sends (PRELOGIN, LOGIN7, SQL batch, RPC sp_executesql, transaction manager, attention) and the
// token streams it reads back.
using System.Buffers.Binary;
using System.Numerics;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Answers SqlClient over TDS with one Session per connection; each message handler builds a whole
/// reply that is then sent as packets, in SQL Server's token shapes but with much of their content
/// fixed.
/// </summary>
class TdsConnection
{
	static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	static long transactions;
	readonly TcpClient client;
	NetworkStream ns;
	int packetSize = 4096;
	byte packetId;
	Session session;
	byte[] descriptor = new byte[8];

	public TdsConnection(TcpClient client) => this.client = client;

	public void Run()
	{
		try
		{
			using (client)
			{
				ns = client.GetStream();
				while (true)
				{
					var (type, payload) = ReadMessage();
					if (payload == null) break;
					var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
					switch (type)
					{
						case 0x12: Prelogin(w); break;
						case 0x10: Login(payload, w); break;
						case 0x01: Batch(payload, w); break;
						case 0x03: Rpc(payload, w); break;
						case 0x0E: TransactionManager(payload, w); break;
						case 0x06: Done(w, 0xFD, 0x20, 0); break;
						default: throw new InvalidDataException("unsupported TDS message " + type);
					}
					Send(((MemoryStream)w.BaseStream).ToArray());
				}
			}
		}
		catch (IOException) { }
		catch (Exception e) { Console.Error.WriteLine(e); }
		finally { session?.Dispose(); }
	}

	(byte, byte[]) ReadMessage()
	{
		var body = new MemoryStream();
		byte type = 0;
		var header = new byte[8];
		while (true)
		{
			if (!ReadExactly(header)) return (0, null);
			type = header[0];
			var part = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
			if (!ReadExactly(part)) return (0, null);
			body.Write(part);
			if ((header[1] & 1) != 0) return (type, body.ToArray());
		}
	}

	bool ReadExactly(byte[] buffer)
	{
		for (int n = 0; n < buffer.Length;)
		{
			int got = ns.Read(buffer, n, buffer.Length - n);
			if (got == 0) return false;
			n += got;
		}
		return true;
	}

	void Send(byte[] data)
	{
		int offset = 0;
		do
		{
			int len = Math.Min(packetSize - 8, data.Length - offset);
			var packet = new byte[len + 8];
			packet[0] = 0x04;
			packet[1] = (byte)(offset + len == data.Length ? 1 : 0);
			BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(len + 8));
			// Every packet carries session id 51, where SQL Server gives each connection its own.
			packet[5] = 51;
			packet[6] = ++packetId;
			Array.Copy(data, offset, packet, 8, len);
			ns.Write(packet);
			offset += len;
		} while (offset < data.Length);
	}

	static void Prelogin(BinaryWriter w)
	{
		// VERSION, ENCRYPTION (2: not supported, so no TLS), INSTOPT, THREADID, MARS, terminator.
		byte[][] data = { new byte[] { 14, 0, 0x0F, 0xA0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
		int offset = data.Length * 5 + 1;
		for (int i = 0; i < data.Length; i++)
		{
			w.Write((byte)i);
			w.Write(BinaryPrimitives.ReverseEndianness((ushort)offset));
			w.Write(BinaryPrimitives.ReverseEndianness((ushort)data[i].Length));
			offset += data[i].Length;
		}
		w.Write((byte)0xFF);
		foreach (var d in data) w.Write(d);
	}

	void Login(byte[] p, BinaryWriter w)
	{
		// Only the packet size and database are read from LOGIN7; no user name or password is
		// checked, unlike SQL Server.
		int requested = BitConverter.ToInt32(p, 8);
		int ib = BitConverter.ToUInt16(p, 68), cch = BitConverter.ToUInt16(p, 70);
		string database = cch > 0 ? Encoding.Unicode.GetString(p, ib, cch * 2) : "master";
		session = new Session(database);
		EnvChange(w, 1, database, "master");
		w.Write((byte)0xE3);
		w.Write((ushort)(3 + Collation.Length));
		w.Write((byte)7);
		w.Write((byte)Collation.Length);
		w.Write(Collation);
		w.Write((byte)0);
		if (requested >= 512) packetSize = requested;
		EnvChange(w, 4, packetSize.ToString(), "4096");
		const string prog = "SQL Server stand-in";
		w.Write((byte)0xAD);
		w.Write((ushort)(1 + 4 + 1 + prog.Length * 2 + 4));
		w.Write((byte)1);
		w.Write(new byte[] { 0x74, 0, 0, 4 });
		BVarChar(w, prog);
		w.Write(new byte[] { 14, 0, 0x0F, 0xA0 });
		Done(w, 0xFD, 0, 0);
	}

	static void EnvChange(BinaryWriter w, byte type, string now, string before)
	{
		w.Write((byte)0xE3);
		w.Write((ushort)(3 + (now.Length + before.Length) * 2));
		w.Write(type);
		BVarChar(w, now);
		BVarChar(w, before);
	}

	static void BVarChar(BinaryWriter w, string s)
	{
		w.Write((byte)s.Length);
		w.Write(Encoding.Unicode.GetBytes(s));
	}

	static int SkipHeaders(byte[] p) => BitConverter.ToInt32(p, 0);

	void Batch(byte[] p, BinaryWriter w)
	{
		int start = SkipHeaders(p);
		var sink = new ResultSink();
		session.RunBatch(Encoding.Unicode.GetString(p, start, p.Length - start), new Dictionary<string, object>(), sink);
		WriteResults(w, sink, 0xFD);
		Done(w, 0xFD, (ushort)(sink.Error != null ? 2 : 0), 0);
	}

	void Rpc(byte[] p, BinaryWriter w)
	{
		var r = new BinaryReader(new MemoryStream(p), Encoding.Unicode);
		r.BaseStream.Position = SkipHeaders(p);
		ushort nameLen = r.ReadUInt16();
		string proc = nameLen == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
		r.ReadUInt16();
		var values = new List<(string, object)>();
		while (r.BaseStream.Position < p.Length)
		{
			string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)).ToUpperInvariant();
			r.ReadByte();
			values.Add((name, ReadValue(r)));
		}
		var sink = new ResultSink();
		// Only sp_executesql is served, and its second parameter, the parameter declarations, is
		// skipped; OUTPUT parameters are not sent back, since no RETURNVALUE tokens are written.
		if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
			sink.Error = "Could not find stored procedure '" + proc + "'.";
		else
			session.RunBatch((string)values[0].Item2, values.Skip(2).ToDictionary(v => v.Item1, v => v.Item2), sink);
		WriteResults(w, sink, 0xFF);
		w.Write((byte)0x79);
		w.Write(sink.Error != null ? -6 : 0);
		Done(w, 0xFE, (ushort)(sink.Error != null ? 2 : 0), 0);
	}

	void TransactionManager(byte[] p, BinaryWriter w)
	{
		ushort request = BitConverter.ToUInt16(p, SkipHeaders(p));
		var sink = new ResultSink();
		try
		{
			// Only begin, commit and rollback act; other requests, such as save points, just get a
			// DONE, and the isolation level sent with begin is ignored.
			switch (request)
			{
				case 5:
					session.Begin();
					descriptor = BitConverter.GetBytes(Interlocked.Increment(ref transactions));
					TransactionChange(w, 8, descriptor, new byte[0]);
					break;
				case 7:
					session.Commit();
					TransactionChange(w, 9, new byte[0], descriptor);
					break;
				case 8:
					session.Rollback();
					TransactionChange(w, 10, new byte[0], descriptor);
					break;
			}
		}
		catch (Exception e) { sink.Error = e.Message; }
		WriteResults(w, sink, 0xFD);
		Done(w, 0xFD, (ushort)(sink.Error != null ? 2 : 0), 0);
	}

	static void TransactionChange(BinaryWriter w, byte type, byte[] now, byte[] before)
	{
		w.Write((byte)0xE3);
		w.Write((ushort)(3 + now.Length + before.Length));
		w.Write(type);
		w.Write((byte)now.Length);
		w.Write(now);
		w.Write((byte)before.Length);
		w.Write(before);
	}

	static void Done(BinaryWriter w, byte token, ushort status, long count)
	{
		w.Write(token);
		w.Write(status);
		w.Write((ushort)0);
		w.Write(count);
	}

	static void WriteResults(BinaryWriter w, ResultSink sink, byte doneToken)
	{
		foreach (var item in sink.Items)
		{
			if (item is long count)
			{
				Done(w, doneToken, (ushort)(count >= 0 ? 0x11 : 0x01), Math.Max(count, 0));
				continue;
			}
			var set = (ResultSet)item;
			w.Write((byte)0x81);
			w.Write((ushort)set.Columns.Count);
			foreach (var c in set.Columns)
			{
				w.Write(0u);
				w.Write((ushort)0x0009);
				TypeInfo(w, c);
				BVarChar(w, c.Name);
			}
			BrowseInfo(w, set.Columns);
			foreach (var row in set.Rows)
			{
				w.Write((byte)0xD1);
				for (int i = 0; i < row.Length; i++) WriteValue(w, set.Columns[i], row[i]);
			}
			Done(w, doneToken, 0x11, set.Rows.Count);
		}
		if (sink.Error == null) return;
		string server = "127.0.0.1", proc = "";
		w.Write((byte)0xAA);
		w.Write((ushort)(4 + 1 + 1 + 2 + sink.Error.Length * 2 + 1 + server.Length * 2 + 1 + proc.Length * 2 + 4));
		w.Write(50000);
		w.Write((byte)1);
		w.Write((byte)16);
		w.Write((ushort)sink.Error.Length);
		w.Write(Encoding.Unicode.GetBytes(sink.Error));
		BVarChar(w, server);
		BVarChar(w, proc);
		w.Write(1);
	}

	/// <summary>Browse mode: TABNAME (the base tables) and COLINFO (each column's table number, status and base name).</summary>
	static void BrowseInfo(BinaryWriter w, List<Column> columns)
	{
		var tables = columns.Where(c => c.Table != null).Select(c => c.Table).Distinct().ToList();
		if (tables.Count == 0) return;
		w.Write((byte)0xA4);
		w.Write((ushort)tables.Sum(t => 3 + t.Length * 2));
		foreach (var t in tables)
		{
			w.Write((byte)1);
			w.Write((ushort)t.Length);
			w.Write(Encoding.Unicode.GetBytes(t));
		}
		var info = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
		for (int i = 0; i < columns.Count; i++)
		{
			var c = columns[i];
			bool renamed = c.Table != null && c.BaseName != c.Name;
			info.Write((byte)(i + 1));
			info.Write((byte)(tables.IndexOf(c.Table) + 1));
			info.Write((byte)((c.Table == null ? 0x04 : 0) | (c.Key ? 0x08 : 0) | (renamed ? 0x20 : 0)));
			if (renamed) BVarChar(info, c.BaseName);
		}
		w.Write((byte)0xA5);
		w.Write((ushort)info.BaseStream.Length);
		w.Write(((MemoryStream)info.BaseStream).ToArray());
	}

	static void TypeInfo(BinaryWriter w, Column c)
	{
		switch (c.Kind)
		{
			case Kind.Int: w.Write((byte)0x26); w.Write((byte)4); break;
			case Kind.Long: w.Write((byte)0x26); w.Write((byte)8); break;
			case Kind.Short: w.Write((byte)0x26); w.Write((byte)2); break;
			case Kind.Byte: w.Write((byte)0x26); w.Write((byte)1); break;
			case Kind.Bool: w.Write((byte)0x68); w.Write((byte)1); break;
			case Kind.Double: w.Write((byte)0x6D); w.Write((byte)8); break;
			case Kind.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write(c.Precision); w.Write(c.Scale); break;
			case Kind.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
			// All string columns are described as nvarchar(4000) with one fixed collation,
			// whatever their declared length or type.
			default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
		}
	}

	static void WriteValue(BinaryWriter w, Column c, object v)
	{
		if (v == null)
		{
			if (c.Kind == Kind.String) w.Write((ushort)0xFFFF);
			else w.Write((byte)0);
			return;
		}
		switch (v)
		{
			case int i: w.Write((byte)4); w.Write(i); break;
			case long l: w.Write((byte)8); w.Write(l); break;
			case short s: w.Write((byte)2); w.Write(s); break;
			case byte b: w.Write((byte)1); w.Write(b); break;
			case bool b: w.Write((byte)1); w.Write((byte)(b ? 1 : 0)); break;
			case double d: w.Write((byte)8); w.Write(d); break;
			case decimal m:
				var scaled = new BigInteger(decimal.Round(Math.Abs(m), c.Scale) * (decimal)BigInteger.Pow(10, c.Scale));
				var bytes = new byte[16];
				scaled.TryWriteBytes(bytes, out _, isUnsigned: true);
				w.Write((byte)17);
				w.Write((byte)(m < 0 ? 0 : 1));
				w.Write(bytes);
				break;
			case DateTime t:
				w.Write((byte)8);
				w.Write((t.Date - new DateTime(1900, 1, 1)).Days);
				w.Write((uint)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
				break;
			default:
				var text = Encoding.Unicode.GetBytes((string)v);
				w.Write((ushort)text.Length);
				w.Write(text);
				break;
		}
	}

	/// <summary>A parameter's TYPE_INFO and value, as SqlClient sends them.</summary>
	static object ReadValue(BinaryReader r)
	{
		byte type = r.ReadByte();
		switch (type)
		{
			case 0x30: return r.ReadByte();
			case 0x32: return r.ReadByte() != 0;
			case 0x34: return r.ReadInt16();
			case 0x38: return r.ReadInt32();
			case 0x7F: return r.ReadInt64();
			case 0x3B: return r.ReadSingle();
			case 0x3E: return r.ReadDouble();
			case 0x3D: return DateTimeValue(r, 8);
			case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
			{
				r.ReadByte();
				int len = r.ReadByte();
				if (len == 0) return null;
				return type switch
				{
					0x68 => r.ReadByte() != 0,
					0x6D => len == 4 ? r.ReadSingle() : r.ReadDouble(),
					0x6F => DateTimeValue(r, len),
					0x24 => new Guid(r.ReadBytes(16)),
					_ => len switch { 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => (object)r.ReadInt64() },
				};
			}
			case 0x6A: case 0x6C:
			{
				r.ReadByte();
				r.ReadByte();
				byte scale = r.ReadByte();
				int len = r.ReadByte();
				if (len == 0) return null;
				bool positive = r.ReadByte() == 1;
				var magnitude = new BigInteger(r.ReadBytes(len - 1), isUnsigned: true);
				decimal value = (decimal)magnitude / (decimal)BigInteger.Pow(10, scale);
				return positive ? value : -value;
			}
			case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
			{
				ushort max = r.ReadUInt16();
				if (type != 0xA5 && type != 0xAD) r.ReadBytes(5);
				byte[] data;
				if (max == 0xFFFF) data = ReadPlp(r);
				else
				{
					ushort len = r.ReadUInt16();
					data = len == 0xFFFF ? null : r.ReadBytes(len);
				}
				return Text(type, data);
			}
			case 0x63: case 0x23:
			{
				r.ReadInt32();
				r.ReadBytes(5);
				int len = r.ReadInt32();
				return Text(type, len < 0 ? null : r.ReadBytes(len));
			}
			// Parameter types not listed, such as datetime2, date, time or table-valued ones, end
			// the connection here, while SQL Server accepts them.
			default: throw new InvalidDataException("unsupported parameter type 0x" + type.ToString("X2"));
		}
	}

	static object Text(byte type, byte[] data)
	{
		if (data == null) return null;
		if (type is 0xA5 or 0xAD) return data;
		return type is 0xE7 or 0xEF or 0x63 ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
	}

	static byte[] ReadPlp(BinaryReader r)
	{
		if (r.ReadUInt64() == ulong.MaxValue) return null;
		var data = new MemoryStream();
		for (uint chunk; (chunk = r.ReadUInt32()) != 0;) data.Write(r.ReadBytes((int)chunk));
		return data.ToArray();
	}

	static DateTime DateTimeValue(BinaryReader r, int len)
	{
		var day = new DateTime(1900, 1, 1);
		if (len == 4) return day.AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16());
		return day.AddDays(r.ReadInt32()).AddMilliseconds(r.ReadUInt32() * 10 / 3.0);
	}
}
