/*
 * Holds the display-ready figures for one diagnostic. IDiagnosticInfo exposes the timing and count
 * values that drawing code reads. DiagnosticInfo adds the status text, the colour pair and a
 * visibility flag fixed at construction, and TimeDetail turns the percentage and time since first
 * occurrence into a one-line summary. DiagnosticColorInfo is an immutable pair of background and
 * font colours.
 */
using System;
using MIVOTO.Tools.Diagnostics.Model;
using MIVOTO.Core.Data.Diagnostics;

namespace MIVOTO.Tools.Diagnostics.Diagnostics
{
    /// <summary>
    /// Colors, Status and IsUserVisible are not part of this interface, so code typed against it
    /// sees only timing, count and detail values.
    /// </summary>
    public interface IDiagnosticInfo
    {
        TimeSpan ActiveDuration { get; set; }
        TimeSpan CntrlHours { get; set; }
        string Code { get; set; }
        int Count { get; set; }
        CPDiagnosticCodeInfo DiagInfo { get; set; }
        TimeSpan FirstTime { get; set; }
        TimeSpan InactiveForTime { get; set; }
        bool IsActive { get; set; }
        bool IsPending { get; set; }
        double PctTimeActive { get; set; }
        TimeSpan RecentDuration { get; set; }
        TimeSpan RecentTime { get; set; }
        string TimeDetail { get; }
        TimeSpan TimeSinceFirstOccurance { get; set; }
        TimeSpan TimeSinceLastOccurance { get; set; }
    }

    public class DiagnosticInfo : IDiagnosticInfo
    {
        public DiagnosticColorInfo Colors { get; set; } = new DiagnosticColorInfo(0,0);

        /// <summary>
        /// This constructor is the only place visibility is set, because IsUserVisible has no
        /// setter.
        /// </summary>
        public DiagnosticInfo(bool isVisible)
        {
            IsUserVisible = isVisible;
        }
        public string Code { get; set; }
        public int Count { get; set; }
        public string Status { get; set; }
        public TimeSpan ActiveDuration { get; set; }
        public TimeSpan InactiveForTime { get; set; }
        public bool IsActive { get; set; }
        public TimeSpan RecentDuration { get; set; }
        public TimeSpan RecentTime { get; set; }
        public TimeSpan FirstTime { get; set; }
        public TimeSpan TimeSinceFirstOccurance { get; set; }
        public TimeSpan TimeSinceLastOccurance { get; set; }
        public double PctTimeActive { get; set; }

        public TimeSpan CntrlHours { get; set; }

        public CPDiagnosticCodeInfo DiagInfo { get; set; }

        /// <summary>
        /// Chooses the unit from TimeSinceFirstOccurance: under one minute it uses seconds, under
        /// one hour minutes, otherwise hours, each rounded by F0. For example, 90 minutes gives
        /// TotalHours 1.5 and reads "Started 2 hours ago"; a negative span falls into the seconds
        /// branch.
        /// </summary>
        public string TimeDetail
        {
            get
            {
                var units = "hours";
                var timeVal = "";
                if (TimeSinceFirstOccurance.TotalMinutes < 1)
                {
                    units = "seconds";
                    timeVal = $"{TimeSinceFirstOccurance.TotalSeconds:F0}";
                }
                else if (TimeSinceFirstOccurance.TotalHours < 1)
                {
                    units = "minutes";
                    timeVal = $"{TimeSinceFirstOccurance.TotalMinutes:F0}";
                }
                else
                {
                    timeVal = $"{TimeSinceFirstOccurance.TotalHours:F0}";
                }

                return $"{PctTimeActive:F0}% Active. Started {timeVal} {units} ago.";
            }
        }

        public bool IsPending { get; set; }

        public bool IsUserVisible { get; }
    }

    public class DiagnosticColorInfo
    {
        public DiagnosticColorInfo(int backColor, int fontColor)
        {
            BackColor = backColor;
            FontColor = fontColor;
        }
        public int BackColor { get; }
        public int FontColor { get;}
    }
}
