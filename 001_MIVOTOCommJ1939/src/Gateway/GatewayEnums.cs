/*
 * Defines the command codes carried in a gateway message, the reasons the gateway gives when it
 * rejects a request, and named session stages.
 */
namespace MIVOTO.Comm.J1939.Gateway
{
    public enum GatewayCommand
    {
        Unknown = 0,
        /// <summary>
        /// Sent back together with a GatewayReason; PriorRequestPending makes the gateway layer
        /// resend its last message.
        /// </summary>
        InvalidCommand = 1,
        Status = 2,
        Unlocked = 3,
        /// <summary>
        /// Seed, Key and Unlocked replies are passed upward as the gateway message itself.
        /// </summary>
        Seed = 4,
        Key = 5,
        SecurityConflict = 6,
        Request = 7,
        Response = 8,
        NoResponse = 9,
        Send = 10,
        Complete = 11,
        TopologyRequest = 12,
        TopologyResponse = 13,
        EnterLinProgramMode = 14,
        SetLinBaudRate = 15,
        CommandAccepted = 16
    }

    public enum GatewayReason
    {
        Unknown = 0,
        InvalidKey = 1,
        NotAKeyCommand = 2,
        InvalidCommandByte = 3,
        NumberOfBytesMismatch = 4,
        RequestExceedsBufferSize = 5,
        InvalidDatalinkRequested = 6,
        InvalidComponentAddressRequested = 7,
        PriorRequestPending = 8
    }

    public enum GatewayState
    {
        Start = 0,
        OriginalReadWrite = 1,
        Seed = 2,
        Key = 3,
        Unlocked = 4,
        Done = 5,
    }
}
