/*
 * Wraps a TLorriVio connection with a framed, numbered and acknowledged packet protocol. Outgoing
 * packets go through SendPacket into a pending list, and at most five may be unacknowledged at a
 * time. Each gets a rising ID, is booked in the MPacketQueues sent queue and is framed by
 * BuildPacket; when a booking times out, the packet is resent or, past the socket timeout, the
 * connection is dropped. Incoming bytes collect in m_ReceivingStream and are split at the two-byte
 * delimiter. An Ack control packet (ID 0) releases the send window, while a data packet is
 * acknowledged, reordered by ID and handed to OnReceived one at a time on the thread pool.
 * Connected and Disconnected reset all IDs and buffers, so numbering restarts at 1 on every
 * connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace LorriVio
{
	/// <summary>
	/// Packet socket that will be the core of the communication
	/// </summary>
	public class MSocket : IDisposable
    {
        #region variables

        /// <summary>
        /// Packet Booking Information
        /// </summary>
        private long m_LastReceivedPacketID;
        /// <summary>
        /// This is the highest ID handed out by NextPacketID. It is zero until the first data
        /// packet, so data IDs start at 1 and 0 stays free for control packets.
        /// </summary>
        private long m_LastSentPacketID;
        /// <summary>
        /// This is the highest ID the peer has acknowledged; between resets HandleControlPacket
        /// only ever raises it. ProcessPendingBuffer compares it with m_LastSentPacketID to size
        /// the send window.
        /// </summary>
        private long m_LastAcknowledgedPacketID;

        /// <summary>
        /// The private TCP Socket
        /// </summary>
        private TLorriVio m_Socket;

        /// <summary>
        /// Memory in which received data will be stored temperarily
        /// </summary>
        private MemoryStream m_ReceivingStream;

        /// <summary>
        /// Received packets buffer
        /// </summary>
        private ArrayList m_ReceivedPacketsBuffer;

        /// <summary>
        /// Packets pending to be sent
        /// </summary>
        private ArrayList m_PendingPacketsBuffer;

        /// <summary>
        /// List of all the sent packets. This is a general enqueuing too which all socket timeouts are being directed.
        /// </summary>
        private MPacketQueues m_PacketsBuffers;

        #endregion

        #region delegates

        /// <summary>
        /// Delegate used in the connected and disposing events
        /// </summary>
        public delegate void SocketActionDlg(MSocket sender);

		/// <summary>
		/// Delegate that is getting called when the OnError event is triggering
		/// </summary>
		public delegate void ErrorDlg(MSocket sender,string Error);

		/// <summary>
		/// Delegate that is getting called when the OnReceive event is triggering
		/// </summary>
		public delegate void ReceivedEventDlg(MSocket sender,MPacket packet);

		/// <summary>
		/// Delegate that is getting called when the OnSending triggers
		/// </summary>
		public delegate void SendingEventDlg(MSocket sender,MPacket packet);

		/// <summary>
		/// Delegate that is getting called when the OnSent triggers
		/// </summary>
		public delegate void SentEventDlg(MSocket sender,int sentbytes);

		/// <summary>
		/// Delegate for disconnect events
		/// </summary>
		public delegate void SocketDisconnectionDlg(MSocket sender,string Reason);

		#endregion

		#region object handlers

		/// <summary>
		/// Object handler for the OnError event
		/// </summary>
		private ErrorDlg ErrorHandler;

		/// <summary>
		/// Object handler for the OnReceived event
		/// </summary>
		private ReceivedEventDlg ReceivedHandler;

		/// <summary>
		/// Object handler for the OnSending event
		/// </summary>
		private SendingEventDlg SendingHandler;

		/// <summary>
		/// Object handler for the OnSent event
		/// </summary>
		private SentEventDlg SentHandler;

		/// <summary>
		/// Object handler for the OnConnected event
		/// </summary>
		private SocketActionDlg ConnectedHandler;

		/// <summary>
		/// Object handler for the OnDisconnected event
		/// </summary>
		private SocketDisconnectionDlg DisconnectedHandler;

		/// <summary>
		/// Object handler for the OnDisposing event
		/// </summary>
		private SocketActionDlg DisposingHandler;

		#endregion

		#region events
		/// <summary>
		/// Occurs when there is an error in the core socket connection
		/// </summary>
		public event ErrorDlg OnError
		{
			add
			{
				ErrorHandler+=value;
			}
			remove
			{
				ErrorHandler-=value;
			}
		}

		/// <summary>
		/// Occurs when the socket received data from the client
		/// </summary>
		public event ReceivedEventDlg OnReceived
		{
			add
			{
				ReceivedHandler+=value;
			}
			remove
			{
				ReceivedHandler-=value;
			}
		}
		
		/// <summary>
		/// Occurs when the packet is about to be sent to the client
		/// </summary>
		public event SendingEventDlg OnSending
		{
			add
			{
				SendingHandler+=value;
			}
			remove
			{
				SendingHandler-=value;
			}
		}
		
		/// <summary>
		/// Occurs when the packet has been successfully sent
		/// </summary>
		public event SentEventDlg OnSent
		{
			add
			{
				SentHandler+=value;
			}
			remove
			{
				SentHandler-=value;
			}
		}

		/// <summary>
		/// Occurs when a Socket connection was successfully established
		/// </summary>
		public event SocketActionDlg OnConnected
		{
			add
			{
				ConnectedHandler+=value;
			}
			remove
			{
				ConnectedHandler-=value;
			}
		}

		/// <summary>
		/// Occurs when the a connection is loosed or when the Disconnect() method have been called
		/// </summary>
		public event SocketDisconnectionDlg OnDisconnected
		{
			add
			{
				DisconnectedHandler+=value;
			}
			remove
			{
				DisconnectedHandler-=value;
			}
		}
		
		/// <summary>
		/// Occurs before the socket is about to be disposed
		/// </summary>
		public event SocketActionDlg OnDisposing
		{
			add
			{
				DisposingHandler+=value;
			}
			remove
			{
				DisposingHandler-=value;
			}
		}

		#endregion
		#region public members

        /// <summary>
        /// The id of the core socket.
        /// </summary>
		public int SocketID
		{
			get
			{
				return m_Socket.SocketID;
			}
		}

		/// <summary>
		/// Returns total amount of bytes communicated
		/// </summary>
		public int BytesSent 
		{
			get
			{
				return(m_Socket.BytesSent);
			}
		}

		/// <summary>
		/// Returns total amount of bytes communicated
		/// </summary>
		public int BytesReceived 
		{
			get
			{
				return(m_Socket.BytesReceived);
			}
		}

		/// <summary>
		/// Returns whether the socket is connected or not
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return(m_Socket.Connected);
			}
		}

		/// <summary>
		/// The id of the last acknowledged packet ID
		/// </summary>
		public long LastAcknowledgedPacketID 
		{
			get 
			{
				return(m_LastAcknowledgedPacketID);
			}
		}

		/// <summary>
		/// The id of the last sent packet ID
		/// </summary>
		public long LastSentPacketID 
		{
			get 
			{
				return(m_LastSentPacketID);
			}
		}

		/// <summary>
		/// Local socket endpoint
		/// </summary>
		public IPEndPoint LocalEndPoint 
		{
			get 
			{
				return(m_Socket.LocalEndPoint);
			}
		}

		/// <summary>
		/// Remote socket endpoint
		/// </summary>
		public IPEndPoint RemoteEndPoint 
		{
			get 
			{
				return(m_Socket.RemoteEndPoint);
			}
		}

		/// <summary>
		/// Gets the Next Packet ID to be used
		/// </summary>
		/// <returns>The next packet id</returns>
		private long NextPacketID()
		{
			// locking the MSocket objec
			lock(this)
			{
				// The increment and return happen under the lock, so two concurrent senders never
				// get the same ID. For example, after IDs 1 to 4 the next call returns 5.
				return(m_LastSentPacketID = m_LastSentPacketID + 1);
			}
		}
        

		#endregion


		#region invoking methods

		/// <summary>
		/// Dispatch determination method
		/// </summary>
		/// <param name="sentbytes">Total sent bytes</param>
		protected void Sent(int sentbytes)
		{
			if(SentHandler!=null)
			{
				SentHandler(this,sentbytes);
			}
		}
		
		
		/// <summary>
		/// Dispatch determination method
		/// </summary>
		/// <param name="packet">The sent packet</param>
		protected void Sending(MPacket packet)
		{
			if(SendingHandler!=null)
			{
				SendingHandler(this,packet);
			}
		}

		/// <summary>
		/// Dispatch determination method
		/// </summary>
		protected void Connected()
		{
			// resetting all IDs and variables
			m_LastReceivedPacketID=0;
			m_LastSentPacketID=0;
			m_LastAcknowledgedPacketID=0;
			// The buffers are emptied too, so no early-arrived or pending packet from an earlier
			// connection is delivered or sent on this one.
			m_ReceivedPacketsBuffer.Clear();
			m_PendingPacketsBuffer.Clear();

			// get an instance of the packets queues
			m_PacketsBuffers = MPacketQueues.GetQueue(this);

			// registering the packet queue timeout event
			m_PacketsBuffers.OnPacketTimeOut += new MPacketQueues.QueueDlg(OnPacketTimeOut);

			// OnConnected is raised only after the reset and the timeout subscription, so a
			// handler may send at once and its packets are numbered from 1.
			if(ConnectedHandler!=null)
			{
				ConnectedHandler(this);
			}
		}
		
		
		/// <summary>
		/// Dispatch determination method
		/// </summary>
		/// <param name="Reason">The reason of disconnection</param>
		protected void Disconnected(string Reason)
		{
			// if a packets queues instance exists unregister the event
			if(m_PacketsBuffers!=null)
			{
				// Removing a newly built delegate works because delegates compare by target and
				// method. Once it is removed, timeouts of this socket's booked packets no longer
				// reach OnPacketTimeOut.
				m_PacketsBuffers.OnPacketTimeOut -= new MPacketQueues.QueueDlg(OnPacketTimeOut);
			}
			if(DisconnectedHandler!=null)
			{
				DisconnectedHandler(this,Reason);
			}
			// The counters are cleared only after OnDisconnected, so its handlers still see the
			// last sent and acknowledged IDs.
			m_LastReceivedPacketID=0;
			m_LastSentPacketID=0;
			m_LastAcknowledgedPacketID=0;
			m_ReceivedPacketsBuffer.Clear();
			m_PendingPacketsBuffer.Clear();
		}

        /// <summary>
        /// Method Called when Something is Disposing
        /// </summary>
		protected void Disposing()
		{
			if(DisposingHandler != null)
			{
				DisposingHandler(this);
			}
		}

        /// <summary>
        /// Error Message.
        /// </summary>
        /// <param name="ErrorMessage">Error message.</param>
		protected void Error(string ErrorMessage)
		{
			if(ErrorHandler!=null)
			{
				ErrorHandler(this,ErrorMessage);
			}
		}

        /// <summary>
        /// Message Received From the Other Side.
        /// </summary>
        /// <param name="packet">Packet Object</param>
        protected void Received(MPacket packet)
        {
            lock (m_ReceivedQueue)
            {
                // one work item at a time, so handlers run in the order of the packet IDs
                m_ReceivedQueue.Enqueue(packet);
                // Only the call that makes the queue non-empty starts a work item. While that item
                // runs, its packet stays at the head, so later calls see a count above one and
                // just wait. For example, if packets 4 and 5 arrive together, 4 starts a work item
                // and 5 is only enqueued; the work item for 4 starts 5 when it finishes.
                if (m_ReceivedQueue.Count == 1)
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ReceivedWorkItem), packet);
            }
        }

        /// <summary>
        /// Delivered packets waiting for OnReceived; the head is being handled
        /// </summary>
        private Queue m_ReceivedQueue = new Queue();

        /// <summary>
        /// Runs one OnReceived dispatch on a pool thread and then chains the next queued packet.
        /// This way handlers never run at the same time for this socket, and they keep the order in
        /// which packets were delivered.
        /// </summary>
        private void ReceivedWorkItem(object o_packet)
        {
            MPacket packet = (MPacket)o_packet;

            try
            {
                if (ReceivedHandler != null && packet != null)
                {
                    ReceivedHandler(this, packet);
                }
            }
            catch (System.Exception e)
            {
                // A handler that throws is only logged, so the dequeue below always runs and the
                // chain never stalls with a packet stuck at the head.
                System.Diagnostics.Debug.WriteLine(string.Concat(this, ", Exception -  ", e.Message));
            }
            lock (m_ReceivedQueue)
            {
                // Removes the packet just handled, which has stayed at the head since it was
                // enqueued.
                m_ReceivedQueue.Dequeue();
                if (m_ReceivedQueue.Count > 0)
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ReceivedWorkItem), m_ReceivedQueue.Peek());
            }
        }

		#endregion

		#region footer definition

		/// <summary>
		/// Packet Footer definition
		/// </summary>
		private static readonly byte[] Delimiter= new byte[]{85,51};
										
		/// <summary>
		/// Recomended socket timeouts, in miliseconds, may be changed
		/// </summary>
		private readonly int m_SocketTimeout=20*1000; // 20 second since there is no reason to have a valid connection that loose packets.

		/// <summary>
		/// Recomended packet timeout, in miliseconds, may be changed
		/// </summary>
		private readonly int m_PacketTimeout=2*1000; // 2 second since there is no reason to wait more than 2 seconds for random player... 

		/// <summary>
		/// Delimiter Invalidator byte
		/// </summary>
		private static readonly byte DelimiterInvalidator = 0xaa;
									
						
									
		/// <summary>
		/// Control byte definition
		/// </summary>
		private enum Control:int
		{
			/// <summary>
			/// Acknolegide message
			/// </summary>
			Ack = 0

		}

		#endregion
		#region constructor and destructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public MSocket()
		{
			// Initialize must run first, because it creates the buffers and fetches the packets
			// queues that the rest of construction relies on.
			Initialize();
			// The core socket starts unconnected, so the timeout subscription waits until
			// Connected runs.
			m_Socket = new TLorriVio();
			m_ReceivingStream=new MemoryStream();
			// Events can only be wired once m_Socket is assigned.
			SetSocketEvents();

		}

		/// <summary>
		/// Accept constructor
		/// </summary>
		/// <param name="socket">Accepted TLorriVio object</param>
		public MSocket(TLorriVio socket)
		{
			Initialize();
			// The accepted TLorriVio is used as given; its events are wired right after.
			m_Socket=socket;
			m_ReceivingStream=new MemoryStream();
			SetSocketEvents();
			// an accepted socket is connected already, so it resends unacknowledged packets from now on
			m_PacketsBuffers.OnPacketTimeOut += new MPacketQueues.QueueDlg(OnPacketTimeOut);
		}

		/// <summary>
		/// Shared constructor code
		/// </summary>
		private void Initialize()
		{
			m_ReceivedPacketsBuffer = new ArrayList();
			m_PendingPacketsBuffer = new ArrayList();
			m_LastReceivedPacketID=0;
			m_LastSentPacketID=0;
			m_LastAcknowledgedPacketID=0;
			// Fetching the queues here means m_PacketsBuffers is set before any connection exists;
			// Connected fetches them again for each new connection.
			m_PacketsBuffers = MPacketQueues.GetQueue(this);
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~MSocket()
		{
			// Dispose suppresses finalization, so this only runs for an object that was collected
			// without being disposed.
			Dispose();
		}

		/// <summary>
		/// Routs all the TLorriVio events to the private methods
		/// </summary>
		private void SetSocketEvents()
		{
			// Every TLorriVio event goes to a private handler, which applies the protocol before
			// this class raises its own event.
			m_Socket.OnConnected+=new TLorriVio.SocketActionDlg(m_Socket_OnConnected);
			m_Socket.OnDisconnected+=new TLorriVio.SocketDisconnectionDlg(m_Socket_OnDisconnected);
			m_Socket.OnError+=new TLorriVio.ErrorDlg(m_Socket_OnError);
			m_Socket.OnReceived+=new TLorriVio.ReceivedEventDlg(m_Socket_OnReceived);
			m_Socket.OnSent+=new TLorriVio.SentEventDlg(m_Socket_OnSent);
		}

		/// <summary>
		/// Unroutes all the TLorriVio events
		/// </summary>
		private void UnsetSocketEvents()
		{
			// These removals must match SetSocketEvents one for one; each delegate is matched by
			// target and method.
			m_Socket.OnConnected-=new TLorriVio.SocketActionDlg(m_Socket_OnConnected);
			m_Socket.OnDisconnected-=new TLorriVio.SocketDisconnectionDlg(m_Socket_OnDisconnected);
			m_Socket.OnError-=new TLorriVio.ErrorDlg(m_Socket_OnError);
			m_Socket.OnReceived-=new TLorriVio.ReceivedEventDlg(m_Socket_OnReceived);
			m_Socket.OnSent-=new TLorriVio.SentEventDlg(m_Socket_OnSent);
		}

		#endregion

		#region public methods

		/// <summary>
		/// Connects using non-blocking mode
		/// When using the method in non-blocking mode, the OnConnect or OnError events indicate the state of the socket
		/// </summary>
		/// <param name="ipa">The destination IP address</param>
		/// <param name="port">The desired TCP port number</param>
		/// <returns>The result of the underlying socket connect</returns>
		public bool Connect(IPAddress ipa, int port)
		{
			// Returns what the core socket's Connect returns. The protocol state is reset later,
			// in Connected, when the core socket raises OnConnected.
			return(m_Socket.Connect(ipa,port));
		}

		/// <summary>
		/// Disconnects current connections
		/// </summary>
		/// <param name="Reason">The reason of disconnection</param>
		public void Disconnect(string Reason)
		{
			// This only asks the core socket to disconnect; Disconnected runs when the core socket
			// raises OnDisconnected.
			m_Socket.Disconnect(Reason);
		}
		
		#endregion

		#region util methods

		/// <summary>
		/// Finds the index of footer byte array in the byte array
		/// </summary>
		/// <param name="Data">Byte array to search</param>
		/// <param name="StartFromIndex">Search start index, initial sholud be 0</param>
		/// <returns>Indices of header positions</returns>
		private int FindDelimiter(byte[] Data, int StartFromIndex)
		{

			// The loop stops one short of the end because a match needs two bytes. For example,
			// with D0 at index 4 and D1 at index 5 (D0 and D1 being the two Delimiter bytes) it
			// returns 4, while a lone D0 as the last byte is not a match.
			for(int index = StartFromIndex ; index < Data.Length -1; index++)
			{
				if(Data[index] == Delimiter[0] && Data[index+1] == Delimiter[1])
					return index;
			}
			// -1 means there is no complete delimiter at or after StartFromIndex.
			return -1;
		}


		/// <summary>
		/// Inserts delimiter invalidators, 0xaa values, in relevant places
		/// </summary>
		/// <param name="Data">Data to be added invalidators byte</param>
		/// <returns>When the method returns, data will be with all the invalidators</returns>
		private byte[] InsertDelimiterInvalidators(byte[] Data)
		{
			MemoryStream res = new MemoryStream(Data.Length);
			for(int i=0;i < Data.Length;i++)
			{
				res.WriteByte(Data[i]);
				if((Data[i]==Delimiter[0] && i+1< Data.Length) && (Data[i+1]==Delimiter[1] || Data[i+1]==DelimiterInvalidator))
					res.WriteByte(DelimiterInvalidator);
			}

			return(res.ToArray());

		}

		/// <summary>
		/// Removes delimiter invalidators, 0xaa values, in the next byte of delimiter start values
		/// </summary>
		/// <param name="Data">Byte array to remove invalidator bytes from</param>
		/// <returns>Byte array without the invalidators</returns>
		private byte[] RemoveDelimiterInvalidators(byte[] Data)
		{
			MemoryStream res = new MemoryStream(Data.Length);
			for(int i=0;i < Data.Length;i++)
			{
				res.WriteByte(Data[i]);
				if(Data[i]==Delimiter[0] && i+1< Data.Length && Data[i+1]==DelimiterInvalidator)
					i++;
			}
			return(res.ToArray());
		}

		/// <summary>
		/// Copies specific ammount of data into a new array
		/// </summary>
		/// <param name="source">Source array</param>
		/// <param name="index">Start copy index</param>
		/// <param name="length">Ammount of bytes to copy</param>
		/// <returns>The copied data</returns>
		private byte[] CopyByteArray(byte[] source, int index, int length)
		{
			// The caller must keep index + length within source, or the indexing throws;
			// ParseRawPacket checks lengths before it copies.
			byte[] ret=new byte[length];
			for(int i=index; i< index+length;i++)
				ret[i-index]=source[i];
			return(ret);
		}

		/// <summary>
		/// Converts string array to byte array
		/// </summary>
		/// <param name="data">String array</param>
		/// <returns>Byte arrray</returns>
		private byte[] StrToByteArray(string data)
		{
			byte[] arr=new byte[data.Length];
			for(int i=0;i<data.Length;i++)
				arr[i]=Convert.ToByte(data[i]);
			return(arr);
		}

		#endregion

		#region parsing methods

		/// <summary>
		/// Parses the receiving data stream and returns collection of MPackets.
		/// Any invalid or incomplete packets will be remained in the 
		/// receiving stream for the next round.
		/// </summary>
		/// <returns>Parsed packets collection</returns>
		private MPacket[] ParseReceivingStream()
		{
			lock(m_ReceivingStream)
			{
				// The whole buffer is taken and emptied under the same lock that
				// m_Socket_OnReceived appends under, so no bytes are lost or parsed twice.
				// Anything left unparsed is written back below.
				byte[] received =m_ReceivingStream.ToArray();
				m_ReceivingStream.SetLength(0);

				ArrayList packets=new ArrayList();
			
				int index,prev;
				// Bytes before the first delimiter are not kept. If there is no delimiter at all,
				// the loop is skipped and the buffer stays empty, apart from the trailing-byte
				// rule after the loop.
				index=FindDelimiter(received,0);
				
				prev=index;
				while(index!=-1)
				{
					// The search starts past the current delimiter's two bytes, so each segment
					// runs from one delimiter up to the next. For example, delimiters at 0 and 20
					// give a 20-byte segment that starts with its own delimiter.
					index=FindDelimiter(received,prev+Delimiter.Length);
					if(index!=-1)
					{
						byte[] pkt=CopyByteArray(received,prev,index-prev);
						MPacket packet;
						// A segment that fails to parse here is dropped, because a later delimiter
						// shows that it has already ended.
						if(ParseRawPacket(pkt,out packet))
						{
							packets.Add(packet);
						}
						else{
							//invalid packet
						}
					}
					else{
						// The last segment may still be arriving, so if it does not parse it is
						// written back and tried again after the next read.
						byte[] pkt=CopyByteArray(received,prev,received.Length-prev);
						MPacket packet;
						if(ParseRawPacket(pkt,out packet))
						{
							packets.Add(packet);
						}
						else
						{
							// incomplete packet, 
							// so write to buffer
							m_ReceivingStream.Write(received,prev,received.Length-prev);
						}
					}
					// When index is -1 the loop ends after handling this last segment.
					prev=index;
				}
				// a read may end after the first byte of the next delimiter: keep that byte
				if(m_ReceivingStream.Length==0 && received.Length>0 && received[received.Length-1]==Delimiter[0])
					m_ReceivingStream.WriteByte(Delimiter[0]);

				// Packets are returned in the order they appeared in the stream.
				return (MPacket[])packets.ToArray(typeof(MPacket));
			}
		}


		/// <summary>
		/// Parses the received byte array and returns complete MPacket when possible
		/// </summary>
		/// <param name="RawPacket">Byte array containing packet data</param>
		/// <param name="packet">MPacket that returns when parsed</param>
		/// <returns>True if returns a complete packet otherwise false</returns>
		private bool ParseRawPacket(byte[] RawPacket, out MPacket packet)
		{
			packet=null;
			// Invalidators are removed first, so the offsets below count the bytes as BuildPacket
			// wrote them before escaping: 2 delimiter bytes, an 8-byte ID at offset 2, a 4-byte
			// length at offset 10 and the data from offset 14.
			byte[]withoutInvalidators = RemoveDelimiterInvalidators(RawPacket);
			if(withoutInvalidators.Length<14)
				return(false);
			long packetid=ByteArrayToLong(CopyByteArray(withoutInvalidators,2,8));
			int length=ByteArrayToInt(CopyByteArray(withoutInvalidators,10,4));
			// Parsing fails when the declared length is negative or larger than the bytes after
			// the 14-byte header, which is how an incomplete packet is detected. For example, 20
			// bytes with length 6 parse, but length 7 fails. Bytes beyond the declared length are
			// ignored.
			if(length<0 || length>withoutInvalidators.Length-(2+8+4))
				return(false);

			byte[] pkt=CopyByteArray(withoutInvalidators,14,length);
			packet=new MPacket(pkt,true,packetid);

			// A packet whose MPacket reports a length of zero is rejected as well.
			if(packet.Length==0)
				return(false);
			
			return(true);
		}

		/// <summary>
		/// Handles Received packet
		/// Checks the packet for Control class handling
		/// or for re ordering
		/// </summary>
		/// <param name="Packet">The received packet to be handled</param>
		private void HandleReceivedPacket(MPacket Packet)
		{
			// PacketID 0  is control packet
			if(Packet.PacketID==0)
			{
				// Control packets are neither acknowledged nor counted in the received sequence.
				// Every data packet below is acknowledged, even one already delivered, so a sender
				// whose earlier Ack was lost stops resending it.
				HandleControlPacket(Packet);
				return;
			}

			// Acknowledging a packet
			SendControlPacket(Control.Ack,Packet.PacketID);


			// Ignoring packet received already
			if(Packet.PacketID < m_LastReceivedPacketID+1)
				return;

			// Sending it to the right place
			EnqueueInReceivedBuffer(Packet);
		}

		/// <summary>
		/// Finds specific packet in the Received queue
		/// </summary>
		/// <param name="PacketID">The id of the packet you are searching for</param>
		/// <returns>The packet if exists. Otherwise, null</returns>
		private MPacket GetReceivedPacket(long PacketID)
		{
			// This is a linear search; the buffer only holds packets that arrived ahead of the
			// next expected ID.
			foreach(MPacket p in m_ReceivedPacketsBuffer)
			{
				if(p.PacketID==PacketID)
				{
					return(p);
				}
			}
			return(null);
		}

		/// <summary>
		/// Enqueues the packet in the buffer in the right order.
		/// Checks the ID of the packet for re ordering
		/// </summary>
		/// <param name="Packet">The packet to be enqueued</param>
		private void EnqueueInReceivedBuffer(MPacket Packet)
		{
			if(Packet.PacketID==0)
			{
                // Packet with ID 0 is a Control packet and hence,
                // should not be enqueued here (Control Packets are already dealt with)
				return;
			}

			// The buffer and m_LastReceivedPacketID change together under this lock, so each ID is
			// passed to Received at most once and in ascending order.
			lock(m_ReceivedPacketsBuffer)
			{
				//Checking if the coming packet is the next packet after last received
				if(Packet.PacketID==m_LastReceivedPacketID+1)
				{
                    m_LastReceivedPacketID++;
					Received(Packet); //No buffer needed, proccess it immediately
				}
				else{
					//else checking if there is not another packet with this id in the Buffer list
                    if (GetReceivedPacket(Packet.PacketID) == null)
                    {
                        // An early packet waits here, and a second copy of one already waiting is
                        // dropped. For example, with 3 last received, packet 5 waits; when 4
                        // arrives it is delivered, the counter becomes 4, and the loop below then
                        // delivers 5.
                        m_ReceivedPacketsBuffer.Add(Packet); //Buffering it for later
                        // The loop below treats index 0 as the lowest waiting ID, so it relies on
                        // this sort ordering the packets by ID.
                        m_ReceivedPacketsBuffer.Sort();
                    }
				}

				// Checking now for buffered packets with packet number=m_LastReceivedPacketID+1
				// and sending it to the Received(...) delegate
                while (m_ReceivedPacketsBuffer.Count>0)
				{
					MPacket top =(MPacket)m_ReceivedPacketsBuffer[0];
					// Entries no longer ahead of the counter are discarded rather than delivered
					// twice.
					if(top.PacketID<m_LastReceivedPacketID+1)
					{
                        //Old packet, removing it
                        m_ReceivedPacketsBuffer.RemoveAt(0);
                    }
                    else if (top.PacketID == m_LastReceivedPacketID + 1)
                    {
                        m_LastReceivedPacketID++;
                        m_ReceivedPacketsBuffer.RemoveAt(0);
                        Received(top);
                    }
                    else
                    {
                        // A gap remains, so later packets keep waiting until the missing ID
                        // arrives or is resent.
                        break;//packet not present right now
                    }
				}
			}
        }

        

        #endregion

        #region building methods

        /// <summary>
        /// Builds the packet in the specific format. 
        /// Footer byte is added and length byte is added
        /// </summary>
        /// <param name="Packet">The packet to be build</param>
        /// <returns>Ready for sending byte array</returns>
        private byte[] BuildPacket(MPacket Packet)
		{
			MemoryStream stream=new MemoryStream();
				
            byte[] data = Packet.ToArray(true);
            byte[] invdata = InsertDelimiterInvalidators(data);
			// the length of the data as the receiver finds it, once the invalidators are removed
			byte[] invlen = InsertDelimiterInvalidators(IntToByteArray(data.Length));
			// Each header field is escaped separately, and the order is delimiter, ID, length,
			// data, which is the order ParseRawPacket reads. The length is that of the unescaped
			// data. For example, ID 1 with 3 data bytes and nothing to escape gives 2 + 8 + 4 + 3
			// = 17 bytes.
			byte[] invid = InsertDelimiterInvalidators(LongToByteArray(Packet.PacketID));
			stream.Write(Delimiter,0,Delimiter.Length);
			stream.Write(invid,0,invid.Length);
			stream.Write(invlen,0,invlen.Length);
			stream.Write(invdata,0,invdata.Length);

            return (stream.ToArray());
		}

		#endregion

        #region sending methods
        #region interface methods

        /// <summary>
        /// Puts the packet to the Pending Buffer and then try to process it 
        /// </summary>
        /// <param name="Packet">The packet to be added to the buffer list</param>
        public void SendPacket(MPacket Packet)
        {
            lock (m_PendingPacketsBuffer)
            {
                // The packet always goes to the back of the pending list, so packets leave in the
                // order SendPacket was called.
                m_PendingPacketsBuffer.Add(Packet);
            }
            // This sends whatever the window allows now. The rest leaves as Acks arrive and
            // HandleControlPacket calls ProcessPendingBuffer again.
            ProcessPendingBuffer();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Enqueues the packet in the Pending Buffer
        /// </summary>
        private void ProcessPendingBuffer()
        {
            // sending packets located in the row
            // Packets window size is 5
            lock (m_PendingPacketsBuffer)
            {
                // At most five data packets may be unacknowledged. With nothing acknowledged,
                // sending continues while the last sent ID is below 5, so IDs 1 to 5 go out and
                // the sixth waits for an Ack of 1 or higher.
                while (m_PendingPacketsBuffer.Count > 0 && LastAcknowledgedPacketID > LastSentPacketID - 5)  
                {
                    MPacket toSend = (MPacket)m_PendingPacketsBuffer[0];
                    // The packet is removed before sending, so a packet dropped because the socket
                    // is not connected is not tried again.
                    m_PendingPacketsBuffer.RemoveAt(0); // remove top packet
                    SendPacket(toSend, false);
                }
            }
        }
        /// <summary>
        /// Sends the packet over the socket specified.
        /// </summary>
        /// <param name="Packet">The packet to be sent.</param>
        /// <param name="IsControlPacket">Indicated whether this is a control packet or not</param>
        private void SendPacket(MPacket Packet, bool IsControlPacket)
        {
            // a packet sent while not connected is dropped, not booked: the next connection starts
            // with fresh packet IDs and must not carry it
            if (m_Socket == null || !m_Socket.Connected)
                return;

            // if the packet is a control PacketID is 0
            // otherwise we need to build a valid ID
            if (!IsControlPacket)
            {
                // A data packet gets the next ID and is booked with m_PacketTimeout before its
                // bytes go out.
                Packet.PacketID = NextPacketID();
                // booking the packet that it has been sent
                m_PacketsBuffers.EnqueueToSentQueue(this, Packet, m_PacketTimeout);
            }
            // checks if the socket is connected already
            if (m_Socket != null && m_Socket.Connected)
            {
                // The frame is built after the ID is set, because BuildPacket writes the ID into
                // the header.
                m_Socket.Send(BuildPacket(Packet));

                // if control dispatch nothing
                if (!IsControlPacket)
                {
                    // OnSending is raised only for data packets, and only after the bytes have
                    // been handed to the core socket.
                    Sending(Packet);
                }
            }
        }

        /// <summary>
		/// Resends packet without booking in the Sent Queue
		/// </summary>
		/// <param name="Packet">The packet to be resent</param>
		private void ResendPacket(MPacket Packet)
		{
			if(m_Socket!=null && m_Socket.Connected)
			{
				// BuildPacket writes the packet's current ID, so the receiver can acknowledge the
				// packet or drop it as a duplicate. Nothing is booked again, and OnSending is
				// raised again.
				m_Socket.Send(BuildPacket(Packet));
				Sending(Packet);
			}
		}

		#endregion
		#region control packets methods

		/// <summary>
		/// Sends control packet
		/// </summary>
		/// <param name="ControlMessage">The Control message; for example - Control.Ack</param>
		/// <param name="PacketID">The packet to which the control message references</param>
		private void SendControlPacket(Control ControlMessage,long PacketID)
		{
			// building the packet using MPacket
			MPacket Packet = new MPacket();
			// The body is the Control value followed by the referenced ID, which is the order
			// HandleControlPacket reads them in. It is sent with IsControlPacket true, so an Ack
			// is not numbered, not booked and not held back by the send window.
			Packet.Write(ControlMessage);
			Packet.Write(PacketID);
			// Sending it
			SendPacket(Packet,true);
		}

		/// <summary>
		/// Handles control packet
		/// sending requires Control and then the PacketID, that is the correct sequence
		/// </summary>
		/// <param name="Packet">The control packet</param>
		private void HandleControlPacket(MPacket Packet)
		{
			// Reading the Control enum
			Control ControlMessage;
			long PacketID;
			// A short or malformed control body makes one of these reads throw, and the packet is
			// then dropped silently.
			try
			{
				ControlMessage=(Control)Packet.Read(typeof(Control));

				// The second parameter is long - the referenced PacketID
				PacketID=Packet.ReadLong();
			}
			catch(System.Exception)
			{
				return;
			}

			HandleControlPacket(ControlMessage,PacketID);
		}

		/// <summary>
		/// Handles control packet command by command
		/// </summary>
		/// <param name="ControlMessage">The control message type</param>
		/// <param name="PacketID">The referenced packet to the control message by Packet ID</param>
		private void HandleControlPacket(Control ControlMessage,long PacketID)
		{
			switch (ControlMessage)
			{
				case Control.Ack:
					// Acks can arrive out of order or twice, and only a higher ID moves the
					// acknowledged mark; for example, an Ack of 3 after one of 5 leaves it at 5.
					// The matching sent-queue entry is removed either way, and then the pending
					// list is tried because the window may have opened.
					if(PacketID > m_LastAcknowledgedPacketID)
					{
						m_LastAcknowledgedPacketID=PacketID;
					}

					// dequeuing. packet that has been sent already
					m_PacketsBuffers.DequeueFromSentQueue(this,PacketID);

					// trying to send the pending packets (if any)
                    ProcessPendingBuffer();
					break;
			}
		}
		

		#endregion

		#endregion

		#region data types conversions

        /// <summary>
        /// Converts Int format to Byte array format
        /// </summary>
        /// <param name="num">Number in int.</param>
        /// <returns>Byte Array on Number.</returns>
		public static byte[] IntToByteArray(int num)
		{
			// Builds big-endian bytes through a hex string. For example, 300 gives "12c", which is
			// padded to "0000012c" and becomes the bytes 00 00 01 2C.
			string val= Convert.ToString(num,16);
			while(val.Length % 2 ==1)
				val = "0"+val;
			while(val.Length<8) // 4 bytes
				val="00"+val;
			byte[] ret = new byte[4];
			int index=0;
			while(val.Length>0)
			{
				// Each pass takes two hex digits from the left, so the most significant byte lands
				// at index 0.
				ret[index]=Convert.ToByte(val.Substring(0,2),16); 
				val=val.Remove(0,2);
				index++;
			}
			return(ret);
		}

        /// <summary>
        /// Converts Long format to Byte array format
        /// </summary>
        /// <param name="num">Number in Long.</param>
        /// <returns>Byte Array of Long.</returns>
		public static byte[] LongToByteArray(long num)
		{
			// Uses the same hex-string method for 8 bytes; for example, ID 5 gives seven zero
			// bytes followed by 05.
			string val= Convert.ToString(num,16);
			while(val.Length % 2 ==1)
				val = "0"+val;
			while(val.Length<16) // 8 bytes
				val="00"+val;
			byte[] ret = new byte[8];
			int index=0;
			while(val.Length>0)
			{
				ret[index]=Convert.ToByte(val.Substring(0,2),16); 
				val=val.Remove(0,2);
				index++;
			}
			return(ret);
		}

        /// <summary>
        /// Converts Byte array into Number in INT.
        /// </summary>
        /// <param name="raw">Byte array.</param>
        /// <returns>Int.</returns>
		public static int ByteArrayToInt(byte[] raw)
		{
			int num=0;
			int exp=0;
			for(int i=raw.Length-1;i>=0;i--)
			{
				// Reads big-endian, the reverse of IntToByteArray: the last byte has weight 1, the
				// one before it 256, and so on. For example, {00,00,01,2C} gives 256 + 44 = 300.
				num+=raw[i]*(int)Math.Pow(0x100,exp); // convert to 256
				exp++;
			}
			return(num);
		}

        /// <summary>
        /// Converts Byte array into Number in Long.
        /// </summary>
        /// <param name="raw">Byte Array.</param>
        /// <returns>Long.</returns>
		public static long ByteArrayToLong(byte[] raw)
		{
			int exp=0;
			long num=0;
			for(int i=raw.Length-1;i>=0;i--)
			{
				// Uses the same big-endian reading as ByteArrayToInt; ParseRawPacket calls it on
				// the 8 header ID bytes.
				num+=raw[i]*(int)Math.Pow(0x100,exp); // convert to 256
				exp++;
			}
			return(num);
		}

		#endregion
		#region overriden methods

		/// <summary>
		/// Routed from both constructors
		/// </summary>
		/// <param name="sender">Source object of the event</param>
		private void m_Socket_OnConnected(TLorriVio sender)
		{
			Connected();
		}

		/// <summary>
		/// Routed from both constructors
		/// </summary>
		/// <param name="sender">Source object of the event</param>
		/// <param name="Reason">The reason of disconnection</param>
		private void m_Socket_OnDisconnected(TLorriVio sender, string Reason)
		{
			Disconnected(Reason);
		}
		
		/// <summary>
		/// Routed from both constructors, retransmits errors to the encapsulating class
		/// </summary>
		/// <param name="sender">Source object of the event</param>
		/// <param name="ErrorMessage">The error message</param>
		private void m_Socket_OnError(TLorriVio sender, string ErrorMessage)
		{
			// retransmitting events to upper layer.
			Error(ErrorMessage);
		}

		/// <summary>
		/// Routed from both constructors
		/// </summary>
		/// <param name="sender">Source object of the event</param>
		/// <param name="received">Received data</param>
		private void m_Socket_OnReceived(TLorriVio sender, byte[] received)
		{
			// The bytes are appended at the end and the position is restored, all under the lock
			// ParseReceivingStream also takes, so an append never runs during a parse. The parsed
			// packets are then handled in stream order.
			lock(m_ReceivingStream)
			{
				long pos=m_ReceivingStream.Position;
				m_ReceivingStream.Seek(0,SeekOrigin.End);
				m_ReceivingStream.Write(received,0,received.Length);
				m_ReceivingStream.Seek(pos,SeekOrigin.Begin);
			}
			
			// retreiving the correct data
			MPacket[] packets=ParseReceivingStream();
	
			// handling each packet seperately
			foreach(MPacket packet in packets)
				HandleReceivedPacket(packet);
		}
		
		/// <summary>
		/// Routed from both constructors, retransmits events to the encapsulating class
		/// </summary>
		/// <param name="sender">Source object of the event</param>
		/// <param name="sentbytes">Total sent bytes</param>
		private void m_Socket_OnSent(TLorriVio sender, int sentbytes)
		{
			// retransmitting events to upper layer.
			Sent(sentbytes);
		}

		/// <summary>
		/// Routed from the packets queues event to notify about socket timeout
		/// </summary>
		/// <param name="Socket">The socket that did not receive acknowledgement on the packet</param>
		/// <param name="Packet">The packet that has not been acknowledged</param>
		private void OnPacketTimeOut(MPacketQueues sender,MSocket Socket,MPacket Packet, int PacketTimeDelta)
		{
			// The queue's timeout event is handled here by checking which socket a packet belongs
			// to, so only this socket's own packets are acted on.
			if(Socket==this)
			{
				// A PacketTimeDelta above m_SocketTimeout (20000) drops the connection; otherwise
				// the packet is resent and keeps its original booking. For example, a delta of
				// 2000 resends, while 20001 disconnects.
				if(PacketTimeDelta > m_SocketTimeout)
				{
					Socket.Disconnect("Packet timed out");
				}
				else
				{
					// resending the packet without rebooking
					ResendPacket(Packet);
				}
			}
		}
		
		/// <summary>
		/// Converts to string
		/// </summary>
		/// <returns>String with all the members values</returns>
		public override string ToString()
		{
            if (m_Socket != null)
                return "LorriVio, Id: " + m_Socket.SocketID;
            else
                return "LorriVio, Id: -1";
		}

		#endregion
		#region IDisposable Members

		/// <summary>
		/// Implementation IDisposable
		/// </summary>
		public void Dispose()
		{
			// OnDisposing is raised first, while the core socket is still open, so handlers can
			// still use it.
			Disposing();
			// The core socket's events are detached before it is disposed, so nothing it raises
			// while closing reaches this object's handlers.
			UnsetSocketEvents();
			// the queue no longer resends for this socket, and its connection is closed
			if(m_PacketsBuffers!=null)
				m_PacketsBuffers.OnPacketTimeOut -= new MPacketQueues.QueueDlg(OnPacketTimeOut);
			m_Socket.Dispose();
			if(m_ReceivingStream!=null)
				m_ReceivingStream.Close();
			// Finalization is suppressed, so the finalizer never runs Dispose a second time.
			GC.SuppressFinalize(this);
		}

		#endregion

	}
}
