/*
 * Adapts the object-store meshing services to the analysis meshing interface. It meshes a single
 * segment, moves it into world coordinates and serializes it. It can also export objects to a file
 * or queue mesh requests for a document. Analysis quality levels and options are translated into
 * object-store settings, with binary smoothing turned off and the default error tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using calnera.objectstore;
using calnera.objectstore.meshing;
using calnera.objectstore.meshing.preferences;
using calnera.objectstore.meshing.Service;

using VecF = SharpDX.Vector3;

namespace calnera.analysis.integration;

class AnalysisMeshing : IAnalysisMeshing
{
	public int MaxParallelMeshCount
	{
		get { return MeshingPreferences.MaxParallelMeshCount; }
	}

	public Mesh CreateMesh(SegmentObject segment, Scaling3D scaling, Translation3D translation,
		AnalysisMeshOptions options, System.Threading.CancellationToken cancellation)
	{
		ArgumentNullException.ThrowIfNull(segment);
		ArgumentNullException.ThrowIfNull(options);

		var settings = ToMeshingSettings(options);
		var trm = MeshServices.MeshSingleSegment(segment, settings, cancellation);
		var mesh = trm?.Mesh;
		// A missing meshing result, or a result without a mesh, yields null rather than an
		// exception, so callers must check for it.
		if (mesh == null) return null;

		// global transformation of the original position mesh vertices (points)
		mesh.OriginalPosition = TransformPosition(scaling, translation, mesh.OriginalPosition);

		// set the Mesh.Transform
		mesh.Transform = CreateTransformation(scaling);

		// Serialized only after both changes: translation is baked into OriginalPosition, while
		// the Transform carries scale only.
		return TriangleMeshIO.SerializeToModel(mesh);
	}

	/// <summary>
	/// Scales each axis and then adds the offset; for example, scaling (2, 2, 0.5), translation
	/// (10, 0, 0) and point (1, 3, 4) give (12, 6, 2).
	/// </summary>
	static VecF TransformPosition(Scaling3D scaling, Translation3D translation, VecF p)
	{
		return new VecF(
			scaling.X * p.X + translation.X,
			scaling.Y * p.Y + translation.Y,
			scaling.Z * p.Z + translation.Z
		);
	}

	// the mesh Transformation matrix
	static Transformation CreateTransformation(Scaling3D s)
	{
		return new Transformation() {
			Scale = new VecF(s.X, s.Y, s.Z)
		};
	}

	public bool Export(string filename,
		calnera.ImageAbstraction.IDocument document, calnera.ImageAbstraction.IImage5D image, bool useAnalysis,
		IEnumerable<long> objectIds, AnalysisMeshOptions options, bool splitByTimePoint,
		calnera.ImageAbstraction.IProgressMonitor monitor)
	{
		// Copying the ids into a sorted set collapses duplicates and orders them; the export uses
		// its own export error tolerance rather than the meshing one.
		var settings = new ObjectExportSettings()
		{
			ObjectIds = new SortedSet<long>(objectIds),
			SmoothingIterations = options.SmoothingIterations,
			SplitByTimepoint = splitByTimePoint,
			SurfaceQuality = GetSurfaceQuality(options.SurfaceQuality),
			UseMeshSimplification = options.UseMeshSimplification,
			ErrorToleranceFactor = ObjectExportSettings.DefaultExportErrorToleranceFactor,
			UseBinarySmoothing = false
		};

		var exporter = new ObjectExporter((calnera.browser.Document)document, image, settings,
			useAnalysis, filename);

		var result = exporter.RunExport(monitor);
		// Any export result other than Successful is reported as false.
		return result == ObjectExportResult.Successful;
	}

	public void Publish(calnera.ImageAbstraction.IDocument document, bool useAnalysis, IEnumerable<long> objectIds,
		AnalysisMeshQuality quality, calnera.ImageAbstraction.IProgressMonitor monitor)
	{
		// One low-priority request per id is built lazily and handed to the document's service
		// without a cache lookup.
		var service = MeshServices.For((calnera.browser.Document)document, false);
		var surfaceQuality = GetSurfaceQuality(quality);
		var requests = objectIds.Select(id => new MeshRequest(
			id, surfaceQuality, MeshingPriority.Low));

		service.RequestWithoutCacheLookUp(requests, monitor);
	}

	/// <summary>
	/// An unmapped quality value falls back to Default instead of throwing.
	/// </summary>
	static SurfaceQuality GetSurfaceQuality(AnalysisMeshQuality quality)
	{
		return quality switch
		{
			AnalysisMeshQuality.VeryLow => SurfaceQuality.VeryLow,
			AnalysisMeshQuality.Low => SurfaceQuality.Low,
			AnalysisMeshQuality.Medium => SurfaceQuality.Medium,
			AnalysisMeshQuality.High => SurfaceQuality.High,
			AnalysisMeshQuality.VeryHigh => SurfaceQuality.VeryHigh,
			_ => SurfaceQuality.Default,
		};
	}

	/// <summary>
	/// Same mapping as the export settings, but for a single mesh, using the meshing default error
	/// tolerance.
	/// </summary>
	static ObjectMeshingSettings ToMeshingSettings(AnalysisMeshOptions options)
	{
		return new ObjectMeshingSettings()
		{
			SmoothingIterations = options.SmoothingIterations,
			SurfaceQuality = GetSurfaceQuality(options.SurfaceQuality),
			UseMeshSimplification = options.UseMeshSimplification,
			ErrorToleranceFactor = ObjectMeshingSettings.DefaultErrorToleranceFactor,
			UseBinarySmoothing = false
		};
	}
}
