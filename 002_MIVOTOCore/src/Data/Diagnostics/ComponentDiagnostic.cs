using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using MIVOTO.Core.Data.Legacy;
using MIVOTO.Core.Data.Legacy.Enums;

namespace MIVOTO.Core.Data.Diagnostics
{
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
            if (rsp.MivotoStatus != MIVOTOStatusType.DataOK)
            {
                return null;
            }
            // Each index 0..count-1 selects one fault in the requests below.
            var howMany = rsp.DataAsUInt32();
            for (int i = 0; i < howMany; i++)
            {
                var fault = new ComponentDiagnostic();
                var request1 = new LabVIEWMessageType
                {
                    Action = lv_action_t.LV_READ,
                    Command = lv_cmd_t.LV_FAULT_GET_TYPE,
                    Source = lv_source_t.LV_SRC_MIN,
                    Data = new lv_data_t {u32 = (uint) i},
                };
                var rsp1 = comm.DataManager(request1);
                var data1 = rsp1.DataAsUInt32();
                // The type word packs source in bits 0-7, type in bits 8-15 and occurrence count
                // in bits 16-31.
                fault.Source = (data1 & 0x000000FF).ToString();
                fault.Type = ((data1 & 0x0000FF00) >> 8).ToString();
                fault.NumOfFaults = ((data1 & 0xFFFF0000)>>16).ToString();
                fault.Active = (rsp1.Source == 1).ToString();
                var request2 = new LabVIEWMessageType
                {
                    Action = lv_action_t.LV_READ,
                    Command = lv_cmd_t.LV_FAULT_GET_TIME,
                    Source = lv_source_t.LV_SRC_MIN,
                    Data = new lv_data_t {u32 = (uint) i},
                };
                var rsp2 = comm.DataManager(request2);
                var data2 = rsp2.DataAsUInt32();
                // The time word packs hours in the high 16 bits and minutes in the low 16.
                fault.Hour = ((data2 & 0xFFFF0000)>>16).ToString();
                fault.Minute = (data2 & 0x0000FFFF).ToString();
                var request3 = new LabVIEWMessageType
                {
                    Action = lv_action_t.LV_READ,
                    Command = lv_cmd_t.LV_FAULT_GET_TIME,
                    Source = lv_source_t.LV_SRC_MIN,
                    Data = new lv_data_t {u32 = (uint) i + 65536},
                };
                var rsp3 = comm.DataManager(request3);
                var data3 = rsp3.DataAsUInt32();
                // The first-occurrence time stays equal to the latest time unless the response
                // status is 5.
                fault.FirstHour = fault.Hour;
                fault.FirstMinute = fault.Minute;
                if (rsp3.Status == 5)
                {
                    fault.FirstHour = ((data3 & 0xFFFF0000) >> 16).ToString();
                    fault.FirstMinute = (data3 & 0x0000FFFF).ToString();
                }
                var request4 = new LabVIEWMessageType(){
                    Action = lv_action_t.LV_READ,
                    Command = lv_cmd_t.LV_FAULT_GET_TYPE,
                    Source = (lv_source_t)rsp3.Source,
                    Data = new lv_data_t {u32 = (uint) i + 65536},
               };
                var rsp4 = comm.DataManager(request4);
                var data4 = rsp4.DataAsUInt32();
                fault.LineNumber = data4.ToString();
                theList.Add(fault);
            }
            return theList;
        }
    }
}
