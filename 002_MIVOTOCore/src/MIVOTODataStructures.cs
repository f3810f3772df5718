namespace MIVOTO.Core
{
    /// <summary>
    /// Function of a controller.
    /// </summary>
    public enum ControllerFunction
    {
        /// <summary>
        /// Values are fixed codes compared against controller data, so they must not be renumbered.
        /// </summary>
        Fan = 58,
        PUMP = 59,
        DiagnosticTool = 129,
        TMC = 137,
        UNKNOWN = 138
    }

    /// <summary>
    /// Used to indicate the format of the addresses for MIVOTO Blockdata and ELink reading commands
    /// </summary>
    public enum DataAddressSize
    {
        /// <summary>
        /// The standard TTL address is 8 bits wide. It should be set to this in general, unless the MAP file contains address larger that 0xFFFF
        /// </summary>
        EightBitAddress = 1, // Default TTL address is 8 bits
        /// <summary>
        /// Should only be set to this size by the MAP parser when there are addresses larger that 0xFFFF in the controller memory
        /// </summary>
        SixteenBitAddress = 2
    }

    /// <summary>
    /// Used to indicate the bitness of the MIVOTO processor's memory being accessed
    /// </summary>
    public enum MIVOTOProcessorType
    {
        /// <summary>
        /// Enum for 16 bit processor type (new processor type)
        /// </summary>
        SixteenBit = 0,

        /// <summary>
        /// Enum for 8 bit processor type (old processor type)
        /// </summary>
        EightBit = 1
    }

    /// <summary>
    /// Defines the Type of Protocol a controller supports.
    /// </summary>
    public enum MIVOTOProtocolType
    {
        #region Deserialized Values

        /// <summary>
        /// Indicates a controller uses the TTL Protocol for Commincation via a traditional LV queue.
        /// </summary>
        MIVOTO_TTL = 0,

        /// <summary>
        /// Indicates a controller uses the J1939 CAN Protocol for Commincation via a traditional LV queue.
        /// </summary>
        J1939_MAP = 1, //Provides a placeholder for J1939 controllers when we get there.

        /// <summary>
        /// Indicates a controller uses the MIVOTO LIN Protocol for Communication via a traditional LV queue.
        /// </summary>
        MIVOTO_LIN = 2,

        /// <summary>
        /// Indicates a System uses the MIVOTO LIN Protocol for Communication for a gateway application.
        /// </summary>
        MIVOTO_LIN_SYSTEM = 3,

        /// <summary>
        /// Indicates a controller uses the TTL Protocol for Communication via the CAN Network over CAN1
        /// </summary>
        MIVOTO_TTL_OVER_CAN = 4,

        /// <summary>
        /// Indicates a controller uses the TTL Protocol for Communication via the onboard OneWire Physical Layer.
        /// </summary>
        MIVOTO_TTL_1_WIRE = 5,

        /// <summary>
        /// Indicates a the existence of a LIN Component behind a Kit-of-Parts Gateway System on the first Channel.
        /// </summary>
        MIVOTO_LIN_COMP_VIA_GATEWAY_CH1 = 6,

        /// <summary>
        /// Indicates a the existence of a LIN Component behind a Kit-of-Parts Gateway System on the Second Channel.
        /// </summary>
        MIVOTO_LIN_COMP_VIA_GATEWAY_CH2 = 7,

        /// <summary>
        /// Indicates a controller uses MIVOTO LIN BLOCK Protocol for Communication via the ELink-Gage Kit using the ELink Physical Layer.
        /// </summary>
        MIVOTO_LIN_BLOCKDATA = 8,

        #endregion

        /// <summary>
        /// Used for deserialization only.  Used as default setting.  Have it be at the end to avoid breaking existing kFiles.
        /// </summary>
        UNKNOWN = 20
    }

    /// <summary>
    /// Common Status types returned for Legacy Traditional Messages over LV.
    /// </summary>
    public enum MIVOTOStatusType
    {
        /// <summary>
        /// Indicates an operation was successful
        /// </summary>
        DataOK = 0,

        /// <summary>
        /// Indicates an operation returned not successful
        /// </summary>
        DataBAD = 1
    }
}
