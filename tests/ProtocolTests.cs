using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SolvoTra.Protocol;
using Xunit;

namespace SolvoTra.Tests
{
	public class ProtocolTests
	{
		[Fact]
		public void DeltaQueueTimesItemsOutInOrderAndNotADequeuedOne()
		{
			DeltaQueue<string> queue = new DeltaQueue<string>();
			List<string> timedOut = new List<string>();
			CountdownEvent done = new CountdownEvent(2);
			queue.OnItemTimeOut += (q, item, delta) => { lock (timedOut) timedOut.Add(item.Item); done.Signal(); };
			try
			{
				queue.Enqueue(new DeltaQueueItem<string>("late", 300, false));
				queue.Enqueue(new DeltaQueueItem<string>("early", 100, false));
				queue.Enqueue(new DeltaQueueItem<string>("dropped", 200, false));
				queue.Dequeue("dropped");

				Assert.True(done.Wait(5000));
				Thread.Sleep(300);
				Assert.Equal(new[] { "early", "late" }, timedOut);
			}
			finally
			{
				queue.Dispose();
			}
		}

		[Fact]
		public void DeltaQueueTimesAnItemEnqueuedDuringAWaitFromItsEnqueue()
		{
			DeltaQueue<string> queue = new DeltaQueue<string>();
			Stopwatch watch = new Stopwatch();
			long shortAt = -1;
			ManualResetEvent shortDone = new ManualResetEvent(false);
			queue.OnItemTimeOut += (q, item, delta) => { if(item.Item == "short") { shortAt = watch.ElapsedMilliseconds; shortDone.Set(); } };
			try
			{
				queue.Enqueue(new DeltaQueueItem<string>("long", 1000, false));
				Thread.Sleep(600);
				watch.Start();
				queue.Enqueue(new DeltaQueueItem<string>("short", 300, false));
				Assert.True(shortDone.WaitOne(5000));
				Assert.InRange(shortAt, 250, 700);
			}
			finally
			{
				queue.Dispose();
			}
		}

		[Fact]
		public void DeltaQueueDequeuesWhileItsThreadRequeuesAnItem()
		{
			DeltaQueue<string> queue = new DeltaQueue<string>();
			try
			{
				for(int i = 0; i < 50; i++)
					queue.Enqueue(new DeltaQueueItem<string>("waiting " + i, 60000, false));
				queue.Enqueue(new DeltaQueueItem<string>("ticking", 1, true));
				for(int i = 0; i < 100000; i++)
					queue.Dequeue("absent");
			}
			finally
			{
				queue.Dispose();
			}
		}

		[Fact]
		public void AUserInfoFindsAnEqualOneAsAHashtableKey()
		{
			Hashtable users = new Hashtable();
			users[new UserInfo(7, new UserInfo())] = "seven";
			Assert.Equal("seven", users[new UserInfo(7, new UserInfo())]);
		}
	}
}
