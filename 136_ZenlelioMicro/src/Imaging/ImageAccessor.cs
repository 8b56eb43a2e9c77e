namespace Zenlelio.Micro.Imaging
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.Linq;
  using System.Reflection;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using Zenlelio.Micro.Data;
  using Zenlelio.Micro.Document;
  using Zenlelio.Micro.Graphics;
  using Zenlelio.Micro.Imaging.View;
  using Zenlelio.Micro.Interfaces;
  using Zenlelio.Micro.Metadata;
  using Zenlelio.Micro.SharedPatterns.Disposable;
  using Zenlelio.Micro.Utilities;
  using Zenlelio.Micro.Win32;
  using Point = System.Windows.Point;
  using Point3D = System.Windows.Media.Media3D.Point3D;

  [DebuggerDisplay("ImageAccessor({PixelType} {localBounds.InfoText} Scale: {Scale}")]
  [DebuggerDisplay("ImageAccessor({PixelType} {localBounds} Scale: {Scale}")]
  public partial class ImageAccessor : IImage, IGetData, IDisposable, IMakeSpace
  {
    /// <summary>
    /// Performs operations on objects.
    /// </summary>
    private enum Operation
    {
      /// <summary>
      /// x = a + b
      /// </summary>
      Addition = 0,

      /// <summary>
      /// x = a - b
      /// </summary>
      Subtraction = 1,

      /// <summary>
      /// Multiplication
      /// </summary>
      Multiplication = 2,

      /// <summary>
      /// Division
      /// </summary>
      Division = 3,
    }

    private SubsetBounds localBounds;
    private IImageContainer container;
    private ImageSubBlock firstPixelSubBlock;
    private ImageSubBlockCollection privateSubBlocks;
    private Zenlelio.Micro.Imaging.View.ViewerPlugin viewerPlugin;
    private ImageMetadataStore privateMetadataStore;

    #region ctor/dto

    public ImageAccessor()
    {

    }

    public ImageAccessor(SubsetBounds bounds)
    {
      if (bounds == null)
      {
        throw new System.ArgumentNullException("bounds");
      }
      // The bounds are cloned so that later changes by the caller do not move this accessor.
      this.localBounds = bounds.Clone();
    }

    //Constructor for bitonal mask viewer
    public ImageAccessor(ImageSubBlock subBlock)
    {
      if (subBlock == null)
      {
        throw new System.ArgumentNullException("subBlock");
      }

      this.privateSubBlocks = new ImageSubBlockCollection { subBlock };
      this.localBounds = subBlock.Bounds.Clone();
    }

    public ImageAccessor(ImageSubBlock subBlock, SubsetBounds bounds)
    {
      if (subBlock == null)
      {
        throw new System.ArgumentNullException("subBlock");
      }
      if (bounds == null)
      {
        bounds = subBlock.Bounds;
      }

      this.privateSubBlocks = new ImageSubBlockCollection { subBlock };
      // Unlike the other constructors, the bounds are not cloned here, so the caller's instance is
      // shared.
      this.localBounds = bounds;
    }

    public ImageAccessor(ImageSubBlockCollection subBlocks, SubsetBounds bounds)
    {
      if (subBlocks == null)
      {
        throw new System.ArgumentNullException("subBlocks");
      }
      if (bounds == null)
      {
        throw new System.ArgumentNullException("bounds");
      }

      // We are storing the reference from the container to enable proper disposal.
      this.privateSubBlocks = subBlocks;
      this.localBounds = bounds.Clone();
    }

    public ImageAccessor(IImageContainer container, SubsetBounds bounds, BoundsOrigin origin)
    {
      if (container == null)
      {
        throw new ArgumentNullException("container");
      }
      if (bounds == null)
      {
        throw new ArgumentNullException("bounds");
      }

      this.container = container;
      this.localBounds = bounds.Clone();

      if (origin == BoundsOrigin.Relative)
      {
        // Convert relative bounds into absolute bounds.
        // For this purpose, we are computing the 'effective' bounds by 
        // applying the incoming bounds as offset to our inherited bounds.

        localBounds.Offset(((IImage)container).Bounds);
      }
    }

    public IImageContainer Container
    {
      get
      {
        return this.container;
      }
    }

    public ImageDocument ContainerDocument
    {
      get
      {
        return this.Container as ImageDocument;
      }
    }

    public PixelType PixelType
    {
      get
      {
        // The order of lookups matters: the pixel block first, then the first private block, then
        // the container, then Gray8 as the last resort.
        var subBlock = this.FirstPixelSubBlock;
        if (subBlock != null)
        {
          return subBlock.PixelType;
        }

        if ((this.privateSubBlocks != null) && (this.privateSubBlocks.Count > 0))
        {
          subBlock = this.privateSubBlocks[0];
          if (subBlock != null)
          {
            return subBlock.PixelType;
          }
        }

        // Safety net in case there is no suitable sub block.
        // It seems that images without pixels but with metadata are allowed. For such
        // images, we have to fake a pixel typ.

        if (this.container != null)
        {
          // Note: The container might hold a different pixel type than indicated by the 
          // pixel sub block.
          // Pixel types have to be unique per image.

          return this.container.PixelType;
        }

        // Safety net to prevent taking the pixel type from a different image.
        return PixelType.Gray8;
      }
    }

    /// <summary>
    /// Gets the first sub block that contains pixel data and matches this accessor's bounds.
    /// </summary>
    public ImageSubBlock FirstPixelSubBlock
    {
      get
      {
        // The cached block is looked up again once it has been disposed; without this check the
        // metadata getters would read a dead block.
        if ((this.firstPixelSubBlock == null) || this.firstPixelSubBlock.IsDisposed)
        {
          // Prefer a full-resolution block with pixels: scale within 0.95 to 1.05 accepts rounding
          // noise, so a scale of 1.02 counts as original while a pyramid level of 0.5 does not.
          this.firstPixelSubBlock = this.GetAllSubBlocks().GetFirstMatch(this.localBounds, t => t.HasPixels && t.Scale < 1.05 && t.Scale > 0.95);

          if (this.firstPixelSubBlock == null)
          {
            // Fallback takes any matching block, even one without pixels or at a reduced scale, so
            // Scale and PixelType may then report a pyramid level.
            this.firstPixelSubBlock = this.GetAllSubBlocks().GetFirstMatch(this.localBounds, null);
          }
        }
        return this.firstPixelSubBlock;
      }
    }

    public SubsetBounds Bounds
    {
      [return: NotNull]
      get
      {
        if (this.localBounds == null)
        {
          // A missing bounds is replaced with an empty one so that the getter never returns null.
          this.localBounds = new SubsetBounds();
        }
        return this.localBounds;
      }
      internal set
      {
        this.localBounds = value;
      }
    }

    long IMakeSpace.PhysicalMemoryUsageBytes
    {
      get
      {
        return this.GetSubBlocks().AggregateMakeSpace().PhysicalMemoryUsageBytes;
      }
    }

    private bool AllowPrivateSubblockDisposal { get; set; }

    #endregion

    #region Factory Methods

    public static ImageAccessor CreateStandaloneInstance(SubsetBounds bounds, PixelType pixelType)
    {
      var accessor = new ImageAccessor(bounds);
      accessor.privateSubBlocks = new ImageSubBlockCollection();

      var accessors = new ImageAccessorCollection();
      var dimensions = bounds.GetContainedDimensions(false);
      // Splits the bounds down to single planes and allocates one empty sub block per plane with
      // the requested pixel type.
      accessor.AddImageAccessors(accessors, bounds, dimensions, 0, null);

      foreach (var subAccessor in accessors)
      {
        var subBlock = new ImageSubBlock();
        subBlock.Initialize(pixelType, subAccessor.Bounds);

        accessor.privateSubBlocks.Add(subBlock);
      }

      // Only standalone instances own their blocks, so only they dispose them in Dispose.
      accessor.AllowPrivateSubblockDisposal = true;
      return accessor;
    }

    public static ImageAccessor CreateStandaloneInstance(ImageAccessor reference)
    {
      return CreateStandaloneInstance(reference, reference.PixelType);
    }

    public static ImageAccessor CreateStandaloneInstance(ImageAccessor reference, PixelType pixelType)
    {
      // With an M dimension the tile layout of the reference is copied, one empty block per
      // original (non-pyramid) block, so tile bounds are kept rather than flattened into planes.
      if (reference.Bounds.Contains(ImageDimension.M))
      {
        var pixelBlocks = new ImageSubBlockCollection();
        foreach (var block in reference.GetSubBlocks())
        {
          if (block.PyramidType == PyramidType.None)
          {
            var clone = new ImageSubBlock();
            clone.Initialize(pixelType, block.Bounds);
            pixelBlocks.Add(clone);
          }
        }
        var accessor = new ImageAccessor(pixelBlocks, reference.Bounds);
        accessor.AllowPrivateSubblockDisposal = true;
        return accessor;
      }
      else
      {
        return CreateStandaloneInstance(reference.Bounds, pixelType);
      }
    }

    #endregion

    #region IDisposable interface

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // Private sub blocks are disposed only when this instance created them (the standalone
      // factories); blocks that were handed in belong to someone else and are only dropped.
      if ((this.privateSubBlocks != null) && this.AllowPrivateSubblockDisposal)
      {
        this.privateSubBlocks.DisposeAll();
      }

      // The reference is cleared either way, so later calls fall back to the container's sub
      // blocks.
      this.privateSubBlocks = null;
      this.DisposeMetadata();
    }

    /// <summary>
    /// Invalidates decoded data for subblocks
    /// </summary>
    public void InvalidateDecodedData(object newDecoderData)
    {
      ImageSubBlockCollection currentCollection = this.GetSubBlocks();

      if (currentCollection != null)
      {
        foreach (var subBlock in currentCollection)
        {
          subBlock.InvalidateDecodedData(newDecoderData);
        }
      }
    }

    public object ReadPixel(SubsetBounds bounds)
    {
      // The bounds are cloned before X and Y are narrowed to one pixel, so the caller's bounds
      // stay unchanged.
      bounds = bounds.Clone();
      bounds.SizeX = 1;
      bounds.SizeY = 1;

      // Scale 1 with an eps of 0.1 accepts blocks from scale 0.9 to 1.1.
      ImageSubBlockCollection subBlocks = this.GetSubBlocks(bounds, 1, 0.1);
      if (subBlocks != null && subBlocks.Count > 0)
      {
        // Return the highest resolution subBlock possible
        return subBlocks[subBlocks.Count - 1].ReadPixel(bounds);
      }

      // "-" is returned as a display placeholder when no block covers the pixel.
      return "-";
    }

    #endregion

    public ImageAccessor CreateAccessor(SubsetBounds bounds)
    {
      bounds = SubsetBounds.GetEffectiveBounds(this.localBounds, bounds, BoundsOrigin.Absolute);
      var accessor = new ImageAccessor(bounds);
      accessor.SetContainerImageReference(this.container);

      if (this.privateSubBlocks != null)
      {
        // Child accessors share the parent's private blocks, so disposing an owning parent also
        // invalidates its children.
        accessor.privateSubBlocks = this.privateSubBlocks;
      }
      return accessor;
    }

    public override string ToString()
    {
      return this.GetHashCode().ToString() + ": " + this.localBounds.ToString();
    }

    public ImageAccessorCollection Split(params ImageDimension[] dimensions)
    {
      // The bounds are resolved against themselves, which yields an absolute copy of the local
      // bounds.
      var bounds = SubsetBounds.GetEffectiveBounds(this.localBounds, this.localBounds, BoundsOrigin.Absolute);

      var allDimensions = this.Bounds.GetContainedDimensions(false);
      var reducedDimension = new List<ImageDimension>();
      foreach (var dimension in allDimensions)
      {
        // The dimensions that were passed in are kept whole; every other contained dimension is
        // split into single indices.
        if (!dimensions.Contains(dimension))
        {
          reducedDimension.Add(dimension);
        }
      }

      var imageAccessors = new ImageAccessorCollection();
      this.AddImageAccessors(imageAccessors, bounds, reducedDimension.ToArray(), 0, null, null, true);
      return imageAccessors;
    }

    public ImageAccessorCollection Split2d()
    {
      return this.Split2d(this.localBounds);
    }
    public ImageAccessorCollection Split2d(SubsetBounds bounds)
    {
      return this.Split2d(bounds, null);
    }

    public ImageAccessorCollection Split2d(SubsetBounds bounds, ImageDimension[] dimensions)
    {
      bounds = SubsetBounds.GetEffectiveBounds(this.localBounds, bounds, BoundsOrigin.Absolute);

      var imageAccessors = new ImageAccessorCollection();
      if (dimensions == null)
      {
        dimensions = bounds.GetContainedDimensions(false);
      }
      this.AddImageAccessors(imageAccessors, bounds, dimensions, 0, null);

      return imageAccessors;
    }

    public ImageAccessorCollection Split2dBySubBlocks()
    {
      return this.Split2dBySubBlocks(this.localBounds, 1, 0.1);
    }

    public ImageAccessorCollection Split2dBySubBlocks(SubsetBounds bounds)
    {
      // The default eps differs between the overloads: 0.1 without bounds and 0.01 with bounds.
      return this.Split2dBySubBlocks(bounds, 1, 0.01);
    }

    public ImageAccessorCollection Split2dBySubBlocks(SubsetBounds bounds, double scale, double eps)
    {
      if (bounds == null)
      {
        bounds = this.localBounds;
      }

      var splitResult = this.Split2d(bounds);

      var allSubBlocks = new ImageSubBlockCollection
      {
        splitResult.SelectMany(item => item.GetSubBlocks(bounds, scale, eps)).Distinct()
      };

      var result = new ImageAccessorCollection();
      foreach (var subBlock in allSubBlocks)
      {
        var subBlockCollection = new ImageSubBlockCollection { subBlock };
        var subsetBounds = subBlock.Bounds.Clone();
        if (bounds != null)
        {
          subsetBounds.Intersect(bounds);
        }
        else if (this.localBounds != null)
        {
          subsetBounds.Intersect(this.localBounds);
        }

        // Skip empty intersections.
        if (subsetBounds.Any(range => range.Size == 0))
        {
          continue;
        }

        var accessor = new ImageAccessor(subBlockCollection, subsetBounds);

        // Blocks that hold more than X and Y are split again, so every result is a 2D plane.
        if (subBlock.Bounds.Dimensionality > 2)
        {
          var subBlockSplit = accessor.Split2d(subBlock.Bounds);
          foreach (var subSplit in subBlockSplit)
          {
            // The split copies need the container set by hand, because Split2d on the block-based
            // accessor takes the container of that accessor, which is null here.
            subSplit.container = this.container;
            result.Add(subSplit);
          }
        }
        else
        {
          accessor.container = this.container;
          result.Add(accessor);
        }
      }
      return result;
    }

    public ImageAccessorCollection Split2dTiles(SubsetBounds bounds, ImageSubsetSplitMode splitMode, Primitives.Image2dTileMode tileMode, int tileSize)
    {
      if (bounds == null)
      {
        bounds = this.localBounds;
      }

      var splitResult = splitMode == ImageSubsetSplitMode.Split2d ?
        this.Split2d(bounds) : this.Split2dBySubBlocks(bounds);

      var result = new ImageAccessorCollection();
      foreach (var splitAccessor in splitResult)
      {
        // Tiles are laid out in the X/Y rectangle of each plane; every tile keeps all other
        // dimensions of that plane.
        var tileCollection = new Primitives.Image2dTileCollection(tileMode, 
          splitAccessor.Bounds.StartX, splitAccessor.Bounds.StartY, 
          splitAccessor.Bounds.SizeX, splitAccessor.Bounds.SizeY, tileSize);

        foreach (var tile in tileCollection)
        {
          var sb = splitAccessor.Bounds.Clone();
          sb.StartX = tile.Rect.X;
          sb.StartY = tile.Rect.Y;
          sb.SizeX = tile.Rect.Width;
          sb.SizeY = tile.Rect.Height;

          var newAccessor = splitAccessor.CreateAccessor(sb);
          result.Add(newAccessor);
        }
      }
      return result;
    }

    /// <param name="clusterDimensions"> defines for which ImageDimensions loop creation shall be skipped.</param>
    public void AddImageAccessors(ImageAccessorCollection imageAccessors, SubsetBounds bounds, ImageDimension[] dimensions, int startDimensionIndex, 
      ImageDimension[] clusterDimensions)
    {
      this.AddImageAccessors(imageAccessors, bounds, dimensions, startDimensionIndex, clusterDimensions, null, true);
    }

    public delegate bool CheckIfIndexValid(ImageDimension dimension, int index);

    /// <summary>
    /// Builds the accessors recursively, one dimension per level: every index of the current
    /// dimension's range gets its own copy of the bounds with size 1 there. Dimensions 3 long, 2
    /// long and 1 long give 3 × 2 × 1 = 6 accessors.
    /// </summary>
    public void AddImageAccessors(ImageAccessorCollection imageAccessors, SubsetBounds bounds, ImageDimension[] dimensions, int startDimensionIndex, 
      ImageDimension[] clusterDimensions, CheckIfIndexValid validate, bool assignPrivateSubblocks)
    {
      if (dimensions == null)
      {
        dimensions = bounds.GetContainedDimensions(false);
      }

      // Past the last dimension the bounds are fully split, so one leaf accessor is created.
      if (startDimensionIndex >= dimensions.Length)
      {
        var newAccessor = new ImageAccessor(bounds);
        newAccessor.container = this.container;
        if (assignPrivateSubblocks)
        {
          newAccessor.privateSubBlocks = this.privateSubBlocks;
        }
        imageAccessors.Add(newAccessor);
      }
      else
      {
        var dimension = dimensions[startDimensionIndex];
        var range = bounds.GetRange(dimensions[startDimensionIndex]);

        // A dimension that the bounds do not contain (null range) is passed over just like a
        // cluster dimension.
        bool isSkip = range == null;

        if (!isSkip && clusterDimensions != null)
        {
          for (int i = 0; i < clusterDimensions.Length; i++)
          {
            if (clusterDimensions[i] == dimension)
            {
              isSkip = true;
              break;
            }
          }
        }

        if (isSkip)
        {
          // skip loop creation for this dimension.
          // call next loop dimension
          this.AddImageAccessors(imageAccessors, bounds, dimensions, startDimensionIndex + 1, clusterDimensions);
        }
        else
        {

          for (int i = range.Start; i < range.Start + range.Size; i++)
          {
            if ((validate == null) || validate(range.Dimension, i))
            {
                var b2 = bounds.Clone();
                b2.SetStart(range.Dimension, i);
                b2.SetSize(range.Dimension, 1);
                // Recursion passes true for assignPrivateSubblocks, so the false value only
                // affects leaves at the top level.
                this.AddImageAccessors(imageAccessors, b2, dimensions, startDimensionIndex + 1, clusterDimensions, validate, true);
            }
          }

        }
      }
    }

    public ImageAccessorCollection Split3d(ImageDimension imageDimension)
    {
      return this.Split3d(imageDimension, this.localBounds);
    }

    public ImageAccessorCollection Split3d(ImageDimension imageDimension, SubsetBounds bounds)
    {
      return this.Split3d(imageDimension, bounds, null, false);
    }

    public ImageAccessorCollection Split3d(ImageDimension imageDimension, SubsetBounds bounds, ImageDimension[] referenceDimensions, bool includeM)
    {
      bounds = SubsetBounds.GetEffectiveBounds(this.localBounds, bounds, BoundsOrigin.Absolute);

      var imageAccessors = new ImageAccessorCollection();
      var dimensions = referenceDimensions;
      if (dimensions == null)
      {
        dimensions = bounds.GetContainedDimensions(false, includeM);
      }

      // Only these dimensions are kept whole as the third dimension; for any other value (for
      // example M or S) no dimension is clustered and the result is all 2D planes.
      ImageDimension[] clusterDimension = null;
      switch (imageDimension)
      {
        case ImageDimension.C:
        case ImageDimension.H:
        case ImageDimension.I:
        case ImageDimension.R:
        case ImageDimension.T:
        case ImageDimension.V:
        case ImageDimension.Z:
          clusterDimension = new ImageDimension[] { imageDimension };
          break;
      }

      this.AddImageAccessors(imageAccessors, bounds, dimensions, 0, clusterDimension, null, true);

      return imageAccessors;
    }

    public ImageAccessorCollection Split3dBySubBlocks(ImageDimension imageDimension)
    {
      return this.Split3dBySubBlocks(imageDimension, this.Bounds, 1, 0.01);
    }

    public ImageAccessorCollection Split3dBySubBlocks(ImageDimension imageDimension, SubsetBounds bounds)
    {
      return this.Split3dBySubBlocks(imageDimension, bounds, 1, 0.01);
    }

    public ImageAccessorCollection Split3dBySubBlocks(ImageDimension imageDimension, SubsetBounds bounds, double scale, double eps)
    {
      // Unlike Split3d, M is included in the dimensions here, so tiles are split apart.
      var result = this.Split3d(imageDimension, bounds, null, true);

      // This result is not used further; each accessor below runs its own sub block query.
      var subBlocks = this.GetSubBlocks(bounds, scale, eps);

      // The loop runs backwards so that RemoveAt does not shift the entries still to be visited.
      for (int i = result.Count - 1; i >= 0; i--)
      {
        var accessor = result[i];
        var originalSubBlocks = new ImageSubBlockCollection { accessor.GetSubBlocks().Where(s => s.PyramidType == PyramidType.None) };

        bool hasOriginalSubBlocks = originalSubBlocks.Any();

        if (!hasOriginalSubBlocks)
        {
          // Slices that have no original block, only pyramid blocks, are dropped.
          result.RemoveAt(i);
        }
        else
        {
          // Fix bounds to minimum available subblocks

          SubsetBounds newSubBlockBounds = originalSubBlocks.GetBounds();
          // The accessor bounds are set to the union of its original blocks, which may be wider or
          // narrower than the split slice.
          accessor.localBounds = newSubBlockBounds;
        }
      }

      return result;
    }

    public ImageAccessor GetCenterImageAccessor()
    {
      return this.GetCenterImageAccessor(null, new ImageDimension[] { ImageDimension.M, ImageDimension.S });
    }
    public ImageAccessor GetCenterImageAccessor(SubsetBounds bounds, ImageDimension[] clusterDimensions)
    {
      if (bounds == null)
      {
        bounds = this.localBounds;
      }

      ImageAccessor centerAccessor;
      // A bounds that is already plain X/Y needs no centring.
      if ((bounds.Dimensionality == 2) && bounds.Contains(ImageDimension.X) && bounds.Contains(ImageDimension.Y))
      {
        if (this.localBounds.Dimensionality == 2)
        {
          // Shortcut: Already 2d.
          return this;
        }

        centerAccessor = this.CreateAccessor(bounds);
      }
      else
      {
        var newBounds = bounds.Clone();
        foreach (var dimensionRange in bounds)
        {
          if ((dimensionRange != null) &&
            (dimensionRange.Dimension != ImageDimension.X) &&
            (dimensionRange.Dimension != ImageDimension.Y) &&
            (dimensionRange.Size > 1))
          {
            bool skipDimension = false;

            if (clusterDimensions != null)
            {
              for (int i = 0; i < clusterDimensions.Length; i++)
              {
                if (clusterDimensions[i] == dimensionRange.Dimension)
                {
                  skipDimension = true;
                  break;
                }
              }
            }

            if (!skipDimension)
            {
              // A non-cluster dimension is reduced to its middle index: start 0, size 5 gives 0 +
              // 5 / 2 = 2; size 4 gives 2 (integer division).
              newBounds.SetStart(dimensionRange.Dimension, dimensionRange.Start + (dimensionRange.Size / 2));
              newBounds.SetSize(dimensionRange.Dimension, 1);
            }

            // Fix for 3222619: Attempts to view multi-scene timelapse are intercepted with error message
            // There is a side-effect with loaded ZVI files containing tiles. Our image container is supposed to provide
            // a dummy original sub-block. This is checked by the viewer model to decide if the document should be provided
            // to the viewer. Unfortunately, shortening M to 1 in the image accessor branched from this center accessor
            // pushes that start to a position where no subblock can be found anymore.
            // As each and every tile has its own dummy original sub-block, we are safe anywhere we position our image
            // accessor ranges along the tiles.
            if (dimensionRange.Dimension == ImageDimension.B)
            {
              newBounds.SetStart(dimensionRange.Dimension, dimensionRange.Start);
            }

            if (dimensionRange.Dimension == ImageDimension.T)
            {
              newBounds.SetStart(dimensionRange.Dimension, dimensionRange.Start);
            }

            if (dimensionRange.Dimension == ImageDimension.H)
            {
              newBounds.SetStart(dimensionRange.Dimension, dimensionRange.Start);
            }
          }
        }

        centerAccessor = this.CreateAccessor(newBounds);
      }

      return centerAccessor;
    }

    /// <summary>
    /// Gets the size of the data in image data pixels. Larger multi-dimensional images may easily
    /// use up 64bit integer range.
    /// </summary>
    /// <returns></returns>
    public long GetDataSizeInPixels()
    {
      return this.GetDataSizeInPixels(null);
    }

    /// <summary>
    /// Gets the size of the data in image data pixels. Larger multi-dimensional images may easily
    /// use up 64bit integer range.
    /// </summary>
    /// <param name="bounds"></param>
    /// <returns></returns>
    public long GetDataSizeInPixels(SubsetBounds bounds)
    {
      // Note: That's easier than it looks.
      // The stage tile positions have no physical size and thus we are neglecting those dimensions.
      // That said, the split down to a center accessor is the simplest way to get an exact size without going into
      // subblock metadata.

      var accessor = this.GetCenterImageAccessor(bounds, new ImageDimension[] { ImageDimension.M, ImageDimension.S });
      // Only one centre plane is counted; M and S are kept whole as cluster dimensions, while
      // every other non-X/Y dimension is reduced to one index, so Z and T stacks are not
      // multiplied in.
      var size = accessor.Bounds.GetTotalSize();
      return size;
    }
    /// <summary>
    /// Gets the size of the data in bytes. Larger multi-dimensional images may easily
    /// use up 64bit integer range.
    /// </summary>
    /// <returns></returns>
    public long GetDataSizeInBytes()
    {
      return this.GetDataSizeInBytes(null);
    }

    /// <summary>
    /// Gets the size of the data in bytes. Larger multi-dimensional images may easily
    /// use up 64bit integer range.
    /// </summary>
    /// <param name="bounds"></param>
    /// <returns></returns>
    public long GetDataSizeInBytes(SubsetBounds bounds)
    {
      var size = this.GetDataSizeInPixels(bounds);
      // Bytes come from pixels times the bytes per pixel of this accessor's PixelType, regardless
      // of the actual pixel type of each block.
      return size * PixelHelper.GetBytesPerPixel(this.PixelType);
    }

    public unsafe void Fill(float value)
    {
      // SizeX × SizeY is an int product, so it can overflow before the 4e7 check for very large
      // planes.
      var totalCount = this.localBounds.SizeX * localBounds.SizeY;
      // Stacks, and planes above 40 million pixels, are filled block by block so that no managed
      // array of that size is needed.
      if ((this.localBounds.Dimensionality > 2) || (totalCount > 4e7))
      {
        foreach (var subBlock in this.GetSubBlocks())
        {
          subBlock.Fill(value);
        }
      }
      else
      {
        var pixels = new Gray32FloatPixel[totalCount];
        fixed (Gray32FloatPixel* ptr = pixels)
        {
          // The byte count is 4 per Gray32Float pixel.
          PixelConverter.Fill((IntPtr)ptr, pixels.Length * 4, PixelType.Gray32Float, value);
        }
        this.CopyPixelsFromArray(pixels, PixelType.Gray32Float);
      }
    }
    public unsafe void Fill(float red, float green, float blue)
    {
      var totalCount = this.localBounds.SizeX * localBounds.SizeY;
      if ((this.localBounds.Dimensionality > 2) || (totalCount > 4e7))
      {
        foreach (var subBlock in this.GetSubBlocks())
        {
          subBlock.Fill(red, green, blue);
        }
      }
      else
      {
        var pixels = new Bgr96FloatPixel[totalCount];
        fixed (Bgr96FloatPixel* ptr = pixels)
        {
          // The byte count is 12 per Bgr96Float pixel (three 4-byte floats).
          PixelConverter.Fill((IntPtr)ptr, pixels.Length * 12, PixelType.Bgr96Float, red, green, blue);
        }
        this.CopyPixelsFromArray(pixels, PixelType.Bgr96Float);
      }
    }

    #region GetSubBlocks

    /// <summary>
    /// Gets a value with of an image's context bounds.
    /// </summary>
    public SubsetBounds GetBounds()
    {
      return this.Bounds.Clone();
    }

    public ImageSubBlockCollection GetSubBlocksCoveringBounds(SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match)
    {
      return this.InternalGetSubBlocksCoveringBounds(bounds, scale, match, false);
    }

    public ImageSubBlockCollection GetSubBlocksCoveringBounds(SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match, bool includeLowerScales)
    {
      return this.InternalGetSubBlocksCoveringBounds(bounds, scale, match, includeLowerScales);
    }

    public ImageSubBlockCollection GetSubBlocks()
    {
      return this.InternalGetSubBlocks(this.localBounds, double.NaN, double.NaN);
    }

    public ImageSubBlockCollection GetSubBlocks(SubsetBounds bounds)
    {
      return this.InternalGetSubBlocks(bounds, double.NaN, double.NaN);
    }

    public ImageSubBlockCollection GetSubBlocks(SubsetBounds bounds, double scale, double eps)
    {
      return this.InternalGetSubBlocks(bounds, scale, eps);
    }

    public ImageSubBlockCollection GetEffectiveCenterSubBlocks(ref SubsetBounds bounds, BoundsOrigin origin, double scale)
    {
      return this.InternalGetEffectiveCenterSubBlocks(ref bounds, origin, scale, false);
    }

    internal ImageSubBlockCollection InternalGetEffectiveCenterSubBlocks(ref SubsetBounds bounds, BoundsOrigin origin, double scale, bool includeLowerScales)
    {
      bounds = SubsetBounds.GetEffectiveBounds(this.localBounds, bounds, origin);
      var centerAccessor = this.GetCenterImageAccessor(bounds, new ImageDimension[] { ImageDimension.M, ImageDimension.S });

      // Covered region is local bounds ∩ requested bounds ∩ centre-plane bounds, so only one plane
      // per non-cluster dimension is read.
      var coveredBounds = this.localBounds.Clone();
      coveredBounds.Intersect(bounds);
      coveredBounds.Intersect(centerAccessor.Bounds);

      // Only blocks that carry pixels are used for copying.
      var subBlocks = centerAccessor.InternalGetSubBlocksCoveringBounds(coveredBounds, scale, t => t.HasPixels, includeLowerScales);
      return GetSortedCollection(subBlocks);
    }

    internal ImageSubBlockCollection InternalGetSubBlocksCoveringBounds(SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match, bool includeLowerScales)
    {
      var allSubBlocks = this.GetAllSubBlocks();
      if (allSubBlocks != null)
      {
        return allSubBlocks.InternalGetSubsetCoveringBounds(bounds, scale, match, includeLowerScales);
      }

      return new ImageSubBlockCollection();
    }

    private static ImageSubBlockCollection GetSortedCollection(ImageSubBlockCollection subBlocks)
    {
      if (subBlocks.Count < 2)
      {
        return subBlocks;
      }

      // Blocks are sorted by scene, then ascending scale, then tile, so that within a scene the
      // higher resolutions are copied last and end up on top.
      var sorted = subBlocks.OrderBy(b => b.Bounds.StartS).ThenBy(b => b.Scale).ThenBy(b => b.Bounds.StartM);
      return new ImageSubBlockCollection { sorted };
    }

    private ImageSubBlockCollection InternalGetSubBlocks(SubsetBounds bounds, double scale, double eps)
    {
      var allSubBlocks = this.GetAllSubBlocks();
      if ((allSubBlocks == null) || (allSubBlocks.Count == 0))
      {
        return new ImageSubBlockCollection();
      }

      // When no scale is given (NaN), blocks of all scales are returned.
      var result = allSubBlocks;
      var targetBounds = new SubsetBounds();
      // The target starts from the local bounds and is then intersected, so a wider request never
      // reaches outside this accessor.
      targetBounds.Union(this.localBounds);

      if (bounds != null)
      {
        targetBounds.Intersect(bounds);
      }

      if (!double.IsNaN(scale))
      {
        result = result.GetSubset(targetBounds, scale, eps);
      }
      else
      {
        result = result.GetSubset(targetBounds);
      }

      return result;
    }

    #endregion

    #region MakeSpace methods

    public long MakeSpace(int level)
    {
      var free = MemoryInfo.CurrentAvailablePhysicalMemory;
      var blocks = this.GetSubBlocks();
      foreach (var sub in blocks)
      {
        sub.MakeSpace(level);
      }
      // The value returned is the observed drop in free physical memory, which other processes can
      // also change; it may be negative.
      return (free - MemoryInfo.CurrentAvailablePhysicalMemory);
    }

    long? IMakeSpace.MakeSpace(int level)
    {
      return this.GetSubBlocks().AggregateMakeSpace().MakeSpace(level);
    }

    public void BeginImageDataAccess()
    {
      foreach (var subBlock in this.GetSubBlocks())
      {
        subBlock.BeginImageDataAccess();
      }
    }

    public void SetContainerImageReference(IImageContainer container)
    {
      this.container = container;
    }

    public ImageSubBlockCollection GetAllSubBlocks()
    {
      // Private blocks take precedence over the container's, so an accessor with both never reads
      // the container's blocks.
      if (this.privateSubBlocks != null)
      {
        return this.privateSubBlocks;
      }

      var containerReference = this.Container;
      if (containerReference != null)
      {
        return containerReference.SubBlocks;
      }
      else
      {
        return new ImageSubBlockCollection();
      }
    }
    #endregion

    #region operators

    public static ImageAccessor operator +(ImageAccessor a, ImageAccessor b)
    {
      return Arithmetic(Operation.Addition, a, b) as ImageAccessor;
    }

    public static ImageAccessor operator +(ImageAccessor a, double b)
    {
      // The scalar always goes first in the inputs, so a + 5 and 5 + a build the same call.
      return Arithmetic(Operation.Addition, b, a) as ImageAccessor;
    }

    public static ImageAccessor operator +(double a, ImageAccessor b)
    {
      return Arithmetic(Operation.Addition, a, b) as ImageAccessor;
    }

    public static ImageAccessor operator -(ImageAccessor a, ImageAccessor b)
    {
      return Arithmetic(Operation.Subtraction, a, b) as ImageAccessor;
    }

    public static ImageAccessor operator -(ImageAccessor a, double b)
    {
      // a - b with a scalar b is sent as an addition of -b, so only the accessor-minus-scalar case
      // needs no subtraction support.
      return Arithmetic(Operation.Addition, -b, a) as ImageAccessor;
    }

    public static ImageAccessor operator -(double a, ImageAccessor b)
    {
      // The scalar comes first here, so this means scalar minus image, which is not the same as
      // the accessor-minus-scalar operator.
      return Arithmetic(Operation.Subtraction, a, b) as ImageAccessor;
    }

    public static ImageAccessor operator *(ImageAccessor a, ImageAccessor b)
    {
      return Arithmetic(Operation.Multiplication, a, b) as ImageAccessor;
    }

    public static ImageAccessor operator *(ImageAccessor a, double b)
    {
      return Arithmetic(Operation.Multiplication, b, a) as ImageAccessor;
    }

    public static ImageAccessor operator *(double a, ImageAccessor b)
    {
      return Arithmetic(Operation.Multiplication, a, b) as ImageAccessor;
    }

    public static ImageAccessor operator /(ImageAccessor a, ImageAccessor b)
    {
      return Arithmetic(Operation.Division, a, b) as ImageAccessor;
    }

    public static ImageAccessor operator /(ImageAccessor a, double b)
    {
      // a / b with a scalar b is sent as multiplication by 1 / b; b = 0 gives infinity rather than
      // an exception.
      return Arithmetic(Operation.Multiplication, 1 / b, a) as ImageAccessor;
    }

    public static ImageAccessor operator /(double a, ImageAccessor b)
    {
      // The scalar comes first here, so this means scalar divided by image.
      return Arithmetic(Operation.Division, a, b) as ImageAccessor;
    }


    // Invokes the ScalarArithmetic processing from within a valid processing installation. This prevents
    // a static reference to Processing.
    private static object Arithmetic(Operation operation, params object[] inputs)
    {
      // The operand 0.0 is passed when the caller has no separate scalar.
      return Arithmetic(operation, 0.0, inputs);
    }

    // Invokes the ScalarArithmetic processing from within a valid processing installation. This prevents
    // a static reference to Processing.
    private static object Arithmetic(Operation operation, double operand, params object[] inputs)
    {
      // The processing assembly is loaded by name at run time and ScalarArithmetic.Execute is
      // invoked by reflection, so renaming that type or method breaks every operator without a
      // compile error.
      return Assembly.Load("Zenlelio.Micro.Processing").GetType("Zenlelio.Micro.Processing.ScalarArithmetic").InvokeMember("Execute",
        BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static,
        null, null, new object[] { operation, operand, inputs }, CultureInfo.InvariantCulture);
    }
    #endregion

    /// <summary>
    /// Creates visual rectangle from image accessor.
    /// </summary>
    /// <param name="bounds"></param>
    /// <param name="displaySetting"></param>
    /// <param name="scale"></param>
    /// <returns></returns>
    public FrameworkElement GetVisual(SubsetBounds bounds, DisplaySetting displaySetting, double scale)
    {
      Image image = null;
      // Dispatch the whole thing
      DispatchedAction.Invoke((() =>
      {
        var source = this.GetBitmapSource(bounds, displaySetting, scale);
        image = new Image();
        image.Source = source;
      }));

      return image;
    }

    public ImageBrush GetBrush(SubsetBounds bounds, DisplaySetting displaySetting, double scale)
    {
      ImageBrush brush = null;

      // Dispatch the whole thing
      DispatchedAction.Invoke((() =>
      {
        var source = this.GetBitmapSource(bounds, displaySetting, scale);
        brush = new ImageBrush { ImageSource = source };
      }));

      return brush;
    }

    public BitmapSource GetThumbnail(int size, DisplaySetting displaySetting)
    {
      return this.InternalGetThumbnail(size, displaySetting, false, null, System.Threading.CancellationToken.None);
    }

    public BitmapSource GetThumbnail(int size, DisplaySetting displaySetting, System.Threading.CancellationToken cancellationToken)
    {
      return this.InternalGetThumbnail(size, displaySetting, false, null, cancellationToken);
    }

    public BitmapSource GetOrUpdateWriteableThumbnail(int size, DisplaySetting displaySetting, WriteableBitmap writeableBitmap, System.Threading.CancellationToken cancellationToken)
    {
      return this.InternalGetThumbnail(size, displaySetting, true, writeableBitmap, cancellationToken);
    }

    public BitmapSource GetBitmapSource()
    {
      return this.InternalGetBitmapSource(null, null, 1, System.Threading.CancellationToken.None);
    }

    public BitmapSource GetBitmapSource(DisplaySetting displaySetting, double scale)
    {
      return this.InternalGetBitmapSource(null, displaySetting, scale, System.Threading.CancellationToken.None);
    }

    public BitmapSource GetBitmapSource(SubsetBounds bounds, DisplaySetting displaySetting, double scale)
    {
      return this.InternalGetBitmapSource(bounds, displaySetting, scale, System.Threading.CancellationToken.None);
    }

    public BitmapSource GetBitmapSource(SubsetBounds bounds, DisplaySetting displaySetting, double scale, System.Threading.CancellationToken cancellationToken)
    {
      return this.InternalGetBitmapSource(bounds, displaySetting, scale, cancellationToken);
    }


    public WriteableBitmap GetOrUpdateWriteableBitmap(SubsetBounds bounds, DisplaySetting displaySetting, double scale, WriteableBitmap writeableBitmap, System.Threading.CancellationToken cancellationToken)
    {
      return this.InternalGetOrUpdateWriteableBitmap(bounds, displaySetting, scale, writeableBitmap, cancellationToken);
    }

    public WriteableBitmap GetOrUpdateWriteableBitmap(DisplaySetting displaySetting, double scale, WriteableBitmap writeableBitmap, System.Threading.CancellationToken cancellationToken)
    {
      return this.InternalGetOrUpdateWriteableBitmap(null, displaySetting, scale, writeableBitmap, cancellationToken);
    }

    #region Display related methods

    BitmapSource InternalGetThumbnail(int size, DisplaySetting displaySetting, bool forceUnfrozenWriteableBitmmap, WriteableBitmap writeableBitmap, System.Threading.CancellationToken cancellationToken)
    {
      // We return without displaying anything in case of a missing
      // accessor or a missing image.
      BitmapSource renderBitmap = null;

      // Clone display settings
      var displaySettingCopy = displaySetting.Clone();

      // Fix for 3222687: Notes and tiles overlap in a ZVI document Original Snapshot view 
      // The image accessor is repositioned around the center tile while keeping all
      // channels, tiles and scenes.
      ImageDimension[] clusterDimensions = new[] { ImageDimension.C, ImageDimension.M, ImageDimension.S };
      var imageAccessor = this.GetCenterImageAccessor(null, clusterDimensions);

      var imageSubBlocks = imageAccessor.GetSubBlocks();

      if (imageSubBlocks.Count == 0)
      {
        // The clustering above may yield no original sub blocks (e.g. for some tiny ZVI files created by OMERO)
        // as there is only one sub block starting at S0 as well as Z0, C0 but with dimB instead of dimS. This isn't quite supported by
        // the current accessor design. Let's take all sub blocks (the one and only) instead of applying the snapshot clustering.

        imageSubBlocks = this.GetSubBlocks();
        // This case arises when the clustered centre accessor finds no blocks.
        if (imageSubBlocks?.Count > 0)
        {
          var b = imageSubBlocks[0].Bounds.Clone();
          if (b != null)
          {
            // C info may be missing in these files; let's replicate the accessor bounds for C
            b.StartC = this.Bounds.StartC;
            b.SizeC = this.Bounds.SizeC;
          }
          imageAccessor = this.CreateAccessor(b);
        }
      }

      // Sub blocks may reside on the dimension B only. For these, the channels
      // present in the sub blocks are selected explicitly.
      if (imageAccessor.Bounds.IsMultiBlock || (imageAccessor.Bounds.ValidB && imageAccessor.Bounds.StartB != 0))
      {
        if (imageSubBlocks != null && imageSubBlocks.Count > 0)
        {
          var fBlocks = new List<ImageSubBlock>();
          fBlocks.AddRange(imageSubBlocks);

          var var = fBlocks.GroupBy(block => block.Bounds.StartC, (key, group) => key);

          //uncheck all channels
          foreach (ChannelSetting chnl in displaySettingCopy.Channels)
          {
            chnl.IsSelected = false;
            chnl.IsAvailable = false;
          }

          foreach (int startC in var)
          {
            // StartC is used directly as an index into the channel list and throws when a block
            // has a channel index past the list.
            var channelSetting1 = displaySettingCopy.Channels[startC];
            var accessor1 = imageAccessor;

            channelSetting1.SetCurrentImageAccessor(accessor1);
            displaySettingCopy.Channels[startC].IsSelected = true;
            displaySettingCopy.Channels[startC].IsAvailable = true;
            channelSetting1.SetMinMax();
          }
        }
      }

      // The thumbnail area is the union of the found blocks, not the accessor bounds.
      var subsetBounds = imageSubBlocks.Bounds.Clone();

      // Documents with a subtype are rendered by a viewer plugin; the plugin is created once and
      // cached in this instance.
      if (this.Container != null && !string.IsNullOrEmpty(this.Container.Metadata.Information.Document.SubType))
      {
        if (this.viewerPlugin == null)
        {
          this.viewerPlugin = ViewerPluginFactory.CreateImageViewerPlugin(imageAccessor.Container as ImageDocument);
        }

        if (this.viewerPlugin != null)
        {
          renderBitmap = this.viewerPlugin.GetThumbnail(imageAccessor, size, displaySettingCopy) as BitmapSource;
        }
      }

      // The generic path is taken when there is no plugin or the plugin returns no bitmap.
      if (renderBitmap == null)
      {
        if ((imageAccessor.ContainerDocument == null) || !imageAccessor.ContainerDocument.HasImagePyramid())
        {
          // In case we have no pyramid sub block, limit the area to 100.000 x 100.000 pixels
          // to limit the number of individual accesses to the image data.
          subsetBounds.SizeX = Math.Min(100000, subsetBounds.SizeX);
          subsetBounds.SizeY = Math.Min(100000, subsetBounds.SizeY);
        }

        // Fits the longer side to size without upscaling: size 256 on 1024 × 512 gives min(0.25,
        // 0.5) = 0.25; a 100 × 100 image gives 1.0. Sizes below 1 are treated as 1.
        double scaleX = Math.Max(1.0, (double)size) / subsetBounds.SizeX;
        double scaleY = Math.Max(1.0, (double)size) / subsetBounds.SizeY;

        double scale = Math.Min(scaleX, scaleY);
        scale = Math.Min(1.0, scale);

        if (forceUnfrozenWriteableBitmmap)
        {
          renderBitmap = imageAccessor.GetOrUpdateWriteableBitmap(subsetBounds, displaySettingCopy, scale, writeableBitmap, cancellationToken);
        }
        else
        {
          // This call uses this, not imageAccessor, so the cluster accessor above affects only the
          // bounds and the channel settings here.
          renderBitmap = this.InternalGetBitmapSource(subsetBounds, displaySettingCopy, scale, cancellationToken);
        }
      }

      return renderBitmap;
    }

    BitmapSource InternalGetBitmapSource(SubsetBounds bounds, DisplaySetting displaySetting, double scale, System.Threading.CancellationToken cancellationToken)
    {
      if (bounds == null)
      {
        bounds = this.Bounds;
      }

      if (displaySetting == null)
      {
        displaySetting = this.Container != null ? this.Container.Metadata.DisplaySetting : new DisplaySetting();
      }

      return BitmapHelper.CreateBitmapSource(this, bounds, displaySetting, scale, cancellationToken);
    }

    WriteableBitmap InternalGetOrUpdateWriteableBitmap(SubsetBounds bounds, DisplaySetting displaySetting, double scale, WriteableBitmap writeableBitmap, System.Threading.CancellationToken cancellationToken)
    {
      var displayPixelCreatorFactory = ApplicationServiceProvider.Instance.TryGetService<IDisplayPixelCreatorFactory>();
      // A missing factory is reported as an ArgumentNullException.
      var _displayPixelCreator = displayPixelCreatorFactory?.CreateInstance(PerformanceMeasurementConstants.DisplayPixelCreatorFlavor.Default) ?? throw new System.ArgumentNullException("displayPixelCreatorFactory");
      var displayPixelCreator = _displayPixelCreator;

      if (bounds == null)
      {
        bounds = this.Bounds;
      }

      if (displaySetting == null)
      {
        displaySetting = this.Container != null ? this.Container.Metadata.DisplaySetting : new DisplaySetting();
      }

      WriteableBitmap bitmap = null;
      // Note: The call is expected to lock the buffer. This isn't quite critical here as we have direct access to the buffer.
      BackgroundDispatcherTaskScheduler.Invoke(() =>
      {
        if (writeableBitmap == null)
        {
          bitmap = displayPixelCreator.CreateBitmap(this, bounds, scale, displaySetting, cancellationToken);
        }
        else
        {
          var requiredBitmapSize = displayPixelCreator.GetRequiredBitmapRect(bounds, scale);
          var subsetRect = new Rect
          {
            X = bounds.StartX,
            Y = bounds.StartY,
            Width = bounds.SizeX,
            Height = bounds.SizeY
          };

          // An existing bitmap is reused only when its pixel size matches exactly; otherwise a new
          // one is created and the passed bitmap is left unchanged.
          if ((writeableBitmap.PixelHeight != requiredBitmapSize.Height)
            || (writeableBitmap.PixelWidth != requiredBitmapSize.Width))
          {
            bitmap = displayPixelCreator.CreateBitmap(this, bounds, scale, displaySetting, cancellationToken);
          }
          else
          {
            displayPixelCreator.UpdateBitmapPixels(this.Container, bounds, subsetRect, scale, writeableBitmap, requiredBitmapSize, bounds, displaySetting, cancellationToken: cancellationToken);
            bitmap = writeableBitmap;
          }
        }

        // WriteableBitmap advertises the Changed event which causes rendering to happen in the UI thread. That's the reason
        // why WriteableBitmap is disqualified as snapshot pixel host.
        bitmap.Freeze();
      });


      return bitmap;
    }

    #endregion
    #region Reverse BCT

    public bool CopyPixelsFromOtherAccessor(ImageAccessor sourceAccessor)
    {
      var bounds = new List<SubsetBounds>();

      var sourceBounds = sourceAccessor.Bounds.Clone();
      // Turning M off makes the plane bounds cover all tiles at once.
      sourceBounds.ValidM = false;  // Take care of all M tiles

      // Reduce all contained dimensions to a size of 1.
      foreach (var sh in sourceBounds.GetContainedDimensions(false, true))
      {
        sourceBounds.SetSize(sh, 1);
      }

      bounds.Add(sourceBounds);

      // Builds one bounds per plane as a cross product: starting from a single plane at the start
      // indices, each dimension adds copies for indices start+1 up to start+size-1. Z size 3 and C
      // size 2 give 1 → 3 → 6 planes.
      foreach (var dimension in sourceAccessor.Bounds.GetContainedDimensions(false, false))
      {
        var newBounds = new List<SubsetBounds>();
        foreach (var b in bounds)
        {
          for (int iter = sourceAccessor.Bounds.GetStart(dimension) + 1; iter < sourceAccessor.Bounds.GetStart(dimension) + sourceAccessor.Bounds.GetSize(dimension); iter++)
          {
            var cloneSubsetBounds = b.Clone();
            cloneSubsetBounds.SetStart(dimension, iter);
            newBounds.Add(cloneSubsetBounds);
          }
        }
        bounds.AddRange(newBounds);
      }

      // From this point, we have one bounds instance for each plane

      var valid = false;
      foreach (var b in bounds)
      {
        // Only planes inside this accessor's bounds are copied; the result is true if at least one
        // plane was.
        if (b.GetIsIncluded(this.Bounds))
        {
          var targetSubblocks = sourceAccessor.GetSubBlocks(b);
          PixelType pixelType = this.PixelType;
          if (targetSubblocks.Count > 0)
          {
            pixelType = targetSubblocks[0].PixelType;
          }

          var row = b.SizeX * PixelHelper.GetBytesPerPixel(pixelType);
          var rect = new System.Windows.Int32Rect(0, 0, b.SizeX, b.SizeY);

          bool actionPerformed = false;

          if (b.Dimensionality == 2)
          {
            var sourceSubBlocks = sourceAccessor.GetSubBlocks();
            var targetSubBlocks = this.GetSubBlocks();
            // Fast path: exactly one 2D block on each side with the same pixel type and plane
            // size, copied data-to-data without a conversion buffer.
            if ((sourceSubBlocks.Count == 1) && (targetSubBlocks.Count == 1))
            {
              var fblock = sourceSubBlocks[0];
              var tblock = targetSubBlocks[0];
              if ((fblock.PixelType == tblock.PixelType) &&
              (fblock.Bounds.Dimensionality == 2) &&
              (tblock.Bounds.Dimensionality == 2) &&
              (fblock.Bounds.SizeX == rect.Width) &&
              (fblock.Bounds.SizeY == rect.Height) &&
              (tblock.Bounds.SizeX == rect.Width) &&
              (tblock.Bounds.SizeY == rect.Height))
              {
                // Both blocks are locked for the copy and always unlocked in finally, even if the
                // copy throws.
                try
                {
                  fblock.Lock();
                  tblock.Lock();
                  var dData = fblock.BeginImageDataAccess();
                  var dl = tblock.BeginImageDataAccess();
                  dData.CopyDataTo(dl);
                }
                finally
                {
                  fblock.Unlock();
                  tblock.Unlock();
                }
                actionPerformed = true;
              }
            }
          }
          if (!actionPerformed)
          {
            var length = ((long)rect.Height) * row;

            // The buffer size is computed in long and checked, since rows × stride can pass the
            // int range that GlobalUnmanagedMemory and the copy calls take.
            if (length > Int32.MaxValue)
            {
              throw new ArgumentException("Buffer size exceeds limit");
            }

            using (var buffer = new GlobalUnmanagedMemory((int)length))
            {
              var pixels = buffer.GetPtr();
              sourceAccessor.CopyPixelsToBuffer(b, System.Windows.Int32Rect.Empty, pixels, (int)length, row, pixelType, rect, System.Windows.Int32Rect.Empty, null, BoundsOrigin.Absolute);
              this.CopyPixelsFromBuffer(b, System.Windows.Int32Rect.Empty, pixels, (int)length, row, pixelType, rect, System.Windows.Int32Rect.Empty, BoundsOrigin.Absolute);
            }
          }

          valid = true;
        }
      }


      return valid;
    }

    #endregion
    #region Copy data methods

    public bool CopyPixelsToArray(System.Array pixels, PixelType pixelType)
    {
      // The array is taken to hold the whole accessor plane, packed with no row padding.
      int stride = PixelHelper.GetBytesPerPixel(pixelType) * this.Bounds.SizeX;
      var rect = new System.Windows.Int32Rect(0, 0, this.Bounds.SizeX, this.Bounds.SizeY);

      var ret = this.CopyPixelsToArray(this.Bounds, System.Windows.Int32Rect.Empty, pixels, stride, 0, pixelType, rect, System.Windows.Int32Rect.Empty, null, BoundsOrigin.Absolute);

      return ret;
    }

    // Note: While ImageSubBlock offers an overload of CopyPixelsFromBuffer that takes a PixelColor
    // as fill color specifier, ImageAccessor doesn't. This has to be discussed.

    public bool CopyPixelsFromArray(System.Array pixels, PixelType pixelType)
    {
      int stride = PixelHelper.GetBytesPerPixel(pixelType) * this.Bounds.SizeX;
      var rect = new System.Windows.Int32Rect(0, 0, this.Bounds.SizeX, this.Bounds.SizeY);

      var ret = this.CopyPixelsFromArray(this.Bounds, System.Windows.Int32Rect.Empty, pixels, stride, 0, pixelType, rect, System.Windows.Int32Rect.Empty, BoundsOrigin.Absolute);

      return ret;
    }

    /// <summary>
    /// Copy the raw pixels from ImageSubBlock into the given array.
    /// </summary>
    /// <param name="bounds"> 
    /// Defines "virtual" image bounds (change via sourceClipRect)  for result of the operation.
    /// </param>
    /// <param name="sourceClipRect"> Defines "local" image bounds to prevent reading from the dedicated sub block.</param>
    /// <param name="pixels">Destination target buffer. Buffer needs to be allocated by the caller</param>
    /// <param name="stride">Destition buffer stride.</param>
    /// <param name="offset">Offset to the start of pixels in bytes.</param>
    /// <param name="pixelType">Destination buffer pixel type.</param>
    /// <param name="rect">Bounds of the subregion in image sub block</param>
    public bool CopyPixelsToArray(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, 
      System.Array pixels, int stride, int offset, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin)
    {
      return this.CopyPixelsToArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, dataMapping, origin, System.Threading.CancellationToken.None);
    }

    /// <summary>
    /// Copy the raw pixels from ImageSubBlock into the given array.
    /// </summary>
    /// <param name="bounds"> 
    /// Defines "virtual" image bounds (change via sourceClipRect) for result of the operation.
    /// </param>
    /// <param name="sourceClipRect"> Defines "local" image bounds to prevent reading from the dedicated sub block.</param>
    /// <param name="pixels">Destination target buffer. Buffer needs to be allocated by the caller</param>
    /// <param name="stride">Destition buffer stride.</param>
    /// <param name="offset">Offset to the start of pixels in bytes.</param>
    /// <param name="pixelType">Destination buffer pixel type.</param>
    /// <param name="rect">Bounds of the subregion in image sub block</param>
    public bool CopyPixelsToArray(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, 
      System.Array pixels, int stride, int offset, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin,
      System.Threading.CancellationToken cancel)
    {
      bool valid = false;

      ArrayHelper.DoPinnedOperation(pixels, offset, 
        (parameter, buffer, bufferSize) => 
        {
        valid = this.ExtendedCopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, false, cancel);
      }, null);


      return valid;
    }
    
    public virtual bool CopyPixelsToBuffer(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, 
      IntPtr buffer, int bufferSize, int stride, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin)
    {
      return this.ExtendedCopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, false, System.Threading.CancellationToken.None);
    }

    /// <summary>
    /// Copies the raw pixels from the given array and its offset into the image sub blocks.
    /// </summary>
    /// <param name="bounds"> 
    /// Defines "virtual" image bounds (change via sourceClipRect)  for result of the operation.
    /// </param>
    /// <param name="sourceClipRect"> Defines "local" image bounds to prevent reading from the dedicated sub block.</param>
    /// <param name="pixels">Source buffer.</param>
    /// <param name="stride">Source buffer stride.</param>
    /// <param name="offset">Offset to the start of pixels in bytes.</param>
    /// <param name="pixelType">Source buffer pixel type.</param>
    /// <param name="rect">Bounds of the subregion in image sub block</param>
    public bool CopyPixelsFromArray(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, 
      System.Array pixels, int stride, int offset, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, BoundsOrigin origin)
    {
      return this.CopyPixelsFromArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, origin, System.Threading.CancellationToken.None);
    }

    /// <summary>
    /// Copies the raw pixels from the given array and its offset into the image sub blocks.
    /// </summary>
    /// <param name="bounds"> 
    /// Defines "virtual" image bounds (change via sourceClipRect)  for result of the operation.
    /// </param>
    /// <param name="sourceClipRect"> Defines "local" image bounds to prevent reading from the dedicated sub block.</param>
    /// <param name="pixels">Source buffer.</param>
    /// <param name="stride">Source buffer stride.</param>
    /// <param name="offset">Offset to the start of pixels in bytes.</param>
    /// <param name="pixelType">Source buffer pixel type.</param>
    /// <param name="rect">Bounds of the subregion in image sub block</param>
    public bool CopyPixelsFromArray(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, 
      System.Array pixels, int stride, int offset, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, BoundsOrigin origin, 
      System.Threading.CancellationToken cancel)
    {
      bool valid = false;

      ArrayHelper.DoPinnedOperation(pixels, offset, (parameter, buffer, bufferSize) => 
      {
        valid = this.CopyPixelsFromBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, origin, cancel);
      }, null);


      return valid;
    }

    /// <summary>
    /// Copies the raw pixels from a pixel buffer pointed by the given IntPtr into the image sub blocks.
    /// </summary>
    /// <param name="bounds"> 
    /// Defines "virtual" image bounds (change via sourceClipRect) for result of the operation.
    /// </param>
    /// <param name="sourceClipRect"> Defines "local" image bounds to prevent reading from the dedicated sub block.</param>
    /// <param name="buffer">Source buffer.</param>
    /// <param name="bufferSize">bufferSize in Bytes.</param>
    /// <param name="stride">Source buffer stride.</param>
    /// <param name="pixelType">Source buffer pixel type.</param>
    /// <param name="rect">Bounds of the subregion in image sub block</param>
    public virtual bool CopyPixelsFromBuffer(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, 
      IntPtr buffer, int bufferSize, int stride, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, BoundsOrigin origin)
    {
      return this.CopyPixelsFromBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, origin, System.Threading.CancellationToken.None);
    }

    /// <summary>
    /// Copies the raw pixels from a pixel buffer pointed by the given IntPtr into the image sub blocks.
    /// </summary>
    /// <param name="bounds"> 
    /// Defines "virtual" image bounds (change via sourceClipRect) for result of the operation.
    /// </param>
    /// <param name="sourceClipRect"> Defines "local" image bounds to prevent reading from the dedicated sub block.</param>
    /// <param name="buffer">Source buffer.</param>
    /// <param name="bufferSize">bufferSize in Bytes.</param>
    /// <param name="stride">Source buffer stride.</param>
    /// <param name="pixelType">Source buffer pixel type.</param>
    /// <param name="rect">Bounds of the subregion in image sub block</param>
    public virtual bool CopyPixelsFromBuffer(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, 
      IntPtr buffer, int bufferSize, int stride, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, BoundsOrigin origin, 
      System.Threading.CancellationToken cancel)
    {
      if (cancel.IsCancellationRequested)
      {
        return false;
      }

      int count = 0;

      // Writes go only to blocks at scale 1.0 in the centre plane; pyramid levels are not updated
      // here.
      var subBlocks = this.GetEffectiveCenterSubBlocks(ref bounds, origin, 1.0);

      if (subBlocks == null)
      {
        return false;
      }
      // An empty rect means the whole local X/Y plane, and an empty clip means the rect.
      if (rect.IsEmpty)
      {
        rect = new System.Windows.Int32Rect(0, 0, this.localBounds.SizeX, this.localBounds.SizeY);
      }

      if (clipRect.IsEmpty)
      {
        clipRect = rect;
      }

      for (int i = 0, iu = subBlocks.Count; i < iu; i++)
      {
        if (cancel.IsCancellationRequested) break;
        var subBlock = subBlocks[i];

        if (subBlock != null)
        {
          var valid = subBlock.CopyPixelsFromBuffer(bounds, System.Windows.Int32Rect.Empty, buffer, bufferSize, stride, pixelType, rect, clipRect, BoundsOrigin.Absolute, cancel);

          if (valid && !cancel.IsCancellationRequested)
          {
            ++count;
          }
        }
      }

      // The result is true if at least one block accepted data; a cancel in mid-copy returns false
      // even when some blocks were written.
      return count > 0;
    }

    public bool ExtendedCopyPixelsToBuffer(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, 
      IntPtr buffer, int bufferSize, int stride, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, bool includeLowerScales,
      System.Threading.CancellationToken cancel)
    {
      if (cancel.IsCancellationRequested)
      {
        return false;
      }

      int count = 0;

      if (rect.IsEmpty)
      {
        rect = new System.Windows.Int32Rect(0, 0, this.localBounds.SizeX, this.localBounds.SizeY);
      }

      if (clipRect.IsEmpty)
      {
        clipRect = rect;
      }

      if (bounds == null)
      {
        bounds = this.localBounds;
      }

      var startS = bounds.StartS;
      var sizeS = bounds.SizeS;

      // Bounds without S fall back to the local S start and size.
      if (!bounds.ValidS)
      {
        //if s-contribution is missing in bounds, but coverd by local bounds

        if (this.localBounds.ValidS)
        {
          startS = this.localBounds.StartS;
          sizeS = this.localBounds.SizeS;
        }
      }

      // Enumerate all selected scenes
      for (int iteratorS = startS; iteratorS < startS + sizeS; ++iteratorS)
      {
        if (cancel.IsCancellationRequested) break;

        // This is the target bitmap scaling relative to the original data.
        double scaleByTargetX = ((double)rect.Width) / bounds.SizeX;
        double scaleByTargetY = ((double)rect.Height) / bounds.SizeY;
        double scaleByTarget = Math.Min(scaleByTargetX, scaleByTargetY);

        // Request sub blocks limited to the currently processed scene
        var tempBounds = bounds.Clone();
        tempBounds.StartS = iteratorS;
        tempBounds.SizeS = 1;

        var subBlocks = this.InternalGetEffectiveCenterSubBlocks(ref tempBounds, origin, scaleByTarget, includeLowerScales);

        if (subBlocks != null)
        {
          var count2 = subBlocks.Count;

          if (count2 < 1)
          {
            // An empty scene during a running acquisition is retried at the latest time point.
            tempBounds = this.FixAcquisitionSituation(bounds, origin, includeLowerScales, tempBounds, iteratorS, scaleByTarget, ref subBlocks, ref count2);
          }

          // Decode sub block!
          for (int i = 0; i < count2; i++)
          {
            if (cancel.IsCancellationRequested) break;
            var subBlock = subBlocks[i];

            if (subBlock != null)
            {
              // work around: Fix unscaled gray conversion (here we are avoiding color transformation for subBlocks that are not resolution pyramid ones)
              TransparencyInfo cache = null;
              if ((!subBlock.IsScaled) && (dataMapping != null))
              {
                cache = dataMapping.TransparencyInfo;
                dataMapping.TransparencyInfo = null;
              }

              var result = subBlock.CopyPixelsToBuffer(tempBounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, BoundsOrigin.Absolute, cancel);

              if (cache != null)
              {
                dataMapping.TransparencyInfo = cache;
              }

              if (result && !cancel.IsCancellationRequested)
              {
                ++count;
              }
            }
          }
        }
      }


      return count > 0;
    }

    /// <summary>
    /// Fix case when re-starting an experiment: in between, we can have a sub-block implied shift
    /// of scene M index. As a result we would attempt to access a scene past the newly created valid range.
    /// </summary>
    /// <param name="bounds"></param>
    /// <param name="origin"></param>
    /// <param name="includeLowerScales"></param>
    /// <param name="sceneBounds"></param>
    /// <param name="startS"></param>
    /// <param name="scale"></param>
    /// <param name="subBlocks"></param>
    /// <param name="n2"></param>
    /// <returns></returns>
    private SubsetBounds FixAcquisitionSituation(SubsetBounds bounds, BoundsOrigin origin, bool includeLowerScales,
      SubsetBounds sceneBounds, int startS, double scale, ref ImageSubBlockCollection subBlocks, ref int n2)
    {
      var document = this.Container as ImageDocument;
      // Only a running acquisition is retried; otherwise the scene bounds and empty block list are
      // returned unchanged.
      if ((document != null) && (document.ImageState.HasFlag("AcquisitionRunning")))
      {
        sceneBounds = bounds.Clone();
        sceneBounds.StartS = startS;
        sceneBounds.SizeS = 1;

        var converged = document.SubBlocks.GetFinalBlocks();
        var convergedDimRanges = converged.Bounds;
        // Try again with 'relaxed' t-contribution. Bear in mind that
        // new tile scan might be much less advanced, but there are sub blocks
        // already there (available earlier).
        sceneBounds.StartT = convergedDimRanges.StartT + convergedDimRanges.SizeT - 1;  // Relaxed, start over with largest available t

        var originalBounds = this.Bounds.Clone();
        // Bounds are swapped temporarily, because the query intersects with this.Bounds; the swap
        // is not thread-safe and is not restored if the query throws.
        this.Bounds = sceneBounds;
        subBlocks = this.InternalGetEffectiveCenterSubBlocks(ref sceneBounds, origin, scale, includeLowerScales);
        this.Bounds = originalBounds;
        n2 = subBlocks.Count;
      }
      return sceneBounds;
    }

    #endregion

    #region Copy Extended data methods

    
    public bool CopyPixelsAndMaskToArray(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, 
      System.Array pixels, int stride, int offset, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, 
      DataMapping dataMapping, BoundsOrigin origin, System.Array mask, int strideMask, System.Threading.CancellationToken cancel)
    {
      bool valid = false;

      ArrayHelper.DoPinnedOperation(pixels, offset, (parameter, buffer, bufferSize) =>
      {
        ArrayHelper.DoPinnedOperation(mask, 0, (o, bufferMask, maskBufferSize) =>
        {
          valid = this.CopyPixelsAndMaskToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, 
            false, bufferMask, maskBufferSize, strideMask, cancel);
        }, null);
      }, null);

      return valid;
    }

    public unsafe bool CopyPixelsAndMaskToBuffer(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, 
      PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, BitonalMask mask)
    {
      bool result = false;
      mask.ModifyAsBitmapRepresentation((maskData, strideMaskData) =>
      {
        // Takes the address of the first element, so an empty mask array throws.
        fixed (byte* maskPtr = &maskData[0])
        {
          result = this.CopyPixelsAndMaskToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, 
          false, new IntPtr(maskPtr), maskData.Length, strideMaskData, System.Threading.CancellationToken.None);
        }
      });

      return result;
    }

    public bool CopyPixelsAndMaskToBuffer(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, 
      int stride, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, 
      bool includeLowerScales, IntPtr maskBuffer, int bufferMaskSize, int strideMaskBuffer, System.Threading.CancellationToken cancel)
    {
      if (cancel.IsCancellationRequested)
      {
        return false;
      }

      int count = 0;

      if (rect.IsEmpty)
      {
        rect = new System.Windows.Int32Rect(0, 0, this.localBounds.SizeX, this.localBounds.SizeY);
      }

      if (clipRect.IsEmpty)
      {
        clipRect = rect;
      }

      if (bounds == null)
      {
        bounds = this.localBounds;
      }

      // Enumerate all selected scenes
      for (int iteratorS = bounds.StartS; iteratorS < bounds.StartS + bounds.SizeS; ++iteratorS)
      {
        if (cancel.IsCancellationRequested) break;

        // This is the target bitmap scaling relative to the original data.
        double scaleByTargetX = ((double)rect.Width) / bounds.SizeX;
        double scaleByTargetY = ((double)rect.Height) / bounds.SizeY;
        double scaleByTarget = Math.Min(scaleByTargetX, scaleByTargetY);

        // Request sub blocks limited to the currently processed scene
        var tempBounds = bounds.Clone();
        tempBounds.StartS = iteratorS;
        tempBounds.SizeS = 1;

        var subBlocks = this.InternalGetEffectiveCenterSubBlocks(ref tempBounds, origin, scaleByTarget, includeLowerScales);

        if (subBlocks != null)
        {
          var subBlocksCount = subBlocks.Count;

          if (subBlocksCount < 1)
          {
            tempBounds = this.FixAcquisitionSituation(bounds, origin, includeLowerScales, tempBounds, iteratorS, scaleByTarget, ref subBlocks, ref subBlocksCount);
          }

          // Decode sub block!
          for (int iterator = 0; iterator < subBlocksCount; iterator++)
          {
            if (cancel.IsCancellationRequested) break;
            var subBlock = subBlocks[iterator];

            if (subBlock != null)
            {
              var result = subBlock.CopyPixelsAndMaskToBuffer(tempBounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, 
                BoundsOrigin.Absolute, maskBuffer, bufferMaskSize, strideMaskBuffer, cancel);

              if (result && !cancel.IsCancellationRequested)
              {
                ++count;
              }
            }
          }
        }


      }

      return count > 0;
    }

    public virtual bool CopyValidPixelsToBuffer(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, IntPtr buffer,
      int bufferSize, int stride, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect,
      DataMapping dataMapping, BoundsOrigin origin)
    {
      return this.InternalCopyValidPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType,
        rect, clipRect, dataMapping, origin, false, System.Threading.CancellationToken.None);
    }
    internal bool InternalCopyValidPixelsToBuffer(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, IntPtr buffer,
      int bufferSize, int stride, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect,
      DataMapping dataMapping, BoundsOrigin origin, bool includeLowerScales,
      System.Threading.CancellationToken cancel)
    {
      if (cancel.IsCancellationRequested)
      {
        return false;
      }

      int count = 0;

      if (rect.IsEmpty)
      {
        rect = new System.Windows.Int32Rect(0, 0, this.localBounds.SizeX, this.localBounds.SizeY);
      }

      if (clipRect.IsEmpty)
      {
        clipRect = rect;
      }

      if (bounds == null)
      {
        bounds = this.localBounds;
      }

      // Enumerate all selected scenes
      for (int iteratorS = bounds.StartS; iteratorS < bounds.StartS + bounds.SizeS; ++iteratorS)
      {
        if (cancel.IsCancellationRequested) break;

        // This is the target bitmap scaling relative to the original data.
        double scaleByTargetX = ((double)rect.Width) / bounds.SizeX;
        double scaleByTargetY = ((double)rect.Height) / bounds.SizeY;
        double scaleByTarget = Math.Min(scaleByTargetX, scaleByTargetY);

        // Request sub blocks limited to the currently processed scene
        var tempBounds = bounds.Clone();
        tempBounds.StartS = iteratorS;
        tempBounds.SizeS = 1;

        var subBlocks = this.InternalGetEffectiveCenterSubBlocks(ref tempBounds, origin, scaleByTarget, includeLowerScales);

        if (subBlocks != null)
        {
          var count2 = subBlocks.Count;

          if (count2 < 1)
          {
            tempBounds = this.FixAcquisitionSituation(bounds, origin, includeLowerScales, tempBounds, iteratorS, scaleByTarget, ref subBlocks, ref count2);
          }

          // Decode sub block!
          for (int i = 0; i < count2; i++)
          {
            if (cancel.IsCancellationRequested) break;
            var subBlock = subBlocks[i];

            if (subBlock != null)
            {
              // work around: Fix unscaled gray conversion (here we are avoiding color transformation for subBlocks that are not resolution pyramid ones)
              TransparencyInfo cache = null;
              if ((!subBlock.IsScaled) && (dataMapping != null))
              {
                cache = dataMapping.TransparencyInfo;
                dataMapping.TransparencyInfo = null;
              }

              var result = subBlock.CopyValidPixelsToBuffer(tempBounds, sourceClipRect, buffer, bufferSize, stride, pixelType,
                rect, clipRect, dataMapping, BoundsOrigin.Absolute, cancel);

              if (cache != null)
              {
                dataMapping.TransparencyInfo = cache;
              }

              if (result && !cancel.IsCancellationRequested)
              {
                ++count;
              }
            }
          }
        }
      }


      return count > 0;
    }
    #endregion

    #region Graphic Layer related methods

    /// <summary>
    /// Gets image' graphic layers
    /// </summary>
    /// <returns></returns>
    public GraphicLayerCollection GetLayers()
    {
      return this.GetLayers(null);
    }

    /// <summary>
    /// Gets image' graphic layers
    /// </summary>
    /// <returns></returns>
    public GraphicLayerCollection GetLayers(Predicate<GraphicLayer> match)
    {
      var layerCol = new GraphicLayerCollection();
      IImageContainer container = this.Container;
      if ((container != null) && (container.Metadata != null))
      {
        if (this.container.Metadata.HasLayers)
        {
          // Container layers are merged, while node layers below are added as they are.
          foreach (var layer in (ICollection<GraphicLayer>)this.Container.Metadata.Layers)
          {
            if (match == null || match(layer))
            {
              layerCol.Merge(layer);
            }
          }
        }

        var imageMetadataNodes =  this.GetMetadataNodesConditionally(container.Metadata,
          (node) => node.HasLayers);

        // Also include graphic layers that belong to metadata nodes.
        foreach (var scene in imageMetadataNodes)
        {
          foreach (var layer in (ICollection<GraphicLayer>)scene.Layers)
          {
            if (match == null || match(layer))
            {
              layerCol.Add(layer);
            }
          }
        }
      }

      return layerCol;
    }
    #endregion

    #region Metadata

    private IEnumerable<ImageMetadataNode> GetMetadataNodesConditionally(ImageMetadataStore metadata, Predicate<ImageMetadataNode> match)
    {
      // A node is included when its bounds intersect this accessor and it passes the filter.
      return metadata.MetadataNodes.Where(t => t.Bounds.IntersectsWith(this.Bounds) && match(t));
    }

    /// <summary>
    /// Gets all metadata nodes from this instance.
    /// </summary>
    public ImageMetadataNodeCollection MetadataNodes
    {
      get
      {
        return this.GetMetadataNodes(null);
      }
    }

    /// <summary>
    /// When set, metadata is collected for all channels in the range, not only the selected ones.
    /// </summary>
    public bool HackIgnoreChannelSelectionForGetImageSubBlockMetadata { get; set; }

    /// <summary>
    /// Gets a value with the image metadata store.
    /// </summary>
    public ImageMetadataStore Metadata
    {
      get
      {
        if (this.Container != null)
        {
          return this.Container.Metadata;
        }
        else
        {
          if (this.privateMetadataStore == null)
          {
            this.privateMetadataStore = new ImageMetadataStore();
          }

          return this.privateMetadataStore;
        }
      }
    }

    /// <summary>
    /// Gets the current scale factor the accessor uses.
    /// </summary>
    public double Scale
    {
      get
      {
        var subBlock = this.FirstPixelSubBlock;

        if (subBlock != null)
        {
          return subBlock.Scale;
        }

        return double.NaN;
      }
    }

    #region CameraProperties Info
    /// <summary>
    /// Gets the Camera image depth.
    /// </summary>  
    public int ComponentBitCount
    {
      get
      {
        var dimensions = this.Metadata.Information.Image.Dimensions;
        var channels = dimensions.Channels;
        if (channels.Count < 1)
        {
          return 0; 
        }

        return channels[0].ComponentBitCount;
      }
    }

    /// <summary>
    /// Gets the information about valid pixel bits .
    /// </summary>
    [Obsolete("To be removed")]
    public int ValidBitsPerPixel
    {
      get
      {
        var subBlock = this.FirstPixelSubBlock;

        if (subBlock != null)
        {
          return PixelHelper.GetBitsPerPixel(subBlock.PixelType);
        }

        return PixelHelper.GetBitsPerPixel(PixelType.Gray8);
      }
    }
    #endregion

    #region Focus position
    public double FocusPosition
    {
      get
      {
        var subBlock = this.FirstPixelSubBlock;

        if (subBlock != null)
        {
          subBlock.BeginImageMetadataAccess();

          return this.GetFocusPosition(subBlock);
        }

        return double.NaN;
      }
    }
    #endregion

    #region Working Distance Info

    public double WorkingDistance
    {
      get
      {
        var subBlock = this.FirstPixelSubBlock;
        if (subBlock != null)
        {
          subBlock.BeginImageMetadataAccess();

          return subBlock.Metadata.WorkingDistance;
        }
        return double.NaN;
      }
    }
    #endregion

    #region Image Stage Position

    public double StageXPosition
    {
      get
      {
        var subBlock = this.FirstPixelSubBlock;
        if (subBlock != null)
        {
          subBlock.BeginImageMetadataAccess();

          return subBlock.Metadata.StageXPosition;
        }
        return double.NaN;
      }
    }

    public double StageYPosition
    {
      get
      {
        var subBlock = this.FirstPixelSubBlock;
        if (subBlock != null)
        {
          subBlock.BeginImageMetadataAccess();

          return subBlock.Metadata.StageYPosition;
        }
        
        return double.NaN;
      }
    }

    public string StagePositionInfo
    {
      get
      {
        var stageXPosition = this.StageXPosition;
        var stageYPosition = this.StageYPosition;

        if (double.IsNaN(stageXPosition) || double.IsNaN(stageYPosition))
        {
          return string.Empty;
        }

        var imageStageXPos = DistanceUnitItem.FromMicrometers(stageXPosition);
        var imageStageYPos = DistanceUnitItem.FromMicrometers(stageYPosition);

        var imageXPosFormatted = imageStageXPos.FormattedValue;
        var imageYPosFormatted = imageStageYPos.FormattedValue;

        return "X: " + imageXPosFormatted + ", Y: " + imageYPosFormatted;
      }
    }
    #endregion

    #region AcquisitionTime
    public DateTime AcquisitionTime
    {
      get
      {
        // A valid T dimension in the document wins over block metadata.
        var imageAccessor = this;

        var dimensions = imageAccessor.Metadata.Information.Image.Dimensions;
        var timeRange = dimensions.T;
        if (timeRange.HasValidData)
        {
          return timeRange.GetDateTime(imageAccessor.Bounds.StartT);
        }

        var firstSubBlock = this.FirstPixelSubBlock;
        if (firstSubBlock != null)
        {
          firstSubBlock.BeginImageMetadataAccess();

          // When the block holds several time points and this accessor one of them, the per-frame
          // time is taken by offset: accessor T 7 in a block starting at T 5 reads entry 2.
          if ((imageAccessor.Bounds.ValidT) && 
            (imageAccessor.Bounds.SizeT == 1) &&
            (firstSubBlock.Bounds.ValidT) && 
            (firstSubBlock.Bounds.SizeT > 1))
          {
            var index = imageAccessor.Bounds.StartT - firstSubBlock.Bounds.StartT;
            var acquisitionTimes = firstSubBlock.Metadata.AcquisitionTimes;

            if ((index >= 0) && (acquisitionTimes != null) && (acquisitionTimes.Length > index))
            {
              return acquisitionTimes[index];
            }
          }

          return firstSubBlock.Metadata.AcquisitionTime;
        }
        // DateTime.MinValue means no time is known.
        return DateTime.MinValue;
      }
    }

    #endregion

    public string ImageDisplayName
    {
      get
      {
        //Image name was replaced with the image title. If image title is not present, then image name is used.
        string title = this.Metadata.Information.Document.Title;

        if (string.IsNullOrEmpty(title))
        {
          title = this.Metadata.Information.Document.Name;
        }

        //If the ImageName is not stored in the metadata, use the document name instead 
        // (If it equals the file name, remove the extension)
        if (string.IsNullOrEmpty(title))
        {
          var document = this.Container as ImageDocument;
          if (document != null)
          {
            title = document.Name;
            // When the name equals the file name the extension is removed; a name without a dot
            // would throw here.
            if (title.Equals(document.StorageItem?.Name))
            {
              title = title.Substring(0, title.LastIndexOf('.'));
            }
          }
        }
        return title;
      }
    }

    /// <summary>
    /// Formats a .NET object and a format string to forge a valid meta information string.
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="formatType"></param>
    /// <param name="format"> Format string to format 'obj'.</param>
    /// <returns></returns>
    public static string GetFormatedString(object obj, string formatType, string format)
    {
      string resultString;
      if (obj != null)
      {
        // Without both format and type the value is shown as "{0}".
        if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(formatType))
        {
          format = "{0}";
        }
        if (obj is object[])
        {
          return GetStringFromObjectArray((object[])obj, formatType, format);
        }
        else
        {
          try
          {
            resultString = GetStringFormatObject(obj, formatType, format);
          }
          catch (FormatException)
          {
            // A value that the format rejects is shown plainly in the current culture.
            resultString = string.Format(CultureInfo.CurrentCulture, "{0}", obj);
          }
        }
      }
      else
      {
        return string.Empty;
      }
      return resultString;
    }

    /// <summary>
    /// Element 0 is a template such as "{1} - {2}"; every later element is formatted and put in
    /// place of its placeholder "{index}".
    /// </summary>
    public static string GetStringFromObjectArray(object[] objectArray, string formatType, string format)
    {
      string resultString = string.Empty;
      string tempResultString = string.Empty;
      bool firstValueFlag = true;
      int index = 0;

      foreach (var item in objectArray)
      {
        if (firstValueFlag)
        {
          // The first element is cast to string and throws when it is something else.
          resultString = (string)item;
          firstValueFlag = false;
        }
        else
        {
          if (item is object[])
          {
            tempResultString = GetStringFromObjectArray((object[])item, formatType, format);
          }
          else
          {
            try
            {
              tempResultString = GetStringFormatObject(item, formatType, format);
            }
            catch (FormatException)
            {
              tempResultString = string.Format(CultureInfo.CurrentCulture, "{0}", item);
            }
          }

          resultString = resultString.Replace("{" + index.ToString() + "}", tempResultString);
        }
        index++;
      }

      return resultString;
    }


    [GeneratedRegex("(:ss|:s)")]
    private static partial Regex SecondsInFullDateTimePatternRegex();

    public static string GetStringFormatObject(object value, string valueType, string format)
    {
      string strReturn = string.Empty;

      switch (valueType)
      {
        case "TimeSpan":
          if (!(value is TimeSpan))
          {
            format = "{0}";
            break;
          }

          var timeSpan = (TimeSpan)value;

          if (format == "msec")
          {
            // The milliseconds are cut off, not rounded; sec, min, hour and day round by adding
            // 0.5, so 89 s with "min" gives 1 min.
            int ms = (int)timeSpan.TotalMilliseconds;
            strReturn = ms.ToString() + " " + format;

            return strReturn;
          }
          if (format == "sec")
          {
            int sec = (int)(timeSpan.TotalSeconds + 0.5);
            strReturn = sec.ToString() + " " + format;

            return strReturn;
          }
          if (format == "min")
          {
            int minutes = (int)(timeSpan.TotalMinutes + 0.5);
            strReturn = minutes.ToString() + " " + format;

            return strReturn;
          }
          if (format == "hour")
          {
            int minutes = (int)(timeSpan.TotalHours + 0.5);
            strReturn = minutes.ToString() + " " + format;

            return strReturn;
          }
          if (format == "day")
          {
            int minutes = (int)(timeSpan.TotalDays + 0.5);
            strReturn = minutes.ToString() + " " + format;

            return strReturn;
          }
   
          format = AdjustTimeSpanFormat((TimeSpan)value, format);

          string unit = format;
          // The unit label is derived from the format pattern: "mm\:ss" gives "min:sec".
          unit = unit.Replace("dd", "day").Replace("hh", "hour").Replace("mm", "min").Replace("ss", "sec").Replace("\\", string.Empty);
          if (unit.Contains(@".f"))
          {
            unit = unit.Remove(unit.IndexOf("."));
            unit = unit + @".msec";
          }

          format = "{0:" + format + "}";
          strReturn = string.Format(CultureInfo.CurrentCulture, format, value) + " " + unit;
          return strReturn;

        case "Distance":
          if (!(value is double))
          {
            format = "{0}";
            break;
          }
          if (double.IsNaN((double)value))
          {
            return string.Empty;
          }
          if (format == null || format == "{0}")
          {
            format = "um";
          }

          var distanceUnitItem = DistanceUnitItem.FromMicrometers((double)value);
          var unitItemString = distanceUnitItem.GetFormattedValue(format, null, CultureInfo.CurrentCulture);
          return unitItemString.Text;

        case "Temperature":
          if (!(value is double))
          {
            format = "{0}";
            break;
          }
          else if (double.IsNaN((double)value))
          {
            return string.Empty;
          }
          if (format == "Farenheit")
          {
            // The value is in °C; 20 °C gives 1.8 × 20 + 32 = 68 °F.
            return ((1.8 * (double)value) + 32).ToString() + " °F";
          }
          return value.ToString() + " °C";
        case "Pressure":
          if (!(value is double))
          {
            format = "{0}";
            break;
          }
          else if (double.IsNaN((double)value))
          {
            return string.Empty;
          }
          return value.ToString() + " mBar";
        case "Color":
          if ((value is System.Drawing.Color) || (value is Color))
          {
            var val = value.ToString();
            var color = System.Drawing.ColorTranslator.FromHtml(val);
            if (!string.IsNullOrEmpty(color.Name))
            {
              val = color.Name;
            }
            return val;
          }
          format = "{0}";
          break;

        default:
          if (value is DateTime)
          {
            var dateTime = (DateTime)value;
            return GetFormattedDateTimeString(dateTime, format);
          }
          else if (value is TimeSpan)
          {
            format = AdjustTimeSpanFormat((TimeSpan)value, format);
            format = "{0:" + format + "}";

            return string.Format(CultureInfo.CurrentCulture, format, value);
          }
          else if (value is double)
          {
            if (double.IsNaN((double)value))
            {
              value = string.Empty;
            }
          }
          break;
      }


      // This formats with the current culture and throws FormatException if format isn't a valid
      // composite format; callers catch that.
      return string.Format(format, (object)value);
    }

    private static string GetFormattedDateTimeString(DateTime dateTime, string format)
    {
      // A date of MinValue means a pure time of day, which is formatted as a TimeSpan.
      if (dateTime.Date == DateTime.MinValue)
      {
        return string.Format(CultureInfo.CurrentCulture, format, dateTime.TimeOfDay);
      }

      dateTime = format switch
      {
        "Local" => dateTime.ToLocalTime(),
        "Utc" => dateTime.ToUniversalTime(),
        _ => dateTime
      };

      if (string.Equals(format, "{0}") || string.Equals(format, "Local") || string.Equals(format, "Utc"))
      {
        // Show fractions of seconds
        string fmt = CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern;
        // Four fraction digits are appended to the seconds of the culture pattern: "h:mm:ss"
        // becomes "h:mm:ss.ffff".
        fmt = SecondsInFullDateTimePatternRegex().Replace(fmt, "$1.ffff");

        if (string.Equals(format, "Utc"))
        {
          fmt += " (UTC)";
        }
        return (dateTime.ToString(fmt));
      }
      return (string.Format(CultureInfo.CurrentCulture, format, dateTime));
    }

    public static string AdjustTimeSpanFormat(TimeSpan timeSpan, string format)
    {
      // Determine the default formatting string.
      // Unfortunately, there are no CultureInfo specific settings for these purposes, yet.
      if (format == "{0}")
      {
        // Default format; leading units that are zero are removed below: 0 d 0 h 5 min 3 s becomes
        // "mm\:ss\.fff".
        format = "dd\\:hh\\:mm\\:ss\\.fff";
      }

      if (format.Contains("dd"))
      {
        if (timeSpan.Days == 0)
        {
          format = format.Replace(@"dd\:", string.Empty);
        }
      }

      if (format.Contains("hh"))
      {
        if ((timeSpan.Hours == 0) && (timeSpan.Days == 0))
        {
          format = format.Replace(@"hh\:", string.Empty);
        }
      }

      if (format.Contains("mm"))
      {
        if ((timeSpan.Minutes == 0) && (timeSpan.Hours == 0) && (timeSpan.Days == 0))
        {
          format = format.Replace(@"mm\:", string.Empty);
        }
      }

      // With zero whole seconds, digits are added to the fraction so that small spans remain
      // visible: below 1 ms two more, below 10 ms one more.
      if (timeSpan.Seconds == 0)
      {
        if (timeSpan.Milliseconds < 1)
        {
          format += "f";
        }
        if (timeSpan.Milliseconds < 10)
        {
          format += "f";
        }
      }

      if (timeSpan.Ticks < 0.0)
      {
        // The sign is added as a literal, because a TimeSpan format does not print one for
        // negative spans.
        format = @"\-" + format;
      }

      return format;
    }

    #region RelevantChannelSettingSegment

    public static void GetRelevantChannelSettingsSegment(ChannelSettingCollection channels, SubsetBounds bounds, out int index, out int length)
    {
      if (channels == null)
      {
        throw new ArgumentNullException("channels");
      }
      if (bounds == null)
      {
        throw new ArgumentNullException("bounds");
      }

      if (bounds.ValidC)
      {
        index = bounds.StartC;
        // Clamped to the channel count; note that length is an exclusive end index, not a count.
        index = Math.Min(index, channels.Count);

        length = index + bounds.SizeC;
        length = Math.Min(length, channels.Count);
      }
      else
      {
        index = 0;
        length = channels.Count;
      }
    }
    #endregion

    #endregion

    #region IGetData Members
    public object GetData(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        return null;
      }

      Stopwatch pathWatch = Stopwatch.StartNew();

      object resultData = null;

      switch (path)
      {
        //These are camera values only present for container images
        case "ValidBitsPerPixel":
        case "CameraImageValidBitsPerPixel":
          // Placeholder shown for camera values that only container images provide.
          return "----";

        case "LastWriteTime":
          {
            // Without a document the current time is reported.
            DateTime lastWriteTime = DateTime.Now;
            var document = this.Container as ImageDocument;
            if (document != null)
            {
              if (document.FileInfo != null)
              {
                lastWriteTime = document.FileInfo.LastWriteTime;
              }
              else
              {
                // Returns last time of all sub blocks being accessed in write mode.
                if (document.SubBlocks.Count > 0)
                {
                  // Without a file the latest write time among the sub blocks is used.
                  DateTime maxValue = DateTime.MinValue;
                  foreach (var subBlock in document.SubBlocks)
                  {
                    if (maxValue < subBlock.LastWriteAccessTime)
                    {
                      maxValue = subBlock.LastWriteAccessTime;
                    }
                  }

                  lastWriteTime = maxValue.ToLocalTime();
                }
              }
            }

            return lastWriteTime.ToString(CultureInfo.CurrentCulture);
          }
        case "MultiChannelIndex":
        case "MultiChannelName":
        case "Image.Channels.Name":
          {
            var result = new StringBuilder();
            var displaySetting = this.Metadata.DisplaySetting;
            int index;
            int length;
            GetRelevantChannelSettingsSegment(displaySetting.Channels, this.Bounds, out index, out length);

            for (int number = index; number < length; number++)
            {
              var channel = displaySetting.Channels[number];
              if (channel.IsSelected)
              {
                if (result.Length > 0)
                {
                  result.Append(", ");
                }

                if (path == "MultiChannelName" || path == "Image.Channels.Name")
                {
                  result.AppendFormat("{0}", channel.Name);
                }
                else if (path == "MultiChannelIndex")
                {
                  result.AppendFormat("{0}", number + 1);
                }
              }
            }

            resultData = result.ToString();
          }
          break;
        case "MultiChannelExposureTime":
          {
            path = "Metadata/Information/Image/Dimensions/Channels[]/ExposureTimeString";
            var exposureTimeString = ImageMetadataAccessor.GetDataRecursively(this, path);
            resultData = GetExposureTimeAsTimeSpanArray(exposureTimeString);
          }
          break;
        case "ExposureTime":
        case "CameraExposureTimeValue":
          {
            path = "Metadata/Information/Image/Dimensions/Channels[current]/ExposureTimeString";
            path = this.ResolveDimensionPath(path);
            var exposureTimeString = ImageMetadataAccessor.GetDataRecursively(this, path);
            resultData = GetExposureTimeAsTimeSpanArray(exposureTimeString);
          }
          break;
        case "FocusPosition":
          {
          // These paths fall through to the sub block metadata lookup below.
          path = "ImageSubBlockMetadata/" + path;
          break;
          }
        case "AcquisitionTime":
        case "CameraImageAcquisitionTime":
          {
            path = "ImageSubBlockMetadata/" + path;
            break;
          }
        case "Bounds/Base1.StartZ":
          {
            resultData = this.Bounds.StartZ + 1;
            break;
          }
      }

      // Lookup order: special cases, then sub block metadata, event info, this object, the
      // matching metadata nodes, and finally the metadata store; the first non-null result wins.
      if (resultData == null)
      {
        if (path.Contains("[current]") || path.Contains("(current)"))
        {
          path = this.ResolveDimensionPath(path);
        }
      }

      if ((resultData == null) && path.StartsWith("ImageRelativeTime"))
      {
        path = "ImageSubBlockMetadata/" + path;
      }

      if ((resultData == null) && path.StartsWith("ImageRelFocusPosition"))
      {
        path = "ImageSubBlockMetadata/" + path;
      }

      if ((resultData == null) && path.StartsWith("ImageSubBlockMetadata/"))
      {
        resultData = this.GetImageSubBlockMetadata(path);
      }

      if ((resultData == null) && path.StartsWith("EventInformation/"))
      {
        resultData = this.GetEventInformationDetail(path);
      }
      if (resultData == null)
      {
        resultData = ImageMetadataAccessor.GetDataRecursively(this, path);
      }

      if (resultData == null)
      {
        foreach (var node in this.MetadataNodes)
        {
          resultData = ImageMetadataAccessor.GetDataRecursively(node, path);
          if (resultData != null)
          {
            break;
          }
        }
      }
      if (resultData == null)
      {
        resultData = ImageMetadataAccessor.GetDataRecursively(this.Metadata, path);
      }

      // The stopwatch result is not used.
      pathWatch.Stop();

      return resultData;
    }

    #endregion
    #region Metadata nodes

    /// <summary>
    /// Gets all metadata nodes from this instance.
    /// </summary>
    /// <returns></returns>
    public ImageMetadataNodeCollection GetMetadataNodes()
    {
      return this.InternalGetMetadataNodes(this.Bounds);
    }

    /// <summary>
    /// Gets all metadata nodes from this instance.
    /// </summary>
    /// <param name="bounds">
    /// </param>
    public ImageMetadataNodeCollection GetMetadataNodes(SubsetBounds bounds)
    {
      return this.InternalGetMetadataNodes(bounds);
    }

    public object GetImageSubBlockMetadata(string path)
    {
      if (!path.StartsWith("ImageSubBlockMetadata"))
      {
        return null;
      }

      bool valid = false;

      path = path.Substring("ImageSubBlockMetadata/".Length);

      var disSetting = this.Metadata.DisplaySetting;
      int channelIndex;
      int channelLength;
      GetRelevantChannelSettingsSegment(disSetting.Channels, this.Bounds, out channelIndex, out channelLength);

      int index = 0;
      var sb = new StringBuilder();

      // Slot 0 holds the template string and slots 1..n one value per block, matching
      // GetStringFromObjectArray.
      var objectArray = new object[(channelLength - channelIndex) + 1];
      for (int iChannel = channelIndex; iChannel < channelLength; iChannel++)
      {
        var ch = disSetting.Channels[iChannel];

        if (!ch.IsSelected && !HackIgnoreChannelSelectionForGetImageSubBlockMetadata)
        {
          continue;
        }

        var startStopS = new SubsetBounds();
        startStopS.StartC = iChannel;
        startStopS.StartM = this.Bounds.StartM;
        startStopS.SizeM = this.Bounds.SizeM;
        startStopS.StartS = this.Bounds.StartS;
        startStopS.StartZ = this.Bounds.StartZ;
        startStopS.StartT = this.Bounds.StartT;
        startStopS.StartB = this.Bounds.StartB;

        var subBlocks = this.GetSubBlocks(startStopS);
        foreach (var subBlock in subBlocks)
        {
          // The null check comes after PyramidType is read, so a null entry would throw before
          // being skipped.
          if (subBlock.PyramidType != PyramidType.None || subBlock == null)
          {
            continue;
          }

          ++index;
          if (index >= objectArray.Length)
          {
            Array.Resize(ref objectArray, index + 1);
          }

          if (sb.Length > 0)
          {
            sb.Append(", ");
          }

          if (disSetting.Channels.Count > 1)
          {
            sb.AppendFormat("{0}", ch.Name);
          }
          if (!string.IsNullOrEmpty(ch.Name))
          {
            sb.Append(": ");
          }

          subBlock.BeginImageMetadataAccess();

          switch (path)
          {
            case "AcquisitionTime":
            case "CameraImageAcquisitionTime":
              if (subBlock.Metadata.AcquisitionTime != DateTime.MinValue)
              {
                objectArray[index] = subBlock.Metadata.AcquisitionTime.ToLocalTime();
              }
              else
              {
                var dimensions = this.Metadata.Information.Image.Dimensions;
                if (dimensions.HasT && dimensions.T.HasValidData)
                {
                  var timeStart = dimensions.T.StartTime;
                  var timeRelative = dimensions.T.GetTimestamp(subBlock.Bounds.StartT);
                  if (!double.IsNaN(timeRelative))
                  {
                    objectArray[index] = timeStart;

                    try
                    {
                      timeStart = timeStart.AddSeconds(timeRelative).ToLocalTime();
                      objectArray[index] = timeStart;
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                      // If there is a wrong info - let's ignore it an display nothing.
                    }
                  }
                }
              }

              sb.Append("{" + index + "}");
              break;

            case "FocusPosition":
              objectArray[index] = this.GetFocusPosition(subBlock);
              sb.Append("{" + index + "}");
              break;
            default:
              if (path.StartsWith("ImageRelativeTime"))
              {
                // The text after the 17-character "ImageRelativeTime" is the base-value id; empty
                // means 0, and a non-numeric suffix throws.
                string position = path.Substring(17);
                if (String.IsNullOrEmpty(position))
                {
                  position = "0";
                }
                int id = Int32.Parse(position);
                var currentTime = subBlock.Metadata.AcquisitionTime;
                var timeString = currentTime.ToLocalTime();

                //Note: We might have an lazy metadata node being detached from an image document. 
                //To fix this operation, we are emulating the default metadata calculations.
                if (currentTime == DateTime.MinValue)
                {
                  var dimensions = this.Metadata.Information.Image.Dimensions;
                  if (dimensions.HasT && dimensions.T.HasValidData)
                  {
                    var start = dimensions.T.StartTime;
                    var relative = dimensions.T.GetTimestamp(subBlock.Bounds.StartT);
                    if (!double.IsNaN(relative))
                    {
                      timeString = start.AddSeconds(relative);
                      timeString = timeString.ToLocalTime();
                    }
                  }
                }

                // The first time seen for an id is stored as its base, so later images report
                // their time relative to it.
                var baseTime = this.GetMeasurementBaseValueAndAddIfMissing<DateTime>(timeString, id, this.InternalGetImageBaseTime, "ImageBaseTime", t => t == DateTime.MinValue, DateTime.MinValue);
                // if any of the times isn't known, mark and exclude the relative time as calculation not possible
                TimeSpan valueToDisplay = timeString - baseTime;
                if (baseTime == DateTime.MinValue || timeString == DateTime.MinValue)
                {
                  valueToDisplay = TimeSpan.Zero;
                }
                objectArray[index] = valueToDisplay;
                sb.Append("{" + index + "}");
              }
              else if (path.StartsWith("ImageRelFocusPosition"))
              {
                // The text after the 21-character "ImageRelFocusPosition" is the base-value id.
                string position = path.Substring(21);
                if (String.IsNullOrEmpty(position))
                {
                  position = "0";
                }
                int id = Int32.Parse(position);
                var imageFocus = subBlock.Metadata.FocusPosition;

                //Note: We might have an lazy metadata node being detached from an image document. 
                //To fix this operation, we are emulating the default metadata calculations.
                if (double.IsNaN(imageFocus))
                {
                  var dimensions = this.Metadata.Information.Image.Dimensions;
                  if (dimensions.HasZ && dimensions.Z.HasValidData)
                  {
                    imageFocus = dimensions.Z.GetAbsolutePosition(subBlock.Bounds.StartZ);
                  }
                }
                var baseFocus = this.GetMeasurementBaseValueAndAddIfMissing<double>(imageFocus, id, this.InternalGetImageBaseFocus, "ImageBaseFocusPosition", f => double.IsNaN(f), double.NaN);
                double valueToDisplay = imageFocus - baseFocus;
                // Fix for 1886510 - Image Relative Focus Position displays -0 um (instead of 0).
                if (Math.Abs(valueToDisplay) < double.Epsilon)
                {
                  valueToDisplay = 0.0;
                }

                objectArray[index] = valueToDisplay;
                sb.Append("{" + index + "}");
              }
              else
              {
                return null;
              }

              break;
          }

          // Detect whether the tiles contribute different values.
          valid = valid || (index > 1 && objectArray[index] != null && objectArray[index-1] != null &&
            ((objectArray[index] is double) 
              ? (Math.Abs((double)objectArray[index] - (double)objectArray[index - 1]) > double.Epsilon)
              : !objectArray[index].Equals(objectArray[index-1])));
        }
      }

      // Fix for 3619262: AcquisitionTime and Focus is not provided in an .iv2 with 8x8 tiles
      if (!valid && objectArray.GetLength(0) > 1)
      {
        sb.Clear();
        sb.Append("{1}");
        var singleValueArray = new object[2];
        singleValueArray[1] = objectArray[1];
        objectArray = singleValueArray;
      }

      objectArray[0] = sb.ToString();
      return objectArray;
    }

    public object GetEventInformationDetail(string path)
    {
      if (this.Metadata.Information.HasTimelineTracks)
      {
        var timelineTracks = this.Metadata.Information.TimelineTracks;
        // These recordings are looked up by acquisition time, and every other event by bounds.
        if (path.Contains("IncubationRecording") || path.Contains("LinkamRecording") || path.Contains("DigitalInput"))
        {
          object acquisitionTime = this.GetData("ImageSubBlockMetadata/AcquisitionTime");
          if (acquisitionTime is object[] && ((object[])acquisitionTime).Length > 1)
          {
            acquisitionTime = ((object[])acquisitionTime)[1];
          }
          else
          {
            acquisitionTime = null;
          }

          if (acquisitionTime != null)
          {
            var time = Convert.ToDateTime(acquisitionTime);
            return timelineTracks.GetValidEventInformation(time, path);
          }
        }
        else
        {
          return timelineTracks.GetValidEventInformation(this.Bounds, path);
        }
      }

      return string.Empty;
    }

    private static readonly HashSet<Type> ExcludedEventMarkerTypes = new HashSet<Type>
    {
      typeof(IncubationRecordingEventMetadata), typeof(LinkamRecordingEventMetadata), typeof(FocusActionEventMetadata),
      typeof(ExecutionInformationEventMetadata), typeof(ImmersionEventMetadata)
    };

    public List<EventMetadataBase> GetEventMarkers(bool isMultiScene)
    {
      var result = new List<EventMetadataBase>();
      if (this.Bounds.ValidT && this.Metadata.Information.HasTimelineTracks)
      {
        var timelineTracks = this.Metadata.Information.TimelineTracks;
        List<KeyValuePair<EventMetadataBase, TimelineElementMetadata>> eventInformation;

        if (isMultiScene)
        {
          eventInformation = timelineTracks.CollectEventsAtTimeIndex(ExcludedEventMarkerTypes, this.Bounds.StartT);
        }
        else
        {
          eventInformation = timelineTracks.CollectEventsAtTimeAndSceneIndex(ExcludedEventMarkerTypes, this.Bounds.StartT, this.Bounds.StartS);
        }

        if (eventInformation.Count > 0)
        {
          var baseTime = GetBaseTime();
          foreach (var item in eventInformation)
          {
            var eventInfo = item.Key;
            var trackElement = item.Value;
            eventInfo.CreateLocalizedDescription(trackElement.Time, trackElement.Duration, baseTime);
            result.Add(eventInfo);
          }
        }
      }

      return result;
    }

    public DateTime GetBaseTime()
    {
      var baseTime = DateTime.MinValue;
      var document = this.Container as ImageDocument;
      if (document != null)
      {
        var subBlock = (document.SubBlocks != null && document.SubBlocks.Count > 0) ? document.SubBlocks[0] : null;
        if (subBlock != null)
        {
          subBlock.BeginImageMetadataAccess();
          baseTime = subBlock.Metadata.AcquisitionTime;
        }

        if (baseTime == DateTime.MinValue)
        {
          // Workaround: A subblock might not exist when we pass by here (e.g. in case of
          // only having an original sub-block and having a lazy pyramid block afterwards).
          var dimensions = document.Metadata.Information.Image.Dimensions;
          // Falls back to the time of T index 0 when no block time is known.
          baseTime = dimensions.T.GetDateTime(0);
        }
      }
      return baseTime;
    }

    public string ResolveDimensionPath(string path)
    {
      int firstRange = 0;
      int rangeCount = 1;

      var n = new StringBuilder();
      // Builds the index list that replaces "current", for example "0,2".
      void Local_AppendChannelString(int j)
      {
        if (n.Length > 0)
        {
          n.Append(',');
        }
        n.AppendFormat("{0}", j.ToString());
      }

      if (path.StartsWith("Metadata/Information/Image/Dimensions/Channels"))
      {
        var displaySetting = this.Metadata.DisplaySetting;
        for (int j = 0; j < displaySetting.Channels.Count; j++)
        {
          var channel = displaySetting.Channels[j];

          // Channels must be both selected and within the bounds; if none is, every channel in the
          // C range is used.
          var channelSelected = j >= this.Bounds.StartC && j < this.Bounds.StartC + this.Bounds.SizeC;
          if (channel.IsSelected && channelSelected)
          {
            Local_AppendChannelString(j);
          }
        }

        if (n.Length == 0)
        {
          for (int j = this.Bounds.StartC; j < this.Bounds.StartC + this.Bounds.SizeC; j++)
          {
            Local_AppendChannelString(j);
          }
        }
      }
      else
      {
        if (path.StartsWith("Metadata/Information/Image/Dimensions/T"))
        {
          firstRange = this.Bounds.StartT;
          rangeCount = this.Bounds.SizeT;
        }
        else if (path.StartsWith("Metadata/Information/Image/Dimensions/S"))
        {
          firstRange = this.Bounds.StartS;
          rangeCount = this.Bounds.SizeS;
        }
        else if (path.StartsWith("Metadata/Information/Image/Dimensions/Z"))
        {
          firstRange = this.Bounds.StartZ;
          rangeCount = this.Bounds.SizeZ;
        }
        else if (path.StartsWith("Metadata/Information/Image/Dimensions/R"))
        {
          firstRange = this.Bounds.StartR;
          rangeCount = this.Bounds.SizeR;
        }
        else if (path.StartsWith("Metadata/Information/Image/Dimensions/H"))
        {
          firstRange = this.Bounds.StartH;
          rangeCount = this.Bounds.SizeH;
        }
        else if (path.StartsWith("Metadata/Information/Image/Dimensions/I"))
        {
          firstRange = this.Bounds.StartI;
          rangeCount = this.Bounds.SizeI;
        }

        if (rangeCount > 0)
        {
          for (int j = firstRange; j < firstRange + rangeCount; j++)
          {
            Local_AppendChannelString(j);
          }
        }
      }

      // "Channels[current]" turns into "Channels[0,2]".
      path = path.Replace("[current]", "[" + n.ToString() + "]");
      path = path.Replace("(current)", "(" + n.ToString() + ")");

      return path;
    }

    /// <summary>
    /// Computes the image point (<paramref name="x"/>, <paramref name="y"/>) into the 3D stage position assuming that the image at (<paramref name="x"/>, <paramref name="y"/>) is
    /// in the center of the image.
    ///
    /// Returns true if mapping to stage was possible.
    /// </summary>
    /// <param name="stagePosition">
    /// Computed the stage position of the image point (<paramref name="x"/>, <paramref name="y"/>).
    /// </param>
    /// <param name="x">Image x position.</param>
    /// <param name="y">Image y position.</param>
    public bool GetStagePosition(out Point3D stagePosition, double x, double y)
    {
      return this.GetStagePosition(out stagePosition, x, y, 1, 1);
    }

    /// <summary>
    /// Computes the image point (<paramref name="x"/>, <paramref name="y"/>) into the 3D stage position assuming that the image at (<paramref name="x"/>, <paramref name="y"/>) is
    /// in the center of the image.
    ///
    /// Returns true if mapping to stage was possible.
    /// </summary>
    /// <param name="stagePosition">
    /// Computed the stage position of the image point (<paramref name="x"/>, <paramref name="y"/>).
    /// </param>
    /// <param name="x">Image x position.</param>
    /// <param name="y">Image y position.</param>
    /// <param name="invertXFactor">The x stage coordinate scale is multiplied by this factor (-1 or 1).</param>
    /// <param name="invertYFactor">The y stage coordinate scale is multiplied by this factor (-1 or 1).</param>
    public bool GetStagePosition(out Point3D stagePosition, double x, double y, int invertXFactor, int invertYFactor)
    {
      bool valid = false;

      stagePosition = new Point3D();
      stagePosition.Z = double.NaN;

      double stageX = double.NaN;
      double stageY = double.NaN;
      double refCenterX = 0.0;    // Stage position relates to the center of the SubsetBounds it belongs to
      double refCenterY = 0.0;

      SubsetBounds refSubBlockBounds = null;

      // First: SubBlock knowledge
      SubsetBounds startStopS = this.Bounds.Clone();
      // x and y are rounded to the nearest pixel to find the block below the point.
      startStopS.StartX = (int)(x + 0.5);
      startStopS.StartY = (int)(y + 0.5);
      startStopS.SizeX = 1;
      startStopS.SizeY = 1;
      startStopS.SizeZ = 1;
      startStopS.SizeT = 1;
      var subBlocks = this.InternalGetSubBlocksCoveringBounds(startStopS, 1.0, null, false);

      foreach (var subBlock in subBlocks)
      {
        subBlock.BeginImageMetadataAccess();

        stageX = subBlock.Metadata.StageXPosition;
        stageY = subBlock.Metadata.StageYPosition;
        stagePosition.Z = subBlock.Metadata.FocusPosition;

        // ROI offset exists for SubBlocks
        if (!double.IsNaN(subBlock.Metadata.RoiCenterOffsetX) && !double.IsNaN(subBlock.Metadata.RoiCenterOffsetY))
        {
          // A ROI offset without a stage position is taken as an offset from 0.
          if (double.IsNaN(stageX) || double.IsNaN(stageY))
          {
            stageX = 0.0;
            stageY = 0.0;
          }
          stageX += subBlock.Metadata.RoiCenterOffsetX;
          stageY += subBlock.Metadata.RoiCenterOffsetY;
        }

        if (!double.IsNaN(stageX) && !double.IsNaN(stageY))
        {
          refSubBlockBounds = subBlock.Bounds;
          break;
        }
      }

      // Second: Scene knowledge
      if (double.IsNaN(stageX) || double.IsNaN(stageY))
      {
        var dimensions = this.Metadata.Information?.Image?.Dimensions;
        if ((dimensions != null) && dimensions.HasS && dimensions.S.HasScenes)
        {
          // Implicit assumption: Usually there is only one scene match.
          var scene = dimensions.S.Scenes.Find(this.Bounds.StartS);
          if (scene != null)
          {
            if (scene.HasPositions)
            {
              var centerPosition = scene.Positions.FindCenterPositionOfScene();
              if (centerPosition != null)
              {
                stageX = centerPosition.X;
                stageY = centerPosition.Y;
                stagePosition.Z = centerPosition.Z;

                refSubBlockBounds = (this.Bounds.SizeS > 1) ? this.GetBoundsForSingleScene() : this.Bounds;
              }
              else if (scene.Positions.Count > 0)
              {
                var position = scene.Positions[0];
                stageX = position.X;
                stageY = position.Y;
                stagePosition.Z = position.Z;

                refSubBlockBounds = (this.Bounds.SizeM > 1) ? GetBoundsForSingleTile(position.TheM.Value) : this.Bounds;
              }
            }
            else if (scene.CenterPosition != null)
            {
              Point center = scene.CenterPosition.Value;
              stageX = center.X;
              stageY = center.Y;

              refSubBlockBounds = (this.Bounds.SizeS > 1) ? this.GetBoundsForSingleScene() : this.Bounds;
            }
          }
        }
      }

      // Third: The first pixel sub block.
      if (double.IsNaN(stageX) || double.IsNaN(stageY))
      {
        var image = this.FirstPixelSubBlock;
        if (image != null)
        {
          image.BeginImageMetadataAccess();

          if (!(double.IsNaN(image.Metadata.StageXPosition)) && !(double.IsNaN(image.Metadata.StageYPosition)))
          {
            stageX = image.Metadata.StageXPosition;
            stageY = image.Metadata.StageYPosition;
            stagePosition.Z = image.Metadata.FocusPosition;

            // ROI offset exists for SubBlocks
            if (!double.IsNaN(image.Metadata.RoiCenterOffsetX) && !double.IsNaN(image.Metadata.RoiCenterOffsetY))
            {
              stageX += image.Metadata.RoiCenterOffsetX;
              stageY += image.Metadata.RoiCenterOffsetY;
            }

            refSubBlockBounds = image.Bounds;
          }
        }
      }

      // Transform image position to stage position
      if (!double.IsNaN(stageX) && !double.IsNaN(stageY) && (refSubBlockBounds != null))
      {
        // Stage positions refer to the centre of the reference bounds: start 0, size 1000 gives
        // centre 500.
        refCenterX = refSubBlockBounds.StartX + (0.5 * refSubBlockBounds.SizeX);
        refCenterY = refSubBlockBounds.StartY + (0.5 * refSubBlockBounds.SizeY);

        // Transform offset from center of SubBlock to offset from ROI center
        double dx = x - refCenterX;
        double dy = y - refCenterY;

        // Optimization: In case of no shift, there is no need for the rotation or pixel scale to be taken into account
        if (DoubleUtility.IsZero(dx) && DoubleUtility.IsZero(dy))
        {
          stagePosition.X = stageX;
          stagePosition.Y = stageY;
        }
        else
        {
          double scalingX = 0.0;
          double scalingY = 0.0;

          // Fetch image scaling x-y values
          var scaling = this.Container is ImageDocument ? (this.Container as ImageDocument).Metadata.Scaling as Scaling : null;
          if (scaling != null)
          {
            if (scaling["X"] is DistanceUnitItem xPos)
            {
              scalingX = xPos.TotalMicrometers;
            }

            if (scaling["Y"] is DistanceUnitItem yPos)
            {
              scalingY = yPos.TotalMicrometers;
            }
          }

          double rotInRad = 0.0;
          double roiRotationInDegree;
          if (this.GetRoiRotation(out roiRotationInDegree))
          {
            if (!DoubleUtility.IsZero(roiRotationInDegree))
            {
              // Degrees to radians: 90° gives π/2.
              rotInRad = (roiRotationInDegree / 180.0) * Math.PI;
            }
          }

          double sinInRad = Math.Sin(rotInRad);
          double cosInRad = Math.Cos(rotInRad);

          // Add image offset from the image center at image point (x, y) in ROI space: 
          stagePosition.X = stageX + (cosInRad * invertXFactor * dx * scalingX) - (sinInRad * invertYFactor * dy * scalingY);
          stagePosition.Y = stageY + (sinInRad * invertXFactor * dx * scalingX) + (cosInRad * invertYFactor * dy * scalingY);
        }

        if (!double.IsNaN(stagePosition.X) && !double.IsNaN(stagePosition.Y))
        {
          valid = true;
        }
      }

      if (!valid)
      {
        // Transform into new "stage" coordinate system (if not converted into real stage)
        if (this.container is ImageDocument documentRef)
        {
          var transform = documentRef.Metadata.Information.Image.SpatialRelations.PixelToStageTransform;
          if (transform != null)
          {
            try
            {
              var value = transform.GetTransform(documentRef);
              var point = new System.Windows.Point(x, y);
              var result = value.Transform(point);
              stagePosition.X = result.X;
              stagePosition.Y = result.Y;
              valid = true;
            }
            catch(ArgumentException)
            {
              // The transform does not fit the current input.
            }
          }
        }
      }

      // A missing focus is taken from the Z dimension at the accessor's Z start.
      if (double.IsNaN(stagePosition.Z))
      {
        var dimensions = this.Metadata.Information?.Image?.Dimensions;
        if ((dimensions != null) && dimensions.HasZ)
        {
          stagePosition.Z = dimensions.Z.GetAbsolutePosition(this.Bounds.StartZ);
        }
      }

      return valid;
    }

    /// <summary>
    /// Gets the image position (<paramref name="x"/>, <paramref name="y"/>) as offset in micrometers from the center of
    /// the sub block covering it.
    ///
    /// Point3D result.Z is the focus position.
    ///
    /// </summary>
    /// <param name="x">Image x position.</param>
    /// <param name="y">Image y position.</param>
    public Point3D GetImagePositionAsStageCoordinates(double x, double y)
    {
      var result = new Point3D();

      result.X = 0.0;
      result.Y = 0.0;
      result.Z = 0.0;

      double stageX = double.NaN;
      double stageY = double.NaN;
      double refCenterX; // Stage position relates to the center of the SubsetBounds it belongs to
      double refCenterY;
      SubsetBounds refSubBlockBounds = null;

      // First check SubBlocks, because they might exist
      SubsetBounds startStopS = this.Bounds.Clone();
      startStopS.StartX = (int)(x + 0.5);
      startStopS.StartY = (int)(y + 0.5);
      startStopS.SizeX = 1;
      startStopS.SizeY = 1;
      startStopS.SizeZ = 1;
      startStopS.SizeT = 1;


      // Iterate through the subblocks that cover the center of the image position
      bool foundApplicableSubblock = false;
      var subBlocks = this.InternalGetSubBlocksCoveringBounds(startStopS, 1.0, null, false);
      foreach (var subBlock in subBlocks)
      {
        // Only unscaled blocks are used, so pyramid levels don't define the centre.
        if (!subBlock.IsScaled) // NOT scaled
        {
          foundApplicableSubblock = true;
          subBlock.BeginImageMetadataAccess();

          stageX = subBlock.Metadata.StageXPosition;
          stageY = subBlock.Metadata.StageYPosition;
          result.Z = subBlock.Metadata.FocusPosition;

          // ROI offset exists for SubBlocks
          if (!double.IsNaN(subBlock.Metadata.RoiCenterOffsetX) && !double.IsNaN(subBlock.Metadata.RoiCenterOffsetY))
          {
            if (double.IsNaN(stageX) || double.IsNaN(stageY))
            {
              stageX = 0.0;
              stageY = 0.0;
            }
            stageX += subBlock.Metadata.RoiCenterOffsetX;
            stageY += subBlock.Metadata.RoiCenterOffsetY;
          }

          if (!double.IsNaN(stageX) && !double.IsNaN(stageY))
          {
            refSubBlockBounds = subBlock.Bounds;
            break;
          }
        }
      }

      if (!foundApplicableSubblock)
      {
        // Then check the first pixel sub block
        var image = this.FirstPixelSubBlock;
        if (image != null && !image.IsDisposed)
        {
          image.BeginImageMetadataAccess();

          stageX = image.Metadata.StageXPosition;
          stageY = image.Metadata.StageYPosition;
          result.Z = image.Metadata.FocusPosition;

          // ROI offset exists for SubBlocks
          if (!double.IsNaN(image.Metadata.RoiCenterOffsetX) && !double.IsNaN(image.Metadata.RoiCenterOffsetY))
          {
            if (double.IsNaN(stageX) || double.IsNaN(stageY))
            {
              stageX = 0.0;
              stageY = 0.0;
            }
            stageX += image.Metadata.RoiCenterOffsetX;
            stageY += image.Metadata.RoiCenterOffsetY;
          }

          refSubBlockBounds = image.Bounds;
        }
      }

      // Transform image position to stage position
      if (refSubBlockBounds != null)
      {
        // Missing stage values count as 0 here, so the result is then only the offset from the
        // block centre.
        if (double.IsNaN(stageX) || double.IsNaN(stageY))
        {
          stageX = 0.0;
          stageY = 0.0;
        }
        refCenterX = refSubBlockBounds.StartX + (0.5 * refSubBlockBounds.SizeX);
        refCenterY = refSubBlockBounds.StartY + (0.5 * refSubBlockBounds.SizeY);

        // Transform offset from center of SubBlock to offset from ROI center
        double dx = x - refCenterX;
        double dy = y - refCenterY;

        // Optimization: In case of no shift, there is no need for the pixel scale to be taken into account
        if (DoubleUtility.IsZero(dx) && DoubleUtility.IsZero(dy))
        {
          result.X = stageX;
          result.Y = stageY;
        }
        else
        {
          double scalingX = 0.0;
          double scalingY = 0.0;

          // Fetch image scaling x-y values
          var scaling = this.Container is ImageDocument ? (this.Container as ImageDocument).Metadata.Scaling as Scaling : null;
          if (scaling != null)
          {
            if (scaling["X"] is DistanceUnitItem xPos)
            {
              scalingX = xPos.TotalMicrometers;
            }

            if (scaling["Y"] is DistanceUnitItem yPos)
            {
              scalingY = yPos.TotalMicrometers;
            }
          }

          // Unlike GetStagePosition, no rotation or axis flip is applied.
          result.X = stageX + dx * scalingX;
          result.Y = stageY + dy * scalingY;
        }
      }

      if (double.IsNaN(result.Z) && this.Metadata.Information.Image.HasDimensions && this.Metadata.Information.Image.Dimensions.HasZ)
      {
        result.Z = this.Metadata.Information.Image.Dimensions.Z.GetAbsolutePosition(this.Bounds.StartZ);
      }

      return result;
    }

    /// <summary>
    /// Gets the ROI offset for the image. If returns true, values stored in roiOffsetX and roiOffsetY are
    /// stage coordinates in [µm], if not NaN.
    /// </summary>
    /// <param name="roiOffsetX"></param>
    /// <param name="roiOffsetY"></param>
    /// <returns></returns>
    public bool GetRoiOffset(out double roiOffsetX, out double roiOffsetY)
    {
      roiOffsetX = 0.0;
      roiOffsetY = 0.0;

      // Get all overlapping subblocks
      var startStopS = this.Bounds.Clone();
      startStopS.SizeZ = 1;
      startStopS.SizeT = 1;
      var subBlocks = this.InternalGetSubBlocksCoveringBounds(startStopS, 1.0, null, false);
      foreach (var subBlock in subBlocks)
      {
        subBlock.BeginImageMetadataAccess();
        if (!double.IsNaN(subBlock.Metadata.RoiCenterOffsetX) && !double.IsNaN(subBlock.Metadata.RoiCenterOffsetY))
        {
          roiOffsetX = subBlock.Metadata.RoiCenterOffsetX;
          roiOffsetY = subBlock.Metadata.RoiCenterOffsetY;
          return true;
        }
      }

      // ROI offset doesn't exist for SubBlocks, so let's check for the laser scan info
      var laserScanInfo = GetLaserScanInfo(this.ContainerDocument);
      if (laserScanInfo != null)
      {
        if (!double.IsNaN(laserScanInfo.SampleOffsetX))
        {
          roiOffsetX = laserScanInfo.SampleOffsetX;
        }

        if (!double.IsNaN(laserScanInfo.SampleOffsetY))
        {
          roiOffsetY = laserScanInfo.SampleOffsetY;
        }

        // The values are only converted if all sub blocks carry metadata.
        bool isKnownUnit = true;
        foreach (var subBlock in subBlocks)
        {
          subBlock.BeginImageMetadataAccess();
          if (HasNoMetadata(subBlock))
          {
            isKnownUnit = false;
            break;
          }
        }

        if (isKnownUnit)
        {
          // Converted by 1e6 only when every covering block has metadata tags; without tags the
          // value is kept as it is, so the unit of the result depends on the blocks.
          roiOffsetX = roiOffsetX * 1e6;
          roiOffsetY = roiOffsetY * 1e6;
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Attempt to retrieve the stage position from overlapping SubBlocks.
    /// </summary>
    /// <param name="offsetX">If true, the value will be in micrometers.</param>
    /// <param name="offsetY">If true, the value will be in micrometers.</param>
    public bool GetStageOffset(out double offsetX, out double offsetY)
    {
      offsetX = 0.0;
      offsetY = 0.0;

      // Get all overlapping subblocks
      var startStopS = this.Bounds.Clone();
      startStopS.SizeZ = 1;
      startStopS.SizeT = 1;

      // startStopS is not used in this query; the full bounds are passed instead.
      var subBlocks = this.InternalGetSubBlocksCoveringBounds(this.Bounds.Clone(), 1.0, null, false);
      foreach (var subBlock in subBlocks)
      {
        subBlock.BeginImageMetadataAccess();
        if (!double.IsNaN(subBlock.Metadata.StageXPosition) && !double.IsNaN(subBlock.Metadata.StageYPosition))
        {
          offsetX = subBlock.Metadata.StageXPosition;
          offsetY = subBlock.Metadata.StageYPosition;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Gets the ROI rotation for the image, in degrees. Check for NaN values.
    /// </summary>
    public bool GetRoiRotation(out double roiRotation)
    {
      roiRotation = 0.0;

      // Get all overlapping subblocks
      var subBlocks = this.InternalGetSubBlocksCoveringBounds(this.Bounds.Clone(), 1.0, null, false);
      var subBlock = subBlocks.FirstOrDefault<ImageSubBlock>();

      if (subBlock != null)
      {
        subBlock.BeginImageMetadataAccess();

        if (!double.IsNaN(subBlock.Metadata.RoiRotation))
        {
          roiRotation = subBlock.Metadata.RoiRotation;
          return true;
        }
      }

      // ROI rotation doesn't exist for SubBlocks, so let's check for the laser scan info
      var laserScanInfo = GetLaserScanInfo(this.ContainerDocument);
      if (laserScanInfo != null)
      {
        double value = laserScanInfo.SampleRotation;

        if (!double.IsNaN(value))
        {
          roiRotation = value;
          return true;
        }
      }

      return false;
    }

    #endregion

    #region Private methods

    private static ChannelLaserScanInfoMetadata GetLaserScanInfo(ImageDocument document)
    {
      if (document != null)
      {
        var imageMetadata = document.Metadata.Information.Image;
        if (imageMetadata.HasDimensions && imageMetadata.Dimensions.HasChannels)
        {            
          foreach (var channel in imageMetadata.Dimensions.Channels)
          {
            if (channel.HasLaserScanInfo)
            {
              return channel.LaserScanInfo;
            }
          }
        }
      }

      return null;
    }

    private static object GetExposureTimeAsTimeSpanArray(object exposureTimeString)
    {
      if (exposureTimeString is object[])
      {
        object[] objArr = (exposureTimeString as object[]);
        for (int i = 1; i < objArr.Length; i++)
        {
          objArr[i] = GetExposureTimeAsTimeSpanArray(objArr[i]);
        }
        return objArr;
      }
      else if (exposureTimeString is string)
      {
        return GetExposureTimeAsTimeSpanArray((string)exposureTimeString);
      }
      return exposureTimeString;
    }

    private static object GetExposureTimeAsTimeSpanArray(string exposureTimeString)
    {
      string result = string.Empty;
      if (!string.IsNullOrEmpty(exposureTimeString))
      {
        // Text with a '-' is read as a range: at most two parts become {1} and {2} of a "{1} -
        // {2}" template.
        string[] tmpDurations = exposureTimeString.Split('-');
        int itemsCount = Math.Min(tmpDurations.Length, 2);
        if (itemsCount == 1)
        {
          long ticks = tmpDurations[0].GetInt64FromString(0);
          if (ticks != 0)
          {
            // Parsed ticks are scaled by 0.01 with rounding: 150 becomes 2 TimeSpan ticks.
            return new TimeSpan((long)((ticks * 0.01) + 0.5));
          }
        }
        else
        {
          var type2 = new object[2 + 1];
          type2[0] = "{1} - {2}";
          for (int iter = 0; iter < itemsCount; iter++)
          {
            long ticks = tmpDurations[iter].GetInt64FromString(0);
            if (ticks != 0)
            {
              type2[iter + 1] = new TimeSpan((long)((ticks * 0.01) + 0.5));
            }
          }
          return type2;
        }
      }
      // Zero or empty input gives an empty string, not a TimeSpan.
      return result;
    }

    private static bool HasNoMetadata(ImageSubBlock subBlock)
    {
      return !subBlock.Metadata.HasTags;
    }

    /// <summary>
    /// Gets a base value for metadata computation. The first non default value is stored
    /// inside the metadata storage and for all further accesses, the stored value is returned.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="currentValue"></param>
    /// <param name="id">Identifier serving as suffix to the key name.</param>
    /// <param name="getBaseValue"></param>
    /// <param name="baseName"></param>
    /// <param name="isDefaultValue"></param>
    /// <param name="initialValue"></param>
    /// <returns></returns>
    private T GetMeasurementBaseValueAndAddIfMissing<T>(T currentValue, int id, Func<int, T> getBaseValue, string baseName, Func<T, bool> isDefaultValue, T initialValue)
    {
      var baseValue = initialValue;

      // A read lock is taken first; a write lock only when no base is stored yet.
      this.Container.PerformAction(() =>
      {
        baseValue = getBaseValue(id);
      }, Access.Read);

      if (isDefaultValue(baseValue))
      {
        this.Container.PerformAction(() =>
        {
          // Read whole value again, may have changed in other thread
          baseValue = getBaseValue(id);
          if (isDefaultValue(baseValue))
          {
            // Value have to be updated in storage
            var storage = this.Metadata.Information.Storage.OpenPath("Measurement/BaseValues");
            storage.SetElementValue(baseName + id.ToString(), currentValue);
            baseValue = currentValue;
          }
        }, Access.Insert);
      }

      return baseValue;
    }

    private ImageMetadataNodeCollection GetAllMetadataNodes()
    {
      ImageMetadataNodeCollection nodes = null;

      if (this.Metadata != null)
      {
        nodes = this.Metadata.MetadataNodes;
      }

      return nodes;
    }

    private ImageMetadataNodeCollection InternalGetMetadataNodes(SubsetBounds bounds)
    {
      var nodes = this.GetAllMetadataNodes();

      if ((nodes == null) || (nodes.Count == 0))
      {
        return new ImageMetadataNodeCollection();
      }

      var result = nodes;
      var targetBounds = new SubsetBounds();
      targetBounds.Union(this.localBounds);

      if (bounds != null)
      {
        targetBounds.Intersect(bounds);
      }

      if (result == null)
      {
        return new ImageMetadataNodeCollection();
      }

      result = result.GetSubset(targetBounds);

      return result;
    }


    private DateTime InternalGetImageBaseTime(int id)
    {
      var document = this.Container as ImageDocument;
      if (document == null)
      {
        return DateTime.MinValue;
      }
      var storage = document.Metadata.Information.Storage.FindPath("Measurement/BaseValues");
      if (storage == null)
      {
        return DateTime.MinValue;
      }
      var time = storage.GetElementValue("ImageBaseTime" + id.ToString());

      if (time is DateTime)
      {
        return (DateTime)time;
      }

      if (time is string)
      {
        // A stored string is parsed as round-trip format, with the current time as fallback.
        var result = ((string)time).GetDateTimeFromRoundTripFormatString(DateTime.Now);

        return result;
      }
      return DateTime.MinValue;
    }

    private double InternalGetImageBaseFocus(int id)
    {
      var containerReference = this.Container;
      if (containerReference == null)
      {
        // Without a container or stored value the base focus is 0, so the relative focus equals
        // the absolute focus.
        return 0;
      }
      var storage = containerReference.Metadata.Information.Storage.FindPath("Measurement/BaseValues");
      if (storage == null)
      {
        return 0;
      }
      // This key ("ImageBaseFocusPosition") is the ZVI tag key the import stores and the one
      // written by GetMeasurementBaseValueAndAddIfMissing.
      var focus = storage.GetElementValue("ImageBaseFocusPosition" + id.ToString());
      double result;
      if (focus is double)
      {
        return ((double)focus);
      }

      if (focus is string)
      {
        try
        {
          result = Convert.ToDouble((string)focus, CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
          result = double.NaN;
        }
      }
      else
      {
        return 0;
      }

      return result;
    }

    private TimeSpan InternalCalculateImageRelativeTime(int id)
    {
      var imageBaseTime = this.InternalGetImageBaseTime(id);
      var imageTime = this.AcquisitionTime;


      // if any of the times isn't known, mark and exclude the relative time as calculation not possible
      if (imageBaseTime == DateTime.MinValue || imageTime == DateTime.MinValue)
      {
        return TimeSpan.Zero;
      }

      var ts = imageTime - imageBaseTime;

      return ts;
    }

    private string InternalCalculateImageRelativeFocus(int id)
    {
      var baseFocus = this.InternalGetImageBaseFocus(id);
      double imageFocus = this.FocusPosition;

      if (!double.IsNaN(imageFocus) && !double.IsNaN(baseFocus))
      {
        double v = imageFocus - baseFocus;

        if (Math.Abs(v) > double.Epsilon)
        {
          return DistanceUnitItem.FromMicrometers(imageFocus - baseFocus).Text;
        }
        else
        {
          return "0";
        }
      }

      return string.Empty;
    }

    private void DisposeMetadata()
    {
      this.privateMetadataStore = null;
    }

    private SubsetBounds GetBoundsForSingleScene()
    {
      var bounds2 = this.Bounds.Clone();
      bounds2.SizeS = 1;
      var subBlocks = this.GetSubBlocks(bounds2);
      if (subBlocks != null)
      {
        return subBlocks.GetBounds();
      }

      return null;
    }

    private SubsetBounds GetBoundsForSingleTile(int startM)
    {
      var bounds2 = this.Bounds.Clone();
      bounds2.StartM = startM;
      bounds2.SizeM = 1;
      var subBlocks = this.GetSubBlocks(bounds2);
      if (subBlocks != null)
      {
        return subBlocks.GetBounds();
      }

      return null;
    }

    private double GetFocusPosition(ImageSubBlock subBlock)
    {
      double value = subBlock.Metadata.FocusPosition;
      if (double.IsNaN(value))
      {
        var dimensions = this.Metadata.Information.Image.Dimensions;
        if (dimensions.HasZ && dimensions.Z.HasValidData)
        {
          value = dimensions.Z.GetAbsolutePosition(subBlock.Bounds.StartZ);
        }
      }

      return value;
    }
    #endregion
  }
}
