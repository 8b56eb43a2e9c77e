/*
 * Produces the name/value rows of the metadata view from two sources. CziXmlFields describes each
 * CZI field by a display name, a category and an XPath, plus either a fallback XPath or a function
 * that turns a matched node into text. CziSource parses the XML once and evaluates its chosen
 * fields in order. It adds one row per matched field, then a row with the raw XML, and it swallows
 * errors, so missing data only drops rows. DocumentSource builds file and container rows and keeps
 * the image set rows current through scope events until it is disposed.
 */
using calnera.browser;
using calnera.browser.labelprovider;
using static calnera.BrowserUI;
using calnera.ImageAbstraction.Sis;
using metadataviewer.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace metadataviewer.document
{
    internal class CziXmlFields
    {
        private const string Cat_General = "General";
        private const string Cat_FileInfo = "File information";
        private const string Cat_Image = "Image Dimensions";
        private const string Cat_Instrument = "Instrument";
        private const string Cat_Acquisition = "Acquisition Information";

        /// <summary>
        /// Paths start at the ImageDocument root and use no namespace prefixes, and CziSource
        /// registers none.
        /// </summary>
        private const string Path_Information = "ImageDocument/Metadata/Information/";
        private const string Path_Document = Path_Information + "Document/";
        private const string Path_Image = Path_Information + "Image/";
        private const string Path_Instrument = Path_Information + "Instrument/";
        private const string Path_AcquisitionBlock = "ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/";
        private const string Path_AcquisitionModeSetup = Path_AcquisitionBlock + "AcquisitionModeSetup/";
        private const string Path_PositionGroup = "ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/TilesSetup/PositionGroups/PositionGroup";
        private const string Path_ScalingItems = "ImageDocument/Metadata/Scaling/Items";

        /// <summary>
        /// A path that yields several nodes, such as several detectors, produces one row with the
        /// values joined by commas.
        /// </summary>
        public static XmlField GeneralTitle = new XmlField("Title", Cat_General, Path_Document + "Title/text()");
        public static XmlField GeneralDescription = new XmlField("Description", Cat_General, Path_Document + "Description/text()");
        public static XmlField GeneralComment = new XmlField("Comment", Cat_General, Path_Document + "Comment/text()");
        public static XmlField GeneralKeywords = new XmlField("Keywords", Cat_General, Path_Document + "Keywords/text()");
        public static XmlField GeneralRating = new XmlField("Rating", Cat_General, Path_Document + "Rating/text()");
        public static XmlField FileInfoName = new XmlField("Name", Cat_FileInfo, Path_Document + "Name/text()");
        public static XmlField FileInfoFileType = new XmlField("File Type", Cat_FileInfo, Path_Document + "SubType/text()");
        public static XmlField FileInfoCreated = new XmlField("Created", Cat_FileInfo, Path_Document + "CreationDate/text()");
        public static XmlField FileInfoUser = new XmlField("User", Cat_FileInfo, "ImageDocument/Metadata/Information/User/DisplayName/text()");
        public static XmlField ImageTimeSeries = new XmlField("Time Series", Cat_Image, Path_Image + "SizeT/text()");
        public static XmlField ImageZStack = new XmlField("Z-Stack", Cat_Image, Path_Image + "SizeZ/text()");
        public static XmlField ImageChannels = new XmlField("Channels", Cat_Image, Path_Image + "SizeC/text()");
        public static XmlField ImageTiles = new XmlField("Tiles", Cat_Image, Path_PositionGroup, GetImageTiles);
        public static XmlField ImageScaling = new XmlField("Tiles", Cat_Image, Path_ScalingItems, GetScaling);
        public static XmlField ImageBitDepth = new XmlField("Bit Depth", Cat_Image, Path_Image + "ComponentBitCount/text()");
        /// <summary>
        /// The second path is used only when the first matches nothing. For example, a Microscope
        /// without a Name attribute falls back to its System text.
        /// </summary>
        public static XmlField AcquisitionMicroscope = new XmlField("Microscope", Cat_Acquisition, Path_Information + "Instrument/Microscopes/Microscope/@Name", Path_Information + "Instrument/Microscopes/Microscope/System/text()");
        public static XmlField AcquisitionObjectiveModel = new XmlField("Objective", Cat_Acquisition, Path_Information + "Instrument/Objectives/Objective/@Name", Path_Information + "Instrument/Objectives/Objective/Manufacturer/Model/text()");
        public static XmlField AcquisitionChannelsContrastMethod = new XmlField("Contrast Method", Cat_Acquisition, Path_Information + "Image/Dimensions/Channels/Channel/ContrastMethod/text()");
        public static XmlField Optovar = new XmlField("Optovar", Cat_Instrument, Path_Instrument + "TubeLenses/TubeLens/@Name");
        public static XmlField Zoom = new XmlField("Zoom", Cat_Instrument, Path_Image + "MicroscopeSettings/ZoomSettings/Magnification/text()");
        public static XmlField LightSource = new XmlField("Light source", Cat_Instrument, Path_Instrument + "LightSources/LightSource/@Name", Path_Instrument + "LightSources/LightSource/Manufacturer/Model/text()");
        public static XmlField ImagingDevice = new XmlField("Imaging device", Cat_Instrument, Path_Instrument + "Detectors/Detector/@Name", Path_Instrument + "Detectors/Detector/Manufacturer/Model/text()");
        public static XmlField CameraAdapter = new XmlField("Camera adapter", Cat_Instrument, Path_Instrument + "Detectors/Detector/Adapter/Manufacturer/Model/text()");

        /// <summary>
        /// Joins the TilesX and TilesY child texts of one PositionGroup, so 3 and 4 give "3x4". A
        /// missing child adds nothing, so TilesX 3 alone gives "3x".
        /// </summary>
        private static string GetImageTiles(XmlNode node)
        {
            XmlElement el = node as XmlElement;
            string tx = (node as XmlElement).SelectSingleNode("TilesX/text()")?.Value;
            string ty = el.SelectSingleNode("TilesY/text()")?.Value;
            return tx + "x" + ty;
        }

        /// <summary>
        /// Selects each Distance by its Id child text and joins the X, Y and Z values, so "a", "b",
        /// "c" give "a x b x c". If any axis is missing, the lookup throws and AddField's catch
        /// drops the row.
        /// </summary>
        private static string GetScaling(XmlNode node)
        {
            var x = node.SelectSingleNode("Distance[Id='X']/Value/text()").Value;
            var y = node.SelectSingleNode("Distance[Id='Y']/Value/text()").Value;
            var z = node.SelectSingleNode("Distance[Id='Z']/Value/text()").Value;
            return $"{x} x {y} x {z}";
        }
    }

    internal class CziSource : IMetadataSource
    {
        private List<ViewItem> m_items = new List<ViewItem>();

        public string Name => "CZI";

        /// <summary>
        /// If LoadXml throws, the outer catch leaves the list empty, so not even the raw XML row
        /// appears.
        /// </summary>
        public CziSource(string cziXml)
        {
            try
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(cziXml);
                var nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);

                // The order of these calls is the order of the rows in the view.
                AddField(CziXmlFields.GeneralTitle);
                AddField(CziXmlFields.GeneralDescription);
                AddField(CziXmlFields.GeneralComment);
                AddField(CziXmlFields.GeneralKeywords);
                AddField(CziXmlFields.GeneralRating);

                AddField(CziXmlFields.FileInfoName);
                AddField(CziXmlFields.FileInfoFileType);
                AddField(CziXmlFields.FileInfoCreated);
                AddField(CziXmlFields.FileInfoUser);

                AddField(CziXmlFields.ImageTimeSeries);
                AddField(CziXmlFields.ImageZStack);
                AddField(CziXmlFields.ImageChannels);
                AddField(CziXmlFields.ImageTiles);
                AddField(CziXmlFields.ImageBitDepth);

                AddField(CziXmlFields.AcquisitionChannelsContrastMethod);
                AddField(CziXmlFields.AcquisitionMicroscope);
                AddField(CziXmlFields.AcquisitionObjectiveModel);

                AddField(CziXmlFields.Optovar);
                AddField(CziXmlFields.Zoom);
                AddField(CziXmlFields.LightSource);
                AddField(CziXmlFields.ImagingDevice);
                AddField(CziXmlFields.CameraAdapter);

                var xmlItem = new XmlViewItem() { Category = "CZI/XML", Name = "XML" };
                xmlItem.SetContent(cziXml);
                m_items.Add(xmlItem);

                // This local function shares xmlDocument and nsmgr with the constructor, and C#
                // allows calling it above its declaration.
                void AddField(XmlField field)
                {
                    try
                    {
                        var nodes = xmlDocument.SelectNodes(field.Xpath, nsmgr);
                        if (nodes.Count == 0 && !string.IsNullOrEmpty(field.Xpath2))
                        {
                            nodes = xmlDocument.SelectNodes(field.Xpath2, nsmgr);
                        }

                        // No match adds no row. A match whose values are all empty still adds a
                        // row with empty content.
                        if (nodes.Count == 0)
                        {
                            return;
                        }

                        // Empty values are dropped before joining, so node values "A", "" and "B"
                        // give "A,B".
                        var values = nodes.Cast<XmlNode>().Select(field.GetValue).Where(value => !string.IsNullOrEmpty(value));
                        string content = string.Join(",", values);

                        var infoViewItem = new ViewItem()
                        {
                            Category = field.Category,
                            Name = field.Name,
                            Content = content
                        };

                        m_items.Add(infoViewItem);
                    }
                    catch { }
                }
            }
            catch { }
        }

        public IEnumerable<ViewItem> GetItems()
        {
            return m_items;
        }
    }

    /// <summary>
    /// Keeps one ViewItem per row so the event handlers can change Content in place.
    /// </summary>
    internal class DocumentSource : IMetadataSource, IDisposable
    {
        private readonly Document m_document;
        private readonly ViewItem m_path;
        private readonly ViewItem m_filename;
        private readonly ViewItem m_created;
        private readonly ViewItem m_lastModified;
        private readonly ViewItem m_imagesets;
        private readonly ViewItem m_defaultScope;
        private readonly ViewItem m_filesize;

        public string Name => "Document";

        /// <summary>
        /// Needs a non-null document, since ImageContainer is read at once. The rows are created
        /// once, and later changes reach them only through the four subscriptions below, which
        /// Dispose removes.
        /// </summary>
        public DocumentSource(Document document)
        {
            m_document = document;
            var imageContainer = m_document.ImageContainer;

            m_path = this.NewItem("Path", m_document.getFilePath());
            m_filename = this.NewItem("File name", m_document.getFileName());
            m_filesize = this.NewItem("File size", GetFileSizeInfo());
            m_created = this.NewItem("Created", imageContainer.CreationTime.ToLocalTime().ToString());
            m_lastModified = this.NewItem("Last modified", imageContainer.ModificationTime.ToLocalTime().ToString());
            m_imagesets = this.NewEditItem("Number of Image Sets", imageContainer.ImageCount.ToString(), EditImageSets);
            m_defaultScope = this.NewItem("Default Image Set", ScopeLabelProvider.GetLabelUndecorated(imageContainer.DefaultImage));

            m_document.ScopeAdded += new ScopeEventHandler(this.OnScopeAddedRemoved);
            m_document.ScopeRemoved += new ScopeEventHandler(this.OnScopeAddedRemoved);
            m_document.DefaultScopeChanged += this.OnDefaultScopeChanged;
            m_document.ScopeRenamed += new ScopeEventHandler(this.OneScopeRenamed);
        }

        /// <summary>
        /// Removing with a new delegate instance works because delegates compare equal when their
        /// target and method match. Without Dispose, the document's handlers keep this source
        /// reachable.
        /// </summary>
        public void Dispose()
        {
            if (m_document != null)
            {
                m_document.ScopeAdded -= new ScopeEventHandler(this.OnScopeAddedRemoved);
                m_document.ScopeRemoved -= new ScopeEventHandler(this.OnScopeAddedRemoved);
                m_document.DefaultScopeChanged -= this.OnDefaultScopeChanged;
                m_document.ScopeRenamed -= new ScopeEventHandler(this.OneScopeRenamed);
            }
        }

        /// <summary>
        /// Yields the seven rows in a fixed order that differs from the order of creation in the
        /// constructor.
        /// </summary>
        public IEnumerable<ViewItem> GetItems()
        {
            yield return m_path;
            yield return m_filename;
            yield return m_filesize;
            yield return m_created;
            yield return m_lastModified;
            yield return m_imagesets;
            yield return m_defaultScope;
        }

        /// <summary>
        /// Formats the size with at most two decimals and appends the codec for a compressed SIS
        /// container. If the file cannot be read, the size stays 0 and shows as "0 MB".
        /// </summary>
        private string GetFileSizeInfo()
        {
            long fileSize = 0; // long because size could be huge
            try
            {
                fileSize = new System.IO.FileInfo(m_document.getFilePath()).Length;
            }
            catch { }

#pragma warning disable SA1008
            string result;
            // The limits are strict: 3221225472 bytes gives "3 GB", but exactly 1073741824 bytes
            // gives "1024 MB". Everything below that is shown in MB, so 5242880 bytes gives "5
            // MB".
            if (fileSize > 1099511627776) // > one terabyte
            {
                result = $"{fileSize / 1099511627776.0:0.##} TB";
            }
            else if (fileSize > 1073741824) // > one gigabyte
            {
                result = $"{fileSize / 1073741824.0:0.##} GB";
            }
            else
            {
                result = $"{fileSize / 1048576.0:0.##} MB";
            }
#pragma warning restore SA1008

            var sisImageContainer = m_document.ImageContainer as SisImageContainer;
            if (sisImageContainer != null)
            {
                var compression = sisImageContainer.ImageStack.CompressionCodec;
                // Only a codec other than CompressionNone is shown, in parentheses after the size.
                if (compression != ImageStackPtr.CompressionNone)
                {
                    result += " (" + compression + ")";
                }
            }

            return result;
        }

        /// <summary>
        /// Only a rename of the default image set changes a visible row.
        /// </summary>
        private void OneScopeRenamed(object sender, ScopeEventArgs e)
        {
            var imageContainer = m_document.ImageContainer;
            if (e.Image == imageContainer.DefaultImage)
            {
                m_defaultScope.Content = ScopeLabelProvider.GetLabelUndecorated(imageContainer.DefaultImage);
            }
        }

        /// <summary>
        /// Adding or removing an image set can also change the default, so both rows are refreshed.
        /// </summary>
        private void OnScopeAddedRemoved(object sender, ScopeEventArgs e)
        {
            var imageContainer = m_document.ImageContainer;
            m_imagesets.Content = imageContainer.ImageCount.ToString();
            m_defaultScope.Content = ScopeLabelProvider.GetLabelUndecorated(imageContainer.DefaultImage);
        }

        private void OnDefaultScopeChanged(object sender, EventArgs e)
        {
            var imageContainer = m_document.ImageContainer;
            m_defaultScope.Content = ScopeLabelProvider.GetLabelUndecorated(imageContainer.DefaultImage);
        }

        /// <summary>
        /// viewItem is ignored; the action runs under the given viewer context.
        /// </summary>
        private void EditImageSets(ViewerContext viewerContext, ViewItem viewItem)
        {
            calnera.BrowserUI.ActionManager.runActionWithLogging("infoview.dialogs.editstructure", viewerContext, null, "viewer_Info");
        }
    }
}
