using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using calnera.scripting.ipc.protocolhelper.contracts;

namespace calnera.scripting.ipc.protocolhelper
{
	/// <summary>
	/// This class reacts asynchronously on incoming packets and can send packets
	/// </summary>
	public class MessageChunkerForStream
	{
		private static readonly ILogger Log = LogManager.GetLogger(typeof(MessageChunkerForStream));

		private readonly BinaryWriter m_binaryWriter;
		private readonly BinaryReader m_binaryReader;
		private readonly Stream m_stream;
		private ulong m_received;
		private ulong m_sent;

		public MessageChunkerForStream(Stream s)
		{
			m_stream = s;
			m_binaryWriter = new BinaryWriter(s);
			m_binaryReader = new BinaryReader(s);
		}

		// Cancel means the process or thread is shut down.
		public bool ReceiveNextMessage(
			CancellationToken cancel,
			uint maxPacketSizeForRead,
			out byte[] receivedMsg)
		{
			// Frame layout is a 4-byte unsigned length read by BinaryReader (little-endian), then
			// exactly that many payload bytes.
			uint b;
			try
			{
				// EndOfStream here means the peer closed between frames, which is a normal end, so
				// it returns false instead of throwing.
				b = m_binaryReader.ReadUInt32();
				m_received += 4;
			}
			catch (EndOfStreamException)
			{
				Log4NetCompatibility.DebugFormat(Log, "client closed connection (received={0} sent={1})", m_received, m_sent);
				receivedMsg = null;
				return false;
			}

			// The limit is checked before allocating, so a bogus length cannot force a huge
			// buffer; a length of zero yields an empty message.
			if (b > maxPacketSizeForRead)
			{
				// We fail hard. The server drops this client then, but can continue
				// listening for others.
				Log4NetCompatibility.WarnFormat(Log, "invalid size found ({0} > {1})", b, maxPacketSizeForRead);
				throw new ProtocolException("invalid size found (above max)");
			}

			byte[] result = new byte[b];
			int cReceived = 0;
			// A single read may return fewer bytes than asked, so the loop continues until the
			// whole payload is in.
			while (cReceived < b)
			{
				try
				{
					Task<int> r = m_stream.ReadAsync(result, cReceived, result.Length - cReceived);
					// Waiting with the token lets shutdown interrupt a blocked read; cancellation
					// surfaces as OperationCanceledException.
					r.Wait(cancel);
					int cReadNow = r.Result;

					// Zero bytes mid-payload means the peer closed after sending a length, so the
					// partial message is discarded.
					if (cReadNow == 0)
					{
						// the client closed their write end.
						Log4NetCompatibility.DebugFormat(Log, "client closed connection (received={0} sent={1})", m_received, m_sent);
						receivedMsg = null;
						return false;
					}

					cReceived += cReadNow;
					m_received += (uint)cReadNow;
				}
				catch (InvalidOperationException ex)
				{
					// "socket closed because our thread is terminating"
					throw new ConnectionClosedUnexpectedlyException("Connection lost", ex);
				}
				catch (OperationCanceledException ex)
				{
					// timeout
					throw new ConnectionClosedUnexpectedlyException("Timeout", ex);
				}
				catch (Exception ex)
				{
					Log4NetCompatibility.Warn(Log, "connection lost", ex);
					receivedMsg = null;
					throw new ConnectionClosedUnexpectedlyException("Connection lost", ex);
				}
			}

			receivedMsg = result;
			return true;
		}

		/// <summary>
		/// Writes the same framing that ReceiveNextMessage expects: the uint Size first, then the
		/// payload bytes.
		/// </summary>
		public void SendMessage(IBinaryDataSource packet)
		{
			try
			{
				m_binaryWriter.Write(packet.Size);
				packet.ReadInto(m_binaryWriter);
				// Counts 4 for the length prefix plus the payload; this only feeds the log
				// messages.
				m_sent += 4 + packet.Size;
			}
			catch (Exception ex)
			{
				throw new ConnectionClosedUnexpectedlyException("Connection lost", ex);
			}
		}
	}

	/// <summary>
	/// Must be caught!
	/// Because: throwing the exception it kills the connection.
	/// Not catching it will crash the program.
	/// </summary>
	[Serializable]
	public class ProtocolException : Exception
	{
		public ProtocolException() { }
		public ProtocolException(string message) : base(message) { }
		public ProtocolException(string message, Exception innerException) : base(message, innerException) { }
		protected ProtocolException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}
}
