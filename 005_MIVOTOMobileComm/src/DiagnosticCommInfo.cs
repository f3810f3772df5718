/*
 * Latest diagnostics read from a controller: the parsed entries and a software hour count.
 */
using System;

using MIVOTO.Core.Data.Diagnostics;

namespace MIVOTO.Mobile.Comm {
	public class DiagnosticCommInfo {
		public DiagnosticCollection DiagCollection { get; set; } = new DiagnosticCollection();
		public TimeSpan Hours { get; set; }
	}
}
