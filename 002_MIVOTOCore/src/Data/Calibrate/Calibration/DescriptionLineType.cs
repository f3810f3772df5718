using System;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    /// <summary>
    /// Defines the String Representation for DescriptionLine as Listed in the K file
    /// </summary>
    /// <seealso cref="DescriptionLine"/>
    /// <seealso cref="DescriptionLine"/>
    public enum DescriptionLineType
    {
        /// <summary>
        /// Information
        /// </summary>
        I,
        /// <summary>
        /// Warning
        /// </summary>
        W,
        /// <summary>
        /// Caution
        /// </summary>
        C,
        /// <summary>
        /// Danger
        /// </summary>
        D,
    }
}
