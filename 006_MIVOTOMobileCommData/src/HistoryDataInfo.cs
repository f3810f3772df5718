namespace MIVOTO.Mobile.Comm.Data
{
    /// <summary>
    /// Details entered in the capture dialog, including whether the capture was judged OK.
    /// </summary>
    public class HistoryDataDialogInfo
    {
        public string User { get; set; }

        public string VehicleId { get; set; }

        public string Site { get; set; }

        public bool IsOk { get; set; }

        public string Notes { get; set; }
    }

    /// <summary>
    /// Details of the device and app that recorded the capture.
    /// </summary>
    public class HistoryDataLocalInfo
    {
        public string Location { get; set; }

        public string DeviceName { get; set; }

        public string User { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// Record for one captured item, holding its dialog and device details, where its files are,
    /// and its transfer state.
    /// </summary>
    public class HistoryDataMeta
    {
        public HistoryDataDialogInfo DialogInfo { get; set; }

        public HistoryDataLocalInfo LocalInfo { get; set; }

        public string CapturedOn { get; set; }

        public string UrlForDownload { get; set; }   

        public string MetaPath { get; set; }

        public string DataFilePath { get; set; }

        /// <summary>
        /// Upload and download state are separate flags, so both can be set at once.
        /// </summary>
        public bool IsUploaded { get; set; }

        public bool IsDownloading { get; set; }
    }

 

}
