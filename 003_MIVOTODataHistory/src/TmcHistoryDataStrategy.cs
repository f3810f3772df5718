using System;
using System.Collections.Generic;
using System.Linq;

using MIVOTO.Core;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.Diagnostics;
using MIVOTO.Core.Data.MAP;

namespace MIVOTO.Data.History
{
	/// <summary>
	/// TMC-class Strategy
	/// </summary>
	public class TmcHistoryDataStrategy : IHistoryDataStrategy
	{
		#region Member Variables
		private readonly Dictionary<string, MIVOTOConvertReturnDictionary> _allData =
			new Dictionary<string, MIVOTOConvertReturnDictionary>();
		private byte[] _nvmLogData;
		private bool _allDataReadOk;
		private ISnapshot _cs;
		private SnapshotData _snapData;
		private IEMPCommunication _comm;
		#endregion

		#region IHistoryDataStrategy Members

		/// <summary>
		/// Sets the primary snapshot into the strategy
		/// </summary>
		/// <param name="shot">Snapshot</param>
		/// <returns>Strategy for method chaining (fluent interface - this)</returns>
		public IHistoryDataStrategy SetSnapshot(ISnapshot shot)
		{
			_cs = shot;
			_snapData = shot.SnapshotData;

			return this;
		}

		/// <summary>
		/// Set the communications to use during snapshot
		/// </summary>
		/// <param name="comm">The Communication Interface</param>
		/// <returns>Strategy for method chaining (fluent interface - this)</returns>
		public IHistoryDataStrategy SetComm(IEMPCommunication comm)
		{
			_comm = comm;

			return this;
		}

		/// <summary>
		/// Type (TMC)
		/// </summary>
		public SnapshotSystemCntrlType Type => SnapshotSystemCntrlType.TMC;

		/// <summary>
		/// Execute Snapshot
		/// </summary>
		/// <param name="data">Pre-populated Snapshot Data</param>
		/// <param name="compatibilitySections">The Compatibility Sections Required to Read</param>
		/// <returns>Snapshot Data</returns>
		public SnapshotData ExecuteSnapshot(SnapshotData data, IEnumerable<CompatibilitySection> compatibilitySections)
		{
			//get the all of the data
			_allData.Clear();
			// This throws if any section or the log still fails after the single retry, so nothing
			// below runs on partial data.
			GetAllData(compatibilitySections);

			//fill in diagnostics and log
			data.Diagnostics = new DiagnosticList(
				DiagnosticCollection.Parse(_allData["D"], _cs.ControllerInfo.CompatibilityFile["D"]).Values.ToList());

			// The log buffer is kept from any earlier run of this instance, so a stale buffer can
			// be parsed here.
			if (_nvmLogData != null)
			{
				data.LogData = NVMLogCollection.Parse(_nvmLogData).LogData;
			}

			var sections = new List<SnapshotVariableSection>();
			foreach (var kvp in _allData)
			{
				var section = new SnapshotVariableSection { SectionLetter = kvp.Key };
				foreach (var kvp2 in kvp.Value)
				{
					section.Variables.Add(new SnapshotVariable { Name = kvp2.Key, Value = kvp2.Value.ValueAsNumber });
				}

				sections.Add(section);
			}

			data.AllData = sections;

			//get any special values we may need
			if (compatibilitySections.Any(x => x.SectionName == "N"))
			{
				// Section N must have been read and must hold these names, or the dictionary
				// lookups throw.
				_snapData.CoreData["CalibrationBy"].Value = _allData["N"]["N_Calibration_User_Name"].ValueAsString;
				_snapData.CoreData["CalibrationPC"].Value = _allData["N"]["N_Calibration_Computer_Name"].ValueAsString;

				var calDTLower = _allData["N"]["N_Calibration_DateTime_Lower"];
				var calDTUpper = _allData["N"]["N_Calibration_DateTime_Upper"];

				// The calibration timestamp is stored as two 32-bit halves of a DateTime binary
				// value; the lower half must be a whole unsigned number below 2^32, or its cast
				// will spill into the upper bits.
				var dt = DateTime.FromBinary((long)calDTLower.ValueAsNumber | ((long)calDTUpper.ValueAsNumber << 32));
				_snapData.CoreData["CalibrationDate"].Value =
					dt.ToString(@"yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'");
			}

			// Each list gives alternative names for one value; a value that is not found leaves
			// its core entry untouched.
			var foundHours = TryGetVariableValue(new string[] { "D_Sw_Time_Hours", "W_Sw_Time_Hours" }, out var hoursECR);
			var foundPCount = TryGetVariableValue(new string[] { "W_Power_Cycle_Counts", "W_Sw_Pwr_Cycles" }, out var pCountECR);
			var foundNVMSaves = TryGetVariableValue(new string[] { "W_Memmgr_WarrantyNvm_NumSaves", "H_Sw_Mem_NumSavesToNVM" }, out var NVMSavesECR);
			if (foundHours)
			{
				_snapData.CoreData["Hours"].Value = hoursECR.ValueAsString;
			}
			if (foundPCount)
			{
				_snapData.CoreData["PowerCycles"].Value = pCountECR.ValueAsString;
			}
			if (foundNVMSaves)
			{
				_snapData.CoreData["NumOfNvmSaves"].Value = NVMSavesECR.ValueAsString;
			}

			//return
			return data;
		}
		#endregion

		/// <summary>
		/// Returns the first name found, in array order, so earlier names win over later ones; each
		/// name's first letter picks its section, and a name whose section was not read is not
		/// found.
		/// </summary>
		private bool TryGetVariableValue(string[] vars, out MIVOTOConvertReturn ecrOut)
		{
			var output = false;
			ecrOut = null;
			foreach (var singleVar in vars)
			{
				//determine the section
				var section = singleVar.Substring(0, 1);

				//try to find it within the 
				output = _allData.TryGetValue(section, out var values) && values.TryGetValue(singleVar, out ecrOut);
				if (output)
				{
					break;
				}
			}

			return output;
		}

		#region Private Methods
		private void GetAllData(IEnumerable<CompatibilitySection> compatibilitySections)
		{
			//load all data as byte arrays
			_allDataReadOk = true;

			// Materialized once so both read passes walk the same sections without enumerating the
			// source twice.
			var csList = (compatibilitySections as IList<CompatibilitySection>) ??
							 compatibilitySections.ToList();

			//read the sections of variables
			ReadVarSections(csList);

			//get the NVM log data
			ReadNvmLogData();

			//if everything did not read OK, retry one time to create communication connection
			if (!_allDataReadOk)
			{
				// The flag is reset so the second pass alone decides success.
				_allDataReadOk = true;

				//reread the data
				ReadVarSections(csList);

				//get the NVM log data
				ReadNvmLogData();

				if (!_allDataReadOk)
				{
					throw new Exception("All Data Not Retrieved Properly.");
				}
			}
		}

		private void ReadVarSections(IEnumerable<CompatibilitySection> compatibilitySections)
		{
			//read each section
			foreach (var sec in compatibilitySections)
			{
				// Sections already read are skipped, so a retry pass requests only those that
				// failed.
				if (!_allData.ContainsKey(sec.SectionName))
				{
					var session = MAPUtilities.GetReadSession(sec);
					var result = _comm.DataManager(session);
					if (result.MivotoStatus == MIVOTOStatusType.DataOK)
					{
						var conv = new MIVOTOConvert(true);
						_allData.Add(sec.SectionName, conv.DecodeByteArray(result.Data, sec));
					}
					else
					{
						_allDataReadOk = false;
					}
				}
			}
		}

		/// <summary>
		/// Reads a fixed 2048-byte block from a special address space; a failed read clears the
		/// overall success flag.
		/// </summary>
		private void ReadNvmLogData()
		{
			//setup map session
			var session = new MAPSession
			{
				Command = MAPCommand.Read,
				IsSpacialAddress = true,
				PointerExtSpace = 0x91,
				PointerObject = 0x80,
				DataLength = 2048
			};

			//read the data
			var result = _comm.DataManager(session);
			if (result.MivotoStatus == MIVOTOStatusType.DataOK)
			{
				_nvmLogData = result.Data;
			}
			else
			{
				_allDataReadOk = false;
			}
		}
		#endregion
	}
}
