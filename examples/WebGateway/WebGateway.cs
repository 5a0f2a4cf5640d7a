// Example: the part of a web chat gateway (a program not in this repository) that drives WebNetSupport, its
// connection to the server's service port 17582. It connects, logs in its service session, adds a web user (a
// guest), joins that user into the Lobby, sends a message for them, waits until a message from another user (a
// desktop client) arrives in the Lobby's WebChatRoom, removes the web user and disconnects.
//
// Start: mono WebGateway.exe SERVICENAME PASSWORD [SERVER]      (SERVER: default 127.0.0.1)

using System;
using System.Drawing;
using System.Threading;
using SolvoTra.Network;
using SolvoTra.Network.Modules;
using SolvoTra.Protocol;

namespace SolvoTra.Examples
{
	public class WebGateway
	{
		const int Timeout = 30000;

		static int Main(string[] args)
		{
			WebNetSupport net = new WebNetSupport();
			ManualResetEvent connected = new ManualResetEvent(false), rooms = new ManualResetEvent(false), failed = new ManualResetEvent(false);
			net.OnConnected += s => connected.Set();
			net.OnDisconnected += (s, reason) => { Console.WriteLine("Disconnected: " + reason); failed.Set(); };
			net.OnError += (s, error) => { Console.WriteLine(error); failed.Set(); };
			net.ChatMod.OnChatRoomList += (m, id, list) => rooms.Set();

			net.Connect(args.Length > 2 ? args[2] : "127.0.0.1");
			if (WaitHandle.WaitAny(new WaitHandle[] { connected, failed }, Timeout) != 0)
				return 1;
			// on a successful login WebNetSupport asks for the room list, which the web users' joins need
			net.AuthMod.ServiceLogin(0, args[0], args[1]);
			if (WaitHandle.WaitAny(new WaitHandle[] { rooms, failed }, Timeout) != 0 || !net.LoggedIn)
				return 1;
			Console.WriteLine("Service logged in");

			ulong user = net.AuthMod.SyncAddServiceUser(0, User.ServiceUserTypes.TempWebUser, "127.0.0.1", Timeout);
			if (user == 0 || net.ChatMod.SyncJoin(user, "Lobby", "", Timeout) != Communication.JoinResult.Joined)
				return 1;
			WebChatRoom lobby = net.GetWebChatRoom(Array.Find(net.ChatMod.ChatRooms, r => r.Name == "Lobby").RoomID);
			string name = Array.Find(lobby.Users, u => u.OnlineUserID == user).Username;
			Console.WriteLine(name + " joined the Lobby with " + lobby.Users.Length + " user(s)");
			lobby.SendMessage(user, new ChatMessage(null, null, new ChatMessagePart("Hello from the web", Color.Black)));

			Console.WriteLine("Waiting for a message from another user in the Lobby...");
			// the room's history came with the join: only a message after it counts
			int history = lobby.Messages.Length;
			for (int seen = 0; ; Thread.Sleep(200))
			{
				ChatMessage[] messages = lobby.Messages;
				for (; seen < messages.Length; seen++)
					Console.WriteLine((messages[seen].CreatingUser != null ? messages[seen].CreatingUser.Username : "*") + ": " + messages[seen]);
				if (Array.FindIndex(messages, history, m => m.CreatingUser != null && m.CreatingUser.Username != name) >= 0 || failed.WaitOne(0))
					break;
			}

			bool removed = net.AuthMod.SyncRemoveServiceUser(0, user, Timeout);
			Console.WriteLine(removed ? name + " removed" : "Removing " + name + " failed");
			net.Disconnect("Gateway closed");
			return removed ? 0 : 1;
		}
	}
}
