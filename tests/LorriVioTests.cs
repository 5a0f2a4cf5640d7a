using System;
using System.Net;
using System.Threading;
using LorriVio;
using Xunit;

namespace SolvoTra.Tests
{
	public class LorriVioTests
	{
		[Fact]
		public void PacketReadsTypedValuesBackInOrderAndRefusesTheWrongType()
		{
			MPacket packet = new MPacket();
			packet.Write(7);
			packet.Write("text");
			packet.Write(2.5);
			packet.Write(new byte[] { 1, 2, 3 });
			MPacket received = new MPacket(packet.ToArray(true), true, 1);

			Assert.Equal(7, received.ReadInt());
			Assert.Throws<ArgumentException>(() => received.ReadInt());
			Assert.Equal("text", received.ReadString());
			Assert.Equal(2.5, received.ReadDouble());
			Assert.Throws<ArgumentException>(() => received.Read(typeof(byte), 2));
			Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])received.Read(typeof(byte), 3));
		}

		[Fact]
		public void AcceptedAndConnectedSocketsExchangeAPacketEachWay()
		{
			MServer server = new MServer(IPAddress.Loopback, 17601);
			MSocket accepted = null;
			string atServer = null, atClient = null;
			ManualResetEvent serverGot = new ManualResetEvent(false), clientGot = new ManualResetEvent(false);
			server.OnNewClientConnected += (s, socket) =>
			{
				accepted = socket;
				socket.OnReceived += (sock, p) => { atServer = p.ReadString(); serverGot.Set(); };
			};
			server.Activate();
			MSocket client = new MSocket();
			client.OnReceived += (sock, p) => { atClient = p.ReadString(); clientGot.Set(); };
			try
			{
				Assert.True(client.Connect(IPAddress.Loopback, 17601));
				MPacket hello = new MPacket();
				hello.Write("from client");
				client.SendPacket(hello);
				Assert.True(serverGot.WaitOne(10000));
				Assert.Equal("from client", atServer);

				MPacket reply = new MPacket();
				reply.Write("from server");
				accepted.SendPacket(reply);
				Assert.True(clientGot.WaitOne(10000));
				Assert.Equal("from server", atClient);
			}
			finally
			{
				client.Disconnect("test over");
				server.Deactivate();
			}
		}
	}
}
