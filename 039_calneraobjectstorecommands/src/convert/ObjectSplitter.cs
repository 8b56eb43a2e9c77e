/*
 * Splits stored objects along a cutting window into new segments. RunSplitter calls Split once per
 * ObjectSplit. Split loads the object's region masks per z plane and cuts each plane into left,
 * right and undecided pieces. Merge then joins touching pieces within a plane and across
 * neighbouring planes into 3D parts, and each part is created as a segment. Undecided pieces lie
 * where the window does not reach; they carry a tentative left and right half and join whichever
 * side they touch. When a left and a right piece would connect, CheckForError throws
 * ImpossibleSplitException and Split falls back to a plain plane split of the whole object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;

using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.math;
using Point3D = calnera.objectstore.math.Point3D;
using Point2D = calnera.objectstore.math.Point2D;
using System.Threading;
using calnera.browser;

namespace calnera.objectstore.commands.convert
{
  public class ObjectWithBounds
  {
    public long Id;
    public ObjectBounds Bounds;
  }

  public class ObjectSplitter
  {
    public Document Document { get; set; }
    /// <summary>
    /// Scope applied to every segment command created by Split.
    /// </summary>
    public ScopeID ScopeId { get; set; }

    /// <summary>
    /// Color passed to each created segment unless UseRandomColor is set, in which case 0 is passed
    /// instead.
    /// </summary>
    public int Color { get; set; }
    public bool UseRandomColor { get; set; }
    /// <summary>
    /// Selects the document store that objects are read from and that new segments are written to.
    /// </summary>
    public bool UseAnalysisStore { get; set; }

    /// <summary>
    /// Tags added to each created segment's inherited tags; filled at the start of RunSplitter, so
    /// Split relies on RunSplitter having set it first.
    /// </summary>
    string[] m_tagsToAdd;

    /// <summary>
    /// Runs Split with one progress unit per entry and stops after the current split once
    /// cancelled. An object is reported as modified only if its split produced at least one new
    /// segment, and all new segment ids are collected in order.
    /// </summary>
    internal ExchangeObjectsData RunSplitter(ObjectSplit[] splits, IProgressMonitor monitor)
    {
      m_tagsToAdd = new string[] { KnownObjectTags.Split };

      var objects = new List<long>();
      var createdObjects = new List<long>();

      monitor.BeginTask("Splitting objects", splits.Length);
      foreach (var split in splits)
      {
        var newObjects = Split(split, new SubProgressMonitor(monitor, 1));
        if (newObjects.Length > 0)
        {
          objects.Add(split.ObjectId);
          createdObjects.AddRange(newObjects);
        }
        if (monitor.IsCanceled)
          break;
      }

      return new ExchangeObjectsData() { ModifiedObjectIds = objects.ToArray(), CreatedObjectIds = createdObjects.ToArray() };
    }

    /// <summary>
    /// Uses ten progress units: one for loading, one for building the component mask, three for
    /// cutting planes, three for merging and two for creating segments. Returns an empty array on
    /// cancellation, on a missing object, or when the object has no geometries.
    /// </summary>
    long[] Split(ObjectSplit split, IProgressMonitor monitor)
    {
      monitor.BeginTask(10);


      StorageObject obj = null;
      using (var commands = DocumentObjectStore.GetStore(Document, UseAnalysisStore).CreateCommands())
      {
        obj = commands.GetObject(split.ObjectId);
        if (obj is null)
        { monitor.Done(); return new long[0]; }
        obj.Geometries = commands.GetGeometry(split.ObjectId).ToList();
        // The tags are kept on obj because every created segment inherits their names.
        obj.Tags = commands.GetTags(split.ObjectId).ToList();
      }


      if(monitor.IsCanceled)
        return new long[0];
      monitor.Worked();

      if (obj.Geometries is null || obj.Geometries.Count is 0)
      { monitor.Done(); return new long[0]; }

      // Groups every geometry's region mask by its starting z plane; the cut below walks these
      // planes one key at a time.
      var inputComponentMask = new RegionComponentMask3D();
      foreach (var geometry in obj.Geometries)
        inputComponentMask.Add(geometry.GetRegionMask(), geometry.Bounds.Z1);

      // free Object
      obj.Geometries = null;

      if (monitor.IsCanceled)
        return new long[0];
      monitor.Worked();

      List<RegionMask3D> output = null;
      try
      {

        var objectBounds = obj.Bounds;

        // Horizontal reference plane; its Z is moved to each mask plane so the split window can be
        // intersected plane by plane.
        var planeXY = new Plane3D(Point3D.Zero, new Vector3D(0, 0, 1));
        var splitWindow = split.SplitWindow;
        var splitPlane = new Plane3D(splitWindow.Point, splitWindow.NormalVector);
        // A window parallel to the XY plane has no intersection line with a z plane, so those
        // planes are assigned whole by height in SplitParallelToZ.
        var isParallel = Rectangle3D.IsParallel(splitWindow, planeXY);

        var left = new RegionComponentMask3D();
        var right = new RegionComponentMask3D();
        // Holds pieces the window does not reach, each with a tentative left and right half that
        // is resolved during Merge.
        var undecided = new UndecidedRegionComponentMask3D();

        var splitMonitor = new SubProgressMonitor(monitor, 3);
        splitMonitor.BeginTask(inputComponentMask.Count);
        foreach (var masks in inputComponentMask.RegionMasks)
        {
          var z = masks.Key;
          if (isParallel)
            SplitParallelToZ(masks, z, splitWindow, left, right, undecided);
          else
          {
            planeXY.Point.Z = z;
            // splitLine comes from the bounded window and splitLine2 from its unbounded plane; the
            // first limits where pixels may be cut, the second gives the cut direction.
            var intersection = Rectangle3D.Intersection(splitWindow, planeXY);
            var splitLine = new Line2D(new Point2D(intersection.Point.X, intersection.Point.Y), new Vector2D(intersection.Vector.X, intersection.Vector.Y));

            intersection = Plane3D.Intersection(splitPlane, planeXY);
            var splitLine2 = new Line2D(new Point2D(intersection.Point.X, intersection.Point.Y), new Vector2D(intersection.Vector.X, intersection.Vector.Y));

            foreach (var mask in masks.Value)
            {
              Split(mask, z, splitLine, splitLine2, left, right, undecided, monitor.Token);
              if (monitor.IsCanceled)
                return new long[0];
            }
          }

          if (monitor.IsCanceled)
            return new long[0];
          splitMonitor.Worked();
        }

        // Merge walks every z from the object's Z1 to Z2, including planes that have no masks.
        output = Merge(objectBounds.Z1, objectBounds.Z2, left, right, undecided, new SubProgressMonitor(monitor, 3));
        if (monitor.IsCanceled)
          return new long[0];
      }
      catch (ImpossibleSplitException)
      {
        monitor.SetWorkDone(2);

        output = new List<RegionMask3D>();
        output.AddRange(RegionMaskOperations3D.Split(inputComponentMask, new Plane3D(split.SplitWindow.Point, split.SplitWindow.NormalVector), true, monitor.Token));
        monitor.Worked(6);
      }


      // Reports eight of ten units done, whichever path produced the output.
      monitor.SetWorkDone(8);

      // Merge returns null when cancelled.
      if (output is null)
      { monitor.Done(); return new long[0]; }

      var progress = new SubProgressMonitor(monitor, 2);
      progress.BeginTask(output.Count);

      var createdObjectIds = new List<long>();

      foreach (var outMask in output)
      {
        var geometries = new List<Geometry>();
        foreach (var z in outMask.RegionMasks)
          geometries.Add(new RegionMaskGeometry(z.Value, z.Key));

        // Each output part becomes one segment at the source object's time T1, with one
        // RegionMaskGeometry per z plane.
        var command = new CreateSegmentCommand(Document, geometries, obj.Bounds.T1);
        command.UseAnalysisStore = UseAnalysisStore;
        command.SetScope(ScopeId);
        // Inherited tag names plus the split tag, with duplicates removed by Union.
        command.FilterTags = obj.Tags.Select(tag=>tag.Name).Union(m_tagsToAdd).ToArray();
        // Numbering counts only segments actually created, so a failed command leaves no gap; for
        // example, the third successful part of "Cell" is named "Cell Split 3".
        command.Name = String.Format("{0} Split {1}", obj.Name, (createdObjectIds.Count + 1));
        command.Color = UseRandomColor ? 0 : Color;
        // Events and history are switched off for each single segment creation.
        command.RaiseEvents = false;
        command.PutIntoHistory = false;
        if (command.canExecute())
        {
          if (command.execute())
          {
            createdObjectIds.Add(command.CreatedObjectId);
          }
        }

        progress.Worked();
      }
      monitor.Done();

      return createdObjectIds.ToArray();
    }

    /// <summary>
    /// Cuts one plane's mask by the window line at height z and adds the connected components to
    /// left and right. Components the window does not reach are each cut by the unbounded line into
    /// a tentative pair, which is stored as undecided. Does nothing if the projected line has an
    /// invalid point or a zero direction.
    /// </summary>
    void Split(RegionMask mask, int z, Line2D splitLine, Line2D projectedSplitLine, RegionComponentMask3D leftMasks, RegionComponentMask3D rightMasks, UndecidedRegionComponentMask3D undecidedMasks, CancellationToken token)
    {
      if (projectedSplitLine.Point.IsInvalid || projectedSplitLine.Vector.IsZero)
        return;

      RegionMask leftRegionMask;
      RegionMask rightRegionMask;
      RegionMask undecidedRegionMask = RegionMask.Empty;

      // A horizontal projected line is handled row by row in SplitParallelToX; any other direction
      // goes to SplitDiagonal.
      if (projectedSplitLine.Vector.Y == 0)
        SplitParallelToX(mask, splitLine, projectedSplitLine, out leftRegionMask, out rightRegionMask, out undecidedRegionMask);
      else
        SplitDiagonal(mask, splitLine, projectedSplitLine, out leftRegionMask, out rightRegionMask, out undecidedRegionMask);

      if (token.IsCancellationRequested)
        return;

      foreach (var component in RegionMaskOperations.ExtractConnectedComponents(leftRegionMask, true))
        leftMasks.Add(component, z);

      if (token.IsCancellationRequested)
        return;

      foreach (var component in RegionMaskOperations.ExtractConnectedComponents(rightRegionMask, true))
        rightMasks.Add(component, z);

      if (token.IsCancellationRequested)
        return;

      foreach (var undecidedMask in RegionMaskOperations.ExtractConnectedComponents(undecidedRegionMask, true))
      {
        // Both halves are kept so that Merge can use whichever side the piece touches.
        RegionMaskOperations.Split(undecidedMask, projectedSplitLine, out leftRegionMask, out rightRegionMask);

        undecidedMasks.Add(new UndecidedRegionMask() { LeftMask = leftRegionMask, RightMask = rightRegionMask }, z);

        if (token.IsCancellationRequested)
          return;
      }
    }

    /// <summary>
    /// Handles a window parallel to XY at height splitZ = floor(Point.Z). Planes below splitZ go
    /// left and planes above splitZ + 1 go right. On splitZ and splitZ + 1 a mask is assigned only
    /// when the window's XY rectangle lies within the mask's bounds; otherwise it is undecided,
    /// with the same mask as both halves. Example: Point.Z 4.7 gives splitZ 4, so plane 3 is left,
    /// planes 4 and 5 are checked, and plane 6 is right.
    /// </summary>
    void SplitParallelToZ(
      KeyValuePair<int, List<RegionMask>> masks,
      int z,
      Rectangle3D splitWindow,
      RegionComponentMask3D leftMasks,
      RegionComponentMask3D rightMasks,
      UndecidedRegionComponentMask3D undecidedMasks)
    {
      var splitZ = (int)Math.Floor(splitWindow.Point.Z);

      if (z < splitZ)
      {
        foreach (var mask in masks.Value)
          leftMasks.Add(mask, z);
      }
      else if (z == splitZ)
      {
        foreach (var mask in masks.Value)
        {
          if (OverlapsIn2D(splitWindow, mask))
            leftMasks.Add(mask, z);
          else
            undecidedMasks.Add(new UndecidedRegionMask() { LeftMask = mask, RightMask = mask }, z);
        }
      }
      else if (z == splitZ + 1)
      {
        foreach (var mask in masks.Value)
        {
          if (OverlapsIn2D(splitWindow, mask))
            rightMasks.Add(mask, z);
          else
            undecidedMasks.Add(new UndecidedRegionMask() { LeftMask = mask, RightMask = mask }, z);
        }
      }
      else
      {
        foreach (var mask in masks.Value)
          rightMasks.Add(mask, z);
      }
    }


    /// <summary>
    /// Cuts at row splitY = floor(projected Y1). Rows before splitY go left, rows from splitY + 2
    /// on go right, and rows splitY and splitY + 1 are checked item by item. Example: splitY 10
    /// sends rows up to 9 left and rows 12 onward right.
    /// </summary>
    void SplitParallelToX(RegionMask mask, Line2D splitLine, Line2D projectedSplitline, out RegionMask leftRegionMask, out RegionMask rightRegionMask, out RegionMask undecidedRegionMask)
    {
      leftRegionMask = RegionMask.Empty;
      rightRegionMask = RegionMask.Empty;
      undecidedRegionMask = RegionMask.Empty;

      var bounds = mask.Bounds;

      var splitY = (int)Math.Floor(projectedSplitline.Y1);
      // The whole mask ends at or before the cut row, so it goes left without scanning.
      if (bounds.Y2 <= splitY)
      {
        leftRegionMask = mask;
        return;
      }

      if (splitY < bounds.Y1)
      {
        rightRegionMask = mask;
        return;
      }

      // Items on the two cut rows are cut only where they overlap the window's X range; items
      // outside that range become undecided.
      var minX = Math.Min(splitLine.X1, splitLine.X2);
      var maxX = Math.Max(splitLine.X1, splitLine.X2);
      // With an invalid window line both limits are +infinity, so every finite item falls below
      // minX and is undecided.
      if (splitLine.Point.IsInvalid || splitLine.Vector.IsZero)
      {
        minX = double.PositiveInfinity;
        maxX = double.PositiveInfinity;
      }

      var maskLeft = new SimpleRegionMaskBuilder();
      var maskRight = new SimpleRegionMaskBuilder();
      var maskUndecided = new SimpleRegionMaskBuilder();

      for (int y = bounds.Y1; y < splitY; ++y)
        maskLeft.AddScanline(y, mask.GetScanLineAt(y));

      for (int y = splitY + 2; y <= bounds.Y2; ++y)
        maskRight.AddScanline(y, mask.GetScanLineAt(y));

      var scanline = mask.GetScanLineAt(splitY);
      foreach (ScanlineItem item in scanline.Items)
      {
        if (maxX < item.X1 || item.X2 < minX)
          maskUndecided.AddScanlineItem(splitY, item);
        else
          maskLeft.AddScanlineItem(splitY, item);
      }

      // Items on the row after the cut that the window covers go right, so the cut falls between
      // rows splitY and splitY + 1.
      ++splitY;

      scanline = mask.GetScanLineAt(splitY);
      foreach (var item in scanline.Items)
      {
        if (maxX < item.X1 || item.X2 < minX)
          maskUndecided.AddScanlineItem(splitY, item);
        else
          maskRight.AddScanlineItem(splitY, item);
      }

      leftRegionMask = maskLeft.GetRegionMask();
      rightRegionMask = maskRight.GetRegionMask();
      undecidedRegionMask = maskUndecided.GetRegionMask();
    }

    /// <summary>
    /// For each row y, computes the column x where the projected line crosses that row. Items
    /// ending at or before x go left and items starting after x go right. An item spanning x is cut
    /// into X1..x and x+1..X2 only if y lies in the window's row range minY..maxY; otherwise it is
    /// undecided.
    /// </summary>
    void SplitDiagonal(RegionMask mask, Line2D splitline, Line2D projectedSplitline, out RegionMask leftRegionMask, out RegionMask rightRegionMask, out RegionMask undecidedRegionMask)
    {
      var bounds = mask.Bounds;


      var minY = (int)Math.Floor(Math.Min(splitline.Y1, splitline.Y2));
      var maxY = (int)Math.Ceiling(Math.Max(splitline.Y1, splitline.Y2));
      // An invalid window line sets the row range to int.MaxValue, so spanning items are
      // undecided.
      if (splitline.Point.IsInvalid || splitline.Vector.IsZero)
      {
        minY = int.MaxValue;
        maxY = int.MaxValue;
      }


      // These hold X2 - X1 and Y2 - Y1 of the projected line; slope is rise over run and intercept
      // is the line's y value at x = 0.
      var deltaY = projectedSplitline.X2 - projectedSplitline.X1;
      var deltaX = projectedSplitline.Y2 - projectedSplitline.Y1;

      double slope = 0;
      double intercept = projectedSplitline.X1;

      // Equal X coordinates mean a vertical line, so x is fixed to X1 on every row.
      bool isParallel = (deltaY == 0);
      if (!isParallel)
      {
        slope = deltaX / deltaY;
        intercept = projectedSplitline.Y1 - slope * projectedSplitline.X1;
      }

      var left = new SimpleRegionMaskBuilder();
      var right = new SimpleRegionMaskBuilder();
      var undecided = new SimpleRegionMaskBuilder();

      for (int y = bounds.Y1; y <= bounds.Y2; ++y)
      {
        var scanline = mask.GetScanLineAt(y);

        // Example: a line through (0,0) and (10,5) has slope 0.5 and intercept 0, so row 3 gives x
        // = 6. An item from 2 to 9 is cut into 2..6 and 7..9 when row 3 is inside the window
        // range.
        int x = (int)Math.Round(isParallel ? intercept : (y - intercept) / slope);

        foreach (var item in scanline.Items)
        {
          if (item.X2 <= x)
            left.AddScanlineItem(y, item);
          else if (x < item.X1)
            right.AddScanlineItem(y, item);
          else
          {
            if (minY <= y && y <= maxY)
            {
              left.AddScanlineItem(y, new ScanlineItem() { X1 = item.X1, X2 = x });
              right.AddScanlineItem(y, new ScanlineItem() { X1 = x + 1, X2 = item.X2 });
            }
            else
              undecided.AddScanlineItem(y, item);
          }

        }
      }

      leftRegionMask = left.GetRegionMask();
      rightRegionMask = right.GetRegionMask();
      undecidedRegionMask = undecided.GetRegionMask();
    }

    /// <summary>
    /// Returns true only when the window's XY rectangle, spanned by Point and Point + Right + Down,
    /// lies within the mask's bounding box; a partial overlap returns false.
    /// </summary>
    bool OverlapsIn2D(Rectangle3D splitWindow, RegionMask mask)
    {
      var p2 = splitWindow.Point + splitWindow.Right + splitWindow.Down;

      var minX = Math.Min(splitWindow.Point.X, p2.X);
      var maxX = Math.Max(splitWindow.Point.X, p2.X);
      var minY = Math.Min(splitWindow.Point.Y, p2.Y);
      var maxY = Math.Max(splitWindow.Point.Y, p2.Y);

      var maskBounds = mask.Bounds;

      if (minX < maskBounds.X1)
        return false;
      if (maxX > maskBounds.X2)
        return false;
      if (minY < maskBounds.Y1)
        return false;
      if (maxY > maskBounds.Y2)
        return false;

      return true;
    }



    /// <summary>
    /// Merges plane by plane from z1 to z2, then unions each merged object's left and right halves
    /// into one 3D mask per output part. Uses three progress units for the planes and one for the
    /// final unions, and returns null when cancelled.
    /// </summary>
    List<RegionMask3D> Merge(int z1, int z2, RegionComponentMask3D leftMasks, RegionComponentMask3D rightMasks, UndecidedRegionComponentMask3D undecidedMasks, IProgressMonitor monitor)
    {
      monitor.BeginTask(4);

      var mergedObjects = new List<UndecidedRegionMask3D>();

      var _monitor = new SubProgressMonitor(monitor, 3);
      _monitor.BeginTask(z2 - z1 + 1);
      for (int z = z1; z <= z2; ++z)
      {
        MergePlane(mergedObjects, z, leftMasks, rightMasks, undecidedMasks, monitor.Token);
        if (monitor.IsCanceled)
          return null;
        _monitor.Worked();
      }

      var createdPlaneMasks = new List<RegionMask3D>();

      _monitor = new SubProgressMonitor(monitor, 1);
      _monitor.BeginTask(mergedObjects.Count);
      foreach (var mergedMask in mergedObjects)
      {
        createdPlaneMasks.Add(Union(mergedMask));
        if (monitor.IsCanceled)
          return null;
        _monitor.Worked();
      }

      return createdPlaneMasks;
    }

    /// <summary>
    /// First each left mask absorbs the undecided pieces touching its left half, then each right
    /// mask absorbs those touching its right half. The resulting plane pieces are then linked with
    /// objects from the previous plane. MergeOnPlane changes planeMasks in place.
    /// </summary>
    void MergePlane(List<UndecidedRegionMask3D> mergedObjects, int z, RegionComponentMask3D leftMasks, RegionComponentMask3D rightMasks, UndecidedRegionComponentMask3D undecidedMasks, CancellationToken token)
    {
      var planeMasks = undecidedMasks.GetRegionMasks(z);

      foreach (var leftMask in leftMasks.GetRegionMasks(z))
      {
        MergeOnPlane(planeMasks, leftMask, false, token);

        if (token.IsCancellationRequested)
          return;
      }

      foreach (var rightMask in rightMasks.GetRegionMasks(z))
      {
        MergeOnPlane(planeMasks, rightMask, true, token);

        if (token.IsCancellationRequested)
          return;
      }

      foreach (var planeMask in planeMasks)
        MergeWithPreviousPlane(mergedObjects, planeMask, z, token);
    }

    /// <summary>
    /// Starts a new entry that holds the mask on the chosen side and an empty other side. It
    /// absorbs both halves of every entry that touches it on that side, removes those entries and
    /// adds the new one. Because the entry grows during the loop, later entries are tested against
    /// the accumulated union.
    /// </summary>
    void MergeOnPlane(List<UndecidedRegionMask> planeMasks, RegionMask mask, bool checkRight, CancellationToken token)
    {
      var mergedMask = new UndecidedRegionMask() { LeftMask = checkRight ? RegionMask.Empty : mask, RightMask = checkRight ? mask : RegionMask.Empty };

      var removeList = new List<UndecidedRegionMask>();

      foreach (var planeMask in planeMasks)
      {
        if (TouchOnPlane(mergedMask, planeMask, checkRight))
        {
          Union(mergedMask, planeMask);
          removeList.Add(planeMask);
        }

        if (token.IsCancellationRequested)
          return;
      }
      foreach (var removeMask in removeList)
        planeMasks.Remove(removeMask);

      planeMasks.Add(mergedMask);
    }


    /// <summary>
    /// Compares only the halves on the chosen side. For a right mask it also checks the accumulated
    /// left half against the touched right half, which can throw ImpossibleSplitException.
    /// </summary>
    bool TouchOnPlane(UndecidedRegionMask mergedMask, UndecidedRegionMask planeMask, bool checkRight)
    {
      if (checkRight)
      {
        if (!Touch(mergedMask.RightMask.Bounds, planeMask.RightMask.Bounds))
          return false;

        if (Touch(mergedMask.RightMask, planeMask.RightMask))
        {
          CheckForError(mergedMask.LeftMask, planeMask.RightMask);
          return true;
        }
      }
      else
      {
        if (!Touch(mergedMask.LeftMask.Bounds, planeMask.LeftMask.Bounds))
          return false;

        return Touch(mergedMask.LeftMask, planeMask.LeftMask);
      }
      return false;
    }

    /// <summary>
    /// Bounding boxes touch when they overlap or leave at most a one-pixel gap in X and Y,
    /// diagonals included; for example, X2 5 and X1 6 touch, but X2 5 and X1 7 do not.
    /// </summary>
    bool Touch(Bounds2D bounds1, Bounds2D bounds2)
    {
      if (bounds1.X2 < bounds2.X1 - 1)
        return false;

      if (bounds2.X2 < bounds1.X1 - 1)
        return false;

      if (bounds1.Y2 < bounds2.Y1 - 1)
        return false;

      if (bounds2.Y2 < bounds1.Y1 - 1)
        return false;

      return true;
    }

    /// <summary>
    /// An Empty mask never touches. Scans the shared row range widened by one and compares each row
    /// of A with B's rows directly above and below, calling Overlap with its flag set to true.
    /// </summary>
    bool Touch(RegionMask maskA, RegionMask maskB)
    {
      if (ReferenceEquals(maskA, RegionMask.Empty))
        return false;

      if (ReferenceEquals(maskB, RegionMask.Empty))
        return false;

      var maskABounds = maskA.Bounds;

      var maskBbounds = maskB.Bounds;

      var y1 = Math.Max(maskABounds.Y1 - 1, maskBbounds.Y1 - 1);
      var y2 = Math.Min(maskABounds.Y2 + 1, maskBbounds.Y2 + 1);
      for (int y = y1; y <= y2; ++y)
      {
        var scanlineA = maskA.GetScanLineAt(y);

        var scanlineB = maskB.GetScanLineAt(y - 1);
        if (RegionMaskOperations.Overlap(scanlineA, scanlineB, true))
          return true;

        scanlineB = maskB.GetScanLineAt(y + 1);
        if (RegionMaskOperations.Overlap(scanlineA, scanlineB, true))
          return true;
      }
      return false;
    }



    /// <summary>
    /// Wraps the plane piece as a one-plane 3D object at z, folds in every existing object whose
    /// plane z - 1 overlaps it, and appends the result, so parts connected across planes end up as
    /// one object.
    /// </summary>
    void MergeWithPreviousPlane(List<UndecidedRegionMask3D> mergedObjects, UndecidedRegionMask planeMask, int z, CancellationToken token)
    {
      var planeMask3D = new UndecidedRegionMask3D();
      planeMask3D.Set(planeMask, z);

      var removeList = new List<UndecidedRegionMask3D>();

      foreach (var mergedObject in mergedObjects)
      {
        if (Overlap(planeMask3D, mergedObject, z))
        {
          Union(planeMask3D, mergedObject);
          removeList.Add(mergedObject);
        }

        if (token.IsCancellationRequested)
          return;
      }
      foreach (var removeMask in removeList)
        mergedObjects.Remove(removeMask);

      mergedObjects.Add(planeMask3D);
    }

    /// <summary>
    /// Links the objects when A's plane z overlaps B's plane z - 1 on the same side. Before
    /// linking, it checks every shared plane for a left half of one touching a right half of the
    /// other and throws ImpossibleSplitException if it finds one.
    /// </summary>
    bool Overlap(UndecidedRegionMask3D objectA, UndecidedRegionMask3D objectB, int z)
    {
      var mA = objectA.GetRegionMask(z);
      var mB = objectB.GetRegionMask(z - 1);

      if (mA is null || mB is null)
        return false;

      if (RegionMaskOperations.Overlap(mA.LeftMask, mB.LeftMask, true) || RegionMaskOperations.Overlap(mA.RightMask, mB.RightMask, true))
      {
        var z1 = Math.Max(objectA.Z1, objectB.Z1);
        var z2 = Math.Min(objectA.Z2, objectB.Z2);

        for (int i = z1; i <= z2; ++i)
        {
          mA = objectA.GetRegionMask(i);
          mB = objectB.GetRegionMask(i);

          CheckForError(mA.LeftMask, mB.RightMask);
          CheckForError(mA.RightMask, mB.LeftMask);
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Final output of one part: its left and right halves joined.
    /// </summary>
    RegionMask3D Union(UndecidedRegionMask3D mergedObjects)
    {
      return RegionMaskOperations3D.Union(mergedObjects.LeftMask, mergedObjects.RightMask);
    }

    void Union(UndecidedRegionMask3D what, UndecidedRegionMask3D with)
    {
      what.LeftMask = RegionMaskOperations3D.Union(what.LeftMask, with.LeftMask);
      what.RightMask = RegionMaskOperations3D.Union(what.RightMask, with.RightMask);
    }

    void Union(UndecidedRegionMask what, UndecidedRegionMask with)
    {
      what.LeftMask = RegionMaskOperations.Union(what.LeftMask, with.LeftMask);
      what.RightMask = RegionMaskOperations.Union(what.RightMask, with.RightMask);
    }

    /// <summary>
    /// Throws ImpossibleSplitException when a left and a right piece would join into one component.
    /// Over their shared rows this happens when a right row overlaps the left row above it, or when
    /// the left row's last item ends one pixel before the right row's first item starts. Example:
    /// left ends at X 14 and right starts at 15 on the same row. Empty masks or distant bounds
    /// never throw.
    /// </summary>
    void CheckForError(RegionMask leftMask, RegionMask rightMask)
    {
      if (ReferenceEquals(leftMask, RegionMask.Empty))
        return;

      if (ReferenceEquals(rightMask, RegionMask.Empty))
        return;

      if (!Touch(leftMask.Bounds, rightMask.Bounds))
        return;

      var bounds1 = leftMask.Bounds;
      var bounds2 = rightMask.Bounds;

      var y1 = Math.Max(bounds1.Y1, bounds2.Y1);
      var y2 = Math.Min(bounds1.Y2, bounds2.Y2);
      for (int y = y1; y <= y2; ++y)
      {
        var scanline2 = rightMask.GetScanLineAt(y);
        if (scanline2.Items.Length is 0)
          continue;

        var scanline1 = leftMask.GetScanLineAt(y - 1);
        if (scanline1.Items.Length > 0 && RegionMaskOperations.Overlap(scanline2, scanline1, false))
          throw new ImpossibleSplitException();

        scanline1 = leftMask.GetScanLineAt(y);
        if (scanline1.Items.Length > 0 && scanline1.Items[scanline1.Items.Length - 1].X2 + 1 == scanline2.Items[0].X1)
          throw new ImpossibleSplitException();
      }
    }
  }
}
