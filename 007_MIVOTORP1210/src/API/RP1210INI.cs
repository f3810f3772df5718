/*
 * Discovers installed RP1210 adapters by reading Windows ini files in the SystemRoot folder
 * through the Win32 GetPrivateProfileString call. GetRP1210VendorList reads the comma-separated
 * vendor names from RP121032.ini. ParseVendorIni opens each vendor's own ini and builds its
 * devices and protocols through ParseDevice and ParseProtocol. A vendor whose parsing throws is
 * replaced by a placeholder marked as malformed. GetJ1939Information then flattens that tree into
 * one entry per vendor, J1939 protocol and listed device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace MIVOTO.RP1210.API
{
    public class RP1210INI
    {
        public static IEnumerable<RP1210IniInfoType> GetAllInformation()
        {
            // get the list from the ini file
            var vendorsList = GetRP1210VendorList();

            // The Select is lazy, so the vendor ini files are read only when the result is
            // enumerated, and again on every further enumeration.
            return vendorsList.Select(n => ParseVendorIni(n));
        }

        public static IEnumerable<RP1210J1939Info> GetJ1939Information()
        {
            var rp1210Info = GetAllInformation();

            // Keeps protocols whose ProtocolString contains "J1939" as a case-sensitive substring;
            // a malformed vendor has an empty Protocols list and adds nothing here.
            var procList =
                rp1210Info.SelectMany(n => n.Protocols, (n, m) => new {n, m})
                    .Where(m => m.m.ProtocolString.Contains("J1939"))
                    .Select(m => new
                    {
                        m.n.Name,
                        m.n.DllIniName,
                        m.m.Devices,
                        m.n.J1939FormatsSupported,
                        Speed = m.m.Speed,
                        RP1210Version = m.n.RP1210Version
                    });

            // Expands each J1939 protocol by the devices listed in its own section, e.g. a
            // protocol naming devices 1 and 2 gives two entries; ToList fixes these objects so the
            // loop below edits the same ones that are returned.
            var pl =
                procList.SelectMany(
                    n => n.Devices,
                    (n, p) => new RP1210J1939Info()
                    {
                        DLLName = n.DllIniName,
                        DLAName = n.Name,
                        DeviceInfo = p,
                        BaudRates = n.Speed,
                        J1939FormatsSupported = n.J1939FormatsSupported,
                        RP1210Version = n.RP1210Version
                    }).ToList();

            foreach (var item in pl)
            {
                item.PrettyString = item.DLAName + " " + item.DeviceInfo.DeviceName + " " +
                                    item.DeviceInfo.DeviceID;
            }

            return pl;
        }

        /// <summary>
        /// Win32 call from kernel32, which ties this class to Windows.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def,
            StringBuilder retVal, int size, string filepath);

        /// <summary>
        ///     Reads the list of installed RP1210 vendors from the ini file
        /// </summary>
        /// <returns>List of RP1210 dlls that are installed locally</returns>
        private static IEnumerable<string> GetRP1210VendorList()
        {
            var windowsFolder = Environment.GetEnvironmentVariable("SystemRoot");

            // Debug.Assert only checks in debug builds.
            Debug.Assert(windowsFolder != null, "windowsFolder != null");
            // A missing section or key yields an empty string, which gives no vendors.
            var vendorsString = IniReadValue("RP1210Support", "APIImplementations",
                Path.Combine(windowsFolder, "RP121032.ini"), "");

            // Drops empty and whitespace-only entries but does not trim the rest, e.g. "A,,B"
            // gives A and B while "A, B" gives A and " B".
            return vendorsString.Split(',').Where(x => !string.IsNullOrEmpty(x) && !string.IsNullOrWhiteSpace(x));
        }

        private static RP1210IniInfoType ParseVendorIni(string dllIniName)
        {
            var rp1210Info = new RP1210IniInfoType();
            var windowsFolder = Environment.GetEnvironmentVariable("SystemRoot");

            try
            {
                // Without SystemRoot the object is returned with only its defaults: null names,
                // zero timestamp weight and empty lists.
                if (windowsFolder != null)
                {
                    var iniPath = Path.Combine(windowsFolder, dllIniName + ".ini");
                    rp1210Info.DllIniName = dllIniName;
                    rp1210Info.Name = IniReadValue("VendorInformation", "Name", iniPath);
                    rp1210Info.MessageString = IniReadValue("VendorInformation", "MessageString", iniPath);
                    rp1210Info.ErrorString = IniReadValue("VendorInformation", "ErrorString", iniPath);
                    // A missing or unparsable TimestampWeight becomes 1000.
                    rp1210Info.SetTimeStampWeight(IniReadValue("VendorInformation", "TimestampWeight", iniPath));
                    rp1210Info.RP1210Version = IniReadValue("VendorInformation", "RP1210", iniPath);
                    rp1210Info.J1939FormatsSupported = IniReadValue("VendorInformation", "J1939FormatsSupported",
                        iniPath);

                    // get the device sections if any
                    var deviceList =
                        IniReadValue("VendorInformation", "Devices", iniPath).Split(',').Select(x => x.Trim())
                            .ToList();
                    // A missing Devices key splits into one empty entry, so ParseDevice reads
                    // section "DeviceInformation"; if that has no numeric DeviceID,
                    // Convert.ToInt16 throws and the whole vendor becomes malformed.
                    var devices = deviceList.Select(n => ParseDevice(iniPath, n)).ToList();

                    // get the protocols if any
                    var protList =
                        IniReadValue("VendorInformation", "Protocols", iniPath).Split(',').Select(x => x.Trim())
                            .ToList();

                    // Protocols and their devices are parsed right away too, so their failures land
                    // in the catch below.
                    var protocols =
                        protList.Select(n => ParseProtocol(iniPath, n)).ToList();

                    rp1210Info.Devices = devices;
                    rp1210Info.Protocols = protocols;
                }
            }
            catch (Exception)
            {
                // Any exception discards everything read so far; the placeholder keeps the dll
                // name only inside Name, with DllIniName null and empty device and protocol lists.
                return new RP1210IniInfoType {Name = dllIniName + " is malformed."};
            }

            return rp1210Info;
        }

        private static RP1210IniInfoDevice ParseDevice(string iniPath, string deviceNumber)
        {
            var devInfo = new RP1210IniInfoDevice();

            // Section names are the prefix plus the listed number, e.g. "2" gives
            // DeviceInformation2.
            var device = "DeviceInformation" + deviceNumber;

            // A missing or non-numeric DeviceID, or one outside the short range, throws here and
            // is caught in ParseVendorIni.
            devInfo.DeviceID = Convert.ToInt16(IniReadValue(device, "DeviceID", iniPath));
            devInfo.DeviceDescription = IniReadValue(device, "DeviceDescription", iniPath);
            devInfo.DeviceName = IniReadValue(device, "DeviceName", iniPath);
            // Channel counts default to 1 when the key is absent.
            devInfo.MultiCANChannels = Convert.ToInt16(IniReadValue(device, "MultiCANChannels", iniPath, "1"));
            devInfo.MultiJ1939Channels = Convert.ToInt16(IniReadValue(device, "MultiJ1939Channels", iniPath, "1"));

            return devInfo;
        }

        private static RP1210IniInfoProtocol ParseProtocol(string iniPath, string protocolNumber)
        {
            var protInfo = new RP1210IniInfoProtocol();

            var protocol = "ProtocolInformation" + protocolNumber;

            protInfo.ProtocolDescription = IniReadValue(protocol, "ProtocolDescription", iniPath);
            protInfo.ProtocolString = IniReadValue(protocol, "ProtocolString", iniPath);


            // get the devices that are allowed per this particular protocol
            var deviceList =
                IniReadValue(protocol, "Devices", iniPath).Split(',').Select(x => x.Trim()).ToList();

            // Protocol devices are parsed afresh from the same device sections, so they are
            // separate objects from the vendor-level Devices.
            var devices =
                deviceList.Select(n => ParseDevice(iniPath, n)).ToList();

            protInfo.Devices = devices;

            var protocolSpeed = IniReadValue(protocol, "ProtocolSpeed", iniPath);

            // With no ProtocolSpeed, Speed stays null, and so do the BaudRates later copied from
            // it.
            if (!string.IsNullOrEmpty(protocolSpeed))
            {
                var speedList =
                    protocolSpeed.Split(',').Select(x => x.Trim()).ToList();

                protInfo.Speed = speedList.ToList();
            }

            return protInfo;
        }

        /// <summary>
        ///     function to read of the ini file directly
        /// </summary>
        private static string IniReadValue(string section, string key, string path, string defaultValue = "")
        {
            // GetPrivateProfileString cuts off values longer than 254 characters to fit this
            // buffer.
            var retVal = new StringBuilder(255);
            GetPrivateProfileString(section, key, defaultValue, retVal, 255, path);
            return retVal.ToString();
        }
    }
}
