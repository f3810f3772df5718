/*
 * Models a K-numbered software kit for XML. Base, configuration and application software each sit
 * in a small wrapper under elements B, C and A, alongside a list of communication protocols. The
 * public constructor checks for a K part number and non-null parts, then copies the protocol list
 * from the compatibility file. The part-number strings are written as base, config and app
 * elements, but their setters discard input, so only the wrapped software objects carry the
 * numbers. NormalizeArrayNames forwards to the application and configuration software only.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.Calibrate.Calibration;
using MIVOTO.Core.PartNumber;

namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    /// <summary>
    /// The root element name is shared with MivotoSwKitSystem, so the same tag can hold either a
    /// K kit or a system kit.
    /// </summary>
    [XmlRoot("swKit")]
    [Serializable]
    public class MivotoSwKitKFile : MivotoSwKit
    {
        /// <summary>
        /// Exposed only through a getter, so items are added to this same list rather than the list
        /// being replaced.
        /// </summary>
        private readonly List< MIVOTOProtocolType> _protocols = new List<MIVOTOProtocolType>();


        /// <summary>
        /// Without a wrapper element, each protocol is written as its own repeated commProtocol
        /// element.
        /// </summary>
        [XmlElement("commProtocol", typeof(MIVOTOProtocolType))]
        public List<MIVOTOProtocolType> CommProtocolList => _protocols;

        [XmlElement("A")]
        public ApplicationSW AppSW { get; set; }

        [XmlElement("C")]
        public ConfigurationSW ConfigSW { get; set; }

        [XmlElement("B")]
        public BaseSw BaseSW { get; set; }

        /// <summary>
        /// These shortcuts read through the wrappers, so they need the wrapped SW objects to be
        /// set.
        /// </summary>
        [XmlIgnore]
        public CalibrationPartNumber BaseSoftwarePN => BaseSW.SW.PartNumber;

        [XmlIgnore]
        public CalibrationPartNumber ConfigSoftwarePN => ConfigSW.SW.PartNumber;

        [XmlIgnore]
        public CalibrationPartNumber ApplicationSoftwarePN => AppSW.SW.PartNumber;

        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public string CompatNum => "";

        [XmlElement("base")]
        public string BaseSoftwarePNAsString
        {
            get => BaseSW.SW.PartNumber.FullPartNumber;
            // The value read from XML is dropped; the getter always reads the wrapped software's
            // part number.
            set { }
        }

        [XmlElement("config")]
        public string ConfigSoftwarePNAsString
        {
            get => ConfigSW.SW.PartNumber.FullPartNumber;
            set { }
        }

        [XmlElement("app")]
        public string ApplicationSoftwarePNAsString
        {
            get => AppSW.SW.PartNumber.FullPartNumber;
            set { }
        }

        /// <summary>
        /// Creates empty wrappers whose SW objects stay unset.
        /// </summary>
        private MivotoSwKitKFile()
        {
            BaseSW = new BaseSw();
            AppSW = new ApplicationSW();
            ConfigSW = new ConfigurationSW();
        }

        public MivotoSwKitKFile(String partNumber, BaseSoftware baseSoftware, ConfigurationCalibration config, ApplicationCalibration app, CompatibilityFile compat, String description)
        {
            // Checks run in order: a part number that does not parse, then a non-K type, then each
            // null argument. The first failure throws.
            CalibrationPartNumber pPartNumber = CalibrationPartNumber.Parse(partNumber);
            if (pPartNumber == null)
            {
                throw new ArgumentOutOfRangeException(nameof(partNumber), "Part Number is not valid.");
            }
            if (pPartNumber.NumberType != PartNumberType.K)
            {
                throw new ArgumentOutOfRangeException(nameof(partNumber), "Was expecting a K part number.");
            }

            if (baseSoftware == null)
            {
                throw new ArgumentNullException(nameof(baseSoftware), "base software cannot be null");
            }

            if (config == null)
            {
                throw new ArgumentNullException(nameof(config), "configuration calibration cannot be null");
            }

            if (app == null)
            {
                throw new ArgumentNullException(nameof(app), "application calibration cannot be null");
            }

            if (compat == null)
            {
                throw new ArgumentNullException(nameof(compat), "compat cannot be null");
            }

            // An empty description also raises ArgumentNullException, not only a null one.
            if (string.IsNullOrEmpty(description))
            {
                throw new ArgumentNullException(nameof(description), "description cannot be null or empty");
            }

            BaseSW = new BaseSw();
            AppSW = new ApplicationSW();
            ConfigSW = new ConfigurationSW();
            // PartNumber and Description are inherited members set here.
            PartNumber = pPartNumber;
            BaseSW.SW = baseSoftware;
            AppSW.SW = app;
            ConfigSW.SW = config;
            Description = description;

            // The protocols are copied item by item into this kit's own list, so later changes to
            // the compatibility file's list do not reach it.
            foreach (var protocol in compat.SoftwareInfo.CommProtocolList)
            {
                _protocols.Add(protocol);
            }
        }

        /// <summary>
        /// BaseSW is not normalized.
        /// </summary>
        public override void NormalizeArrayNames()
        {
            AppSW.SW.NormalizeArrayNames();
            ConfigSW.SW.NormalizeArrayNames();
        }

        /// <summary>
        /// Each wrapper places its software under a configuration element inside the A, B or C
        /// element.
        /// </summary>
        public class ApplicationSW
        {
            [XmlElement("configuration", typeof(ApplicationCalibration))]
            public ApplicationCalibration SW { get; set; }
        }

        public class ConfigurationSW
        {
            [XmlElement("configuration", typeof(ConfigurationCalibration))]
            public ConfigurationCalibration SW { get; set; }
        }

        public class BaseSw
        {
            [XmlElement("configuration", typeof(BaseSoftware))]
            public BaseSoftware SW { get; set; }
        }
    }
}
