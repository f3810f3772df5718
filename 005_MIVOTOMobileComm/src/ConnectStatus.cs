/*
 * Outcome of a connect step: a success flag, user-facing error text, the caught exception and the
 * controllers found.
 */
using System;
using System.Collections.Generic;

using MIVOTO.Core;

namespace MIVOTO.Mobile.Comm {
	public class ConnectStatus {
		public bool IsOk { get; set; }
		public string ErrorText { get; set; }
		public Exception Ex { get; set; }
		public List<MIVOTOComponentInformation> Controllers { get; set; }
    }
}
