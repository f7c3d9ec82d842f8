// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
// The enums the game names: message types, delivery methods and statuses.
using System;

namespace Lidgren.Network
{
    public enum NetIncomingMessageType
    {
        Error = 0,
        StatusChanged = 1,
        UnconnectedData = 2,
        ConnectionApproval = 3,
        Data = 4,
        DiscoveryRequest = 5,
        DiscoveryResponse = 6,
        DebugMessage = 7,
        WarningMessage = 8,
        ErrorMessage = 9,
        ConnectionLatencyUpdated = 10,
    }

    public enum NetDeliveryMethod : byte
    {
        Unreliable = 0,
        UnreliableSequenced = 1,
        ReliableUnordered = 2,
        ReliableSequenced = 3,
        ReliableOrdered = 4,
    }

    public enum NetConnectionStatus : byte
    {
        None = 0,
        InitiatedConnect = 1,
        RespondedAwaitingApproval = 2,
        Connected = 3,
        Disconnecting = 4,
        Disconnected = 5,
    }

    public enum NetPeerStatus
    {
        NotRunning = 0,
        Running = 1,
        ShutdownRequested = 2,
    }

    public enum UPnPStatus
    {
        Discovering = 0,
        NotAvailable = 1,
    }
}
