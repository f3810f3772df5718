/*
 * Access levels as ranked numbers, with User lowest at 0 and Factory highest at 120.
 */
namespace MIVOTO.Core.Data
{
    public enum UserLevel
    {
        Factory = 120,
        Engineering = 100,
        Distributor = 90,
        Programmer = 60,
        User = 0
    }
}
