namespace MIVOTO.Tools.Diagnostics.Model
{
    /// <summary>
    /// One entry of the CP diagnostic code JSON: the code as "PP-SS", when each state of the
    /// fault is shown, and the texts shown for it.
    /// </summary>
    public class CPDiagnosticCodeInfo
    {
        public string Code { get; set; }
        public CPDiagnosticVisibility Active { get; set; }
        public CPDiagnosticVisibility PreviousActive { get; set; }
        public CPDiagnosticVisibility Pending { get; set; }
        public CPDiagnosticVisibility PreviousPending { get; set; }
        public CPDiagnosticVisibility History { get; set; }
        public CPDiagnosticVisibility Reconfirm { get; set; }
        public bool IsUserVisible { get; set; }
        public string Description { get; set; }
        public string Detail { get; set; }
        public string TS1 { get; set; }
        public string TS2 { get; set; }
        public string TS3 { get; set; }
        public string TS4 { get; set; }
        public string TS5 { get; set; }
    }
}
