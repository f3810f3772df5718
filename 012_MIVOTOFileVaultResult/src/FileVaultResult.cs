/*
 * Holds an operation's outcome as a success flag, an error message and a download link, all still
 * settable after construction.
 */
namespace MIVOTO.FileVaultResult
{
    public class FileVaultResult
    {
        public bool IsSuccessful { get; set; }
        public string ErrorMessage { get; set; }
        public string DownloadLink { get; set; }

        /// <summary>
        /// Copies each argument as given with no checks, so nulls, or a success flag paired with an
        /// error message, are accepted.
        /// </summary>
        public FileVaultResult(bool isSuccessful, string errorMessage, string downloadLink)
        {
            IsSuccessful = isSuccessful;
            ErrorMessage = errorMessage;
            DownloadLink = downloadLink;
        }
    }
}
