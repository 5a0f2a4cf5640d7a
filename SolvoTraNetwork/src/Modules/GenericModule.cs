using System;
using LorriVio;

namespace SolvoTra.Network.Modules
{
	/// <summary>
	/// Base of the protocol modules. Every packet a module sends starts with its ModuleID; of the
	/// packets its owner receives, a module handles only those that carry its ModuleID, as a user
	/// or a service packet according to the owner's handler type for the packet's identifier.
	/// </summary>
	public abstract class GenericModule : IDisposable
	{
		public enum PacketHandlerType
		{
			User,
			Service
		}

		public delegate void HandlePacketDelegate(MSocket socket, MPacket packet, int PacketID);
		public delegate void GenericModuleError(GenericModule sender, ulong Identifier, string SourceName, string ErrorMessage);

		public event GenericModuleError OnError;

		private ModuleOwner m_Owner;
		private int m_ModuleID;

		protected GenericModule(ModuleOwner owner, int ModuleID)
		{
			m_Owner = owner;
			m_ModuleID = ModuleID;

			m_Owner.OnHandlePacket += new HandlePacketDelegate(HandlePacket);
		}

		protected ModuleOwner Owner
		{
			get { return m_Owner; }
		}

		/// <summary>
		/// A new packet holding only the ModuleID, which the owners read first (as an int).
		/// </summary>
		protected MPacket GeneratePacket()
		{
			MPacket packet = new MPacket();
			packet.Write(m_ModuleID);
			return packet;
		}

		/// <summary>
		/// The owner has already read the module ID (PacketID); the identifier follows it.
		/// </summary>
		private void HandlePacket(MSocket socket, MPacket packet, int PacketID)
		{
			if (PacketID != m_ModuleID)
				return;

			ulong Identifier = m_Owner.ReadIdentifier(packet);

			if (m_Owner.GetPacketHandlerType(Identifier) == PacketHandlerType.Service)
				HandleServicePacket(Identifier, packet);
			else
				HandleUserPacket(Identifier, packet);
		}

		protected abstract void HandleUserPacket(ulong Identifier, MPacket packet);
		protected abstract void HandleServicePacket(ulong Identifier, MPacket packet);

		protected void Error(ulong Identifier, string SourceName, string ErrorMessage)
		{
			if (OnError != null)
				OnError(this, Identifier, SourceName, ErrorMessage);
		}

		/// <summary>
		/// Stops receiving the owner's packets.
		/// </summary>
		public void Dispose()
		{
			m_Owner.OnHandlePacket -= new HandlePacketDelegate(HandlePacket);
		}
	}
}
