/*
 * Fills a new ControllerInformationObject one element at a time, sending an LV_READ request
 * through DataManager for each element. Elements with an empty LabVIEW command or the "string"
 * format are skipped, and an element whose reply is not DataOK keeps its default value and
 * validity.
 */
using System.Collections.Generic;
using MIVOTO.Core.Data.Legacy.Enums;

namespace MIVOTO.Core.Data.Legacy
{
    public class LabVIEWMessageGetControllerInfoHandler : IGetControllerInfoHandler
    {
        private readonly IEMPCommunication _comm;
        private List<lv_cmd_t> _supportedCmds;

        public LabVIEWMessageGetControllerInfoHandler(IEMPCommunication comm)
        {
            _comm = comm;
        }

        public ControllerInformationObject Execute()
        {
            // One request object is reused, and only its Command changes between elements; each
            // DataManager call returns before the next change.
            var req = new LabVIEWMessageType {Action = lv_action_t.LV_READ};
            var eObj = new ControllerInformationObject();
            eObj.InformationList.ForEach(catInfo =>
            {
                catInfo.Elements.ForEach(eleInfo =>
                {
                    if (eleInfo.LabViewCommand != string.Empty && eleInfo.Format != "string")
                    {
                        req.Command = eleInfo.LabViewCommand.ToLabVIEWCmdType();
                        var dResponse = _comm.DataManager(req);
                        if (dResponse.MivotoStatus == MIVOTOStatusType.DataOK)
                        {
                            // The first four reply bytes become a uint in host byte order, which
                            // the element formats itself.
                            eleInfo.Value = eleInfo.ValueToString(System.BitConverter.ToUInt32(dResponse.Data, 0));
                            eleInfo.IsValid = true;
                        }
                    }
                });
            });

            return eObj;
        }
    }
}
