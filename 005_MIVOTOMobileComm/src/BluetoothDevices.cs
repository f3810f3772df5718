/*
 * Records for adapter discovery with read-only properties: DiscoveredDevice holds a name, an
 * availability flag and an address, and DLAInfo groups a display text, the discovered list, one
 * chosen device and its API.
 */
using System.Collections.Generic;
using System.Linq;

using MIVOTO.Mobile.Comm.RP1210;

namespace MIVOTO.Mobile.Comm {
	public class DLAInfo {
		public DLAInfo(string text, List<DiscoveredDevice> dlas, DiscoveredDevice dla, IRp1210Api api) {
			Text = text;
			DLAs = dlas;
			DiscoveredDevice = dla;
			Api = api;
		}

		public string Text { get; private set; }
		public List<DiscoveredDevice> DLAs { get; private set; }
		public DiscoveredDevice DiscoveredDevice { get; private set; }
		public IRp1210Api Api { get; private set; }
	}

	public class DiscoveredDevice {
		public DiscoveredDevice(string name, bool available, string address) {
			Name = name;
			Available = available;
			Address = address;
		}

		public string Name { get; private set; }
		public bool Available { get; private set; }
		public string Address { get; private set; }
		/// <summary>
		/// An address containing a dot counts as wireless and any other non-empty address as
		/// Bluetooth; a null or empty address is neither.
		/// </summary>
		public bool IsBluetooth => !string.IsNullOrEmpty(Address) && !Address.Contains(".");
		public bool IsWireless => !string.IsNullOrEmpty(Address) && Address.Contains(".");
	}
}
