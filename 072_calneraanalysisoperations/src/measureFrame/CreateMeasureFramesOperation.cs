/*
 * Builds measure-frame objects from the rectangles, polygons and circles listed in the settings
 * and writes them into this operation's own object storage. For each time point of the scope
 * image, each configured shape is optionally turned from scope-relative into absolute coordinates,
 * passed through the resizer, and repeated once per z plane; the planes together become one
 * segment object. A single frame covering the whole image can be made instead, but only when no
 * other shapes are configured. CreateOutputStorages must run before RunCore, because it sets
 * ObjectStorage, whose scope supplies the image bounds and scope id.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.featureprovider;
using calnera.objectstore.geometry;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;


namespace calnera.analysisoperations.measureFrame {

	[Operation(
		"calnera.analysis.measureFrame.CreateMeasureFrame",
		Name = "Create Measure Frames",
		CategoryId = "operation.category.segmentation",
		Description = "Creates measure frames for the given geometries. The measure frames are used by subsequent Object Feature Filter operations.",
		IsExperimentalOperation = true,
		HelpId = 1014,
		PipelineSpecCategory = "ObjectGen_Special"
	)]
	public class CreateMeasureFramesOperation : ObjectSourceOperationBase {

		private readonly MeasureFramesResizer framesResizer;
		/// <summary>
		/// Shared feature parameter whose FrameTag is the same constant this operation uses as its
		/// tag name, with PerformPlanewise set.
		/// </summary>
		public static readonly IsFrameTouchedFeatureParameter MeasureFrameParameter = new ()
		{
			FrameTag = FrameTagName,
			PerformPlanewise = true
		};

		protected CreateMeasureFramesSettings Settings { get; set; } = new CreateMeasureFramesSettings();
		public const string FrameTagName = "Create Measure Frames";

		/// <summary>
		/// Running number appended to every frame name; it counts across all shapes and time points
		/// and is not reset by RunCore.
		/// </summary>
		private int objectCount;

		public CreateMeasureFramesOperation(OperationDescriptor descriptor)
			: this(descriptor, new MeasureFramesResizer()) { }

		private CreateMeasureFramesOperation(OperationDescriptor descriptor, MeasureFramesResizer framesResizer)
			: base(descriptor) {
			this.framesResizer = framesResizer;

			// The only output port; CreateOutputStorages and RunCore reach it as OutputPorts[0].
			CreateOutputPort("Measure Frames", StorageType.Object);
		}

		protected override ObjectOperationType OperationType => ObjectOperationType.ObjectSource;

		protected ObjectStorage ObjectStorage { get; set; }

		public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler) {
			Settings = LoadJsonSettings(
				json,
				errorHandler,
				() => new CreateMeasureFramesSettings());
		}

		public override void SaveSettings(XmlElement element, SerializationContext context) {
			element.InnerText = JsonConvert.SerializeObject(Settings);
		}

		public override void CreateOutputStorages() {
			var outputPort = OutputPorts[0];
			// The storage gets no voxel storage; the frames consist only of geometries.
			ObjectStorage = StorageFactory.CreateObjectStorage(Adapter, null, outputPort.Extent);
			outputPort.Storage = ObjectStorage; //set storage for outputPort
		}

		protected override OperationResult RunCore(IProgressMonitor monitor) {
			var image = ObjectStorage.Scope;
			var scopeID = ObjectStorage.ScopeID;

			var startTimeIndex = image.Bounds.T;
			var timeSize = image.Bounds.SizeT;

			var zStartIndex = image.Bounds.Z;
			var zSize = image.Bounds.SizeZ;

			monitor.BeginTask(timeSize);

			// Time points run from T up to T + SizeT - 1, with one progress unit each;
			// cancellation is checked after every time point, so a time point already started is
			// finished first.
			for (int timePoint = startTimeIndex; timePoint < startTimeIndex + timeSize; timePoint++) {
				// The z range is half-open: with Z = 2 and SizeZ = 3 the frames cover planes 2, 3
				// and 4.
				InsertMeasureFrames((zStartIndex, zStartIndex + zSize), timePoint, image, scopeID);

				monitor.Token.ThrowIfCancellationRequested();
				monitor.Worked();
			}

			monitor.Done();

			return OperationResult.Ok();
		}

		protected virtual string GetTagName() {
			return ObjectStorage.Extent.ObjectTags[0].Name;
		}

		private void InsertMeasureFrames((int rangeMin, int rangeMax) rangeZ, int timePoint,
			IImage5D image, ScopeID scopeID) {
			// Frames are inserted in a fixed order (rectangles, polygons, circles, whole image),
			// which sets their running numbers.
			ProcessRectangles(rangeZ, timePoint, image, scopeID);
			ProcessPolygons(rangeZ, timePoint, image, scopeID);
			ProcessCircles(rangeZ, timePoint, image, scopeID);
			ProcessWholeImageBounds(rangeZ, timePoint, image, scopeID);
		}

		private void ProcessWholeImageBounds((int rangeMin, int rangeMax) rangeZ, int timePoint, IImage5D image, ScopeID scopeID) {
			if (Settings.CreateFrameForWholeImage == false)
				return;

			// The whole-image frame cannot be combined with any other shape list.
			if (Settings.Rectangles.Any()|| Settings.Circles.Any() || Settings.Polygons.Any())
			{
				throw new InvalidOperationException(
					"Cannot create measure frame for whole image because there are other measure frames available. Make sure to set 'CreateFrameForWholeImage' " +
					"to 'false' or remove elements in 'Rectangles', 'Circles' and 'Polygons' in the settings of this operation.");
			}

			// The upper corner is inclusive: X = 0 and SizeX = 512 give x from 0 to 511.
			Bounds2D imageBounds = new Bounds2D(image.Bounds.X, image.Bounds.Y, image.Bounds.X + image.Bounds.SizeX - 1, image.Bounds.Y + image.Bounds.SizeY - 1);

			var rectangles = CreateOtherGeometriesForRangeZ(
				z => new RectangleGeometry(imageBounds, z),
				rangeZ);

			InsertMeasureFrameElement(rectangles, timePoint, scopeID, "Image Bounds");
		}

		private void ProcessCircles((int, int) rangeZ, int timePoint, IImage5D image, ScopeID scopeID) {
			// With scope-relative frames, each circle's bounds are converted against the image's
			// 2D bounds before resizing; otherwise they are used as given.
			Func<Bounds2D, Bounds2D> frameMapper = Settings.HasScopeRelativeFrames
				? b => FrameToScenePropagator.GetAbsoluteFrame(b, image.Bounds.Bounds2D)
				: b => b;

			foreach (var circle in Settings.Circles) {
				var absoluteFrame = frameMapper(circle);
				var newBounds = framesResizer.Execute(absoluteFrame, image.Bounds.Bounds2D, Settings.MaximizeFrames, Settings.CenterFrames);
                var ellipses = CreateOtherGeometriesForRangeZ(
					z => new EllipseGeometry(newBounds, z),
					rangeZ);

				InsertMeasureFrameElement(ellipses, timePoint, scopeID, "Circle (Cylinder)");
			}
		}

		private void ProcessPolygons((int, int) rangeZ, int timePoint, IImage5D image, ScopeID scopeID) {
			ProcessPolygons("Polygon", Settings.Polygons, rangeZ, timePoint, image, scopeID);
		}

		private void ProcessRectangles((int, int) rangeZ, int timePoint, IImage5D image, ScopeID scopeID) {
			ProcessPolygons("Rectangle (Cuboid)", Settings.Rectangles, rangeZ, timePoint, image, scopeID);
		}

		/// <summary>
		/// Shared by rectangles and polygons; only the name put into the frame label differs.
		/// </summary>
		private void ProcessPolygons(string name, IEnumerable<Polygon> polygons, (int rangeMin, int rangeMax) rangeZ, int timePoint,
			IImage5D image, ScopeID scopeID) {
			Func<Polygon, Polygon> frameMapper = Settings.HasScopeRelativeFrames
				? p => FrameToScenePropagator.GetAbsoluteFrame(p, image.Bounds.Bounds2D)
				: p => p;

			foreach (var polygon in polygons) {
				var absoluteFrame = frameMapper(polygon);
				var newPolygon = framesResizer.Execute(absoluteFrame, image.Bounds.Bounds2D,
					Settings.MaximizeFrames, Settings.CenterFrames);
				var geometryList = CreatePolygonGeometriesForRangeZ(newPolygon, rangeZ);
				InsertMeasureFrameElement(geometryList, timePoint, scopeID, name);
			}
		}

		private static IList<Geometry> CreateOtherGeometriesForRangeZ(Func<int, Geometry> createGeometry, (int rangeMin, int rangeMax) rangeZ) {
			List<Geometry> geometryList = new List<Geometry>();
			// An empty z range yields an empty list, and InsertMeasureFrameElement cannot handle
			// that.
			for (int i = rangeZ.rangeMin; i < rangeZ.rangeMax; i++) {
				Geometry geometry = createGeometry(i);
				// Bounds is read and discarded before the geometry is stored, the same step the
				// polygon helper marks as needed.
				var tmp = geometry.Bounds;
				geometryList.Add(geometry);
			}
			return geometryList;
		}

		private static IList<Geometry> CreatePolygonGeometriesForRangeZ(Polygon polygon, (int rangeMin, int rangeMax) rangeZ) {
			List<Geometry> geometryList = new List<Geometry>();
			for (int i = rangeZ.rangeMin; i < rangeZ.rangeMax; i++) {
				var polyRect = new PolygonGeometry(polygon, i);
				var tmp = polyRect.Bounds;//mutation, needed!
				geometryList.Add(polyRect);
			}
			return geometryList;
		}


		/// <summary>
		/// Wraps one shape's per-plane geometries in a single segment object named from the output
		/// tag, the shape name and the running number, for example "Tag Polygon (3)".
		/// </summary>
		private void InsertMeasureFrameElement(IList<Geometry> geometries, int timepoint, ScopeID scopeId, string name) {

			var measureFrame = new SegmentObject
			{
				Name = $"{GetTagName()} {name} ({objectCount++})",
				Geometries = geometries,
				Bounds = new ObjectBounds
				{
					X1 = geometries.Select(g => g.Bounds.X1).First(), X2 = geometries.Select(g => g.Bounds.X2).First(),
					Y1 = geometries.Select(g => g.Bounds.Y1).First(), Y2 = geometries.Select(g => g.Bounds.Y2).First(),
					Z1 = geometries.Select(g => g.Bounds.Z1).Min(), Z2 = geometries.Select(g => g.Bounds.Z2).Max(),
					T1 = timepoint, T2 = timepoint
				}, 
				ScopeID = scopeId,
				Color = Settings.FrameColor
			};

			measureFrame.UpdateBounds();
			// Each frame is added to the first object tag of the primary output port.
			ObjectStorage.Add(new[] { measureFrame }, GetPrimaryOutputPort().Extent.ObjectTags[0], false, new NullProgressMonitor());
		}
	}
}
