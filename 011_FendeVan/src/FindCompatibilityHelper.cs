/*
 * Loads controller compatibility data from bundled assets. A compatibility number maps to
 * Compatibilities/{number}.compat.xml, which XmlSerializer reads into a CompatibilityFile. If no
 * asset matches and a base software number is given, the cross-reference XML is searched for that
 * software part number. The swCompatibility value found there is passed back into the direct
 * lookup. Null is returned when neither path finds a file, and the activity is used only for its
 * AssetManager.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Android.App;
using MIVOTO.Core.Data;

namespace FendeVan
{
    public class FindCompatibilityHelper : ICompatibilityFileHelper
    {
        private readonly Activity _activity;

        public FindCompatibilityHelper(Activity activity)
        {
            _activity = activity;
        }

        public CompatibilityFile FindCompatibilityFile(string compatibilityNumber)
        {
            // Passing an empty base number disables the cross-reference fallback.
            return FindCompatibilityFile(compatibilityNumber, string.Empty);
        }

        public CompatibilityFile FindCompatibilityFile(string compatibilityNumber, string baseSoftwareNumber)
        {
            CompatibilityFile compFile = null;
            var assets = _activity.Assets;
            var files = assets.List("Compatibilities");
            // Only the asset named exactly {number}.compat.xml selects the direct branch, so a
            // number that merely begins another asset's name still reaches the fallback.
            var matchingFiles = files.Where(n => n == $"{compatibilityNumber}.compat.xml");
            if (matchingFiles.Any())
            { 
                using (var reader = new StreamReader(assets.Open($"Compatibilities/{compatibilityNumber}.compat.xml")))
                {
                    var serializer = new XmlSerializer(typeof(CompatibilityFile));
                    compFile = (CompatibilityFile) serializer.Deserialize(reader);
                }

            }
            else if (!string.IsNullOrEmpty(baseSoftwareNumber))
            {
                // This is reached only when the compatibility number has no file of its own.
                compFile = GetCompatibilityFromCrossRef(baseSoftwareNumber, assets);
            }
           
            return compFile;
        }

        private CompatibilityFile GetCompatibilityFromCrossRef(string partNumber, Android.Content.Res.AssetManager assets)
        {
            using (var reader = new StreamReader(assets.Open("Compatibilities/ComponentControllerCrossRef.xml")))
            {
                
                // Each swPartNumber element is compared by exact, case-sensitive equality, and its
                // parent record is kept.
                var part = XElement.Load(reader).Descendants().Elements("swPartNumber")
                    .Where(n => n.Value.Equals(partNumber)).Select(n => n.Parent);
                if (part.Any())
                {
                    // The first matching record wins. The recursive call passes an empty base
                    // number, so it can never fall back to the cross-reference again. A record
                    // without swCompatibility throws NullReferenceException.
                    var compNumber = part.First().Element("swCompatibility").Value;
                    return  FindCompatibilityFile(compNumber, string.Empty);
                }

            }
            return null;
        }
  

    }
}
