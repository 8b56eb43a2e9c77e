/*
 * Reads the SEM parameter text stored in a TIFF tag and copies its values into an image's metadata
 * store and, when present, into the first sub-block of the image document. WriteMetadataFromTif
 * drives the whole flow. ParseTifHeader cuts the text into name/value pairs and orders the values
 * by the name list for the detected system. ParseTifHeaderNames adds the matching key list.
 * ApplySEMData and SetSEMParameter then fill the "SEM:1" and "ShuttleAndFind:1" appliances, and
 * ApplySEMFindData with ApplyScanSettings writes stage position, scaling and beam offsets. Values
 * arrive as "number unit" strings, and ConvertToµm turns them into micrometres.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Zenlelio.Micro.Imaging.Document;
using Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.Codecs
{
	internal sealed class SEMMetadataParser
	{
		public const string TagID = "/ifd/{ushort=34118}";

		private const string TagNameScanRotationEnabled = "ScanRotationEnabled";

		private const string TagNamePixelsize = "PixelSize";

		private const string TagNameSEMDate = "Date";

		private const string TagNameSEMTime = "Time";

		private const string Date = "AP_DATE";

		private const string Time = "AP_TIME";

		private const string PixelSize = "AP_IMAGE_PIXEL_SIZE";

		private const string StageXLowLimit = "AP_STAGE_LOW_X";

		private const string StageXHighLimit = "AP_STAGE_HIGH_X";

		private const string StageYLowLimit = "AP_STAGE_LOW_Y";

		private const string StageYHighLimit = "AP_STAGE_HIGH_Y";

		private const string StageXposition = "AP_STAGE_AT_X";

		private const string StageYposition = "AP_STAGE_AT_Y";

		private const string SemType = "DP_SEM";

		/// <summary>
		/// Cached parameter list from the embedded XML resource, shared by every call through the
		/// Parameterlist property.
		/// </summary>
		private static ParameterListXML parameterlist;

		/// <summary>
		/// Built and loaded on first access and reused afterwards; the load error text is not
		/// looked at.
		/// </summary>
		public static ParameterListXML Parameterlist
		{
			get
			{
				if (parameterlist == null)
				{
					parameterlist = new ParameterListXML();
					using Stream stream = Assembly.GetAssembly(typeof(SEMMetadataParser)).GetManifestResourceStream("Zenlelio.Micro.Imaging.Imaging.Codecs._SEMTIF.SEMBase.xml");
					using StreamReader xmlStreamReader = new StreamReader(stream);
					string error;
					parameterlist.Load(xmlStreamReader, out error);
				}
				return parameterlist;
			}
		}

		/// <summary>
		/// Does nothing when metadata is null, the tag text is empty or parsing fails. Stage and
		/// working-distance values are "value unit" strings split on the first space, e.g. "12.5
		/// mm" gives 12500 µm.
		/// </summary>
		public static void WriteMetadataFromTif(string tifTagValue, ImageDocument imageDocument, ImageMetadataStore metadata)
		{
			if (metadata == null || string.IsNullOrEmpty(tifTagValue))
			{
				return;
			}
			string errormsg = string.Empty;
			if (!ParseTifHeaderNames(tifTagValue, out string[] keys, out string[] values, out string pixelsize, out string[] stagexy, out string[] stageXLimits, out string[] stageYLimits, out errormsg))
			{
				return;
			}
			double pixelsizeµm = double.NaN;
			ApplySEMData(metadata, keys, values, out pixelsizeµm);
			double stagexPositionµm = 0.0;
			double stageyPositionµm = 0.0;
			if (stagexy != null && stagexy.Length > 1)
			{
				if (!string.IsNullOrEmpty(stagexy[0]))
				{
					string[] array = stagexy[0].Split(' ');
					if (array.Length > 1)
					{
						stagexPositionµm = ConvertToµm(array[0], array[1]);
					}
				}
				if (!string.IsNullOrEmpty(stagexy[1]))
				{
					string[] array2 = stagexy[1].Split(' ');
					if (array2.Length > 1)
					{
						stageyPositionµm = ConvertToµm(array2[0], array2[1]);
					}
				}
			}
			// Uses the first key whose name contains "WorkingDistance"; values shares its indexing
			// with keys.
			int num = Array.FindIndex(keys, (string element) => element.Contains("WorkingDistance"));
			double workingDistanceMicrons = 0.0;
			if (num >= 0 && values[num] != null)
			{
				string[] array3 = values[num].Split(' ');
				if (array3.Length > 1)
				{
					workingDistanceMicrons = ConvertToµm(array3[0], array3[1]);
					// Stage, scaling and working distance are written only when the number part of
					// the working distance parses. Otherwise only the SEM parameters and the
					// application information are stored.
					double doubleFromInvariantString = PropertyConverter.GetDoubleFromInvariantString(array3[0], double.NaN);
					if (!double.IsNaN(doubleFromInvariantString))
					{
						ApplySEMFindData(imageDocument, metadata, stagexPositionµm, stageyPositionµm, pixelsizeµm, workingDistanceMicrons);
					}
				}
			}
			ApplyApplicationVersionInformation(metadata);
		}

		/// <summary>
		/// Some keys need dedicated handling and return early. Date, Time, WorkingDistance,
		/// PixelSize and the stage positions are handled by the callers and are ignored here. Any
		/// other key is set by reflection on a property of that name, first on Parameters, then on
		/// Parameters.System, and the property must accept a string.
		/// </summary>
		public static void SetSEMParameter(ImageMetadataStore imageMetadata, AppliancesSEMMetadata semData, string key, string value)
		{
			key = key.Trim();
			switch (key)
			{
			case "Detector":
			{
				// Opens the single detector "Detector:1" and makes sure at least one channel
				// exists, so channel 0 can point at it.
				InstrumentDetectorMetadata detector = imageMetadata.Information.Instrument.Detectors.Open("Detector:1");
				detector.Name = value;
				if (imageMetadata.Information.Image.Dimensions.Channels.Count < 1)
				{
					imageMetadata.Information.Image.Dimensions.Channels.SetSize(1);
				}
				DimensionChannelMetadata dimensionChannelMetadata = imageMetadata.Information.Image.Dimensions.Channels[0];
				dimensionChannelMetadata.DetectorSettings.DetectorRef.Id = detector.Id;
				return;
			}
			case "UserDisplayName":
				imageMetadata.Information.User.DisplayName = value;
				return;
			case "Date":
				return;
			case "Time":
				return;
			case "WorkingDistance":
				return;
			case "PixelSize":
				return;
			case "StageXPosition":
				return;
			case "StageYPosition":
				return;
			// Falls through to the reflection step after the switch. Each call adds another
			// microscope entry.
			case "SystemName":
			{
				semData.Parameters.System.Name = value;
				InstrumentMicroscopeMetadata instrumentMicroscopeMetadata = new InstrumentMicroscopeMetadata();
				instrumentMicroscopeMetadata.System = value;
				imageMetadata.Information.Instrument.Microscopes.Add(instrumentMicroscopeMetadata);
				break;
			}
			}
			PropertyInfo property = semData.Parameters.GetType().GetProperty(key);
			if (property != null)
			{
				property.SetValue(semData.Parameters, value, null);
				return;
			}
			property = semData.Parameters.System.GetType().GetProperty(key);
			if (property != null)
			{
				property.SetValue(semData.Parameters.System, value, null);
			}
		}

		/// <summary>
		/// Creates the ShuttleAndFind data if it is missing. Scaling is written only if the store
		/// has none yet and the pixel size is a number, so existing calibration is kept. Positions
		/// and working distance are expected in micrometres.
		/// </summary>
		public static void ApplySEMFindData(ImageDocument imageDocument, ImageMetadataStore metadata, double stageX, double stageY, double pixelsize, double workingDistanceMicrons)
		{
			string id = "ShuttleAndFind:1";
			Appliance appliance = metadata.Appliances.Open(id);
			ApplianceData applianceData = appliance.Data;
			if (!applianceData.HasShuttleAndFindData)
			{
				applianceData.ShuttleAndFindData = new AppliancesShuttleAndFindMetadata();
			}
			if (!metadata.HasScaling && !double.IsNaN(pixelsize))
			{
				metadata.Scaling[ImageDimension.X] = (UnitItem)DistanceUnitItem.FromMicrometers(pixelsize);
				metadata.Scaling[ImageDimension.Y] = (UnitItem)DistanceUnitItem.FromMicrometers(pixelsize);
				metadata.Scaling.CameraPixelDistance = new System.Windows.Size(pixelsize, pixelsize);
			}
			// Sub-block values and scan settings need at least one sub-block. The axis orientation
			// is set only in that case, with Y pointing opposite to X.
			if (imageDocument != null && imageDocument.SubBlocks.Count > 0)
			{
				imageDocument.SubBlocks[0].Metadata.StageXPosition = stageX;
				imageDocument.SubBlocks[0].Metadata.StageYPosition = stageY;
				imageDocument.SubBlocks[0].Metadata.WorkingDistance = workingDistanceMicrons;
				ApplyScanSettings(imageDocument);
				metadata.Information.Image.Dimensions.X.AxisOrientation = 1;
				metadata.Information.Image.Dimensions.Y.AxisOrientation = -1;
			}
		}

		private static void ApplyApplicationVersionInformation(ImageMetadataStore metadata)
		{
			if (metadata != null)
			{
				metadata.Information.Application.Name = ApplicationInfo.Instance.Product;
				metadata.Information.Application.Version = ApplicationInfo.Instance.Version.ToString();
			}
		}

		/// <summary>
		/// Walks keys and values by index, so values must be at least as long as keys. A null key
		/// or value is skipped. PixelSize is converted to micrometres here and never goes to
		/// SetSEMParameter. Date and Time are collected and stored together at the end. pixelsizeµm
		/// stays NaN if no pixel size parses.
		/// </summary>
		private static void ApplySEMData(ImageMetadataStore metadata, string[] keys, string[] values, out double pixelsizeµm)
		{
			int num = keys.GetLength(0);
			pixelsizeµm = double.NaN;
			if (num <= 0)
			{
				return;
			}
			string id = "ShuttleAndFind:1";
			Appliance appliance = metadata.Appliances.Open(id);
			ApplianceData applianceData = appliance.Data;
			if (!applianceData.HasShuttleAndFindData)
			{
				applianceData.ShuttleAndFindData = new AppliancesShuttleAndFindMetadata();
			}
			string id2 = "SEM:1";
			Appliance appliance2 = metadata.Appliances.Open(id2);
			if (!appliance2.Data.HasSEMData)
			{
				appliance2.Data.SEMData = new AppliancesSEMMetadata();
			}
			AppliancesSEMMetadata semData = appliance2.Data.SEMData;
			string dateString = string.Empty;
			string timeString = string.Empty;
			string scanRotationString = string.Empty;
			for (int i = 0; i < num; i++)
			{
				if (keys[i] == null || values[i] == null)
				{
					continue;
				}
				string text = keys[i];
				// Equals signs are removed and the value is trimmed before storing. The
				// scan-rotation flag is kept untrimmed for its own check.
				string value = values[i].Replace("=", string.Empty).Trim();
				if (text.Equals("PixelSize"))
				{
					string[] array = values[i].Split(' ');
					// A pixel size without a unit part is taken as micrometres.
					if (!double.TryParse(array[0], NumberStyles.Any, CultureInfo.InvariantCulture, out pixelsizeµm))
					{
						pixelsizeµm = double.NaN;
					}
					else
					{
						pixelsizeµm = ConvertToµm(array[0], array.Length > 1 ? array[1] : string.Empty);
					}
					// The stored pixel size text is the micrometre value, or NaN when it did not
					// parse.
					value = PropertyConverter.GetInvariantStringFromDouble(pixelsizeµm);
				}
				else
				{
					if (text.Equals("Date"))
					{
						dateString = value;
					}
					else if (text.Equals("Time"))
					{
						timeString = value;
					}
					if (text.Equals("ScanRotationEnabled"))
					{
						scanRotationString = values[i];
					}
					SetSEMParameter(metadata, semData, text, value);
				}
			}
			// A disabled scan rotation is stored as a zero angle, so ApplyScanSettings then
			// applies no rotation.
			if (scanRotationString.ToLowerInvariant().Equals("off"))
			{
				semData.Parameters.ScanRotation = "0.0 °";
			}
			// The same SEM data object is also attached to the ShuttleAndFind appliance.
			applianceData.SEMData = semData;
			metadata.SetImageAcquisitionDateAndTime(dateString, timeString);
		}

		/// <summary>
		/// Reads the "SEM:1" appliance from the document's own metadata, so the SEM data must
		/// already be in that store. Beam offsets need both a value and a unit. The Y offset is
		/// negated.
		/// </summary>
		private static void ApplyScanSettings(ImageDocument image)
		{
			Appliance appliance = image.Metadata.Appliances.Open("SEM:1");
			if (appliance.Data.HasSEMData && image.SubBlocks.Count > 0)
			{
				bool flag = false;
				bool hasOffsetY = false;
				bool hasRotation = false;
				double num = 0.0;
				double num2 = 0.0;
				double num3 = 0.0;
				if (appliance.Data?.SEMData?.Parameters?.BeamOffsetX != null)
				{
					string[] array = appliance?.Data?.SEMData?.Parameters.BeamOffsetX.Split(' ');
					if (array.Length >= 2)
					{
						num = ConvertToµm(array[0], array[1]);
						flag = true;
					}
				}
				if (appliance.Data?.SEMData?.Parameters?.BeamOffsetY != null)
				{
					string[] array2 = appliance?.Data?.SEMData?.Parameters.BeamOffsetY.Split(' ');
					if (array2.Length >= 2)
					{
						num2 = 0.0 - ConvertToµm(array2[0], array2[1]);
						hasOffsetY = true;
					}
				}
				if (appliance.Data?.SEMData?.Parameters?.ScanRotation != null)
				{
					string[] array3 = appliance?.Data?.SEMData?.Parameters.ScanRotation.Split(' ');
					// Only the leading number of the rotation text is used, in degrees. A value
					// that does not parse gives NaN.
					image.SubBlocks[0].Metadata.RoiRotation = PropertyConverter.GetDoubleFromInvariantString(array3[0], double.NaN);
					num3 = image.SubBlocks[0].Metadata.RoiRotation;
					hasRotation = true;
				}
				// Rotates the offset vector by the scan angle only when both offsets and the
				// rotation are known. Example: 90°, x = 1, y = -2 gives x = 2, y = 1.
				if (flag & hasOffsetY & hasRotation)
				{
					double num4 = num3 / 180.0 * Math.PI;
					double num5 = num * Math.Cos(num4) - num2 * Math.Sin(num4);
					num2 = num * Math.Sin(num4) + num2 * Math.Cos(num4);
					num = num5;
				}
				if (flag)
				{
					image.SubBlocks[0].Metadata.RoiCenterOffsetX = num;
				}
				if (hasOffsetY)
				{
					image.SubBlocks[0].Metadata.RoiCenterOffsetY = num2;
				}
			}
		}

		/// <summary>
		/// Accepts a double or a numeric string. Any other type gives 0. The unit is matched
		/// case-insensitively after trimming. Example: "5" with "nm" gives 0.005, and "2" with "mm"
		/// gives 2000. An unknown or empty unit leaves the number unchanged, so it is taken as
		/// micrometres.
		/// </summary>
		private static double ConvertToµm(object parsevalue, string parameterUnit)
		{
			double num = -1.0;
			if (parsevalue.GetType() == typeof(double))
			{
				num = (double)parsevalue;
			}
			else
			{
				if (!(parsevalue.GetType() == typeof(string)))
				{
					return 0.0;
				}
				num = PropertyConverter.GetDoubleFromInvariantString((string)parsevalue, double.NaN);
			}
			if (double.IsNaN(num))
			{
				return 1.0;
			}
			switch (parameterUnit.ToLowerInvariant().Trim())
			{
			case "m":
				num = num * 1000.0 * 1000.0;
				break;
			case "cm":
				num = num * 10.0 * 1000.0;
				break;
			case "mm":
				num *= 1000.0;
				break;
			case "nm":
				num /= 1000.0;
				break;
			case "pm":
				num /= 1000000.0;
				break;
			}
			return num;
		}

		/// <summary>
		/// Returns the values ordered by the parameter name list, together with keys in the same
		/// order from the key list. The system name for the key list is the value at the position
		/// where the ID list holds 22026. It is empty if that ID is absent or its value is null.
		/// </summary>
		private static bool ParseTifHeaderNames(string parseString, out string[] keys, out string[] values, out string pixelsize, out string[] stagexy, out string[] stageXLimits, out string[] stageYLimits, out string errormsg)
		{
			errormsg = string.Empty;
			keys = null;
			values = null;
			pixelsize = string.Empty;
			stagexy = new string[2];
			stageXLimits = new string[2];
			stageYLimits = new string[2];
			if (!ParseTifHeader(parseString, out var imageTagList, out values, out pixelsize, out stagexy, out stageXLimits, out stageYLimits, out errormsg))
			{
				return false;
			}
			string systemName = string.Empty;
			int num = Array.FindIndex(imageTagList, (int i) => i.Equals(22026));
			if (num >= 0)
			{
				systemName = values[num];
				if (systemName == null)
				{
					systemName = string.Empty;
				}
			}
			if (!Parameterlist.GetKeyList(out keys, systemName))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The text is a series of lines, alternating a parameter name line and a value line. The
		/// lines are split on CRLF through a '§' placeholder. Values are then looked up by the name
		/// list for the system given under "DP_SEM".
		/// </summary>
		private static bool ParseTifHeader(string parseString, out int[] imageTagList, out string[] values, out string pixelsize, out string[] stagexy, out string[] stageXLimits, out string[] stageYLimits, out string errormsg)
		{
			errormsg = string.Empty;
			imageTagList = null;
			values = null;
			pixelsize = string.Empty;
			stagexy = new string[2];
			stageXLimits = new string[2];
			stageYLimits = new string[2];
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// Anything before the first "DP_" or "AP_" marker is dropped, so the pairing starts on
			// a name line.
			int num = parseString.IndexOf("DP_");
			int num2 = parseString.IndexOf("AP_");
			int num3 = -1;
			// A marker at position 0 counts as found, and nothing is removed then.
			if (num >= 0 && num2 >= 0)
			{
				num3 = Math.Min(num, num2);
			}
			else if (num >= 0)
			{
				num3 = num;
			}
			else if (num2 >= 0)
			{
				num3 = num2;
			}
			if (num3 > 0)
			{
				parseString = parseString.Remove(0, num3);
			}
			parseString = parseString.Replace("\r\n", "§");
			string[] array = parseString.Split('§');
			try
			{
				for (int i = 0; i < array.Length; i += 2)
				{
					if (i + 1 >= array.Length)
					{
						break;
					}
					// Skips a pair whose value line holds neither '=' nor ':'. The loop still
					// advances by two lines.
					if (!array[i + 1].Contains('=') && !array[i + 1].Contains(':'))
					{
						continue;
					}
					// Example: "WD = 5.0 mm" splits into two parts and "5.0 mm" is stored. Lines
					// with no '=' or more than one give no entry.
					string[] array2 = array[i + 1].Split('=');
					// For date and time, everything after the first colon is kept, since the value
					// itself may contain colons. A colon at the start or none at all skips the
					// entry.
					if (array[i] == "AP_DATE" || array[i] == "AP_TIME")
					{
						int num4 = array[i + 1].IndexOf(":");
						if (num4 <= 0)
						{
							continue;
						}
						array2 = new string[2];
						array2[1] = array[i + 1].Substring(num4 + 1).Trim();
					}
					if (array2.Length == 2)
					{
						// A repeated name makes Add throw. The catch turns that into a false
						// result with a message.
						dictionary.Add(array[i], array2[1].Trim());
					}
				}
			}
			catch (Exception ex)
			{
				errormsg = "Error getting SEM Parameters from string: " + ex.Message;
				return false;
			}
			string currentSystem = string.Empty;
			if (dictionary.ContainsKey("DP_SEM"))
			{
				currentSystem = dictionary["DP_SEM"];
			}
			bool flag = false;
			flag = GetSEMParameterLists(out imageTagList, out var nameList, currentSystem, out errormsg);
			if (!flag)
			{
				return false;
			}
			// Values are aligned to the name list. Names not found in the text leave null entries.
			values = new string[nameList.Length];
			for (int i = 0; i < nameList.Length; i++)
			{
				if (dictionary.ContainsKey(nameList[i]))
				{
					values[i] = dictionary[nameList[i]];
				}
			}
			if (dictionary.ContainsKey("AP_IMAGE_PIXEL_SIZE"))
			{
				pixelsize = dictionary["AP_IMAGE_PIXEL_SIZE"];
			}
			if (dictionary.ContainsKey("AP_STAGE_AT_X"))
			{
				stagexy[0] = dictionary["AP_STAGE_AT_X"];
			}
			if (dictionary.ContainsKey("AP_STAGE_AT_Y"))
			{
				stagexy[1] = dictionary["AP_STAGE_AT_Y"];
			}
			if (dictionary.ContainsKey("AP_STAGE_LOW_X"))
			{
				stageXLimits[0] = dictionary["AP_STAGE_LOW_X"];
			}
			if (dictionary.ContainsKey("AP_STAGE_HIGH_X"))
			{
				stageXLimits[1] = dictionary["AP_STAGE_HIGH_X"];
			}
			if (dictionary.ContainsKey("AP_STAGE_LOW_Y"))
			{
				stageYLimits[0] = dictionary["AP_STAGE_LOW_Y"];
			}
			if (dictionary.ContainsKey("AP_STAGE_HIGH_Y"))
			{
				stageYLimits[1] = dictionary["AP_STAGE_HIGH_Y"];
			}
			return true;
		}

		/// <summary>
		/// Both lists come from the XML parameter list for the given system. The first failing
		/// lookup sets errormsg and returns false.
		/// </summary>
		private static bool GetSEMParameterLists(out int[] idList, out string[] nameList, string systemName, out string errormsg)
		{
			bool flag = false;
			errormsg = string.Empty;
			idList = null;
			nameList = null;
			flag = Parameterlist.GetIDList(out idList, systemName);
			if (!flag)
			{
				errormsg = "error getting parameter idtag list from xml file";
				return false;
			}
			flag = Parameterlist.GetNameList(out nameList, systemName);
			if (!flag)
			{
				errormsg = "error getting parameter namelist from xml file";
				return false;
			}
			return true;
		}
	}
}
