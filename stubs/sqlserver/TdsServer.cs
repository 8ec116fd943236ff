// Stand-in for SQL Server (not SQL Server): a small TDS 7.4 server on 127.0.0.1 that the project's
// System.Data.SqlClient (Mono's, plain-text login) talks to. It answers PRELOGIN, LOGIN7, SQL
// batches and RPCs (sp_executesql and stored procedures), and hands the SQL to SqlEngine.
//
// Start: dotnet SqlServerStandIn.dll <database script> [port]   (port defaults to $SQLSERVER_PORT,
// else 14330). It prints "listening on 127.0.0.1:<port>" once the script is loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
	internal static class TdsServer
	{
		private static SqlEngine _engine;

		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("Usage: SqlServerStandIn <database script> [port]");
				return 1;
			}
			string portSetting = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SQLSERVER_PORT");
			int port = string.IsNullOrEmpty(portSetting) ? 14330 : int.Parse(portSetting);
			_engine = new SqlEngine(args[0]);
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("listening on 127.0.0.1:" + port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread t = new Thread(() => Serve(client));
				t.IsBackground = true;
				t.Start();
			}
		}

		private static void Serve(TcpClient client)
		{
			int packetSize = 4096;
			try
			{
				using (client)
				using (NetworkStream stream = client.GetStream())
				{
					byte type;
					byte[] body;
					while ((body = ReadMessage(stream, out type)) != null)
					{
						TokenWriter reply = new TokenWriter();
						// Any other packet type, such as an attention, gets an empty reply
						// message. SQL Server instead answers an attention with a DONE token
						// carrying its attention flag.
						switch (type)
						{
							case 0x12: // PRELOGIN
								reply.PreLogin();
								break;
							// Any login name and password are acknowledged unchecked, where SQL
							// Server authenticates the login first. Only the requested packet size
							// is read from LOGIN7.
							case 0x10: // LOGIN7
								packetSize = BitConverter.ToInt32(body, 8);
								reply.LoginAck(packetSize);
								break;
							case 0x01: // SQL batch
								Batch(body, reply);
								break;
							case 0x03: // RPC
								Rpc(body, reply);
								break;
						}
						WriteMessage(stream, reply.ToArray(), packetSize);
					}
				}
			}
			catch (IOException)
			{
			}
			catch (SocketException)
			{
			}
		}

		private static byte[] ReadMessage(Stream s, out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			while (true)
			{
				if (!ReadFully(s, header, 8))
					return null;
				type = header[0];
				byte[] part = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFully(s, part, part.Length))
					return null;
				message.Write(part, 0, part.Length);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		private static bool ReadFully(Stream s, byte[] buffer, int count)
		{
			int got = 0;
			while (got < count)
			{
				int n = s.Read(buffer, got, count - got);
				if (n <= 0)
					return false;
				got += n;
			}
			return true;
		}

		private static void WriteMessage(Stream s, byte[] body, int packetSize)
		{
			int offset = 0;
			byte id = 1;
			do
			{
				int n = Math.Min(packetSize - 8, body.Length - offset);
				bool last = offset + n >= body.Length;
				byte[] packet = new byte[n + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)((n + 8) >> 8);
				packet[3] = (byte)(n + 8);
				packet[6] = id++;
				Array.Copy(body, offset, packet, 8, n);
				s.Write(packet, 0, packet.Length);
				offset += n;
			} while (offset < body.Length);
			s.Flush();
		}

		private static void Batch(byte[] body, TokenWriter reply)
		{
			int skip = BitConverter.ToInt32(body, 0);
			string sql = Encoding.Unicode.GetString(body, skip, body.Length - skip);
			try
			{
				int affected;
				List<ResultSet> results = _engine.Execute(sql, new Dictionary<string, object>(), out affected);
				if (results.Count == 0)
					reply.Done(0xFD, 0x10, Math.Max(affected, 0));
				for (int i = 0; i < results.Count; i++)
				{
					reply.Rows(results[i]);
					reply.Done(0xFD, (ushort)(0x10 | (i + 1 < results.Count ? 0x01 : 0)), results[i].Rows.Count);
				}
			}
			catch (Exception ex)
			{
				reply.Error(ex);
				reply.Done(0xFD, 0x02, 0);
			}
		}

		private static void Rpc(byte[] body, TokenWriter reply)
		{
			RpcReader r = new RpcReader(body);
			try
			{
				string procedure = r.ProcedureName();
				Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				List<object> positional = new List<object>();
				while (!r.AtEnd)
				{
					string name;
					object value = r.Parameter(out name);
					if (name.Length > 0)
						parameters[name] = value;
					else
						positional.Add(value);
				}
				int affected;
				List<ResultSet> results;
				if (procedure == "sp_executesql")
				{
					results = _engine.Execute((string)positional[0], parameters, out affected);
				}
				else
				{
					results = _engine.ExecuteProcedure(procedure, parameters, out affected);
				}
				foreach (ResultSet rs in results)
				{
					reply.Rows(rs);
					reply.Done(0xFF, 0x11, rs.Rows.Count);
				}
				if (results.Count == 0)
					reply.Done(0xFF, 0x11, Math.Max(affected, 0));
				reply.ReturnStatus(0);
				reply.Done(0xFE, 0, 0);
			}
			catch (Exception ex)
			{
				reply.Error(ex);
				reply.Done(0xFE, 0x02, 0);
			}
		}
	}

	/// <summary>Reads the RPC request: procedure, then parameters in TDS TYPE_INFO form.</summary>
	internal sealed class RpcReader
	{
		private readonly byte[] _b;
		private int _p;

		public RpcReader(byte[] body)
		{
			_b = body;
			_p = BitConverter.ToInt32(body, 0); // ALL_HEADERS
		}

		public bool AtEnd
		{
			get { return _p >= _b.Length; }
		}

		private int U8() { return _b[_p++]; }
		private int U16() { int v = BitConverter.ToUInt16(_b, _p); _p += 2; return v; }
		private byte[] Take(int n) { byte[] v = new byte[n]; Array.Copy(_b, _p, v, 0, n); _p += n; return v; }

		public string ProcedureName()
		{
			int length = U16();
			string name;
			if (length == 0xFFFF)
				name = U16() == 10 ? "sp_executesql" : "unknown";
			else
				name = Encoding.Unicode.GetString(Take(length * 2));
			U16(); // option flags
			return name;
		}

		public object Parameter(out string name)
		{
			name = Encoding.Unicode.GetString(Take(U8() * 2));
			int status = U8();
			object value = Value();
			return (status & 0x02) != 0 ? null : value;
		}

		private object Value()
		{
			int type = U8();
			switch (type)
			{
				case 0xE7: // NVARCHAR: max length, collation, length, UTF-16 text
				{
					U16();
					Take(5);
					int length = U16();
					if (length == 0xFFFF)
						return null;
					return Encoding.Unicode.GetString(Take(length));
				}
				default:
					// Every parameter type but NVARCHAR throws here, where SQL Server accepts all
					// TDS data types. An int or datetime parameter therefore fails with this stub.
					throw new SqlServerError(8009, "Parameter type 0x" + type.ToString("X2") + " is not supported by this server.");
			}
		}
	}

	/// <summary>Builds a reply out of TDS tokens.</summary>
	internal sealed class TokenWriter
	{
		private readonly MemoryStream _m = new MemoryStream();
		private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		public byte[] ToArray() { return _m.ToArray(); }
		private void U8(int v) { _m.WriteByte((byte)v); }
		private void U16(int v) { U8(v); U8(v >> 8); }
		private void U32(long v) { U16((int)(v & 0xFFFF)); U16((int)((v >> 16) & 0xFFFF)); }
		private void Bytes(byte[] b) { _m.Write(b, 0, b.Length); }
		private void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
		private void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

		public void PreLogin()
		{
			// Options VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, then their data.
			int[][] options = { new[] { 0, 6 }, new[] { 1, 1 }, new[] { 2, 1 }, new[] { 3, 0 }, new[] { 4, 1 } };
			int offset = options.Length * 5 + 1;
			foreach (int[] o in options)
			{
				U8(o[0]);
				U8(offset >> 8); U8(offset);
				U8(o[1] >> 8); U8(o[1]);
				offset += o[1];
			}
			U8(0xFF);
			Bytes(new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00 });
		}

		public void LoginAck(int packetSize)
		{
			string prog = "BRABEVIO SQL stand-in";
			U8(0xAD);
			U16(1 + 4 + 1 + prog.Length * 2 + 4);
			U8(1);
			Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			BVarChar(prog);
			Bytes(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
			EnvChange(1, "BRABEVIO", "master");
			U8(0xE3);
			U16(1 + 1 + Collation.Length + 1);
			U8(7);
			U8(Collation.Length);
			Bytes(Collation);
			U8(0);
			EnvChange(4, packetSize.ToString(), "4096");
			Done(0xFD, 0, 0);
		}

		private void EnvChange(int type, string newValue, string oldValue)
		{
			U8(0xE3);
			U16(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
			U8(type);
			BVarChar(newValue);
			BVarChar(oldValue);
		}

		public void Done(int token, int status, long rows)
		{
			U8(token);
			U16(status);
			U16(0xC1); // SELECT
			U32(rows & 0xFFFFFFFF);
			U32(rows >> 32);
		}

		public void ReturnStatus(int value)
		{
			U8(0x79);
			U32(value);
		}

		public void Error(Exception ex)
		{
			SqlServerError known = ex as SqlServerError;
			string message = ex.Message.Replace("SQLite Error 1: ", "");
			string server = "127.0.0.1";
			U8(0xAA);
			U16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
			// An exception that is not a SqlServerError is reported as error 50000, and every
			// error uses state 1 and class 16. SQL Server sends each error's own number, state and
			// class.
			U32(known != null ? known.Number : 50000);
			U8(1);
			U8(16);
			UsVarChar(message);
			BVarChar(server);
			BVarChar("");
			U32(1);
		}

		/// <summary>Each column is typed from its values: integers INTN, reals FLTN, the rest NVARCHAR.</summary>
		public void Rows(ResultSet rs)
		{
			int n = rs.Names.Count;
			int[] kinds = new int[n]; // 0 null only, 1 integer, 2 real, 3 text
			foreach (object[] row in rs.Rows)
				for (int i = 0; i < n; i++)
				{
					int kind = row[i] == null || row[i] is DBNull ? 0 : row[i] is long ? 1 : row[i] is double ? 2 : 3;
					kinds[i] = Math.Max(kinds[i], kind);
				}
			U8(0x81);
			U16(n);
			for (int i = 0; i < n; i++)
			{
				U32(0);
				U16(0x0001);
				if (kinds[i] == 1) { U8(0x26); U8(8); }
				else if (kinds[i] == 2) { U8(0x6D); U8(8); }
				else { U8(0xE7); U16(8000); Bytes(Collation); }
				BVarChar(rs.Names[i]);
			}
			foreach (object[] row in rs.Rows)
			{
				U8(0xD1);
				for (int i = 0; i < n; i++)
				{
					object v = row[i];
					bool isNull = v == null || v is DBNull;
					if (kinds[i] == 1 || kinds[i] == 2)
					{
						U8(isNull ? 0 : 8);
						if (!isNull)
							Bytes(kinds[i] == 1 ? BitConverter.GetBytes(Convert.ToInt64(v)) : BitConverter.GetBytes(Convert.ToDouble(v)));
					}
					else if (isNull)
					{
						U16(0xFFFF);
					}
					else
					{
						byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
						U16(text.Length);
						Bytes(text);
					}
				}
			}
		}
	}
}
