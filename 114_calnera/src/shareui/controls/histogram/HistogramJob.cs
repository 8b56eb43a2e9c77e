using calnera.browser;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.shareui.controls.histogram
{
  /// <summary>
  /// Computes histograms for a set of regions and channels into a HistogramData. Large regions get
  /// a zoomed preview pass before a tiled full-resolution pass; small regions are read in one pass
  /// per plane.
  /// </summary>
  public class HistogramJob : DocumentJob
  {
    /// <summary>
    /// Region area in pixels above which tiling is used; compared as a long so Width*Height cannot
    /// overflow int.
    /// </summary>
    private const int SPLITTING_SIZE = 1500000;     // the change point to switch from non-splitted to splitted
    /// <summary>
    /// Target pixel count of the zoomed preview per region; the zoom factor is sqrt(262144 /
    /// largest region area), e.g. a 2048x2048 region gives 0.25.
    /// </summary>
    private const int ZOOMEDRECT_SIZE = 262144;     // 512*512 the size of zoomed initial value per region
    private const int TILE_SIZE = 512;              // the size of a tile is fixed
    #region DocumentJob

    public HistogramJob(Document document, IImage5D image)
        : base(document, false)
    {
      m_image = image;
      m_data = null;
      m_regions = new Roi[] { };
      m_channels = new List<UInt32>();
      PreviewOnly = false;
      Name = "Histogram calculation";
    }

    #endregion

    #region Members

    protected IImage5D m_image;
    protected Roi[] m_regions;
    protected List<UInt32> m_channels;
    protected HistogramData m_data;

    #endregion

    #region New Methods

    /// <summary>
    /// Must be called while the job is still in the Created state. The channel list is copied
    /// because run removes entries from it.
    /// </summary>
    public void Init(HistogramData data, Roi[] regions, List<UInt32> channels)
    {
      if (State != JobState.Created)
        throw new InvalidOperationException("Initializing must be done before scheduling the job");

      m_data = data;
      m_regions = regions;
      m_channels = new List<UInt32>(channels);      //makes a deep copy


    }

    public Object Family { get; set; }
    #endregion

    #region Overrides of DocumentJob

    /// <summary>
    /// Two jobs belong together when the hash codes of their Family objects match; a null on either
    /// side never matches.
    /// </summary>
    public override bool belongsTo(object family)
    {
      if (family == null || Family == null)
        return false;

      return Family.GetHashCode() == family.GetHashCode();
    }

    public HistogramData Data
    {
      get { return m_data; }
    }

    public bool PreviewOnly
    {
       get; set;
    }

    /// <summary>
    /// Only Gray8 with 256 bins and Gray16 with 65536 bins are handled, so a pixel value can always
    /// index a bin directly.
    /// </summary>
    public override JobResult run(IProgressMonitor monitor)
    {
      if (m_data == null || m_regions == null || m_channels == null)
        return JobResult.Failed;

      if (Document == null || m_image == null)
        return JobResult.Failed;

      // Remove channels which are not with this image
      int channelCount = m_image.Bounds.SizeC;
      // Iterates backwards so RemoveAt does not shift indices that are still to be visited.
      for (int i=m_channels.Count-1 ; i >= 0 ; i--)
      {
        if (m_channels[i] >= channelCount)
        {
          m_channels.RemoveAt(i);
        }
      }

      // Returns Skipped when there are no regions or no channel of the image remains.
      if (m_regions.Length == 0 || m_channels.Count==0)
        return JobResult.Skipped;

      switch (m_image.PixelType)
      {
        case PixelType.Gray8:
          {
            if (m_data.BinCount != 256)
              return JobResult.Failed;

            return runImpl<byte>(monitor, (SimpleHistogramDataRow simpleRow, byte[] buffer) => ProcessBuffer(simpleRow, buffer));
          }
        case PixelType.Gray16:
          {
            if (m_data.BinCount != 65536)
              return JobResult.Failed;

            return runImpl<ushort>(monitor, (SimpleHistogramDataRow simpleRow, ushort[] buffer) => ProcessBuffer(simpleRow, buffer));
          }
        default:
          return JobResult.Failed;
      }
    }

    /// <summary>
    /// After Free, run returns Failed because the regions and channels are null.
    /// </summary>
    public override void Free()
    {
      m_regions = null;
      m_channels = null;
      base.Free();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Gets the count of Simple-Progress-Monitors, which is n(channels*zPlanes*frames).
    /// </summary>
    private int GetSimpleProgressCount()
    {
      // Uses the plane range of the first frame for every frame, so the total can differ from the
      // number of Worked calls when frames have different Z sizes.
      int count = 0;

      foreach (Roi region in m_regions)
      {
        GetMinMaxPlaneForFrame(region, region.FirstFrame, out int minPlane, out int maxPlane);
        count += (region.LastFrame - region.FirstFrame + 1) * (maxPlane - minPlane + 1);
      }
      count *= m_channels.Count;

      return count;
    }

    /// <summary>
    /// Gets the count of Progress-Monitors for a tiling mode, which  is ... n(channels*zPlanes*frames*tilesInRegion).
    /// </summary>
    private int GetTilingProgressCount()
    {
      int count = 0;
      if (m_image == null)
        return 0;

      foreach (Roi region in m_regions)
      {
        for (int frame = region.FirstFrame; frame <= region.LastFrame; frame++)
        {
          GetMinMaxPlaneForFrame(region, frame, out int minPlane, out int maxPlane);
          for (int plane = minPlane; plane <= maxPlane; plane++)
          {
            Rectangle planeRect = m_image.GetPlaneRectangle(frame, plane);
            planeRect = Rectangle.Intersect(planeRect, region.Bounds);

            // Calc count of (n) tiles of this plane
            int countX, countY;
            // Ceiling division: a 1100 pixel wide rectangle gives 3 tiles (512, 512, 76). This
            // must match the tile loop in runSplitted so the progress total fits.
            int widthWithinAllTiles = planeRect.Width / TILE_SIZE;
            int heightWithinAllTiles = planeRect.Height / TILE_SIZE;
            if (widthWithinAllTiles * TILE_SIZE < planeRect.Width)
              widthWithinAllTiles++;
            if (heightWithinAllTiles * TILE_SIZE < planeRect.Height)
              heightWithinAllTiles++;

            countX = widthWithinAllTiles;
            countY = heightWithinAllTiles;

            count += countX * countY;
          }
        }
      }

      count *= m_channels.Count;
      return count;
    }

    /// <summary>
    /// Check if a region is bigger than a specific size to decide whether the calculation should be done in tiles or simple mode
    /// </summary>
    /// <returns>true means "should be done splitted, else simple</returns>
    private bool shouldRunSplitted()
    {
      foreach (Roi region in m_regions)
      {
        Rectangle rectRegion = region.Bounds;
        if ((long) rectRegion.Height * rectRegion.Width > SPLITTING_SIZE)
          return true;
      }

      return false;
    }

    /// <summary>
    /// runImpl: Prepares the SimpleHistogramDataRows to get filled with data. After finishing it swaps the data into the real hostogram datarows.
    /// </summary>
    /// <typeparam name="TPixel">pixel type</typeparam>
    private JobResult runImpl<TPixel>(IProgressMonitor monitor, Action<SimpleHistogramDataRow, TPixel[]> processBuffer) where TPixel : unmanaged
    {
      // Runs that are not cancelled return Skipped, as runSimple and runSplitted do on completion.
      JobResult result = JobResult.Skipped;

      // Erase existing data
      if (!monitor.IsCanceled)
      {
          // The rows are cleared before BeginOperation so listeners see the reset before new data
          // arrives.
          m_data.BeginUpdate();
          m_data.ClearRows();
          m_data.EndUpdate();
      }

      m_data.BeginOperation();

      bool useTiling = shouldRunSplitted();
      if (useTiling)
      {
        result = runSplitted<TPixel>(monitor, processBuffer);
      }
      else
      {
        monitor.BeginTask("Histogram computation", GetSimpleProgressCount());
        result = runSimple<TPixel>(1, monitor, processBuffer);
        monitor.Done();
      }



      // Erase existing data when canceling
      if (monitor.IsCanceled)
      {
        m_data.BeginUpdate();
        m_data.ClearRows();
        m_data.EndUpdate();
      }
      m_data.EndOperation();

      return result;
    }

    /// <summary>
    /// runSimple computes the histogram. Initially it's necessary to provide an additional action for the individual pixels.
    /// The calcualtion doesn't take place within the histogram data, but within SimpleHistogramDataRow instances
    /// </summary>
    /// <typeparam name="TPixel">pixel tpe</typeparam>
    /// <param name="zoomFactor">zoom factor</param>
    /// <param name="monitor">the monitor</param>
    /// <param name="processBufferAction">an additional action for the buffer</param>
    private JobResult runSimple<TPixel>(double zoomFactor, IProgressMonitor monitor, Action<SimpleHistogramDataRow, TPixel[]> processBufferAction) where TPixel : unmanaged
    {
      IImage5D image = m_image;
      if (image == null)
        return JobResult.Failed;

      HistogramDataRow dataRow;
      SimpleHistogramDataRow simpleDataRow = new SimpleHistogramDataRow(m_data.BinCount);
      TPixel[] buffer = new TPixel[0];
      int bufferLength = 0;
      IPixelReader2D reader = PixelAccessor.Get2D(image, null);
      for (int iChnl = 0; !monitor.IsCanceled && iChnl < m_channels.Count; iChnl++)
      {
        uint chnlId = m_channels[iChnl];

        // Get data row for processing
        dataRow = m_data.GetDataRowForIndex(iChnl);

        foreach (Roi region in m_regions)
        {
          for (int frame = region.FirstFrame; !monitor.IsCanceled && frame <= region.LastFrame; frame++)
          {
            GetMinMaxPlaneForFrame(region, frame, out int minPlane, out int maxPlane);
            int expectedTileLength = maxPlane - minPlane + 1;

            // Zoom is only done within the in-plane-space. (x,y) but not (z)
            int planeStep = Math.Max(1, (int)(expectedTileLength / (expectedTileLength * zoomFactor)));
            for (int plane = minPlane; !monitor.IsCanceled && plane <= maxPlane; plane += planeStep)
            {
              // Clear data row before usage
              simpleDataRow.Clear();

              // Planes beyond this frame's Z size still count as progress so the total set in
              // BeginTask is reached.
              if (image.GetSizeZ(frame) > plane)
              {
                Rectangle planeRect = image.GetPlaneRectangle(frame, plane);
                Rectangle regionBounds = region.Bounds;
                regionBounds.Intersect(planeRect);
                RectUtil.Zoom(ref planeRect, zoomFactor);
                RectUtil.Zoom(ref regionBounds, zoomFactor);

                // At Begin, at change of region or plane check if a buffer of another size is needed
                if (bufferLength != regionBounds.Height * regionBounds.Width)
                {
                  bufferLength = regionBounds.Height * regionBounds.Width;
                  buffer = new TPixel[bufferLength];
                }
                if (bufferLength > 0)
                {
                  // Load the zoomed data into the buffer
                  if (!reader.Read<TPixel>(planeRect, regionBounds, buffer, frame, plane, (int)chnlId, Interpolation.NearestNeighbor))
                    return JobResult.Failed;

                  processBufferAction(simpleDataRow, buffer);

                  // Skips adding the plane when cancelled, because the rows are cleared in any
                  // case.
                  if (!monitor.IsCanceled)
                  {
                    m_data.BeginUpdate();
                    dataRow.Increment(simpleDataRow);
                    m_data.EndUpdate();
                  }
                }
              }
              monitor.Worked();
            }
          }
        }
      }
      return JobResult.Skipped;
    }

    /// <summary>
    /// runSplitted computes a zoomed preview first and then the full histogram by splitting the regions into smaller tiles.
    /// </summary>
    /// <typeparam name="TPixel">pixel type</typeparam>
    private JobResult runSplitted<TPixel>(IProgressMonitor monitor, Action<SimpleHistogramDataRow, TPixel[]> processBufferAction) where TPixel : unmanaged
    {
      IImage5D image = m_image;
      if (image == null)
        return JobResult.Failed;

      // Set up progress count for tiling
      monitor.BeginTask("Histogram computation", GetTilingProgressCount());

      // Calc zoom factor. Tiling not always yiels optimial results a non-zoomed images
      long maxTotalRegionPixelCount = 0;
      foreach (Roi region in m_regions)
      {
        if (maxTotalRegionPixelCount < (long)region.Bounds.Width * region.Bounds.Height)
          maxTotalRegionPixelCount = (long)region.Bounds.Width * region.Bounds.Height;
      }
      // This exceeds 1 only when the largest region is smaller than 512*512. Splitting mode
      // guarantees a region larger than 1500000 pixels, so here the factor is below about 0.42.
      Double zoomFactor = Math.Sqrt((double)ZOOMEDRECT_SIZE / maxTotalRegionPixelCount);

      // Run zoomed preview to have an initial picture
      JobResult previewResult = runSimple<TPixel>(zoomFactor, monitor, processBufferAction);
      // Any result other than Skipped (Failed) stops the job before the full pass.
      if (previewResult != JobResult.Skipped)
        return previewResult;

      // If we don't want to have a non-zoomed run
      if (PreviewOnly)
      {
        monitor.Done();
        return JobResult.Skipped;
      }

      // Run simple algo on tiles
      Rectangle planeSetBounds = image.Bounds.Bounds2D;
      // A single accumulator gathers every region, frame, plane and tile of one channel. It then
      // replaces the preview row through CopyFrom and is cleared before the next channel.
      SimpleHistogramDataRow simpleDataRow = new SimpleHistogramDataRow(m_data.BinCount);
      TPixel[] buffer = null;
      int expectedBufferLength = 0;
      IPixelReader2D reader = PixelAccessor.Get2D(image, null);

      for (int iChnl = 0; !monitor.IsCanceled && iChnl < m_channels.Count; iChnl++)
      {
        foreach (Roi region in m_regions)
        {
          for (int iFrame = region.FirstFrame; !monitor.IsCanceled && iFrame <= region.LastFrame; iFrame++)
          {
            GetMinMaxPlaneForFrame(region, iFrame, out int minPlane, out int maxPlane);

            // Iterate over all Z-planes of a region
            for (int iPlane = minPlane; !monitor.IsCanceled && iPlane <= maxPlane; iPlane++)
            {
              // Iterate over all tiles of a plane
              Rectangle planeRect = m_image.GetPlaneRectangle(iFrame, iPlane);
              planeRect = Rectangle.Intersect(planeRect, region.Bounds);

              // Calc count of (n) tiles of this plane
              int widthWithinAllTiles = planeRect.Width / TILE_SIZE;
              int heightWithinAllTiles = planeRect.Height / TILE_SIZE;
              if (widthWithinAllTiles * TILE_SIZE < planeRect.Width)
                widthWithinAllTiles++;
              if (heightWithinAllTiles * TILE_SIZE < planeRect.Height)
                heightWithinAllTiles++;

              // tileTop and tileLeft are offsets within the intersected plane rectangle; the last
              // tile in each direction is cut down to what remains.
              int tileWidth = 0, tileLeft = 0, tileHeight = 0, tileTop = TILE_SIZE;
              for (int iTileCountY = 0; !monitor.IsCanceled && iTileCountY < heightWithinAllTiles; iTileCountY++)
              {
                tileTop = iTileCountY * TILE_SIZE;
                tileHeight = tileTop + TILE_SIZE > planeRect.Height ? planeRect.Height - tileTop : TILE_SIZE;

                for (int iTileCountX = 0; !monitor.IsCanceled && iTileCountX < widthWithinAllTiles; iTileCountX++)
                {
                  tileLeft = iTileCountX * TILE_SIZE;
                  tileWidth = tileLeft + TILE_SIZE > planeRect.Width ? planeRect.Width - tileLeft : TILE_SIZE;

                  if (expectedBufferLength != tileWidth * tileHeight)
                  {
                    // Constantly allocate memory but not each time new one --> only dependent on Width*Height
                    expectedBufferLength = tileWidth * tileHeight;
                    buffer = new TPixel[expectedBufferLength];
                  }
                  if (expectedBufferLength > 0)
                  {
                    // Read data into buffer
                    Rectangle windowRect = new Rectangle() { X = planeRect.Left + iTileCountX * TILE_SIZE, Width = tileWidth, Y = planeRect.Top + iTileCountY * TILE_SIZE, Height = tileHeight };

                    // The result of Read is ignored here, unlike in runSimple.
                    reader.Read<TPixel>(planeSetBounds, windowRect, buffer, iFrame, iPlane, (int)m_channels[iChnl], Interpolation.NearestNeighbor);

                    // Calc histogram on buffer
                    processBufferAction(simpleDataRow, buffer);
                  }
                  monitor.Worked();
                }
              }
            }
          }
        }

        // A cancelled channel leaves its preview row in place until runImpl clears all rows.
        if (!monitor.IsCanceled)
        {
          m_data.BeginUpdate();
          m_data.GetDataRowForIndex(iChnl).CopyFrom(simpleDataRow);
          simpleDataRow.Clear();
          m_data.EndUpdate();
        }
      }
      monitor.Done();
      return JobResult.Skipped;
    }

    /// <summary>
    /// Clamps the region's plane range to the planes that exist in this frame; maxPlane can be
    /// below minPlane, and then the loops do not run.
    /// </summary>
    private void GetMinMaxPlaneForFrame(Roi region, int frame, out int minPlane, out int maxPlane)
    {
      minPlane = Math.Max(region.FirstPlane, 0);
      maxPlane = Math.Min(region.LastPlane, m_image.GetSizeZ(frame) - 1);
    }
    #endregion

    #region Histogram calculation actions

    private static void ProcessBuffer(SimpleHistogramDataRow simpleRow, byte[] buffer)
    {
      for (int i = 0; i < buffer.Length; i++)
        simpleRow.Increment(buffer[i]);
    }

    private static void ProcessBuffer(SimpleHistogramDataRow simpleRow, ushort[] buffer)
    {
      for (int i = 0; i < buffer.Length; i++)
        simpleRow.Increment(buffer[i]);
    }
    #endregion
  }

  /// <summary>
  /// MaxValue is the bin count for 8-bit and 16-bit component types. For other component types it
  /// is NaN, which signals that bins must be computed.
  /// </summary>
  internal partial class HistogramJobDataHandler<TComponentType> : IHistogramJobDataHandler where TComponentType : unmanaged, IPixel<TComponentType>
  {
    public required IImage5D Image { get; init; }

    public required int ComponentCount { get; init; }

    public required double MaxValue { get; init; }

    public bool NeedsBinCalculation => Double.IsNaN(MaxValue);

    /// <summary>
    /// Createsa new instance of HistogramJobDataHandler
    /// </summary>
    public HistogramJobDataHandler(IImage5D image)
    {
      Image = image;

      var pixelTypeInformation = image.PixelType.Info();
      ComponentCount = pixelTypeInformation.ComponentCount;
      switch (pixelTypeInformation.ComponentType) // pixel type of the chanel-wise histogram, differs f.e. from bgr32 to gray8
      {
        case PixelType.Gray8:
          MaxValue = 256.0;
          break;
        case PixelType.Gray16:
          MaxValue = 65536.0;
          break;
        default:
          MaxValue = Double.NaN;
          break;
      }
    }
  }

  internal class HistogramJobFamily
  {
    public Document Document { get; set; }
    public long?    ScopeId  { get; set; }
    public bool? IsLowRes { get; set; }
  }
}
