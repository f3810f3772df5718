/*
 * Role of an ingredient; the Calibration namespace repeats these names and values.
 */
namespace MIVOTO.Core.Data
{
    public enum IngredientType
    {
        master = 0,
        slave = 1,
        Unknown = 2,
        NotUsed = 3
    }
}
