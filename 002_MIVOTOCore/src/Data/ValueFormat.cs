/*
 * How a value is expressed: variable, number or string, with Variable at zero.
 */
namespace MIVOTO.Core.Data
{
    public enum ValueFormat
    {
        Variable = 0,
        Number = 1,
        String = 2
    }
}
