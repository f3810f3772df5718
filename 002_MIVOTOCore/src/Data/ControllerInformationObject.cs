/*
 * Holds a controller's identification data as a fixed table of categories, each a list of
 * elements, and fills that table from a raw info block read from the device. The default
 * constructor builds the table. ParseInfoBlock walks the block in 4-byte words, maps each word by
 * position to a reference name, and writes a formatted value and a validity flag into the matching
 * element. Two setters patch single elements by reference name. The read-only properties find
 * elements by category text plus either reference name or display name, so those strings must stay
 * in step with GenerateCategories.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CSharpFunctionalExtensions;
using MIVOTO.Core.PartNumber;
using NLog;

namespace MIVOTO.Core.Data
{
	public class ControllerInformationObject
	{
		public CompatibilityFile CompatibilityFile { get; set; }

		/// <summary>
		/// Returns the live list, not a copy, so changes made through it are seen by parsing, the
		/// setters and every property.
		/// </summary>
		public List<CategoryInformation> InformationList
		{
			get { return _categories; }
		}

		private readonly List<CategoryInformation> _categories = new List<CategoryInformation>();

		public ControllerInformationObject()
		{
			CompatibilityFileDirectory = null;
			_categories = GenerateCategories();
		}

		public ControllerInformationObject(List<CategoryInformation> list)
		{
			CompatibilityFileDirectory = null;
			// Uses the caller's list as given. The lookup properties call First, so they throw
			// InvalidOperationException if this list lacks the categories or elements they expect.
			_categories = list;
		}

		public ControllerInformationObject SetCompatibility(string val)
		{
			// Writes only the first ApplSwBuildID element found across all categories, and does
			// nothing if there is none. It returns this so calls can be chained.
			// CompatibilityNumber reads the same element back through its display name.
			var item = _categories.SelectMany(x => x.Elements).FirstOrDefault(x => x.RefName == "ApplSwBuildID");
			if (item != null)
			{
				item.Value = val;
			}

			return this;
		}

		public ControllerInformationObject SetHwCompatibility(string val)
		{
			// Same pattern for ApplHwCompatNum, which HwCompatibilityNumber reads back as
			// "Software HW".
			var item = _categories.SelectMany(x => x.Elements).FirstOrDefault(x => x.RefName == "ApplHwCompatNum");
			if (item != null)
			{
				item.Value = val;
			}

			return this;
		}

		/// <summary>
		/// Elements built here with a null reference name (the checksums, names and Dash ID) can
		/// never be matched by ParseInfoBlock or the setters, so this class never changes their
		/// values.
		/// </summary>
		private static List<CategoryInformation> GenerateCategories()
		{
			var rv = new List<CategoryInformation>();

			//Serial Numbers
			var serialNumber = new List<ElementInformation>();
			var i1 = new ElementInformation("PCB Alpha", "BoardSerialNumHigh", 128, 10, "uint32_T", "decimal", "LV_SERIAL_NUMBER_HIGH");
			var i2 = new ElementInformation("PCB", "BoardSerialNumLow", 128, 0, "uint32_T", "serial", "LV_SERIAL_NUMBER");
			var i3 = new ElementInformation("Hardware Assembly", "AssySerialNum", 143, -1, "uint32_T", "serial", "LV_MIVOTO_SERIAL_NUMBER");

			serialNumber.Add(i1);
			serialNumber.Add(i2);
			serialNumber.Add(i3);

			var serial = new CategoryInformation("Serial Number", 0, 119, serialNumber);

			rv.Add(serial);

			//PartNumbers
			var PartNumberI = new List<ElementInformation>();
			var i4 = new ElementInformation("Software", "ApplSwPartNum", 129, 1, "uint32_T", "Bpn", "LV_PART_NUMBER");
			var i5 = new ElementInformation("Boot Software", "BootSwPartNum", 130, 1, "uint32_T", "Bpn", string.Empty);
			var i6 = new ElementInformation("Configuration", "ConfigDataPartNum", 135, 1, "uint32_T", "Cpn", "LV_CONFIG_NUMBER");
			var i7 = new ElementInformation("Application", "ApplDataPartNum", 136, 1, "uint32_T", "Apn", "LV_APPLICATION_NUMBER");
			var i8 = new ElementInformation("Application Defaults", "DfltApplDataPartNum", 137, 1, "uint32_T", "Apn", "LV_APPLICATION_NUMBER");
			var i9 = new ElementInformation("S-Software", "SwAssyPartNum", 151, 2, "uint32_T", "Spn", string.Empty);
			// SwKAssyPartNum is the last name in ParseInfoBlock's header order, so it is filled
			// only when the block reaches that far.
			var i14 = new ElementInformation("K-Software", "SwKAssyPartNum", 0, -1, "uint32_T", "Kpn", "LV_KOMPONENT_SWNUM");

			PartNumberI.Add(i4);
			PartNumberI.Add(i5);
			PartNumberI.Add(i6);
			PartNumberI.Add(i7);
			PartNumberI.Add(i8);
			PartNumberI.Add(i9);
			PartNumberI.Add(i14);

			var part = new CategoryInformation("Part Number", 1, 119, PartNumberI);

			rv.Add(part);

			//Identifier Number
			var IdentifierNumberI = new List<ElementInformation>();
			var i10 = new ElementInformation("Software", "ApplSwBuildID", 129, 2, "uint32_T", "hex", "LV_SW_NUMBER");
			var i11 = new ElementInformation("Boot Software", "BootBuildID", 130, -1, "uint32_T", "hex", string.Empty);

			IdentifierNumberI.Add(i10);
			IdentifierNumberI.Add(i11);

			var identifier = new CategoryInformation("Identifier Number", 2, 119, IdentifierNumberI);

			rv.Add(identifier);

			//Compatibility
			var CompatI = new List<ElementInformation>();
			var i12 = new ElementInformation("Software HW", "ApplHwCompatNum", 129, 3, "uint32_T", "hex", string.Empty);
			var i13 = new ElementInformation("Boot HW", "BootHwCompatNum", 130, 3, "uint32_T", "hex", string.Empty);
			var i15 = new ElementInformation("Configuration", "RequiredConfigDataCompat", 130, -1, "uint32_T", "hex", string.Empty);
			var i16 = new ElementInformation("Application", "RequiredApplDataCompat", 130, -1, "uint32_T", "hex", string.Empty);

			CompatI.Add(i12);
			CompatI.Add(i13);
			CompatI.Add(i15);
			CompatI.Add(i16);

			var compat = new CategoryInformation("Compatibility", 3, 68, CompatI);

			rv.Add(compat);

			//Checksum
			var i17 = new ElementInformation("Software", null, 129, 4, "uint16_T", "hex", "LV_SW_CHECKSUM");
			var i18 = new ElementInformation("Configuration Parameters", null, 135, 4, "uint16_T", "hex", "LV_CONFIG_CHECKSUM");
			var i19 = new ElementInformation("Application Parameters", null, 136, 4, "uint16_T", "hex", string.Empty);
			var i20 = new ElementInformation("Application Default Parameters", null, 137, 4, "uint16_T", "hex", string.Empty);

			var checksums = new List<ElementInformation>
			{
				i17,
				i18,
				i19,
				i20
			};

			var keychecks = new CategoryInformation("Checksum", 4, 68, checksums);

			rv.Add(keychecks);

			//Name
			var i21 = new ElementInformation("Software", null, 129, 5, "string", string.Empty, "LV_SW_VERSION");
			// BootSWString finds this element by its display name "Boot Software" inside the
			// "Name" category.
			var i22 = new ElementInformation("Boot Software", null, 130, -1, "string", string.Empty, string.Empty);

			var names = new List<ElementInformation>
			{
				i21,
				i22
			};

			var name = new CategoryInformation("Name", 5, 119, names);

			rv.Add(name);

			//Service
			var i23 = new ElementInformation("Dash ID", null, 141, -1, "uint32_T", "whole", "LV_TOOL_NUMBER");
			var i24 = new ElementInformation("Service ID", "TechServiceID", 111, -1, "uint32_T", "string", string.Empty);
			var i25 = new ElementInformation("Tool Compatibility", "ToolCompatLevel", 111, -1, "uint32_T", "whole", string.Empty);
			// PageSize parses this element's Value as a uint, so whatever the parser writes here
			// must be plain digits for a nonzero page size.
			var i26 = new ElementInformation("Page Size", "BlockDataSize", -1, -1, "uint32_T", "decimal", string.Empty);


			var services = new List<ElementInformation>
			{
				i23,
				i24,
				i25,
				i26
			};

			var service = new CategoryInformation("Service", 9, 119, services);

			rv.Add(service);

			return rv;
		}

		/// <summary>
		/// Fills elements in place and returns this. A block that is empty or not a whole number of
		/// 4-byte words throws MIVOTODataLinkException, and the message includes the block bytes as
		/// hex.
		/// </summary>
		public ControllerInformationObject ParseInfoBlock(byte[] block)
		{
			var convert = new MIVOTOConvert(true);

			//Test for to short and not even 4
			if (block.Length >= 4 && block.Length % 4 == 0)
			{
				// The list order is the block layout: word k belongs to the k-th name. AssyPartNum
				// has no element in the default table, so its word is read and skipped. Reordering
				// these entries shifts every later field.
				var nameTypeList = new List<HeaderInfo>
				{
					new HeaderInfo
					{
						RefName = "ApplSwBuildID",
					},
					new HeaderInfo
					{
						RefName = "BoardSerialNumLow",
					},
					new HeaderInfo
					{
						RefName = "BoardSerialNumHigh",
					},
					new HeaderInfo
					{
						RefName = "BootBuildID",
					},
					new HeaderInfo
					{
						RefName = "BootSwPartNum",
					},
					new HeaderInfo
					{
						RefName = "BootHwCompatNum",
					},
					new HeaderInfo
					{
						RefName = "AssySerialNum",
					},
					new HeaderInfo
					{
						RefName = "AssyPartNum",
					},
					new HeaderInfo
					{
						RefName = "ApplSwPartNum",
					},
					new HeaderInfo
					{
						RefName = "ConfigDataPartNum",
					},
					new HeaderInfo
					{
						RefName = "ApplDataPartNum",
					},
					new HeaderInfo
					{
						RefName = "DfltApplDataPartNum",
					},
					new HeaderInfo
					{
						RefName = "ApplHwCompatNum",
					},
					new HeaderInfo
					{
						RefName = "SwAssyPartNum",
					},
					new HeaderInfo
					{
						RefName = "RequiredConfigDataCompat",
					},
					new HeaderInfo
					{
						RefName = "RequiredApplDataCompat",
					},
					new HeaderInfo
					{
						RefName = "ToolCompatLevel",
					},
					new HeaderInfo
					{
						RefName = "TechServiceID",
					},
					new HeaderInfo
					{
						RefName = "BlockDataSize",
					},
					new HeaderInfo
					{
						RefName = "SwKAssyPartNum",
					},
				};

				var index = 0;

				// An ArgumentException stops parsing silently and keeps the values already
				// written. One way this happens is when TechServiceID is the last whole word, so
				// its second word is missing.
				try
				{
					// The flattened list holds the same element objects, so writes through it
					// update the categories.
					var newList = _categories.SelectMany(x => x.Elements).ToList();

					for (var i = 0; i < block.Length; i += 4)
					{
						// Words beyond the 20 header names are ignored.
						if (index >= nameTypeList.Count)
						{
							break;
						}

						var headerBlock = new byte[4];

						Array.Copy(block, i, headerBlock, 0, 4);

						// Every element with this reference name receives the value, so duplicates
						// stay identical.
						var el = newList.Where(n => n.RefName == nameTypeList[index].RefName).ToList();

						if (el.Any())
						{
							// TechServiceID spans two words: first a message word, then a version
							// word, stored as version followed by message. The inner i += 4
							// combined with the loop's step skips both words. With the default
							// order, words 0 to 16 take one name each, TechServiceID takes bytes
							// 68 to 75, BlockDataSize takes bytes 76 to 79 and SwKAssyPartNum
							// takes bytes 80 to 83. A full block is therefore 84 bytes.
							if (el.Any(x => x.RefName == "TechServiceID"))
							{
								var ele = el.First();

								var messageResult = convert.ByteArrayRawToString(headerBlock, "string", 1, 0);

								i += 4;
								headerBlock = new byte[4];

								Array.Copy(block, i, headerBlock, 0, 4);

								var version = convert.ByteArrayRawToString(headerBlock, "string", 1, 0);

								ele.Value = version.ValueAsString + messageResult.ValueAsString;
								ele.IsValid = true;
							}
							else
							{
								foreach (var item in el)
								{
									// Each word is read as an unsigned 32-bit value, then
									// formatted by the element's Format with en-US culture.
									// Elements sharing a name can therefore render the same word
									// differently.
									var valueReturn = convert.ByteArrayRawToString(headerBlock, "U32", 1, 0);

									var value = MIVOTOConvert.U32Convert(item.Format, valueReturn.ValueAsNumber, new CultureInfo("en-us"));

									item.Value = value;
									item.IsValid = true;
								}
							}
						}

						// The index advances even when no element matches, which keeps the names
						// aligned with word positions.
						index++;
					}
				}
				catch (ArgumentException)
				{
				}

				return this;
			}

			throw new MIVOTODataLinkException("Controller info block not completly read. " + BitConverter.ToString(block), MIVOTODataLinkException.ExceptionReason.MissingData);
		}

		public override string ToString()
		{
			return ToString(",");
		}

		/// <summary>
		/// Only elements marked valid are printed, with trailing or leading NUL characters trimmed.
		/// Every category heading is printed even when none of its elements are valid.
		/// </summary>
		public virtual string ToString(string listSeparator)
		{
			var sb = new StringBuilder("**Controller Information**");

			sb.AppendLine();

			foreach (var item in _categories)
			{
				sb.AppendLine("-" + item.CategoryString + "-");
				foreach (var element in item.Elements)
				{
					if (element.IsValid)
					{
						sb.Append(element.ElementName);
						sb.Append(listSeparator);
						sb.AppendLine(element.Value.Trim('\0'));
					}
				}
				sb.AppendLine();
			}

			return sb.ToString();
		}

		public string ServiceID
		{
			get
			{
				// Throws if there is no "Service" category, and returns an empty string if it has
				// no TechServiceID element. Otherwise the stored value and CompatibilityNumber are
				// passed to GetCPNumber.
				var item = _categories.First(n => n.CategoryString.Equals("Service")).Elements
					.FirstOrDefault(x => x.RefName == "TechServiceID");
				if (item != null)
				{
					var cpInfo = new CPInformation();
					return cpInfo.GetCPNumber(item.Value, CompatibilityNumber);
				}

				return "";
			}
		}

		public uint PageSize
		{
			get
			{
				var item = _categories.First(n => n.CategoryString.Equals("Service")).Elements
					.FirstOrDefault(x => x.RefName == "BlockDataSize");
				// Returns 0 when the element is missing or its value is not a valid uint, so
				// callers must treat 0 as unknown.
				if (item != null
					&& uint.TryParse(item.Value, out var size))
				{
					return size;
				}

				return 0u;
			}
		}

		public string MIVOTOSerialNumber
		{
			get
			{
				// Returns the stored string unchanged. It throws if the category or the
				// AssySerialNum element is absent.
				return _categories.Where(n => n.CategoryString.Equals("Serial Number"))
					.Select(n => n.Elements.Where(j => j.RefName.Equals("AssySerialNum"))
						.Select(j => j.Value).First()).First();
			}
		}

		public MivotoPn SSoftwarePartNumber
		{
			get
			{
				// Each part-number property parses the stored text with MivotoPn.Parse, so it
				// depends on that element having been filled in a form Parse accepts.
				return MivotoPn.Parse(_categories.Where(n => n.CategoryString.Equals("Part Number"))
					.Select(n => n.Elements.Where(j => j.RefName.Equals("SwAssyPartNum"))
						.Select(j => j.Value).First()).First());
			}
		}

		public MivotoPn KSoftwarePartNumber
		{
			get
			{
				return MivotoPn.Parse(_categories.Where(n => n.CategoryString.Equals("Part Number"))
					.Select(n => n.Elements.Where(j => j.RefName.Equals("SwKAssyPartNum"))
						.Select(j => j.Value).First()).First());
			}
		}

		public MivotoPn SoftwarePartNumber
		{
			get
			{
				// Matches by display name, not reference name. "Software" within "Part Number" is
				// ApplSwPartNum, so renaming the display text in GenerateCategories breaks this
				// lookup.
				return MivotoPn.Parse(_categories.Where(n => n.CategoryString.Equals("Part Number"))
					.Select(n => n.Elements.Where(j => j.ElementName.Equals("Software"))
						.Select(j => j.Value).First()).First());
			}
		}
		public MivotoPn ApplicationPartNumber
		{
			get
			{
				// The match is exact, so "Application" selects ApplDataPartNum and never
				// "Application Defaults".
				return MivotoPn.Parse(_categories.Where(n => n.CategoryString.Equals("Part Number"))
					.Select(n => n.Elements.Where(j => j.ElementName.Equals("Application"))
						.Select(j => j.Value).First()).First());
			}
		}

		public MivotoPn ConfigurationPartNumber
		{
			get
			{
				return MivotoPn.Parse(_categories.Where(n => n.CategoryString.Equals("Part Number"))
					.Select(n => n.Elements.Where(j => j.ElementName.Equals("Configuration"))
						.Select(j => j.Value).First()).First());
			}
		}

		public string BootSWString
		{
			get
			{
				return _categories.Where(n => n.CategoryString.Equals("Name"))
					.Select(n => n.Elements.Where(j => j.ElementName.Equals("Boot Software"))
						.Select(j => j.Value).First()).First();
			}
		}

		public MivotoPn BootSwPN
		{
			get
			{
				return MivotoPn.Parse(_categories.Where(n => n.CategoryString.Equals("Part Number"))
							.Select(n => n.Elements.Where(j => j.RefName.Equals("BootSwPartNum"))
								.Select(j => j.Value).First()).First());
			}
		}

		public string CompatibilityNumber
		{
			get
			{
				// "Software" under "Identifier Number" is the ApplSwBuildID element that
				// SetCompatibility writes.
				return _categories.Where(n => n.CategoryString.Equals("Identifier Number"))
					.Select(n => n.Elements.First(j => j.ElementName.Equals("Software")
					)).First().Value;
			}
		}

		public string HwCompatibilityNumber
		{
			get
			{
				return _categories.Where(n => n.CategoryString.Equals("Compatibility"))
					.Select(n => n.Elements.First(j => j.ElementName.Equals("Software HW")
					)).First().Value;
			}
		}

		public string ControllerBoardSerialNumber
		{
			get
			{
				var serialNumber = string.Empty;
				// The high word, when usable, becomes a text prefix. The low word becomes an
				// 8-digit zero-padded number.
				var high = _categories.Where(n => n.CategoryString.Equals("Serial Number"))
					.Select(n => n.Elements.Where(j => j.RefName.Equals("BoardSerialNumHigh"))
						.Select(j => j.Value).First()).First();

				var low = _categories.Where(n => n.CategoryString.Equals("Serial Number"))
					.Select(n => n.Elements.Where(j => j.RefName.Equals("BoardSerialNumLow"))
						.Select(j => j.Value).First()).First();

				// A low value that is not all digits is replaced by "0". Digits beyond the uint
				// range still make Convert.ToUInt32 throw.
				if (!Regex.IsMatch(low, @"^\d+$"))
				{
					low = "0";
				}

				// 4294967295 is uint.MaxValue, which is skipped like an empty value. A non-numeric
				// high value makes Convert.ToUInt32 throw FormatException.
				if (!string.IsNullOrEmpty(high)
					&& high != "4294967295")
				{
					// The uint's bytes are reversed from BitConverter order and read as ASCII. For
					// example, on a little-endian machine, high 1094856753 (0x41423031) gives
					// bytes 41 42 30 31, which read as "AB01". With low "1234" the result is
					// "AB0100001234". High 0 gives four NUL characters, which fails the
					// letter-or-digit check, so only "00001234" is returned.
					serialNumber = Encoding.ASCII.GetString(BitConverter.GetBytes(Convert.ToUInt32(high)).Reverse().ToArray());
					if (!serialNumber.All(char.IsLetterOrDigit))
					{
						serialNumber = string.Empty;
					}
				}

				serialNumber += Convert.ToUInt32(low).ToString("D8");

				return serialNumber;
			}
		}

		public DirectoryInfo CompatibilityFileDirectory { get; set; }

		public IEnumerable<KeyValuePair<string, string>> ValidItems
		{
			get
			{
				// Evaluated lazily, so each enumeration reflects the current validity flags. Keys
				// have the form "Category - Element".
				return _categories.SelectMany(
					n => n.Elements.Where(h => h.IsValid),
					(n, j) => new KeyValuePair<string, string>(n.CategoryString + " - " + j.ElementName, j.Value));
			}
		}
	}
}
