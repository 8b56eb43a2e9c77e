/*
 * Loads the segment objects of one timepoint from the input object storage and maps their region
 * masks into input voxel storage coordinates. It then serves them to tracing as labelled somata.
 * All loading happens in the constructor; afterwards `m_somaInfos` is fixed. Its order defines
 * labels: index i carries label i+1, which `GetLabels` writes into buffers and `MapLabelToId`
 * turns back into object ids, with 0 meaning none. `GetCentroids` follows the same order.
 */
using calnera.analysis.segmentation;
// using calnera.AnalysisApp; // a namespace this code base lacks; nothing of it is used
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore;
using static calnera.objectstore.featureprovider.Centroid;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
// using calnera.objectstore.StoreEvents; // a namespace this code base lacks; nothing of it is used
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace calnera.analysis.tracing
{
  internal class SomaProviderImpl : ISomaProvider
  {
    /// <summary>
    /// One soma: its object id, its centroid, and its mask in voxel storage coordinates.
    /// </summary>
    private class SomaInfo
    {
      public SomaInfo(long objectId, Location centroid, RegionMask3D regionMask)
      {
        ObjectId = objectId;
        Centroid = centroid;
        Mask = regionMask;
      }

      public long ObjectId { get; }
      public Location Centroid { get; set; }
      public RegionMask3D Mask { get; }
    }

    private List<SomaInfo> m_somaInfos;

    /// <summary>
    /// Throws `OperationCanceledException` from the loop when cancellation is requested after a
    /// soma is added.
    /// </summary>
    public SomaProviderImpl(TracingInput input, int timepoint, CancellationToken cancelationToken)
    {
      m_somaInfos = new List<SomaInfo>();
      // Moves the timepoint from voxel storage's cropped T origin to object storage's. For
      // example, voxel T1 2, object T1 0 and timepoint 5 give 3.
      timepoint = timepoint - input.InputVoxelStorage.Extent.CroppedBounds.T1 + input.InputObjectStorage.Extent.CroppedBounds.T1;
      var objectStorage = input.InputObjectStorage;
      using (var store = AnalysisCore.Site.GetObjectStoreFactory(objectStorage.Document,true).CreateStore())
      {
        var select = calnera.analysis.core.ExtentExtensions.ToSelection(input.InputObjectStorage.Extent);
        // Restricts loading to segments with info and region mask, in the storage scope, with the
        // input tags, at that single timepoint.
        select.SetParts(ObjectParts.Info | ObjectParts.RegionMask);
        select.ObjectTypes = new[] { (int)ObjectTypes.Segment };
        select.SetScope(objectStorage.ScopeID);
        select.SetTags(input.InputObjectTags);
        select.Bounds.T1 = timepoint;
        select.Bounds.T2 = timepoint;

        // For previews, the working extent is mapped into object storage coordinates by the ratio
        // of complete sizes, and z is widened by one slice on each side. For example, object
        // `SizeX` 512 over voxel `SizeX` 1024 gives `factorX` 0.5.
        if (input.CalculatePreview)
        {
          var factorX = (double)input.InputObjectStorage.Extent.CompleteBounds.SizeX / input.InputVoxelStorage.Extent.CompleteBounds.SizeX;
          var factorY = (double)input.InputObjectStorage.Extent.CompleteBounds.SizeY / input.InputVoxelStorage.Extent.CompleteBounds.SizeY;
          var factorZ = (double)input.InputObjectStorage.Extent.CompleteBounds.SizeZ / input.InputVoxelStorage.Extent.CompleteBounds.SizeZ;

          select.Bounds.X1 = RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.X1, 
            input.InputVoxelStorage.Extent.CompleteBounds.X1, input.InputObjectStorage.Extent.CompleteBounds.X1,
            factorX, true);
          select.Bounds.X2 =   RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.X2,
            input.InputVoxelStorage.Extent.CompleteBounds.X1, input.InputObjectStorage.Extent.CompleteBounds.X1,
            factorX, false);
          select.Bounds.Y1 = RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.Y1,
            input.InputVoxelStorage.Extent.CompleteBounds.Y1, input.InputObjectStorage.Extent.CompleteBounds.Y1,
            factorY, true);
          select.Bounds.Y2 = RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.Y2,
            input.InputVoxelStorage.Extent.CompleteBounds.Y1, input.InputObjectStorage.Extent.CompleteBounds.Y1,
            factorY, false);
          select.Bounds.Z1 = RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.Z1-1,
            input.InputVoxelStorage.Extent.CompleteBounds.Z1, input.InputObjectStorage.Extent.CompleteBounds.Z1,
            factorZ, true);
          select.Bounds.Z2 = RegionMaskOperations.Zoom(input.WorkingExtent.CroppedBounds.Z2+1,
            input.InputVoxelStorage.Extent.CompleteBounds.Z1, input.InputObjectStorage.Extent.CompleteBounds.Z1,
            factorZ, false);
        }

        // `.Value` throws if any of the six selection bounds is unset.
        var targetBounds = new GeometryBounds()
        {
          X1 = select.Bounds.X1.Value,
          X2 = select.Bounds.X2.Value,
          Y1 = select.Bounds.Y1.Value,
          Y2 = select.Bounds.Y2.Value,
          Z1 = select.Bounds.Z1.Value,
          Z2 = select.Bounds.Z2.Value
        };
        var offsetOS = new Point3D(input.InputObjectStorage.Extent.CroppedBounds.X1, input.InputObjectStorage.Extent.CroppedBounds.Y1, input.InputObjectStorage.Extent.CroppedBounds.Z1);
        var offsetIVS = new Point3D(input.InputVoxelStorage.Extent.CroppedBounds.X1, input.InputVoxelStorage.Extent.CroppedBounds.Y1, input.InputVoxelStorage.Extent.CroppedBounds.Z1);
        // The inverse of the preview factors: voxel size over object size, per axis.
        var scaling = new Vector3((double)input.InputVoxelStorage.Extent.CompleteBounds.SizeX / input.InputObjectStorage.Extent.CompleteBounds.SizeX, (double)input.InputVoxelStorage.Extent.CompleteBounds.SizeY / input.InputObjectStorage.Extent.CompleteBounds.SizeY, (double)input.InputVoxelStorage.Extent.CompleteBounds.SizeZ / input.InputObjectStorage.Extent.CompleteBounds.SizeZ);

        var objects = ObjectStoreHelper.LoadObjects(store, select);
        foreach (var objectInfo in objects)
        {
          var regionMask = objectInfo.GetRegionMask();

          // Each mask is cropped to the selection bounds, then mapped from object storage's
          // cropped origin and scale to voxel storage's.
          regionMask = RegionMaskOperations3D.Crop(regionMask, targetBounds);
          regionMask = RegionMaskOperations3D.Zoom(regionMask,
            offsetOS.X, offsetOS.Y, offsetOS.Z,
            offsetIVS.X, offsetIVS.Y, offsetIVS.Z,
            scaling.X, scaling.Y, scaling.Z);

          // Masks left empty after cropping get no entry and so no label.
          if (!regionMask.IsEmpty)
          {
            var centroid = GetCentroid(regionMask);

            m_somaInfos.Add(new SomaInfo(objectInfo.Id, centroid, regionMask));
            cancelationToken.ThrowIfCancellationRequested();
          }
        }
      }
    }

    public int Count => m_somaInfos.Count;

    public Float3[] GetCentroids()
    {
      return m_somaInfos.Select(x => new Float3((float)x.Centroid.X, (float)x.Centroid.Y, (float)x.Centroid.Z)).ToArray();
    }

    /// <summary>
    /// Fills `labels` for the block starting at `offset`, with inclusive ends `offset + size - 1`.
    /// For example, offset 10 and size 4 give x 10..13. Returns true if any soma's `FillInBuffer`
    /// call returns true.
    /// </summary>
    public bool GetLabels(Int3 offset, Int3 size, int[] labels)
    {
      bool overlap = false;
      var targetBounds = new GeometryBounds()
      {
        X1 = offset.X,
        X2 = offset.X + size.X - 1,
        Y1 = offset.Y,
        Y2 = offset.Y + size.Y - 1,
        Z1 = offset.Z,
        Z2 = offset.Z + size.Z - 1
      };

      for (int i = 0; i < m_somaInfos.Count; i++)
      {
        var somaInfo = m_somaInfos[i];
        int label = i + 1;

        overlap |= RegionMaskOperations3D.FillInBuffer(somaInfo.Mask, targetBounds, labels, 0, label, CancellationToken.None);
      }

      return overlap;
    }

    public long MapLabelToId(int label)
    {
      // Labels of 0 or below map to id 0. A label above `Count` throws from the list indexer.
      if (label > 0)
        return m_somaInfos[label - 1].ObjectId;
      else return 0L;
    }
  }
}
