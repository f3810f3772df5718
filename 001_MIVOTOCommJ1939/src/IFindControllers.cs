/*
 * Declares controller discovery, across all controllers or only given target addresses, returning
 * a FindControllersResponse.
 */
using MIVOTO.Core.Data;
using System.Collections.Generic;

namespace MIVOTO.Comm.J1939
{
    internal interface IFindControllers
    {
        FindControllersResponse FindControllers();

        FindControllersResponse FindControllers(List<uint> targetAddresses);
    }
}
