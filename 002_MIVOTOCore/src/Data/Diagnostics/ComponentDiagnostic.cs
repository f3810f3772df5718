/*
 * Polls a device over an IEMPCommunication link for its stored fault records and builds one
 * ComponentDiagnostic per record, with every field held as a string marked for XML serialization.
 * ReadComponentDiagnostics first asks for the fault count. For each index it then sends four reads
 * in a fixed order: type, latest time, first time, and a line read that reuses the source returned
 * by the first-time read. ToString joins the nine fields with " | " for display.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using MIVOTO.Core.Data.Legacy;
using MIVOTO.Core.Data.Legacy.Enums;

namespace MIVOTO.Core.Data.Diagnostics
{
    /// <summary>
    /// Each numeric field holds a decimal string produced by the reader below, and Active holds
    /// "True" or "False"; the auto-properties accept any string on set.
    /// </summary>
    public class ComponentDiagnostic
    {
        /// <summary>
        /// Gets or Sets Source
        /// </summary>
        [XmlElement]
        public String Source { get; set; }
        /// <summary>
        /// Gets or Sets Type
        /// </summary>
        [XmlElement]
        public String Type { get; set; }
        /// <summary>
        /// Gets or Sets Active
        /// </summary>
        [XmlElement]
        public String Active { get; set; }
        /// <summary>
        /// Gets or Sets NumOfFaults
        /// </summary>
        [XmlElement]
        public String NumOfFaults { get; set; }
        /// <summary>
        /// Gets or Sets Hour
        /// </summary>
        [XmlElement]
        public String Hour { get; set; }
        /// <summary>
        /// Gets or Sets Minute
        /// </summary>
        [XmlElement]
        public String Minute { get; set; }
        /// <summary>
        /// Gets or Sets LineNumber
        /// </summary>
        [XmlElement]
        public String LineNumber { get; set; }
        /// <summary>
        /// Gets or Sets FirstHour
        /// </summary>
        [XmlElement]
        public String FirstHour { get; set; }
        /// <summary>
        /// Gets or Sets FirstMinute
        /// </summary>
        [XmlElement]
        public String FirstMinute { get; set; }
        /// <summary>
        /// ToString Override
        /// </summary>
        /// <returns>Dotted Faults</returns>
        public override string ToString()
        {
            // A null field appends nothing, so a record with no fields set formats as eight " | "
            // separators and no values.
            var str = new StringBuilder();
            str.Append(Source);
            str.Append(" | ");
            str.Append(Type);
            str.Append(" | ");
            str.Append(Active);
            str.Append(" | ");
            str.Append(NumOfFaults);
            str.Append(" | ");
            str.Append(Hour);
            str.Append(" | ");
            str.Append(Minute);
            str.Append(" | ");
            str.Append(LineNumber);
            str.Append(" | ");
            str.Append(FirstHour);
            str.Append(" | ");
            str.Append(FirstMinute);
            return str.ToString();
        }
        ///<summary>ReadComponentDiagnostics - Asks all components what their faults are</summary>
        public static List<ComponentDiagnostic> ReadComponentDiagnostics(IEMPCommunication comm)
        {
            var theList = new List<ComponentDiagnostic>();
            var request = new LabVIEWMessageType
            {
                Action = lv_action_t.LV_READ,
                Command = lv_cmd_t.LV_FAULT_COUNT,
                Source = lv_source_t.LV_SRC_MIN,                
            };
            var rsp = comm.DataManager(request);
            // A failed count read yields null rather than an empty list, while a count of zero
            // yields an empty list, so callers can tell the two apart.
            if (rsp.MivotoStatus != MIVOTOStatusType.DataOK)
            {
                return null;
            }
            // The count is read as an unsigned 32-bit value, and indexes 0 to count-1 are each
            // queried in turn.
            var howMany = rsp.DataAsUInt32();
            for (int i = 0; i < howMany; i++)
            {
                var fault = new ComponentDiagnostic();
                var typeRequest = new LabVIEWMessageType
                {
                    Action = lv_action_t.LV_READ,
                    Command = lv_cmd_t.LV_FAULT_GET_TYPE,
                    Source = lv_source_t.LV_SRC_MIN,
                    Data = new lv_data_t {u32 = (uint) i},
                };
                var typeResponse = comm.DataManager(typeRequest);
                // The type word packs three fields: bits 0-7 are the source, bits 8-15 the type
                // and bits 16-31 the fault count. For example, 0x00030205 gives Source "5", Type
                // "2" and NumOfFaults "3".
                var typeData = typeResponse.DataAsUInt32();
                fault.Source = (typeData & 0x000000FF).ToString();
                fault.Type = ((typeData & 0x0000FF00) >> 8).ToString();
                fault.NumOfFaults = ((typeData & 0xFFFF0000)>>16).ToString();
                // Active comes from the reply's source byte, not its data, and is true only when
                // that byte equals 1.
                fault.Active = (typeResponse.Source == 1).ToString();
                var timeRequest = new LabVIEWMessageType
                {
                    Action = lv_action_t.LV_READ,
                    Command = lv_cmd_t.LV_FAULT_GET_TIME,
                    Source = lv_source_t.LV_SRC_MIN,
                    Data = new lv_data_t {u32 = (uint) i},
                };
                var timeResponse = comm.DataManager(timeRequest);
                // The time word holds the hour in the upper 16 bits and the minute in the lower
                // 16, so 0x000E001E gives Hour "14" and Minute "30".
                var timeData = timeResponse.DataAsUInt32();
                fault.Hour = ((timeData & 0xFFFF0000)>>16).ToString();
                fault.Minute = (timeData & 0x0000FFFF).ToString();
                // This uses the same time command, but the index is offset by 65536, which sets
                // bit 16 of the request data; for index 2 the sent value is 0x00010002.
                var firstTimeRequest = new LabVIEWMessageType
                {
                    Action = lv_action_t.LV_READ,
                    Command = lv_cmd_t.LV_FAULT_GET_TIME,
                    Source = lv_source_t.LV_SRC_MIN,
                    Data = new lv_data_t {u32 = (uint) i + 65536},
                };
                var firstTimeResponse = comm.DataManager(firstTimeRequest);
                var firstTimeData = firstTimeResponse.DataAsUInt32();
                // The first-occurrence time stays equal to the latest time unless the response
                // reports success.
                fault.FirstHour = fault.Hour;
                fault.FirstMinute = fault.Minute;
                // Status is a raw byte, so the enum is converted to its numeric value before the
                // comparison.
                if (firstTimeResponse.Status == lv_action_t.LV_RSP_SUCCESS.ToValueByte())
                {
                    fault.FirstHour = ((firstTimeData & 0xFFFF0000) >> 16).ToString();
                    fault.FirstMinute = (firstTimeData & 0x0000FFFF).ToString();
                }
                // The line read reuses the type command with the offset index and takes its source
                // from the first-time reply, so it has to follow that read. The whole 32-bit reply
                // becomes LineNumber.
                var lineRequest = new LabVIEWMessageType(){
                    Action = lv_action_t.LV_READ,
                    Command = lv_cmd_t.LV_FAULT_GET_TYPE,
                    Source = (lv_source_t)firstTimeResponse.Source,
                    Data = new lv_data_t {u32 = (uint) i + 65536},
               };
                var lineResponse = comm.DataManager(lineRequest);
                var lineData = lineResponse.DataAsUInt32();
                fault.LineNumber = lineData.ToString();
                theList.Add(fault);
            }
            return theList;
        }
    }
}
