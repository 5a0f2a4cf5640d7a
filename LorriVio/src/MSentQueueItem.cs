/*
 * Records one sent packet that is waiting for acknowledgement: the socket it went out on, the
 * packet itself, a tick value, a timeout and how many times its wait has expired. Code holding the
 * item reads the socket and packet through the properties, may overwrite TimeDelta, and calls
 * TimedOut each time the wait runs out. TimeoutCounter starts at zero and only ever grows, because
 * TimedOut only increments it.
 */
namespace LorriVio
{
	/// <summary>
	/// Item to queue, contains a Socket and Packet objects.
	/// That way the queue class can access the Socket members of the packet.
	/// The TimeDelta member is the counter.
	/// </summary>
	public class MSentQueueItem
	{
		/// <summary>
		/// The Socket to send items with this callback
		/// </summary>
		private MSocket m_Socket;

		/// <summary>
		/// The packet to be sent
		/// </summary>
		private MPacket m_Packet;

		/// <summary>
		/// Represents anount of miliseconds to wait for Ack before timing out
		/// </summary>
		private int m_TimeDelta;
		
		/// <summary>
		/// Represents the timeout time.
		/// </summary>
		private int m_TimeOut;

		/// <summary>
		/// Represents number of timeouts
		/// </summary>
		private int m_TimeoutCounter;

		/// <summary>
		/// The constructor of the inner sent queue item
		/// </summary>
		/// <param name="p_Socket">The socket which the packet has been sent from</param>
		/// <param name="p_Packet">The Packet that needs to be sent</param>
		/// <param name="p_TimeDelta">The Tick count for the packet sent</param>
		/// <param name="p_Timeout">The timeout time</param>
		public MSentQueueItem(MSocket p_Socket, MPacket p_Packet,int p_TimeDelta, int p_Timeout)
		{
			// A new item has not timed out yet, and TimedOut is the only code that raises this
			// count.
			m_TimeoutCounter=0;
			m_TimeDelta=p_TimeDelta;
			m_TimeOut=p_Timeout;
			m_Socket=p_Socket;
			m_Packet=p_Packet;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~MSentQueueItem()
		{
		}

		/// <summary>
		/// Updates the timeout counter. 
		/// This method is only used internally by the Queue object.
		/// </summary>
		public void TimedOut()
		{
			m_TimeoutCounter++;
		}

		/// <summary>
		/// Gets the Socket object
		/// </summary>
		public MSocket Socket
		{
			get
			{
				return(m_Socket);
			}
		}

		/// <summary>
		/// Gets the Packet object
		/// </summary>
		public MPacket Packet
		{
			get
			{
				return(m_Packet);
			}
		}

		/// <summary>
		/// The tick count
		/// </summary>
		public int TimeDelta
		{
			get
			{
				return(m_TimeDelta);
			}
			set
			{
				// TimeDelta is the only timing value that can change after construction; TimeOut
				// keeps the value given to the constructor.
				m_TimeDelta = value;
			}
		}
		
		/// <summary>
		/// Get the TimeOut property
		/// </summary>
		public int TimeOut
		{
			get
			{
				return(m_TimeOut);
			}
		}
		
		/// <summary>
		/// Gets the packet ID
		/// </summary>
		public long PacketID
		{
			get
			{
				// This is read through the packet on every call, so it reflects the ID the packet
				// carries now. MSocket gives a packet its ID before booking it in the sent queue.
				return(m_Packet.PacketID);
			}
		}

		/// <summary>
		/// Gets the time out counter
		/// </summary>
		public int TimeoutCounter
		{
			get
			{
				return(m_TimeoutCounter);
			}
		}

		/// <summary>
		/// Overriden string generator
		/// </summary>
		/// <returns>All members in a string format</returns>
		public override string ToString()
		{
			return("MSentQueueItem - ID: "+
				this.m_Packet.PacketID+
				" SocketID: "+
				this.m_Socket.SocketID+
				" Timeout: "+
				this.m_TimeOut+
				" TimeDelta: "+
				this.m_TimeDelta+
				" TimeoutCounter: "+
				this.m_TimeoutCounter+
				" Packet ID: "+
				this.m_Packet.PacketID);
		}




	}


}
