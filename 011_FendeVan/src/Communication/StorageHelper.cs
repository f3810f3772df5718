/*
 * Keeps the app's on-device files in a "historydata" folder under the personal folder, and reads
 * bundled assets. History captures are written as JSON or XML, and their ".meta" JSON files are
 * listed newest first. The history dialog's form data is saved to and loaded from formData.json in
 * the same folder. Controller info and dashboards come from the "CP" and "Dashboard" asset
 * folders, with a default file used when the requested one is absent. Every path lookup goes
 * through GetInternalFolderPath, which recreates the folder if it was deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Android.Content.Res;
using Android.Util;
using MIVOTO.Mobile.Comm;
using MIVOTO.Mobile.Comm.Data;
using Newtonsoft.Json;
using Environment = System.Environment;

namespace FendeVan.Communication
{
    public class StorageHelper:IStorageHelper, IHistoryFormData
    {
        private readonly AssetManager _asset;

        public StorageHelper()
        {
            _asset = global::Android.App.Application.Context.Assets;
        }

        /// <summary>
        /// With isJson set, the object is written as JSON and T is not used. Otherwise an
        /// XmlSerializer for T writes it, so T must be XML-serializable. A file with the same name
        /// is overwritten, and the full path written is returned.
        /// </summary>
        public string SaveHistoryToInternalStorage<T>(object obj, string fileName, bool isJson = false)
        {
            var filePath = Path.Combine(GetInternalFolderPath(), fileName);
            if (isJson)
            {
                var json = JsonConvert.SerializeObject(obj);
                File.WriteAllText(filePath, json);
            }
            else
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var stream = File.Create(filePath))
                {
                    serializer.Serialize(stream, obj);
                }
            }

            return filePath;
        }

        private string GetInternalFolderPath()
        {
            // Created on demand, so every caller can assume the folder exists after this call.
            var docfolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "historydata");
            if (!Directory.Exists(docfolder))
                Directory.CreateDirectory(docfolder);
            return docfolder;
        }

        public List<HistoryDataMeta> GetHistoryMetadataFiles()
        {
            var allHistoryMetaData = new List<HistoryDataMeta>();
            // An exception while reading or parsing any file is logged and ends the loop; entries
            // read up to that point are still returned.
            try
            {
                var internalFolder = GetInternalFolderPath();

                var metaFilesPath = Directory.EnumerateFiles(internalFolder, "*.meta");
                foreach (var file in metaFilesPath)
                {
                    var json = File.ReadAllText(Path.Combine(internalFolder, file));
                    allHistoryMetaData.Add(JsonConvert.DeserializeObject<HistoryDataMeta>(json));
                }
            }
            catch (Exception ex)
            {
                Log.Error("StorageHelper", ex.Message);
            }
            // Newest capture first.
            return allHistoryMetaData.OrderByDescending(x => x.CapturedOn).ToList();
        }

        public void DeleteHistoryFile(HistoryDataMeta metaItem)
        {
            // Removes just the file at MetaPath.
            File.Delete(metaItem.MetaPath);
        }

        public HistoryDataDialogInfo GetHistoryDataFormData()
        {
            var formDataPath = GetFormDataPath();

            if (File.Exists(formDataPath))
            {
                var jsonData = File.ReadAllText(formDataPath);
                return JsonConvert.DeserializeObject<HistoryDataDialogInfo>(jsonData);
            }

            // When no form data has been saved yet, a fresh default-constructed object is returned
            // instead of null.
            return new HistoryDataDialogInfo();
        }

        private string GetFormDataPath()
        {
            return Path.Combine(GetInternalFolderPath(), "formData.json");
        }

        public void SetHistoryDataFormData(HistoryDataDialogInfo info)
        {
            var filePath = GetFormDataPath();

            var json = JsonConvert.SerializeObject(info);

            File.WriteAllText(filePath, json);
        }

        public MIVOTO.Tools.Diagnostics.Model.CPDiagInfos GetCPInfoFile(string cpFileName, string defaultFileName)
        {
            var files = _asset.List("CP");

            // An unknown name falls back to defaultFileName, so that name must exist under CP or
            // the Open below throws.
            if (!files.Contains(cpFileName))
                cpFileName = defaultFileName;

            using (var file = new StreamReader(_asset.Open($"CP/{cpFileName}")))
            {
                return MIVOTO.Tools.Diagnostics.Model.CPDiagInfos.Load(file.BaseStream);
            }
        }

        public MIVOTO.Tools.Dashboard.Dashboard GetDashboard(string dashboardId)
        {
            // Only numeric ids are looked up; for example "12" is kept, while "abc" becomes
            // "default".
            var success = int.TryParse(dashboardId, out _);
            if (!success)
                dashboardId = "default";

            var dashboardFiles = global::Android.App.Application.Context.Assets.List("Dashboard").ToList();

            // Names are compared without their extension, so "12" matches an asset such as
            // "12.txt"; with no match the id becomes "default".
            if (dashboardFiles.All(x => Path.GetFileNameWithoutExtension(x) != dashboardId))
                dashboardId = "default";

            using (var file = new StreamReader(global::Android.App.Application.Context.Assets.Open($"Dashboard/{dashboardId}.txt")))
            {
                var jsonSerializer = new JsonSerializer();
                return (MIVOTO.Tools.Dashboard.Dashboard)jsonSerializer.Deserialize(file, typeof(MIVOTO.Tools.Dashboard.Dashboard));
            }
        }

        public void DeleteAllHistoryFiles()
        {
            // Removes the whole folder, including formData.json; the next call that needs the
            // folder recreates it empty.
            Directory.Delete(GetInternalFolderPath(), true);
        }
    }
}
