/*
 * Reports a failed firmware reflash through a message and an optional inner exception alone, with
 * no reason code.
 */
using System;

namespace MIVOTO.Core
{
	[Serializable()]
	public class MIVOTOReflashException : Exception
	{
		public MIVOTOReflashException() { }
		public MIVOTOReflashException(string message) : base(message) { }
		public MIVOTOReflashException(string message, Exception inner) : base(message, inner) { }
	}
}
