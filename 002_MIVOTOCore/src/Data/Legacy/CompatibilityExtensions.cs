using System.Collections.Generic;
using System.Linq;
using MIVOTO.Core.Data.Legacy.Enums;

namespace MIVOTO.Core.Data.Legacy
{
    public static class CompatibilityExtensions
    {
        public static List<lv_cmd_t> GetLabViewCommands(this CompatibilityFile cFile)
        {
            return cFile.Sections.SelectMany(n => n.Variables, (n, j) => new {n, j})
                .Where(b => b.j.VariableNameRaw.StartsWith("LV_"))
                .Select(b => b.j.VariableNameRaw.ToLabVIEWCmdType()).ToList();
        }
    }
}
