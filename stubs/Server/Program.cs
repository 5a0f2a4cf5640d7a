// Stand-in for the SolvoTra server, which is not part of the code and cannot be had here.
// A plain console program (net48, run under Mono) that the client's NetSupport connects to on port 17581.
// It is built on the project's own LorriVio MServer/MSocket and references the same Protocol assemblies as
// the client, because type names travel on the wire. State (accounts, rooms, ...) is kept in memory only.
// It was written from the client's callers: each module file answers the requests of one client module
// with the replies that module's handlers read (../../../shared/notes/protocol.md §2-4).
// It serves a web chat gateway's WebNetSupport on port 17582 too (WebGateway.cs).
//
// Start: mono SolvoTraServer.exe [-version V] [-user NAME:PASSWORD[:EMAIL]]...
//   -version  the version the stand-in answers with (default Versions.CurrentVersion: "up to date")
//   -user     an account that exists from the start (repeatable)

using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using LorriVio;
using SolvoTra.Protocol;

namespace SolvoTra.Stubs.Server
{
	public class Program
	{
		static void Main(string[] args)
		{
			Server server = new Server();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "-version":
						server.Version = args[i + 1];
						break;
					case "-user":
						string[] parts = args[i + 1].Split(':');
						server.AddAccount(parts[0], parts[1], parts.Length > 2 ? parts[2] : "");
						break;
				}
			}
			server.Start(IPAddress.Loopback, SolvoTra.Protocol.Protocol.DefaultPort);
			Thread.Sleep(Timeout.Infinite);
		}
	}

	/// <summary>
	/// One connection. OnlineUserID and Account are set by a successful login.
	/// </summary>
	public class Client
	{
		public readonly MSocket Socket;
		public Account Account;
		public ulong OnlineUserID;

		public Client(MSocket socket)
		{
			Socket = socket;
		}

		public bool LoggedIn
		{
			get { return Account != null; }
		}

		/// <summary>A fresh copy: the client reads the exact type UserInfo.</summary>
		public UserInfo Info
		{
			get { return new UserInfo(OnlineUserID, Account.Data); }
		}

		/// <summary>A fresh copy: the client reads the exact type UserData.</summary>
		public UserData Data
		{
			get { return new UserData(Account.Data); }
		}

		public override string ToString()
		{
			return LoggedIn ? Account.Username + "#" + OnlineUserID : "connection " + Socket.SocketID;
		}
	}

	/// <summary>
	/// Base of the stand-in's modules: one per Protocol module, found by the ModuleID each packet starts with.
	/// </summary>
	public abstract class Module
	{
		protected readonly Server Server;

		protected Module(Server server)
		{
			Server = server;
		}

		public abstract int ModuleID { get; }

		/// <summary>The module's Error message type, sent for a request before login.</summary>
		protected abstract object ErrorType { get; }

		protected virtual bool NeedsLogin
		{
			get { return true; }
		}

		public void Receive(Client c, object type, MPacket packet)
		{
			if (NeedsLogin && !c.LoggedIn)
				Send(c, ErrorType, "Not logged in");
			else
				Handle(c, type, packet);
		}

		/// <summary>type is the message enum read after the ModuleID; packet is positioned after it.</summary>
		protected abstract void Handle(Client c, object type, MPacket packet);

		public virtual void LoggedIn(Client c) { }

		public virtual void Disconnected(Client c) { }

		/// <summary>Each argument is written as its own object. An array argument must be wrapped: new object[] { array }.</summary>
		protected void Send(Client c, object type, params object[] args)
		{
			Server.Send(c, ModuleID, type, args);
		}

		protected void SendToAll(object type, params object[] args)
		{
			foreach (Client c in Server.Clients)
				if (c.LoggedIn)
					Server.Send(c, ModuleID, type, args);
		}
	}

	/// <summary>
	/// The listener, the connections and the modules. Every packet, disconnection and delayed action runs
	/// under a lock on this object, so the modules need no locking of their own.
	/// </summary>
	public class Server
	{
		public string Version = Versions.CurrentVersion;
		public readonly List<Client> Clients = new List<Client>();
		public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		public readonly List<Module> Modules = new List<Module>();

		private MServer m_Listener;
		private readonly List<Timer> m_Timers = new List<Timer>();
		private ulong m_LastOnlineUserID;
		private bool m_Stopped;
		/// <summary>Port 17582, for a web chat gateway (WebGateway.cs).</summary>
		public WebGateway Gateway;

		public Server()
		{
			Modules.Add(new VersionsModule(this));
			Modules.Add(new UsersModule(this));
			Modules.Add(new CommunicationModule(this));
			Modules.Add(new SharedSessionsModule(this));
			Modules.Add(new SessionsDatabaseModule(this));
			Modules.Add(new LogsModule(this));
		}

		public void Start(IPAddress address, int port)
		{
			m_Listener = new MServer(address, port);
			m_Listener.OnNewClientConnected += new MServer.NewClientConnectedDlg(m_Listener_OnNewClientConnected);
			m_Listener.Activate();
			Log("SolvoTra server stand-in " + Version + " listening on " + address + ":" + port);
			Gateway = new WebGateway(this, address, SolvoTra.Protocol.Protocol.DefaultServicesPort);
		}

		public void Stop()
		{
			lock (this)
			{
				m_Stopped = true;
				m_Listener.Deactivate();
				Gateway.Stop();
				foreach (Timer t in m_Timers)
					t.Dispose();
				m_Timers.Clear();
				foreach (Client c in Clients.ToArray())
					c.Socket.Disconnect("Server stopped");
			}
		}

		public void AddAccount(string Username, string Password, string EMail)
		{
			lock (this)
			{
				Accounts[Username] = new Account(Username, Password, EMail);
			}
		}

		public ulong NewOnlineUserID()
		{
			return ++m_LastOnlineUserID;
		}

		public void Send(Client c, int moduleID, object type, object[] args)
		{
			if (Gateway.Forward(c, moduleID, type, args))
				return;
			MPacket packet = new MPacket();
			packet.Write(moduleID);
			packet.Write(type);
			foreach (object arg in args)
				packet.Write(arg);
			c.Socket.SendPacket(packet);
		}

		/// <summary>Runs action after ms milliseconds, under the server's lock, unless the server stopped.</summary>
		public void Later(int ms, Action action)
		{
			Timer timer = null;
			timer = new Timer(delegate
			{
				lock (this)
				{
					m_Timers.Remove(timer);
					if (!m_Stopped)
						action();
				}
			}, null, ms, Timeout.Infinite);
			m_Timers.Add(timer);
		}

		public void Log(string text)
		{
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
		}

		private void m_Listener_OnNewClientConnected(MServer sender, MSocket socket)
		{
			lock (this)
			{
				Clients.Add(new Client(socket));
			}
			socket.OnReceived += new MSocket.ReceivedEventDlg(socket_OnReceived);
			socket.OnDisconnected += new MSocket.SocketDisconnectionDlg(socket_OnDisconnected);
			Log("Connected: " + socket.RemoteEndPoint);
		}

		private void socket_OnReceived(MSocket sender, MPacket packet)
		{
			lock (this)
			{
				Client c = Clients.Find(x => x.Socket == sender);
				if (c == null)
					return;
				Handle(c, packet);
			}
		}

		private void Handle(Client c, MPacket packet)
		{
			int moduleID = -1;
			object type = null;
			try
			{
				moduleID = packet.ReadInt();
				type = packet.Read();
				Module module = Modules.Find(x => x.ModuleID == moduleID);
				if (module == null)
					Log(c + ": no module " + moduleID + " for " + type);
				else
					module.Receive(c, type, packet);
			}
			catch (Exception e)
			{
				Log(c + ": module " + moduleID + ", " + type + ": " + e);
			}
		}

		private void socket_OnDisconnected(MSocket sender, string Reason)
		{
			lock (this)
			{
				Client c = Clients.Find(x => x.Socket == sender);
				if (c == null)
					return;
				Clients.Remove(c);
				Log(c + " disconnected: " + Reason);
				foreach (Module module in Modules)
					module.Disconnected(c);
			}
		}
	}
}
