using MIVOTO.FileVaultResult;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace MIVOTO.Mobile.Comm.Data
{
    public class UploadData
    {
        public Stream FileStream { get; set; }
        public string FileName { get; set; }
        public string FileTag { get; set; }
    }
    /// <summary>
    /// Posts files as one multipart form to the URL given at construction.
    /// </summary>
    public class UploadHelper
    {
        public UploadHelper (string uploadUrl, ILogger<UploadHelper> logger)
        {
            UploadUrl = uploadUrl;
            Log = logger;
        }

        public string UploadUrl { get; }
        public ILogger<UploadHelper> Log { get; }

        /// <summary>
        /// Any error, including a non-success status, is logged and turned into a failed result
        /// carrying the exception message.
        /// </summary>
        public async Task<FileVaultResult.FileVaultResult> UploadFiles (UploadData[] datas)
        {
            try
            {
                // On a non-success status the stream is null, the reader constructor throws, and
                // the catch below builds the failure result.
                using(StreamReader s = new StreamReader (await this.Upload(datas)))
                {
                    return JsonConvert.DeserializeObject<FileVaultResult.FileVaultResult>(s.ReadToEnd());
                }
            } catch(Exception ex)
            {
                this.Log?.LogError(ex, "Exception Caught: ");
                return new FileVaultResult.FileVaultResult(false, ex.Message, null);
            }
        }

        private async Task<Stream> Upload(UploadData[] datas)
        {
            using(HttpClient client = new HttpClient())
            {
                using(MultipartFormDataContent formData = new MultipartFormDataContent())
                {
                    foreach (UploadData data in datas)
                    {
                        HttpContent content = new StreamContent(data.FileStream);
                        // The tag becomes the form field name and the file name the part's
                        // filename. Duplicate tags are sent as separate parts.
                        formData.Add(content, data.FileTag, data.FileName);
                    }

                    HttpResponseMessage response = await client.PostAsync(this.UploadUrl, formData);
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    return response.Content.ReadAsStreamAsync().Result;
                }
            }
        }
    }
    }
