/*
 * Turns a volume channel into an isosurface. MeshExtractionJob stores the extraction inputs and
 * calls MeshExtractor.RunSynchronousExtractionDC, which sizes a sampling grid from the quality
 * settings, feeds MeshDataProviderDC to the mesher, and smooths and converts the result into a
 * Surface. Surface and its base EveGeometryObject wrap a rendered GeometryInstance whose
 * visibility depends on the active frame and scope, and whose color turns white while selected.
 * The remaining helpers draw the legend overlay, export selected objects to OBJ through a dialog
 * and a job, import OBJ files as surface objects, copy track and geometry instances, and compare
 * object bounds.
 */
#nullable enable

#nullable disable warnings
using SharpDX;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Diagnostics.Contracts;
using calnera.browser.legends;
using calnera.browser.jobs;
using calnera.eveviewer;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry.demo;
using calnera.eveviewer.geometry.objects;
using calnera.eveviewer.geometry.Objects.Jobs;
using calnera.eveviewer.palettes;
using calnera.eveviewer.Services;
using calnera.eveviewer.viewer;
using calnera.ImageAbstraction;
using calnera.units;
using calnera.eve;
using calnera.eve.meshing;
using calnera.eve.model;
using calnera.eve.CollisionDetection;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.demo;
using calnera.objectstore.meshing;
using calnera.objectstore.meshing.preferences;
using calnera.browser.fragments;
using calnera.browser;
using Mesh = calnera.objectstore.Mesh;
using Texture = calnera.eve.Texture;
using calnera.ImageAbstraction.Primitives;
using System.Drawing;
using calnera.visionui;
using calnera.eveviewer.Properties;
using System.Windows.Forms;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using Vector3 = SharpDX.Vector3;
using Color = System.Drawing.Color;
using TrackSection = calnera.eve.TrackSection;
using calnera.browser.prefs;


namespace calnera.eveviewer.geometry
{
    /// <summary>
    /// Raised by RunSynchronousExtractionDC when the mesher output exceeds its face or vertex limit
    /// or cannot be converted to a geometry instance; MeshExtractionJob stores it in its Exception
    /// property.
    /// </summary>
    public class MeshTooLargeException : Exception
    {
        #region Constructors

        public MeshTooLargeException(string message) : base(message)
        {
        }

        public MeshTooLargeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        #endregion Constructors
    }

    internal class MeshExtractor
    {
        #region Methods

        /// <summary>
        /// Returns null when the monitor is canceled, the mesher yields an empty result or
        /// conversion produces no instance. Throws MeshTooLargeException for oversized or
        /// unconvertible meshes. Otherwise returns an uncolored Surface for the given frame,
        /// channel and threshold.
        /// </summary>
        public static Surface? RunSynchronousExtractionDC(SisDataReader? dataSource, EveModel model, int channel, float threshold, MeshQuality qualitySettings, int frame, MeshingProgress monitor)
        {
            double resFactor = 1;
            // Levels other than the four listed keep a factor of 1.
            switch (qualitySettings.QualityLevel)
            {
                case SurfaceQuality.Ultra:
                    resFactor = 1.5;
                    break;
                case SurfaceQuality.High:
                    resFactor = 1.0;
                    break;
                case SurfaceQuality.Medium:
                    resFactor = 0.75;
                    break;
                case SurfaceQuality.Low:
                    resFactor = 0.5;
                    break;
            }

            VolumeProperties volumeProperties = model.VolumeSources[0].VolumeProperties;                                                  
            // The voxel budget is the cube of the scaled resolution, capped at the VeryHigh cap:
            // resolution 200 at Medium gives 150³ = 3,375,000 voxels unless the cap is smaller.
            long numberOfValidVoxels = Math.Min((long)Math.Pow(qualitySettings.SourceDataResolution * resFactor, 3), MeshUtilities.GetVoxelCountCap(SurfaceQuality.VeryHigh));            
            var scaling = MeshUtilities.CalculateDataScaling(volumeProperties.SizeX, volumeProperties.SizeY, volumeProperties.SizeZ, numberOfValidVoxels, model.RenderSettings.GetVoxelScaling());
            // Each reduced size is clamped between 2 and the source size, then truncated, so the
            // grid is never finer than the source and has at least two samples per axis; a width
            // of 1000 with scaling 0.4 becomes 400.
            int dataW = (int)Math.Max(2, Math.Min(volumeProperties.SizeX, volumeProperties.SizeX * scaling.Item1));
            int dataH = (int)Math.Max(2, Math.Min(volumeProperties.SizeY, volumeProperties.SizeY * scaling.Item2));
            int dataD = (int)Math.Max(2, Math.Min(volumeProperties.SizeZ, volumeProperties.SizeZ * scaling.Item3));

            // we need to adjust the pixel size in z direction to reflect the residual resampling
            float pixelSizeX = (float)volumeProperties.SizeX / dataW;
            float pixelSizeY = (float)volumeProperties.SizeY / dataH;
            float pixelSizeZ = (float)volumeProperties.SizeZ / dataD;

            // Pixel sizes are source voxels per reduced sample, e.g. 1000 / 400 = 2.5; the volume
            // origin is divided by them and truncated to place the box in reduced units.
            int dataX = (int)(volumeProperties.X / pixelSizeX);
            int dataY = (int)(volumeProperties.Y / pixelSizeY);
            int dataZ = (int)(volumeProperties.Z / pixelSizeZ);

            // pixelSizeZ becomes the provider's depth scale, turning reduced z back into source
            // plane indices: a depth of 100 reduced to 50 gives 2, so reduced plane 10 reads
            // source plane 20.
            var dataProvider = new MeshDataProviderDC(dataSource, dataX, dataY, dataZ, dataW, dataH, dataD, pixelSizeZ, threshold, channel, frame);
            (double vx, double vy, double vz) = scaling;
            var samplingResolution = DataProviderDC.GetSamplingResolution(dataW, dataH, dataD, vx, vy, vz);

            var mesherSettings = new MesherSettings(dataProvider, samplingResolution);
            // Maps the tolerance setting linearly onto the mesher's error threshold: a tolerance
            // of 10 gives 0.01 + 0.5 = 0.51.
            mesherSettings.SetErrorThreshold(0.01f + qualitySettings.ErrorTolerance / 100f * 5);
            mesherSettings.OptimizeVertices = true;
            mesherSettings.UseISPC = MeshingPreferences.UseISPC;

            MesherResult result = Mesher.Run(mesherSettings, monitor, monitor.Token);
            // Cancellation is tested first, so a canceled run returns null even when the mesher
            // produced data.
            if (monitor.IsCanceled)
            {
                return null;
            }
            if (result.IsEmpty)
            {
                return null;
            }

            // The limits are 40,000,000 faces or 20,000,000 vertices; exceeding either one stops
            // the run before smoothing.
            if (result != null && (result.Faces.Length > 40000000 || result.Vertices.Length > 20000000))
            {
                throw new MeshTooLargeException(String.Format("Extracted mesh had too many faces ({0:N0}) and vertices ({1:N0})", result.Faces.Length, result.Vertices.Length));
            }

            // Runs the configured number of Laplacian smoothing passes on the mesher result before
            // conversion. Progress is then reported at 1.15 after smoothing and at 1.3 after
            // conversion.
            result.HighOrderSmooth(SmoothType.Laplacian, qualitySettings.SmoothingIterations, 0.4f, 1.0f);
            monitor.Report(1.15);

            GeometryInstance instance;
            try
            {
                // Any failure here is rethrown as MeshTooLargeException with the original as the
                // inner exception, so callers see one exception type from this step.
                instance = MeshUtilities.ConvertMeshToGeometricObject(result);
            }
            catch (Exception e)
            {
                instance = null;
                throw new MeshTooLargeException("Mesh had too many faces", e);
            }

            monitor.Report(1.3);

            if (instance == null)
            {
                return null;
            }

            // A pixel size above 1 means that axis was sampled coarser than the source, and
            // rescaling by the pixel sizes puts vertices back into source voxel units. At full
            // resolution all sizes are 1 and the instance is left as is.
            if (pixelSizeX > 1.0f || pixelSizeY > 1.0f || pixelSizeZ > 1.0f)
            {
                instance.Rescale(new Vector3(pixelSizeX, pixelSizeY, pixelSizeZ));
            }

            // Color is not set here; MeshExtractionJob applies it after a successful run.
            var surface = new Surface(frame, dataSource!.Scope.Id, instance) {
                Channel = channel,
                Threshold = threshold
            };

            return surface;
        }

        private static double Sqr(double x)
        {
            return x * x;
        }

        /// <summary>
        /// Heron's formula from the three edge lengths: a 3-4-5 triangle gives s = 6 and area
        /// √(6·3·2·1) = 6.
        /// </summary>
        private static double CalculateSurfaceArea(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            var (p1X, p1Y, p1Z, p2X, p2Y, p2Z, p3X, p3Y, p3Z) = (p1.X, p1.Y, p1.Z, p2.X, p2.Y, p2.Z, p3.X, p3.Y, p3.Z);
            var a = Math.Sqrt(Sqr(p3X - p1X) + Sqr(p3Y - p1Y) + Sqr(p3Z - p1Z));
            var b = Math.Sqrt(Sqr(p3X - p2X) + Sqr(p3Y - p2Y) + Sqr(p3Z - p2Z));
            var c = Math.Sqrt(Sqr(p2X - p1X) + Sqr(p2Y - p1Y) + Sqr(p2Z - p1Z));
            var s = (a + b + c) / 2;
            return Math.Sqrt(s * (s - a) * (s - b) * (s - c));
        }

        /// <summary>
        /// Signed volume of the tetrahedron spanned by the origin and the triangle, p1 · (p3 × p2)
        /// / 6. Summed over a closed mesh, the terms give the enclosed volume, with the sign set by
        /// the face winding.
        /// </summary>
        private static double CalculateVolume(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            var (p1X, p1Y, p1Z, p2X, p2Y, p2Z, p3X, p3Y, p3Z) = ((double)p1.X, (double)p1.Y, (double)p1.Z, (double)p2.X, (double)p2.Y, (double)p2.Z, (double)p3.X, (double)p3.Y, (double)p3.Z);
            var c1 = p3Y * p2Z - p3Z * p2Y;
            var c2 = p3Z * p2X - p3X * p2Z;
            var c3 = p3X * p2Y - p3Y * p2X;
            return (p1X * c1 + p1Y * c2 + p1Z * c3) / 6;
        }

        /// <summary>
        /// Scales every vertex by the first volume source's pixel size, with x and y also
        /// multiplied by 10. It then sums triangle areas and signed volumes in float; a mesh
        /// without faces yields 0 for both.
        /// </summary>
        private static void CalculateSurfaceArea(MesherResult mesh, EveModel model, out float area, out float volume)
        {
            Vector3 voxelSize = model.VolumeSources[0].PixelSize;

            area = 0;
            volume = 0;
            foreach (var face in mesh.Faces)
            {
                var v0 = mesh.Vertices[face.V0];
                var v1 = mesh.Vertices[face.V1];
                var v2 = mesh.Vertices[face.V2];

                var p1 = new Vector3(v0.Position.X * voxelSize.X * 10, v0.Position.Y * voxelSize.Y * 10, v0.Position.Z * voxelSize.Z);
                var p2 = new Vector3(v1.Position.X * voxelSize.X * 10, v1.Position.Y * voxelSize.Y * 10, v1.Position.Z * voxelSize.Z);
                var p3 = new Vector3(v2.Position.X * voxelSize.X * 10, v2.Position.Y * voxelSize.Y * 10, v2.Position.Z * voxelSize.Z);

                area += (float)CalculateSurfaceArea(p1, p2, p3);
                volume += (float)CalculateVolume(p1, p2, p3);
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Resolved from LogManager on every access rather than cached.
        /// </summary>
        private static ILogger Logger { get { return LogManager.GetLogger(typeof(MeshExtractor)); } }

        #endregion Properties
    }

    /// <summary>
    /// Inputs to RunSynchronousExtractionDC: ErrorTolerance feeds the mesher error threshold,
    /// SmoothingIterations sets the Laplacian passes, and SourceDataResolution with QualityLevel
    /// sets the voxel budget.
    /// </summary>
    internal class MeshQuality
    {
        #region Properties

        public int ErrorTolerance { get; set; }

        public int SmoothingIterations { get; set; }

        public int SourceDataResolution { get; set; }

        public SurfaceQuality QualityLevel { get; set; }

        #endregion Properties
    }

    /// <summary>
    /// Keeps at most one legend image in the model's UI overlay. Every redraw removes the previous
    /// image, renders the legend to a bitmap and adds a new image, and m_lastUsedLegend remembers
    /// which legend to redraw on frame changes.
    /// </summary>
    internal class EveLegend
    {
        #region Fields

        private readonly IAdaptable adapter;

        private readonly EveModel m_model;
        private UIImage? m_legendUiImage;
        private LegendDescriptor? m_lastUsedLegend;

        #endregion Fields

        #region Constructors

        public EveLegend(IAdaptable adapter, EveModel model)
        {
            this.adapter = adapter;
            m_model = model;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// The old image is removed before any check, so a hidden legend, a missing document or
        /// scope, or no active legend leaves no overlay. Time gradients are shown one-based: tick 0
        /// of 10 displays 1 on a range of 1 to 10.
        /// </summary>
        public void UpdateLegend(EveViewerModel? viewModel)
        {
            var viewerInfo = adapter.GetAdapter<RenderSettingsModel>()!;
            RemoveLegendFigure();
            if (!viewerInfo.IsLegendVisible)
                return;
            var doc = viewModel?.getDocument();
            var scope = viewModel?.getScope();
            if (doc == null || scope == null)
                return;
            int tickCount = (int)viewModel!.getTickCount();
            int currentTick = (int)viewModel.getTick();
            var legend = BrowserUI.LegendsManager.GetActiveLegend(viewModel!.ViewerContext);
            if (legend == null)
                return;

            if (legend is GradientLegend gradientLegend)
            {
                // set values
                if (gradientLegend.CurrentValueType == LegendValueType.Time)
                {
                    gradientLegend.MinValue = new UnitValue(1, KnownMeasureInfos.Unitless);
                    gradientLegend.MaxValue = new UnitValue(tickCount, KnownMeasureInfos.Unitless);

                    var currentValue = new UnitValue(currentTick + 1, KnownMeasureInfos.Unitless);
                    gradientLegend.CurrentValue = currentValue;
                }

                var uiService = viewModel.GetService<UIService>();
                // The gradient's size follows the client width reported by the viewer's UI
                // service.
                gradientLegend.SetSizeViaWidth(uiService.GetClientSize().Width);
            }

            m_lastUsedLegend = legend;
            AddLegendFigure();
        }

        /// <summary>
        /// Acts only on a time gradient remembered from an earlier UpdateLegend that reached
        /// AddLegendFigure. It shows the same one-based value as UpdateLegend, so frame 4 displays
        /// 5.
        /// </summary>
        public void UpdateFrameIndicator(int currentFrame)
        {
            if (m_lastUsedLegend == null)
                return;
            if (m_lastUsedLegend is GradientLegend gradientLegend && gradientLegend.CurrentValueType == LegendValueType.Time)
            {
                RemoveLegendFigure();
                var newCurrentValue = new UnitValue(currentFrame + 1, KnownMeasureInfos.Unitless);
                gradientLegend.CurrentValue = newCurrentValue;
                AddLegendFigure();
            }
        }

        /// <summary>
        /// Requires m_lastUsedLegend to be set. A dark background selects the multi theme,
        /// otherwise the dark theme. Gradients are centered horizontally, with their center y at
        /// half the bitmap height plus 30; other legends are centered at minus half their size,
        /// less 10 and 9.
        /// </summary>
        private void AddLegendFigure()
        {
            m_lastUsedLegend!.Theme = m_model.RenderSettings.UI.DarkBackground ? LegendTheme.MultiTheme : LegendTheme.DarkTheme;
            m_lastUsedLegend.Scale = m_model.RenderSettings.UI.UIScaling;

            // The bitmap is disposed when the block ends, after the UI image has been built from
            // it and added.
            using (var bmp = m_lastUsedLegend.CreateBitmap())
            {
                m_legendUiImage = UIImage.FromBitmap(bmp);

                if (m_lastUsedLegend is GradientLegend)
                {
                    m_legendUiImage.CenterOnX = true;
                    m_legendUiImage.CenterPosition = new PointF(0, bmp.Height / 2 + 30);
                }
                else
                {
                    m_legendUiImage.CenterPosition = new PointF(-bmp.Width / 2 - 10, -bmp.Height / 2 - 9);
                }

                m_legendUiImage.Visible = true;
                m_model.RenderSettings.UI.addUIElement(m_legendUiImage);
            }
        }

        /// <summary>
        /// Clearing the reference makes a second removal do nothing until a new image is added.
        /// </summary>
        private void RemoveLegendFigure()
        {
            RemoveLegendUIFromModel(m_model, this);

            m_legendUiImage = null;
        }

        /// <summary>
        /// Looks up the model's UI element by the stored image id and removes it; nothing happens
        /// when the legend holds no image.
        /// </summary>
        public static void RemoveLegendUIFromModel(EveModel model, EveLegend legend)
        {
            if (legend.m_legendUiImage != null)
            {
                var element = model.RenderSettings.UI.GetUiElementForId(legend.m_legendUiImage.Id);
                model.RenderSettings.UI.removeUIElement(element);
            }
        }

        #endregion Methods
    }

    internal static class ObjectBoundsExtensions
    {
        #region Methods

        /// <summary>
        /// Casting before multiplying keeps the product in long, so 2000 × 2000 × 2000 =
        /// 8,000,000,000 does not overflow int.
        /// </summary>
        public static long GetVoxelCount(this ObjectBounds bounds)
        {
            return (long)bounds.SizeX * (long)bounds.SizeY * bounds.SizeZ;
        }
        
        /// <summary>
        /// A null other is never similar. Otherwise every axis must differ by at most delta, so
        /// with delta 2, sizes 100 and 102 match but 103 does not.
        /// </summary>
        public static bool SimilarSize(this ObjectBounds bounds, ObjectBounds other, int delta)
        {
            if (other == null)
            {
                return false;
            }

            return
                Math.Abs(bounds.SizeX - other.SizeX) <= delta &&
                Math.Abs(bounds.SizeY - other.SizeY) <= delta &&
                Math.Abs(bounds.SizeZ - other.SizeZ) <= delta;
        }

        #endregion Methods
    }

    /// <summary>
    /// Wraps a rendered GeometryInstance together with the frame and scope it belongs to. The
    /// instance is shown only when the active frame and scope equal its own and its visible flag is
    /// set. Selection paints it white, while the stored color is kept for deselection.
    /// </summary>
    internal class EveGeometryObject
    {
        #region Fields

        private bool m_selected;
        private bool m_visible;
        private long m_activeFrame = 0;
        private string m_activeScope;

        private Color m_geometryColor;

        #endregion Fields

        #region Properties

        public GeometryInstance? GeometricRepresentation { get; private set; }

        public int Frame { get; private set; }

        public string ScopeId { get; private set; }

        public bool Selected
        {
            get { return m_selected; }
            set
            {
                m_selected = value;
                updateColor();
            }
        }

        public bool Visible
        {
            get { return m_visible; }
            set
            {
                m_visible = value;
                updateVisibility();
            }
        }

        public Color Color
        {
            get { return m_geometryColor; }
            set { m_geometryColor = value; updateColor(); }
        }

        /// <summary>
        /// Setting applies one flag to all three clip planes; with no representation, the getter
        /// returns false and the setter does nothing.
        /// </summary>
        public bool AffectedByClipping
        {
            get
            {
                return GeometricRepresentation != null && GeometricRepresentation.ClipState.Any;
            }

            set
            {
                if (GeometricRepresentation == null)
                    return;

                GeometricRepresentation.ClipState = new GeometryClipState
                {
                    ClipOnPlane1 = value,
                    ClipOnPlane2 = value,
                    ClipOnPlane3 = value
                };
            }
        }

        #endregion Properties

        #region Constructors

        public EveGeometryObject(int frame, string scopeId, GeometryInstance underlyingObject)
        {
            GeometricRepresentation = underlyingObject;
            Frame = frame;
            ScopeId = scopeId;
            // Converts the instance's 0 to 1 color channels to bytes by truncation, so 0.5 becomes
            // 127, with full opacity.
            m_geometryColor = Color.FromArgb(255, (byte)(underlyingObject.SurfaceColor.Red * 255), (byte)(underlyingObject.SurfaceColor.Green * 255), (byte)(underlyingObject.SurfaceColor.Blue * 255));

            // Copies the instance's flag without recomputing visibility; the active frame starts
            // at 0 and the active scope at null until the setters run.
            m_visible = underlyingObject.Visible;
        }

        #endregion Constructors

        #region Methods

        public void SetActiveScopeId(string scopeId)
        {
            m_activeScope = scopeId;
            updateVisibility();
        }

        public void SetActiveFrame(long frame)
        {
            m_activeFrame = frame;
            updateVisibility();
        }

        private void updateVisibility()
        {
            // Frame 3 with active frame 3, a matching scope and Visible true shows the instance;
            // switching the active frame to 4 hides it while m_visible stays true.
            var isFrameActive = m_activeFrame == this.Frame;
            var isScopeActive = m_activeScope == this.ScopeId;
            GeometricRepresentation!.Visible = isFrameActive && isScopeActive && m_visible;
        }

        private void updateColor()
        {
            // Selected objects render white (1, 1, 1); otherwise the stored 0 to 255 color is
            // converted back to 0 to 1 channels.
            if (GeometricRepresentation != null)
                GeometricRepresentation.SurfaceColor = (Color3)(m_selected ? new Vector3(1.0f) : new Vector3(m_geometryColor.R / 255.0f, m_geometryColor.G / 255.0f, m_geometryColor.B / 255.0f));
        }

        #endregion Methods
    }

    /// <summary>
    /// Helper class allowing to export one or more objects
    /// from an ObjectStore to an OBJ-file.
    /// </summary>
    internal static class GeometryExporter
    {
        #region Methods

        /// <summary>
        /// Needs at least one selected object of type 30 or 70; otherwise it shows a message and
        /// returns. containsOnlyMesh, true only when every type is 70, configures the dialog. A
        /// canceled dialog or an empty file name ends without exporting; otherwise the settings and
        /// selection go to an ExportObjectsToObjJob scheduled on the job manager.
        /// </summary>
        public static void ExportObjectsToObj(StackViewModel viewModel)
        {
            var objectIds = viewModel.getViewSelection().ToSet();
            var containsMesh = false;
            var containsOnlyMesh = false;
            var mgr = viewModel.getDocument();
            var objectSettings = viewModel.ObjectSettings;
            // The command object is disposed right after the type query, before the dialog opens.
            using (var objStore = DocumentObjectStore.GetStore(mgr!, objectSettings.UseAnalysis).CreateCommands())
            {
                var types = objStore.SelectObjectTypes(objectIds).ToList();
                containsMesh = types.Any(type => type == 30 || type == 70);
                containsOnlyMesh = types.All(type => type == 70);
            }
            if (!containsMesh)
            {
                MessageBox.Show("You need to select at least one Segment or Surface.", "Export as Obj-File");
                return;
            }

            var dialog = new ExportObjFileDialog(containsOnlyMesh);
            dialog.SetProperties(viewModel.getDocument()!);
            dialog.StartPosition = FormStartPosition.CenterParent;
            var result = BrowserUI.WindowManager.showDialog(dialog);
            if (result != DialogResult.OK || string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }

            var exportSettings = new ObjectExportSettings
            {
                SmoothingIterations = dialog.SmoothingIterations,
                SurfaceQuality = dialog.SurfaceQuality,
                UseMeshSimplification = true,
                ErrorToleranceFactor = ObjectExportSettings.DefaultExportErrorToleranceFactor,
                MaxSurfaceAreaMetricRatio = ObjectExportSettings.DefaultMaxSurfaceAreaMetricRatio,
                UseBinarySmoothing = false,
                SplitByTimepoint = dialog.SplitByTimepoint,
                ObjectIds = objectIds
            };

            var exportJob = new ExportObjectsToObjJob(viewModel, exportSettings, dialog.FileName);
            Browser.JobManager.schedule(exportJob);
        }

        #endregion Methods
    }

    internal static class GeometryUtilities
    {
        /// <summary>
        /// Builds new TrackPoint and TrackSection objects from each section's values, then copies
        /// the display properties one by one.
        /// </summary>
        internal static Track3D CopyInstance(Track3D trackGeometry)
        {
            var trackInstance = new Track3D();
            foreach (var section in trackGeometry.TrackSections)
            {
                trackInstance.AddTrackSection(new TrackSection(new TrackPoint(section.StartPoint.SegmentId, section.StartPoint.Position, section.StartPoint.Color, section.StartPoint.TimePoint),
                   new TrackPoint(section.EndPoint.SegmentId, section.EndPoint.Position, section.EndPoint.Color, section.EndPoint.TimePoint)));
            }

            trackInstance.BackdropColor = trackGeometry.BackdropColor;
            trackInstance.Color = trackGeometry.Color;
            trackInstance.LineWidth = trackGeometry.LineWidth;
            trackInstance.Name = trackGeometry.Name;
            trackInstance.RenderBackdrop = trackGeometry.RenderBackdrop;
            trackInstance.Opacity = trackGeometry.Opacity;
            trackInstance.ColorMode = trackGeometry.ColorMode;
            trackInstance.Visible = trackGeometry.Visible;
            return trackInstance;
        }

        /// <summary>
        /// Returns null when either argument is null. Otherwise it creates an instance over
        /// geoReference and copies display settings from instanceToCopy, so the geometry itself
        /// comes only from geoReference.
        /// </summary>
        public static GeometryInstance? CopyInstance(GeometryInstance instanceToCopy, GeometricObject geoReference)
        {
            if(instanceToCopy == null || geoReference == null)
            {
                return null;
            }

            return new GeometryInstance(geoReference)
            {
                BackdropColor = instanceToCopy.BackdropColor,
                SupportClipping = instanceToCopy.SupportClipping,
                ClipState = instanceToCopy.ClipState,
                LineWidth = instanceToCopy.LineWidth,
                Position = instanceToCopy.Position,
                RenderBackdrop = instanceToCopy.RenderBackdrop,
                Scaling = instanceToCopy.Scaling,
                RenderStyle = instanceToCopy.RenderStyle,
                SupportDrop = instanceToCopy.SupportDrop,
                SurfaceColor = instanceToCopy.SurfaceColor,
                Visible = instanceToCopy.Visible
            };
        }
    }

    /// <summary>
    /// SetFileList must be called before run; without files, run returns Error. Each file gets two
    /// work units, one for loading and one for saving. A file that fails to load is logged and
    /// skipped, and the job still ends Ok. Cancellation is checked only before each file.
    /// </summary>
    internal class LoadObjFileJob : Job
    {
        #region Fields

        private List<string>? m_fileList;
        private ObjectImportSettings? m_settings;
        private StackViewModel? m_model;

        #endregion Fields

        #region Constructors

        public LoadObjFileJob(StackViewModel model)
        {
            m_model = model;
        }

        #endregion Constructors

        #region Methods

        public void SetFileList(List<string> files, ObjectImportSettings settings)
        {
            m_fileList = files;
            m_settings = settings;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            if (m_fileList == null || m_fileList.Count == 0)
            {
                return JobResult.Error;
            }

            monitor.BeginTask($"Importing geometry object(s) from {m_fileList.Count} file(s)", m_fileList.Count * 2);

            for (int i = 0; i < m_fileList.Count; ++i)
            {
                if (monitor.IsCanceled)
                {
                    return JobResult.Aborted;
                }

                var subMonitor = new SubProgressMonitor(monitor, 1.0, SubProgressMonitorStyles.SUPPRESS_BEGIN_DONE_CALLS);
                subMonitor.BeginTask($"Loading file {i+1} of {m_fileList.Count}", 100);
                List<GeometryInstance>? loadedObjects = null;
                try
                {
                    loadedObjects = ObjFileReader.LoadObjFile(m_model!.getScope(), m_fileList[i], m_settings!, subMonitor);
                } 
                catch (Exception e)
                {
                    LogManager.GetLogger(typeof(LoadObjFileJob)).Error($"An error occured during file import for {m_fileList[i]}: " + e.ToString());
                }
                subMonitor.Done();

                if (loadedObjects != null)
                {
                    subMonitor = new SubProgressMonitor(monitor, 1.0, SubProgressMonitorStyles.SUPPRESS_BEGIN_DONE_CALLS);
                    subMonitor.BeginTask($"Saving imported objects for file {i + 1} of {m_fileList.Count}", loadedObjects.Count);

                    foreach (var loadedObject in loadedObjects)
                    {
                        // Each loaded object is saved as a surface named "Surface", with its 0 to
                        // 1 color scaled to 0 to 255.
                        ObjectProvider.SaveAsSurfaceObject(m_model!, "Surface", loadedObject, Color.FromArgb((int)(loadedObject.SurfaceColor.Red * 255), (int)(loadedObject.SurfaceColor.Green * 255), (int)(loadedObject.SurfaceColor.Blue * 255)), null);

                        subMonitor.Worked();
                    }

                    subMonitor.Done();
                }
            }

            return JobResult.Ok;
        }

        #endregion Methods
    }

    /// <summary>
    /// setExtractionProperties must be called before run and before SurfaceColor is read. run
    /// stores either the extracted surface or the exception raised while extracting.
    /// </summary>
    internal class MeshExtractionJob : DocumentJob
    {
        #region Fields

        private MeshExtractionProperties m_meshExtractionProperties;

        #endregion Fields

        #region Constructors

        public MeshExtractionJob(Document doc) : base(doc)
        {
            Name = "Extract Isosurface";
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// One shared object for all extraction jobs; belongsTo compares by reference, so every
        /// MeshExtractionJob is in this family.
        /// </summary>
        public static object JobFamily { get; } = new object();

        public Color SurfaceColor { get { return m_meshExtractionProperties.Color; } }

        public Surface? ExtractedSurface { get; private set; }

        public Exception? Exception { get; private set; }

        #endregion Properties 

        #region Methods

        /// <summary>
        /// SetExtractionProperties
        /// </summary>
        /// <param name="dataSource">the data reader of the viewer model</param>
        /// <param name="model">the model holding the volume to extract from</param>
        /// <param name="channel">the channel to extract from</param>
        /// <param name="threshold">the iso value of the surface</param>
        /// <param name="color">the color of the extracted surface</param>
        /// <param name="qualitySettings">the quality setting parameters</param>
        /// <param name="frame">the current frame from the viewer model</param>
        public void setExtractionProperties(SisDataReader? dataSource, EveModel model, int channel, float threshold,
                                            Color color, MeshQuality qualitySettings, int frame)
        {
            m_meshExtractionProperties = new MeshExtractionProperties();

            m_meshExtractionProperties.DataSource = dataSource;
            m_meshExtractionProperties.Model = model;

            m_meshExtractionProperties.QualitySettings = qualitySettings;

            m_meshExtractionProperties.Channel = channel;
            m_meshExtractionProperties.Frame = frame;
            m_meshExtractionProperties.Threshold = threshold;
            m_meshExtractionProperties.Color = color;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            // Mesher progress goes through a MeshingProgress wrapping the job monitor, which also
            // supplies the cancellation token the extractor passes to the mesher.
            var emitterMonitor = new MeshingProgress(monitor, 0.3);

            try
            {
                ExtractedSurface = MeshExtractor.RunSynchronousExtractionDC(m_meshExtractionProperties.DataSource, m_meshExtractionProperties.Model,
                                       m_meshExtractionProperties.Channel, m_meshExtractionProperties.Threshold, m_meshExtractionProperties.QualitySettings, m_meshExtractionProperties.Frame, emitterMonitor);
            }
            catch (Exception e)
            {
                // Exceptions are kept in Exception rather than rethrown, and the job reports
                // Error.
                Exception = e;
                return JobResult.Error;
            }
            
            // Cancellation is tested before the null check, so a canceled run ends Aborted rather
            // than Error.
            if (emitterMonitor.IsCanceled)
                return JobResult.Aborted;
            if (ExtractedSurface == null)
                return JobResult.Error;
            // The color is applied only to a successful result.
            ExtractedSurface.Color = m_meshExtractionProperties.Color;
            return JobResult.Ok;
        }

        public override bool belongsTo(object family)
        {
            return JobFamily == family;
        }

        #endregion Methods
    }

    /// <summary>
    /// Adds the channel and iso threshold used for the extraction to the frame and scope kept by
    /// EveGeometryObject.
    /// </summary>
    internal class Surface : EveGeometryObject
    {
        #region Properties

        public int Channel { get; set; }

        public float Threshold { get;  set; }

        #endregion Properties

        #region Constructors

        public Surface(int frame, string scopeId, GeometryInstance underlyingObject) : base(frame, scopeId, underlyingObject)
        {
        }

        #endregion Constructors
    }
}
