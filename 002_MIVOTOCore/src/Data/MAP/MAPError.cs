/*
 * Lists error codes grouped by magnitude. Single-byte general and processing codes come first,
 * then addressing and data errors at 0x100, security errors at 0x1000, and abort and timing errors
 * at 0x10000. The top of the 24-bit range holds Reserved, NoErrorIndicated and three codes just
 * below them, while NACK sits one past that range. No two members share a value.
 */
namespace MIVOTO.Core.Data.MAP {
    public enum MAPError {
        NoError = 0x00,
        ErrorNotItentified = 0x01,
        CurrentlyProcessingForSomeoneElse = 0x02,

        /// <summary>
        /// Each code in this block is 0x10 plus the matching MAPCommand value; for example, Read is
        /// 1, so it gives 0x11.
        /// </summary>
        CurrentlyProcessingEraseRequest = 0x10,
        CurrentlyProcessingReadRequest = 0x11,
        CurrentlyProcessingWriteRequest = 0x12,
        CurrentlyProcessingStatusRequest = 0x13,

        /// <summary>
        /// By the same rule, BootLoad 6 and EdcpGeneration 7 give 0x16 and 0x17, while 0x14 and
        /// 0x15 have no member.
        /// </summary>
        CurrentlyProcessingBootLoadRequest = 0x16,
        CurrentlyProcessingEDCPGenerationRequest = 0x17,

        /// <summary>
        /// 0x1f is the top of the 0x10 block, above every command number.
        /// </summary>
        CurrentlyProcessingUnspecifiedRequestFromThisAddress = 0x1f,

        EDCParameterNotCorrectForDataStream = 0x20,

        RAM_DidNotVerifyOnWrite = 0x21,
        FLASH_DidNotVerifyOnWrite = 0x22,
        PROM_DidNotVerifyOnWrite = 0x23,

        InternalFailurePreventingRequest = 0x24,

        AddressingOrDataGeneralError = 0x100,


        AddressingError_AddressNotOnAValidBoundary = 0x101,

        AddressingError_LengthNoValidForMemoryStructureAndOperation = 0x102,

        AddressingError_RequireMemoryExceededAvailableMemory = 0x103,

        AddressingError_RequestedOperationRequiresPriorEraseOfDataMemory = 0x104,

        AddressingError_RequestedOperationRequiresPriorEraseOfProgramMemory = 0x105,

        AddressingError_RequestedOperationRequiresPriorExecutionTransferAndEraseOfProgramMemory = 0x106,

        AddressingError_RequestedAddressForBootLoaderExecutionTransferIsNotWithinExecutableMemory = 0x107,

        AddressingError_RequestedAddressForBootLoaderExecutionTransferIsNotOnValidBoundary = 0x108,


        DataError_DataDoesNotConformToExpectedOrAllowedValueRanges = 0x109,

        DataError_NAMEDoesNotConformToExpectedValue = 0x10A,


        /// <summary>
        /// Security errors start at 0x1000, with the general code first and specific ones counting
        /// up.
        /// </summary>
        SecurityError_General = 0x1000,

        SecurityError_InvalidPasswork = 0x1001,

        SecurityError_InvalidUserLevel = 0x1002,

        SecurityError_InvalidKeySeed = 0x1003,

        SecurityError_NotInDiagnosticMode = 0x1004,

        SecurityError_NotInEngineeringOrDevelopmentMode = 0x1005,

        SecurityError_EngineRunning = 0x1006,

        SecurityError_VehicleNotInParkOrOtherwiseNotStationary = 0x1007,


        /// <summary>
        /// Abort, retry and timing codes start at 0x10000.
        /// </summary>
        AbortFromExternalToNormalSoftwareProcess = 0x10000,

        TooManyRetries = 0x10001,

        NoResponseInTimeAlowed = 0x10002,

        TransportOfDataNotInitiatedWithinTheTimeAllowed = 0x10003,

        TransportOfDataNotCompletedWithinTheTimeAllowed = 0x10004,

        Reserved = 0xFFFFFE,
        NoErrorIndicated = 0xFFFFFF,

        /// <summary>
        /// Manufacturer busy codes, placed below Reserved in the 24-bit range.
        /// </summary>
        DeviceLocked = 0xFFFF00,
        DeviceAlreadyLock = 0xFFFF01,
        UnlockedPRoceedOnCheckSumDFail = 0xFFFF02,

        /// <summary>
        /// Never on the wire: stands for a received code that no member defines.
        /// </summary>
        NACK = 0x1000000,
    }
}
