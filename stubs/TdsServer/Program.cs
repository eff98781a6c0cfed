// Stand-in for SQL Server (stubs/): a small TDS 7.4 server that takes the SqlClient calls of
// NetUFO.Controller and hands each one on to PostgreSQL, where the schema's functions do the work.
// Usage: TdsServer <port> <Npgsql connection string of the PostgreSQL server>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Npgsql;

namespace NetUFO.Stubs
{
	/// <summary>
	/// Serves each client on its own task: TDS packets are joined into messages, each request runs
	/// on one PostgreSQL connection opened at login, and the reply tokens gather in m_reply until
	/// Send cuts them into packets. Unlike SQL Server, it offers no encryption and runs no T-SQL:
	/// batches and RPCs become calls of PostgreSQL functions.
	/// </summary>
	public class TdsServer
	{
		#region Constants

		const byte TDS_RESPONSE = 0x04, TDS_BATCH = 0x01, TDS_RPC = 0x03, TDS_LOGIN7 = 0x10, TDS_PRELOGIN = 0x12, TDS_TRANSACTION = 0x0E;
		const byte TOKEN_COLMETADATA = 0x81, TOKEN_ERROR = 0xAA, TOKEN_LOGINACK = 0xAD, TOKEN_ROW = 0xD1, TOKEN_ENVCHANGE = 0xE3;
		const byte TOKEN_DONE = 0xFD, TOKEN_DONEPROC = 0xFE;
		const ushort DONE_ERROR = 0x0002, DONE_COUNT = 0x0010;
		const byte TYPE_GUID = 0x24, TYPE_DATETIME = 0x6F, TYPE_TEXT = 0x23, TYPE_NTEXT = 0x63, TYPE_NVARCHAR = 0xE7;
		static readonly byte[] COLLATION = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		static readonly DateTime EPOCH = new DateTime(1900, 1, 1);

		#endregion

		#region Members

		private readonly Stream m_stream;
		private readonly string m_strPostgres;
		private NpgsqlConnection m_pg;
		private int m_nPacketSize = 4096;
		private long m_nTransaction;
		private MemoryStream m_reply = new MemoryStream();

		#endregion

		public static void Main(string[] args)
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Console.WriteLine("TDS stand-in listening on 127.0.0.1:" + args[0]);
			while(true)
			{
				TcpClient client = listener.AcceptTcpClient();
				TdsServer server = new TdsServer(client.GetStream(), args[1]);
				Task.Run(() =>
				{
					using(client)
						server.Run();
				});
			}
		}

		public TdsServer(Stream stream, string strPostgres)
		{
			m_stream = stream;
			m_strPostgres = strPostgres;
		}

		#region Messages

		private void Run()
		{
			try
			{
				byte type;
				byte[] msg;
				while(null != (msg = ReadMessage(out type)))
				{
					if(TDS_PRELOGIN == type)
						PreLogin();
					else if(TDS_LOGIN7 == type && !Login(msg))
						break;
					else if(TDS_BATCH == type)
						Batch(msg);
					else if(TDS_RPC == type)
						Rpc(msg);
					else if(TDS_TRANSACTION == type)
						Transaction(msg);
					Send();
				}
			}
			catch(IOException)
			{
			}
			finally
			{
				if(null != m_pg)
					m_pg.Dispose();
			}
		}

		private byte[] ReadMessage(out byte type)
		{
			MemoryStream msg = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			do
			{
				if(!ReadFully(header))
					return null;
				type = header[0];
				byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
				if(!ReadFully(data))
					return null;
				msg.Write(data);
			}
			while(0 == (header[1] & 0x01));
			return msg.ToArray();
		}

		private bool ReadFully(byte[] buffer)
		{
			for(int n = 0, read; n < buffer.Length; n += read)
			{
				if(0 == (read = m_stream.Read(buffer, n, buffer.Length - n)))
					return false;
			}
			return true;
		}

		private void Send()
		{
			byte[] data = m_reply.ToArray();
			m_reply = new MemoryStream();
			int chunk = m_nPacketSize - 8;
			for(int offset = 0, id = 1; offset < data.Length || 0 == offset; offset += chunk, ++id)
			{
				int len = Math.Min(chunk, data.Length - offset);
				bool last = offset + len >= data.Length;
				m_stream.Write(new byte[] { TDS_RESPONSE, (byte)(last ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, (byte)id, 0 });
				m_stream.Write(data, offset, len);
				if(last)
					break;
			}
			m_stream.Flush();
		}

		private static int SkipHeaders(byte[] msg)
		{
			return BitConverter.ToInt32(msg, 0);
		}

		private void PreLogin()
		{
			// VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off), terminator; then their data.
			m_reply.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
				11, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 });
		}

		private bool Login(byte[] msg)
		{
			m_nPacketSize = BitConverter.ToInt32(msg, 8);
			byte[] password = Encoding.Unicode.GetBytes(LoginString(msg, 44));
			for(int i = 0; i < password.Length; ++i)
			{
				int b = password[i] ^ 0xA5;
				password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
			}
			NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(m_strPostgres);
			builder.Username = LoginString(msg, 40);
			builder.Password = Encoding.Unicode.GetString(password);
			builder.Database = LoginString(msg, 68);
			try
			{
				m_pg = new NpgsqlConnection(builder.ConnectionString);
				m_pg.Open();
			}
			catch(Exception ex)
			{
				Error(18456, ex.Message);
				Done(TOKEN_DONE, DONE_ERROR, 0);
				Send();
				return false;
			}
			BinaryWriter w = Token(TOKEN_LOGINACK);
			w.Write((byte)1);
			w.Write(new byte[] { 0x74, 0, 0, 0x04 });
			WriteBVarChar(w, "NetUFO TDS stand-in");
			w.Write(new byte[] { 11, 0, 0, 0 });
			EndToken(w);
			w = Token(TOKEN_ENVCHANGE);
			w.Write((byte)7);
			w.Write((byte)COLLATION.Length);
			w.Write(COLLATION);
			w.Write((byte)0);
			EndToken(w);
			w = Token(TOKEN_ENVCHANGE);
			w.Write((byte)4);
			WriteBVarChar(w, m_nPacketSize.ToString());
			WriteBVarChar(w, m_nPacketSize.ToString());
			EndToken(w);
			Done(TOKEN_DONE, 0, 0);
			return true;
		}

		private static string LoginString(byte[] msg, int at)
		{
			return Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, at), 2 * BitConverter.ToUInt16(msg, at + 2));
		}

		// A batch that is only a procedure name runs that procedure, as SQL Server does.
		private void Batch(byte[] msg)
		{
			int start = SkipHeaders(msg);
			// Unlike SQL Server, no other batch runs: the whole text goes into SELECT * FROM
			// ...(), so any statement but a bare name reaches PostgreSQL as that wrapped text.
			Execute("SELECT * FROM " + Encoding.Unicode.GetString(msg, start, msg.Length - start).Trim() + "()", null, TOKEN_DONE);
		}

		private void Rpc(byte[] msg)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(msg));
			r.BaseStream.Position = SkipHeaders(msg);
			string strProc = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadUInt16()));
			r.ReadUInt16();
			List<object> values = new List<object>();
			StringBuilder sql = new StringBuilder("SELECT * FROM " + strProc + "(");
			while(r.BaseStream.Position < msg.Length)
			{
				string strName = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte())).TrimStart('@');
				r.ReadByte();
				values.Add(ReadValue(r));
				sql.Append((values.Count > 1 ? ", " : "") + strName + " => $" + values.Count);
			}
			Execute(sql.Append(")").ToString(), values, TOKEN_DONEPROC);
		}

		private static object ReadValue(BinaryReader r)
		{
			byte type = r.ReadByte();
			if(TYPE_GUID == type)
			{
				r.ReadByte();
				int len = r.ReadByte();
				return 0 == len ? DBNull.Value : new Guid(r.ReadBytes(len));
			}
			if(TYPE_NVARCHAR == type)
			{
				r.ReadUInt16();
				r.ReadBytes(COLLATION.Length);
				int len = r.ReadUInt16();
				return 0xFFFF == len ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(len));
			}
			if(TYPE_TEXT == type || TYPE_NTEXT == type)
			{
				r.ReadInt32();
				r.ReadBytes(COLLATION.Length);
				int len = r.ReadInt32();
				if(-1 == len)
					return DBNull.Value;
				return (TYPE_NTEXT == type ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(r.ReadBytes(len));
			}
			// Unlike SQL Server, which takes parameters of every TDS type, only these four are
			// read; any other throws, and Run lets that exception end the connection.
			throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
		}

		private void Transaction(byte[] msg)
		{
			ushort request = BitConverter.ToUInt16(msg, SkipHeaders(msg));
			// Unlike SQL Server, every request but begin (5) and commit (7) is run as a rollback.
			string strCommand = 5 == request ? "BEGIN" : 7 == request ? "COMMIT" : "ROLLBACK";
			try
			{
				using(NpgsqlCommand cmd = new NpgsqlCommand(strCommand, m_pg))
					cmd.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				Error(50000, ex.Message);
				Done(TOKEN_DONE, DONE_ERROR, 0);
				return;
			}
			// ENVCHANGE 8 carries the new transaction's descriptor, 9 and 10 the ended one's.
			BinaryWriter w = Token(TOKEN_ENVCHANGE);
			if(5 == request)
			{
				w.Write((byte)8);
				w.Write((byte)8);
				w.Write(++m_nTransaction);
				w.Write((byte)0);
			}
			else
			{
				w.Write((byte)(7 == request ? 9 : 10));
				w.Write((byte)0);
				w.Write((byte)8);
				w.Write(m_nTransaction);
			}
			EndToken(w);
			Done(TOKEN_DONE, 0, 0);
		}

		#endregion

		#region Results

		private void Execute(string strSql, List<object> values, byte doneToken)
		{
			long rows = 0;
			try
			{
				using(NpgsqlCommand cmd = new NpgsqlCommand(strSql, m_pg))
				{
					if(null != values)
					{
						foreach(object value in values)
							cmd.Parameters.Add(new NpgsqlParameter { Value = value });
					}
					using(NpgsqlDataReader reader = cmd.ExecuteReader())
					{
						// A function that returns void gives one void column: no result set for it.
						if(reader.FieldCount > 0 && "void" != reader.GetDataTypeName(0))
						{
							byte[] types = ColumnMetadata(reader);
							while(reader.Read())
							{
								Row(reader, types);
								++rows;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				Error(50000, ex.Message);
				Done(doneToken, DONE_ERROR, 0);
				return;
			}
			Done(doneToken, DONE_COUNT, rows);
		}

		private byte[] ColumnMetadata(NpgsqlDataReader reader)
		{
			BinaryWriter w = new BinaryWriter(m_reply, Encoding.Unicode, true);
			w.Write(TOKEN_COLMETADATA);
			w.Write((ushort)reader.FieldCount);
			byte[] types = new byte[reader.FieldCount];
			for(int i = 0; i < types.Length; ++i)
			{
				Type t = reader.GetFieldType(i);
				// Unlike SQL Server, which sends each column's own type, all columns but Guid and
				// DateTime go out as nvarchar(max) text made by Convert.ToString.
				types[i] = typeof(Guid) == t ? TYPE_GUID : typeof(DateTime) == t ? TYPE_DATETIME : TYPE_NVARCHAR;
				w.Write(0);
				w.Write((ushort)0x0001);
				w.Write(types[i]);
				if(TYPE_NVARCHAR == types[i])
				{
					// nvarchar(max), whose values travel in chunks (PLP)
					w.Write((ushort)0xFFFF);
					w.Write(COLLATION);
				}
				else
					w.Write((byte)(TYPE_GUID == types[i] ? 16 : 8));
				WriteBVarChar(w, reader.GetName(i));
			}
			return types;
		}

		private void Row(NpgsqlDataReader reader, byte[] types)
		{
			BinaryWriter w = new BinaryWriter(m_reply, Encoding.Unicode, true);
			w.Write(TOKEN_ROW);
			for(int i = 0; i < types.Length; ++i)
			{
				bool isNull = reader.IsDBNull(i);
				if(TYPE_GUID == types[i])
				{
					w.Write((byte)(isNull ? 0 : 16));
					if(!isNull)
						w.Write(reader.GetGuid(i).ToByteArray());
				}
				else if(TYPE_DATETIME == types[i])
				{
					w.Write((byte)(isNull ? 0 : 8));
					if(!isNull)
					{
						DateTime dt = reader.GetDateTime(i);
						w.Write((int)(dt.Date - EPOCH).TotalDays);
						w.Write((int)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
					}
				}
				else if(isNull)
					w.Write(ulong.MaxValue);
				else
				{
					byte[] data = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i)));
					w.Write((ulong)data.Length);
					if(data.Length > 0)
					{
						w.Write(data.Length);
						w.Write(data);
					}
					w.Write(0);
				}
			}
		}

		private void Error(int number, string strMessage)
		{
			BinaryWriter w = Token(TOKEN_ERROR);
			w.Write(number);
			w.Write((byte)1);
			// Unlike SQL Server, every error goes out with state 1 and severity 16, whatever
			// PostgreSQL reported.
			w.Write((byte)16);
			w.Write((ushort)strMessage.Length);
			w.Write(Encoding.Unicode.GetBytes(strMessage));
			WriteBVarChar(w, "");
			WriteBVarChar(w, "");
			w.Write(0);
			EndToken(w);
		}

		private void Done(byte token, ushort status, long rows)
		{
			BinaryWriter w = new BinaryWriter(m_reply, Encoding.Unicode, true);
			w.Write(token);
			w.Write(status);
			w.Write((ushort)0);
			w.Write(rows);
		}

		// A token with a USHORT length: Token writes it to a scratch stream, EndToken adds the length.
		private BinaryWriter Token(byte token)
		{
			m_reply.WriteByte(token);
			return new BinaryWriter(new MemoryStream(), Encoding.Unicode);
		}

		private void EndToken(BinaryWriter w)
		{
			byte[] body = ((MemoryStream)w.BaseStream).ToArray();
			m_reply.Write(BitConverter.GetBytes((ushort)body.Length));
			m_reply.Write(body);
		}

		private static void WriteBVarChar(BinaryWriter w, string str)
		{
			w.Write((byte)str.Length);
			w.Write(Encoding.Unicode.GetBytes(str));
		}

		#endregion
	}
}
