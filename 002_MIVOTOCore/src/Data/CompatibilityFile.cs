/*
 * Models a compatibility file as XML: variable sections plus options and software info, serialized
 * under a compatibility root. It is built either from flat variables, grouped into sections by
 * name prefix, or from ready-made sections. Both paths reject null or empty input. Lookups go
 * through the section indexer, which GetNativeDataAddressSize, GetProcessorType and
 * FindCompatibilityVariable all rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
	[Serializable]
	[XmlRoot("compatibility")]
	public class CompatibilityFile
	{
		#region Constructors

		private CompatibilityFile()
		{
		}

		public CompatibilityFile(List<CompatibilityVariable> variables, string compatibilityNumber, CompatibilityFileOptions options, CompatibilityFileSoftwareInfo softwareInfo)
		{
			if (variables == null)
			{
				throw new ArgumentNullException("variables", "Must supply list of CompatibilityVariable.  It cannot be null.");
			}

			if (!variables.Any())
			{
				throw new ArgumentOutOfRangeException("variables", "List of CompatibilityVariable cannot be empty.");
			}

			if (string.IsNullOrEmpty(compatibilityNumber))
			{
				throw new ArgumentNullException("compatibilityNumber", "Must supply a compatibility number.  Cannot be empty or null.");
			}

			if (options == null)
			{
				throw new ArgumentNullException("options", "Options cannot be null.");
			}

			if (softwareInfo == null)
			{
				throw new ArgumentNullException("softwareInfo", "SoftwareInfo cannot be null.");
			}

			// Create variables

			_compatibilityNumber = compatibilityNumber;
			Options = options;
			SoftwareInfo = softwareInfo;

			// The section name is the text before the first underscore, so "A_Speed" and "A_Temp"
			// go to section "A" and "B_Mode" goes to "B". A name with no underscore becomes its
			// own section. Groups keep the order in which each prefix first appears.
			var sectionVariableLists = variables
				.Select(x => new { section = x.VariableName.Split('_')[0], value = x });

			Sections = sectionVariableLists
				.GroupBy(x => x.section).Select(s => new CompatibilitySection(s.Key, _compatibilityNumber, s.ToList().Select(x => x.value).ToList(), 0))
				.ToList();
		}

		/*
		 *  Create a new compatibility file from existing sections
		 */

		public CompatibilityFile(List<CompatibilitySection> sections, string compatibilityNumber, CompatibilityFileOptions options, CompatibilityFileSoftwareInfo softwareInfo)
		{
			if (sections == null)
			{
				throw new ArgumentNullException("sections", "Must supply list of CompatibilitySection.  It cannot be null.");
			}

			if (!sections.Any())
			{
				throw new ArgumentOutOfRangeException("sections", "List of CompatibilitySection cannot be empty.");
			}

			if (string.IsNullOrEmpty(compatibilityNumber))
			{
				throw new ArgumentNullException("compatibilityNumber", "Must supply a compatibility number.  Cannot be empty or null.");
			}

			Options = options ?? throw new ArgumentNullException("options", "Options cannot be null.");
			SoftwareInfo = softwareInfo ?? throw new ArgumentNullException("softwareInfo", "SoftwareInfo cannot be null.");

			_compatibilityNumber = compatibilityNumber;
			Sections = sections;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Reads the number from the first section rather than from the stored constructor
		/// argument. It throws if Sections is empty or null.
		/// </summary>
		public string CompatibilityNumber => Sections.First().SectionNumber;

		[XmlElement("variableSection")]
		public List<CompatibilitySection> Sections { get; set; }

		[XmlElement("options")]
		public CompatibilityFileOptions Options
		{
			get => _options;
			set => _options = value;
		}

		[XmlElement("softwareInfo")]
		public CompatibilityFileSoftwareInfo SoftwareInfo
		{
			get => _softwareInfo;
			set => _softwareInfo = value;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Matches the section name exactly and case-sensitively. It returns null when nothing
		/// matches, so callers that dereference the result will throw.
		/// </summary>
		public CompatibilitySection this[string sectionVar] => Sections.FirstOrDefault(n => n.SectionName.Equals(sectionVar));

		public DataAddressSize GetNativeDataAddressSize()
		{
			var size = DataAddressSize.SixteenBitAddress;

			// Compares the first two variables of section "A". If their offsets differ by exactly
			// as much as their addresses, the data is byte-addressed. For example, addresses 0x100
			// and 0x104 with offsets 0 and 4 give 4 − 4 = 0, which means eight-bit; offsets 0 and
			// 8 give a nonzero result, which means sixteen-bit. Section "A" must exist and hold at
			// least two variables.
			uint sectionSpan = this["A"].Variables[1].Address - this["A"].Variables[0].Address;

			if ((this["A"].Variables[1].AddressOffset - this["A"].Variables[0].AddressOffset - sectionSpan) == 0)
			{
				size = DataAddressSize.EightBitAddress;
			}

			return size;
		}

		public MIVOTOProcessorType GetProcessorType()
		{
			if (GetNativeDataAddressSize() != DataAddressSize.EightBitAddress)
			{
				return MIVOTOProcessorType.SixteenBit;
			}

			return MIVOTOProcessorType.EightBit;
		}

		/// <summary>
		/// The prefix before the first underscore picks the section, matched case-sensitively,
		/// while the variable name is matched ignoring case. A missing section throws
		/// NullReferenceException, and two matching names throw InvalidOperationException.
		/// </summary>
		public CompatibilityVariable FindCompatibilityVariable(string variableName)
		{
			var parts = variableName.Split('_');

			return this[parts[0]].Variables.SingleOrDefault(x => x.VariableName.Equals(variableName, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Turns any exception from FindCompatibilityVariable, such as a missing section or
		/// duplicate names, into false with a null variable.
		/// </summary>
		public bool TryFindCompatibilityVariable(string variableName, out CompatibilityVariable variable)
		{
			try
			{
				variable = FindCompatibilityVariable(variableName);
				return variable != null;
			}
			catch (Exception)
			{
				variable = null;
				return false;
			}
		}

		public void Save(string fullFilePath)
		{
			var declaration = new XDeclaration("1.0", "UTF-8", "yes");
			var stylesheet = new XProcessingInstruction("xml-stylesheet", " type=\"text/xsl\" href=\"\\\\stylesheets.example\\StyleSheets\\compatibility.xsl\"");

			// Wraps the serialized element with a UTF-8 declaration and an xml-stylesheet
			// instruction. It keeps the result in _generatedCompatibility, then writes it to the
			// path.
			var element = XmlUtility.GetXElementFromSerialization<CompatibilityFile>(this);
			_generatedCompatibility = new XDocument(declaration, stylesheet, element);

			_generatedCompatibility.Save(fullFilePath);
		}

		#endregion

		#region Private Variables

		private string _compatibilityNumber;

		private XDocument _generatedCompatibility = new XDocument();

		private CompatibilityFileOptions _options = new CompatibilityFileOptions();
		private CompatibilityFileSoftwareInfo _softwareInfo = new CompatibilityFileSoftwareInfo();

		#endregion
	}

	public static class CompatibilityExtensions
	{
		/// <summary>
		/// Keys S, O, H, L, Q, A, D, U and N must all be present, or KeyNotFoundException is
		/// thrown. Empty values fall back to defaults: S to 1, O to 0, H to double.MaxValue, L to
		/// double.MinValue and Q to 1. The values "inf" and "-inf" map to the infinities.
		/// </summary>
		public static CompatibilityVariable ToCompatibilityVariable(this CodeFileVariable v)
		{
			double sfc;
			double offset;
			double high;
			double low;
			double order;

			sfc = string.IsNullOrEmpty(v.CommentBlockData["S"]) ? 1 : Convert.ToDouble(v.CommentBlockData["S"]);
			offset = string.IsNullOrEmpty(v.CommentBlockData["O"]) ? 0 : Convert.ToDouble(v.CommentBlockData["O"]);
			high = string.IsNullOrEmpty(v.CommentBlockData["H"]) ? double.MaxValue : v.CommentBlockData["H"].Equals("inf", StringComparison.CurrentCultureIgnoreCase) ? double.PositiveInfinity : Convert.ToDouble(v.CommentBlockData["H"]);
			low = string.IsNullOrEmpty(v.CommentBlockData["L"]) ? double.MinValue : v.CommentBlockData["L"].Equals("-inf", StringComparison.InvariantCultureIgnoreCase) ? double.NegativeInfinity : Convert.ToDouble(v.CommentBlockData["L"]);
			order = string.IsNullOrEmpty(v.CommentBlockData["Q"]) ? 1 : Convert.ToDouble(v.CommentBlockData["Q"]);

			// A must parse as a hexadecimal byte, such as "1F" (31), or Convert throws. The
			// constructor still receives the original string.
			var access = Convert.ToByte(v.CommentBlockData["A"], 16);

			return new CompatibilityVariable(v.IsByte, v.Address, v.Offset, v.DataType, v.VectorLength, v.Size, v.VarName, v.CommentBlockData["D"], sfc, offset, low, high, order, v.CommentBlockData["A"])
			{
				Unit = v.CommentBlockData["U"],
				PrettyName = v.CommentBlockData["N"],
				VariableNameRaw = v.VarName
			};
		}
	}
}
