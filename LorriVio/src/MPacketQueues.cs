using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

namespace LorriVio
{
	public class MPacketQueues : IDisposable
	{
		public delegate void QueueDlg(MPacketQueues sender, MSocket Socket, MPacket Packet, int PacketTimeDelta);
		private QueueDlg m_OnPacketTimeOut;

		private static int m_ThreadInterval = 50;//msec
		private bool m_Terminated;
		private Thread m_Thread; //SentQueueProcess
		private ArrayList m_SocketList;
		private AutoResetEvent m_SentQueueNotEmpty;
		private ArrayList m_SentPacketsBuffer; // MSentQueueItem
		private DateTime m_Charged; // when the head's TimeDelta was last counted down
		private static MPacketQueues m_Queue; 
		
		/// <summary>
		/// happens when a packet time out 
		/// </summary>
		public event QueueDlg OnPacketTimeOut
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{m_OnPacketTimeOut = (QueueDlg)Delegate.Combine(m_OnPacketTimeOut , value);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{m_OnPacketTimeOut = (QueueDlg)Delegate.Remove(m_OnPacketTimeOut , value);}
		}

		/// <summary>
		/// calls the OnPacketTimeOut method
		/// </summary>
		/// <param name="Socket"></param>
		/// <param name="Packet"></param>
		protected void PacketTimeOut(MSocket Socket , MPacket Packet , int PacketTimeDelta)
		{
			// Handler exceptions are written to debug output and not rethrown, so the queue thread
			// keeps running.
			try{if(m_OnPacketTimeOut != null)m_OnPacketTimeOut(this , Socket , Packet , PacketTimeDelta);}
			catch(Exception ex){Debug.WriteLine(this + ", Exception -  " + ex.Message);}			
		}
		/// <summary>
		/// Gets the sent queue. there is only one queue per program
		/// </summary>
		/// <returns>returns a sent queue</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static MPacketQueues GetQueue(MSocket socket)
		{
			// One instance is shared by every socket, made once as calls are synchronized; each call also
			// registers the given socket.
			if(m_Queue == null)
				m_Queue = new MPacketQueues(socket);
			m_Queue.AddSocket(socket);
			return m_Queue;
		}

		private MPacketQueues(MSocket socket)
		{
			
			m_Terminated = false;
			
			m_SocketList = new ArrayList();
			m_SentPacketsBuffer = new ArrayList();
			m_SentQueueNotEmpty = new AutoResetEvent(false);
		}

		//fines packet in the buffer by the given socket and packet id
		private MSentQueueItem this[MSocket socket, long PacketID]	
		{
			get
			{
				foreach(MSentQueueItem item in m_SentPacketsBuffer)
					if(item.PacketID == PacketID && item.Socket == socket)
						return item;
				return null;
			}
		}

		//fins all packets in the buffer with the given socket
		private MSentQueueItem this[MSocket socket]	
		{
			get
			{
				foreach(MSentQueueItem item in m_SentPacketsBuffer)
					if(item.Socket == socket)
						return item;
				return null;
			}
		}

		private void AddSocket(MSocket socket)
		{
		lock(m_SocketList)
		{
			if(m_SocketList.IndexOf(socket) == -1)
			{
				m_SocketList.Add(socket);
				AssociateWithSocket(socket);
				CreateThread();
			}
		}}
		
		private void CreateThread()
		{
			// A thread is started only if none exists or the previous one has stopped.
			if(m_Thread != null 
				&& m_Thread.ThreadState != System.Threading.ThreadState.Stopped)
				 return;
			else if(m_Thread != null)
				this.Dispose();			
			
		lock(this)
		{	
			m_Terminated = false;
			m_Thread = new Thread(new ThreadStart(SentQueueProcess));
			m_Thread.IsBackground = true;
			m_Thread.Name = "Sent queue thread";
			m_Thread.Start();
		}}
		private void RemoveSocket(MSocket socket)
		{
		lock(m_SocketList)
		{
			UnassociateWithSocket(socket);
			DequeueFromSentQueue(socket);
			m_SocketList.Remove(socket);	
			// Removing the last socket stops the thread and empties the buffer.
			if(m_SocketList.Count == 0)
				this.Dispose();
		}}

		private void AssociateWithSocket(MSocket socket)
		{
			socket.OnDisposing += new MSocket.SocketActionDlg(socket_OnDisposing);
			socket.OnConnected += new MSocket.SocketActionDlg(socket_OnConnected);
			socket.OnDisconnected += new MSocket.SocketDisconnectionDlg(socket_OnDisconnected);
		}
		private void UnassociateWithSocket(MSocket socket)
		{
			socket.OnDisposing -= new MSocket.SocketActionDlg(socket_OnDisposing);
			socket.OnConnected -= new MSocket.SocketActionDlg(socket_OnConnected);
			socket.OnDisconnected -= new MSocket.SocketDisconnectionDlg(socket_OnDisconnected);
		}
		#region queue method

		private void UnsafeEnqueueToSentQueue(MSentQueueItem NewItem)
		{
			// Packets for a socket whose SocketID is -1 are never queued.
			if(NewItem.Socket.SocketID == -1)
				return;

			// The time since the head was last counted down is taken from it first, so the new item's
			// due time counts from now.
			if(m_SentPacketsBuffer.Count > 0)
				((MSentQueueItem)m_SentPacketsBuffer[0]).TimeDelta -= (int)(DateTime.Now - m_Charged).TotalMilliseconds;
			m_Charged = DateTime.Now;

			int DeltaTime = 0;
			int Index = 0;
			int m = 0;
			for(; m < m_SentPacketsBuffer.Count; m++)
			{
				MSentQueueItem item = (MSentQueueItem)m_SentPacketsBuffer[m];
				DeltaTime += item.TimeDelta;
				// The buffer is a delta list: each item's TimeDelta is measured from the item
				// before it, so the running sum is that item's absolute due time. With deltas
				// 100,150 (due at 100 and 250), a new TimeOut of 180 stops at index 1, leaving
				// DeltaTime at 100.
				if(NewItem.TimeOut < DeltaTime)
				{
					DeltaTime -= item.TimeDelta;
					break;
				}
				Index = m + 1;
			}

			// The item now following the new one keeps its absolute due time by giving up the new
			// item's share: 150 - (180 - 100) = 70, so the deltas become 100,80,70.
			if(m_SentPacketsBuffer.Count > 0 && Index != m_SentPacketsBuffer.Count)
			{
				MSentQueueItem item = (MSentQueueItem)m_SentPacketsBuffer[Index];
				item.TimeDelta -= (NewItem.TimeOut - DeltaTime);
			}
			NewItem.TimeDelta = NewItem.TimeOut - DeltaTime;
			m_SentPacketsBuffer.Insert(Index , NewItem);
		}

		private void DequeueFromSentQueue(MSocket socket)
		{
		lock(m_SentPacketsBuffer)
		{
			MSentQueueItem item; 
			while((item = this[socket])!= null)
			{
				int index = m_SentPacketsBuffer.IndexOf(item);
				UnsafeDequeueFromSentQueue(index);
			}
		}}
		
		private void UnsafeDequeueFromSentQueue(int index)
		{
			MSentQueueItem item = (MSentQueueItem)m_SentPacketsBuffer[index];			
			// The removed delta is added to the next item so every later item keeps its absolute
			// due time.
			if(index + 1 < m_SentPacketsBuffer.Count)
				((MSentQueueItem)m_SentPacketsBuffer[index + 1]).TimeDelta += item.TimeDelta;
			m_SentPacketsBuffer.RemoveAt(index);
		}

		private void DequeueFromSentQueue(int index)
		{
		lock(m_SentPacketsBuffer)
		{
			UnsafeDequeueFromSentQueue(index);
		}}
		#endregion queue method
		#region thread	
	    /// <summary>
	    /// dequeues packets from SentPacketsBuffer - removes the packets that
	    /// have the sent success or increments the retry count before to sending the packet
	    /// </summary>
	    private void SentQueueProcess()
	    {
			while(!m_Terminated)
			{
				int WaitForMsec = m_ThreadInterval;
				// With an empty buffer the thread blocks until EnqueueToSentQueue or Dispose calls
				// Set.
				if(m_SentPacketsBuffer.Count == 0)
				{
					//wait until a new packet is enqueued
					m_SentQueueNotEmpty.WaitOne();
					if(m_Terminated)
						break;
				}
				else
				{
					lock(m_SentPacketsBuffer)
					{
						if(m_SentPacketsBuffer.Count > 0)
						{
							MSentQueueItem item = (MSentQueueItem)m_SentPacketsBuffer[0];
							WaitForMsec = Math.Max(item.TimeDelta, 0);
						}
					}
					//wait
					m_SentQueueNotEmpty.WaitOne(WaitForMsec , true);
					if(m_Terminated)
						break;
				}

				lock(m_SentPacketsBuffer)
				{
					if(m_SentPacketsBuffer.Count == 0)
						continue;

					// The real time since the head was last counted down is charged against it,
					// whether the wait was cut short by a Set or not, the sleep below included.
					int DeltaTime = (int)(DateTime.Now - m_Charged).TotalMilliseconds;
					m_Charged = DateTime.Now;
					while(DeltaTime >= 0 && m_SentPacketsBuffer.Count > 0)
					{
						MSentQueueItem item = (MSentQueueItem)m_SentPacketsBuffer[0];
						// Items of sockets with SocketID -1 are dropped without raising a notice.
						if(item.Socket.SocketID  == -1)
						{
							UnsafeDequeueFromSentQueue(0);
							continue;
						}
						
						// If the head is not yet due, only the elapsed time is taken from it, and
						// the loop ends.
						if(item.TimeDelta > DeltaTime)
						{
							item.TimeDelta -= DeltaTime;
							DeltaTime = - 1;
							break;
						}
						
						// The due item is removed, reported and then inserted again with its full
						// TimeOut, so it fires again until it is acknowledged or its socket is
						// removed.
						m_SentPacketsBuffer.RemoveAt(0);
						item.TimedOut();
						// The last argument is TimeoutCounter times TimeOut; with a TimeOut of 500
						// and a counter of 3 it is 1500.
						PacketTimeOut(item.Socket , item.Packet , item.TimeoutCounter * item.TimeOut);
						DeltaTime -= item.TimeDelta;
						UnsafeEnqueueToSentQueue(item);
					}
				}
				Thread.Sleep(m_ThreadInterval);
			}	
	    }
		#endregion threads
		#region public metods	
		/// <summary>
		/// enqueues a packet to the sent queue
		/// </summary>
		/// <param name="Socket">socket that packet should be send </param>
		/// <param name="Packet">packet object that messange will be sent to</param>
		/// <param name="TimeOut">time in milliseconds untill next retry or timeout</param>
		public void EnqueueToSentQueue(MSocket Socket, MPacket Packet, int TimeOut)
		{
			if(Socket.SocketID == -1)
				return;
			
		lock(m_SentPacketsBuffer)
		{
			// A packet already queued for the same socket and PacketID is not added a second time.
			if(this[Socket , Packet.PacketID] != null)
				return; // duplicate packet
			
			this.UnsafeEnqueueToSentQueue(new MSentQueueItem(Socket , Packet , 0 , TimeOut));
		}
			// Set is called after the lock is released and wakes the thread so it can recompute
			// its wait from the new head.
			m_SentQueueNotEmpty.Set();
		}

		/// <summary>
		/// dequeues a packet from sent queue - happens when packet is ACK
		/// </summary>
		/// <param name="PacketID">packet id to dequeue</param>
		public void DequeueFromSentQueue(MSocket socket , long PacketID)
		{
			// A PacketID of 0 is ignored.
			if(PacketID == 0)
				return;
			MSentQueueItem item = null;
		lock(this.m_SentPacketsBuffer)
		{		
			item = this[socket , PacketID];
		}
			if(item != null)
			lock(this.m_SentPacketsBuffer)
			{
				int index = this.m_SentPacketsBuffer.IndexOf(item);
				if(index >= 0)
					this.UnsafeDequeueFromSentQueue(index);
			}
		}
		#endregion public methods

		#region overrides
		/// <summary>returns the class name</summary>
		public override string ToString()
		{
			return "MPacketQueues";
		}
		
		/// <summary>Dispose method - stops the SentQueueProcess thread from running</summary>
		public void Dispose()
		{
		lock(this)
		{	
			m_Terminated = true;
			// Set wakes a thread blocked in WaitOne so it can see m_Terminated before Join waits
			// for it.
			m_SentQueueNotEmpty.Set();
			if(m_Thread != null)
				m_Thread.Join();
		lock(m_SentPacketsBuffer)
		{
			m_SentPacketsBuffer.Clear();
		}
			
			m_Thread = null;
		}
		}
		#endregion overrides

		#region event methods
		private void socket_OnConnected(MSocket sender)
		{	
			this.AddSocket(sender);
		}

		private void socket_OnDisconnected(MSocket sender, string Reason)
		{
			this.RemoveSocket(sender);
		}

		private void socket_OnDisposing(MSocket sender)
		{
			this.RemoveSocket(sender);
		}
		#endregion event methods
	}
}
