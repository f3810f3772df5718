/*
 * Outcome of a history download; the parameterless form means failure with an empty Path, and
 * Error holds the exception message when one occurred.
 */
namespace MIVOTO.Mobile.Comm {
    public class HistoryDownloadResult {
        public HistoryDownloadResult() {
            IsOk = false;
            Path = string.Empty;
        }

        public HistoryDownloadResult(bool isOk, string path) {
            IsOk = isOk;
            Path = path;
        }

        public bool IsOk { get; set; }
        public string Path { get; set; }
        public string Error { get; set; }
    }
}
