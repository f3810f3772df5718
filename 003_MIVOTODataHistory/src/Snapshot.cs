using System;
using System.Globalization;
using MIVOTO.Core.Data;

namespace MIVOTO.Data.History
{
	/// <summary>
	/// One history capture of the connected controller: the capture details go into the core
	/// data, then the strategy reads every section of the controller's compatibility file.
	/// </summary>
	public class Snapshot : ISnapshot
	{
		private readonly IEMPCommunication _comm;
		private readonly IHistoryDataStrategy _strategy;
		private readonly ICompatibilityFileHelper _compatHelper;
		private readonly string _deviceName;
		private readonly string _user;
		private readonly string _location;
		private readonly string _notes;
		private DateTime _capturedOn;

		public Snapshot(IEMPCommunication comm, IHistoryDataStrategy strategy, string vehicleId, string site, string version, string odometer,
			ICompatibilityFileHelper compatHelper, string deviceName, string user, string location, string notes)
		{
			_comm = comm;
			_strategy = strategy;
			VehicleId = vehicleId;
			Site = site;
			ServiceToolVerion = version;
			Odometer = odometer;
			_compatHelper = compatHelper;
			_deviceName = deviceName;
			_user = user;
			_location = location;
			_notes = notes;
		}

		public SnapshotData SnapshotData { get; private set; }
		public string Site { get; }
		public string VehicleId { get; }
		public string Odometer { get; }
		public string ServiceToolVerion { get; }
		public ControllerInformationObject ControllerInfo { get; set; }
		public bool AllDataReadOk { get; set; }

		public SnapshotData ExecuteSnapshot(IProgress<string> progress)
		{
			progress?.Report("Reading History...");
			_capturedOn = DateTime.UtcNow;
			ControllerInfo = _comm.ControllerInfo;
			if (ControllerInfo.CompatibilityFile == null)
			{
				ControllerInfo.CompatibilityFile = _compatHelper.FindCompatibilityFile(ControllerInfo.CompatibilityNumber);
			}

			SnapshotData = new SnapshotData { Id = Guid.NewGuid().ToString() };
			Add("UniversalTime", _capturedOn.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), CoreItemCategory.CaptureInfo);
			Add("Site", Site, CoreItemCategory.CaptureInfo);
			Add("User", _user, CoreItemCategory.CaptureInfo);
			Add("Location", _location, CoreItemCategory.CaptureInfo);
			Add("DeviceName", _deviceName, CoreItemCategory.CaptureInfo);
			Add("ServiceToolVersion", ServiceToolVerion, CoreItemCategory.CaptureInfo);
			Add("VehicleId", VehicleId, CoreItemCategory.VehicleInfo);
			Add("Odometer", Odometer, CoreItemCategory.VehicleInfo);
			Add("Notes", _notes, CoreItemCategory.VehicleInfo);
			Add("CompatibilityNumber", ControllerInfo.CompatibilityNumber, CoreItemCategory.ControllerInfo);
			Add("CalibrationBy", "", CoreItemCategory.ControllerInfo);
			Add("CalibrationPC", "", CoreItemCategory.ControllerInfo);
			Add("CalibrationDate", "", CoreItemCategory.ControllerInfo);
			Add("Hours", "", CoreItemCategory.OperationalInfo);
			Add("PowerCycles", "", CoreItemCategory.OperationalInfo);
			Add("ReverseCycles", "", CoreItemCategory.OperationalInfo);
			Add("NumOfNvmSaves", "", CoreItemCategory.OperationalInfo);

			AllDataReadOk = false;
			_strategy.SetSnapshot(this).SetComm(_comm).ExecuteSnapshot(SnapshotData, ControllerInfo.CompatibilityFile.Sections);
			AllDataReadOk = true;
			return SnapshotData;
		}

		/// <summary>
		/// Vehicle id and capture time, e.g. "VIN123_20240105103000.xml".
		/// </summary>
		public string GetFileName()
		{
			return $"{VehicleId}_{_capturedOn:yyyyMMddHHmmss}.xml";
		}

		private void Add(string name, string value, CoreItemCategory category)
		{
			SnapshotData.CoreData.Items.Add(new CoreItem { Name = name, Value = value ?? "", Category = category });
		}
	}
}
