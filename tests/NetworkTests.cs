using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using LorriVio;
using SolvoTra.Network;
using SolvoTra.Network.Forms;
using SolvoTra.Network.Modules;
using SolvoTra.Protocol;
using SolvoTra.Settings;
using SolvoTra.SignalGenerator;
using Xunit;

namespace SolvoTra.Tests
{
	public class NetworkTests
	{
		// NetSupport with all its modules, its own packet reading and its ModuleOwner members; only
		// the socket is the test's, so it can reach a test port instead of the fixed 17581.
		private class LoopNetSupport : NetSupport, ModuleOwner
		{
			public readonly MSocket Socket = new MSocket();
			public readonly List<string> ModuleErrors = new List<string>();

			public LoopNetSupport() : base(new Configuration(false))
			{
				Socket.OnReceived += (s, p) => HandlePacket(s, p);
				GenericModule[] modules = { AuthMod, ChatMod, SessionMod, VersionMod, SessionsDBModule, LogMod };
				foreach (GenericModule module in modules)
					module.OnError += (m, id, source, text) => { lock (ModuleErrors) ModuleErrors.Add(m.GetType().Name + ": " + text); };
			}

			void ModuleOwner.SendPacket(MPacket packet)
			{
				Socket.SendPacket(packet);
			}
		}

		// The server's side of one connection: every packet received, and a way to answer.
		private class Peer : IDisposable
		{
			private readonly MServer m_Server;
			private MSocket m_Accepted;
			private readonly CountdownEvent m_Connected = new CountdownEvent(2);
			public readonly BlockingCollection<MPacket> Received = new BlockingCollection<MPacket>();
			public readonly LoopNetSupport Client = new LoopNetSupport();

			public Peer(int port)
			{
				m_Server = new MServer(IPAddress.Loopback, port);
				m_Server.OnNewClientConnected += (s, socket) =>
				{
					socket.OnReceived += (sock, p) => Received.Add(p);
					m_Accepted = socket;
					m_Connected.Signal();
				};
				// MSocket resets its packet IDs in OnConnected, so nothing is sent before it
				Client.Socket.OnConnected += s => m_Connected.Signal();
				m_Server.Activate();
				Assert.True(Client.Socket.Connect(IPAddress.Loopback, port));
				Assert.True(m_Connected.Wait(10000));
			}

			public MPacket Next()
			{
				MPacket packet;
				Assert.True(Received.TryTake(out packet, 10000));
				return packet;
			}

			public void Send(params object[] fields)
			{
				MPacket packet = new MPacket();
				foreach (object field in fields)
					packet.Write(field);
				m_Accepted.SendPacket(packet);
			}

			public void Dispose()
			{
				Client.Socket.Disconnect("test over");
				m_Server.Deactivate();
			}
		}

		// A server user: UserData's constructor is protected.
		[Serializable]
		private class ServerUser : UserData
		{
			public ServerUser(string name) { m_Username = name; }
		}

		private static T Wait<T>(ManualResetEvent signal, Func<T> value)
		{
			Assert.True(signal.WaitOne(10000));
			return value();
		}

		[Fact]
		public void ModulePacketsStartWithTheirIdAndALoginReplyReachesOnlyTheUserManager()
		{
			using (Peer peer = new Peer(17621))
			{
				UserInfo loggedIn = null;
				ManualResetEvent got = new ManualResetEvent(false);
				peer.Client.AuthMod.OnLoggedIn += (s, id, user) => { loggedIn = user; got.Set(); };

				peer.Client.AuthMod.Login(0, "alice", "secret");
				MPacket login = peer.Next();
				Assert.Equal(User.ModuleID, login.ReadInt());
				Assert.Equal(User.UserMessages.Login, (User.UserMessages)login.Read(typeof(User.UserMessages)));
				Assert.Equal("alice", login.ReadString());
				Assert.Equal("secret", login.ReadString());

				peer.Send(User.ModuleID, User.UserMessages.LoginResponse, User.LoginResult.Success, new UserInfo(42, new ServerUser("alice")));

				UserInfo user = Wait(got, () => loggedIn);
				Assert.Equal(42ul, user.OnlineUserID);
				Assert.Equal("alice", user.Username);
				Assert.True(peer.Client.LoggedIn);

				// NetSupport answers a login with a Noop from the chat and shared-session modules.
				SortedSet<int> ids = new SortedSet<int> { peer.Next().ReadInt(), peer.Next().ReadInt() };
				Assert.Equal(new[] { Communication.ModuleID, SharedSessions.ModuleID }, ids);
				Assert.Empty(peer.Client.ModuleErrors);
			}
		}

		[Fact]
		public void VersionCheckSendsThisVersionAndEachReplyRaisesItsOwnEvent()
		{
			using (Peer peer = new Peer(17622))
			{
				string upToDate = null, wrong = null;
				ManualResetEvent gotUpToDate = new ManualResetEvent(false), gotWrong = new ManualResetEvent(false);
				peer.Client.VersionMod.OnVersionUpToDate += (s, v) => { upToDate = v; gotUpToDate.Set(); };
				peer.Client.VersionMod.OnWrongVersion += (s, v) => { wrong = v; gotWrong.Set(); };

				peer.Client.VersionMod.CheckVersion(0);
				MPacket check = peer.Next();
				Assert.Equal(Versions.ModuleID, check.ReadInt());
				Assert.Equal(Versions.UserMessages.Version, (Versions.UserMessages)check.Read(typeof(Versions.UserMessages)));
				Assert.Equal(Versions.CurrentVersion, check.ReadString());

				peer.Send(Versions.ModuleID, Versions.UserMessages.WrongVersion, "9.9.9");
				Assert.Equal("9.9.9", Wait(gotWrong, () => wrong));
				Assert.Null(upToDate);

				peer.Send(Versions.ModuleID, Versions.UserMessages.VersionUpToDate, "2.3.3");
				Assert.Equal("2.3.3", Wait(gotUpToDate, () => upToDate));
				Assert.Empty(peer.Client.ModuleErrors);
			}
		}

		[Fact]
		public void TrackChangesComeBackWithTheirComponentAndWireType()
		{
			using (Peer peer = new Peer(17623))
			{
				BlockingCollection<object[]> changes = new BlockingCollection<object[]>();
				peer.Client.SessionMod.OnTrackChanged += (s, id, session, tc, channel, val) => changes.Add(new object[] { tc, channel, val });

				object[][] sent =
				{
					new object[] { TrackComponent.TOffset, 1, 0.25 },
					new object[] { TrackComponent.BaseFrequencyModulation_Pattern, 0, new double[] { 0, 0.5, 1 } },
					new object[] { TrackComponent.SecondaryAmplitudeModulation_Active, 1, true },
				};
				foreach (object[] change in sent)
				{
					peer.Client.SessionMod.SendTrackChange(0, 7, change[2], (TrackComponent)change[0], (int)change[1]);

					// The server relays the change to the session's users as TrackChanged.
					MPacket request = peer.Next();
					Assert.Equal(SharedSessions.ModuleID, request.ReadInt());
					Assert.Equal(SharedSessions.UserMessages.TrackChange, (SharedSessions.UserMessages)request.Read(typeof(SharedSessions.UserMessages)));
					List<object> fields = new List<object> { SharedSessions.ModuleID, SharedSessions.UserMessages.TrackChanged };
					try
					{
						object field;
						while ((field = request.Read()) != null)
							fields.Add(field);
					}
					catch (System.Runtime.Serialization.SerializationException) { }
					peer.Send(fields.ToArray());

					object[] got;
					Assert.True(changes.TryTake(out got, 10000));
					Assert.Equal(change, got);
				}
				Assert.Empty(peer.Client.ModuleErrors);
			}
		}

		private class TestRoom : ChatRoomData
		{
			public TestRoom() : base(1, "Lobby", 0, false) { }
		}

		private class TestSession : SharedSessionData
		{
			public TestSession() : base(1, "Session", 1, "", 1, "bob", "Subject") { }
		}

		[Fact]
		public void NetworkFormsCanBeCreatedAndShown()
		{
			LoopNetSupport net = new LoopNetSupport();
			ArrayList users = new ArrayList { new UserInfo(1, new ServerUser("bob")) };
			Font font = new Font(FontFamily.GenericSansSerif, 9);
			Form[] forms =
			{
				new NetSupportForm(true),
				new ChatRoomForm(new TestRoom(), net.ChatMod, font, Color.Black, users, new ChatMessage[0]),
				new SharedSessionForm(new TestSession(), net.SessionMod, font, Color.Black, users, new ChatMessage[0]),
				new QueryForm("Tracks name", "Track 1"),
				new RegistrationForm(),
				new PasswordForm(),
			};
			foreach (Form form in forms)
			{
				form.Show();
				Application.DoEvents();
				Assert.True(form.Created, form.GetType().Name);
				form.Dispose();
			}
		}
	}
}
