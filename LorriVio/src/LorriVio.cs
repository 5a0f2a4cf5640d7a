/*
 * Wraps a TCP socket in a non-blocking, callback-driven client that raises its connect, receive,
 * send, error and disconnect events from thread-pool work items, and adapts a TCPServer so that
 * each accepted TLorriVio reaches handlers as an MSocket. Connect starts BeginConnect, and a
 * completed connect raises OnConnected and then starts a chain of reads, each copied out of one
 * shared buffer and delivered before the next read begins. Disconnect, a zero-length read and
 * ErrorWorkItem all shut down and close the socket and queue DisconnectedWorkItem. MPacket stores
 * serialized objects back to back in a memory stream, optionally Deflate-compressed, and
 * MPacketBinder limits which types reading may create.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace LorriVio
{
	/// <summary>
	/// TCP Socket
	/// </summary>
	public class TLorriVio : IDisposable
	{
		#region Enumeration

		/// <summary>
		/// Socket Status
		/// </summary>
		private enum SocketStatus
		{
			/// <summary>
			/// The socket is ready.
			/// </summary>
			Ready,
			/// <summary>
			/// The socket is attempting to connect.
			/// </summary>
			Connecting,
			/// <summary>
			/// The socket is connected.
			/// </summary>
			Connected,
			/// <summary>
			/// The socket is disconnected gracefully.
			/// </summary>
			Disconnected,
		}

		#endregion

		#region Fields
		/// <summary>
		/// Running total, added atomically in SentWorkItem and set to zero by ResetSocket, so
		/// counting starts over on every new socket that Connect creates.
		/// </summary>
		private int m_BytesSent;
		/// <summary>
		/// Total of delivered read lengths, changed only in ReceivedWorkItem, which the receive
		/// chain calls one read at a time.
		/// </summary>
		private int m_BytesReceived;
		/// <summary>
		/// One buffer reused by every BeginReceive, sized in ResetSocket from the socket's
		/// receive-buffer option; each read is copied out before the next read is started.
		/// </summary>
		private byte[] m_RcvBuffer;
		/// <summary>
		/// Ready after a reset, Connecting while BeginConnect is pending, Connected once
		/// ConnectedWorkItem runs, Disconnected in DisconnectedWorkItem; Connect reads it to decide
		/// whether a fresh socket is needed.
		/// </summary>
		private SocketStatus m_SocketStatus;
		// set by Disconnect: a read that fails after it has met that close, not an error
		private bool m_Disconnecting;
		/// <summary>
		/// Also the lock object for Connect and Disconnect; because Connect can replace it, the
		/// connect and send callbacks act on the socket passed as their AsyncState.
		/// </summary>
		protected Socket m_Socket;

		#endregion

		#region Events

		/// <summary>
		/// Signals an error has occurred on the socket.
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="Error">Error message</param>
		public delegate void ErrorDlg(TLorriVio sender, string Error);

		/// <summary>
		/// Signals a packet has been recieved from the socket.
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="received">Packet that has been delivered</param>
		public delegate void ReceivedEventDlg(TLorriVio sender, byte[] received);

		/// <summary>
		/// Signals a packet is being send from the socket.
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="sentbytes">Number of bytes send</param>
		public delegate void SentEventDlg(TLorriVio sender, int sentbytes);

		/// <summary>
		/// Signals a socket has connected.
		/// </summary>
		public delegate void SocketActionDlg(TLorriVio sender);

		/// <summary>
		/// Signals a socket has disconnected.
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="Reason">The reason of disconnection</param>
		public delegate void SocketDisconnectionDlg(TLorriVio sender, string Reason);



		/// <summary>
		/// Error occured.
		/// </summary>
		public event ErrorDlg OnError;

		/// <summary>
		/// Packet has been received.
		/// </summary>
		public event ReceivedEventDlg OnReceived;

		/// <summary>
		/// Packet is being send.
		/// </summary>
		public event SentEventDlg OnSent;

		/// <summary>
		/// Socket has connected.
		/// </summary>
		public event SocketActionDlg OnConnected;

		/// <summary>
		/// Socket has disconnected.
		/// </summary>
		public event SocketDisconnectionDlg OnDisconnected;

		#endregion

		#region Properties


		/// <summary>
		/// The bytes that have been sent over this socket
		/// </summary>
		public int BytesSent { get { return m_BytesSent; } }

		/// <summary>
		/// The bytes that have been received over this socket
		/// </summary>
		public int BytesReceived { get { return m_BytesReceived; } }

		/// <summary>
		/// Attribute associated with this socket.
		/// </summary>
		public int SocketID { get { return m_Socket.Handle.ToInt32(); } }

		/// <summary>
		/// Indicates whether the socket is connected or not.
		/// </summary>
		public bool Connected
		{
			// Reports the socket's state as of its last operation, so this can stay true for a
			// while after the peer has gone, until a read or send fails.
			get	{ return m_Socket.Connected;	}
		}

		/// <summary>
		/// Gets the local endpoint.
		/// </summary>
		/// <value>The IPEndPoint that represents the local endpoint, or null if Connected is false.</value>
		public IPEndPoint LocalEndPoint
		{
			get
			{
				// Returns null instead of an endpoint whenever the socket isn't connected, for
				// example while a connect is pending or after Disconnect.
				if(m_Socket.Connected)
				{
					return	(IPEndPoint)this.m_Socket.LocalEndPoint;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the remote endpoint.
		/// </summary>
		/// <value>The IPEndPoint that represents the remote endpoint, or null if Connected is false.</value>
		public IPEndPoint RemoteEndPoint
		{
			get
			{
				if(m_Socket.Connected)
				{
					return (IPEndPoint)m_Socket.RemoteEndPoint;
				}
				return null;
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Constructs a new TCPClientSocket given a Socket object.
		/// Useful for TCPServerSockets.
		/// </summary>
		/// <param name="sock">The Socket object representing the underlying socket.</param>
		public TLorriVio(Socket sock)
		{
			// The accepted socket is taken as is and switched to non-blocking by ResetSocket; no
			// read starts here, because receiving begins only when StartReceiving is called.
			m_Socket = sock;
			ResetSocket();
		}

		/// <summary>
		/// Constructs a new TCPClientSocket object.
		/// </summary>
		public TLorriVio()
		{
			// Creates an IPv4 stream socket; Connect replaces it later if it has been closed or
			// was already used for a connect.
			m_Socket = new Socket(	AddressFamily.InterNetwork,	SocketType.Stream, ProtocolType.Tcp );
			ResetSocket();
		}

		~TLorriVio()
		{
			// A handle of -1 is taken to mean the socket is already closed; exceptions are
			// swallowed because a finalizer must not throw.
			if (m_Socket != null && m_Socket.Handle.ToInt32() != -1)
			{
				try
				{
					m_Socket.Shutdown(SocketShutdown.Both);
					m_Socket.Close();

				}
				catch (Exception)
				{
				}
			}
		}

		#endregion

		#region Member functions

		/// <summary>
		/// Resets socket state so that this socket can be reused.
		/// </summary>
		private void ResetSocket()
		{
			// Reset status flags
			m_SocketStatus				= SocketStatus.Ready;
			// Cleared so that, on a socket reused through Connect, read failures are reported as
			// errors again.
			m_Disconnecting				= false;
			// ...and bytes transferred
			m_BytesSent					= 0;
			m_BytesReceived				= 0;
			// Set socket to non-blocking mode
			m_Socket.Blocking			= false;
			// Get optimal buffer size
			int optiRecBufSize			= (int)m_Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
			// Set receive buffer to optimal size
			m_RcvBuffer					= new byte[optiRecBufSize];

		}

		/// <summary>
		/// Disconnects socket from the remote connected host
		/// </summary>
		/// <param name="Reason">Reason of disconnection</param>
		public void Disconnect(string Reason)
		{
			// Locking on m_Socket orders this with Connect; the Connected check turns a repeated
			// call, or a call after the peer closed, into a no-op that raises no event.
			lock(m_Socket)
			{
				// In case object is closed we should discard any further process...
				if(!m_Socket.Connected)	
					return;

				// Set before Shutdown so that the pending receive, which fails once the socket
				// goes away, sees the flag and stays silent.
				m_Disconnecting	= true;
				// Disable both sending and receiving
				m_Socket.Shutdown(SocketShutdown.Both);
				// If Disconnect function was called from other thread than the WorkerThread (to which belongs the Socket)
				// then the invoke will go to the Thread Queue to prevent the conflictive states.
				System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.DisconnectedWorkItem), Reason);
				// The work item is queued before Close but runs on another thread, so
				// OnDisconnected handlers may run before or after the socket is closed.
				m_Socket.Close();
			}
		}


		/// <summary>
		/// Handles TCPClientSocket disconnections.
		/// </summary>
		/// <param name="o">Disconnection reason.</param>
		private void DisconnectedWorkItem(object o)
		{
			// The reason is the string given by whoever queued this item, such as "Remote
			// disconnection" or "Error - " followed by the exception message.
			m_SocketStatus	= SocketStatus.Disconnected;
			if( OnDisconnected	!= null) 
				OnDisconnected(this, o.ToString() );
			return;
		}

		/// <summary>
		/// Connects the Socket to the specified port on the specified host.
		/// </summary>
		/// <param name="ipa">The target IP address.</param>
		/// <param name="port">The target port.</param>
		public bool Connect(IPAddress ipa, int port)
		{
			lock(m_Socket)
			{
				// Returns false only when already connected; every other path returns true at
				// once, and the actual outcome arrives later through OnConnected or OnError.
				if(m_Socket.Connected)	
					return false;

				// A negative handle means the socket is closed, and a Connecting or Connected
				// status means it was already used, so both cases start over on a new socket.
				if(m_Socket.Handle.ToInt32() < 0 || m_SocketStatus == SocketStatus.Connected || m_SocketStatus == SocketStatus.Connecting)
				{
					m_Socket		= new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					ResetSocket();
				}
				m_SocketStatus						= SocketStatus.Connecting;
				
				try
				{
					// The socket itself is the state object, so AsyncConnect ends the call on the
					// socket that began it even if m_Socket has been replaced in the meantime.
					m_Socket.BeginConnect(new IPEndPoint(ipa, port), new AsyncCallback(this.AsyncConnect), this.m_Socket);
				}
				catch(ObjectDisposedException)
				{
					// The socket was closed between the checks and BeginConnect, so a new socket
					// is made and the connect is retried; the monitor is re-entrant, so the nested
					// lock on the same thread does not block.
					m_Socket							= new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					ResetSocket();
					Connect(ipa, port);
				}
				
				return true;
			}
		}


		private void AsyncConnect(IAsyncResult ar)
		{
			try
			{
				Socket sock			= (Socket)ar.AsyncState;
				// EndConnect throws a SocketException when the connection is refused or times out;
				// both exception kinds become OnError on a pool thread.
				sock.EndConnect(ar);
				if(sock.Connected)
				{
					// Queued rather than called here, so OnConnected handlers run outside the I/O
					// completion callback.
					System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ConnectedWorkItem));
				}
			}
			catch(SocketException ex)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ErrorWorkItem), ex.Message);
			}
			catch(ObjectDisposedException ex)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ErrorWorkItem), ex.Message);
			}
		}

		private void ConnectedWorkItem(object o)
		{
			// The status is set and the handlers run before StartReceiving, so no OnReceived can
			// arrive before OnConnected has returned.
			m_SocketStatus	= SocketStatus.Connected;
			if(OnConnected	!= null)
				OnConnected(this);
			StartReceiving();
		}

		private void ErrorWorkItem(object o_error)
		{
			string Error		= (string)o_error;

			if(OnError	!= null)
				OnError(this, Error);

			// After OnError, a socket that is no longer connected also gets OnDisconnected with
			// the reason "Error - " plus the message; the socket is then closed unless its handle
			// already reads -1.
			if(!m_Socket.Connected)
				System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.DisconnectedWorkItem), "Error - " + Error);
			if(m_Socket.Handle.ToInt32() != -1)
				m_Socket.Close();
		}

		/// <summary>
		/// Sends a packet to the remote host.
		/// </summary>
		/// <param name="tosend">Packet to be sent.</param>
		public void Send(byte[] tosend)
		{
			// A send while not connected is dropped with no event; otherwise the whole array goes
			// to one BeginSend, and its completion reports how many bytes were sent.
			if(!m_Socket.Connected)	
				return;

			try
			{
				m_Socket.BeginSend(tosend, 0, tosend.Length, SocketFlags.None, new AsyncCallback(this.AsyncSend), m_Socket);
			}
			catch(SocketException ex)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ErrorWorkItem), ex.Message);
			}
			catch(ObjectDisposedException ex)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ErrorWorkItem), ex.Message);
			}
		}

		private void AsyncSend(IAsyncResult ar)
		{
			try
			{
				Socket sock			= (Socket)ar.AsyncState;
				// If the socket is no longer connected, EndSend is skipped and OnSent is not
				// raised for this buffer.
				if (!sock.Connected)
				{
					return;
				}
				int sentbytes		= sock.EndSend(ar);
				// The count is boxed as an int here and unboxed in SentWorkItem.
				System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.SentWorkItem), sentbytes);
			}
			catch(SocketException ex)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ErrorWorkItem), ex.Message);
			}
		}

		private void SentWorkItem(object o_sent)
		{
			int sentbytes;
			try
			{
				sentbytes		= (int)o_sent;
			}
			catch(InvalidCastException)
			{
				return;
			}

			// sends complete on pool threads at the same time: the count is added atomically
			Interlocked.Add(ref m_BytesSent, sentbytes);
			if(OnSent	!= null)
				OnSent(this, sentbytes);
		}

		/// <summary>
		/// Starts receiving data from the remote host.
		/// </summary>
		internal void StartReceiving()
		{
			try
			{
				// Each read asks for the whole buffer and completes with anything from one byte up
				// to its length.
				m_Socket.BeginReceive(m_RcvBuffer, 0, m_RcvBuffer.Length, SocketFlags.None, new AsyncCallback(this.AsyncReceive), m_Socket);
			}
			catch(SocketException ex)
			{
				// A failure to start the read is treated as a disconnect, with the exception
				// message as the reason.
				Disconnect(ex.Message);
			}
			catch(ObjectDisposedException)
			{
				// closed by Disconnect while the last read was handled: there is nothing more to receive
			}
		}

		private void AsyncReceive(IAsyncResult ar)
		{
			
			int recSize;
			try
			{
				Socket sock			= (Socket)ar.AsyncState;
				if(!sock.Connected)
					return;
				// The return value is the number of bytes placed at the start of m_RcvBuffer; zero
				// means the peer has closed its side.
				recSize				= sock.EndReceive(ar);
				if(recSize > 0)
				{
					// The copy is needed because the next read reuses m_RcvBuffer; for example, a
					// 3-byte read yields a new 3-byte array holding buffer[0], buffer[1] and
					// buffer[2].
					byte[] recBuf	= new byte[recSize];
					for(int i=0; i < recSize; i++)
						recBuf[i]	= m_RcvBuffer[i];
					// handled before the next read, so the reads reach the receiver in order
					ReceivedWorkItem(recBuf);
					// The next read starts only after the OnReceived handlers return, so a slow
					// handler holds up reception. Events follow TCP reads, not the peer's sends,
					// so one message can arrive split across events or merged with another.
					StartReceiving();
				}
				// If received length is 0, the other system has initiated a graceful disconnect.
				else
				{
					// Mirrors Disconnect, with Shutdown, the queued event and Close, but without
					// the lock and without setting m_Disconnecting.
					if(sock.Connected)
					{
						sock.Shutdown(SocketShutdown.Both);
						System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.DisconnectedWorkItem), "Remote disconnection");
						m_Socket.Close();
					}
				}
			}
			catch(SocketException ex)
			{
				// Mono's answer when Disconnect closes the socket under this read (.NET's is ObjectDisposedException),
				// Interrupted or, with unread data left, a reset: a plain close
				if(!m_Disconnecting)
					System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ErrorWorkItem), ex.Message);
			}
		}

		private void ReceivedWorkItem(object o_received)
		{
			byte[] received		= (byte[])o_received;
			// A plain add is enough here because only the sequential receive chain calls this
			// method.
			m_BytesReceived		+= received.Length;
			if(OnReceived	!= null)
				OnReceived(this, received);
		}


		/// <summary>
		/// Implementation of IDisposable interface.
		/// Releases all resources used.
		/// </summary>
		public void Dispose()
		{
			if(m_Socket == null)
				return;
			// Shutdown is called only on a connected socket, because shutting down an unconnected
			// socket throws; Dispose never raises OnDisconnected.
			if(m_Socket.Connected)
				m_Socket.Shutdown(SocketShutdown.Both);
			if(m_Socket.Handle.ToInt32() != -1)
				m_Socket.Close();
		}

		#endregion

		public override string ToString()
		{
			return base.ToString() + " Socket Handle: " + this.m_Socket.Handle;
		}
	}

	/// <summary>
	/// Localhost server
	/// </summary>
	public class MServer
	{
		/// <summary>
		/// Everything is forwarded to this server; MServer only wraps its new-client event.
		/// </summary>
		private TCPServer m_Server;

		#region Events

		/// <summary>
		/// Signals a new client has just connected.
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="socket">The socket representing this client.  This socket is shutdown if you do not attach an event handler to the MSocket.</param>
		public delegate void NewClientConnectedDlg(MServer sender, MSocket socket);

		/// <summary>
		/// A new client has just connected.
		/// </summary>
		public event NewClientConnectedDlg OnNewClientConnected;

		#endregion

		#region Properties

		/// <summary>
		/// Retrieves whether this server is accepting connections or not.
		/// </summary>
		public bool Active
		{
			get	{ return m_Server.Active;	}
		}

		#endregion

		#region Member functions

		/// <summary>
		/// Announces the existence of this server in the network, and starts accepting client connections.
		/// </summary>
		public void Activate()
		{
			m_Server.Activate();
		}

		/// <summary>
		/// Stops accepting client connections.
		/// </summary>
		public void Deactivate()
		{
			m_Server.Deactivate();
		}

		#endregion

		/// <summary>
		/// Initializes Server with local connection
		/// </summary>
		/// <param name="address">Local IP address to bind</param>
		/// <param name="port">Local port to bind</param>
		public MServer(IPAddress address, int port)
		{
			m_Server				= new TCPServer(address, port);
			m_Server.OnNewClientConnected	+= new TCPServer.NewClientConnectedDlg(this.m_Server_OnNewClientConnected);
		}

		~MServer()
		{
			m_Server.OnNewClientConnected	-= new TCPServer.NewClientConnectedDlg(this.m_Server_OnNewClientConnected);
		}
		private void m_Server_OnNewClientConnected(TCPServer sender, TLorriVio socket)
		{
			if(OnNewClientConnected	!= null)
			{
				// Each accepted TLorriVio is wrapped in a new MSocket; when no handler is
				// attached, the socket is passed to no one here.
				OnNewClientConnected(this, new MSocket(socket));
			}
		}
	}

	/// <summary>
	/// Abstract Data Packet Interface
	/// </summary>
	public class MPacket: IComparable
	{
		/// <summary>
		/// Records the last kind of access, so that switching from reading to writing seeks to the
		/// end and switching from writing to reading seeks to the start.
		/// </summary>
		private enum Mode
		{
			None,
			Read,
			Write
		}

		/// <summary>
		/// Used only by CompareTo and ToString; it is not stored in the packet data, so ToArray and
		/// FromArray do not carry it.
		/// </summary>
		private long					m_PacketID;
		private Mode					m_Mode;
		private BinaryFormatter			m_Formatter;

		/// <summary>
		/// Holds one BinaryFormatter graph per Write, back to back; reads return them in the order
		/// they were written.
		/// </summary>
		private MemoryStream			m_PacketData;

		/// <summary>
		/// Initializes a new Packet class
		/// </summary>
		public MPacket()
		{
			m_PacketID					= 0;
			m_Mode						= Mode.None;
			m_PacketData				= new MemoryStream();
			m_Formatter					= new BinaryFormatter();
			// With this binder, deserialization in Read can only create the types that
			// MPacketBinder allows.
			m_Formatter.Binder			= new MPacketBinder();
		}

		/// <summary>
		/// Packet ID
		/// </summary>
		public long PacketID
		{
			get
			{
				return m_PacketID;
			}
			set
			{
				m_PacketID				= value;
			}
		}

		/// <summary>
		/// Finalizes an instance of the MPacket class
		/// </summary>
		~MPacket()
		{
			if(m_PacketData != null)
			{
				m_PacketData.Close();
				m_PacketData = null;
			}
		}

		/// <summary>
		/// Initializes data from a byte array
		/// </summary>
		/// <param name="p_RawData">Byte array of data</param>
		/// <param name="Compressed">Indicates whether the data is compressed or not</param>
		/// <param name="p_PacketID">Identifier to assign to this packet</param>
		public MPacket(byte[] p_RawData, bool Compressed, long p_PacketID)
		{
			m_PacketID					= p_PacketID;
			m_Mode						= Mode.None;
			m_Formatter					= new BinaryFormatter();
			m_Formatter.Binder			= new MPacketBinder();
			if(!Compressed)
			{
				// This stream reads the caller's array directly and has a fixed size, so writing
				// beyond the array's length throws.
				m_PacketData			= new MemoryStream(p_RawData);
			}
			else
			{
				// A failed decompression gives an empty packet instead of an exception, and the
				// first Read then fails on the empty stream.
				m_PacketData			= Decompress(new MemoryStream(p_RawData));
			}
		}

		/// <summary>
		/// Data Length
		/// </summary>
		public long Length
		{
			get
			{
				// All stream access locks on the packet, so callers on different threads are
				// served one call at a time.
				lock(this)
				{
				return m_PacketData.Length;
				}
			}
		}

		/// <summary>
		/// <para>Compress data</para>
		/// <para>Using Deflater Algorithm, level 9</para>
		/// <para>Using #ZipLib</para>
		/// </summary>
		/// <param name="source">Data to be compressed</param>
		/// <returns>Compressed Data</returns>
		private MemoryStream Compress(MemoryStream source)
		{
			MemoryStream	target		= new MemoryStream();
			Deflater		compressor	= new Deflater(Deflater.BEST_COMPRESSION);
			
			DeflaterOutputStream outStream	= new DeflaterOutputStream(target, compressor);

			// WriteTo copies the whole buffer whatever the Position is, so the output covers all
			// the data even partway through reading.
			source.Flush();
			source.WriteTo(outStream);
			outStream.Flush();
			// Finish writes the remaining compressed bytes without closing target, so target can
			// still be turned into an array.
			outStream.Finish();
			return target;
		}

		/// <summary>
		/// <para>Decompress data</para>
		/// <para>Using Inflater Algorithm</para>
		/// <para>Using #ZipLib</para>
		/// </summary>
		/// <param name="source">Data to be decompressed</param>
		/// <returns>Decompressed Data, or an empty stream on failure</returns>
		private MemoryStream Decompress(MemoryStream source)
		{
			try
			{
				InflaterInputStream		inFlater	= new InflaterInputStream(source);
				MemoryStream outStream		= new MemoryStream();
				// Reads one byte at a time until ReadByte returns -1 at the end of the stream.
				int data					= inFlater.ReadByte();
				while(data != -1)
				{
					outStream.WriteByte( (byte)data );
					data					= inFlater.ReadByte();
				}
				return outStream;
			}
			catch(Exception)
			{
				// Any failure, such as corrupt input, returns an empty stream, which callers
				// cannot tell apart from a packet that held no data.
				return new MemoryStream(0);
			}
		}

		/// <summary>
		/// Clears the current Packet and initializes from an array
		/// </summary>
		/// <param name="RawData">Array of data</param>
		/// <param name="Compressed">Indicates whether the data is compressed or not</param>
		public void	FromArray	(byte[] RawData, bool Compressed)
		{
			lock(this)
			{
				
				// The mode is kept as it was; only the stream is replaced by the new data.
				m_PacketData.Close();
				if(!Compressed)
				{
					m_PacketData			= new MemoryStream(RawData);
				}
				else
				{
					m_PacketData			= Decompress(new MemoryStream(RawData));
				}
			}
		}

		/// <summary>
		/// Package the data in the current packet to an array
		/// </summary>
		/// <param name="Compressed">Indicates whether data should be compressed or not</param>
		/// <returns>Array of packacked data</returns>
		public byte[] ToArray(bool Compressed)
		{
			lock(this)
			{
				
				if(Compressed)
				{
					// Compression needs an open stream; closing the stream, as the finalizer does,
					// makes CanRead false.
					if(!m_PacketData.CanRead)
					{
						throw new Exception(" m_PacketData - Capacity " + m_PacketData.Capacity + " ,Length " + m_PacketData.Length + " ,Position " + m_PacketData.Position);
					}
					return Compress(m_PacketData).ToArray();
					
				}
				// Returns every byte, no matter how far reading has advanced.
				return m_PacketData.ToArray();
			}
		}

		/// <summary>
		/// Write the data on the packge
		/// </summary>
		/// <param name="obj"></param>
		/// <exception cref="SerializationException"></exception>
		public void	Write		(object obj)
		{
			lock(this)
			{
				
				// The first Write after creation or after reading moves to the end, so new objects
				// are appended after the existing data.
				if(m_Mode != Mode.Write)
				{
					m_Mode						= Mode.Write;
					m_PacketData.Seek(0, SeekOrigin.End);
				}
	
				MemoryStream	ObjectStream	= new MemoryStream();
				try
				{
					// Serializing into a scratch stream first means that a failure leaves
					// m_PacketData unchanged.
					m_Formatter.Serialize(ObjectStream, obj);
					ObjectStream.WriteTo(m_PacketData);
					m_PacketData.Flush();
				}
				catch(SerializationException SerEx)
				{
					throw SerEx;
				}
				finally
				{
					ObjectStream.Close();
				}
			}
		}

		/// <summary>
		/// Resets the packet to let it be read from the beginning
		/// </summary>
		public void	Reset()
		{
			lock(this)
			{
				
				// Rewinds for reading; a later Write still appends, because the mode change makes
				// it seek to the end.
				m_Mode						= Mode.Read;
				m_PacketData.Seek(0, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// Read an array of data with specified type and length
		/// </summary>
		/// <param name="ExpectedType">Type of data expected</param>
		/// <param name="Length">Number of objects expected</param>
		/// <returns>Array of objects</returns>
		public Array Read(Type ExpectedType, int Length)
		{
			lock(this)
			{
				
				
				// Expects the next object to be an array of exactly Length elements and checks
				// only the first element's type. For example, after writing an int[3],
				// Read(typeof(int), 3) returns it, while Read(typeof(int), 2) throws and restores
				// the position to that array.
				long		Position		= m_PacketData.Position;
				Array	ret				= (Array)Read(typeof(System.Object));
				if(ret.Length != Length)
				{
					m_PacketData.Seek(Position, SeekOrigin.Begin);
					throw new System.ArgumentException("Wrong length, Expected length: " + Length + " ,found length: " + ret.Length ,"Length");
				}
				if(Length > 0)
				{
					if(ret.GetValue(0).GetType() != ExpectedType && ExpectedType != typeof(System.Object))
					{
						m_PacketData.Seek(Position, SeekOrigin.Begin);
						throw new System.ArgumentException("Wrong type, Expected type: " + ExpectedType + " ,found type: " + ret.GetValue(0).GetType() ,"ExpectedType");
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// Read an object with specified type
		/// </summary>
		/// <param name="ExpectedType">Type of data expected.</param>
		/// <returns>Object of given type</returns>
		public object		Read(Type ExpectedType)
		{
			lock(this)
			{
				
				// Only the first read after writing rewinds to the start; later reads continue
				// from wherever the previous one ended.
				if(m_Mode != Mode.Read)
				{
					m_Mode						= Mode.Read;
					m_PacketData.Seek(0, SeekOrigin.Begin);
				}
	
				try
				{
					long		Position			= m_PacketData.Position;
					Object	tmp					= m_Formatter.Deserialize(m_PacketData);
					// The type must match exactly, so a derived type is refused unless
					// ExpectedType is object; restoring the position lets the caller read the same
					// object again with another type.
					if(tmp.GetType() != ExpectedType && ExpectedType != typeof(object))
					{
						m_PacketData.Seek(Position, SeekOrigin.Begin);
						throw new System.ArgumentException("Wrong type, Expected type: "+ ExpectedType +" ,found type: "+ tmp.GetType() ,"ExpectedType");
					}
					return tmp;
				}
				catch(SerializationException SerEx)
				{
					throw SerEx;
				}
			}
		}

		/// <summary>
		/// Read an Object from packet
		/// </summary>
		/// <returns>Object</returns>
		public object Read()
		{
			return Read(typeof(System.Object));
		}

		/// <summary>
		/// Read a floting point double from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public double	ReadDouble()
		{
			// The typed readers all use the exact-type check, so the cast that follows unboxes to
			// the matching type.
			return (double)Read(typeof(System.Double));
		}

		/// <summary>
		/// Read a String from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public string	ReadString()
		{
			return (string)Read(typeof(System.String));
		}

		/// <summary>
		/// Read a short from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public short ReadShort()
		{
			return (short)Read(typeof(System.Int16));
		}

		/// <summary>
		/// Read an unsigned short from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public ushort ReadUshort()
		{
			return (ushort)Read(typeof(System.UInt16));
		}

		/// <summary>
		/// Read an int from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public int ReadInt()
		{
			return (int)Read(typeof(System.Int32));
		}

		/// <summary>
		/// Read an unsigned int from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public uint ReadUint()
		{
			return (uint)Read(typeof(System.UInt32));
		}

		/// <summary>
		/// Read a long from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public long ReadLong()
		{
			return (long)Read(typeof(System.Int64));
		}

		/// <summary>
		/// Read an unsigned long from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public ulong ReadUlong()
		{
			return (ulong)Read(typeof(System.UInt64));
		}

		/// <summary>
		/// Read a float from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public float ReadFloat()
		{
			return (float)Read(typeof(System.Single));
		}

		/// <summary>
		/// Read a char from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public char ReadChar()
		{
			return (char)Read(typeof(System.Char));
		}

		/// <summary>
		/// Read a byte from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public byte ReadByte()
		{
			return (byte)Read(typeof(System.Byte));
		}

		/// <summary>
		/// Read a signed byte from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public sbyte	ReadSbyte()
		{
			return (sbyte)Read(typeof(System.SByte));
		}

		/// <summary>
		/// Read a bool from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public bool	ReadBool()
		{
			return (bool)Read(typeof(System.Boolean));
		}

		/// <summary>
		/// Read a decimal from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public decimal ReadDecimal()
		{
			return (decimal)Read(typeof(System.Decimal));
		}

		/// <summary>
		/// Read an Object from packet
		/// </summary>
		/// <returns>Value of the data read</returns>
		public object ReadObject()
		{
			return Read(typeof(System.Object));
		}

		/// <summary>
		/// Returns a String that represents the current Packet.
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			return "MPacket, ID: " + m_PacketID;
		}

		#region IComparable Members
		/// <summary>
		/// Compares the current packet to another, only the Packet ID is compared
		/// </summary>
		/// <param name="obj">An MPacket</param>
		/// <returns>Returns 0 if equal, 1 if greater, -1 if smaller or the other object is null</returns>
		public int CompareTo(object obj)
		{
			if(obj is MPacket)
			{
				// Only the sign of the ID difference is returned: IDs 7 and 3 give 1, 3 and 7 give
				// -1, and any non-MPacket, null included, gives -1.
				long result	= PacketID - ((MPacket)obj).PacketID;
				return result == 0 ? 0 : result > 0 ? 1 : -1;
			}
			else
				return -1;
		}

		#endregion IComparable Members
	}

	/// <summary>
	/// Binds only the types that packets and session files carry: those of LorriVio, SolvoTraProtocol and
	/// SolvoTraSignalGenerator, primitives, enums, strings, dates, arrays of these and the ArrayList and Hashtable
	/// that hold them; any other type is refused with a SerializationException
	/// </summary>
	public sealed class MPacketBinder : SerializationBinder
	{
		/// <summary>
		/// Compared with the simple assembly name, without version or key.
		/// </summary>
		private static readonly string[] m_Assemblies = { "LorriVio", "SolvoTraProtocol", "SolvoTraSignalGenerator" };

		public override Type BindToType(string assemblyName, string typeName)
		{
			// When the name cannot be resolved, the lookup returns null, and that is refused the
			// same way as a disallowed type.
			Type type = Type.GetType(typeName + ", " + assemblyName, false);
			if(type == null || !IsAllowed(type))
				throw new SerializationException("Type not allowed: " + typeName);
			return type;
		}

		private static bool IsAllowed(Type type)
		{
			// Arrays are reduced to their element type, so int[][] is checked as int; a generic
			// such as List<int> is none of the listed types and is refused. Each element of an
			// ArrayList or Hashtable is bound on its own and must pass this check too.
			while(type.IsArray)
				type = type.GetElementType();
			return Array.IndexOf(m_Assemblies, type.Assembly.GetName().Name) >= 0 ||
				type.IsPrimitive || type.IsEnum ||
				type == typeof(string) || type == typeof(decimal) ||
				type == typeof(DateTime) || type == typeof(TimeSpan) ||
				type == typeof(ArrayList) || type == typeof(Hashtable);
		}
	}
}
