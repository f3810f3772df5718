/*
 * Declares a factory contract whose single method yields an IRP1210Net instance.
 */
namespace MIVOTO.RP1210.API
{
    public interface IRP1210NetFactory
    {
        IRP1210Net CreateRP1210Net();
    }
}
