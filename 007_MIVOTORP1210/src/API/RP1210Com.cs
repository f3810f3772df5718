using MIVOTO.Core;
using MIVOTO.Core.Data.J1939;

namespace MIVOTO.RP1210.API
{
    /// <summary>
    /// Value goes to the driver as the change-mode argument of the baud-rate command.
    /// </summary>
    public enum Rp1210BaudChangeMode
    {
        /// <summary>
        /// Change baud rate right now
        /// </summary>
        ChangeBaudNow = 0,
        /// <summary>
        /// The next message going out will take the baud rate change
        /// </summary>
        MsgFirstChangeBaud = 1
    }

    /// <summary>
    /// Driver codes for each rate, not the rate itself: 250K is sent as 5.
    /// </summary>
    public enum Rp1210Baud
    {
        Baud125K = 4,
        Baud250K = 5,
        Baud500K = 6,
        Baud1000K = 7,
    }


    /// <summary>
    /// RP1210 DLL Return Statuses
    /// </summary>
    public enum RPStatus
    {
        /// <summary>
        /// Only Ok and Error are set by this library; the other values are driver return codes.
        /// </summary>
        Ok = 0,
        Error = 1,

        /// <summary>
        /// The 0xE0 to 0xE3 codes sit above the 128 to 162 range of the other driver codes.
        /// </summary>
        CannotSetBaudRate = 0xE0,
        CannotClaimBroadcastAddress = 0xE1,
        OutOfAddressResources = 0xE2,
        AddressReleaseFailed = 0xE3,

        /// <summary>
        /// No comm connection available
        /// </summary>
        CommDeviceInUse = 230, // 0xE6

        /// <summary>
        /// Command returned a timeout status.
        /// </summary>
        CommandTimedOut = 213,

        /// <summary>
        /// Driver error codes listed by name; the number range runs 128 to 162.
        /// </summary>
        AddressClaimFailed = 146,
        AddressLost = 153,
        AddressNeverClaimed = 157,
        BlockNotAllowed = 155,
        BussOff = 151,
        CannotSetPriority = 147,
        ChangeModeFailed = 150,
        ClientAlreadyConnected = 130,
        ClientAreaFull = 131,
        ClientDisconnected = 148,
        CodeNotFound = 154,
        CommandNotSupported = 143,
        ConnectNotAllowed = 149,
        CouldNotTxAddressClaimed = 152,
        DeviceInUse = 135,
        DllNotInitialized = 128,
        FreeMemory = 132,
        HardwareNotResponding = 142,
        HardwareStatusChange = 162,
        InvalidClientId = 129,
        InvalidCommand = 144,
        InvalidDevice = 134,
        InvalidProtocol = 136,
        MaxFiltersExceeded = 161,
        MaxNotifyExceeded = 160,
        MessageNotSent = 159,
        MessageTooLong = 141,
        MultipleClientsConnected = 156,
        NotEnoughMemory = 133,
        RxQueueCorrupt = 140,
        RxQueueFull = 139,
        TxMessageStatus = 145,
        TxQueueCorrupt = 138,
        TxQueueFull = 137,
        WindowHandleRequired = 158
    }
}
