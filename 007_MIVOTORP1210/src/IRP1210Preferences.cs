/*
 * Declares a source of the RP1210Preference and of its connection string.
 */
using MIVOTO.RP1210.API;

namespace MIVOTO.RP1210
{
    public interface IRP1210Preferences
    {
        RP1210Preference GetRP1210Preference();
        string GetRP1210ConnectString();
    }
}
