/*
 * Runs timers on one background thread: each queued item stores the milliseconds left after the
 * item ahead of it, so only the head's delta has to be counted down. Enqueue and Dequeue change
 * the ArrayList under lock(m_ItemsQueue), and Enqueue sets m_QueueNotEmpty. ProcessQueue waits on
 * that event for the head's delta, charges the real time elapsed since m_Time against the head,
 * and fires each item whose delta is used up, optionally reinserting it with its full timeout. The
 * worker starts in the constructor and is stopped and joined by Dispose.
 */
using System.Collections;
using System.Threading;
using System;
using System.Diagnostics;

/// <summary>
/// Delta queue (queue which items are linked by their time delta)
/// </summary>
namespace SolvoTra.Protocol
{
	public class DeltaQueueItem<ItemType>
	{
		#region Variables
		private ItemType m_Item;
		/// <summary>
		/// Milliseconds after the preceding item falls due, or after m_Time for the head; summing
		/// deltas up to an item gives its remaining time.
		/// </summary>
		private int m_TimeDelta;
		/// <summary>
		/// Full period in milliseconds, used to place the item and again on each reinsertion.
		/// </summary>
		private int m_TimeOut;
		private int m_TimeoutCounter;
		private bool m_ReinsertOnTimeOut;
		#endregion

		#region Event decleration

		public delegate void DeltaQueueItemActionDlg(DeltaQueueItem<ItemType> sender);
		public event DeltaQueueItemActionDlg OnItemTimedOut;

		protected void ItemTimedOut()
		{
			if (OnItemTimedOut != null)
			{
				OnItemTimedOut(this);
			}
		}
		#endregion

		public DeltaQueueItem(ItemType p_Item, int p_Timeout, bool p_ReinsertOnTimeOut)
		{
			m_TimeoutCounter	= 0;
			m_TimeDelta = 0;
			m_TimeOut = p_Timeout;
			m_Item = p_Item;
			m_ReinsertOnTimeOut = p_ReinsertOnTimeOut;
		}
		/// <summary>
		/// Called by the worker after removal; the counter goes up before OnItemTimedOut is raised,
		/// so handlers see the new count.
		/// </summary>
		public void TimedOut()
		{
			m_TimeoutCounter++;
			ItemTimedOut();
		}

		public ItemType Item
		{
			get	{return m_Item;}
		}
		public int TimeDelta
		{
			get	{ return m_TimeDelta;}
			set	{ m_TimeDelta = value;}
		}
		public int TimeOut
		{
			get { return m_TimeOut;	}
		}
		public int TimeoutCounter
		{
			get { return m_TimeoutCounter; }
		}
		public bool ReinsertOnTimeOut
		{
			get	{return m_ReinsertOnTimeOut;}
		}
	}//Delta Queue Item

	public class DeltaQueue<ItemType>
	{
		#region Variables
		private bool m_Terminated;
		private Thread m_Thread;
		private AutoResetEvent m_QueueNotEmpty;
		/// <summary>
		/// Kept sorted by due time and changed only while locked on itself.
		/// </summary>
		private ArrayList m_ItemsQueue;
		// when the head's delta was last counted down, by the worker or by Enqueue
		private DateTime m_Time;
		#endregion

		#region Event Decleration
		public delegate void QueueDlg(DeltaQueue<ItemType> sender, DeltaQueueItem<ItemType> Item, int ItemTimeDelta);
		public event QueueDlg OnItemTimeOut;
		/// <summary>
		/// Handler exceptions are caught and written to debug output, so a failing subscriber does
		/// not end the worker loop.
		/// </summary>
		protected void ItemTimeOut(DeltaQueueItem<ItemType> Item, int ItemTimeDelta)
		{
			try
			{
				if (OnItemTimeOut != null)
				{
					OnItemTimeOut(this, Item, ItemTimeDelta);
				}
			}
			catch (Exception exc)
			{
				Debug.WriteLine(this + ", Exception -  " + exc.Message);
			}
		}

		#endregion

		public DeltaQueue()
		{
			m_Terminated = false;
			m_ItemsQueue = new ArrayList();
			m_QueueNotEmpty = new AutoResetEvent(false);

			CreateThread();
		}

		/// <summary>
		/// Linear search by Item.Equals; Enqueue uses it to reject a second entry for an equal
		/// item, and callers hold the list lock.
		/// </summary>
		private DeltaQueueItem<ItemType> this[ItemType Item]
		{
			get
			{
				foreach(DeltaQueueItem<ItemType> NextItem in m_ItemsQueue)
				{
					if(NextItem.Item.Equals(Item))
						return NextItem;
				}
				return null;
			}
		}
		/// <summary>
		/// Returns at once while a worker exists and is not Stopped; a stopped one is cleaned up
		/// through Dispose before a new thread is made.
		/// </summary>
		private void CreateThread()
		{
			if(m_Thread != null)
			{
				if(m_Thread.ThreadState != System.Threading.ThreadState.Stopped)
					return;
				else
					Dispose();
			}

			lock(this)
			{
				m_Terminated = false;
				m_Thread = new Thread(new ThreadStart(ProcessQueue));
				m_Thread.IsBackground = true;
				m_Thread.Name = "Delta Queue thread";
				m_Thread.Start();
			}
		}
		private void ProcessQueue()
		{
			while(!m_Terminated)
			{
				if (m_ItemsQueue.Count == 0)
				{
					// Blocks until Enqueue or Dispose sets the event; Dispose wakes the thread
					// this way, hence the flag check.
					m_QueueNotEmpty.WaitOne();
					if (m_Terminated)
						break;
				}

				// dtime stays -1, an infinite wait, if the list was emptied before the lock, so
				// the wait below ends only on the next Set.
				int dtime = -1, total_dtime = 0;

				lock(m_ItemsQueue)
				{
					if(m_ItemsQueue.Count > 0)
					{
						DeltaQueueItem<ItemType> item = (DeltaQueueItem<ItemType>)m_ItemsQueue[0];
						dtime = item.TimeDelta >= 0 ? item.TimeDelta : 0;
					}
				}

				// Woken early or not, the real time elapsed since the head was last counted down is
				// used; Enqueue counts it down too before it places a new item.
				m_QueueNotEmpty.WaitOne(dtime, true);

				if(m_Terminated)
					break;

				lock(m_ItemsQueue)
				{
					if(m_ItemsQueue.Count == 0)
						continue;
					total_dtime = (int)(DateTime.Now - m_Time).TotalMilliseconds;
					m_Time = DateTime.Now;

					// Example: deltas [100, 20, 30] with 125 ms elapsed fire the first two (125 -
					// 100 - 20 leaves 5) and leave the third with 25, then total_dtime is set to
					// -1 to stop. Handlers run on this thread with the lock held; Monitor locks
					// are reentrant, so they can call Enqueue or Dequeue.
					while((total_dtime >= 0)  &&  (m_ItemsQueue.Count > 0))
					{
						DeltaQueueItem<ItemType> head = (DeltaQueueItem<ItemType>)m_ItemsQueue[0];
						if(head.TimeDelta <= total_dtime)
						{
							m_ItemsQueue.RemoveAt(0);
							head.TimedOut();
							ItemTimeOut(head, head.TimeoutCounter* head.TimeOut);
							total_dtime -= head.TimeDelta;

							// The item is placed again by its full TimeOut, so it keeps firing
							// once per period until it is dequeued.
							if(head.ReinsertOnTimeOut)
								UnsafeEnqueue(head);
						}
						else
						{
							head.TimeDelta -= total_dtime;
							total_dtime = -1;
						}
					}//while total_dtime
				}

			}//while(!m_Terminated)
		}//ProcessQueue
		/// <summary>
		/// Walks the list summing deltas until the new timeout falls before an item's due time,
		/// stores the remainder as the new delta and subtracts it from the successor so later due
		/// times stay unchanged. Example: deltas [100, 50] and TimeOut 120 stop at index 1 with sum
		/// 100, giving delta 20, successor 30 and list [100, 20, 30]. Equal due times go after
		/// existing items.
		/// </summary>
		private void UnsafeEnqueue(DeltaQueueItem<ItemType> NewItem)
		{		//Must be called within a lock(m_ItemsQueue) {  } block
			int deltaSum = 0;
			int index = 0;

			for(int i=0; i < m_ItemsQueue.Count; i++)
			{
				DeltaQueueItem<ItemType> item = (DeltaQueueItem<ItemType>) m_ItemsQueue[i];

				if(NewItem.TimeOut < deltaSum + item.TimeDelta)
					break;

				deltaSum += item.TimeDelta;
				index = i + 1;
			}
		
			NewItem.TimeDelta = NewItem.TimeOut - deltaSum;
			if(m_ItemsQueue.Count > 0)
			{
				if(index != m_ItemsQueue.Count)
				{
					DeltaQueueItem<ItemType> successor = (DeltaQueueItem<ItemType>) m_ItemsQueue[index];
					successor.TimeDelta -= NewItem.TimeDelta;
				}
			}
			m_ItemsQueue.Insert(index, NewItem);
		}
		/// <summary>
		/// Adds the removed delta to the successor so every later item keeps its due time, e.g.
		/// removing 20 from [100, 20, 30] gives [100, 50].
		/// </summary>
		private void UnsafeDequeue(int Index)
		{		//Must be called within a lock(m_ItemsQueue) { } block
			DeltaQueueItem<ItemType> item = (DeltaQueueItem<ItemType>) m_ItemsQueue[Index];

			if(Index < m_ItemsQueue.Count - 1)
			{
				((DeltaQueueItem<ItemType>) m_ItemsQueue[Index+1]).TimeDelta += item.TimeDelta;
			}

			m_ItemsQueue.RemoveAt(Index);
		}
		private void Dequeue(int Index)
		{
			lock(m_ItemsQueue) {	UnsafeDequeue(Index);  }
		}
		/// <summary>
		/// Does nothing when an equal Item is already queued; the Set wakes the worker so it
		/// recomputes its wait for a possibly new head.
		/// </summary>
		public void Enqueue(DeltaQueueItem<ItemType> NewItem)
		{
			lock(m_ItemsQueue)
			{
				if(this[NewItem.Item] != null)
					return;

				// the time the worker has waited so far is taken from the head first, so that the new
				// item's delta counts from now
				if(m_ItemsQueue.Count > 0)
					((DeltaQueueItem<ItemType>)m_ItemsQueue[0]).TimeDelta -= (int)(DateTime.Now - m_Time).TotalMilliseconds;
				m_Time = DateTime.Now;
				UnsafeEnqueue(NewItem);
			}
			m_QueueNotEmpty.Set();
		}
		public void Dequeue(ItemType Item)
		{
			DeltaQueueItem<ItemType> NextItem;
			int index;

			// looked up under the lock: the worker thread removes and reinserts items meanwhile
			lock(m_ItemsQueue) {	NextItem = this[Item];  }

			if(NextItem != null)
			{
				lock(m_ItemsQueue)
				{
					// Looked up again because the worker may have removed the item between the two
					// locks; a missing item is ignored.
					index = m_ItemsQueue.IndexOf(NextItem);
					if(index >= 0)
						UnsafeDequeue(index);
				}
			}
		}
		/// <summary>
		/// Sets the flag and the event so the worker leaves its wait, joins it, then empties the
		/// list.
		/// </summary>
		public void Dispose()
		{
			lock(this)
			{
				m_Terminated = true;
				m_QueueNotEmpty.Set();
				if (m_Thread != null)
				{
					m_Thread.Join();
				}
				lock (m_ItemsQueue)
				{
					m_ItemsQueue.Clear();
				}
				m_Thread = null;
			}
		}
	}//DeltaQueue


}//namespace
