/*
 * Measures the largest circle that fits inside a segment's combined 2D region, in micrometers, and
 * exposes it as an indexable feature record. Both CalculateCacheValue and CalculateFeature union
 * all geometry masks of the object, reject empty input and call the static CalculateDisk.
 * CalculateDisk first erodes the mask step by step to find its deepest part, then hands a cropped
 * binary image to the inner-sphere evaluator, tiling the work when the image would be too large.
 * The cached form is a version byte followed by three doubles, which CreateFeatureFromCacheValue
 * reads back in the same order. The pixel-unit descriptors reuse CalculateDisk and this byte
 * layout.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using Point2D = calnera.objectstore.math.Point2D;
using calnera.objectstore.regionmask;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using calnera.units;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using RegionMasks = calnera.objectstore.regionmask;
using Geometries = calnera.objectstore.geometry;

namespace calnera.objectstore.featureprovider
{
	/// <summary>
	/// Holds one circle result; the indices 0 to 3 used by GetDoubleValue and GetStringValue match
	/// the order numbers in the LengthFeatureMember attributes.
	/// </summary>
	[GenerateIndexAccessor]
	public record InnerDiskFeature : IFeature
	{
		[LengthFeatureMember("Center X", 0)]
		public double CenterX { get; init; } = 0;
		[LengthFeatureMember("Center Y", 1)]
		public double CenterY { get; init; } = 0;
		[LengthFeatureMember("Radius", 2)]
		public double Radius { get; init; } = 0;
		/// <summary>
		/// Derived, not stored, so it never appears in the cache bytes; a radius of 2.5 gives 5.0.
		/// </summary>
		[LengthFeatureMember("Diameter", 3)]
		public double Diameter => 2 * Radius;
		/// <summary>
		/// No member of this feature is an integer, so every index is rejected.
		/// </summary>
		public long? GetInt64Value(int index)
		{
			throw new ArgumentOutOfRangeException(nameof(index));
		}

		public double GetDoubleValue(int index)
		{
			switch (index)
			{
				case 0:
					return CenterX;
				case 1:
					return CenterY;
				case 2:
					return Radius;
				case 3:
					return Diameter;
				default:
					throw new ArgumentOutOfRangeException(nameof(index));
			} 
		}

		/// <summary>
		/// Formats with the invariant culture, so 1.5 prints as "1.5" whatever the thread culture
		/// is; index 3 is formatted from the computed Diameter.
		/// </summary>
		public string GetStringValue(int index)
		{
			switch (index)
			{
				case 0:
					return CenterX.ToString(CultureInfo.InvariantCulture);
				case 1:
					return CenterY.ToString(CultureInfo.InvariantCulture);
				case 2:
					return Radius.ToString(CultureInfo.InvariantCulture);
				case 3:
					return Diameter.ToString(CultureInfo.InvariantCulture);
				default:
					throw new ArgumentOutOfRangeException(nameof(index));
			}
		}

		/// <summary>
		/// Builds the record's text form, e.g. InnerDiskFeature { CenterX = 1, CenterY = 2, Radius
		/// = 3, Diameter = 6 }.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("InnerDiskFeature");
			builder.Append(" { ");
			if (PrintMembers(builder))
			{
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <summary>
		/// Unlike GetStringValue, these ToString calls use the current culture, so decimal
		/// separators follow the thread settings; the stack check throws
		/// InsufficientExecutionStackException instead of overflowing if printing recurses too
		/// deeply.
		/// </summary>
		protected virtual bool PrintMembers(StringBuilder builder)
		{
			RuntimeHelpers.EnsureSufficientExecutionStack();
			builder.Append("CenterX = ");
			builder.Append(this.CenterX.ToString());
			builder.Append(", CenterY = ");
			builder.Append(this.CenterY.ToString());
			builder.Append(", Radius = ");
			builder.Append(this.Radius.ToString());
			builder.Append(", Diameter = ");
			builder.Append(this.Diameter.ToString());
			return true;
		}
	}


	public class InnerDiskFeatureDescriptor : FeatureDescriptor<InnerDiskFeature>, ICachableFeatureDescriptor<InnerDiskFeature>
    {
		public const string ID = "calnera.analysis.features.inner-disk";
		internal const byte CurrentVersion = 1;
		/// <summary>
		/// 25 bytes: one version byte plus three doubles. CreateFeatureFromCacheValue rejects
		/// payloads whose version or size disagree, and the pixel-unit descriptors validate against
		/// these same constants.
		/// </summary>
		internal const int ResultSize = 1 + //version
										2 * sizeof(double) + // Center X, Center Y
										sizeof(double); // Radius
		
        public InnerDiskFeatureDescriptor()
            : base(ID, "Maximum Inscribed Circle Projection (XY/Z)")
        {
        }


        public override string Group => "Segments";

        /// <summary>
        /// True because the stored values depend on the object's pixel size, which GetRequiredParts
        /// also requests.
        /// </summary>
        public bool PixelSizeBased => true;


        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Geometry | ObjectParts.PixelSize;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            // Only object type ID 30 is accepted; every other type is unsupported.
            if (objectTypeID == 30)
            {
                return true;
            }
            return false;
        }

        public override InnerDiskFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
			// Goes through the shared FeatureCache singleton with this descriptor and the object
			// id instead of calling CalculateFeature directly.
			return FeatureCache.Instance.GetFeature<InnerDiskFeature>(this, objectId, context, token);
		}

		public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject, CancellationToken token)
		{
			// A missing object, or one without geometries, yields null, meaning no feature value.
			if (storageObject == null || storageObject.Geometries.Count == 0)
			{
				return null;
			}
			
			// Starts from the empty mask and unions each geometry's mask, so overlapping
			// geometries count once.
			RegionMasks.RegionMask regionMask = RegionMasks.RegionMask.Empty;
			foreach (Geometries.Geometry geometry in storageObject.Geometries)
			{
				RegionMasks.RegionMask currentMask = geometry.GetRegionMask();
				regionMask = RegionMasks.RegionMaskOperations.Union(regionMask, currentMask);
			}
			// Geometries whose masks are all empty still produce no result.
			if (regionMask.IsEmpty)
			{
				return null;
			}

			PixelSize pixelSize = context.GetPixelSize(storageObject);
			Sphere circle = CalculateDisk(regionMask, pixelSize, token);
			if (token.IsCancellationRequested || circle == null)
			{
				return null;
			}
            // Half a pixel is added to each center coordinate before storing; e.g. OriginX 10.0 µm
            // with a pixel width of 0.2 µm stores 10.1. The radius is stored unchanged, and the
            // order X, Y, radius must match the reads in CreateFeatureFromCacheValue.
            return ValueConverter.GetBytes(CurrentVersion, new double[]
			{
				circle.OriginX + 0.5 * pixelSize.X,
				circle.OriginY + 0.5 * pixelSize.Y,
				circle.Radius,
			});
		}

		public InnerDiskFeature CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
		{
			// IsValid is false when the payload's version or length disagrees with CurrentVersion
			// and ResultSize; null is then returned without reading any doubles.
			ValueExtractor extractor = new ValueExtractor(cacheValue, CurrentVersion, ResultSize);
			if (!extractor.IsValid)
			{
				return null;
			}

			// GetDouble reads sequentially, so these initializers must stay in the written order
			// X, Y, radius.
			return new InnerDiskFeature()
			{
				CenterX = Length.Micrometers(extractor.GetDouble()).Value,
				CenterY = Length.Micrometers(extractor.GetDouble()).Value,
				Radius = Length.Micrometers(extractor.GetDouble()).Value,
			};
		}


		// explicit calculation
		public InnerDiskFeature CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
        {
			// Same computation as CalculateCacheValue but uncached, and only SegmentObject
			// instances are measured; any other object yields null.
			SegmentObject segmentObject = context.GetObject(objectId) as SegmentObject;
			if (segmentObject == null || segmentObject.Geometries.Count == 0)
            {
				return null;
            }

			// combined region mask
			RegionMasks.RegionMask regionMask = RegionMasks.RegionMask.Empty;
			foreach (Geometries.Geometry geometry in segmentObject.Geometries)
			{
				RegionMasks.RegionMask currentMask = geometry.GetRegionMask();
				regionMask = RegionMasks.RegionMaskOperations.Union(regionMask, currentMask);
			}
			if (regionMask.IsEmpty)
            {
                return null;
            }

			// get circle
			PixelSize pixelSize = context.GetPixelSize(segmentObject);
			Sphere circle = CalculateDisk(regionMask, pixelSize, token);
			if (token.IsCancellationRequested || circle == null)
			{
				return null;
			}
			// The half-pixel shift matches CalculateCacheValue, so cached and explicit results
			// agree.
			return new InnerDiskFeature()
			{
				CenterX = Length.Micrometers(circle.OriginX + 0.5 * pixelSize.X).Value,
				CenterY = Length.Micrometers(circle.OriginY + 0.5 * pixelSize.Y).Value,
				Radius = Length.Micrometers(circle.Radius).Value,
			};
		}


		/// <summary>
		/// Limit on the pixel count of one working image (268,435,456); the image holds one byte
		/// per pixel, so this is also its byte size, and larger areas are tiled.
		/// </summary>
		public static long MaxRegionMaskSize = 2L << 27; // 2^28 bytes = 256 MB in memory
		/// <summary>
		/// Compared with the number of erosion steps (8191 at most). Beyond that, CalculateDisk
		/// measures only the eroded remainder and adds the eroded distance back.
		/// </summary>
		public static int MaxRadius = (1 << 13) - 1; // 2^13 - 1, support diameters of approximately 16kpx = 16384px

		/// <summary>
		/// Works in two phases. Erosion shrinks the mask until it vanishes, which yields the last
		/// non-empty remainder and the distance removed. The evaluator then runs on a padded window
		/// around that remainder. Callers check for an empty mask first; with an empty one the loop
		/// would still run one erosion.
		/// </summary>
		internal static Sphere CalculateDisk(RegionMasks.RegionMask regionMask, PixelSize pixelSize, CancellationToken token)
		{
			// step size
			double step = Math.Min(pixelSize.X, pixelSize.Y);

			// erode binary image until circle is found
			double xDistance = 0;
			// xDistance and yDistance accumulate physical distance per axis, so anisotropic pixels
			// are eroded at equal physical rates.
			double yDistance = 0;
			double totalDistance = 0;

			// calculate center in micrometers
			Point2D center = new Point2D(0.5 * (regionMask.Bounds.X1 + regionMask.Bounds.X2 + 1) * pixelSize.X,
										 0.5 * (regionMask.Bounds.Y1 + regionMask.Bounds.Y2 + 1) * pixelSize.Y);
			RegionMasks.RegionMask candidates;
			// candidates keeps the mask from before the current erosion; when remainder becomes
			// empty, candidates holds the deepest non-empty interior.
			RegionMasks.RegionMask remainder = regionMask;
			do
			{
				if (token.IsCancellationRequested)
				{
					return null;
				}
				candidates = remainder;
				xDistance += step;
				yDistance += step;
				totalDistance += step;

				int borderX = 0;
				int borderY = 0;
				// With step equal to the smaller pixel size, an axis is eroded by one pixel each
				// time its accumulator reaches that axis' pixel size. E.g. with X 0.5 µm and Y 1.0
				// µm, every step erodes X and every second step also erodes Y, so both axes shrink
				// 1 µm per two steps.
				if (xDistance >= pixelSize.X)
				{
					xDistance = 0;
					borderX = 1;
				}
				if (yDistance >= pixelSize.Y)
				{
					yDistance = 0;
					borderY = 1;
				}
				remainder = RegionMaskOperations.Erosion(candidates, borderX, borderY);
			} while (!remainder.IsEmpty);
			if (token.IsCancellationRequested)
			{
				return null;
			}
			// The final step emptied the mask, so it is removed from the total; a mask that
			// empties on the first erosion ends with totalDistance 0 and candidates equal to the
			// input.
			totalDistance -= step;

			// The radius of the maximum inscribed circle is less than the radius of the last erosion plus the maximum distance of pixel corners to pixel center.
			// The maximum distance from the ceenter of a pixel to its corner must be less or equal to the distance upper bound.
			int upperBoundOfRemainingRadii = (int)Math.Ceiling(totalDistance / step);
			// Very deep objects: the evaluator works on candidates alone, padded by 2 pixels, and
			// the distance eroded away is added back to the radius it finds.
			if (upperBoundOfRemainingRadii > MaxRadius)
            {
				int borderX = 2;
				int borderY = 2;
				// The area is computed in double so the product of two large ints cannot overflow.
				bool tiled = (double)(candidates.Bounds.SizeX + 2 * borderX) * (candidates.Bounds.SizeY + 2 * borderY) > MaxRegionMaskSize;
				Sphere result = tiled ? CalculateTiledDisk(candidates, //candidates to span tiles
															candidates, // candidates to detect disk center
															center,
															pixelSize,
															borderX, borderY, token) : // size of tiles
                                        CalculateDisk(candidates, // regionMask
                                                    center,
                                                    new Geometries.Bounds2D()
                                                    {
                                                        X1 = candidates.Bounds.X1 - borderX,
                                                        X2 = candidates.Bounds.X2 + borderX,
                                                        Y1 = candidates.Bounds.Y1 - borderY,
                                                        Y2 = candidates.Bounds.Y2 + borderY,
                                                    },
                                                    pixelSize, token);
                if (token.IsCancellationRequested || result == null)
                {
                    return null;
                }
                // Adds the eroded distance in micrometers, which matches physical units.
                result.Radius += totalDistance;
                return result;
            }

			// Sphere extends the calculation to adjacent tiles, if the initial distance bounds are not big enough.
			// This ensures that the calculated inner sphere matches or extends the elliptic candidate region mask.
			int additionalTileBorderX = (int)Math.Ceiling(totalDistance / pixelSize.X) + 1;
			int additionalTileBorderY = (int)Math.Ceiling(totalDistance / pixelSize.Y) + 1;

			// calculate disk for 2D projection
			if ((double)(candidates.Bounds.SizeX + 2 * additionalTileBorderX) * (candidates.Bounds.SizeY + 2 * additionalTileBorderY) > MaxRegionMaskSize)
			{
				// Tiles are laid out over candidates, but each tile crops the original regionMask.
				return CalculateTiledDisk(regionMask,
											candidates,
											center,
											pixelSize,
											additionalTileBorderX, additionalTileBorderY,
											token);
			}

			Geometries.Bounds2D diskBounds = new Geometries.Bounds2D()
			{
				X1 = candidates.Bounds.X1 - additionalTileBorderX,
				X2 = candidates.Bounds.X2 + additionalTileBorderX,
				Y1 = candidates.Bounds.Y1 - additionalTileBorderY,
				Y2 = candidates.Bounds.Y2 + additionalTileBorderY,
			};
			return CalculateDisk(regionMask, center, diskBounds, pixelSize, token);
		}

		/// <summary>
		/// Calculate inner disk for bigger objects by dividing bounding box into tiles.
		/// </summary>
		private static Sphere CalculateTiledDisk(RegionMasks.RegionMask regionMask, RegionMasks.RegionMask candidates, Point2D center, PixelSize pixelSize, int borderX, int borderY, CancellationToken token)
        {
			// each tile
			double minimumBucketSize = 0.0001 * pixelSize.Minimum; // in micrometers
			// Radii within 0.0001 of the smaller pixel size below the best (0.0001 µm for 1 µm
			// pixels) count as ties, and a tie goes to the origin closer to center.
			Sphere largestSphere = null;
			foreach (Geometries.Bounds2D tileBounds in GetTiles(candidates, borderX, borderY))
			{
				Sphere currentSphere = CalculateDisk(regionMask, center, tileBounds, pixelSize, token);
				if (token.IsCancellationRequested)
				{
					return null;
				}
				// Tiles where the fill or the evaluator produced nothing are skipped; if every
				// tile does, null is returned.
				if (currentSphere != null)
				{
					if (largestSphere == null)
					{
						largestSphere = currentSphere;
					}
					else
					{
						// A strictly larger radius always wins; a slightly smaller one within the
						// tolerance wins only when it lies closer to center.
						if (currentSphere.Radius > largestSphere.Radius)
                        {
							largestSphere = currentSphere;
						}
						else if (currentSphere.Radius > largestSphere.Radius - minimumBucketSize && Distance(currentSphere, center) < Distance(largestSphere, center))
						{
							largestSphere = currentSphere;
						}
					}
				}
			}
			return largestSphere;
		}

		/// <summary>
		/// Squared Euclidean distance; it only feeds comparisons, so the square root is skipped.
		/// </summary>
		private static double Distance(Sphere sphere, Point2D center)
		{
			double dx = sphere.OriginX - center.X;
			double dy = sphere.OriginY - center.Y;
			return dx * dx + dy * dy;
		}
		
		/// <summary>
		/// Yields tiles that cover the bounds of candidates without gaps, each widened by the
		/// border on every side, so neighboring tiles overlap by twice the border.
		/// </summary>
		private static IEnumerable<Geometries.Bounds2D> GetTiles(RegionMasks.RegionMask candidates, int borderX, int borderY)
        {
			// maximum tile size
			int requestedNumberOfSplits = (int)Math.Ceiling(
				(long)(candidates.Bounds.SizeX + 2 * borderX) * (candidates.Bounds.SizeY + 2 * borderY) / (double)MaxRegionMaskSize);
			// The request is ceil(padded area / MaxRegionMaskSize); e.g. a padded 30000 × 20000 =
			// 600,000,000 pixels gives 3.
			int[] splits = Compute2DSplits(candidates, requestedNumberOfSplits);

			// tile size
			double partialWidth = (double)candidates.Bounds.SizeX / splits[0];
			double partialHeight = (double)candidates.Bounds.SizeY / splits[1];

			// each tile
			for (int iy = 0; iy < splits[1]; iy++)
			{
				// Tile origins are truncated multiples of the fractional tile size, and the last
				// row and column take the remainder, so rounding leaves no pixel uncovered. E.g.
				// SizeX 10 in 4 splits gives x = 0, 2, 5, 7 and widths 2, 3, 2, 3.
				int y = (int)(iy * partialHeight);
				int height = (iy >= splits[1] - 1) ? candidates.Bounds.SizeY - y : (int)((iy + 1) * partialHeight) - y;
				for (int ix = 0; ix < splits[0]; ix++)
				{
					int x = (int)(ix * partialWidth);
					int width = (ix >= splits[0] - 1) ? candidates.Bounds.SizeX - x : (int)((ix + 1) * partialWidth) - x;
					yield return new Geometries.Bounds2D()
					{
						X1 = candidates.Bounds.X1 + x - borderX,
						X2 = candidates.Bounds.X1 + x + width - 1 + borderX,
						Y1 = candidates.Bounds.Y1 + y - borderY,
						Y2 = candidates.Bounds.Y1 + y + height - 1 + borderY,
					};
				}
			}
		}

		/// <summary>
		/// Doubles the split count on the axis whose current tile size is larger until the tile
		/// count reaches the request; ties go to X, and counts are powers of two. E.g. 30000 ×
		/// 20000 with a request of 3 becomes [2,1] (15000 × 20000), then [2,2], which gives 4
		/// tiles. A request of 1 or less returns [1,1].
		/// </summary>
		private static int[] Compute2DSplits(RegionMasks.RegionMask candidates, long requestedNumberOfSplits)
        {
			// initialize splits
			int[] splits = new int[2] { 1, 1 };
			int[] sizes = new int[2] { candidates.Bounds.SizeX, candidates.Bounds.SizeY };
			// split until enough splits
			while (splits[0] * (long)splits[1] < requestedNumberOfSplits)
			{
				// find longest axis
				int axis = 0;
				for (int c = 1; c < 2; c++)
                {
					if (sizes[axis] < sizes[c])
                    {
						axis = c;
                    }
				}
				
				// split
				splits[axis] *= 2;
				sizes[0] = candidates.Bounds.SizeX / splits[0];
				sizes[1] = candidates.Bounds.SizeY / splits[1];
			}
			
			return splits;
		}

		/// <summary>
		/// Renders the part of the mask inside bounds into a byte image, runs the inner-sphere
		/// evaluator on it, and returns the circle in the mask's own micrometer frame.
		/// </summary>
		private static Sphere CalculateDisk(RegionMasks.RegionMask regionMask, Point2D center, Geometries.Bounds2D bounds, PixelSize pixelSize, CancellationToken token)
		{
			// Block coordinates run from -1 to Size, so local 0 maps to bounds.X1 and a one-pixel
			// frame surrounds every side; the buffer length (SizeX + 2) * (SizeY + 2) must match
			// this.
			ProcessingBlock image = new ProcessingBlock()
			{
				Type = ImageAbstraction.PixelType.UInt8, // binary (0, 255)
				Bounds = new BlockBounds()
				{
					PixelSizeX = pixelSize.X,
					PixelSizeY = pixelSize.Y,
					PixelSizeZ = pixelSize.Z,
					T = 0,
					X1 = -1,
					X2 = bounds.SizeX,
					Y1 = -1,
					Y2 = bounds.SizeY,
					Z1 = 0,
					Z2 = 0
				},
				Buffer = new byte[(bounds.SizeX + 2) * (bounds.SizeY + 2)], // shared between threads
			};

			// draw region mask with background border of size one
			Geometries.Bounds2D localBounds = new Geometries.Bounds2D()
			{
				X1 = bounds.X1 - 1,
				X2 = bounds.X2 + 1,
				Y1 = bounds.Y1 - 1,
				Y2 = bounds.Y2 + 1,
			};
			// Cropping to bounds rather than localBounds keeps the frame at background even where
			// the object continues past the tile, so tile edges act as object boundaries; the
			// callers' padding accounts for this.
			RegionMasks.RegionMask croppedRegionMask = RegionMaskOperations.Crop(regionMask, bounds);

			// fill image buffer with 255 (background)
			(image.Buffer as byte[]).AsSpan().Fill(255); // net48 has no Array.Fill
			// Mask pixels are written as 0 over the 255 background; a failed fill returns null.
			if (!RegionMaskOperations.FillInBuffer(croppedRegionMask, localBounds, image.Buffer as byte[], 0, (byte)0))
			{
				return null;
			}
			if (token.IsCancellationRequested)
			{
				return null;
			}

			// measure
			double offsetX = bounds.X1 * pixelSize.X;
			double offsetY = bounds.Y1 * pixelSize.Y;
			// The bounding-box center is moved into the tile's local frame; e.g. center.X 15 µm
			// with bounds.X1 10 and a pixel width of 1 µm gives 5.
			InnerSphereSettings settings = new InnerSphereSettings()
			{
                CenterX = center.X - offsetX,
                CenterY = center.Y - offsetY,
                CenterZ = 0,
            };
            Sphere[] results = ProcessingExecutor.Evaluate<Sphere>(ImageEvaluationIdentifiers.InnerSphereEvaluatorId,
                new IProcessingSettings[] { settings },
                image, image.Bounds, new NullProgressMonitor(token), 1);
            // A null or empty result array yields null.
            Sphere sphere = results?.FirstOrDefault();

            if (token.IsCancellationRequested || sphere == null)
			{
				return null;
			}
			// Shifting back to the mask's frame makes results from different tiles comparable with
			// each other and with center.
			sphere.OriginX += offsetX;
			sphere.OriginY += offsetY;
			return sphere;
		}
	}
}
