/*
 * Builds a region mask from the voxels of a processing block whose intensities pass a threshold
 * test. NullableExtrema holds optional lower and upper thresholds per component. UpdateRange turns
 * them into per-component predicates wrapped in Thresholder objects. For compound pixel types
 * these are combined by AndThresholder, so every component must pass. Process binds the
 * thresholder to the block's buffer and scans the region row by row, adding each run of passing
 * pixels to a shared mask builder.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using calnera.analysis.core;
using calnera.analysis.segmentation.operations;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.processing.data;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.analysis.segmentation.utils;
using calnera.analysis.segmentation.creators.thresholding;

namespace calnera.analysis.segmentation.creators
{
	/// <summary>
	/// Either threshold may be null, but UpdateRange rejects the case where both are.
	/// </summary>
	public record struct NullableExtrema(IntensityThreshold LowerThreshold, IntensityThreshold UpperThreshold)
	{
		/// <summary>
		/// Returns a copy in which every component value is clamped into [0, MaxValue] of the pixel
		/// type. With a maximum of 255, 300 becomes 255 and -5 becomes 0. Null thresholds stay
		/// null.
		/// </summary>
		public NullableExtrema ClampExtrema(PixelType pixelType)
		{
			static IntensityThreshold? ClampValue(IntensityThreshold? value, double max)
			{
				if (value is null)
					return null;
				var result = new IntensityThreshold();
				foreach(var kv in value)
					result[kv.Key] = Math.Max(0, Math.Min(max, kv.Value));
				return result;
			}
			var max_val = pixelType.Info().MaxValue;
			return new NullableExtrema()
			{
				LowerThreshold = ClampValue(this.LowerThreshold, max_val),
				UpperThreshold = ClampValue(this.UpperThreshold, max_val)
			};
		}
	}

	/// <summary>
	/// Tests one component, or the average gray value, of a pixel against a predicate. Init must
	/// run before Valid so the accessor reads the current block's buffer.
	/// </summary>
	internal class Thresholder : IThresholder
	{
		IManagedPixelDataAccessor accessor;
		Func<double, bool> predicate;

		public Thresholder(IManagedPixelDataAccessor accessor, Func<double, bool> predicate)
		{
			this.accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
			this.predicate = predicate ?? throw new ArgumentNullException(nameof(predicate));
		}

		public void Init(ProcessingBlock block)
		{
			this.accessor.Init(block.Buffer);
		}

		public bool Valid(int index)
		{
			return this.predicate(this.accessor.GetValue(index));
		}
	}

	public class ThresholdingRegionMaskCreator : BaseProcessingStep
	{
		IThresholder m_thresholder;

		public ThresholdingRegionMaskCreator(PixelType pixelType, NullableExtrema extrema, IntensityThresholdInversion invertedComponents = null, bool useHSI = false)
		{
			UpdateRange(pixelType, extrema, invertedComponents, useHSI);
		}


		public void UpdateRange(PixelType pixelType, NullableExtrema extrema, IntensityThresholdInversion invertedComponents = null, bool useHSI = false)
		{
			// Clamping is skipped for HSI, where hue bounds are later scaled by MaxValueRestricted
			// / 360. Clamping them to the pixel maximum first would cut hue bounds above that
			// maximum.
			if (!useHSI)
				extrema = extrema.ClampExtrema(pixelType);
			if (extrema.LowerThreshold is null && extrema.UpperThreshold is null)
				throw new ArgumentNullException("Either LowerThreshold or UpperThreshold have to be set.");
			var pixelTypeInfo = pixelType.Info();
			var compoundInfo = pixelTypeInfo as ICompoundPixelTypeInformation;
			// Compound types get one thresholder per component. With HSI, a BGR component's bounds
			// and predicate come from its HSI counterpart, while the accessor still reads the
			// component's own index.
			if (compoundInfo is not null)
			{
				this.m_thresholder = new AndThresholder(compoundInfo.Components.Select(c =>
				{
					IPixelTypeComponent component = c;
					if (useHSI && PixelTypeComponent.BGRToHSI.TryGetValue(c, out var hsiComponent))
						component = hsiComponent;
					var predicate = PredicateFromExtrema(pixelType, component, extrema.LowerThreshold?[component], extrema.UpperThreshold?[component]);
					return new Thresholder(ManagedPixelDataAccessor.CreateAccessor(pixelType, PixelDataAccess.Component, compoundInfo.GetComponentIndex(c)), predicate);
				}).ToArray());
				return;
			}
			// Single-channel types test the average gray value against the Value thresholds.
			var predicate2 = PredicateFromExtrema(pixelType, PixelTypeComponent.Value, extrema.LowerThreshold?.Value, extrema.UpperThreshold?.Value);
			this.m_thresholder = new Thresholder(ManagedPixelDataAccessor.CreateAccessor(pixelType, PixelDataAccess.AverageGrayValue, 0), predicate2);
			return;

			// Scales the bounds into pixel units: hue by MaxValueRestricted / 360, saturation by
			// MaxValueRestricted, and other components by 1. With MaxValueRestricted 255, a hue
			// bound of 180 becomes 127.5 and a saturation bound of 0.5 also becomes 127.5. Bounds
			// are inclusive. An inverted component passes only values strictly outside both
			// bounds, and inversion applies only when both bounds are set.
			Func<double, bool> PredicateFromExtrema(PixelType pixelType, IPixelTypeComponent component, double? lower, double? upper)
			{
				double scalar = 1.0;
				if (component.IsHue)
					scalar = pixelType.Info().MaxValueRestricted / 360;
				else if (component.IsSaturation)
					scalar = pixelType.Info().MaxValueRestricted;
				if (lower is not null)
				{
					if (upper is not null)
					{
						lower *= scalar;
						upper *= scalar;
						if (invertedComponents is not null && invertedComponents.Contains(component))
							return (v) => v < lower || upper < v;
						else
							return (v) => lower <= v && v <= upper;
					}
					else
					{
						lower *= scalar;
						return (v) => lower <= v;
					}
				}
				else if (upper is not null)
				{
					upper *= scalar;
					return (v) => v <= upper;
				}
				// Reached when this component has neither bound, even if other components have
				// bounds.
				throw new ArgumentNullException($"Either {nameof(lower)} or {nameof(upper)} have to be set for component{component.Name}.");
			}
		}

		/// <summary>
		/// On success, mask holds every passing run of the region. It stays null when the scan is
		/// canceled.
		/// </summary>
		public OperationResult Process(ProcessingBlock block, BlockBounds region, out RegionMask3D mask, IProgressMonitor monitor)
		{
			mask = null;
			try
			{
				monitor.BeginTask("Extracting objects", region.SizeY * region.SizeZ);

				// Must come before the scan, since Valid reads through the accessor bound here to
				// block.Buffer.
				this.m_thresholder.Init(block);
				var options = CurrentParallelOptions(monitor.Token);
				RegionMask3DBuilderConcurrent maskBuilder;
				if (region.SizeZ == 1)
				{
					maskBuilder = new RegionMask3DBuilderConcurrent(true);
					Parallel.For(0, region.SizeY, options, y => ExtractObjectsLinewise(y, block, region, maskBuilder, monitor));

					if (monitor.IsCanceled)
						return OperationResult.Canceled();
				}
				else
				{
					maskBuilder = new RegionMask3DBuilderConcurrent(false);
					Parallel.For(0, region.SizeZ, options, z => ExtractObjectsPlanewise(z, block, region, maskBuilder, monitor));

					if (monitor.IsCanceled)
						return OperationResult.Canceled();
				}

				mask = maskBuilder.GetRegionMask3D();
				monitor.Done();
				return OperationResult.Ok();
			}
			catch (OperationCanceledException)
			{
				return OperationResult.Canceled();
			}
		}


		/// <summary>
		/// Region coordinates are absolute while the buffer covers block.Bounds, so the starting
		/// index adds the region's offset inside the block. Example: a block at origin 0,0,0 with
		/// SizeX 100 and SizeY 50, a region with X1 10, Y1 5 and Z1 2, and y = 3 give ((2 * 50 + 3
		/// + 5) * 100 + 10) = 10810.
		/// </summary>
		protected void ExtractObjectsLinewise(
			int y,
			ProcessingBlock block,
			BlockBounds region,
			RegionMask3DBuilderConcurrent mask,
			IProgressMonitor monitor)
		{
			var blocksBounds = block.Bounds;
			int xOff = (region.X1 - blocksBounds.X1);
			int yOff = (region.Y1 - blocksBounds.Y1);
			int offset = (((region.Z1 - blocksBounds.Z1) * blocksBounds.SizeY + y + yOff) * blocksBounds.SizeX + xOff);

			bool prevPixel = false;
			int x1 = 0, x2 = 0;
			int z = region.Z1;
			int Y = y + region.Y1;
			int X = region.X1;

			for (int i = 0; i < region.SizeX; i++)
			{
				bool pixel = this.m_thresholder.Valid(offset);
				// x2 trails the last passing pixel, so a stored run [x1, x2] is inclusive. The
				// first failing pixel after a run stores it.
				if (prevPixel)
				{
					if (pixel == prevPixel)
						//Allowed pixel block, extend width
						x2 = X;
					else
						//Allowed pixel block ended, store it
						mask.AddScanlineItem(Y, z, new ScanlineItem
						{
							X1 = x1,
							X2 = x2
						});
				}
				else if (pixel)
				{
					//Allowed pixel found
					//start new pixel block
					x1 = X;
					x2 = X;
				}
				prevPixel = pixel;
				X++;
				offset++;
			}

			// Flushes a run that reaches the region's last column.
			if (prevPixel)
				mask.AddScanlineItem(Y, z, new ScanlineItem
				{
					X1 = x1,
					X2 = x2
				});
		}


		/// <summary>
		/// Scans one plane by narrowing the region to that single absolute Z. The linewise scan
		/// uses it for both the buffer offset and the stored z, and cancellation is checked after
		/// each row.
		/// </summary>
		protected void ExtractObjectsPlanewise(
			int z,
			ProcessingBlock block,
			BlockBounds region,
			RegionMask3DBuilderConcurrent mask,
			IProgressMonitor monitor)
		{
			int Z = z + region.Z1;
			var subRegion = region with { Z1 = Z, Z2 = Z };
			for (int y = 0; y < region.SizeY; y++)
			{
				ExtractObjectsLinewise(y, block, subRegion, mask, monitor);
				if (monitor.IsCanceled)
					return;
			}
		}
	}
}
