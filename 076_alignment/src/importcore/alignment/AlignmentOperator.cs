/*
 * Aligns imported image tiles: it turns pixel mappings into tiles, solves an alignment problem
 * over them, and writes the aligned X/Y positions back into the mappings. AlignmentOperator builds
 * one AlignmentProblem when it is constructed, using the registry's default algorithm and
 * optimizer, and reuses it on every run. Tile pixels are read on demand through
 * ImportAlignmentInputRegion, which pulls one channel from the mapping's image reader into a
 * buffer the caller supplies. AlignmentOperatorDescriptor creates operators, shows a settings
 * control bound to the operator's problem, and stores that problem under an "alignment" XML child
 * element.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using calnera.alignment;
using calnera.alignment.core;
using static calnera.Browser;
using calnera.browser;
using calnera.browser.importexport;
using calnera.ImageAbstraction;

using IImageReader = calnera.MediaHandler.IImageReader;
using ImageBuffer = calnera.MediaHandler.ImageBuffer;
using ImageBufferView = calnera.MediaHandler.ImageBufferView;
using ImageReaderRequest = calnera.MediaHandler.ImageReaderRequest;
using TiledImageInfo = calnera.MediaHandler.TiledImageInfo;

namespace importcore.alignment
{
    class AlignmentOperator : OperatorBase
    {
        /// <summary>
        /// Created once in Init and exposed through AlignmentProblem, so changes made by the
        /// settings control or by XML loading alter what later run calls solve.
        /// </summary>
        private AlignmentProblem m_problem;

        public AlignmentOperator()
        {
            Init();
        }

        /// <summary>
        /// Tile i stands for mappingList[i], and both loops rely on that shared index. Bounds take
        /// the output position and the input size: an output at (100, 50) with a 512x512 input
        /// gives bounds (100, 50, 512, 512).
        /// </summary>
        public override void run(IList<PixelMapping> mappingList, IProgressMonitor monitor)
        {
            if (mappingList == null || mappingList.Count == 0)
            {
                return;
            }
            // With no default algorithm or optimizer registered, run returns without touching the
            // mappings, so they keep their original positions.
            if (m_problem.Algorithm == null || m_problem.Optimizer == null)
            {
                return;
            }

            Tile[] tiles = new Tile[mappingList.Count];
            for (int i = 0; i < mappingList.Count; i++)
            {
                PixelMapping mapping = mappingList[i];
                Tile tile = new Tile();
                int x = mapping.Output.X;
                int y = mapping.Output.Y;
                int width = mapping.Input.Width;
                int height = mapping.Input.Height;
                tile.Bounds = new Rectangle(x, y, width, height);
                tile.Input = CreateInput(mapping);
                tile.Output = null;

                tiles[i] = tile;
            }

            // Tiles must be assigned before Solve, because the loop below reads each tile's
            // AlignedBounds once Solve returns.
            m_problem.Tiles = tiles;
            m_problem.Solve(monitor);

            for (int i = 0; i < mappingList.Count; i++)
            {
                PixelMapping mapping = mappingList[i];
                Tile tile = tiles[i];
                // Only X and Y are written back; the output plane, frame and scope keep their
                // previous values.
                mapping.Output.X = tile.AlignedBounds.X;
                mapping.Output.Y = tile.AlignedBounds.Y;
            }
        }

        public AlignmentProblem AlignmentProblem => m_problem;

        private void Init()
        {
            // The guard means a second call keeps the existing problem, along with any settings
            // already loaded into it.
            if (m_problem != null)
            {
                return;
            }

            AlgorithmDescriptor algoDesc = AlignmentCore.AlignmentRegistry.DefaultAlgorithmDescriptor;
            OptimizerDescriptor optiDesc = AlignmentCore.AlignmentRegistry.DefaultOptimizerDescriptor;

            m_problem = new AlignmentProblem();
            m_problem.TileContainer = new DefaultTileContainer();
            // Either descriptor may be missing, which leaves Algorithm or Optimizer null; run
            // checks for that case.
            if (algoDesc != null)
            {
                m_problem.Algorithm = algoDesc.CreateInstance();
            }
            if (optiDesc != null)
            {
                m_problem.Optimizer = optiDesc.CreateInstance();
            }
        }

        private InputRegion CreateInput(PixelMapping mapping)
        {
            // No pixels are read here; reads happen later, when ReadImageData is called on the
            // region.
            return new ImportAlignmentInputRegion(mapping.Input);
        }

        /// <summary>
        /// Resolves the document that owns the input image's resource path, then picks the image
        /// inside it that the output scope names.
        /// </summary>
        private OutputRegion CreateOutput(PixelMapping mapping)
        {
            OutputRegion outputRegion = new OutputRegion();
            string resourcePath = mapping.Input.ImageLocator.ResourcePath;
            outputRegion.Document = DocumentHandler.getDocumentForFile(resourcePath, false);
            int scope = mapping.Output.Scope;
            if (outputRegion.Document != null)
            {
                IImageContainer container = outputRegion.Document.ImageContainer;
                // The scope is used only as a valid index. With ImageCount 3, a scope of 3 or -1
                // leaves Scope unset, while Plane and Frame are still copied.
                if (scope >= 0 && scope < container.ImageCount)
                {
                    outputRegion.Scope = container.GetImageAt(scope);
                }
            }
            outputRegion.Plane = mapping.Output.Z;
            outputRegion.Frame = mapping.Output.T;
            return outputRegion;
        }
    }

    class AlignmentOperatorDescriptor : OperationDescriptor
    {
        public AlignmentOperatorDescriptor()
        {
            // Identifier under which this operation is registered with the import/export registry.
            Identifier = "calnera.browser.importexport.alignmentoperator";
        }

        public override IOperator CreateInstance()
        {
            AlignmentOperator op = new AlignmentOperator();
            // Links the new operator back to the descriptor that created it.
            op.Descriptor = this;
            return op;
        }

        public override System.Windows.Forms.Control CreateSettingsControl(IOperator operatorInstance)
        {
            AlignmentOperator op = operatorInstance as AlignmentOperator;
            if (op == null)
            {
                // Any operator of another type gets no settings control.
                return null;
            }

            return new calnera.alignment.ui.AlignmentPropertiesControl(op.AlignmentProblem);
        }

        public override void LoadSettings(IOperator operatorInstance, XmlElement operatorXmlElement)
        {
            AlignmentOperator op = operatorInstance as AlignmentOperator;
            if (op == null)
            {
                return;
            }
            if (operatorXmlElement == null)
            {
                return;
            }

            // alignmentElem is null when the element has no direct "alignment" child, and it is
            // passed on to Load unchanged.
            XmlElement alignmentElem = GetFirstChildElement(operatorXmlElement, "alignment");
            AlignmentXmlSettings alignmentSettings = new AlignmentXmlSettings();
            alignmentSettings.Load(op.AlignmentProblem, alignmentElem);
        }

        public override void SaveSettings(IOperator operatorInstance, XmlElement operatorXmlElement)
        {
            AlignmentOperator op = operatorInstance as AlignmentOperator;
            if (op == null)
            {
                return;
            }
            if (operatorXmlElement == null)
            {
                return;
            }
            if (op.AlignmentProblem == null)
            {
                return;
            }

            // Each call appends a new element, so saving twice into the same parent leaves two
            // "alignment" children, and LoadSettings reads only the first.
            XmlElement alignmentElem = operatorXmlElement.OwnerDocument.CreateElement("alignment");
            operatorXmlElement.AppendChild(alignmentElem);
            AlignmentXmlSettings settings = new AlignmentXmlSettings();
            settings.Save(op.AlignmentProblem, alignmentElem);
        }

        private XmlElement GetFirstChildElement(XmlElement parent, string tagName)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                // Only direct children are searched, and Name is the qualified name, so a prefixed
                // "ns:alignment" does not match.
                if (node.NodeType == XmlNodeType.Element && node.Name == tagName)
                {
                    return node as XmlElement;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Adapts an InputPixelRegion from a mapping to the InputRegion interface that alignment tiles
    /// read pixels through.
    /// </summary>
    class ImportAlignmentInputRegion : InputRegion
    {
        private readonly InputPixelRegion m_region;

        public ImportAlignmentInputRegion(InputPixelRegion region)
        {
            m_region = region;
        }

        public virtual int getNumChannels()
        {
            return m_region.Channels.Length;
        }

        public virtual bool IsChannelVisible(int channel)
        {
            // Every channel is reported as visible, whatever its index.
            return true;
        }

        public virtual void ReadImageData(Tile tile, calnera.ImageAbstraction.ImageBuffer imageBuffer, int channel)
        {
            // Each call acquires a reader and gives it back at the end, so a reader is held only
            // for the length of one read.
            IImageReader imageReader = m_region.ImageLocator.GetReader();

            ImageReaderRequest readerRequest = new ImageReaderRequest();
            readerRequest.channels = new int[] { channel };
            readerRequest.tick = m_region.T;
            readerRequest.plane = m_region.Z;
            readerRequest.scope = m_region.Scope;

            // The view wraps the caller's buffer memory, so the reader writes its pixels straight
            // into imageBuffer, with the pixel type converted to the reader's format.
            ImageBufferView view = ImageBuffer.CreateViewFromBuffer(imageBuffer.DataPtr, PixelTypeConverter.FromNative(imageBuffer.PixelType), imageBuffer.SizeX, imageBuffer.SizeY, imageBuffer.SizeC);

            if (imageReader.IsTiled)
            {
                // A tiled reader is always asked for the tile at index (0, 0), whatever the
                // region's X and Y.
                readerRequest.tileX = 0;
                readerRequest.tileY = 0;
                TiledImageInfo tileInfo = imageReader.GetTiledInfo(readerRequest);
                imageReader.ReadTile(tileInfo, readerRequest, view);
            }
            else
            {
                // A non-tiled reader reads exactly the region's rectangle at the requested time,
                // plane and scope.
                readerRequest.region = new Rectangle(m_region.X, m_region.Y, m_region.Width, m_region.Height);
                imageReader.ReadRegion(readerRequest, view);
            }

            m_region.ImageLocator.ReleaseReader();
        }
    }
}
