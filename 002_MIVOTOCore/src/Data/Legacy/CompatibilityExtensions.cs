/*
 * Collects the LabVIEW commands named in a compatibility file: every variable in section order,
 * then variable order, whose raw name starts with the case-sensitive prefix "LV_" is parsed by
 * name into an lv_cmd_t, so a name that the enum lacks throws.
 */
using System.Collections.Generic;
using System.Linq;
using MIVOTO.Core.Data.Legacy.Enums;

namespace MIVOTO.Core.Data.Legacy
{
    public static class CompatibilityExtensions
    {
        public static List<lv_cmd_t> GetLabViewCommands(this CompatibilityFile cFile)
        {
            return cFile.Sections.SelectMany(n => n.Variables, (section, variable) => new {section, variable})
                .Where(pair => pair.variable.VariableNameRaw.StartsWith("LV_"))
                .Select(pair => pair.variable.VariableNameRaw.ToLabVIEWCmdType()).ToList();
        }
    }
}
