// Server stand-in: the Versions module (Protocol.Versions, ModuleID 0). Answers the client's version check
// with the stand-in's own version: VersionUpToDate when it is the client's, WrongVersion otherwise.

using LorriVio;
using SolvoTra.Protocol;

namespace SolvoTra.Stubs.Server
{
	public class VersionsModule : Module
	{
		public VersionsModule(Server server) : base(server) { }

		public override int ModuleID
		{
			get { return Versions.ModuleID; }
		}

		protected override object ErrorType
		{
			get { return Versions.UserMessages.Error; }
		}

		protected override bool NeedsLogin
		{
			get { return false; }
		}

		protected override void Handle(Client c, object type, MPacket packet)
		{
			if (!(type is Versions.UserMessages) || (Versions.UserMessages)type != Versions.UserMessages.Version)
			{
				Server.Log(c + ": unhandled " + type);
				return;
			}
			string version = packet.ReadString();
			Send(c, version == Server.Version ? Versions.UserMessages.VersionUpToDate : Versions.UserMessages.WrongVersion, Server.Version);
			Server.Log(c + ": version " + version);
		}
	}
}
