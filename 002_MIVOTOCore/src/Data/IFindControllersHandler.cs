/*
 * Contract for searching a list of target addresses for controllers and reporting them in a
 * FindControllersResponse.
 */
using System.Collections.Generic;

namespace MIVOTO.Core.Data
{
   public interface IFindControllersHandler
   {
      FindControllersResponse Execute(List<uint> targetAddresses);
   }
}
