/*
 * Builds CziImageContainer instances around an imaging-library ImageDocument in three ways:
 * opening a file, laying out empty sub-blocks from scope specifications or a StackDescription, or
 * wrapping a document the caller already has. Every path ends in the private Wrap. Wrap first
 * checks that the document's pixel type converts under the factory's extended-pixel-type setting.
 * It then hands the document, the callbacks and the sub-block cache to a new container. Because
 * one cache instance goes to every container a factory makes, SubBlockCacheSizeBytes limits all of
 * them together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace calnera.ImageAbstraction.Czi;

public sealed class CziImageContainerFactory
{
    /// <summary>
    /// Passed unchanged to every container; the constructor rejects null with
    /// ArgumentNullException.
    /// </summary>
    private readonly ICziImageContainerCallbacks callbacks;
    /// <summary>
    /// Shared by all containers this factory produces; when the constructor receives null, a
    /// SubBlockCache built with a null argument is used instead.
    /// </summary>
    private readonly ISubBlockCache cache;
    /// <summary>
    /// Decides whether Validate accepts the wider set of pixel types, and is also passed on to each
    /// container.
    /// </summary>
    private readonly bool extendedPixelTypeSupport;

    /// <summary>
    /// The public constructor always gets the default cache, since a custom cache can only be
    /// supplied through the internal overload.
    /// </summary>
    public CziImageContainerFactory(ICziImageContainerCallbacks callbacks, bool extendedPixelTypeSupport)
        : this(callbacks, cache: null, extendedPixelTypeSupport)
    {
    }


    internal CziImageContainerFactory(ICziImageContainerCallbacks callbacks, ISubBlockCache cache, bool extendedPixelTypeSupport)
    {
        this.callbacks = callbacks ?? throw new System.ArgumentNullException(nameof(callbacks));
        this.cache = cache ?? new SubBlockCache(null);
        this.extendedPixelTypeSupport = extendedPixelTypeSupport;
    }

    public bool IsDisposed { get; private set; }

    /// <summary>
    /// Reads and writes the limit on the shared cache, so a change applies to containers already
    /// created by this factory as well as to later ones.
    /// </summary>
    public long SubBlockCacheSizeBytes
    {
        get => cache.MaxCacheSize;
        set => cache.MaxCacheSize = value;
    }

    /// <summary>
    /// alignToZero is passed inverted as the X/Y alignment lock, so true leaves alignment unlocked.
    /// The file is opened before Wrap validates it, so an unsupported pixel type surfaces as
    /// FileFormatException only after opening.
    /// </summary>
    public CziImageContainer Open(string filename, bool readOnly, bool alignToZero, bool usesChannelSpecificPixelType = false)
    {
        Zenlelio.Micro.Imaging.ImageDocument document = new();
        Zenlelio.Micro.Imaging.ImageOpeningOptions options = new()
        {
            IsAlignXYLocked = !alignToZero,
            IsReadOnly = readOnly
        };
        document.Open(filename, options);
        return Wrap(document, readOnly, usesChannelSpecificPixelType);
    }

    /// <summary>
    /// Builds an in-memory document with one sub-block per channel, Z, T and tile of each spec,
    /// then drops degenerate 5D dimensions and fills channel metadata. A duplicate ScopeIndex
    /// throws ArgumentException. The M index of each sub-block is the tile's position in the tiling
    /// result, so the tiles of one plane are numbered 0, 1, 2 and so on.
    /// </summary>
    public CziImageContainer Create(IEnumerable<CziScopeSpec> imageSpecs, System.Func<Int32Rect, IEnumerable<Int32Rect>> tilingStrategy = null, string compressionMethod = null)
    {
        Zenlelio.Micro.Imaging.ImageDocument imageDocument = new();
        // Without a strategy, planes are cut into tiles of at most 1024x1024.
        tilingStrategy ??= GetDefaultTilingStrategy(true);
        HashSet<Image5dDimensions> dimensions = [];

        foreach (CziScopeSpec spec in imageSpecs)
        {
            if (!dimensions.Add(spec.ScopeIndex))
            {
                throw new ArgumentException("All Image5dDimensions in imageSpecs must be unique.", nameof(imageSpecs));
            }

            // The scope index supplies the coordinates of the other dimensions. The C, T, Z and M
            // sizes are forced to 1 because each sub-block covers exactly one index in each of
            // these dimensions.
            Zenlelio.Micro.Imaging.SubsetBounds specSubsetBounds = spec.ScopeIndex.ToSubsetBounds();
            specSubsetBounds.SizeC = 1;
            specSubsetBounds.SizeT = 1;
            specSubsetBounds.SizeZ = 1;
            specSubsetBounds.SizeM = 1;

            global::System.Windows.Int32Rect specBounds = new global::System.Windows.Int32Rect(spec.Bounds.X, spec.Bounds.Y, spec.Bounds.SizeX, spec.Bounds.SizeY);
            // Materialized once so the same tile list is reused for every C, Z and T combination.
            var tiles = tilingStrategy(specBounds).ToArray();

            // Example: a spec with SizeC 2, SizeZ 3 and SizeT 1 whose plane is cut into two tiles
            // yields 2*3*1*2 = 12 sub-blocks.
            foreach (var (c, z, t, m, tile) in
                from c in Enumerable.Range(spec.Bounds.C, spec.Bounds.SizeC)
                from z in Enumerable.Range(spec.Bounds.Z, spec.Bounds.SizeZ)
                from t in Enumerable.Range(spec.Bounds.T, spec.Bounds.SizeT)
                from tileAndM in tiles.Select((tile, m) => (tile, m))
                select (c, z, t, tileAndM.m, tileAndM.tile))
            {
                Zenlelio.Micro.Imaging.SubsetBounds tileBounds = specSubsetBounds.Clone();
                tileBounds.StartC = c;
                tileBounds.StartZ = z;
                tileBounds.StartT = t;
                tileBounds.StartX = tile.X;
                tileBounds.SizeX = tile.Width;
                tileBounds.StartY = tile.Y;
                tileBounds.SizeY = tile.Height;
                tileBounds.StartM = m;
                // The pixel type is looked up per channel, so channels of one spec may differ.
                var subBlock = new Zenlelio.Micro.Imaging.ImageSubBlock(CziConvert.ConvertPixelType(spec.PixelTypeForChannel(c)), tileBounds);
                imageDocument.SubBlocks.Add(subBlock);
            }
        }

        // Bounds are recomputed from the sub-blocks just added. Any 5D dimension that then starts
        // at 0 with size 1 is marked invalid on the document and on every sub-block, so
        // single-plane dimensions are treated as absent.
        imageDocument.RecalculateBounds();
        // Iterates over an array copy of the bounds while SetValid changes the document's bounds.
        foreach (var bound in imageDocument.Bounds.ToArray())
        {
            if (bound.Start == 0 && bound.Size == 1 && Image5dDimensions.IsImage5dDimension(bound.Dimension))
            {
                imageDocument.Bounds.SetValid(bound.Dimension, false);
                foreach (var sb in imageDocument.SubBlocks)
                {
                    sb.Bounds.SetValid(bound.Dimension, false);
                }
            }
        }

        // Must follow the pruning above, because metadata is synchronized from the document's
        // current bounds.
        InitMetadata(imageDocument);

        // Created documents are always writable and always use per-channel pixel types.
        return Wrap(imageDocument, readOnly: false, usesChannelSpecificPixelType: true, compressionMethod: compressionMethod);
    }

    /// <summary>
    /// Rejects stacks whose scopes differ in pixel size, because the container stores only one
    /// pixel size, taken from the first scope. An empty scope list leaves the pixel size unset.
    /// </summary>
    public CziImageContainer Create(StackDescription stackDescription)
    {
        CheckPixelSize(stackDescription);
        var specs = CziScopeSpec.ConvertStackDescription(stackDescription);
        var container = Create(specs, tilingStrategy: GetDefaultTilingStrategy(stackDescription.UseTiling), stackDescription.Compression);
        if (stackDescription.Scopes.Count > 0)
        {
            container.SetPixelSize(stackDescription.Scopes[0].PixelSize);
        }
        return container;
    }

    /// <summary>
    /// Channels that lack a component bit count get one derived from that channel's pixel type,
    /// read through a freshly created accessor.
    /// </summary>
    private static void InitMetadata(Zenlelio.Micro.Imaging.ImageDocument imageDocument)
    {
        imageDocument.Metadata.SynchronizeFrom(imageDocument, imageDocument.Bounds);
        var channels = imageDocument.Metadata.Information.Image.Dimensions.Channels;
        for (int channelIndex = 0; channelIndex < channels.Count; channelIndex++)
        {
            Zenlelio.Micro.Metadata.DimensionChannelMetadata channel = channels[channelIndex];
            if (!channel.HasComponentBitCount)
            {
                channel.ComponentBitCount = Zenlelio.Micro.Imaging.PixelHelper.GetComponentBitCount(imageDocument.CreateAccessor().GetChannelPixelType(channelIndex, true));
            }
        }
    }

    /// <summary>
    /// With tiling, rectangles are split by a fixed-size 1024x1024 strategy; without it, each plane
    /// becomes a single tile equal to its bounds.
    /// </summary>
    private static System.Func<Int32Rect, IEnumerable<Int32Rect>> GetDefaultTilingStrategy(bool useTiling = true)
    {
        return useTiling
            ? new calnera.ImageAbstraction.Czi.Tiling.MaxSizeFixedSizeTilingStrategy(1024, 1024).CreateTiles
            : x => new Int32Rect[] { x };
    }

    /// <summary>
    /// Collects the (X, Y, Z) pixel sizes into a set and throws when more than one distinct tuple
    /// remains, listing all of them in the message. Zero or one scope always passes.
    /// </summary>
    private static void CheckPixelSize(StackDescription stackDescription)
    {
        var pixelSizes = stackDescription.Scopes.Select(scope => (scope.PixelSize.X, scope.PixelSize.Y, scope.PixelSize.Z)).ToHashSet();
        if (pixelSizes.Count > 1)
        {
            throw new ArgumentException(
                $"All scopes must have the same pixel size for CZI, but [{string.Join(", ", pixelSizes)}] are not equal.",
                nameof(stackDescription));
        }
    }

    /// <summary>
    /// Public overload for documents opened elsewhere; it sets no compression method.
    /// </summary>
    public CziImageContainer Wrap(Zenlelio.Micro.Imaging.ImageDocument document, bool readOnly = false, bool usesChannelSpecificPixelType = false)
    {
        return Wrap(document, readOnly, usesChannelSpecificPixelType, compressionMethod: null);
    }

    private CziImageContainer Wrap(Zenlelio.Micro.Imaging.ImageDocument document, bool readOnly, bool usesChannelSpecificPixelType, string compressionMethod)
    {
        Validate(document);
        return new CziImageContainer(document, callbacks, cache, usesChannelSpecificPixelType, extendedPixelTypeSupport, readOnly)
        {
            CompressionOrNull = compressionMethod
        };
    }

    /// <summary>
    /// Converting the document's pixel type is the only check; any exception from the conversion is
    /// rethrown as FileFormatException with the original message.
    /// </summary>
    private void Validate(Zenlelio.Micro.Imaging.ImageDocument imageDocument)
    {
        try
        {
            _ = CziConvert.ConvertPixelType(imageDocument.PixelType, extendedPixelTypeSupport);
        }
        catch (System.Exception e)
        {
            // CZI file contains an invalid pixel type
            throw new FileFormatException(e.Message);
        }
    }
}
