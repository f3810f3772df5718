/*
 * Wraps a data-link failure with a reason code so callers can switch on Failure instead of parsing
 * the message; the code is fixed at construction and read through a get-only property.
 */
using System;
using System.Runtime.Serialization;

namespace MIVOTO.Core
{
	[Serializable()]
	public class MIVOTODataLinkException : Exception
	{
		[Serializable]
		public enum ExceptionReason
		{
			CannotFindCompatibility,
			CompatibilityDirectoryDoesNotExist,
			OpenDLA,
			CloseDLA,
			CannotFindDLA,
			MissingData,
			CalibrationFailure,
			IncompatableCalibration,
			ProtocolNotSupported,
			CannotFindFile,
			General,
			HardwareNotResponding,
			ComPortNotFound,
			AccessLevel,
			FactoryAccessRequired,
			ControllerSerialNumber,
			CommunicationError,
			RequestedFailed,
			DataWriteFailure,
			AddressInUse,
		}

		/// <summary>
		/// Readonly, so only the constructors can set it.
		/// </summary>
		readonly ExceptionReason excReason;
		public ExceptionReason Failure
		{
			get
			{
				return excReason;
			}
		}

		/// <summary>
		/// Leaves the reason at the enum default, the first member CannotFindCompatibility.
		/// </summary>
		public MIVOTODataLinkException() { }
		public MIVOTODataLinkException(string message, ExceptionReason reason) : base(message) { this.excReason = reason; }
		public MIVOTODataLinkException(string message, ExceptionReason reason, Exception inner) : base(message, inner) { this.excReason = reason; }
		protected MIVOTODataLinkException(
		  SerializationInfo info,
		  StreamingContext ctxt) : base(info, ctxt) { }
	}
}
