/*
 * Implements IFindControllersHandler for the gateway link. It passes the target address list
 * straight to the supplied MIVOTOLinkFindControllers and returns that FindControllersResponse
 * unchanged.
 */
using System.Collections.Generic;
using MIVOTO.Core.Data;
using NLog;

namespace MIVOTO.Comm.J1939.Gateway
{
    public class MIVOTOLinkGatewayFindControllers : IFindControllersHandler
    {
        private readonly IEMPCommunication _commHandler;
        private readonly MIVOTOLinkFindControllers _simpleFind;

        public MIVOTOLinkGatewayFindControllers(IEMPCommunication commHandler, MIVOTOLinkFindControllers simpleFind)
        {
            this._commHandler = commHandler;
            this._simpleFind = simpleFind;
        }

        public FindControllersResponse Execute(List<uint> targetAddresses)
        {
            return this._simpleFind.Execute(targetAddresses);
        }
    }
}
