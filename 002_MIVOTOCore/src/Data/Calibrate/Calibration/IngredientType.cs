namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    /// <summary>
    /// Same names and values as IngredientType in MIVOTO.Core.Data; the two must stay in step.
    /// </summary>
    public enum IngredientType
    {
        master = 0,
        slave = 1,
        Unknown = 2,
        NotUsed = 3
    }
}
