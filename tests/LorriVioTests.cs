using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using LorriVio;
using Xunit;

// Tests bind fixed local ports and pump WinForms message queues under Mono: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolvoTra.Tests
{
	public class LorriVioTests
	{
		[Fact]
		public void PacketReadsTypedValuesBackInOrderAndRefusesWrongAndForeignTypes()
		{
			MPacket packet = new MPacket();
			packet.Write(7);
			packet.Write("text");
			packet.Write(2.5);
			packet.Write(new byte[] { 1, 2, 3 });
			packet.Write(new Version(1, 0)); // a type no packet carries
			MPacket received = new MPacket(packet.ToArray(true), true, 1);

			Assert.Equal(7, received.ReadInt());
			Assert.Throws<ArgumentException>(() => received.ReadInt());
			Assert.Equal("text", received.ReadString());
			Assert.Equal(2.5, received.ReadDouble());
			Assert.Throws<ArgumentException>(() => received.Read(typeof(byte), 2));
			Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])received.Read(typeof(byte), 3));
			Assert.Throws<SerializationException>(() => received.Read());
		}

		[Fact]
		public void HundredsOfMixedSizePacketsArriveOnceAndInOrderBothWays()
		{
			const int Count = 300;
			int[] sizes = new int[Count];
			Random random = new Random(8);
			for(int i = 0; i < Count; i++)
				sizes[i] = i % 2 == 0 ? random.Next(1, 64) : random.Next(1024, 48 * 1024);
			List<int> atServer = new List<int>(), atClient = new List<int>();
			ManualResetEvent serverDone = new ManualResetEvent(false), clientDone = new ManualResetEvent(false);
			MSocket.ReceivedEventDlg Collect(List<int> got, ManualResetEvent done)
			{
				return (sock, p) =>
				{
					int seq = p.ReadInt();
					int length = ((byte[])p.Read(typeof(byte[]))).Length;
					lock(got)
					{
						got.Add(length == sizes[seq] ? seq : -1);
						if(got.Count == Count)
							done.Set();
					}
				};
			}
			MServer server = new MServer(IPAddress.Loopback, 17611);
			MSocket accepted = null;
			ManualResetEvent acceptedReady = new ManualResetEvent(false), connected = new ManualResetEvent(false);
			server.OnNewClientConnected += (s, socket) =>
			{
				socket.OnReceived += Collect(atServer, serverDone);
				accepted = socket;
				acceptedReady.Set();
			};
			server.Activate();
			Assert.True(server.Active);
			MSocket client = new MSocket();
			client.OnReceived += Collect(atClient, clientDone);
			client.OnConnected += sock => connected.Set();
			try
			{
				Assert.True(client.Connect(IPAddress.Loopback, 17611));
				Assert.True(connected.WaitOne(5000) && acceptedReady.WaitOne(5000));
				for(int i = 0; i < Count; i++)
				{
					byte[] payload = new byte[sizes[i]];
					random.NextBytes(payload);
					foreach(MSocket sender in new MSocket[] { client, accepted })
					{
						MPacket packet = new MPacket();
						packet.Write(i);
						packet.Write(payload);
						sender.SendPacket(packet);
					}
				}
				WaitHandle.WaitAll(new WaitHandle[] { serverDone, clientDone }, 15000);
				int[] expected = new int[Count];
				for(int i = 0; i < Count; i++)
					expected[i] = i;
				lock(atServer)
					Assert.Equal(expected, atServer.ToArray());
				lock(atClient)
					Assert.Equal(expected, atClient.ToArray());
			}
			finally
			{
				client.Disconnect("test over");
				server.Deactivate();
			}
		}

		[Fact]
		public void AnUnacknowledgedPacketIsResentAfterItsTimeoutWhileLaterOnesAreSent()
		{
			Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			listener.Bind(new IPEndPoint(IPAddress.Loopback, 17613));
			listener.Listen(1); // a peer that acknowledges nothing
			MSocket client = new MSocket();
			ManualResetEvent connected = new ManualResetEvent(false), resent = new ManualResetEvent(false);
			Socket peer = null;
			Stopwatch watch = new Stopwatch();
			long resentAt = -1;
			int firstSends = 0;
			client.OnConnected += sock => connected.Set();
			client.OnSending += (sock, p) =>
			{
				if(p.PacketID == 1 && Interlocked.Increment(ref firstSends) == 2)
				{
					resentAt = watch.ElapsedMilliseconds;
					resent.Set();
				}
			};
			try
			{
				client.Connect(IPAddress.Loopback, 17613);
				Assert.True(connected.WaitOne(5000));
				peer = listener.Accept();
				watch.Start();
				for(int i = 0; i < 5; i++)
				{
					MPacket packet = new MPacket();
					packet.Write(i);
					client.SendPacket(packet);
					Thread.Sleep(300);
				}
				Assert.True(resent.WaitOne(5000));
				Assert.InRange(resentAt, 1900, 2500); // the packet timeout is 2 s
			}
			finally
			{
				client.Disconnect("test over");
				peer?.Close();
				listener.Close();
			}
		}

		[Fact]
		public void FrameAfterAReadEndingInsideItsDelimiterIsNotLost()
		{
			MemoryStream frames = new MemoryStream();
			for(int id = 1; id <= 2; id++)
			{
				MPacket packet = new MPacket();
				packet.Write(id);
				byte[] data = packet.ToArray(true);
				frames.Write(new byte[] { 0x55, 0x33 }, 0, 2);
				frames.Write(MSocket.LongToByteArray(id), 0, 8);
				frames.Write(MSocket.IntToByteArray(data.Length), 0, 4);
				frames.Write(data, 0, data.Length);
			}
			byte[] wire = frames.ToArray();
			int second = wire.Length - 2;
			while(wire[second] != 0x55 || wire[second + 1] != 0x33)
				second--;
			List<int> got = new List<int>();
			ManualResetEvent both = new ManualResetEvent(false);
			MServer server = new MServer(IPAddress.Loopback, 17612);
			server.OnNewClientConnected += (s, socket) => socket.OnReceived += (sock, p) =>
			{
				lock(got)
				{
					got.Add(p.ReadInt());
					if(got.Count == 2)
						both.Set();
				}
			};
			server.Activate();
			Socket raw = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				raw.NoDelay = true;
				raw.Connect(IPAddress.Loopback, 17612);
				raw.Send(wire, 0, second + 1, SocketFlags.None); // the first frame and the 0x55 of the next delimiter
				Thread.Sleep(300);
				raw.Send(wire, second + 1, wire.Length - second - 1, SocketFlags.None);
				both.WaitOne(3000);
				lock(got)
					Assert.Equal(new[] { 1, 2 }, got.ToArray());
			}
			finally
			{
				raw.Close();
				server.Deactivate();
			}
		}
	}
}
