/*
 * Reads a device's history snapshot over an IEMPCommunication link and fills in SnapshotData.
 * ExecuteSnapshot first reads three running timers through ReadTimers. It then reads every
 * variable of the compatibility sections through GetAllData, which runs ReadVarSections and
 * repeats it once if any read failed. Section results accumulate in _allData, which is never
 * cleared, so each snapshot lists every section this instance has read so far. Diagnostics and
 * variable sections go into the data argument, while timer values go into the SnapshotData held in
 * _snapData, which the constructor or SetSnapshot sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIVOTO.Core.Data.Legacy;
using system = System;
using Enums = MIVOTO.Core.Data.Legacy.Enums;
using Legacy = MIVOTO.Core.Data.Legacy;
using diagnostics = MIVOTO.Core.Data.Diagnostics;
using coreData = MIVOTO.Core.Data;
using core = MIVOTO.Core;

namespace MIVOTO.Data.History {

    public class ComponentHistoryDataStrategy : IHistoryDataStrategy {

        private byte[] _nvmLogData;
        private readonly Dictionary<string, coreData.MIVOTOConvertReturnDictionary> _allData = new Dictionary<string, coreData.MIVOTOConvertReturnDictionary>();
        /// <summary>
        /// ReadVarSections clears this flag on any failed variable read; GetAllData sets it before
        /// each pass and checks it afterwards.
        /// </summary>
        private bool _allDataReadOk;
        private SnapshotData _snapData;
        private coreData.IEMPCommunication _comm;

        public ComponentHistoryDataStrategy(SnapshotData snapData, coreData.IEMPCommunication comm) {
            _comm = comm;
            _snapData = snapData;
        }

        /// <summary>
        /// Returns this instance so that SetSnapshot and SetComm calls can be chained.
        /// </summary>
        public IHistoryDataStrategy SetSnapshot(ISnapshot shot) {
            _snapData = shot.SnapshotData;
            return this;
        }

        public IHistoryDataStrategy SetComm(coreData.IEMPCommunication comm) {
            _comm = comm;
            return this;
        }

        public SnapshotSystemCntrlType Type { get; }
        public SnapshotData ExecuteSnapshot(SnapshotData data, IEnumerable<coreData.CompatibilitySection> compatibilitySections) {

            var timers = ReadTimers();
            GetAllData(compatibilitySections);

            var readUniqueCompDiagnostics = diagnostics.ComponentDiagnostic.ReadComponentDiagnostics(_comm);
            data.CompDiagnostics = readUniqueCompDiagnostics;

            var varSections = new List<SnapshotVariableSection>();
            // Every section ever stored in _allData is emitted, and each variable keeps only its
            // numeric value; failed reads appear as "Error ..." entries with value 0.
            foreach (KeyValuePair<string, coreData.MIVOTOConvertReturnDictionary> keyValuePair in _allData) {
                var varSection = new SnapshotVariableSection { SectionLetter = keyValuePair.Key };
                foreach (KeyValuePair<string, coreData.MIVOTOConvertReturn> mivotoConvertReturn in keyValuePair.Value) {
                    varSection.Variables.Add(new SnapshotVariable {
                        Name = mivotoConvertReturn.Key,
                        Value = mivotoConvertReturn.Value.ValueAsNumber
                    });
                }
                varSections.Add(varSection);
            }
            data.AllData = varSections;

            // These writes go to _snapData rather than to the data argument and look up entries by
            // name, so the snapshot is expected to hold "Hours", "PowerCycles" and
            // "ReverseCycles". Hours is the on-time timer in decimal hours, e.g. 1234 h 5 min 6 s
            // gives 1234.085.
            _snapData.CoreData["Hours"].Value = timers["OnTime"].TotalHours.ToString();
            _snapData.CoreData["PowerCycles"].Value = "";
            _snapData.CoreData["ReverseCycles"].Value = "";

            // Each call appends new HotTime and MotorRunningTime items rather than updating
            // existing ones.
            _snapData.CoreData.Items.Add(new CoreItem {
                Name = "HotTime", Unit = "hours", Category = CoreItemCategory.OperationalInfo,
                Value = timers["HotTime"].TotalHours.ToString()
            });

            _snapData.CoreData.Items.Add(new CoreItem {
                Name = "MotorRunningTime", Unit = "hours", Category = CoreItemCategory.OperationalInfo,
                Value = timers["MotorSpinningTime"].TotalHours.ToString()
            });

            return data;
        }

        private void GetAllData(IEnumerable<coreData.CompatibilitySection> compatibilitySections) {
            // One retry: if the first pass leaves the flag false, all sections are read again. A
            // second failure throws, and _allData then holds the results of the second pass.
            _allDataReadOk = true;
            // The sections are materialized once so that both passes iterate the same list.
            var sections = compatibilitySections.ToList();
            ReadVarSections(sections);

            if (!_allDataReadOk) {
                _allDataReadOk = true;
                ReadVarSections(sections);
                if (!_allDataReadOk) {
                    throw new system::Exception("All Data Not Retrieved Properly.");
                }
            }
        }

        /// <summary>
        /// Returns the three timers, each zero until read. For each source index j (0 on-time, 1
        /// hot time, 2 motor spinning) it sends lv_Get_Hot_Time with Data values 0, 1 and 2 to read
        /// hours, minutes and seconds.
        /// </summary>
        private Dictionary<string, system::TimeSpan> ReadTimers() {
            var ret = new Dictionary<string, system::TimeSpan>
            {
                {"OnTime", new system::TimeSpan()},
                {"HotTime", new system::TimeSpan()},
                {"MotorSpinningTime", new system::TimeSpan()}
            };

            for (var j = 0; j < 3; j++) {
                var i = 0;
                uint hours = 0, minutes = 0, seconds = 0;
                // The loop stops at the first DataBAD reply, which leaves the remaining parts at
                // zero, or once i reaches 3; the request with index 3 is still sent, but its reply
                // is not used.
                while (true) {
                    var message = new Legacy.LabVIEWMessageType {
                        Action = Enums.lv_action_t.LV_READ,
                        Command = Enums.lv_cmd_t.lv_Get_Hot_Time,
                        Source = (Enums.lv_source_t)j,
                        Data = { u32 = (uint)i }
                    };
                    var response = _comm.DataManager(message);
                    if (response.MivotoStatus == core.MIVOTOStatusType.DataBAD || i == 3) {
                        break;
                    }
                    switch (i++) {
                        case 0:
                            hours = response.DataAsUInt32();
                            break;
                        case 1:
                            minutes = response.DataAsUInt32();
                            break;
                        case 2:
                            seconds = response.DataAsUInt32();
                            break;
                    }
                }
                // The uint parts are cast to int, and TimeSpan carries any overflow into larger
                // units, e.g. 0 h 90 min 0 s becomes 1.5 hours.
                var val = new system::TimeSpan((int)hours, (int)minutes, (int)seconds);
                switch (j) {
                    case 0:
                        ret["OnTime"] = val;
                        break;
                    case 1:
                        ret["HotTime"] = val;
                        break;
                    case 2:
                        ret["MotorSpinningTime"] = val;
                        break;
                }
            }

            return ret;
        }

        private void ReadVarSections(IEnumerable<coreData.CompatibilitySection> compatibilitySections) {
            // Sections whose name starts with "X" are skipped. Each variable's raw name must be a
            // member name of lv_cmd_t, because Enum.Parse throws otherwise.
            foreach (coreData.CompatibilitySection section in compatibilitySections.Where(x => !x.SectionName.StartsWith("X"))) {
                var mivotoDict = new coreData.MIVOTOConvertReturnDictionary();
                foreach (coreData.CompatibilityVariable variable in section.Variables) {
                    Enums.lv_cmd_t command = (Enums.lv_cmd_t)Enum.Parse(typeof(Enums.lv_cmd_t), variable.VariableNameRaw);

                    var message = new Legacy.LabVIEWMessageType {
                        Action = Enums.lv_action_t.LV_READ,
                        Command = command,
                        Source = Enums.lv_source_t.lv_source_FIRMWARE
                    };
                    core.DataManagerResponse response = _comm.DataManager(message);
                    if (response.MivotoStatus == core.MIVOTOStatusType.DataOK) {
                        // LabVIEWType 1 reads the reply as a single-precision float. Any other
                        // type reads an unsigned 32-bit integer and converts it to float, so both
                        // branches yield a float that supplies the text and the double value.
                        dynamic data = variable.LabVIEWType == 1
                            ? response.DataAsSingle()
                            : (float)response.DataAsUInt32();

                        mivotoDict.Add(variable.VariableNameRaw, new coreData.MIVOTOConvertReturn(data.ToString(), Convert.ToDouble(data)));
                    } else {
                        // A failed read is stored under an "Error " key with value 0, so the
                        // section keeps one entry per variable, and clears the read-ok flag.
                        mivotoDict.Add("Error " + variable.VariableName, new coreData.MIVOTOConvertReturn("", 0));
                        _allDataReadOk = false;
                    }
                }
                // A section name already in _allData is replaced, so a retry pass or a later
                // snapshot keeps the latest read of that section.
                try
                {
                    _allData[section.SectionName] = mivotoDict;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
