/*
 * Identifies an image inside a CZI document by the dimensions outside X, Y, C, Z, T and M, and
 * converts that index to and from SDK subset bounds. Group derives each sub-block's index through
 * For, which treats dimensions not marked valid as 0 and rejects sizes other than 1, then collects
 * blocks under their index in first-seen order.
 */
namespace calnera.ImageAbstraction.Czi;

using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.Micro.Imaging;

public readonly record struct Image5dDimensions(
    int Rotation,
    int Scene,
    int Phase,
    int Illumination,
    int View,
    int Block)
{
    /// <summary>
    /// True for every dimension except None, X, Y, C, Z, T and M.
    /// </summary>
    public static bool IsImage5dDimension(ImageDimension dimension)
    {
        return dimension switch
        {
            ImageDimension.None or
                ImageDimension.X or
                ImageDimension.Y or
                ImageDimension.C or
                ImageDimension.Z or
                ImageDimension.T or
                ImageDimension.M => false,
            _ => true
        };
    }

    public SubsetBounds ToSubsetBounds()
    {
        // Each dimension becomes a range of size 1 starting at the stored index.
        return new SubsetBounds
        {
            StartR = Rotation,
            SizeR = 1,
            StartS = Scene,
            SizeS = 1,
            StartH = Phase,
            SizeH = 1,
            StartI = Illumination,
            SizeI = 1,
            StartV = View,
            SizeV = 1,
            StartB = Block,
            SizeB = 1,
        };
    }

    public static Image5dDimensions FromSubsetBounds(SubsetBounds bounds)
    {
        ArgumentNullException.ThrowIfNull(bounds);

        // Dimensions not marked valid in the bounds become 0.
        return new Image5dDimensions(
            bounds.ValidR ? bounds.StartR : default,
            bounds.ValidS ? bounds.StartS : default,
            bounds.ValidH ? bounds.StartH : default,
            bounds.ValidI ? bounds.StartI : default,
            bounds.ValidV ? bounds.StartV : default,
            bounds.ValidB ? bounds.StartB : default
        );
    }

    public static IList<KeyValuePair<Image5dDimensions, ImageSubBlockCollection>> Group(
        IEnumerable<ImageSubBlock> blocks)
    {
        var pairs = new List<KeyValuePair<Image5dDimensions, ImageSubBlockCollection>>();

        // The previous block's collection is cached so runs of equal indexes skip the linear
        // search; the default start key is harmless because lastCollection begins null.
        var lastDims = default(Image5dDimensions);
        ImageSubBlockCollection? lastCollection = null;
        foreach (var block in blocks)
        {
            var dims = For(block);

            if (dims != lastDims)
            {
                lastDims = dims;
                lastCollection = null;
            }

            if (lastCollection is null)
            {
                // A key seen earlier but not just before is found again, so keys A, A, B, A give
                // two pairs, A holding three blocks.
                var index = pairs.FindIndex(pair => pair.Key == dims);
                if (index < 0)
                {
                    lastCollection = [];
                    pairs.Add(new KeyValuePair<Image5dDimensions, ImageSubBlockCollection>(dims,
                        lastCollection));
                }
                else
                {
                    lastCollection = pairs[index].Value;
                }
            }

            lastCollection.Add(block);
        }

        return pairs;
    }

    private static Image5dDimensions For(ImageSubBlock block)
    {
        ArgumentNullException.ThrowIfNull(block);

        var bounds = block.Bounds;

        var r = 0;
        if (bounds.ValidR)
        {
            r = bounds.StartR;
            CheckSize(block, bounds.SizeR, 'R');
        }

        var s = 0;
        if (bounds.ValidS)
        {
            s = bounds.StartS;
            CheckSize(block, bounds.SizeS, 'S');
        }

        var h = 0;
        if (bounds.ValidH)
        {
            h = bounds.StartH;
            CheckSize(block, bounds.SizeH, 'H');
        }

        var i = 0;
        if (bounds.ValidI)
        {
            i = bounds.StartI;
            CheckSize(block, bounds.SizeI, 'I');
        }

        var v = 0;
        if (bounds.ValidV)
        {
            v = bounds.StartV;
            CheckSize(block, bounds.SizeV, 'V');
        }

        var b = 0;
        if (bounds.ValidB)
        {
            b = bounds.StartB;
            CheckSize(block, bounds.SizeB, 'B');
        }

        return new Image5dDimensions(r, s, h, i, v, b);
    }

    private static void CheckSize(ImageSubBlock block, int size, char dimension)
    {
        // Any valid dimension must span exactly one index; a block covering two scenes throws
        // FileFormatException.
        if (size != 1)
        {
            throw new FileFormatException(
                $"Subblock {block} has size {size} in {dimension}, only size 1 is supported.");
        }
    }
}
