/*
 * Reports an invalid part number using only a message and an optional inner exception, with no
 * extra state.
 */
using System;

namespace MIVOTO.Core
{
	[Serializable()]
	public class MIVOTOPartNumberException : Exception
	{
		public MIVOTOPartNumberException() { }
		public MIVOTOPartNumberException(string message) : base(message) { }
		public MIVOTOPartNumberException(string message, Exception inner) : base(message, inner) { }
	}
}
