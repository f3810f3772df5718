/*
 * Models an S-numbered system kit that nests K kits and component ingredients, and loads and saves
 * them through XmlUtility. Both Load overloads normalize the array names of every nested K kit
 * before returning. Save writes the XML produced by RawXML into the given directory. The public
 * constructor checks the part number type, non-empty lists and a description, then keeps the given
 * lists themselves rather than copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using MIVOTO.Core.Data;
using MIVOTO.Core.PartNumber;
using JetBrains.Annotations;

namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    [XmlRoot("swKit")]
    [Serializable]
    public class MivotoSwKitSystem : MivotoSwKit
    {
        /// <summary>
        /// Serializes the whole object again on every access.
        /// </summary>
        public XElement RawXML => XmlUtility.GetXElementFromSerialization<MivotoSwKitSystem>(this);

        private List<IngredientExt> _recipeIngredients = new List<IngredientExt>();

        private List<MivotoSwKitKFile> _kFiles = new List<MivotoSwKitKFile>();

        private MivotoSwKitSystem()
        {
        }

        public MivotoSwKitSystem(String partNumber, List<IngredientExt> sComponents, List<MivotoSwKitKFile> kFiles, string description)
        {
            var systemPartNumber = CalibrationPartNumber.Parse(partNumber);
            // Only S part numbers are accepted here; the K kit class requires K.
            if (systemPartNumber.NumberType != PartNumberType.S)
            {
                throw new ArgumentOutOfRangeException(nameof(partNumber), "Was expecting an S part number.");
            }

            // Either list must hold at least one item, or construction throws.
            if (!sComponents.Any())
            {
                throw new ArgumentOutOfRangeException(nameof(sComponents), "Was expecting at least 1 item.");
            }

            if (!kFiles.Any())
            {
                throw new ArgumentOutOfRangeException(nameof(kFiles), "Was expecting at least 1 item.");
            }

            if (string.IsNullOrEmpty(description))
            {
                throw new ArgumentNullException(nameof(description), "Description cannot be null or empty.");
            }

            PartNumber = systemPartNumber;
            Description = description;
            // The lists are stored by reference, so later changes the caller makes to them show up
            // in this kit.
            KFiles = kFiles;
            Ingredients = sComponents;
        }

        /// <summary>
        /// Same element name as the root, so the nested K kits appear as child swKit elements.
        /// </summary>
        [XmlElement("swKit")]
        public List<MivotoSwKitKFile> KFiles
        {
            get => _kFiles;
            set => _kFiles = value;
        }

        [XmlElement("component")]
        public List<IngredientExt> Ingredients
        {
            get => _recipeIngredients;
            set => _recipeIngredients = value;
        }

        [NotNull]
        public static MivotoSwKitSystem Load([NotNull] XElement root)
        {
            var loaded = XmlUtility.LoadFromXElement<MivotoSwKitSystem>(root);
            // Normalizing on load means callers never see names that have not been normalized.
            loaded.NormalizeArrayNames();
            return loaded;
        }

        [NotNull]
        public static MivotoSwKitSystem Load([NotNull] string filePath)
        {
            var loaded = XmlUtility.Load<MivotoSwKitSystem>(filePath);
            loaded.NormalizeArrayNames();
            return loaded;
        }

        public override void NormalizeArrayNames()
        {
            foreach (var kFile in KFiles)
            {
                kFile.NormalizeArrayNames();
            }
        }

        public void Save([NotNull] string directory)
        {
            // The file name is the full part number followed by .xml inside the given directory.
            XmlUtility.SaveAsXml(Path.Combine(directory, PartNumber.FullPartNumber + ".xml"), RawXML);
        }
    }
}
