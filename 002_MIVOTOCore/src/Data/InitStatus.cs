namespace MIVOTO.Core.Data
{
    /// <summary>
    /// Data structure for the return from an MIVOTO Controller Initialization Call.
    /// </summary>
    public enum InitStatus
    {
        /// <summary>
        /// Indicates an Error opening connection with an MIVOTO device (Maybe a physical layer error).
        /// </summary>
        ConnOpenError = 0,

        /// <summary>
        /// Indicates a failure in communicating with an MIVOTO device.
        /// </summary>
        FailureCommError = 1,

        /// <summary>
        /// Reported when no application is present.
        /// </summary>
        NoAppError = 2,

        /// <summary>
        /// Indicates the Kit Of Parts is protocol is not supported by the PC.
        /// </summary>
        NoProtocolError = 3,

        /// <summary>
        /// Indicates the controller did not respond back with a System Application Response.
        /// </summary>
        NoApplicationResponse = 4,

        /// <summary>
        /// Indicates the MIVOTO Communication has been initialized properly and is ready for communication.
        /// </summary>
        ConnectionOk = 5,

        /// <summary>
        /// Indicates the MIVOTO Connection has no hardware presence.
        /// </summary>
        NoHardwareConnection = 6,

        /// <summary>
        /// Indicates the MIVOTO Connection is not initialized.
        /// </summary>
        NotInitalized = 7,

        /// <summary>
        /// Indicates the MIVOTO Connection is already Open.
        /// </summary>
        AlreadyOpened = 8
    }
}
