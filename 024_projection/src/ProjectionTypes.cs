using System;
using System.Drawing;

using calnera.ImageAbstraction;
using calnera.browser;

namespace projection
{
	/// <summary>
	/// Enum to decide which kind of data should be current data or intensity projection of frames, planes or channel.
	/// </summary>
#if false // repeat of ProjectionAxis in ProjectionAxis.cs, whose values the callers use
	public enum ProjectionAxis
	{
		XYoverZ,
		XYoverT,
		XZoverY,
		YZoverX,
		XZoverT,
		YZoverT
	}
#endif

	/// <summary>
	/// Base for the projection calculators. Subclasses supply the scale, target pixel size, target
	/// bounds and per-tile work; this class sizes the target and walks channels, frames, planes and
	/// tiles in that order.
	/// </summary>
	internal abstract class ProjectionCalculator
	{
		public ProjectionInfo Info
		{
			get { return m_info; }
			set { m_info = value; }
		}

		/// <summary>
		/// Calculate the projection using the specified or its default parameters.
		/// The function will be computed asychronously on a background thread and it will support
		/// progress and cancelation. If projection storage document has not enough memory, then create file
		/// and import the projection
		/// </summary>
		public calnera.browser.jobs.JobResult Run(IProgressMonitor monitor)
		{
			// Scale 1.0 keeps full resolution. A preview is only ever shrunk, never enlarged, so
			// any scale of 1.0 or more is clamped to 1.0.
			double scale = 1.0;
			if (!m_info.FullResolution)
			{
				scale = getScale();
				if (scale >= 1.0)
					scale = 1.0;
			}

			// The monitor is attached to the storage only for this run, and the finally block
			// detaches it even if the run throws.
			try
			{
				m_info.TargetStorage.SetProgressMonitor(monitor);
				return RunCore(scale, monitor);
			}
			finally
			{
				m_info.TargetStorage.SetProgressMonitor(null);
			}
		}

		// ---------------------------------------------------------------------
		// Developer documentation for projection computation:
		//
		// Tasks of this method:
		//	- create output image
		//	- call the specialized projection methods to fill the output image
		//  - do these things asychronously with support for progress and cancelation
		// ---------------------------------------------------------------------
		protected calnera.browser.jobs.JobResult RunCore(double scale, IProgressMonitor progressMonitor)
		{
			PixelSize pixelSizeTarget = getPixelSize(scale);

			// The target scope must exist before its pixel type and bounds can be read below.
			if (!m_info.TargetStorage.InitTargetScope(m_info.SourceScope, m_info.SourceChannels, pixelSizeTarget))
				return calnera.browser.jobs.JobResult.FAILED;

			if (m_info.TargetStorage.Scope == null)
				return calnera.browser.jobs.JobResult.FAILED;

			// Projection not possible for compound data types.
			if (PixelTypeExtensions.Info(m_info.TargetStorage.Scope.PixelType).IsCompound)
				return calnera.browser.jobs.JobResult.FAILED;

			// Zooming can round a small region down to zero width or height; each side is forced
			// to at least one pixel so the target is never empty.
			Rectangle targetBounds = getTargetBounds();
			RectUtil.Zoom(ref targetBounds, scale);
			if (targetBounds.Width == 0)
			{
				targetBounds.Width = 1;
			}
			if (targetBounds.Height == 0)
			{
				targetBounds.Height = 1;
			}

			int targetPlanes = getTargetPlanes();
			int targetFrames = getTargetFrames();
			// This uses the same plane and frame counts that RunTiled recomputes, so both must
			// keep agreeing.
			m_info.TargetStorage.InitTargetPlanesFrames(targetBounds, targetPlanes, targetFrames);

			Rectangle scopeBounds = m_info.SourceScope.Bounds.Bounds2D;
			Rectangle planeRegion = m_info.XYBounds;
			// An empty source plane leaves nothing to project; the target is already sized, so
			// this counts as complete rather than failed.
			if (scopeBounds.Width == 0 || scopeBounds.Height == 0)
			{
				return calnera.browser.jobs.JobResult.COMPLETE;
			}

			Rectangle zoomedScopeBounds = scopeBounds;
			Rectangle zoomedPlaneRegion = planeRegion;
			RectUtil.Zoom(ref zoomedScopeBounds, scale);
			RectUtil.Zoom(ref zoomedPlaneRegion, scale);
			// Example: a 3 pixel wide scope at scale 0.25 zooms to width 0, which is raised to 1
			// so tiling still covers one pixel.
			if (zoomedScopeBounds.Width < 1 || zoomedScopeBounds.Height < 1)
			{
				zoomedScopeBounds = new Rectangle(zoomedScopeBounds.X, zoomedScopeBounds.Y, Math.Max(1, zoomedScopeBounds.Width), Math.Max(1, zoomedScopeBounds.Height));
			}
			if (zoomedPlaneRegion.Width < 1 || zoomedPlaneRegion.Height < 1)
			{
				zoomedPlaneRegion = new Rectangle(zoomedPlaneRegion.X, zoomedPlaneRegion.Y, Math.Max(1, zoomedPlaneRegion.Width), Math.Max(1, zoomedPlaneRegion.Height));
			}

			// RunTiled returns early on cancellation without reporting it, so the IsCanceled check
			// below is what turns that into CANCEL.
			RunTiled(scale, zoomedScopeBounds, zoomedPlaneRegion, progressMonitor);

			// Cancel?
			if (progressMonitor.IsCanceled)
				return calnera.browser.jobs.JobResult.CANCEL;

			return calnera.browser.jobs.JobResult.COMPLETE;
		}

		/// <summary>
		/// Processes the target in tiles of at most 1024 x 1024 for every channel, frame and plane.
		/// Each tile is one unit of progress.
		/// </summary>
		protected void RunTiled(double scale, Rectangle zoomedScopeBounds, Rectangle zoomedPlaneRegion, IProgressMonitor monitor)
		{
			Rectangle region = zoomedPlaneRegion;
			if (region.Width < 1)
			{
				region.Width = 1;
			}
			if (region.Height < 1)
			{
				region.Height = 1;
			}

			Size tileSize = new Size(1024, 1024);
			TilingStrategy tilingStrategy = new TilingStrategy(region, tileSize);
			int tileCount = tilingStrategy.TileCount;

			// Tiled processing of target data
			int targetChannels = m_info.TargetStorage.Scope.Bounds.SizeC;
			int targetPlanes = getTargetPlanes();
			int targetFrames = getTargetFrames();

			// Progress monitor data. A plane is fully processed, when every tile belonging in it is processed.
			// It is very different from the number of tiles since we are dealing with a volume.
			int planeCount = tileCount * targetChannels * targetPlanes * targetFrames;

			// Start it in the outer most level.
			monitor.BeginTask("", (double)planeCount);
			int channel = 0;
			while (channel < targetChannels)
			{
				// prepare the target plane for progressive writing.
				if (m_info.UseMinimumProjection)
				{
					// Use the maximum values to initialize the result.
					Util.FillMaxData(m_info.TargetStorage.Scope, channel);
				}

				int frameIndex = 0;
				while (frameIndex < targetFrames)
				{
					string frameMessage = string.Format("Time point {0} of {1}", frameIndex + 1, targetFrames);
					int planeIndex = 0;
					while (planeIndex < targetPlanes)
					{
						string planeMessage = string.Format("Plane {0} of {1}", planeIndex + 1, targetPlanes);

						monitor.Task = "Creating output " + frameMessage + ", " + planeMessage;

						// Cancellation is checked before each tile, so at most one tile finishes
						// after a cancel request.
						foreach (Rectangle zoomedTileRegion in tilingStrategy)
						{
							// Cancel?
							if (monitor.IsCanceled)
								return;

							// Declare a sub monitor for the single tile.
							SubProgressMonitor subMonitor = new SubProgressMonitor(monitor, 1);
							ProcessTile(scale, channel, planeIndex, frameIndex, zoomedScopeBounds, zoomedTileRegion, subMonitor);
							subMonitor.Done();
						}

						planeIndex = planeIndex + 1;
					}

					frameIndex = frameIndex + 1;
				}
				channel = channel + 1;
			}

			// Done to tell the monitor that the work has been completed.
			monitor.Done();
		}

		/// <summary>
		/// Only projections over time keep a spatial stack; the count is the inclusive size of the
		/// kept range, e.g. Start 2 and End 6 give 5 planes. Projections over a spatial axis yield
		/// one plane.
		/// </summary>
		protected int getTargetPlanes()
		{
			switch (m_info.ProjectionAxis)
			{
				case ProjectionAxis.XYoverT:
					Range rangeZ = m_info.RangeZ;
					return 1 - rangeZ.Start + rangeZ.End;
				case ProjectionAxis.XZoverT:
					Range rangeY = m_info.RangeY;
					return 1 - rangeY.Start + rangeY.End;
				case ProjectionAxis.YZoverT:
					Range rangeX = m_info.RangeX;
					return 1 - rangeX.Start + rangeX.End;
				default:
					return 1;
			}
		}

		/// <summary>
		/// Projections over a spatial axis keep every time point in RangeT, counted inclusively;
		/// projections over time collapse to one frame.
		/// </summary>
		protected int getTargetFrames()
		{
			ProjectionAxis axis = m_info.ProjectionAxis;
			if (axis == ProjectionAxis.XYoverZ
				|| axis == ProjectionAxis.XZoverY
				|| axis == ProjectionAxis.YZoverX)
			{
				Range rangeT = m_info.RangeT;
				return 1 - rangeT.Start + rangeT.End;
			}
			return 1;
		}

		protected abstract double getScale();
		protected abstract PixelSize getPixelSize(double scale);
		protected abstract Rectangle getTargetBounds();

		protected ProjectionInfo m_info;
		protected abstract void ProcessTile(double scale, int targetChannel, int targetPlane, int targetFrame, Rectangle zoomedScopeBounds, Rectangle zoomedTileRegion, IProgressMonitor monitor);
	}

	// Helper
	internal class ProjectionCalculatorXYoverZorT : ProjectionCalculator
	{
		/// <summary>
		/// Fits the XY extent of the inclusive X and Y ranges into the preview. Example: a 200 x
		/// 100 preview over 800 x 800 pixels gives min(0.25, 0.125) = 0.125.
		/// </summary>
		protected override double getScale()
		{
			Range rangeX = m_info.RangeX;
			double scaleX = (double)m_info.PreviewSize.Width / (uint)(1 - rangeX.Start + rangeX.End);
			Range rangeY = m_info.RangeY;
			double scaleY = (double)m_info.PreviewSize.Height / (uint)(1 - rangeY.Start + rangeY.End);

			return Math.Min(scaleX, scaleY);
		}

		/// <summary>
		/// In an XY projection the source axes keep their order, so each pixel size is only scaled.
		/// </summary>
		protected override PixelSize getPixelSize(double scale)
		{
			PixelSize sourcePixelSize = m_info.SourceScope.PixelSize;
			return new PixelSize(sourcePixelSize.X * scale, sourcePixelSize.Y * scale, sourcePixelSize.Z * scale);
		}

		protected override Rectangle getTargetBounds()
		{
			return m_info.XYBounds;
		}

		/// <summary> 
		/// Get the required range
		/// </summary>
		/// <returns></returns>
		private Range getProjectionRange()
		{
			// XYoverZ collapses the planes; every other axis handled here is XYoverT and collapses
			// the time points.
			if (m_info.ProjectionAxis == ProjectionAxis.XYoverZ)
			{
				return m_info.RangeZ;
			}
			else
			{
				return m_info.RangeT;
			}
		}

		/// <summary>
		/// Reads one channel for the kept index while the collapsed axis receives projectionAxis.
		/// Axes other than XYoverZ and XYoverT read nothing and return false.
		/// </summary>
		private unsafe bool ReadChannelData(DataBuffer* dataBuffer, IImage5D scopeBase, Rectangle zoomedScopeBounds, Rectangle region, int targetPlane, int targetFrame, int projectionAxis, int channel)
		{
			if (m_info.ProjectionAxis == ProjectionAxis.XYoverZ)
			{
				Range rangeT = m_info.RangeT;
				return Util.ReadChannelData(dataBuffer, scopeBase, zoomedScopeBounds, region, rangeT.Start + targetFrame - 1, projectionAxis, channel);
			}
			else if (m_info.ProjectionAxis == ProjectionAxis.XYoverT)
			{
				Range rangeZ = m_info.RangeZ;
				return Util.ReadChannelData(dataBuffer, scopeBase, zoomedScopeBounds, region, projectionAxis, rangeZ.Start + targetPlane - 1, channel);
			}
			return false;
		}

		/// <summary>
		/// Reads the tile from every plane (or time point) of the projection range and keeps the
		/// per-pixel maximum (or minimum), then writes it to the same region of the target plane.
		/// </summary>
		protected override unsafe void ProcessTile(double scale, int targetChannel, int targetPlane, int targetFrame, Rectangle zoomedScopeBounds, Rectangle zoomedTileRegion, IProgressMonitor monitor)
		{
			Range range = getProjectionRange();
			int channel = (int)m_info.SourceChannels[targetChannel];
			PixelType pixelType = m_info.SourceScope.PixelType;
			DataBuffer* source = DataBuffer.Create(zoomedTileRegion.Width, zoomedTileRegion.Height, pixelType);
			DataBuffer* result = DataBuffer.Create(zoomedTileRegion.Width, zoomedTileRegion.Height, pixelType);
			try
			{
				monitor.BeginTask("", (double)range.Size);
				bool first = true;
				for (int index = range.Start; index <= range.End && !monitor.IsCanceled; index++)
				{
					if (ReadChannelData(source, m_info.SourceScope, zoomedScopeBounds, zoomedTileRegion, targetPlane, targetFrame, index - 1, channel))
					{
						if (first)
							Buffer.MemoryCopy((void*)source->Data, (void*)result->Data, result->Size, source->Size);
						else
							Util.MinMaxIntensityProjection(source, result, m_info.UseMinimumProjection);
						first = false;
					}
					monitor.Worked(1);
				}
				if (!first && !monitor.IsCanceled)
					m_info.TargetStorage.SetChannelData((void*)result->Data, zoomedTileRegion, targetChannel, targetPlane, targetFrame);
			}
			finally
			{
				DataBuffer.Free(source);
				DataBuffer.Free(result);
			}
		}
	}

	// Helper
	internal class ProjectionCalculatorX : ProjectionCalculatorXorY
	{
		/// <summary>
		/// The YZ target uses Y as its width and Z as its height, so those ranges are fitted into
		/// the preview.
		/// </summary>
		protected override double getScale()
		{
			Range rangeY = m_info.RangeY;
			double scaleY = (double)m_info.PreviewSize.Width / (uint)(1 - rangeY.Start + rangeY.End);
			Range rangeZ = m_info.RangeZ;
			double scaleZ = (double)m_info.PreviewSize.Height / (uint)(1 - rangeZ.Start + rangeZ.End);

			return Math.Min(scaleY, scaleZ);
		}

		protected override PixelSize getPixelSize(double scale)
		{
			PixelSize sourcePixelSize = m_info.SourceScope.PixelSize;
			// The target axes are reordered to (Y, Z, X): the target's X and Y are source Y and Z,
			// and the collapsed source X becomes its depth.
			return new PixelSize(sourcePixelSize.Y * scale, sourcePixelSize.Z * scale, sourcePixelSize.X * scale);
		}

		protected override Rectangle getTargetBounds()
		{
			return m_info.YZBounds;
		}

		protected override unsafe void ProcessSourceBuffer(DataBuffer* source, DataBuffer* target, int targetRow)
		{
			Util.MinMaxIntensityProjectionX(source, target, targetRow, m_info.UseMinimumProjection);
		}
	}

	// Helper
	internal class ProjectionCalculatorY : ProjectionCalculatorXorY
	{
		/// <summary>
		/// The XZ target uses X as its width and Z as its height, so those ranges are fitted into
		/// the preview.
		/// </summary>
		protected override double getScale()
		{
			Range rangeX = m_info.RangeX;
			double scaleX = (double)m_info.PreviewSize.Width / (uint)(1 - rangeX.Start + rangeX.End);
			Range rangeZ = m_info.RangeZ;
			double scaleZ = (double)m_info.PreviewSize.Height / (uint)(1 - rangeZ.Start + rangeZ.End);

			return Math.Min(scaleX, scaleZ);
		}

		protected override PixelSize getPixelSize(double scale)
		{
			PixelSize sourcePixelSize = m_info.SourceScope.PixelSize;
			// The target axes are reordered to (X, Z, Y), matching the XZ target plane with source
			// Y collapsed.
			return new PixelSize(sourcePixelSize.X * scale, sourcePixelSize.Z * scale, sourcePixelSize.Y * scale);
		}

		protected override Rectangle getTargetBounds()
		{
			return m_info.XZBounds;
		}

		/// <summary>
		/// Convert a source buffer of width source.Width and height source.Height
		/// to a target buffer at line targetY with width source.Width and height 1.
		/// </summary>
		protected override unsafe void ProcessSourceBuffer(DataBuffer* source, DataBuffer* target, int targetRow)
		{
			Util.MinMaxIntensityProjectionY(source, target, targetRow, m_info.UseMinimumProjection);
		}
	}

	/// <summary>
	/// This class implements the tiling strategy to read and process pixel data in rectangles defined by a
	/// maximum extend. The actual extend is determined by the width and height and by the boundary of the
	/// enclosed data.
	/// </summary>
	internal class TilingStrategy : System.Collections.Generic.IEnumerable<Rectangle>
	{
		private Rectangle m_bounds;
		private Size m_tileSize;
		private int m_tileCount;

		public TilingStrategy(Rectangle bounds, Size tileSize)
		{
			m_bounds = bounds;
			m_tileSize = tileSize;
			// Tiles per side are rounded up so a partial last tile is counted. Example: width 2500
			// with tile width 1024 gives 3.
			int numberOfTilesX = bounds.Width / tileSize.Width;
			if (bounds.Width % tileSize.Width != 0)
			{
				numberOfTilesX = numberOfTilesX + 1;
			}

			int numberOfTilesY = bounds.Height / tileSize.Height;
			if (bounds.Height % tileSize.Height != 0)
			{
				numberOfTilesY = numberOfTilesY + 1;
			}

			// This count must match the rectangles the enumerator yields, because it sizes the
			// progress total.
			m_tileCount = numberOfTilesY * numberOfTilesX;
		}

		/// <summary>
		/// Gets the number of rectangles that will be returned when enumerating over
		/// all members of this tiling strategy.
		/// </summary>
		public int TileCount
		{
			get
			{
				return m_tileCount;
			}
		}

		public Rectangle Bounds
		{
			get
			{
				return m_bounds;
			}
		}

		public Size TileSize
		{
			get
			{
				return m_tileSize;
			}
		}

		public virtual System.Collections.Generic.IEnumerator<Rectangle> GetEnumerator()
		{
			return new TilingStrategyEnumerator(m_bounds, m_tileSize);
		}

		public virtual System.Collections.IEnumerator GetObjectEnumerator()
		{
			return new TilingStrategyEnumerator(m_bounds, m_tileSize);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetObjectEnumerator();
		}
	}

	/// <summary>
	/// This class is an enumerator to retrieve all members of a tiling strategy.
	/// </summary>
	internal class TilingStrategyEnumerator : System.Collections.Generic.IEnumerator<Rectangle>
	{
		/// <summary>
		/// Yields tiles row by row from the top-left; the last tile in each row and column is
		/// clipped to the bounds.
		/// </summary>
		private Rectangle m_bounds;
		private Size m_tileSize;
		private Rectangle m_current;
		private Position m_position;

		private enum Position
		{
			None,
			BeforeFirst,
			AfterLast
		}

		internal TilingStrategyEnumerator(Rectangle bounds, Size tileSize)
		{
			m_bounds = bounds;
			m_tileSize = tileSize;
			m_position = Position.BeforeFirst;
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public virtual Rectangle Current
		{
			get
			{
				return m_current;
			}
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				return m_current;
			}
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public virtual bool MoveNext()
		{
			Position position = m_position;
			switch (position)
			{
				// The first tile is always returned, even for empty bounds, so every plane gets at
				// least one ProcessTile call.
				case Position.BeforeFirst:
					{
						m_current.X = m_bounds.X;
						m_current.Y = m_bounds.Y;
						m_current.Width = Math.Min(m_tileSize.Width, m_bounds.Width);
						m_current.Height = Math.Min(m_tileSize.Height, m_bounds.Height);
						m_position = Position.None;
						return true;
					}
				case Position.AfterLast:
					return false;
			}

			// Step right within the current row; when the next X is past the right edge, wrap to
			// the start of the next row.
			m_current.X = m_tileSize.Width + m_current.X;
			if (m_current.X < m_bounds.Right)
			{
				int right = Math.Min(m_tileSize.Width + m_current.X, m_bounds.Right);
				m_current.Width = right - m_current.X;
				return true;
			}

			m_current.Y = m_tileSize.Height + m_current.Y;
			// Iteration stops once a row would start at or below the bottom edge.
			if (m_current.Y >= m_bounds.Bottom)
			{
				m_position = Position.AfterLast;
				return false;
			}

			m_current.X = m_bounds.X;
			m_current.Width = Math.Min(m_tileSize.Width, m_bounds.Width);
			int bottom = Math.Min(m_tileSize.Height + m_current.Y, m_bounds.Bottom);
			m_current.Height = bottom - m_current.Y;
			return true;
		}

		public virtual void Reset()
		{
			m_position = Position.BeforeFirst;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

	}

	/// <summary>
	/// This class implements the iterator functionality to iterate over a range with a specified
	/// number of steps.
	/// </summary>
	internal class RangeIterator : System.Collections.Generic.IEnumerable<int>
	{
		private Range m_range;
		private int m_steps;

		public RangeIterator(Range range, int steps)
		{
			m_range = range;
			m_steps = steps;
		}

		public virtual System.Collections.Generic.IEnumerator<int> GetEnumerator()
		{
			return new RangeIteratorEnumerator(m_range, m_steps);
		}

		public virtual System.Collections.IEnumerator GetObjectEnumerator()
		{
			return new RangeIteratorEnumerator(m_range, m_steps);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetObjectEnumerator();
		}

		public int Steps
		{
			get { return m_steps; }
		}
	}

	/// <summary>
	/// This class is an enumerator to retrieve all members of a range iterator.
	/// </summary>
	internal class RangeIteratorEnumerator : System.Collections.Generic.IEnumerator<int>
	{
		/// <summary>
		/// Yields Steps values spread evenly from Start to End, rounding each to the nearest
		/// integer.
		/// </summary>
		private Range m_range;
		private double m_stepSize;
		private uint m_currentStep;
		private uint m_steps;
		private int m_currentValue;
		private Position m_position;

		private enum Position
		{
			None,
			BeforeFirst,
			AfterLast
		}

		internal RangeIteratorEnumerator(Range range, int steps)
		{
			m_range = range;
			m_steps = (uint)(steps);
			// With two steps or fewer the whole span is one step, so the values are Start and End.
			// A steps value of 1 yields only Start.
			if (steps <= 2)
			{
				m_stepSize = (uint)(range.End - range.Start);
			}
			else
			{
				m_stepSize = ((uint)(range.End - range.Start)) / ((double)(steps - 1));
			}
			m_position = Position.BeforeFirst;
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public virtual int Current
		{
			get
			{
				return m_currentValue;
			}
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				return m_currentValue;
			}
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public virtual bool MoveNext()
		{
			Position position = m_position;
			switch (position)
			{
				case Position.BeforeFirst:
					{
						m_currentValue = m_range.Start;
						m_currentStep = 0;
						m_position = Position.None;
						return true;
					}
				case Position.AfterLast:
					return false;
			}

			uint step = m_currentStep + 1;
			m_currentStep = step;
			// Steps counts the returned values including Start, so iteration stops when the step
			// index reaches Steps.
			if (step == m_steps)
			{
				m_position = Position.AfterLast;
				return false;
			}

			// Example: range 0 to 10 with 4 steps gives a step size of 10/3, so the values are 0,
			// 3, 7 and 10.
			double value = m_range.Start + m_stepSize * step;
			m_currentValue = (int)(Math.Round(value));
			return true;
		}

		public virtual void Reset()
		{
			m_position = Position.BeforeFirst;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
