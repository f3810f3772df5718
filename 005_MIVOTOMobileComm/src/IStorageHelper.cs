using System.Collections.Generic;
using MIVOTO.Mobile.Comm.Data;
using MIVOTO.Tools.Dashboard;
using MIVOTO.Tools.Diagnostics.Model;

namespace MIVOTO.Mobile.Comm {
	/// <summary>
	/// Keeps the history download form's last entries.
	/// </summary>
	public interface IHistoryFormData {
		HistoryDataDialogInfo GetHistoryDataFormData();
	}

	/// <summary>
	/// The app's storage: history files and their metadata, the form data, and the bundled
	/// diagnostic catalogues and dashboards.
	/// </summary>
	public interface IStorageHelper : IHistoryFormData {
		string SaveHistoryToInternalStorage<T>(object obj, string fileName, bool isJson = false);
		List<HistoryDataMeta> GetHistoryMetadataFiles();
		void DeleteHistoryFile(HistoryDataMeta metaItem);
		void DeleteAllHistoryFiles();
		void SetHistoryDataFormData(HistoryDataDialogInfo info);
		CPDiagInfos GetCPInfoFile(string cpFileName, string defaultFileName);
		Dashboard GetDashboard(string dashboardId);
	}
}
