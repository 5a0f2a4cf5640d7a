using System;
using System.Diagnostics;
using LorriVio;
using SolvoTra.Protocol;

namespace SolvoTra.Network.Modules
{
	/// <summary>
	/// The client side of SolvoTra.Protocol.Versions: sends this program's version and reports
	/// the server's answer, which carries the server's version.
	/// </summary>
	public class VersionsManager : GenericModule
	{
		public delegate void VersionModuleAction(VersionsManager sender, string Version);
		public event VersionModuleAction OnVersionUpToDate;
		public event VersionModuleAction OnWrongVersion;

		public VersionsManager(ModuleOwner owner)
			: base(owner, Versions.ModuleID)
		{ }

		/// <summary>
		/// Identifier first, then the message type, as in the other modules.
		/// </summary>
		protected MPacket GeneratePacket(Versions.UserMessages Type, ulong Identifier)
		{
			MPacket packet = GeneratePacket();
			Owner.AddIdentifier(packet, Identifier);
			packet.Write(Type);
			return packet;
		}

		/// <summary>
		/// Sends Versions.CurrentVersion; the server answers VersionUpToDate or WrongVersion.
		/// </summary>
		public void CheckVersion(ulong Identifier)
		{
			MPacket packet = GeneratePacket(Versions.UserMessages.Version, Identifier);
			packet.Write(Versions.CurrentVersion);
			Owner.SendPacket(packet);
		}

		/// <summary>
		/// Each reply holds a string after its type: the server's version, or the error text.
		/// </summary>
		protected override void HandleUserPacket(ulong Identifier, MPacket packet)
		{
			Versions.UserMessages op;

			try
			{
				op = (Versions.UserMessages)packet.Read(typeof(Versions.UserMessages));
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
				Error(Identifier, "HandleUserPacket", ex.Message);
				return;
			}

			switch (op)
			{
				case Versions.UserMessages.VersionUpToDate:
				case Versions.UserMessages.WrongVersion:
				case Versions.UserMessages.Error:
					string text;
					try
					{
						text = packet.ReadString();
					}
					catch (Exception)
					{
						Error(Identifier, "HandleUserPacket", "Invalid Packet structure.");
						return;
					}

					if (op == Versions.UserMessages.Error)
						Error(Identifier, "HandleError", text);
					else if (op == Versions.UserMessages.WrongVersion)
					{
						if (OnWrongVersion != null)
							OnWrongVersion(this, text);
					}
					else if (OnVersionUpToDate != null)
						OnVersionUpToDate(this, text);
					break;
				default:
					Debug.WriteLine("Invalid Versions Manager Message: " + op);
					Error(Identifier, "HandleUserPacket", "Invalid Versions Manager Message: " + op);
					break;
			}
		}

		/// <summary>
		/// The Versions module has no service messages for a client.
		/// </summary>
		protected override void HandleServicePacket(ulong Identifier, MPacket packet)
		{
		}
	}
}
