/*
 * Builds a transformed copy of an image range by splitting the work into frames, planes, channels
 * and memory-sized tiles, and handing each piece to a subclass through copyRegion. transformRange
 * must come after the source range is set: it describes the target scope, either mirroring the
 * whole source or, when a result subset is set, scaling the subset and narrowing the input to the
 * matching source region. run must come after the target scope is set; it walks every output
 * frame, then every plane, then every channel and tile. Each level checks for cancellation before
 * it starts more work.
 */
using System;
using System.Linq;
using System.Drawing;
using calnera.ImageAbstraction;
using calnera.browser.filter;
using Range = calnera.browser.filter.Range;
using calnera.browser.image;
using calnera.data.transformation.geometry;
using calnera.data.transformation.util;
using calnera.analysis.util;


namespace calnera.data.transformation.general
{
	public abstract class TiledDataTransformation : DataTransformationBase
	{
		protected TiledDataTransformation() : base()
		{ }

		/// <summary>
		/// Subclasses fill the part of the target given by targetBounds for one frame, plane and
		/// channel; tilePlane calls this once per tile and channel with its own sub-monitor, so
		/// progress reported here covers only that share.
		/// </summary>
		protected abstract void copyRegion(IProgressMonitor monitor, Rectangle targetBounds, int targetFrame, int targetPlane, int targetChannel);

		public override ScopeDescription transformRange()
		{
			if (!m_initialized)	// we need the information which piece of the image we want to work on
				throw new Exception("Source data transformation range has to be set first.");

			// Runs before either description is built, so an override can prepare state that the
			// builders below read.
			initializeTransformation();

			// Without a result subset the target copies the source's counts and bounds; with one,
			// only the requested part is described and the input is narrowed to match.
			if (m_resultSubSet == null)
				return createFullScopeDescription();
			else
				return createSubsetScopeDescription();
		}
		internal virtual void initializeTransformation()
		{}
		internal virtual ScopeDescription createFullScopeDescription()
		{
			return new ScopeDescription
				("temporary", m_sourceRange.Channels.Count, m_sourceRange.Image.PixelType,	// name, channels and pixel type
				m_sourceRange.Frames.Count, m_sourceRange.Planes.Count, m_sourceRange.Bounds)	// frames, planes and bounds
				{ PixelSize = m_sourceRange.Image.PixelSize };
		}
		internal virtual ScopeDescription createSubsetScopeDescription()
		{	DataTransformationRange sourceRange = m_sourceRange;

			ScopeDescription scopeDescription = new ScopeDescription
					("temporary", m_resultSubSet.Channels.Count, sourceRange.Image.PixelType);
			BoxInt resultSubSetBounds = m_resultSubSet.Volume;
			TripletDouble pixelSize = new TripletDouble(
				sourceRange.Image.PixelSize.X, sourceRange.Image.PixelSize.Y, sourceRange.Image.PixelSize.Z);

			// The bounds and pixel size are read back after this call, so any scaling it applies
			// to them ends up in the description.
			ScaleBounds(resultSubSetBounds, pixelSize, m_resultSubSet, true);

			scopeDescription.Bounds = new Rectangle(resultSubSetBounds.Lower.X, resultSubSetBounds.Lower.Y, resultSubSetBounds.Width, resultSubSetBounds.Height);
			scopeDescription.Planes = resultSubSetBounds.Depth;
			scopeDescription.Frames = m_resultSubSet.Frames.Count;
			scopeDescription.Channels = m_resultSubSet.Channels.Count;
			scopeDescription.SetPixelSize(pixelSize.X, pixelSize.Y, pixelSize.Z);

			// The local sourceRange was taken before this call, so the plane lookup below uses the
			// range as it stood before setTransformationRange.
			restrictTransformationRange();
			BoxInt sourceRangeBounds = new BoxInt(m_sourceRange.Bounds.Left, m_sourceRange.Bounds.Top, m_sourceRange.Planes.Min(), 
				m_sourceRange.Bounds.Right, m_sourceRange.Bounds.Bottom, m_sourceRange.Planes.Max()+1);
			// Maps the result volume back to source coordinates; the base version returns it
			// unchanged, so subclasses that move or resize data override it to find the source
			// region they need.
			BoxInt sourceBounds = inverseTransform(m_resultSubSet.Volume);

			// intersect with original region
			Rectangle roiRect = Rectangle.Intersect(m_sourceRange.Bounds, new Rectangle(sourceBounds.Lower.X, sourceBounds.Lower.Y,
				                                                                        sourceBounds.Width, sourceBounds.Height));
			// Source planes outside the range are clamped, so a box reaching past either end
			// repeats the first or last plane.
			Range zRange = extractRange(sourceRange, sourceBounds.Lower.Z, sourceBounds.Depth);
			m_input = new ScopeVolumeData(m_sourceRange.Document, m_sourceRange.Image, 
				roiRect, zRange, m_sourceRange.Frames, m_sourceRange.Channels);
			ScaleTransformationRegion(m_input, m_resultSubSet);

			return scopeDescription;
		}
		internal virtual void restrictTransformationRange()
		{	DataTransformationRange sourceRange = m_sourceRange.clone();

			sourceRange.Bounds = m_resultSubSet.Bounds;
			sourceRange.Planes = ExtractRange(m_sourceRange.Planes, m_resultSubSet.Planes);
			sourceRange.Channels = ExtractRange(m_sourceRange.Channels, m_resultSubSet.Channels);
			sourceRange.Frames = ExtractRange(m_sourceRange.Frames, m_resultSubSet.Frames);

			setTransformationRange(sourceRange);
		}
		internal virtual BoxInt inverseTransform(BoxInt volume)
		{
			return volume;
		}
		/// <summary>
		/// Indexes Planes by position, not by plane number, clamping each index to the valid span;
		/// with Planes [4,5,6], z -1 and depth 5 the indices -1..3 become 0,0,1,2,2 and the result
		/// is [4,4,5,6,6].
		/// </summary>
		internal Range extractRange(DataTransformationRange range, int z, int depth)
		{	int[] result = new int[depth];
			int maxZ = range.Planes.Count - 1;

			for (int i = 0; i < depth; ++i, ++z)
				result[i] = range.Planes[Math.Max(0, Math.Min(maxZ, z))];

			return new Range(result);
		}

		public override void run(IProgressMonitor monitor)
		{
			if (!m_initialized || m_targetScope == null)	// we need the information which piece of the image we want to work on
				throw new Exception("Source data transformation range and target scope have to be set first.");

			// One unit of work per frame and plane pair; tilePlane shares its unit among its tiles
			// and channels.
			monitor.BeginTask(Description, m_targetScope.Bounds.SizeT * m_targetScope.Bounds.SizeZ);
			tiling(monitor);
			monitor.Done();
		}
		protected virtual void tiling(IProgressMonitor monitor)
		{
			// berechne eine Reihenfolge die Plane Framewise durch geht
			foreach (int frame in m_output.Frames)
			{
				if (monitor.IsCanceled)
					return;
				monitor.Task = string.Format("{0} for Frame {1} of {2}", Description, frame + 1, m_targetScope.Bounds.SizeT);

				tileFrame(monitor, frame);
			}
		}
		protected virtual void tileFrame(IProgressMonitor monitor, int targetFrame)
		{
			// berechne eine Reihenfolge mit der die Platte feder kanal  durch gepart wird
			foreach (int plane in m_output.Planes)
			{
				if (monitor.IsCanceled)
					return;
				monitor.SubTask = string.Format("Plane {0} of {1}", plane + 1, m_targetScope.Bounds.SizeZ);

				tilePlane(monitor, targetFrame, plane);
			}
		}
		protected virtual void tilePlane(IProgressMonitor monitor, int targetFrame, int targetPlane)
		{
			if (monitor.IsCanceled)
				return;

			// Berechne ein Rectangle für den im Tile erstellen bereich
			Rectangle rect = m_targetScope.GetFrameRectangle(targetFrame);
			// Size in bytes of one full frame rectangle at the source pixel type, e.g. 10000 by
			// 10000 pixels at 2 bytes is 200,000,000.
			double frameSize = getMaxSize(rect);

			double memory = Math.Min(Int32.MaxValue, Memory.AvailableMemory());
			// Memory is capped at Int32.MaxValue and the split count is the frame size over that,
			// rounded up and at least 1; 200,000,000 bytes with 50,000,000 available gives 4
			// tiles.
			RegionSplitter splitter = new RegionSplitter(m_targetScope.GetFrameRectangle(targetFrame), (uint) Math.Max(1, Math.Ceiling(frameSize / memory)));
			//at this point we have a stamp in which we want to copy
			int splits = splitter.SplitCount;

			// Each tile of each channel gets an equal fraction of the plane's unit, e.g. 4 tiles
			// and 3 channels give 1/12 each.
			double progress = 1.0 / (splits * m_targetScope.Bounds.SizeC);	// Work for processing each tile for each channel
			foreach (int channel in m_output.Channels)
				for (int i = 0; i < splits; ++i)
				{
					if (monitor.IsCanceled)
						return;

					SubProgressMonitor subMonitor = new SubProgressMonitor(monitor, progress);
					copyRegion(subMonitor, splitter.GetSplit(i), targetFrame, targetPlane, channel);
					subMonitor.Done();
				}
		}
		protected virtual long getMaxSize(Rectangle rect)
		{	// determine the maximum required memory, use of long to allow for huge stitched images
			// On a real tiled image this could be reduced to the maximum tile size
			return (long)rect.Width *
				(long)rect.Height *
				m_sourceRange.Image.PixelType.Info().SizeInBytes;
		}
	}
}
