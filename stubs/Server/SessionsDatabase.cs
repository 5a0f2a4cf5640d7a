// Server stand-in: the sessions database module (Protocol.SessionsDatabase, ModuleID 4): a tree of
// directories and uploaded sessions in memory. The root has ID -1 (the client recognises it by that ID and
// sends -1 for it); directories and sessions share one ID counter, because the client removes a file from a
// directory by ID whatever its kind. A "Public" directory exists from the start, so a session can be
// uploaded at once (the client uploads only into a directory other than the root). The client builds its
// tree from nested directories and lists a directory's sessions from what it holds, so each Directory
// reply carries the whole subtree.

using System.Collections.Generic;
using LorriVio;
using SolvoTra.Protocol;
using SolvoTra.SignalGenerator;
using Msg = SolvoTra.Protocol.SessionsDatabase.UserMessages;

namespace SolvoTra.Stubs.Server
{
	public class DbDirectory
	{
		public readonly long ID;
		public readonly string Name;
		public DbDirectory Parent;
		public readonly List<DbDirectory> Directories = new List<DbDirectory>();
		public readonly List<DbSession> Sessions = new List<DbSession>();

		public DbDirectory(long ID, string Name, DbDirectory Parent)
		{
			this.ID = ID;
			this.Name = Name;
			this.Parent = Parent;
		}

		public long ParentID
		{
			get { return Parent != null ? Parent.ID : 0; }
		}

		/// <summary>The directory with its whole subtree, as the client reads it.</summary>
		public SDBDirectory Data()
		{
			List<SDBFile> files = new List<SDBFile>();
			foreach (DbDirectory d in Directories)
				files.Add(d.Data());
			foreach (DbSession s in Sessions)
				files.Add(s.File);
			return new SDBDirectory(ID, Name, ParentID, files.ToArray());
		}

		/// <summary>This directory or one below it.</summary>
		public bool Contains(DbDirectory d)
		{
			for (; d != null; d = d.Parent)
				if (d == this)
					return true;
			return false;
		}
	}

	public class DbSession
	{
		public readonly Session Session;
		/// <summary>What the client lists; made again when the session moves, since it names the parent.</summary>
		public SDBSessionFile File;
		public DbDirectory Parent;

		public DbSession(Session Session, SDBSessionFile File, DbDirectory Parent)
		{
			this.Session = Session;
			this.File = File;
			this.Parent = Parent;
		}
	}

	public class SessionsDatabaseModule : Module
	{
		public readonly DbDirectory Root = new DbDirectory(-1, "Root", null);
		private long m_LastID;

		public SessionsDatabaseModule(Server server) : base(server)
		{
			Root.Directories.Add(new DbDirectory(++m_LastID, "Public", Root));
		}

		public override int ModuleID
		{
			get { return SessionsDatabase.ModuleID; }
		}

		protected override object ErrorType
		{
			get { return Msg.Error; }
		}

		protected override void Handle(Client c, object type, MPacket packet)
		{
			Msg msg = type is Msg ? (Msg)type : Msg.MessageUnknown;
			switch (msg)
			{
				case Msg.EnumerateRootDirectory:
					Send(c, Msg.Directory, Root.Data());
					break;
				case Msg.EnumerateDirectory:
				{
					long id = packet.ReadLong();
					DbDirectory d = id <= 0 ? Root : FindDirectory(Root, id);
					if (d == null)
						Send(c, Msg.Error, "No such directory");
					else
						Send(c, Msg.Directory, d.Data());
					break;
				}
				case Msg.CreateDirectory:
				{
					string name = packet.ReadString();
					CreateDirectory(c, name, packet.ReadLong());
					break;
				}
				case Msg.DeleteDirectory:
					DeleteDirectory(c, packet.ReadLong());
					break;
				case Msg.MoveDirectory:
				{
					long id = packet.ReadLong();
					MoveDirectory(c, id, packet.ReadLong());
					break;
				}
				case Msg.UploadSession:
				{
					long parent = packet.ReadLong();
					string description = packet.ReadString();
					Upload(c, parent, description, (Session)packet.Read(typeof(Session)));
					break;
				}
				case Msg.DeleteSession:
				{
					long id = packet.ReadLong();
					DbSession s = FindSession(Root, id);
					if (s == null)
					{
						Send(c, Msg.Error, "No such session");
						break;
					}
					s.Parent.Sessions.Remove(s);
					Server.Log(c + ": deleted session " + s.File.SessionName);
					Send(c, Msg.SessionDeleted, id, s.Parent.ID);
					break;
				}
				case Msg.MoveSession:
				{
					long id = packet.ReadLong();
					MoveSession(c, id, packet.ReadLong());
					break;
				}
				case Msg.DownloadSession:
				case Msg.PlaySession:
				{
					long id = packet.ReadLong();
					DbSession s = FindSession(Root, id);
					if (s == null)
						Send(c, Msg.Error, "No such session");
					else
					{
						Server.Log(c + (msg == Msg.PlaySession ? ": plays " : ": downloads ") + s.File.SessionName);
						Send(c, msg == Msg.PlaySession ? Msg.SessionPlay : Msg.Session, id, s.Session);
					}
					break;
				}
				default:
					Server.Log(c + ": unhandled " + type);
					break;
			}
		}

		private static DbDirectory FindDirectory(DbDirectory d, long id)
		{
			if (d.ID == id)
				return d;
			foreach (DbDirectory sub in d.Directories)
			{
				DbDirectory found = FindDirectory(sub, id);
				if (found != null)
					return found;
			}
			return null;
		}

		private static DbSession FindSession(DbDirectory d, long id)
		{
			DbSession found = d.Sessions.Find(x => x.File.SessionID == id);
			foreach (DbDirectory sub in d.Directories)
				if (found == null)
					found = FindSession(sub, id);
			return found;
		}

		/// <summary>Sessions are kept in directories below the root: the client lists no sessions of the root.</summary>
		private DbDirectory FindSessionDirectory(Client c, long id)
		{
			DbDirectory d = id > 0 ? FindDirectory(Root, id) : null;
			if (d == null)
				Send(c, Msg.Error, "Sessions are kept in a directory below the root");
			return d;
		}

		/// <summary>Parent -1 (or any ID up to 0) is the root.</summary>
		private void CreateDirectory(Client c, string name, long parentID)
		{
			DbDirectory parent = parentID <= 0 ? Root : FindDirectory(Root, parentID);
			if (parent == null)
			{
				Send(c, Msg.Error, "No such directory");
				return;
			}
			DbDirectory d = new DbDirectory(++m_LastID, name, parent);
			parent.Directories.Add(d);
			Server.Log(c + ": created directory " + name + " in " + parent.Name);
			Send(c, Msg.DirectoryCreated, d.ID, parent.ID, name);
		}

		/// <summary>With its subdirectories and sessions.</summary>
		private void DeleteDirectory(Client c, long id)
		{
			DbDirectory d = id > 0 ? FindDirectory(Root, id) : null;
			if (d == null)
			{
				Send(c, Msg.Error, "No such directory");
				return;
			}
			d.Parent.Directories.Remove(d);
			Server.Log(c + ": deleted directory " + d.Name);
			Send(c, Msg.DirectoryDeleted, id);
		}

		private void MoveDirectory(Client c, long id, long newParentID)
		{
			DbDirectory d = id > 0 ? FindDirectory(Root, id) : null;
			DbDirectory parent = newParentID <= 0 ? Root : FindDirectory(Root, newParentID);
			if (d == null || parent == null)
			{
				Send(c, Msg.Error, "No such directory");
				return;
			}
			if (d.Contains(parent))
			{
				Send(c, Msg.Error, "A directory cannot be moved into itself");
				return;
			}
			DbDirectory old = d.Parent;
			old.Directories.Remove(d);
			parent.Directories.Add(d);
			d.Parent = parent;
			Server.Log(c + ": moved directory " + d.Name + " to " + parent.Name);
			Send(c, Msg.DirectoryMoved, id, old.ID, parent.ID);
		}

		/// <summary>Size and hash are those of the session file (Session.Serialize); its length is in seconds.</summary>
		private void Upload(Client c, long parentID, string description, Session session)
		{
			DbDirectory parent = FindSessionDirectory(c, parentID);
			if (parent == null)
				return;
			byte[] data = session.Serialize();
			long id = ++m_LastID;
			SDBSessionFile file = new SDBSessionFile(id, session.Session_Name + ".SmrtStm2", parent.ID, data.Length,
				SolvoTra.Protocol.Protocol.CalcMD5(data), session.Session_Name, description, session.Length,
				c.Account.Username, (long)c.OnlineUserID, System.DateTime.Now);
			parent.Sessions.Add(new DbSession(session, file, parent));
			Server.Log(c + ": uploaded " + session.Session_Name + " to " + parent.Name);
			Send(c, Msg.SessionCreated, id, file);
		}

		private void MoveSession(Client c, long id, long newParentID)
		{
			DbSession s = FindSession(Root, id);
			if (s == null)
			{
				Send(c, Msg.Error, "No such session");
				return;
			}
			DbDirectory parent = FindSessionDirectory(c, newParentID);
			if (parent == null)
				return;
			DbDirectory old = s.Parent;
			SDBSessionFile f = s.File;
			old.Sessions.Remove(s);
			s.File = new SDBSessionFile(f.SessionID, f.Filename, parent.ID, f.FileSize, f.Hash, f.SessionName,
				f.Description, f.SessionLength, f.Uploader, f.UploaderID, f.UploadedDate);
			s.Parent = parent;
			parent.Sessions.Add(s);
			Server.Log(c + ": moved session " + f.SessionName + " to " + parent.Name);
			Send(c, Msg.SessionMoved, id, old.ID, parent.ID);
		}
	}
}
