// using calnera.BrowserExtensions.calneraTypes; (absent namespace; nothing of it is used here)
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms.VisualStyles;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.image;
using calnera.browser.importexport;
using calnera.ImageAbstraction;
using calnera.MediaHandler;
using imagecore.metadata;
using Browser = calnera.Browser;

namespace importcore.intern
{
    /// <summary>
    /// Names and tags for tile sorter metadata entries. METADATA_SETUP_NAME and
    /// METADATA_TILESORTERSETUP hold the same text, as do the tile descriptor name, its tag and
    /// METADATA_TILEDESCRIPTOR.
    /// </summary>
    internal class TileSorterMetadata
    {
        public const string METADATA_SCOPE_TYPE = "ScopeType";
        public const string METADATA_SCOPE_TYPE_TILES = "TileScope";

        public const string METADATA_SETUP_NAME = "TileSorterSetup";        
        public const string METADATA_OWNER_TAG = "TileSorter";
        public const string METADATA_SETUP_TAG = "Setup";

        public const string METADATA_TILEDESCRIPTOR_NAME = "TileDescriptor";
        public const string METADATA_TILEDESCRIPTOR_TAG = "TileDescriptor";
        
        public const string METADATA_TARGET_POSITION   = "TileTargetPosition";
        public const string METADATA_TARGET_PLANE      = "TileTargetPlane";
        public const string METADATA_TARGET_FRAME      = "TileTargetFrame";

        public const string METADATA_MANUALMODE = "ManualMode";
        public const string METADATA_COLUMNSROWS = "ColumnsRows";
        public const string METADATA_OVERLAP = "OverlapXY";
        public const string METADATA_MEANDER = "MeanderScan";

        public const string METADATA_START_TOP = "StartFromTop";
        public const string METADATA_START_LEFT = "StartFromLeft";
        public const string METADATA_ITERATE_COLUMNS = "IterateColumnsFirst";

        public const string METADATA_PLANES = "Planes";
        public const string METADATA_FRAMES = "Frames";
        public const string METADATA_ITERATE_FRAMES = "IterateFramesFirst";
        public const string METADATA_PLANEINTERLEAVEDTILES = "PlaneInterleavedTiles";

        public const string METADATA_CURRENT_PLANE = "CurrentPlane";
        public const string METADATA_CURRENT_FRAME = "CurrentFrame";


        public const string METADATA_TILESORTERSETUP = "TileSorterSetup";
        public const string METADATA_TILEDESCRIPTOR = "TileDescriptor"; 

    }
    /// <summary>
    /// Creates operators that only mark target scopes as tile scopes, without tile descriptors or a
    /// sorter setup.
    /// </summary>
    internal class TileScopeOperatorDescriptor : OperationDescriptor
    {
        public const string ID = "calnera.browser.importexport.TileScope";


        public TileScopeOperatorDescriptor() : base()
        {
            Identifier = ID;
        }

        public override IOperator CreateInstance()
        {
            return new TileSorterSetupOperator()
            {
                CreateTileSorterSetup = false,
                Descriptor = this
            };
        }
    }

    /// <summary>
    /// Creates operators that also write a descriptor for each tile and a sorter setup for each
    /// target scope.
    /// </summary>
    internal class TileSorterSetupOperatorDescriptor
        : OperationDescriptor
    {
        public const string ID = "calnera.browser.importexport.TileSorterSetup";

        public TileSorterSetupOperatorDescriptor()
            : base()
        {
            Identifier = ID;
        }

        public override IOperator CreateInstance()
        {
            return new TileSorterSetupOperator()
            {
                CreateTileSorterSetup = true,
                Descriptor = this
            };
        }
    }

    /// <summary>
    /// Tracks, per target scope, the highest plane and frame index seen. Both start at 0, so every
    /// scope reports at least one plane and one frame.
    /// </summary>
    internal class TileSorterTargetScopeDescriptor
    {
        public int scopeId;
        public int maxPlane;
        public int maxFrame;
        public TileSorterTargetScopeDescriptor(int s)
        {
            scopeId = s;
            maxPlane = 0;
            maxFrame = 0;
        }
    }

    internal class TileSorterSetupOperator
        : OperatorBase
    {
        public bool CreateTileSorterSetup;

        /// <summary>
        /// Walks the mappings once and collects the target scopes. When CreateTileSorterSetup is
        /// set, it also stores each tile's input position, plane and frame as plane metadata.
        /// Afterwards each target scope gets the tile-scope marker and, if enabled, a setup sized
        /// from the largest indices seen. Progress counts one step per mapping plus one more.
        /// </summary>
        public override void run(IList<PixelMapping> mappings, IProgressMonitor monitor)
        {
            if (mappings == null || mappings.Count == 0)
            {
                return;
            }

            monitor.BeginTask(mappings.Count + 1);
            monitor.Task = "Writing tile sorter positions ...";

            // Keyed by output scope index, so the scope metadata is written in ascending index
            // order.
            var targetScopes = new SortedDictionary<int, TileSorterTargetScopeDescriptor>(); 
            
            // The document comes from the first mapping's writer, and every mapping's metadata is
            // written into that one document.
            Document doc = mappings[0].Output.ImageLocator.GetWriter().GetDocument();
            IImageContainer ic = doc.ImageContainer;

            foreach(var mapping in mappings) {
                // A cancel returns before any scope metadata is written, leaving only the
                // descriptors stored so far.
                if (((ICancelMonitor)monitor).IsCanceled)
                    return;
                InputPixelRegion i = mapping.Input;
                OutputPixelLocation o = mapping.Output;
                // Z and T are shown one-based.
                monitor.SubTask = String.Format(@"plane: {0}, time point: {1}", i.Z + 1, i.T + 1);
                
                TileSorterTargetScopeDescriptor tsd;
                if (!targetScopes.TryGetValue(o.Scope, out tsd))
                {
                    tsd = new TileSorterTargetScopeDescriptor(o.Scope);
                    targetScopes.Add(o.Scope, tsd);
                }

                if(CreateTileSorterSetup) {
                    TileTargetDescriptor tileDescriptor = new TileTargetDescriptor();

                    tileDescriptor.NativePosX = i.X;
                    tileDescriptor.NativePosY = i.Y;
                    tileDescriptor.Plane = i.Z;
                    tileDescriptor.Frame = i.T;
                    // Example: mappings with Z 0 to 4 and T 0 to 1 give maxPlane 4 and maxFrame 1,
                    // which are later written as 5 planes and 2 frames.
                    tsd.maxPlane = Math.Max(tsd.maxPlane, i.Z);
                    tsd.maxFrame = Math.Max(tsd.maxFrame, i.T);
                    // The descriptor records the input position but is attached to the output
                    // frame o.T and plane o.Z.
                    IImage5D image = ic.GetImageAt(o.Scope);
                    calnera.browser.MetadataJsonUtil.writePlaneMetadata(tileDescriptor,
                        TileSorterMetadata.METADATA_TILEDESCRIPTOR,
                        doc,
                        image,
                        o.T,
                        o.Z);                   
                }

                monitor.Worked();
            }

            foreach (var scope in targetScopes.Values) {
                IImage5D image = ic.GetImageAt(scope.scopeId);
                SetTileScopeMetadata(doc, image);
                if (CreateTileSorterSetup)
                {
                    // HasPlaneInterleavedTiles is computed from the whole list, so every scope
                    // gets the same value.
                    SetTileSorterSetupMetadata(doc, image, scope, HasPlaneInterleavedTiles(mappings));
                }
            }

            monitor.Done();
        }

        /// <summary>
        /// Treats tiles as plane-interleaved when the first two mappings differ in Z, such as Z 0
        /// followed by Z 1. A single mapping counts as not interleaved.
        /// </summary>
        private bool HasPlaneInterleavedTiles(IList<PixelMapping> mappings)
        {
            if (mappings.Count < 2)
                return false;
            return mappings[0].Input.Z != mappings[1].Input.Z;
        }

        
        /// <summary>
        /// Marks the scope with ScopeType = TileScope under the TileSorter tag, using
        /// AddMetadataCommand with PutIntoHistory off.
        /// </summary>
        private void SetTileScopeMetadata(Document document, IImage5D image)
        {
            MetadataEntry entry = new MetadataEntry();
            entry.Region = new imagecore.metadata.MetadataRegion ();
            entry.Region.ScopeId = image.Id;
            entry.Name = TileSorterMetadata.METADATA_SCOPE_TYPE;
            entry.Tags = new[] { TileSorterMetadata.METADATA_OWNER_TAG };
            entry.StringValue = TileSorterMetadata.METADATA_SCOPE_TYPE_TILES;

            Browser.ExecuteCommand(
                new AddMetadataCommand(document, entry) { PutIntoHistory = false }
            );

        }

        /// <summary>
        /// Writes a manual-mode setup whose frame and plane counts are the maximum indices plus
        /// one. Every other provider field keeps its default.
        /// </summary>
        private void SetTileSorterSetupMetadata(Document document, IImage5D image, 
            TileSorterTargetScopeDescriptor targetScopeDescriptor, bool planeInterleavedTiles)
        {
            TileSorterSetupMetadata tss = new TileSorterSetupMetadata();
            tss.Mode = TileSorterMode.Manual;
            tss.TileItemProviderMetadata = new TileItemProviderMetadata();
            tss.TileItemProviderMetadata.Frames = targetScopeDescriptor.maxFrame + 1;
            tss.TileItemProviderMetadata.Planes = targetScopeDescriptor.maxPlane + 1;
            tss.TileItemProviderMetadata.PlaneInterleavedTiles = planeInterleavedTiles;

            List<String> tags = new List<string>();
            tags.Add(TileSorterMetadata.METADATA_SETUP_TAG);

            MetadataJsonUtil.writeScopeMetadata(tss, TileSorterMetadata.METADATA_TILESORTERSETUP,
                document,
                image,
                tags
                );

        }
    }
}
