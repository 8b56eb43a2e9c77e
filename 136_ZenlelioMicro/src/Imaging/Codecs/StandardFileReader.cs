/*
 * Builds an ImageDocument from a standard bitmap file and the files stored around it.
 * InitializeImageDocument first looks for an Av4 XML metadata file in a companion folder or beside
 * the image; if it finds one, it reads root tags, X/Y scaling and layers from it. It then decodes
 * through WIC either the base file or each satellite file in the companion folder, and turns every
 * frame into a sub-block whose bounds come from the Av4 dimension string or from a suffix in the
 * file name. Afterwards it merges an optional navigator or exported XML file, collects the raw WIC
 * metadata tags and passes two known TIFF tags to their parsers. The static helpers only read
 * files and XML and keep no state between calls.
 */
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Metadata;
using System.Linq;
using System.Diagnostics;
using System;
using System.Xml;
using System.Text;
using Zenlelio.Micro.Diagnostics;

#region Namespaces

#endregion

namespace Zenlelio.Micro.Imaging.Codecs
{
	/// <summary>
	/// Has no fields. Every helper is static except InitializeImageDocument, and that method uses
	/// its instance only as the owner passed to the timing section.
	/// </summary>
	class StandardFileReader
	{
		#region Constructors
		#endregion

		#region Event Raisers
		#endregion
		
		#region Methods
		#region Public
		#region static
		/// <summary>
		/// Prefers '_meta.xml' inside a '&lt;base&gt;_Files' folder and otherwise falls back to
		/// '&lt;base&gt;_meta.xml' beside the image. If the folder exists, only the file inside it
		/// is checked. Returns null when the image or the chosen metadata file is missing.
		/// </summary>
		public static string GetMetadataFileName(string baseFileName)
		{
			if (!File.Exists(baseFileName))
				return null;

			string metadataFileName;
			if (Directory.Exists(baseFileName + "_Files"))
				metadataFileName = Path.Combine(baseFileName + "_Files", "_meta.xml");
			else
				metadataFileName = baseFileName + "_meta.xml";

			if (!File.Exists(metadataFileName))
				return null;

			return metadataFileName;
		}
		
		/// <summary>
		/// Finds exported XML that lists this image by name and returns the metadata file that sits
		/// next to that XML. Returns null when the image is missing, when no info file lists it, or
		/// when none of the derived files exist.
		/// </summary>
		public static string GetExportMetadataFileName(string imageFullFileName)
		{	
			if (!File.Exists(imageFullFileName))
				return null;
				
			string imageFileName = Path.GetFileName(imageFullFileName);
			string imagePath = Path.GetDirectoryName(imageFullFileName);
			string filename = "info.xml";					
			string pattern = "*" + filename;
			// Only the top level of the image's own folder is searched. The '*info.xml' pattern
			// matches plain 'info.xml' as well as names such as 'scan_info.xml'.
			string[] fileNames = Directory.GetFiles(imagePath, pattern);
			
			if (fileNames != null)
			{
                foreach (string infoFullFileName in fileNames)
                {
                    System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(infoFullFileName);
                    foreach (System.Xml.Linq.XElement element in doc.Elements())
                    {
                        IXStorage storage = new XStorage(element);
                        IXStorage[] imageElements = storage.GetElements("Image");
                        foreach (IXStorage image in imageElements)
                        {
                            IXStorage fileNameElement = image.GetElement("Filename");
                            if (fileNameElement != null)
                            {
                                // Filename values are URI-escaped, so 'my%20image.tif' becomes 'my
                                // image.tif' before the case-sensitive comparison with the image's
                                // file name.
                                string iFileName = Uri.UnescapeDataString(fileNameElement.Value);
                                if (iFileName == imageFileName) // the file names are equal
                                {
                                    // For 'scan_info.xml' this tries 'scan_meta.xml' first and, if
                                    // that is missing, 'scan_metadata.xml'. The first existing
                                    // file ends the whole search.
                                    string zenMetadataFileName = infoFullFileName.Replace("info", "meta");
                                    if (File.Exists(zenMetadataFileName))
                                        return zenMetadataFileName;

                                    string imageJMetadataFileName = infoFullFileName.Replace("_info", "_metadata");
                                    if (File.Exists(imageJMetadataFileName))
                                        return imageJMetadataFileName;
                                }
                            }
                        }   
                    }
                }
			}
			
			return null;
		}
		#endregion

		/// <summary>
		/// Collects the files in '&lt;base&gt;_files' whose lowercase names start with the base
		/// name without its extension followed by '_'. Returns an empty list when that folder does
		/// not exist.
		/// </summary>
		public static List<FileInfo> GetSatelliteFileInfos(string
            baseFileName)
		{
			List<FileInfo> fileInfos = new List<FileInfo>();
			FileInfo baseFileInfo = new FileInfo(baseFileName);
			string companionDirectory = baseFileName + "_files";
			
			if (Directory.Exists(companionDirectory))
			{
				string[] fileNames = Directory.GetFiles(companionDirectory);
				string baseFileNameExtension = baseFileInfo.Extension;
                // For 'Scan.tif' the extension '.tif' is cut off and the pattern becomes 'scan_'.
                // That pattern matches 'Scan_c1.tif' or 'scan_t2.png' in any letter case.
                string pattern = baseFileInfo.Name.Substring(0,
                    baseFileInfo.Name.Length - baseFileNameExtension.Length).ToLowerInvariant() + "_";
				
				foreach (string fileName in fileNames)
				{
					FileInfo fileInfo = new FileInfo(fileName);
                    string lowerCaseFileName = fileInfo.Name.ToLowerInvariant();
										
                    // Files are kept whatever their extension. InitializeImageDocument later skips
                    // those whose extension differs from the base file's.
                    if (lowerCaseFileName.StartsWith(pattern))
						fileInfos.Add(fileInfo);
				}
			}

			return fileInfos;
		}
        #endregion

		#region Protected
		#endregion

		#region Private
        #region static
		/// <summary>
		/// Fills imageDocument in a fixed order: Av4 root metadata, then one sub-block per decoded
		/// frame of each file, then document-level XML, raw codec tags and, for plain single files,
		/// a scaling reset. disableFileNameParsing turns off reading subset bounds from non-Av4
		/// file names.
		/// </summary>
		public void InitializeImageDocument(ImageCodec codec, string baseFileName, ImageDocument imageDocument, bool disableFileNameParsing)
		{
			TimingSection timingSection = new TimingSection(this, "InitializeImageDocument", "Imaging");
			{
                FileInfo baseFileInfo = new FileInfo(baseFileName);
                // Null unless both the image and an Av4 '_meta.xml' exist. A non-null value
                // switches the whole load to the Av4 path through isAv4File.
                var metadataFileName = GetMetadataFileName(baseFileName);
                var satelliteFileList = GetSatelliteFileInfos(baseFileName);
                XmlDocument av4InfoDocument = null;
                bool isAv4File = false;
                ZviTagCollection baseFileTags = null;
				
				if (metadataFileName != null)
				{ // AV4
                    isAv4File = true;
                    av4InfoDocument = OpenAV4MetadataFile(metadataFileName);
                    if (av4InfoDocument != null)
                    {
                        // Missing nodes give null here, and each of the three readers below
                        // returns null for a null element, so an absent section leaves the
                        // document metadata untouched.
                        var rootTagsElement = av4InfoDocument.SelectSingleNode("ROOT/Tags");
                        var scalingElement = av4InfoDocument.SelectSingleNode("ROOT/Scaling");
                        var layersElement = av4InfoDocument.SelectSingleNode("ROOT/Layers");
                        // baseFileTags is kept for the first frame below. There, files without
                        // per-satellite tags fall back to these root tags.
                        baseFileTags = GetAvTags(rootTagsElement as XmlElement);
                        TagsToMetadataConverter.SetImageMetadataFromZviTags(baseFileTags, imageDocument.Metadata);
                        Scaling scaling = GetScalingFromAv4XmlFormat(scalingElement as XmlElement);
                        if (scaling != null)
                        {
                            imageDocument.Metadata.Scaling = scaling;
                        }
                        var layers = GetAV4Layers(layersElement as XmlElement);
                        if (layers != null)
                        {
                            var layersConverter = new ZiplLayersToLayersConverter();
                            layersConverter.DoConvert(layers);
                            imageDocument.Metadata.Layers = layersConverter.Layers;
                        }
                    }
				}

                // Without a companion folder the base file becomes the only entry, so the loop
                // below still loads the image.
                if (satelliteFileList.Count == 0)
                {
                    satelliteFileList.Add(new FileInfo(baseFileName));
                }

                // Sanity check up front to eliminate surprises within each satellite
                string baseFileNameExtension = baseFileInfo.Extension.ToLowerInvariant();
                // Uses the same lowercase prefix as GetSatelliteFileInfos, for example 'scan_' for
                // 'Scan.tif', to cut the dimension part out of each satellite name.
                string baseFileNameWithSeparator = baseFileInfo.Name.Substring(0, baseFileInfo.Name.Length - baseFileNameExtension.Length).ToLowerInvariant() + "_";

                // Note that the following will be overriden by the smallest subblock bits per component for each satellite
                PixelType imageDocumentPixelType = PixelType.Gray8;
                // Stays true until the first file that passes the extension check has been
                // decoded. The thumbnail and raw codec tags come from that file only.
                bool firstImageLoaded = true;
                CustomAttributeElementCollection rawCodecTags = null;

                // all base file tags have an index of 0
				foreach (FileInfo fileInfo in satelliteFileList)
				{
                    // Stays '_single' for the base file itself because its name lacks the '_'
                    // separator. UpdateSubBlockBoundsFromAv4Info then leaves the bounds as they
                    // are.
                    string dimensionIndexPart = "_single";
					string lowerCaseFileName = fileInfo.Name.ToLowerInvariant();
					// Entries whose extension differs from the base file's are skipped entirely.
					if (lowerCaseFileName.EndsWith(baseFileNameExtension))
					{
                        if (lowerCaseFileName.StartsWith(baseFileNameWithSeparator))
                        {
                            // For base 'Scan.tif' and satellite 'Scan_t2c1.tif', start is 5 and
                            // length is 13-4-5=4. dimensionIndexPart becomes 't2c1', taken from
                            // the original-case name.
                            int start = baseFileNameWithSeparator.Length;
                            string ext = fileInfo.Extension;
                            int length = lowerCaseFileName.Length - ext.Length - start;
                            dimensionIndexPart = fileInfo.Name.Substring(start, length);
                        }

                        // Load an image using WIC
                        using (FileStream fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            var decoder = BitmapDecoder.Create(fileStream,
                                BitmapCreateOptions.DelayCreation |
                                BitmapCreateOptions.IgnoreColorProfile,
                                BitmapCacheOption.OnDemand);

                            // Only the first decoded file supplies the thumbnail and the raw WIC
                            // tags, which later feed the tag parsers.
                            if (firstImageLoaded)
                            {
                                imageDocument.Thumbnail = decoder.Thumbnail;
                                rawCodecTags = GetRawCodecTags(decoder);
                            }
                            string metadataFile = null;

                            // Process frames of an image (can be multiple components in tiff file)
                            int frames = decoder.Frames.Count;

                            // Prepare to disambiguate multi-t even if we don't have metadata
                            var tPlanes = new List<int>();
                            // startTs numbers the frames of this file along T when their bounds
                            // carry no T. It restarts for every file, either at 0 or at a T start
                            // parsed from the name.
                            int startTs = 0;

                            SubsetBounds nameBounds = new SubsetBounds();
                            PixelFormat pixelFormat;

                            // maintain backwards compatibility to Rev6 AIM file where we assume 'hidden t' for multi-t AIM files
                            if (!isAv4File && !disableFileNameParsing)
                            {
                                string nameWithoutExt = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                                int index = nameWithoutExt.LastIndexOf('_');
                                if (index >= 0)
                                {
                                    nameWithoutExt = nameWithoutExt.Substring(index + 1);
                                    if (SubsetBounds.IsValidNameWithSubsetSuffix(nameWithoutExt))
                                    {
                                        nameBounds = SubsetBounds.Parse(nameWithoutExt, true);
                                        if (nameBounds.ValidT)
                                        {
                                            startTs = nameBounds.StartT;
                                            nameBounds.ValidT = false; // make T unspecified so we don't use it below
                                        }
                                    }
                                }
                            }

                            try
                            {
                                // Reading the first frame's format is where oversized TIFF tiles
                                // fail. For TIFF extensions any exception becomes a
                                // NotSupportedException with the resource message; for other
                                // formats it is rethrown unchanged.
                                pixelFormat = decoder.Frames[0].Format;
                            }
                            catch (Exception)
                            {
                                // TIFF doesn't pre-check for big images much like we do in Zei, catching any exceptions raised is the best option
                                if (StandardFileHelper.IsTiffExtension(fileInfo.Extension))
                                {
                                    var errorString = Resources.ResourceStrings.ImageCodec_TiffTileTooBig;
                                    throw new NotSupportedException(errorString);
                                }

                                // Anything else and it is an unhandled exception
                                throw;
                            }

                            // The pixel type is recomputed for each file from its first frame's
                            // converted format and used for all frames of that file. After the
                            // loop it holds the value from the last file loaded.
                            imageDocumentPixelType = PixelHelper.GetPixelTypeFromPixelFormat(PixelHelper.GetRequiredConversionFormat(pixelFormat));

                            for (int iFrame = 0; iFrame < frames; iFrame++)
                            {
                                BitmapFrame frame = decoder.Frames[iFrame];
                                // The sub-block keeps only a key made of the full path and the
                                // frame index, for example '...\Scan_t2c1.tif|0', not the pixels.
                                ImageSubBlock subBlock = new ImageSubBlock(codec, string.Format("{0}|{1}", fileInfo.FullName, iFrame));

                                SubsetBounds bounds;

                                if (isAv4File)
                                {
                                    ZviTagCollection subBlockZviTags = null;
                                    if (av4InfoDocument != null)
                                    {
                                        // Per-satellite tags sit under an element named after the
                                        // dimension part, for example 'ROOT/t2c1/Tags'; for the
                                        // base file alone this is 'ROOT/_single/Tags'. A missing
                                        // node yields null tags.
                                        XmlElement subBlockTagsNode = (XmlElement)av4InfoDocument.SelectSingleNode("ROOT/" + dimensionIndexPart + "/Tags");
                                        subBlockZviTags = GetAvTags(subBlockTagsNode);
                                    }

                                    // Av4 bounds start from the frame's pixel size. The T, C, Z
                                    // and M starts and the stage-based X/Y start are then filled
                                    // from the dimension string and the tags.
                                    bounds = new SubsetBounds(frame.PixelWidth, frame.PixelHeight); 
                                    UpdateSubBlockBoundsFromAv4Info(bounds, dimensionIndexPart,
                                        subBlockZviTags, imageDocument.Metadata.Scaling);

                                    TagsToMetadataConverter.SetSubBlockAndImageMetadataFromZviTags(subBlockZviTags, bounds.StartC, subBlock.Metadata,
                                        imageDocument.Metadata, subBlock.PixelType, 0, tPlanes);

                                    // this is only needed for extremely old files
                                    if (iFrame == 0 && firstImageLoaded)
                                    {
                                        if (subBlockZviTags == null)
                                        {
                                            TagsToMetadataConverter.SetSubBlockAndImageMetadataFromZviTags(baseFileTags, bounds.StartC, subBlock.Metadata,
                                                imageDocument.Metadata, subBlock.PixelType, 0, tPlanes);
                                        }
                                        else
                                        {
                                            TagsToMetadataConverter.TryToGetSubBlockMetadataFromRootTags(baseFileTags, subBlockZviTags, subBlock.Metadata);
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-Av4 bounds copy the name-parsed subset, whose T has
                                    // already been cleared, and take the frame's pixel size.
                                    bounds = nameBounds.Clone();
                                    bounds.SizeX = frame.PixelWidth;
                                    bounds.SizeY = frame.PixelHeight;
                                    // Every frame of a non-Av4 file looks for the same sidecar,
                                    // for example 'Scan.tif_metadata.xml'. On the Av4 path
                                    // metadataFile stays null, and File.Exists returns false for
                                    // null.
                                    metadataFile = fileInfo.FullName + "_metadata.xml";
                                }

                                // Frames whose bounds lack T get consecutive positions. For
                                // example, a three-page file with startTs 0 gives T = 0, 1, 2.
                                if (!bounds.Contains(ImageDimension.T))
                                {
                                    bounds.StartT = startTs;
                                    startTs++; // for next bitmap frame in this image 
                                }

                                // Initialize must run before ThrowOnUnsupported, which checks the
                                // memory size the initialized sub-block reports.
                                subBlock.Initialize(imageDocumentPixelType, bounds);

                                ThrowOnUnsupported(fileInfo, subBlock);

                                if (File.Exists(metadataFile))
                                    subBlock.Metadata.LoadFromXmlFile(metadataFile);

                                imageDocument.SubBlocks.Add(subBlock);
                            }
                            // Cleared after the first decoded file, so later satellites don't
                            // replace the thumbnail, the raw codec tags or the one-time root-tag
                            // fallback.
                            firstImageLoaded = false;
                        }
                    }
				}

				//import navigator metadata
				string metafilename = baseFileName + "_metadata.xml";
                bool displaySettingsDefined = false;
                if (File.Exists(metafilename))
				{
					imageDocument.Metadata.LoadFromXmlFile(metafilename);
                    // Records whether this file supplied channel display settings, which keeps
                    // them out of the color-mode reset below.
                    displaySettingsDefined = imageDocument.Metadata.DisplaySetting.Channels.Count > 0;
                }
				else
				{
					string baseFilename = GetExportMetadataFileName(baseFileName);
					if (!string.IsNullOrEmpty(baseFilename))
					{
					    // Update-on-load is locked before the exported file is loaded, and this
					    // method does not release the lock.
					    imageDocument.Metadata.DisplaySetting.IsUpdateOnLoadLocked = true;
						imageDocument.Metadata.LoadFromXmlFile(baseFilename);
						if (imageDocument.Metadata.Information.Image.HasDimensions && 
                            imageDocument.Metadata.Information.Image.Dimensions.HasChannels)
						{
							// An exported single channel is kept but given the decoded pixel type,
							// its bit count and an empty name. With several channels the channel
							// list is cleared.
							if (imageDocument.Metadata.Information.Image.Dimensions.Channels.Count == 1)
							{
								foreach (DimensionChannelMetadata channel in imageDocument.Metadata.Information.Image.Dimensions.Channels)
								{
									channel.ComponentBitCount = PixelHelper.GetComponentBitCount(imageDocumentPixelType);
									channel.PixelType = imageDocumentPixelType;
									channel.Name = string.Empty;
								}
							}
							else
								imageDocument.Metadata.Information.Image.Dimensions.Channels.Clear();
						}
					}
                    // The image-level bit count and pixel type come from the decoded type only
                    // when no navigator file was found.
                    imageDocument.Metadata.Information.Image.ComponentBitCount = PixelHelper.GetComponentBitCount(imageDocumentPixelType);
                    imageDocument.Metadata.Information.Image.PixelType = imageDocumentPixelType;
                }

                // zen writes gray even if color.
                if (!displaySettingsDefined && imageDocument.Metadata.DisplaySetting.Channels.Count > 0)
                {
                    imageDocument.Metadata.DisplaySetting.Channels[0].ColorMode = Zenlelio.Micro.Imaging.View.ChannelColorModes.None;
                }

                // Runs after all XML metadata has been loaded, so anything the tag parsers write
                // lands on top of it.
                UpdateMetadataUsingRawCodecTags(imageDocument, imageDocument.Metadata, rawCodecTags);

                //Set raw tags to image document metadata
                imageDocument.Metadata.RawCodecTags = rawCodecTags;

                // After closing and opening images from a multi-image (New convert pipe) we lose the 
                // scale we should use for shift between satellite images				
                if (string.IsNullOrEmpty(metadataFileName) && satelliteFileList.Count == 1)
                {
                    ResetMetadataScaling(imageDocument.Metadata);
                }

                timingSection.Stop();
			}
		}

	    /// <summary>
	    /// Rejects a TIFF sub-block whose reported total memory size exceeds Int32.MaxValue by
	    /// throwing NotSupportedException with the same resource message as the decode failure.
	    /// Other formats always pass.
	    /// </summary>
	    private static void ThrowOnUnsupported(FileInfo fileInfo, ImageSubBlock subBlock)
	    {
	        if (StandardFileHelper.IsTiffExtension(fileInfo.Extension) && subBlock.TotalMemorySize > Int32.MaxValue)
	        {
	            var errorString = Resources.ResourceStrings.ImageCodec_TiffTileTooBig;
	            throw new NotSupportedException(errorString);
	        }
	    }

	    /// <summary>
	    /// Divides the X and Y scaling by the OverviewImageScalingFactor attribute and applies the
	    /// same factor to every layer graphic element. For example, a factor of 4 turns an X
	    /// scaling of 0.2 into 0.05. Does nothing when metadata is null or the attribute is
	    /// missing.
	    /// </summary>
	    private static void ResetMetadataScaling(ImageMetadataStore metadata)
	    {
	        if (metadata == null || !metadata.CustomAttributes.Contains("OverviewImageScalingFactor"))
	            return;
	       
	        double scale = PropertyConverter.GetDoubleFromInvariantString(metadata.CustomAttributes["OverviewImageScalingFactor"],
	            1);
	        // A zero factor skips everything, which keeps the divisions below from producing
	        // infinity.
	        if (!DoubleUtility.IsZero(scale))
	        {
	            if (metadata.HasScaling)
	            {
	                UnitItem scalingItemX = metadata.Scaling.Items["X"];
	                UnitItem scalingItemY = metadata.Scaling.Items["Y"];
	                scalingItemX.Value = scalingItemX.Value/scale;
	                scalingItemY.Value = scalingItemY.Value/scale;
	            }
	            if (metadata.HasLayers)
	            {
	                List<Zenlelio.Micro.Graphics.GraphicElement> elements = metadata.Layers.GetAllElements();
	                elements.ForEach(element => element.ScaleImageTransform(scale));
	            }
	        }
	    }
        #endregion

        /// <summary>
        /// Each of the letters p, t, c and z is found at its first occurrence anywhere in the
        /// string, so their order doesn't matter. For example, 'z3c1t2' sets StartZ 3, StartC 1 and
        /// StartT 2 and leaves the other starts unchanged. '_single' and null change nothing.
        /// </summary>
        private static void UpdateSubBlockBoundsFromAv4Info(SubsetBounds bounds, string dimensionString, ZviTagCollection tags, Scaling scaling)
        {
            if (dimensionString == "_single")
                return;
            if (dimensionString != null) // this is a internal string "t_xyzpc", xy not present, xyz in any order
            {
                int posPos = dimensionString.IndexOf('p');
                int posT = dimensionString.IndexOf('t');
                int posC = dimensionString.IndexOf('c');
                int posZ = dimensionString.IndexOf('z');

                if (posT >= 0)
                    bounds.StartT = StringToInt(dimensionString, posT);
                if (posC >= 0)
                    bounds.StartC = StringToInt(dimensionString, posC);
                if (posZ >= 0)
                    bounds.StartZ = StringToInt(dimensionString, posZ);
                // A 'p' sets StartM from its digits. When stage X/Y tags exist, they are also
                // converted into pixel X/Y starts using the document scaling and the frame size.
                if (posPos >= 0)
                {
                    if (tags != null && tags.Contains(ZviTagIds.StageXPosition))
                        bounds.StartX = ZVIImageItemInfo.GetPixelStartFromStagePosition("X", 
                            (double)(tags[ZviTagIds.StageXPosition].DoubleValue), scaling, bounds.SizeX);
                    if (tags != null && tags.Contains(ZviTagIds.StageYPosition))
                        bounds.StartY = ZVIImageItemInfo.GetPixelStartFromStagePosition("Y", 
                            (double)(tags[ZviTagIds.StageYPosition].DoubleValue), scaling, bounds.SizeY);
                    bounds.StartM = StringToInt(dimensionString, posPos);
                }
            }
        }

        /// <summary>
        /// Reads the run of digits that follows the dimension letter at index. For example, 'z3c12'
        /// with index 2 gives 12. When there are no digits or the run overflows int, TryParse fails
        /// and 0 is returned.
        /// </summary>
        static int StringToInt(string s, int index)
        {
            System.Text.StringBuilder newSB = new StringBuilder();

            index++; // move off the dimension character, T,C,Z or M
            for (; index < s.Length; index++)
            {
                char ch = s[index];
                if (!char.IsDigit(ch))
                {
                    break;
                }
                newSB.Append(s[index]);
            }
            int retIndex;
            int.TryParse(newSB.ToString(), out retIndex);
            return retIndex;
        }

		/// <summary>
		/// Expects child pairs V0/I0, V1/I1 and so on. The counter advances only after both a value
		/// and a tag id have been seen, so nodes with other names or out-of-sequence numbers are
		/// ignored. Returns null for a null element and otherwise a possibly empty collection.
		/// </summary>
		private static Zenlelio.Micro.Metadata.ZviTagCollection GetAvTags(XmlElement tagsNode
            )
		{
			if (tagsNode == null)
				return null;

			int index = 0;
			string currentValue = null;
			string currentIndex = null;
			Zenlelio.Micro.Metadata.ZviTagCollection tags = new ZviTagCollection();

			foreach (XmlNode node in tagsNode)
			{
				if (node.Name == String.Format("V{0}", index))
				{
					// A V node without content stores '*', which still counts as a value and
					// completes the pair.
					if (node.HasChildNodes)
					{
						currentValue = node.FirstChild.Value;
					}
					else
						currentValue = "*";
				}
				else if (node.Name == String.Format("I{0}", index))
				{
					currentIndex = node.FirstChild.Value;
				}
				if (!string.IsNullOrEmpty(currentValue) && !string.IsNullOrEmpty(currentIndex))
				{
					int tid; int.TryParse(currentIndex, out tid);

                    // A tag id of 0, a negative id or an unparseable id (TryParse leaves 0) is
                    // skipped, but the pair still uses up its index.
                    if (tid > 0)
					{
						// The trimmed text is stored first and replaced by a typed value only if
						// it starts with a digit or '-' and ends with a digit.
						currentValue = currentValue.Trim();
						tags[tid].Value = currentValue;
						if (Char.IsDigit(currentValue[0]) || currentValue[0] == '-')
						{ // quick sanity check before we try to parse
							if (Char.IsDigit(currentValue[currentValue.Length - 1]))
							{
								// Text containing both ':' and '.' is tried as a DateTime and
								// stays a string if that fails. Any other numeric-looking text
								// becomes a double unless the conversion yields NaN; for example,
								// '-1.5' is stored as -1.5.
								if (currentValue.Contains(":") && currentValue.Contains("."))
								{
									DateTime dateTime;
									if (DateTime.TryParse(currentValue, out dateTime))
										tags[tid].Value = dateTime;
								}
								else
								{
									var doubleValue = ObjectToConverters.ObjectToDouble(currentValue, true);
									if (!Double.IsNaN(doubleValue))
										tags[tid].Value = doubleValue;
								}
							}
						}
					}
					currentIndex = null;
					currentValue = null;
					index++;
				}
			}
            return tags;
		}

        /// <summary>
        /// Reads Factor_0/Type_0 for X and Factor_1/Type_1 for Y, starting from factor 1.0 and unit
        /// 0. A missing Y element reuses the value just read for X. Int32.Parse throws when a Type
        /// element holds non-numeric text.
        /// </summary>
        private static Scaling GetScalingFromAv4XmlFormat(XmlElement scalingNode)
        {
			if (scalingNode == null)
				return null;

	        var scaling = new Scaling();
			int unit = 0;
			double factor = 1.0;

			XmlElement scalingElement = (XmlElement)scalingNode.SelectSingleNode("Factor_0");
			if (scalingElement != null)
				factor = ObjectToConverters.ObjectToDouble(scalingElement.InnerText, true);
			scalingElement =
				(XmlElement)scalingNode.SelectSingleNode("Type_0");
			if (scalingElement != null)
				unit = Int32.Parse(scalingElement.InnerText);
			scaling[ImageDimension.X] = Scaling.UnitItemFromZiScaling(unit, factor);
			
			scalingElement =
				(XmlElement)scalingNode.SelectSingleNode("Factor_1");
			if (scalingElement != null)
				factor = ObjectToConverters.ObjectToDouble(scalingElement.InnerText, true);
			scalingElement =
				(XmlElement)scalingNode.SelectSingleNode("Type_1");
			if(scalingElement != null)
				unit = Int32.Parse(scalingElement.InnerText);
			scaling[ImageDimension.Y] = Scaling.UnitItemFromZiScaling(unit, factor);
            
			return scaling;
        }

		/// <summary>
		/// Builds layers from the numbered 'Item' elements under Layers, as many as Count says.
		/// Each layer reads Flags and its numbered shape items, whose child elements are matched by
		/// lowercase name. Returns null when the element or its Count is missing or empty.
		/// Int32.Parse throws on non-numeric counts, flags or numeric shape fields.
		/// </summary>
		private static ZiplLayers GetAV4Layers(System.Xml.XmlElement layersNode)
		{
			int layerCount = 0;
			int shapeCount = 0;
			string layerValue = null;
			byte[] attributes;
	        var separators = new[] { ',', '\r', '\n' };
					
			if (layersNode == null)
				return null;
				
			System.Xml.XmlElement element = (XmlElement)layersNode.SelectSingleNode("Count");
			if (element == null || string.IsNullOrEmpty(element.InnerText))
				return null;
			layerCount = Int32.Parse(element.InnerText);
			
			ZiplLayers layers = new Zenlelio.Micro.Imaging.ZiplLayers();						
			// One layer is added per counted item even when the item has no Flags or Shapes.
			for (int i = 0; i < layerCount; i++)
			{
				ZiplLayer layer = new ZiplLayer();
				layers.Add(layer);
				
				System.Xml.XmlNode layerNode = layersNode.SelectSingleNode("Item" + i.ToString());
				
				element = (XmlElement)layerNode.SelectSingleNode("Flags");
				if (element != null && !string.IsNullOrEmpty(element.InnerText))
				    layer.Flags = Int32.Parse(element.InnerText);

				element = (XmlElement)layerNode.SelectSingleNode("Shapes/Count");
														
				if (element != null && !string.IsNullOrEmpty(element.InnerText))
				{
					shapeCount = Int32.Parse(element.InnerText) ;										
					for (int k = 0; k < shapeCount; k++)
					{
						System.Xml.XmlNode shapeNode = layerNode.SelectSingleNode("Shapes/Item" + k.ToString());
						
						// Missing shape items are skipped, so a layer can hold fewer shapes than
						// its Count states.
						if (shapeNode != null)
						{
							ZiplShape shape = new ZiplShape();
							layer.Shapes.Add(shape);
							
							foreach (System.Xml.XmlNode node in shapeNode)
							{
								switch (node.Name.ToLowerInvariant())
								{
									case "key":
										layerValue = node.InnerText;
										break;
									case "shapeattributes":
										{
											layerValue = node.InnerText;
											// The blob is a list of byte values separated by
											// commas or line breaks. Tokens that fail to parse as
											// a byte are skipped, which leaves zeros at the end of
											// the array because its length stays the token count.
											string[] attChars = layerValue.Split(separators, StringSplitOptions.RemoveEmptyEntries);
											attributes = new byte[attChars.Length];

											int attCount = 0;
                                            for (int a = 0; a < attChars.Length; a++)
											{
                                                if (byte.TryParse(attChars[a], out byte attribute))
												{
                                                    attributes[attCount++] = attribute;
												}
											}

                                            shape.SetAttributesFromAttributeBlob(attributes);
							
											// due to reverse engineering this nomenclature is difficult to understand
											// ZvplShapeType is the type read through the serializer and is the AV module representation
											// containing array values not present in the widget
											shape.ShapeSubType = ZiplShape.Zv2ZiShapeType((ZiplShape.ZvplShapeType)shape.ShapeSubType);
											// ShapeType is derived from the subtype after its
											// Zv-to-Zi mapping, so this line must follow that
											// conversion.
											shape.ShapeType = ZiplShape.GetShapeSubType(shape.ShapeSubType);
											break;
										}
									case "drawfeatures":
										shape.DrawFeatures = node.InnerText;
										break;
									case "text":
										shape.Text = node.InnerText;
										break;
									case "inputmethod":
										shape.InputMethod = node.InnerText;
										break;
									case "sourcetagid":
										shape.SourceTagId = Int32.Parse(node.InnerText);
										break;
									case "sourcename":
										shape.SourceName = node.InnerText;
										break;
									case "predefinedsstrings":
										shape.PredefinedStrings = node.InnerText;
										break;
									case "fontname":
										shape.FontName = node.InnerText;
										break;
									case "name":
										shape.Name = node.InnerText;
										break;
									case "handlesize2":
										shape.HandleSize2 = Int32.Parse(node.InnerText);
										break;
									case "pointcount":
										shape.PointCount = Int32.Parse(node.InnerText);
										break;
									case "points":
										{
											layerValue = node.InnerText;
											string[] attChars = layerValue.Split(separators, StringSplitOptions.RemoveEmptyEntries);
											attributes = new byte[attChars.Length];

											int attCount = 0;
											for (int a = 0; a < attChars.Length; a++)
											{
                                                if (byte.TryParse(attChars[a], out byte attribute))
												{
                                                    attributes[attCount++] = attribute;
												}
											}							
											// Points use the same separated byte list. The full
											// array length, including any trailing zeros from
											// skipped tokens, is passed as the count.
											shape.SetPointsFromPointsArray(attributes.Length, attributes);
											break;
										}

									case "features":
										shape.Features = node.InnerText;
										break;
								}
							}
						}
					}
				}
			}
			return layers;
		}

		/// <summary>
		/// InitializeImageDocument treats a null result as having no Av4 data and skips the tag,
		/// scaling and layer reads.
		/// </summary>
		private static XmlDocument OpenAV4MetadataFile(string metadataFileName)
		{
			XmlDocument doc = XmlHelper.LoadFromPath(metadataFileName);
			return doc;
		}

	    /// <summary>
	    /// Takes metadata from the decoder container and falls back to the first frame's metadata.
	    /// Returns null when neither exists, and otherwise a collection flattened by
	    /// GetWicBitmapMetadataTags.
	    /// </summary>
	    private static CustomAttributeElementCollection GetRawCodecTags(BitmapDecoder decoder)
	    {
	        BitmapMetadata bitmapMetadata = decoder.Metadata;
	        if (bitmapMetadata == null)
	        {
	            var frame = decoder.Frames[0];
	            bitmapMetadata = frame.Metadata as BitmapMetadata;
				if (bitmapMetadata == null)
                    return null;
            }

	        CustomAttributeElementCollection rawCodecTags = new CustomAttributeElementCollection();
            GetWicBitmapMetadataTags(bitmapMetadata, string.Empty, rawCodecTags);
            return rawCodecTags;
        }

        /// <summary>
        /// Walks a WIC metadata tree and stores every leaf value as text under its full query path.
        /// Objects that are not BitmapMetadata add nothing.
        /// </summary>
        private static void GetWicBitmapMetadataTags(ImageMetadata metadata, string fullQuery, CustomAttributeElementCollection rawCodecTags)
        {
            // Note: metadata may or may not be a BitmapMetadata
            if (metadata is BitmapMetadata bmpMetadata)
            {
                foreach (string query in bmpMetadata)
                {
                    string fullName = fullQuery + query;
                    try
                    {
                        object val = bmpMetadata.GetQuery(query);
                        // Nested blocks are walked recursively with the query path as a prefix,
                        // which yields flat names such as '/ifd/{ushort=34118}'. Arrays keep only
                        // their first element, and empty arrays are skipped.
                        if (val is BitmapMetadata)
                        {
                            GetWicBitmapMetadataTags((BitmapMetadata)val, fullName, rawCodecTags);
                        }
                        else if (val is Array)
                        {
                            Array array = (Array)val;
                            if (array.Length > 0)
                                rawCodecTags[fullName] = array.GetValue(0).ToString();
                        }
                        else if (val != null)
                        {
                            rawCodecTags[fullName] = val.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing query records its message under 'Result' and ends the walk at
                        // this nesting level only. An outer level goes on with its next query.
                        rawCodecTags["Result"] = ex.Message;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Looks for two TIFF tags in the flattened raw tags and passes them to their parsers,
        /// which write into imageDocument and its metadata. Null tags do nothing.
        /// </summary>
        private static void UpdateMetadataUsingRawCodecTags(ImageDocument imageDocument, MetadataStore metadata, IEnumerable<CustomAttributeElement> rawCodecTags)
        {
			if (rawCodecTags == null)
                return;
			
	        foreach (CustomAttributeElement rawCodecTag in rawCodecTags)
	        {
                // SEM metadata is show as ushort=34118
                if (rawCodecTag.Name == "/ifd/{ushort=34118}")
	            {
	                // Non-empty values of tag 34118 go as text to SEMMetadataParser. A parser
	                // failure is logged through the logger service and does not stop the loop.
	                if (rawCodecTag.Value.Length > 0)
	                {
	                    try
	                    {
	                        SEMMetadataParser.WriteMetadataFromTif(rawCodecTag.Value, imageDocument,
	                            metadata as ImageMetadataStore);
	                    }
	                    catch (Exception ex)
	                    {
	                        ApplicationServiceProvider.Instance.GetService<Zenlelio.Micro.Interfaces.ICreateILoggerService>()
	                            .GetLogger(typeof (StandardFileReader)).Error(ex);
	                    }
	                }
                }

				// FIBICS metadata is shown as ushort=51023
	            if (rawCodecTag.Name == "/ifd/{ushort=51023}")
	            {
		            try
		            {
			            // The 51023 parser receives the whole tag collection as well as this tag's
			            // value. A success ends the method; a failure is ignored and the loop
			            // continues.
			            FibicsMetadataParser.WriteMetadataFromTif(rawCodecTags, rawCodecTag.Value, imageDocument, metadata as ImageMetadataStore);
			            return;
                    }
                    catch (Exception)
                    {
                    }
	            }
            }   
        }
		#endregion
		#endregion
	}
}
