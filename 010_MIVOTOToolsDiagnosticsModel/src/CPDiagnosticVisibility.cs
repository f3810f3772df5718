/*
 * Defines a two-valued visibility flag for diagnostics, with explicit integer values 0 and 1.
 */
namespace MIVOTO.Tools.Diagnostics.Model
{
    public enum CPDiagnosticVisibility
    {
        NotVisible = 0,
        Visible = 1
    }
}
