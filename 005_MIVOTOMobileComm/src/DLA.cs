using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MIVOTO.Mobile.Comm.RP1210;

namespace MIVOTO.Mobile.Comm {
	/// <summary>
	/// Finds the data link adapters of one driver. The devices are those its RP1210 INI file in
	/// the driver data path names ([DeviceInformationN] DeviceID, DeviceName); a device is
	/// available when the driver accepts a connection to it. Blocking: run it off the UI thread.
	/// </summary>
	public class DLA {
		/// <summary>
		/// Driver of each adapter card, in the order the adapter chooser lists them.
		/// </summary>
		private static readonly string[] Drivers = { "NBLR32", "NULN2R32", "CIMR32", "CIL7R32" };

		private readonly IRp1210Api _api;

		public DLA(IRp1210Api api) {
			_api = api;
		}

		public DLAInfo FindDevices(string option) {
			var driver = Drivers[int.Parse(option)];
			_api.SetImplementation(driver);

			var devices = new List<DiscoveredDevice>();
			var iniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), driver + ".ini");
			string id = null, name = null;
			foreach(var line in (File.Exists(iniPath) ? File.ReadAllLines(iniPath) : new string[0]).Select(x => x.Trim()).Append("[")) {
				if(line.StartsWith("[")) {
					if(id != null && name != null) {
						devices.Add(new DiscoveredDevice(name, IsAnswering(short.Parse(id)), id));
					}
					id = name = null;
				} else if(line.StartsWith("DeviceID=", StringComparison.OrdinalIgnoreCase)) {
					id = line.Substring(9);
				} else if(line.StartsWith("DeviceName=", StringComparison.OrdinalIgnoreCase)) {
					name = line.Substring(11);
				}
			}

			return new DLAInfo(driver, devices, null, _api);
		}

		public DLAInfo GetApi(string adapterKey, string dlaName) {
			var found = FindDevices(adapterKey);
			return new DLAInfo(found.Text, found.DLAs, found.DLAs.FirstOrDefault(x => x.Name == dlaName), _api);
		}

		private bool IsAnswering(short deviceId) {
			var clientId = _api.ClientConnect(0, deviceId, "J1939", 0, 0, 0);
			if(clientId < 0 || clientId > 127) {
				return false;
			}
			_api.ClientDisconnect(clientId);
			return true;
		}
	}
}
