using System;
using JetBrains.Annotations;

namespace MIVOTO.Core.Data.Diagnostics
{
    /// <summary>
    /// Occurrence data for one fault: current, recent and historic counts and times.
    /// </summary>
    [UsedImplicitly]
    public interface IDiagnosticBase
    {
        /// <summary>
        /// Fault Counter.
        /// </summary>
        int Count { get; set; }
        /// <summary>
        /// Duration since fault was detected.
        /// </summary>
        TimeSpan Duration { get; set; }



        /// <summary>
        /// Controller Calendar Time of ECU's First Occurrence.
        /// </summary>
        DateTime EcuFirstClock { get; set; }
        /// <summary>
        /// Controller Calendar Time of ECU's Historic First Occurrence.
        /// </summary>
        DateTime EcuHistFirstClock { get; set; }
        /// <summary>
        /// Controller Calendar Time of ECU's Last Occurrence.
        /// </summary>
        DateTime EcuRecentClock { get; set; }




        /// <summary>
        /// Fault Code Object Definition for this Diagnostic Code.
        /// </summary>
        FaultCode FaultCode { get; set; }




        /// <summary>
        /// Controller Elapsed Time of Fault's First Occurrence.  (stored as ms and converted to a timespan).
        /// </summary>
        TimeSpan FirstTime { get; set; }



        /// <summary>
        /// Historic Fault Counter.
        /// </summary>
        int HistCount { get; set; }
        /// <summary>
        /// Duration since fault was last detected, at the time of historic occurance.
        /// </summary>
        TimeSpan HistDuration { get; set; }
        /// <summary>
        /// Controller Elapsed Time of Fault's Historic First Occurrence.  (stored as ms and converted to a timespan).
        /// </summary>
        TimeSpan HistFirstTime { get; set; }



        /// <summary>
        /// Duration since fault was last detected, since reset.
        /// </summary>
        TimeSpan RecentDuration { get; set; }
        /// <summary>
        /// Controller Elapsed Time of Fault's Most Recent Occurrence.  (stored as ms and converted to a timespan).
        /// </summary>
        TimeSpan RecentTime { get; set; }
    }
}
