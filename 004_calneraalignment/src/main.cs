/*
 * Runs an AlignmentProblem as a browser job and then either writes the aligned tiles back into
 * their documents or traces a text dump of the tiles. Writing happens in three passes. First, the
 * aligned bounds of tiles sharing an output region are merged into one PlaneFrame each. Next, each
 * such plane is removed and reinserted sized to the merged bounds. Last, each tile's image data is
 * copied from input to output, one channel index at a time. PlaneFrameList finds entries by a
 * linear scan.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Diagnostics;
using calnera.alignment;
using calnera.alignment.core;

using calnera.ImageAbstraction;
using calnera.browser.jobs;
using calnera.browser;
using calnera.browser.commands;

namespace calnera.alignment
{
  public class AlignmentJob : Job
  {
    private AlignmentProblem m_problem;

    private Boolean m_writeOutput;

    public Boolean WriteOutput
    {
      get { return m_writeOutput; }
      set { m_writeOutput = value; }
    }

    public AlignmentJob(AlignmentProblem alignmentProblem)
    {
      this.Name = "Alignment";
      this.m_problem = alignmentProblem;
    }

    public AlignmentProblem AlignmentProblem
    {
      get { return this.m_problem; }
    }

    /// <summary>
    /// Returns Finished in every case, including when the monitor was canceled during Solve.
    /// </summary>
    public override JobResult run(IProgressMonitor monitor)
    {
      this.m_problem.Solve(monitor);

      if (WriteOutput)
        this.writeOutput(monitor);
      else
        Trace.WriteLine(this.AlignmentProblem.PrintTiles());

      return JobResult.Finished;
    }    

    private void writeOutput(IProgressMonitor monitor)
    {
      PlaneFrameList frameList = new PlaneFrameList();

      // Collects the union of aligned bounds per output region before any plane is replaced.
      foreach (Tile item in this.AlignmentProblem.Tiles)
      {
        frameList.UpdateBounds(item.Output, item.AlignedBounds);
      }
      
      foreach (PlaneFrame item in frameList)
      {
        OutputRegion region = item.Output;

        Document ducument = region.Document;
        IImage5D image = region.Scope;
        int nFrame = region.Frame;
        int nPlane = region.Plane;

        // The plane at the region's frame and plane index is removed first, then a single plane is
        // inserted at the same place with the merged bounds.
        Browser.ExecuteCommand(new RemovePlanesCommand(ducument, image, nFrame, nPlane, 1));

        Browser.ExecuteCommand(new InsertPlanesCommand(ducument, image, nFrame, nPlane, 1, item.Bounds));
      }

      foreach (Tile tile in this.AlignmentProblem.Tiles)
      {
        // One 8-bit buffer per tile, reused for each channel and disposed by the using block after
        // all channels are copied.
        ImageBuffer image_data = ImageBuffer.CreateNative(PixelType.uint8);
        using (image_data)
        {
          IImage5D imageScope = tile.Output.Scope;
          for (int z = 0; z < imageScope.Bounds.SizeC; z++)
          {
            // The input is read into the buffer and written to the output for the same channel
            // index, up to the output scope's SizeC.
            tile.Input.ReadImageData(tile, image_data, z);
            tile.Output.WriteImageData(tile, image_data, z);
          }        
        }
      }
    }
  }
}

internal class PlaneFrame : IComparable<PlaneFrame>
{
  private OutputRegion m_output;
  private Rectangle m_bounds;

  public OutputRegion Output
  {
    get { return m_output; }
    set { m_output = value; }
  }

  public Rectangle Bounds
  {
    get { return m_bounds; }
    set { m_bounds = value; }
  }

  /// <summary>
  /// Orders by frame, then by plane, so frame 1 plane 5 sorts before frame 2 plane 0.
  /// </summary>
  public virtual int CompareTo(PlaneFrame other)
  {
    int result = m_output.Frame.CompareTo(other.m_output.Frame);
    if (result != 0)
      return result;

    return m_output.Plane.CompareTo(other.m_output.Plane);
  }
}

internal class PlaneFrameList : List<PlaneFrame>
{
  /// <summary>
  /// Linear scan that returns the first entry whose Output equals the region under ==, or null.
  /// </summary>
  public PlaneFrame GetPlaneFrame(OutputRegion outputregion)
  {
    foreach (PlaneFrame frame in this)
    {
      if (frame.Output == outputregion)
        return frame;
    }

    return null;
  }

  public void UpdateBounds(OutputRegion outputRegion, Rectangle bounds)
  {
    PlaneFrame frame = GetPlaneFrame(outputRegion);
    if (frame == null)
    {
      frame = new PlaneFrame();
      frame.Output = outputRegion;
      Add(frame);
    }

    // An entry whose bounds are still Rectangle.Empty takes the next rectangle as it is; after
    // that, (0,0,100,100) and (90,0,100,100) merge to (0,0,190,100).
    if (frame.Bounds.IsEmpty)
      frame.Bounds = bounds;
    else
      frame.Bounds = Rectangle.Union(frame.Bounds, bounds);
  }
}
