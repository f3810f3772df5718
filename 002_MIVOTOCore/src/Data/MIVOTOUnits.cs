namespace MIVOTO.Core.Data
{
    /// <summary>
    /// Holder Enumeration for Engineering Units.
    /// </summary>
    public enum MIVOTOUnits
    {
        /// <summary>
        /// Abstract Enumeration for Engineering Value of Degrees Celsius
        /// </summary>
        DegC = 0,

        /// <summary>
        /// Abstract Enumeration for Engineering Value of a difference in Degrees Celsius
        /// </summary>
        DeltaDegC = 1,

        /// <summary>
        /// Abstract Enumeration for Engineering Value of Kilometers Per Hour
        /// </summary>
        kph = 2,

        /// <summary>
        /// Abstract Enumeration for Engineering Value of Kilo-Pascal
        /// </summary>
        kpa = 3
    }
}
