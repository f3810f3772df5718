/*
 * Two controller searches: one with no arguments and one taking a list of target addresses.
 */
using System.Collections.Generic;

namespace MIVOTO.Core.Data
{
    public interface IFindControllers
    {
        FindControllersResponse FindControllers();
        FindControllersResponse FindControllers(List<uint> targetAddresses);
    }
}
