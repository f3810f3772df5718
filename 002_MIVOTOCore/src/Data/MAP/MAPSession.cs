/*
 * Mutable state for one MAP read or write exchange, built by MAPUtilities: the command, the target
 * pointer, the data and the outcome.
 */
using System;

namespace MIVOTO.Core.Data.MAP
{
    public class MAPSession
    {
        public MAPState State { get; set; }
        public MAPStatus Status { get; set; }
        public MAPCommand Command { get; set; }

        public uint PointerObject { get; set; }
        public byte PointerExtSpace { get; set; }
        public UInt16 SeedKey { get; set; }

        public uint DataLength { get; set; }
        public byte[] Data { get; set; }

        public bool IsSpacialAddress { get; set; }
        public CompatibilitySection CompatibilitySection { get; set; }
        public uint PageSize { get; set; }

        public string ErrorInformation { get; set; }
        public MAPError Error { get; set; }
        /// <summary>
        /// A new session starts with ErrorUnknown status and no specific error; every other
        /// property keeps its type's default.
        /// </summary>
        public MAPSession()
        {
            Status = MAPStatus.ErrorUnknown;

            Error = MAPError.NoError;
        }
    }
}
