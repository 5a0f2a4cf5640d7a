/*
 * Declares the contract a module's host must provide: writing and reading a packet's ulong
 * identifier, sending packets, recognising the local user, choosing handler types, and raising
 * packet-handling events.
 */
using LorriVio;
using SolvoTra.Protocol;
using SolvoTra.SignalGenerator;
using SolvoTra.Settings;

namespace SolvoTra.Network.Modules
{
    public interface ModuleOwner
    {
        void AddIdentifier(MPacket packet, ulong Identifier);
        ulong ReadIdentifier(MPacket packet);
        void SendPacket(MPacket packet);
        bool IsMe(ulong OnlineUserID);
        GenericModule.PacketHandlerType GetPacketHandlerType(ulong Identifier);
        event GenericModule.HandlePacketDelegate OnHandlePacket;
    }
}
