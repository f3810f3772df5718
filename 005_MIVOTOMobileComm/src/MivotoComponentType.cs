using MIVOTO.Core;

namespace MIVOTO.Mobile.Comm {
	/// <summary>
	/// Kinds of component the app works with, by the function code that discovery reports.
	/// </summary>
	public enum MivotoComponentType {
		Controller = ControllerFunction.TMC
	}
}
