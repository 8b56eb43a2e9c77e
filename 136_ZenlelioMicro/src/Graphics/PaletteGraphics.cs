/*
 * Draws a calibration bar for an image overlay: for each visible grayscale channel it renders a
 * gradient strip through that channel's display mapping plus a labelled tick scale, or, when
 * document metadata describes a color coded projection, a palette strip with a Z or time scale.
 * Display settings arrive through UpdateDisplaySetting and are kept per owner view model (keyed by
 * hash code) or in a single ownerless slot, and NeedRedraw decides whether a change warrants a
 * redraw. RenderCore picks the stored setting for the render context's owner and calls either
 * RenderColorCodedProjection or RenderCoreSpecificViewModel, which caches one LUT bitmap per
 * channel. Both paths build ticks with GetTicks, decide which labels fit, and draw through
 * RenderScaleHorizontal or RenderScaleVertical. Color coded mode is switched on only by
 * CheckMetadata, which ExtractDocumentMetadata calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Graphics
{
	[GraphicElement("PaletteGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayPaletteGraphics")]
	public class PaletteGraphics : NoRotationRectangleGraphics, IHasDisplaySetting
	{
		/// <summary>
		/// Parameterless constructor for the standalone element; it forwards the fixed category
		/// name to the protected constructor.
		/// </summary>
		public PaletteGraphics() : this("PaletteGraphics")
		{
		}

		/// <summary>
		/// Subclasses pass their own category here. The defaults are white stroke and text with a
		/// line width of two, and the metadata flags declare lines and text but no text alignment
		/// mode, no text rotation behavior and no inside alignment.
		/// </summary>
		protected PaletteGraphics(string category) : base(category)
		{
			this.Stroke = this.Foreground = Brushes.White;
			this.StrokeThickness = 2;

			this.SetMetadata(new GraphicElementMetadata(
				GraphicElementMetadata.GraphicElementFeatures.HasLines |
				GraphicElementMetadata.GraphicElementFeatures.HasText |
				GraphicElementMetadata.GraphicElementFeatures.HasNoTextAlignmentMode |
				GraphicElementMetadata.GraphicElementFeatures.HasNoTextRotationBehavior |
				GraphicElementMetadata.GraphicElementFeatures.HasNoInsideAlignment));
		}

		/// <summary>
		/// Always false, so analysis can never be switched on for this element.
		/// </summary>
		public override bool CanEnableAnalysis
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Always false, and the setter discards the assigned value, so measurement stays off
		/// whatever callers set.
		/// </summary>
		public override bool CanMeasureEnable
		{
			get
			{
				return false;
			}

			set
			{
			}
		}

		/// <summary>
		/// Always false, and assignments are ignored, so no measurement is ever shown for the bar.
		/// </summary>
		public override bool IsMeasurementVisible
		{
			get
			{
				return false;
			}

			set
			{
			}
		}

		/// <summary>
		/// Animation is never offered for this element.
		/// </summary>
		public override bool SupportsAnimation()
		{
			return false;
		}

		/// <summary>
		/// Sets a flag that makes RenderCore return before drawing anything, including the frame.
		/// The field is private and nothing in this class clears it, so the effect lasts for the
		/// lifetime of the instance.
		/// </summary>
		public void PreventRender()
		{
			this.ignoreRender = true;
		}

		/// <summary>
		/// Records the display setting that an owner view model wants shown and requests a redraw
		/// only when NeedRedraw finds a visible difference. A null owner uses the single
		/// lastModifiedDisplaySetting slot; other owners are keyed by GetHashCode, so later calls
		/// and ForgetOwnerViewModel must pass the same instance. NeedRedraw returns false whenever
		/// the new setting is null, and an unknown owner with a null setting is ignored, so every
		/// stored setting is non-null, which RenderCore relies on.
		/// </summary>
		public void UpdateDisplaySetting(object ownerViewModel, DisplaySetting displaySetting)
		{
			// Check if we know this owner and if the image document is different
			if (ownerViewModel == null)
			{
				// In the ownerless slot, the first non-null setting always counts as a change,
				// because NeedRedraw treats a null old setting that way.
				if (!PaletteGraphics.NeedRedraw(this.lastModifiedDisplaySetting, displaySetting, this.isColorCoded))
				{
					return;
				}

				// Keeps displaySetting.Clone() rather than the caller's reference as the baseline
				// for the next NeedRedraw comparison.
				this.lastModifiedDisplaySetting = displaySetting.Clone();
			}
			else
			{
				// The hash code alone is the dictionary key, so owners that return the same hash
				// code share one entry.
				var ownerHash = ownerViewModel.GetHashCode();

				if (this.viewModelHashToDisplaySetting.ContainsKey(ownerHash))
				{
					if (!PaletteGraphics.NeedRedraw(this.viewModelHashToDisplaySetting[ownerHash], displaySetting, this.isColorCoded))
					{
						return;
					}

					this.viewModelHashToDisplaySetting[ownerHash] = displaySetting.Clone();
				}
				else
				{
					// Unknown and no relevant information
					if (displaySetting == null)
					{
						return;
					}

					// Remember the new unknown owner
					this.viewModelHashToDisplaySetting.Add(ownerHash, displaySetting.Clone());
				}
			}

			// Redraw the graphics
			OnVisualPropertyChanged(nameof(RenderPanel.ModificationId));
		}

		/// <summary>
		/// Drops both the stored display setting and the cached LUT bitmaps of an owner, found by
		/// the same hash code used when it was registered. A null owner is ignored, so the
		/// ownerless slot is never cleared here. Afterwards RenderCore draws only the frame for
		/// that owner until UpdateDisplaySetting registers it again.
		/// </summary>
		public void ForgetOwnerViewModel(object ownerViewModel)
		{
			if (ownerViewModel == null)
			{
				return;
			}

			var ownerHash = ownerViewModel.GetHashCode();
			this.viewModelHashToDisplaySetting.Remove(ownerHash);
			this.viewModelSpecificChannelRenderInfoDict.Remove(ownerHash);
		}

		/// <inheritdoc/>
		public void ExtractDocumentMetadata(ImageMetadataStore metadata)
		{
			// CheckMetadata returns true at most once per instance, because it stops examining
			// metadata after the first non-empty audit trail, so this requests at most one redraw.
			if (this.CheckMetadata(metadata))
			{
				// Redraw the graphics
				OnVisualPropertyChanged(nameof(RenderPanel.ModificationId));
			}
		}

		protected override string GetIconNameCore()
		{
			return nameof(Resources.Icons.OverlayPaletteGraphics);
		}

		/// <summary>
		/// Draws the element's rectangle with its fill brush and line pen, then the palette content
		/// for the render context's owner. With no owner it uses the ownerless setting and cache. A
		/// known owner gets its own setting and a per-owner channel cache that is created on first
		/// use. An unknown owner gets only the rectangle.
		/// </summary>
		protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
		{
			// A null drawing context or an earlier PreventRender call skips all drawing.
			if (drawingContext == null || this.ignoreRender)
			{
				return;
			}

			var renderRect = this.GetBoundsCore();
			drawingContext.DrawRectangle(this.GetFillBrush(), this.GetLinePen(renderContext), renderRect);

			// A null render context is handled the same way as a context without an owner view
			// model.
			var ownerViewModel = (renderContext?.OwnerViewModel);

			// Ownerless path: the color coded strip is drawn only when a projection was detected
			// and every channel of the last setting is RGB. The null check must come before
			// AreAllChannelsRGB, which reads the setting's Channels.
			if (ownerViewModel == null)
			{
				// APP-2513 - color coded colors only supported when rgb dsiplay is off
				if (this.isColorCoded && this.lastModifiedDisplaySetting != null && AreAllChannelsRGB(this.lastModifiedDisplaySetting))
				{
					this.RenderColorCodedProjection(drawingContext, renderContext, renderRect);
					return;
				}

				// Otherwise the channel gradients are drawn from the ownerless setting, which may
				// still be null; RenderCoreSpecificViewModel then returns without drawing.
				this.RenderCoreSpecificViewModel(drawingContext, renderContext, this.lastModifiedDisplaySetting, this.lastChannelRenderInfoDict, renderRect);
				return;
			}

			var viewModelHash = ownerViewModel.GetHashCode();
			// Owners that never supplied a non-null setting are not in the dictionary, so nothing
			// beyond the frame is drawn for them.
			if (!this.viewModelHashToDisplaySetting.ContainsKey(viewModelHash))
			{
				return;
			}

			// Stored owner settings are never null, so no null check is needed before
			// AreAllChannelsRGB here.
			if (this.isColorCoded && AreAllChannelsRGB(this.viewModelHashToDisplaySetting[viewModelHash]))
			{
				this.RenderColorCodedProjection(drawingContext, renderContext, renderRect);
				return;
			}

			// Each owner has its own channel bitmap cache, so views with different settings do not
			// keep invalidating each other's bitmaps.
			if (!this.viewModelSpecificChannelRenderInfoDict.ContainsKey(viewModelHash))
			{
				this.viewModelSpecificChannelRenderInfoDict.Add(viewModelHash, new Dictionary<int, ChannelRenderInfo>());
			}

			this.RenderCoreSpecificViewModel(drawingContext, renderContext, this.viewModelHashToDisplaySetting[viewModelHash], this.viewModelSpecificChannelRenderInfoDict[viewModelHash], renderRect);
		}

		/// <summary>
		/// Ignores the reference point passed in and always rotates about the center of the bounds;
		/// for example, bounds at (10, 20) sized 100 by 40 give the point (60, 40).
		/// </summary>
		protected override Transform GetRotateTransformCore(Point referencePoint, bool forMousePosition = false)
		{
			//This PaletteGraphics always has zero angle - transformation point should be a center of the PaletteGraphics
			//Otherwise there is an error DNA-25334
			Rect bounds = Bounds;
			referencePoint = new Point(bounds.X + bounds.Width / 2.0, bounds.Y + bounds.Height / 2.0);
			return base.GetRotateTransformCore(referencePoint, forMousePosition);
		}

		/// <summary>
		/// Converts a tick type to a drawn length proportional to the pen thickness; with thickness
		/// 2, min/max, large and small ticks are 15, 10 and 5 units long.
		/// </summary>
		private static double TickTypeToLength(TickType tickType, double tickThickness)
		{
			switch (tickType)
			{
				case TickType.MinMax:
					return MinMaxTickLength * tickThickness / 2;
				case TickType.Large:
					return LargeTickLength * tickThickness / 2;
				default:
					return SmallTickLength * tickThickness / 2;
			}
		}

		/// <summary>
		/// Picks a contrasting outline from the perceived brightness sqrt(0.299 R² + 0.587 G² +
		/// 0.114 B²). White gives 255 and yellow about 240, so both get a black outline. Pure blue
		/// gives about 86 and gets a white one.
		/// </summary>
		private static Brush GetOutlineBrush(Color baseColor)
		{
			var br = (int)Math.Sqrt(baseColor.R * baseColor.R * .299 + baseColor.G * baseColor.G * .587 + baseColor.B * baseColor.B * .114);
			return br > 130 ? Brushes.Black : Brushes.White;
		}

		/// <summary>
		/// Counts the channels that IsChannelVisible accepts; this count sets how many strips share
		/// the bar's short side.
		/// </summary>
		private static int GetChannelCountToRender(DisplaySetting displaySetting)
		{
			var count = 0;
			foreach (var channel in displaySetting.Channels)
			{
				if (IsChannelVisible(channel))
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// A channel is drawn only when it is selected and has one of the three single-gray pixel
		/// types, so RGB channels never pass.
		/// </summary>
		private static bool IsChannelVisible(ChannelSetting channelSetting)
		{
			// DNA-24180 - all channels are shown
			// DNA-25556 - color channels aren't visible
			return channelSetting.IsSelected &&
				   (channelSetting.PixelType == PixelType.Gray8 ||
					channelSetting.PixelType == PixelType.Gray16 ||
					channelSetting.PixelType == PixelType.Gray32Float);
		}

		/// <summary>
		/// True only for the three BGR pixel types; AreAllChannelsRGB uses it to decide whether the
		/// color coded strip applies.
		/// </summary>
		private static bool IsChannelRGB(ChannelSetting channelSetting)
		{
			return channelSetting.PixelType == PixelType.Bgr24 ||
				   channelSetting.PixelType == PixelType.Bgr48 ||
				   channelSetting.PixelType == PixelType.Bgr96Float;
		}

		/// <summary>
		/// Decides whether a cached channel gradient must be rebuilt. It compares every setting
		/// that changes the gradient's look: palette, color mode and color, gamma, spline mode and
		/// points, pixel type, factor and offset, and the low/high range. It returns at the first
		/// difference.
		/// </summary>
		private static bool NeedRecreateLUTBitmap(ChannelSetting oldChannelSetting, ChannelSetting newChannelSetting)
		{
			// DNA-15471 - recognition of Palette and Spline Mode
			if (oldChannelSetting.PaletteName != newChannelSetting.PaletteName ||
				oldChannelSetting.ColorMode != newChannelSetting.ColorMode ||
				oldChannelSetting.Color != newChannelSetting.Color ||
				oldChannelSetting.Gamma != newChannelSetting.Gamma ||
				oldChannelSetting.IsSplineMode != newChannelSetting.IsSplineMode ||
				oldChannelSetting.PixelType != newChannelSetting.PixelType)
			{
				return true;
			}

			if (oldChannelSetting.Factor != newChannelSetting.Factor ||
				oldChannelSetting.Offset != newChannelSetting.Offset)
			{
				return true;
			}

			// Spline points are compared only when the old setting is in spline mode. A change of
			// mode itself was already caught above, so both sides share the same mode here.
			if (oldChannelSetting.IsSplineMode)
			{
				if (oldChannelSetting.SplinePoints == null)
				{
					if (newChannelSetting.SplinePoints != null)
					{
						return true;
					}
				}
				else
				{
					if (newChannelSetting.SplinePoints == null)
					{
						return true;
					}

					// Lists are compared element by element in order, so the same points in a
					// different order count as a change.
					if (!oldChannelSetting.SplinePoints.SequenceEqual(newChannelSetting.SplinePoints))
					{
						return true;
					}
				}
			}

			if (oldChannelSetting.HighValue != newChannelSetting.HighValue ||
				oldChannelSetting.LowValue != newChannelSetting.LowValue)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Decides whether an incoming display setting changes what the bar would show. In color
		/// coded mode, an all-RGB setting draws the palette strip whatever its channel details are,
		/// so only a switch between RGB and non-RGB matters there. Otherwise a redraw follows from
		/// a change in merge mode, channel count, range indicator, per-channel visibility, or any
		/// LUT-relevant property of a visible channel.
		/// </summary>
		private static bool NeedRedraw(DisplaySetting oldDisplaySetting, DisplaySetting newDisplaySetting, bool isColorCoded)
		{
			// Check different display settings
			// (old display setting could be null if PaletteGraphics was not attached to logical tree)
			if (oldDisplaySetting == null)
			{
				// A null old setting means nothing was drawn from a setting yet, so any non-null
				// new setting needs a redraw.
				return newDisplaySetting != null;
			}

			// No redraw when new display setting is null
			if (newDisplaySetting == null)
			{
				return false;
			}

			// Check if it really needs redraw when it is color coded palette projection
			if (isColorCoded)
			{
				var oldIsRGB = AreAllChannelsRGB(oldDisplaySetting);
				var newIsRGB = AreAllChannelsRGB(newDisplaySetting);

				// Redraw if one RGB and the other not
				if (oldIsRGB != newIsRGB)
				{
					return true;
				}

				// No redraw if both are RGB
				// (when neither are RGB the for loop in next lines decides if redraw is necessary)
				if (oldIsRGB)
				{
					return false;
				}
			}

			// Redraw merge changed
			if (newDisplaySetting.MergeChannels != oldDisplaySetting.MergeChannels)
			{
				return true;
			}

			// Redraw if channel count changed
			var channelCount = oldDisplaySetting.Channels.Count;
			if (newDisplaySetting.Channels.Count != channelCount)
			{
				return true;
			}

			// Redraw if range indicator was switched on/off
			if (oldDisplaySetting.ShowRangeIndicator != newDisplaySetting.ShowRangeIndicator)
			{
				return true;
			}

			// The channel counts are equal at this point, so channels are compared pairwise by
			// index.
			for (var i = 0; i < channelCount; i++)
			{
				var oldChannelSetting = oldDisplaySetting.Channels[i];
				var newChannelSetting = newDisplaySetting.Channels[i];

				// Redraw if visibility changed
				var oldIsSelected = IsChannelVisible(oldChannelSetting);
				var newIsSelected = IsChannelVisible(newChannelSetting);

				if (oldIsSelected != newIsSelected)
				{
					return true;
				}

				// Only check if selected
				if (!newIsSelected)
				{
					continue;
				}

				if (NeedRecreateLUTBitmap(oldChannelSetting, newChannelSetting))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Fills a Gray8 strip with floor(low + incr * i). When increasing is false the values are
		/// written from the end, so index 0 holds the highest value. CreateLUTBitmap passes false
		/// for vertical strips, so their top row shows the high end.
		/// </summary>
		private static Array GenerateLinearGradientGray8(int length, bool increasing, double low, double incr)
		{
			var array = new Gray8Pixel[length];

			if (increasing)
			{
				for (var i = 0; i < length; i++)
				{
					array[i] = new Gray8Pixel((byte)Math.Floor(low + incr * i));
				}
			}
			else
			{
				for (var i = 0; i < length; i++)
				{
					array[length - 1 - i] = new Gray8Pixel((byte)Math.Floor(low + incr * i));
				}
			}

			return array;
		}

		/// <summary>
		/// Same layout as the Gray8 variant, with 16-bit values.
		/// </summary>
		private static Array GenerateLinearGradientGray16(int length, bool increasing, double low, double incr)
		{
			var array = new Gray16Pixel[length];

			if (increasing)
			{
				for (var i = 0; i < length; i++)
				{
					array[i] = new Gray16Pixel((ushort)Math.Floor(low + incr * i));
				}
			}
			else
			{
				for (var i = 0; i < length; i++)
				{
					array[length - 1 - i] = new Gray16Pixel((ushort)Math.Floor(low + incr * i));
				}
			}

			return array;
		}

		/// <summary>
		/// Same layout with float values and no flooring, so fractional steps are kept.
		/// </summary>
		private static Array GenerateLinearGradientGray32Float(int length, bool increasing, double low, double incr)
		{
			var array = new Gray32FloatPixel[length];

			if (increasing)
			{
				for (var i = 0; i < length; i++)
				{
					array[i] = new Gray32FloatPixel(Convert.ToSingle(low + incr * i));
				}
			}
			else
			{
				for (var i = 0; i < length; i++)
				{
					array[length - 1 - i] = new Gray32FloatPixel(Convert.ToSingle(low + incr * i));
				}
			}

			return array;
		}

		/// <summary>
		/// Builds a one-pixel-thick ramp from the channel's low value to its high value in the
		/// channel's own pixel type. It places the ramp in a temporary ImageDocument at the
		/// channel's index and renders it through CreateBitmap with the full display setting, so
		/// the strip uses the same value-to-color mapping as the image. The document is disposed
		/// once the bitmap exists.
		/// </summary>
		private static BitmapSource CreateLUTBitmap(int channelIndex, int length, bool horizontal, DisplaySetting modifiedDisplaySetting)
		{
			var channelSetting = modifiedDisplaySetting.Channels[channelIndex];
			var document = new ImageDocument();
			var subBlock = new ImageSubBlock();
			// A horizontal strip is length by 1 pixels and a vertical one is 1 by length. StartC
			// puts the block on the channel's own index, so the display setting's channel at that
			// index applies to it.
			var bounds = new SubsetBounds
			{
				SizeX = horizontal ? length : 1,
				SizeY = horizontal ? 1 : length,
				StartC = channelIndex
			};
			subBlock.Initialize(channelSetting.PixelType, bounds);

			var low = channelSetting.LowValue;
			var high = channelSetting.HighValue;

			// Integer pixel types round both range ends, so the ramp starts and ends on
			// representable values.
			if (channelSetting.PixelType != PixelType.Gray32Float)
			{
				low = Math.Round(channelSetting.LowValue);
				high = Math.Round(channelSetting.HighValue);
			}

			// This step makes the last pixel reach high. Callers guarantee length is greater than
			// 1, so the divisor is never zero.
			var incr = (high - low) / (length - 1);

			// When the strip has more pixels than integer levels, the step becomes levels divided
			// by length, so each level covers an equal run of pixels. Example: low 0, high 9 and
			// length 20 give 9/19 ≈ 0.47, which is replaced by 10/20 = 0.5, so each value from 0
			// to 9 fills exactly two pixels.
			if (channelSetting.PixelType != PixelType.Gray32Float && incr < 1)
			{
				incr = (high - low + 1) / length;
			}

			// Only the three gray types produce an array; on the render path IsChannelVisible lets
			// only those channels reach this method.
			Array array = null;

			if (channelSetting.PixelType == PixelType.Gray8)
			{
				array = GenerateLinearGradientGray8(length, horizontal, low, incr);
			}
			else if (channelSetting.PixelType == PixelType.Gray16)
			{
				array = GenerateLinearGradientGray16(length, horizontal, low, incr);
			}
			else if (channelSetting.PixelType == PixelType.Gray32Float)
			{
				array = GenerateLinearGradientGray32Float(length, horizontal, low, incr);
			}
			subBlock.CopyPixelsFromArray(null, Int32Rect.Empty, array, subBlock.Stride, 0, subBlock.PixelType, Int32Rect.Empty, Int32Rect.Empty, BoundsOrigin.Absolute);

			document.SubBlocks.Add(subBlock);
			// Bounds are recalculated after the block is added, so the accessor created next
			// covers it.
			document.RecalculateBounds();
			var result = CreateBitmap(document.CreateAccessor(), bounds, modifiedDisplaySetting);
			document.Dispose();
			return result;
		}

		/// <summary>
		/// Renders an accessor's pixels through the application's display pixel creator into a
		/// Pbgra32 BitmapSource at 96 DPI. The buffer uses four bytes per pixel, so pixelsPerRow
		/// holds the row stride in bytes, not a pixel count; a 300 by 1 strip needs 1200 bytes.
		/// Throws ArgumentNullException when no display pixel creator can be obtained.
		/// </summary>
		private static BitmapSource CreateBitmap(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting displaySetting)
		{
			var rect = new Int32Rect(0, 0, bounds.SizeX, bounds.SizeY);
			var pixelsPerRow = rect.Width * 4;
			var totalByteCount = (long)rect.Height * pixelsPerRow;

			var displayPixelCreatorFactory = ApplicationServiceProvider.Instance.TryGetService<IDisplayPixelCreatorFactory>();
			var displayPixelCreator = displayPixelCreatorFactory?
									  .CreateInstance(PerformanceMeasurementConstants.DisplayPixelCreatorFlavor.Default) ?? null;

			if (displayPixelCreator == null)
			{
				throw new ArgumentNullException(nameof(displayPixelCreatorFactory));
			}

			IDisplayPixelCreator pixelCreatorClosure = displayPixelCreator;

			// The unmanaged buffer is zeroed first, so any pixel the creator leaves untouched is
			// transparent black. The using declaration frees the buffer when the method returns,
			// after BitmapSource.Create has read it.
			using var globalMemory = new GlobalUnmanagedMemory((int)totalByteCount);
			var pixelsPtr = globalMemory.GetPtr();
			NativeMethods.memset(pixelsPtr, 0, (int)totalByteCount);

			// The accessor is clipped to the requested bounds before the creator fills the buffer.
			var clippedAccessor = imageAccessor.CreateAccessor(bounds);

			pixelCreatorClosure.UnsafeUpdatePixels(
				clippedAccessor,
				pixelsPtr,
				pixelsPerRow,
				rect,
				displaySetting,
				DisplayPixelCreatorSettings.Instance,
				System.Threading.CancellationToken.None);

			var source = BitmapSource.Create(rect.Width, rect.Height, 96, 96, PixelFormats.Pbgra32, null, pixelsPtr, (int)totalByteCount, pixelsPerRow);
			return source;
		}

		/// <summary>
		/// Builds the tick list for a scale from minVal to maxVal over effectiveLength pixels, at
		/// relativeDiffToRelativePixelDist pixels per value unit. Min and max ticks mark both ends,
		/// then large and small ticks follow at the periods GetTickPeriods chooses, and ticks
		/// closer than two pen widths are thinned. With less than one pen width of length there are
		/// no ticks, and with less than two there is only the min tick.
		/// </summary>
		private static FullScaleTicksInfo GetTicks(double minVal, double maxVal, double idealLargeTick, double effectiveLength, double penWidth, bool isFloat, double relativeDiffToRelativePixelDist, List<int> possibleMinorTickCount)
		{
			var fullScaleTicksInfo = new FullScaleTicksInfo();

			if (effectiveLength < penWidth)
			{
				return fullScaleTicksInfo;
			}

			fullScaleTicksInfo.AllTicks.Add(new ScaleTickInfo { TickType = TickType.MinMax, PixelOffset = 0, Value = minVal });

			if (effectiveLength < 2 * penWidth)
			{
				return fullScaleTicksInfo;
			}

			fullScaleTicksInfo.AllTicks.Add(new ScaleTickInfo { TickType = TickType.MinMax, PixelOffset = effectiveLength, Value = maxVal });
			var ticks = GetTickPeriods(idealLargeTick, effectiveLength, penWidth, isFloat, relativeDiffToRelativePixelDist, possibleMinorTickCount);

			fullScaleTicksInfo.SmallTicksPerLargeTicks = ticks.Item3;

			double firstTickOffset = 0;
			var largeTickDistanceOnScale = ticks.Item1;

			// Example: a range of 0 to 255 over about 299 pixels with pen 2 (about 1.17 pixels per
			// unit) gives periods of 100 and 10. Large ticks land at 100 and 200, and small ticks
			// at 10, 20 and so on up to 250.
			if (largeTickDistanceOnScale > 0)
			{
				// LargeTicksDistance is the large period in pixels; the label layout later uses it
				// to judge whether there is room for small tick labels.
				fullScaleTicksInfo.LargeTicksDistance = relativeDiffToRelativePixelDist * largeTickDistanceOnScale;

				// The first candidate is a multiple of the large period at or below minVal; for
				// integers, minVal 37 with period 10 gives 30. The loop skips positions at or
				// below minVal, so only interior ticks are added.
				if (isFloat)
				{
					firstTickOffset = largeTickDistanceOnScale * Math.Floor(minVal / largeTickDistanceOnScale);
				}
				else
				{
					firstTickOffset = (int)minVal - (int)minVal % (int)largeTickDistanceOnScale;
				}

				var tickPos = firstTickOffset;

				while (tickPos < maxVal)
				{
					if (tickPos <= minVal)
					{
						tickPos += largeTickDistanceOnScale;
						continue;
					}

					fullScaleTicksInfo.AllTicks.Add(new ScaleTickInfo
					{
						TickType = TickType.Large,
						PixelOffset = (tickPos - minVal) * relativeDiffToRelativePixelDist,
						Value = tickPos
					});
					tickPos += largeTickDistanceOnScale;
				}
			}

			// Small ticks start from the same aligned origin, and DivisionIndex counts positions
			// modulo the number of divisions per large period, so index 0 falls on large tick
			// positions. Skipped positions still advance the index to keep that alignment.
			var smallTickDistanceOnScale = ticks.Item2;

			if (smallTickDistanceOnScale > 0)
			{
				var tickPos = firstTickOffset;
				var divisionIndex = 0;

				while (tickPos < maxVal)
				{
					if (tickPos <= minVal)
					{
						++divisionIndex;
						divisionIndex %= ticks.Item3;
						tickPos += smallTickDistanceOnScale;
						continue;
					}

					fullScaleTicksInfo.AllTicks.Add(new ScaleTickInfo
					{
						TickType = TickType.Small,
						PixelOffset = (tickPos - minVal) * relativeDiffToRelativePixelDist,
						Value = tickPos,
						DivisionIndex = divisionIndex
					});
					++divisionIndex;
					divisionIndex %= ticks.Item3;
					tickPos += smallTickDistanceOnScale;
				}
			}

			// Sort ticks
			fullScaleTicksInfo.AllTicks.Sort((t1, t2) => t1.PixelOffset.CompareTo(t2.PixelOffset));

			// Remove ticks that are to close
			var minDist = 2 * penWidth;

			// Walks neighbouring ticks in pixel order. When two are closer than two pen widths,
			// one is removed and the same index is checked again against its new neighbour.
			// GetTickToRemoveFromType keeps min/max over large and large over small, so a small
			// tick at 100 that shares its position with the large tick at 100 is the one dropped,
			// whichever order the unstable List.Sort left them in.
			for (var i = 0; i < fullScaleTicksInfo.AllTicks.Count - 1;)
			{
				var tickPos = fullScaleTicksInfo.AllTicks[i].PixelOffset;
				var nextTickPos = fullScaleTicksInfo.AllTicks[i + 1].PixelOffset;

				if (nextTickPos - tickPos < minDist)
				{
					fullScaleTicksInfo.AllTicks.RemoveAt(i + GetTickToRemoveFromType(fullScaleTicksInfo.AllTicks[i].TickType, fullScaleTicksInfo.AllTicks[i + 1].TickType));
					continue;
				}

				++i;
			}

			return fullScaleTicksInfo;
		}

		/// <summary>
		/// Returns 0 to drop the first tick of a close pair or 1 to drop the second. A min/max
		/// first tick is kept and a small first tick is dropped. A large first tick is dropped
		/// unless the second tick is small. When two min/max ticks are too close, as on a very
		/// short scale, the second one goes.
		/// </summary>
		private static int GetTickToRemoveFromType(TickType type1, TickType type2)
		{
			switch (type1)
			{
				case TickType.MinMax:
					return 1;
				case TickType.Small:
					return 0;
				default:
					switch (type2)
					{
						case TickType.MinMax:
							return 0;
						case TickType.Small:
							return 1;
						default:
							return 0;
					}
			}
		}

		/// <summary>
		/// Chooses large and small tick periods in value units. A value of -1 means that level is
		/// absent, and the third item is the number of small divisions per large period. Integer
		/// scales with a large period under 10 get no small ticks. Otherwise the first divisor in
		/// possibleMinorTickCount whose spacing reaches two pen widths is used. Example: period 100
		/// at 0.3 pixels per unit is 30 pixels; dividing by 10 gives 3 pixels, which is too tight,
		/// and dividing by 2 gives 15, so the result is (100, 50, 2).
		/// </summary>
		private static Tuple<double, double, int> GetTickPeriods(double idealLargeTick, double length, double penWidth, bool isFloat, double relativeDiffToRelativePixelDist, List<int> possibleMinorTickCount)
		{
			var largeTickCandidate = idealLargeTick;

			// A large period under two pen widths in pixels is widened fivefold, here using
			// SmallTickLength as the factor. If it is still too tight, only the min and max ticks
			// remain.
			if (largeTickCandidate * relativeDiffToRelativePixelDist < 2 * penWidth)
			{
				largeTickCandidate *= SmallTickLength;

				if (largeTickCandidate * relativeDiffToRelativePixelDist < 2 * penWidth)
				{
					return new Tuple<double, double, int>(-1, -1, 0);
				}

				return new Tuple<double, double, int>(largeTickCandidate, -1, 0);
			}

			if (largeTickCandidate < LargeTickLength && !isFloat)
			{
				return new Tuple<double, double, int>(largeTickCandidate, -1, 0);
			}

			var count = possibleMinorTickCount.Count;

			for (var i = 0; i < count; i++)
			{
				var smallTickCandidate = largeTickCandidate / possibleMinorTickCount[i];

				if (smallTickCandidate * relativeDiffToRelativePixelDist >= 2 * penWidth)
				{
					return new Tuple<double, double, int>(largeTickCandidate, smallTickCandidate, possibleMinorTickCount[i]);
				}
			}

			return new Tuple<double, double, int>(largeTickCandidate, -1, 0);
		}

		/// <summary>
		/// Draws the text four times in the outline brush, shifted left, right, up and down by
		/// 1/scale, then once on top in the foreground brush. The shift is one screen unit at the
		/// current zoom, for example 0.5 image units at scale 2. The formatted text is left with
		/// the foreground brush set.
		/// </summary>
		private static void DrawTextWithOutline(DrawingContext drawingContext, FormattedText formattedtext, Brush foreColor, Brush outlineColor, Point textRenderPos, double scale)
		{
			var dist = 1 / scale;
			formattedtext.SetForegroundBrush(outlineColor);

			var posOfText = new Point(textRenderPos.X - dist, textRenderPos.Y);
			drawingContext.DrawText(formattedtext, posOfText);

			posOfText = new Point(textRenderPos.X + dist, textRenderPos.Y);
			drawingContext.DrawText(formattedtext, posOfText);

			posOfText = new Point(textRenderPos.X, textRenderPos.Y - dist);
			drawingContext.DrawText(formattedtext, posOfText);

			posOfText = new Point(textRenderPos.X, textRenderPos.Y + dist);
			drawingContext.DrawText(formattedtext, posOfText);

			formattedtext.SetForegroundBrush(foreColor);
			drawingContext.DrawText(formattedtext, textRenderPos);
		}

		/// <summary>
		/// Creates left-aligned text from the tick text settings and upper-cases it for upper case
		/// or small caps. For small caps, each character that was lower case in the input is shrunk
		/// by the typeface's x-height to caps-height ratio and given a heavier weight. Example:
		/// size 12 with x-height 0.5 and caps height 0.7 gives about 8.6. DrawTextWithOutline
		/// replaces the black brush later.
		/// </summary>
		private static FormattedText CreateFormattedText(string renderText, TickTextSettings textSettings, double pixelsPerDip)
		{
			var tempString = renderText;
			if (textSettings.UpperCase || textSettings.SmallCaps)
			{
				tempString = renderText.ToUpper(CultureInfo.CurrentCulture);
			}

			var result = new FormattedText(tempString, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
			                               textSettings.Typeface, textSettings.Size, Brushes.Black, pixelsPerDip);
			result.TextAlignment = TextAlignment.Left;
			result.SetTextDecorations(textSettings.TextDecorationCollection);

			if (textSettings.SmallCaps)
			{
				for (var idx = 0; idx < renderText.Length; idx++)
				{
					if (char.IsLower(renderText, idx))
					{
						result.SetFontSize(textSettings.Size / textSettings.Typeface.CapsHeight * textSettings.Typeface.XHeight, idx, 1);
						result.SetFontWeight(textSettings.Typeface.Weight == FontWeights.Bold ? FontWeights.Heavy : FontWeights.Medium, idx, 1);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Marks which ticks of a horizontal scale get labels. Each label is centered on its tick
		/// and kept at least one text height from its neighbours. The first tick is always
		/// labelled, and the last only when its label clears the first. Large ticks are then
		/// labelled left to right wherever they fit between the previous label and the last one.
		/// AllTicks must contain at least one tick.
		/// </summary>
		private static void UpdateCanRenderTickTextHorizontally(FullScaleTicksInfo scaleInfo, TickTextSettings textSettings, Func<ScaleTickInfo, string> getTickText, double pixelsPerDip)
		{
			var allTicksCount = scaleInfo.AllTicks.Count;
			var firstTick = scaleInfo.AllTicks[0];
			firstTick.RenderText = true;

			if (allTicksCount < 2)
			{
				return;
			}

			var tickStr = getTickText(firstTick);
			var formattedText = CreateFormattedText(tickStr, textSettings, pixelsPerDip);
			var textHeight = formattedText.Height;
			var maxTickTextSizeHor = formattedText.Width;

			// prevTickTextEndX is the right edge of the last placed label plus a gap of one text
			// height. renderingStartPoint keeps the first label's value as the left limit for
			// small labels.
			var prevTickTextEndX = firstTick.PixelOffset + 0.5 * formattedText.Width + textHeight;
			var renderingStartPoint = prevTickTextEndX;

			var lastTick = scaleInfo.AllTicks[allTicksCount - 1];
			tickStr = getTickText(lastTick);
			formattedText = CreateFormattedText(tickStr, textSettings, pixelsPerDip);

			if (formattedText.Width > maxTickTextSizeHor)
			{
				maxTickTextSizeHor = formattedText.Width;
			}

			var lastTickRenderPosX = lastTick.PixelOffset - 0.5 * formattedText.Width;

			// Return if first and last tick would overlap
			if (lastTickRenderPosX < prevTickTextEndX)
			{
				return;
			}

			lastTick.RenderText = true;
			// renderingEndPoint is the left edge of the last label minus the same gap; it is the
			// right limit for every interior label.
			var renderingEndPoint = lastTickRenderPosX - textHeight;
			var maxLargeTickWidth = 0.0;

			for (var i = 1; i < allTicksCount; i++)
			{
				lastTick = scaleInfo.AllTicks[i];

				if (lastTick.TickType != TickType.Large)
				{
					continue;
				}

				lastTick = scaleInfo.AllTicks[i];
				tickStr = getTickText(lastTick);
				formattedText = CreateFormattedText(tickStr, textSettings, pixelsPerDip);

				if (formattedText.Width > maxLargeTickWidth)
				{
					maxLargeTickWidth = formattedText.Width;
				}

				lastTickRenderPosX = lastTick.PixelOffset - 0.5 * formattedText.Width;
				var lastTickEndX = lastTickRenderPosX + formattedText.Width;

				if (lastTickRenderPosX < prevTickTextEndX || lastTickEndX > renderingEndPoint)
				{
					continue;
				}

				lastTick.RenderText = true;
				prevTickTextEndX = lastTickEndX + textHeight;
			}

			// Check if we could render any small ticks
			if (scaleInfo.SmallTicksPerLargeTicks == 0)
			{
				return;
			}

			// Check if we could render any small ticks
			var distFreeSpace = scaleInfo.LargeTicksDistance - textHeight - (maxLargeTickWidth == 0.0 ? maxTickTextSizeHor : maxLargeTickWidth);

			// The free space is the pixel distance between large ticks minus one gap and the
			// widest large label, or the widest end label when no large label was measured.
			// Example: large ticks 120 pixels apart with labels 30 wide and 12 high leave 78
			// pixels.
			if (distFreeSpace < 0)
			{
				return;
			}

			// Get max text size
			var smallTickMaxTextWidth = 0.0;

			// Measures every small label and stores its width for the final pass. If any one is
			// wider than the free space less one gap, no small labels are shown.
			for (var i = 1; i < allTicksCount; i++)
			{
				lastTick = scaleInfo.AllTicks[i];

				if (lastTick.TickType != TickType.Small)
				{
					continue;
				}

				tickStr = getTickText(lastTick);
				formattedText = CreateFormattedText(tickStr, textSettings, pixelsPerDip);
				lastTick.TextWidth = formattedText.Width;

				if (formattedText.Width <= smallTickMaxTextWidth)
				{
					continue;
				}

				smallTickMaxTextWidth = formattedText.Width;

				if (smallTickMaxTextWidth > distFreeSpace - textHeight)
				{
					return;
				}
			}

			// All small labels are shown when a full set per large period fits with its gaps.
			// Otherwise, with more than two divisions, every second label (even DivisionIndex) is
			// tried in half the space, or none are shown. Example: 10 divisions with 20-pixel
			// labels and 12-pixel gaps need 320 pixels. 78 pixels fails both tests, while 200
			// pixels allows every second label.
			var divisionFactor = 1;

			if (distFreeSpace < scaleInfo.SmallTicksPerLargeTicks * (smallTickMaxTextWidth + textHeight))
			{
				if (scaleInfo.SmallTicksPerLargeTicks <= 2)
				{
					return;
				}

				if (distFreeSpace >= 0.5 * scaleInfo.SmallTicksPerLargeTicks * (smallTickMaxTextWidth + textHeight))
				{
					divisionFactor = 2;
				}
				else
				{
					return;
				}
			}

			// Small labels are kept only within the span between the first and last labels.
			for (var i = 1; i < allTicksCount; i++)
			{
				lastTick = scaleInfo.AllTicks[i];

				if (lastTick.TickType != TickType.Small || lastTick.DivisionIndex % divisionFactor > 0)
				{
					continue;
				}

				lastTickRenderPosX = lastTick.PixelOffset - 0.5 * lastTick.TextWidth;
				var lastTickEndX = lastTickRenderPosX + lastTick.TextWidth;
				lastTick.RenderText = lastTickRenderPosX >= renderingStartPoint && lastTickEndX <= renderingEndPoint;
			}
		}

		/// <summary>
		/// Vertical counterpart of the horizontal label layout. Screen y grows downward while
		/// offsets grow upward, so offsets are negated. Each label is one text height tall and
		/// centered on its tick, and neighbours keep one text height apart, so label widths play no
		/// part.
		/// </summary>
		private static void UpdateCanRenderTickTextVertical(FullScaleTicksInfo scaleInfo, double textHeight)
		{
			var allTicksCount = scaleInfo.AllTicks.Count;
			var firstTick = scaleInfo.AllTicks[0];
			firstTick.RenderText = true;

			if (allTicksCount < 2)
			{
				return;
			}

			var lastTickRenderPos = -firstTick.PixelOffset;
			// prevTickTextEndX is the top of the first label minus one gap; every later label must
			// end above it.
			var prevTickTextEndX = lastTickRenderPos - 1.5 * textHeight;

			var lastTick = scaleInfo.AllTicks[allTicksCount - 1];
			lastTickRenderPos = -lastTick.PixelOffset;
			var lastTickRenderPosX = lastTickRenderPos - 0.5 * textHeight;

			// Return if first and last tick would overlap
			if (lastTickRenderPosX > prevTickTextEndX)
			{
				return;
			}

			lastTick.RenderText = true;
			// renderingEndPoint is the bottom edge of the last label plus one gap; interior labels
			// must start at or below it.
			var renderingEndPoint = lastTickRenderPosX + 1.5 * textHeight;

			for (var i = 1; i < allTicksCount; i++)
			{
				lastTick = scaleInfo.AllTicks[i];

				if (lastTick.TickType != TickType.Large)
				{
					continue;
				}

				lastTickRenderPos = -lastTick.PixelOffset;
				lastTickRenderPosX = lastTickRenderPos - 0.5 * textHeight;
				var lastTickEndX = lastTickRenderPos + 0.5 * textHeight;

				if (lastTickEndX > prevTickTextEndX || lastTickRenderPosX < renderingEndPoint)
				{
					continue;
				}

				lastTick.RenderText = true;
				prevTickTextEndX = lastTickRenderPos - 1.5 * textHeight;
			}

			// Check if we could render any small ticks
			if (scaleInfo.SmallTicksPerLargeTicks == 0)
			{
				return;
			}

			// Resets the upper limit to the first label, because the large tick loop moved it.
			lastTickRenderPos = -scaleInfo.AllTicks[0].PixelOffset;
			prevTickTextEndX = lastTickRenderPos - 1.5 * textHeight;

			var divisionFactor = 1;

			// Each small division needs two text heights. With more than two divisions, one text
			// height per division allows every second label; otherwise no small labels are shown.
			// Example: 10 divisions with 12-pixel text need 240 pixels between large ticks, or 120
			// for every second label.
			if (scaleInfo.LargeTicksDistance < scaleInfo.SmallTicksPerLargeTicks * 2 * textHeight)
			{
				if (scaleInfo.SmallTicksPerLargeTicks <= 2)
				{
					return;
				}

				if (scaleInfo.LargeTicksDistance >= scaleInfo.SmallTicksPerLargeTicks * textHeight)
				{
					divisionFactor = 2;
				}
				else
				{
					return;
				}
			}

			for (var i = 1; i < allTicksCount; i++)
			{
				lastTick = scaleInfo.AllTicks[i];

				if (lastTick.TickType != TickType.Small || lastTick.DivisionIndex % divisionFactor > 0)
				{
					continue;
				}

				lastTickRenderPos = -lastTick.PixelOffset;
				var lastTickEndX = lastTickRenderPos + 0.5 * textHeight;
				lastTickRenderPosX = lastTickRenderPos - 0.5 * textHeight;

				lastTick.RenderText = lastTickEndX <= prevTickTextEndX && lastTickRenderPosX >= renderingEndPoint;
			}
		}

		/// <summary>
		/// Draws the tick scale for one gray channel along a strip of length pixels. Integer data
		/// use rounded ends, and when one value spans more than one pixel, each value gets a cell
		/// with its tick in the middle. Example: length 300 over 0 to 255 gives 300/256 ≈ 1.17
		/// pixels per value, a start offset of about 0.59 and an effective length of about 298.8.
		/// </summary>
		private void RenderScale(DrawingContext drawingContext, RenderContext renderContext, double minVal, double maxVal, double length, bool horizontal, bool isFloat, Rect renderRect, bool opposite)
		{
			var startOffset = 0.0;
			var effectiveLength = length;

			var linePen = this.GetLinePen(renderContext);

			if (linePen == null)
			{
				return;
			}

			if (length < linePen.Thickness)
			{
				return;
			}

			var effectiveMinVal = minVal;
			var effectiveMaxVal = maxVal;

			if (!isFloat)
			{
				effectiveMinVal = Math.Round(minVal);
				effectiveMaxVal = Math.Round(maxVal);
			}

			var relativeDiffToRelativePixelDist = (length - 1) / (effectiveMaxVal - effectiveMinVal);

			var digitCountAfterDot = 0;

			if (!isFloat)
			{
				if (relativeDiffToRelativePixelDist > 1)
				{
					relativeDiffToRelativePixelDist = length / (effectiveMaxVal - effectiveMinVal + 1);
					startOffset = 0.5 * relativeDiffToRelativePixelDist;
					effectiveLength = length - relativeDiffToRelativePixelDist;
				}
			}
			else
			{
				// Float labels get enough decimals for about three significant digits across the
				// range. A range of 0.5 gives floor(log10 0.5) - 2 = -3, so the format is F3.
				// Ranges of 100 or more use F0, and more than ten decimals fall back to G.
				var tempDigitCountAfterDot = (int)Math.Floor(Math.Log10(maxVal - minVal)) - 2;

				if (tempDigitCountAfterDot < 0)
				{
					digitCountAfterDot = -tempDigitCountAfterDot;
				}
			}

			var numberFormatString = digitCountAfterDot > 10 ? "G" : $"F{digitCountAfterDot}";

			var rangeSize = effectiveMaxVal - effectiveMinVal;
			var tryLargeTick = Math.Log10(rangeSize);
			// The ideal large period is 10 to the power floor(log10 range): 255 gives 100, 37
			// gives 10 and 0.5 gives 0.1.
			var size = Math.Pow(LargeTickLength, Math.Floor(tryLargeTick));

			var fullScaleTicksInfo = GetTicks(effectiveMinVal, effectiveMaxVal, size, effectiveLength,
											  linePen.Thickness, isFloat, relativeDiffToRelativePixelDist, possibleDivisionsOfMajorTick);

			if (fullScaleTicksInfo.AllTicks.Count <= 0)
			{
				return;
			}

			// Both orientations format each tick value with the same numeric format chosen above.
			if (horizontal)
			{
				this.RenderScaleHorizontal(drawingContext, renderContext, fullScaleTicksInfo, linePen, startOffset, renderRect, opposite, (sti) => GetTickText(sti, numberFormatString));
			}
			else
			{
				this.RenderScaleVertical(drawingContext, renderContext, fullScaleTicksInfo, linePen, startOffset, renderRect, opposite, (sti) => GetTickText(sti, numberFormatString));
			}
		}

		/// <summary>
		/// No format provider is passed, so the current culture decides the decimal separator.
		/// </summary>
		private string GetTickText(ScaleTickInfo sti, string numberFormatString)
		{
			return sti.Value.ToString(numberFormatString);
		}

		/// <summary>
		/// When text does not zoom with the image, the font size is divided by the zoom so labels
		/// keep a constant screen size: FontSize 12 at scale 2 becomes 6 image units. The result is
		/// clamped between MinFontSize and MaxFontSize.
		/// </summary>
		private double GetTextSize(RenderContext renderContext)
		{
			var textSize = this.FontSize;

			if (!this.StrokeZoomWithImage || !this.IsTextScalable)
			{
				textSize = this.FontSize / renderContext.Scale;
			}

			textSize = Math.Min(textSize, MaxFontSize);
			textSize = Math.Max(textSize, MinFontSize);

			return textSize;
		}

		/// <summary>
		/// Collects the element's font properties for label creation, and adds strikethrough and
		/// underline as decorations when they are enabled.
		/// </summary>
		private TickTextSettings CreateTicktextSettings(RenderContext renderContext)
		{
			var renderOptionSetting = new TickTextSettings();
			renderOptionSetting.Size = this.GetTextSize(renderContext);
			renderOptionSetting.Typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
			renderOptionSetting.UpperCase = this.IsFontUppercase;
			renderOptionSetting.SmallCaps = this.IsFontSmallCaps;

			if (this.IsFontStrikethrough)
			{
				renderOptionSetting.TextDecorationCollection.Add(TextDecorations.Strikethrough);
			}

			if (this.IsFontUnderline)
			{
				renderOptionSetting.TextDecorationCollection.Add(TextDecorations.Underline);
			}

			return renderOptionSetting;
		}

		/// <summary>
		/// Draws a vertical scale along the right edge of renderRect, or along the left edge when
		/// opposite, with ticks pointing outward and offsets measured up from the bottom. Each tick
		/// gets a contrasting rectangle behind its line, and labelled ticks get outlined text
		/// centered vertically on the tick.
		/// </summary>
		private void RenderScaleVertical(DrawingContext drawingContext, RenderContext renderContext, FullScaleTicksInfo scaleInfo, Pen linePen, double startOffset, Rect renderRect, bool opposite, Func<ScaleTickInfo, string> getTickText)
		{
			var allTicksCount = scaleInfo.AllTicks.Count;

			var currentX = renderRect.Left + (opposite ? 0.0 : renderRect.Width);
			var currentY = renderRect.Top + renderRect.Height;
			var renderOptionSetting = this.CreateTicktextSettings(renderContext);

			var firstTick = scaleInfo.AllTicks[0];
			var tickStr = getTickText(firstTick);
			var formattedText = CreateFormattedText(tickStr, renderOptionSetting, renderContext.PixelsPerDip);

			// Only the first label's height is measured; the vertical layout assumes every label
			// has that height.
			UpdateCanRenderTickTextVertical(scaleInfo, formattedText.Height);

			var outlineBrush = (Brush)Brushes.Black;

			if (this.Foreground is SolidColorBrush baseBrush)
			{
				outlineBrush = GetOutlineBrush(baseBrush.Color);
			}

			var tickOutlineBrush = (Brush)Brushes.Black;

			if (linePen.Brush is SolidColorBrush tickStrokeBrush)
			{
				tickOutlineBrush = GetOutlineBrush(tickStrokeBrush.Color);
			}

			var currentY1 = 0.0;
			var tickLength = TickTypeToLength(TickType.MinMax, linePen.Thickness);

			if (opposite)
			{
				tickLength *= -1;
			}

			// Labels start at the end of a min/max tick, the longest type, so all labels align in
			// one column. On the opposite side each label is shifted left by its own width.
			var startXTickLength = currentX + tickLength;

			for (var i = 0; i < allTicksCount; i++)
			{
				firstTick = scaleInfo.AllTicks[i];
				currentY1 = currentY - startOffset - firstTick.PixelOffset;
				tickLength = TickTypeToLength(firstTick.TickType, linePen.Thickness);

				if (opposite)
				{
					tickLength *= -1;
				}

				// The backing rectangle is two pen widths thick, centered on the tick line and
				// starting half a pen width off the edge, which gives the tick a contrasting
				// border.
				var currentRect = new Rect(opposite ? currentX + tickLength - 0.5 * linePen.Thickness : currentX + 0.5 * linePen.Thickness, currentY1 - linePen.Thickness, Math.Abs(tickLength), 2 * linePen.Thickness);
				drawingContext.DrawRectangle(tickOutlineBrush, null, currentRect);
				drawingContext.DrawLine(linePen, new Point(currentX, currentY1), new Point(currentX + tickLength, currentY1));

				if (firstTick.RenderText)
				{
					tickStr = getTickText(firstTick);
					formattedText = CreateFormattedText(tickStr, renderOptionSetting, renderContext.PixelsPerDip);
					var horizontalOffset = opposite ? formattedText.Width : 0;
					var textRenderPos = new Point(startXTickLength - horizontalOffset, currentY1 - 0.5 * formattedText.Height);
					DrawTextWithOutline(drawingContext, formattedText, this.Foreground, outlineBrush, textRenderPos, renderContext.Scale);
				}
			}
		}

		/// <summary>
		/// Draws a horizontal scale below renderRect, or above it when opposite, starting
		/// startOffset pixels from the left edge. Labels are centered on their ticks in a single
		/// row whose position is fixed by the first tick's length and label height.
		/// </summary>
		private void RenderScaleHorizontal(DrawingContext drawingContext, RenderContext renderContext, FullScaleTicksInfo scaleInfo, Pen linePen, double startOffset, Rect renderRect, bool opposite, Func<ScaleTickInfo, string> getTickText)
		{
			var allTicksCount = scaleInfo.AllTicks.Count;
			var renderOptionSetting = this.CreateTicktextSettings(renderContext);

			var currentX = renderRect.Left + startOffset;
			var currentY = renderRect.Top + (opposite ? 0.0 : renderRect.Height);

			UpdateCanRenderTickTextHorizontally(scaleInfo, renderOptionSetting, getTickText, renderContext.PixelsPerDip);

			var outlineBrush = (Brush)Brushes.Black;

			if (this.Foreground is SolidColorBrush baseBrush)
			{
				outlineBrush = GetOutlineBrush(baseBrush.Color);
			}

			var tickOutlineBrush = (Brush)Brushes.Black;

			if (linePen.Brush is SolidColorBrush tickStrokeBrush)
			{
				tickOutlineBrush = GetOutlineBrush(tickStrokeBrush.Color);
			}

			var currentX1 = 0.0;
			var firstTick = scaleInfo.AllTicks[0];
			currentX1 = currentX + firstTick.PixelOffset;
			var tickLength = TickTypeToLength(firstTick.TickType, linePen.Thickness);

			if (opposite)
			{
				tickLength *= -1;
			}

			var tickStr = getTickText(firstTick);
			var formattedText = CreateFormattedText(tickStr, renderOptionSetting, renderContext.PixelsPerDip);
			// The first tick is a min/max tick, the longest type, so this row clears every tick.
			// Above the bar the label height is subtracted so the text sits on the far side of the
			// ticks.
			var tickTextPos = currentY + tickLength - (opposite ? formattedText.Height : 0);

			for (var i = 0; i < allTicksCount; i++)
			{
				firstTick = scaleInfo.AllTicks[i];
				currentX1 = currentX + firstTick.PixelOffset;
				tickLength = TickTypeToLength(firstTick.TickType, linePen.Thickness);

				if (opposite)
				{
					tickLength *= -1;
				}

				// Same contrasting backing as in the vertical scale, turned to run along the
				// tick's vertical line.
				var currentRect = new Rect(currentX1 - linePen.Thickness, opposite ? currentY + tickLength - 0.5 * linePen.Thickness : currentY + 0.5 * linePen.Thickness, 2 * linePen.Thickness, Math.Abs(tickLength));
				drawingContext.DrawRectangle(tickOutlineBrush, null, currentRect);
				drawingContext.DrawLine(linePen, new Point(currentX1, currentY), new Point(currentX1, currentY + tickLength));

				if (firstTick.RenderText)
				{
					tickStr = getTickText(firstTick);
					formattedText = formattedText = CreateFormattedText(tickStr, renderOptionSetting, renderContext.PixelsPerDip);
					var textRenderPos = new Point(currentX1 - 0.5 * formattedText.Width, tickTextPos);
					DrawTextWithOutline(drawingContext, formattedText, this.Foreground, outlineBrush, textRenderPos, renderContext.Scale);
				}
			}
		}

		/// <summary>
		/// Draws the gray channel gradients side by side across the bar's short side; a 300 by 40
		/// rectangle with two visible channels becomes two horizontal strips 20 high. Scales are
		/// drawn only when one or two channels are visible. With two, the first channel's scale
		/// goes on the opposite side (top or left) and the second on the normal side. Each
		/// channel's LUT bitmap is cached by channel index and rebuilt only when length,
		/// orientation, the range indicator flag or LUT-relevant settings change.
		/// </summary>
		private void RenderCoreSpecificViewModel(DrawingContext drawingContext, RenderContext renderContext, DisplaySetting modifiedDisplaySetting, Dictionary<int, ChannelRenderInfo> channelRenderInfoDict, Rect renderRect)
		{
			if (modifiedDisplaySetting == null)
			{
				return;
			}

			// Get count of channels that should be rendered
			var channelCountToRender = GetChannelCountToRender(modifiedDisplaySetting);

			// With no visible gray channel only the frame remains.
			if (channelCountToRender == 0)
			{
				return;
			}

			var renderLength = (int)renderRect.Width;
			var horizontal = true;
			var channelHeight = renderRect.Height / channelCountToRender;

			// A rectangle taller than it is wide switches to vertical strips, with the length
			// taken from the height.
			if (renderRect.Height > renderRect.Width)
			{
				renderLength = (int)renderRect.Height;
				horizontal = false;
				channelHeight = renderRect.Width / channelCountToRender;
			}

			// At least two pixels are needed, because CreateLUTBitmap divides by length - 1.
			if (renderLength <= 1)
			{
				return;
			}

			var channelCount = modifiedDisplaySetting.Channels.Count;
			var offset = 0.0;

			for (var channelIndex = 0; channelIndex < channelCount; channelIndex++)
			{
				var channelSetting = modifiedDisplaySetting.Channels[channelIndex];

				// APP-2513 - color coded colors only supported when rgb dsiplay is off
				// DNA-25556 - IsChannelVisible is false for color channels
				// DNA-24180 - all channels are supposed to be show, also when no color is selected
				if (!IsChannelVisible(channelSetting))
				{
					continue;
				}

				// DNA-24535 - Palette graphics is rendered in a wrong aspect ratio (some hidden logic here)
				if (channelCountToRender <= 2)
				{
					// offset is still zero only for the first visible channel, which makes that
					// channel the first of two.
					var isFirstChannelOfTwo = channelCountToRender == 2 && offset == 0.0;
					this.RenderScale(drawingContext, renderContext, channelSetting.LowValue, channelSetting.HighValue, renderLength, horizontal, channelSetting.PixelType == PixelType.Gray32Float, renderRect, isFirstChannelOfTwo);
				}

				if (!channelRenderInfoDict.ContainsKey(channelIndex))
				{
					var renderInfo = new ChannelRenderInfo
					{
						RenderLength = renderLength,
						Horizontal = horizontal,
						ChannelSetting = channelSetting.Clone(),
						ShowRangeIndicator = modifiedDisplaySetting.ShowRangeIndicator
					};
					renderInfo.Picture = CreateLUTBitmap(channelIndex, renderLength, horizontal, modifiedDisplaySetting);
					channelRenderInfoDict.Add(channelIndex, renderInfo);
				}
				else
				{
					var info = channelRenderInfoDict[channelIndex];

					// The cached ChannelSetting is the clone taken when the bitmap was built, so
					// the comparison is against the state that bitmap shows.
					if (info.RenderLength != renderLength ||
						info.Horizontal != horizontal ||
						info.ShowRangeIndicator != modifiedDisplaySetting.ShowRangeIndicator ||
						NeedRecreateLUTBitmap(info.ChannelSetting, channelSetting))
					{
						info.RenderLength = renderLength;
						info.Horizontal = horizontal;
						info.ShowRangeIndicator = modifiedDisplaySetting.ShowRangeIndicator;
						info.ChannelSetting = channelSetting.Clone();
						info.Picture = CreateLUTBitmap(channelIndex, renderLength, horizontal, modifiedDisplaySetting);
					}
				}

				// Strips follow the order of visible channels, each channelHeight thick, and each
				// bitmap is stretched to fill its strip.
				var currentRect = new Rect(renderRect.Left, renderRect.Top + offset, renderRect.Width, channelHeight);

				if (!horizontal)
				{
					currentRect = new Rect(renderRect.Left + offset, renderRect.Top, channelHeight, renderRect.Height);
				}
				drawingContext.DrawImage(channelRenderInfoDict[channelIndex].Picture, currentRect);
				offset += channelHeight;
			}
		}

		/// <summary>
		/// Tells subclasses whether a color coded projection was detected.
		/// </summary>
		protected bool IsColorCoded
		{
			get
			{
				return this.isColorCoded;
			}
		}

		/// <summary>
		/// Reads the audit trail XML from the metadata's custom attributes. When it describes a Z
		/// or time color coded projection with a palette that can be opened, it fills
		/// projectionInfo with unit, range, tick periods and formatters and switches the element to
		/// color coded mode. The flag is set before parsing, so an unparsable or unusable trail
		/// also blocks later attempts. Returns true only on success.
		/// </summary>
		protected bool CheckMetadata(ImageMetadataStore metadata)
		{
			if (metadata == null || this.auditTrailWasFound)
			{
				return false;
			}

			if (!metadata.CustomAttributes.Contains(AuditTrailXmlName))
			{
				return false;
			}

			var auditTrailXmlString = metadata.CustomAttributes[AuditTrailXmlName];

			if (string.IsNullOrEmpty(auditTrailXmlString))
			{
				return false;
			}

			this.auditTrailWasFound = true;

			XStorage xAuditTrail;

			// Any parse failure is caught and treated as no projection.
			try
			{
				xAuditTrail = new XStorage(XElement.Parse(auditTrailXmlString));
			}
			catch
			{
				return false;
			}

			if (xAuditTrail == null || !xAuditTrail.HasElement(ColorCodedProjectionXmlName))
			{
				return false;
			}

			IXStorage colorCodedProjectionInfo = xAuditTrail.GetElement(ColorCodedProjectionXmlName);

			var paletteAlias = colorCodedProjectionInfo.GetElementValue(PaletteNameXmlName, string.Empty);

			if (string.IsNullOrEmpty(paletteAlias))
			{
				return false;
			}

			this.projectionInfo.ProjectionDimension = colorCodedProjectionInfo.GetConvertedElementValue<ImageDimension>(ProjectionDimensionXmlName, ImageDimension.None);
			var missingUnit = false;

			// Z ranges come from start and end positions, and time ranges from round-trip date
			// strings. Missing, unparsable or equal ends mark the unit as missing, and any other
			// dimension aborts.
			switch (this.projectionInfo.ProjectionDimension)
			{
				case ImageDimension.Z:
					var startZPos = colorCodedProjectionInfo.GetElementValue(StartZPositionXmlName, double.NaN);
					var endZPos = colorCodedProjectionInfo.GetElementValue(EndZPositionXmlName, double.NaN);

					if (double.IsNaN(startZPos) || double.IsNaN(endZPos) || startZPos == endZPos)
					{
						missingUnit = true;
						break;
					}

					// FindZTickInfo treats the position difference as micrometers.
					FindZTickInfo(this.projectionInfo, endZPos - startZPos);
					break;
				case ImageDimension.T:
					var startTime = colorCodedProjectionInfo.GetElementValue(StartAcquisitionTimeXmlName, string.Empty);
					var endTime = colorCodedProjectionInfo.GetElementValue(EndAcquisitionTimeXmlName, string.Empty);

					if (string.IsNullOrEmpty(startTime) || string.IsNullOrEmpty(endTime))
					{
						missingUnit = true;
						break;
					}

					var acquisitionStart = PropertyConverter.GetDateTimeFromRoundTripFormatString(startTime, DateTime.MinValue);
					var acquisitionEnd = PropertyConverter.GetDateTimeFromRoundTripFormatString(endTime, DateTime.MinValue);

					if (DateTime.Equals(acquisitionStart, DateTime.MinValue) || DateTime.Equals(acquisitionEnd, DateTime.MinValue) || DateTime.Equals(acquisitionStart, acquisitionEnd))
					{
						missingUnit = true;
						break;
					}

					FindTimeTickInfo(this.projectionInfo, acquisitionEnd - acquisitionStart);

					break;
				default:
					return false;
			}

			// Without a unit, the scale falls back to slice indices taken from the ROI values, if
			// they are present.
			if (missingUnit && !CanUseIndexedBasedFallback(this.projectionInfo, colorCodedProjectionInfo))
			{
				return false;
			}

			// The palette is opened last; if it cannot be opened, color coded mode stays off even
			// though projectionInfo is already partly filled.
			this.projectionInfo.Palette = ImagePaletteManager.Instance.TryOpen(paletteAlias);

			if (this.projectionInfo.Palette == null)
			{
				return false;
			}

			// Mark as color coded palette graphics
			this.isColorCoded = true;
			return true;
		}

		/// <summary>
		/// Index fallback: requires an ROI start and end of at least 1 with start below end. The
		/// scale then runs from start to end with a power-of-ten major period, and ticks are
		/// labelled Z:n or T:n with rounded integers. Example: ROI 1 to 25 gives range 24 and major
		/// period 10. MissingUnit makes the scale use the integer tick rules.
		/// </summary>
		private static bool CanUseIndexedBasedFallback(ColorCodedInformation info, IXStorage colorCodedProjectionInfo)
		{
			var roiStart = colorCodedProjectionInfo.GetElementValue(ROIStartXmlName, -1);
			var roiEnd = colorCodedProjectionInfo.GetElementValue(ROIEndXmlName, -1);

			if (roiStart < 1 || roiEnd < 1 || roiStart >= roiEnd)
			{
				return false;
			}

			info.MissingUnit = true;
			info.RangeInMajorUnit = roiEnd - roiStart;
			info.MinValue = roiStart;
			info.PossibleMinorTickCount.Clear();
			info.PossibleMinorTickCount.Add(10);
			info.PossibleMinorTickCount.Add(2);
			var tryLargeTick = Math.Log10(info.RangeInMajorUnit);
			var powTickIndex = (int)Math.Floor(tryLargeTick);
			var size = Math.Pow(LargeTickLength, powTickIndex);
			info.MajorInterval = size;

			if (info.ProjectionDimension == ImageDimension.T)
			{
				info.MajorTickFormatter = (d, o) => $"T:{Convert.ToInt32(d)}";
			}
			else
			{
				info.MajorTickFormatter = (d, o) => $"Z:{Convert.ToInt32(d)}";
			}

			info.MinorTickFormatter = info.MajorTickFormatter;
			return true;
		}

		/// <summary>
		/// Picks a display unit that keeps the range below 2000 of it: under 1 micrometer it
		/// switches to nanometers, 5000 micrometers becomes 5 mm, and 3,000,000 micrometers becomes
		/// 3 m. The major period is the power of ten at or below the range, for example 100 for
		/// 150. Minor ticks try 10 divisions, then 2. Labels are integers for periods of 1 and up,
		/// with one decimal on minor labels when the period is exactly 1.
		/// </summary>
		private static void FindZTickInfo(ColorCodedInformation info, double rangeUm)
		{
			if (rangeUm < 1)
			{
				info.RangeInMajorUnit = rangeUm * 1000.0;
				info.ZUnit = info.Units.Nanometers;
			}
			else if (rangeUm < 2000)
			{
				info.ZUnit = info.Units.MicroMeters;
				info.RangeInMajorUnit = rangeUm;
			}
			else
			{
				var rangeMm = rangeUm / 1000.0;

				if (rangeMm < 2000)
				{
					info.ZUnit = info.Units.Millimeters;
					info.RangeInMajorUnit = rangeMm;
				}
				else
				{
					info.ZUnit = info.Units.Meters;
					info.RangeInMajorUnit = rangeMm / 1000.0;
				}
			}

			info.PossibleMinorTickCount.Clear();
			info.PossibleMinorTickCount.Add(10);
			info.PossibleMinorTickCount.Add(2);
			var tryLargeTick = Math.Log10(info.RangeInMajorUnit);
			var powTickIndex = (int)Math.Floor(tryLargeTick);
			var size = Math.Pow(LargeTickLength, powTickIndex);
			info.MajorInterval = size;

			if (powTickIndex >= 0)
			{
				info.MajorTickFormatter = (d, o) => $"{Convert.ToInt32(d)}{o.ZUnit}";

				if (powTickIndex >= 1.0)
				{
					info.MinorTickFormatter = info.MajorTickFormatter;
				}
				else
				{
					info.MinorTickFormatter = (d, o) => $"{d:0.#}{o.ZUnit}";
				}
			}
			else
			{
				// For periods below 1, the major pattern allows -powTickIndex optional decimals
				// and the minor pattern one more; for example, period 0.01 gives 0.## and 0.###.
				var decimalsAfterPoint = -powTickIndex;
				info.MajorDecimalFormatString = GetDecimalFormatStringFromDecimalCount(decimalsAfterPoint);
				info.MinorDecimalFormatString = GetDecimalFormatStringFromDecimalCount(decimalsAfterPoint + 1);
				info.MajorTickFormatter = (d, o) => string.Format("{0:" + o.MajorDecimalFormatString + "}{1}", Convert.ToInt32(d), o.ZUnit);
				info.MinorTickFormatter = (d, o) => string.Format("{0:" + o.MinorDecimalFormatString + "}{1}", Convert.ToInt32(d), o.ZUnit);
			}
		}

		/// <summary>
		/// Millisecond scale for durations up to two seconds, built like the Z scale: power-of-ten
		/// major period, minors of 10 or 2 divisions, and decimal patterns for periods below 1 ms.
		/// Example: 1500 ms gives a 1000 ms period.
		/// </summary>
		private static void FindTimeTickInfoMilliseconds(ColorCodedInformation info, TimeSpan duration)
		{
			info.RangeInMajorUnit = duration.TotalMilliseconds;

			info.PossibleMinorTickCount.Clear();
			info.PossibleMinorTickCount.Add(10);
			info.PossibleMinorTickCount.Add(2);
			var tryLargeTick = Math.Log10(info.RangeInMajorUnit);
			var powTickIndex = (int)Math.Floor(tryLargeTick);
			var size = Math.Pow(LargeTickLength, powTickIndex);
			info.MajorInterval = size;

			if (powTickIndex >= 0)
			{
				info.MajorTickFormatter = (d, o) => $"{Convert.ToInt32(d)}{o.Units.Milliseconds}";

				if (powTickIndex >= 1.0)
				{
					info.MinorTickFormatter = info.MajorTickFormatter;
				}
				else
				{
					info.MinorTickFormatter = (d, o) => $"{d:0.#}{o.Units.Milliseconds}";
				}
			}
			else
			{
				var decimalsAfterPoint = -powTickIndex;
				info.MajorDecimalFormatString = GetDecimalFormatStringFromDecimalCount(decimalsAfterPoint);
				info.MinorDecimalFormatString = GetDecimalFormatStringFromDecimalCount(decimalsAfterPoint + 1);
				info.MajorTickFormatter = (d, o) => string.Format("{0:" + o.MajorDecimalFormatString + "}{1}", d, o.Units.Milliseconds);
				info.MinorTickFormatter = (d, o) => string.Format("{0:" + o.MinorDecimalFormatString + "}{1}", d, o.Units.Milliseconds);
			}
		}

		/// <summary>
		/// Second scale for durations over two seconds and up to two minutes. Example: 90 s gives a
		/// major period of 10 s, which is at least LargeTickLength, so minor labels are integers
		/// too; periods under 10 s give minor labels one decimal.
		/// </summary>
		private static void FindTimeTickInfoSeconds(ColorCodedInformation info, TimeSpan duration)
		{
			info.RangeInMajorUnit = duration.TotalSeconds;
			info.MajorTickFormatter = (d, o) => $"{Convert.ToInt32(d)}{o.Units.Seconds}";
			info.PossibleMinorTickCount.Clear();
			info.PossibleMinorTickCount.Add(10);
			info.PossibleMinorTickCount.Add(2);
			var rangeSize = info.RangeInMajorUnit;
			var tryLargeTick = Math.Log10(rangeSize);
			info.MajorInterval = Math.Pow(LargeTickLength, Math.Floor(tryLargeTick));

			if (info.MajorInterval >= LargeTickLength)
			{
				info.MinorTickFormatter = info.MajorTickFormatter;
			}
			else
			{
				info.MinorTickFormatter = (d, o) => $"{d:0.#}{o.Units.Seconds}";
			}
		}

		/// <summary>
		/// Minute scale for durations over two minutes and up to two hours. Up to 20 minutes, each
		/// major tick is one minute, with minors of 6 (10 s) or 2 (30 s) labelled by converting the
		/// fractional minute into minutes and seconds, so 2.5 reads as 2 minutes 30 seconds. Longer
		/// ranges use 10-minute periods with integer labels.
		/// </summary>
		private static void FindTimeTickInfoMinutes(ColorCodedInformation info, TimeSpan duration)
		{
			info.RangeInMajorUnit = duration.TotalMinutes;
			info.MajorTickFormatter = (d, o) => $"{Convert.ToInt32(d)}{o.Units.Minutes}";

			if (info.RangeInMajorUnit <= 20)
			{
				info.MajorInterval = 1;
				info.MinorTickFormatter = (d, o) =>
				{
					var timeSpan = TimeSpan.FromMinutes(d);

					if (timeSpan.Minutes == 0)
					{
						return $"{timeSpan.Seconds}{o.Units.Seconds}";
					}

					if (timeSpan.Seconds == 0)
					{
						return $"{timeSpan.Minutes}{o.Units.Minutes}";
					}

					return $"{timeSpan.Minutes}{o.Units.Minutes}{timeSpan.Seconds}{o.Units.Seconds}";
				};
				info.PossibleMinorTickCount.Clear();
				info.PossibleMinorTickCount.Add(6);
				info.PossibleMinorTickCount.Add(2);
			}
			else
			{
				info.MinorTickFormatter = info.MajorTickFormatter;
				info.PossibleMinorTickCount.Clear();
				info.PossibleMinorTickCount.Add(10);
				info.PossibleMinorTickCount.Add(2);
				info.MajorInterval = LargeTickLength;
			}
		}

		/// <summary>
		/// Hour scale for durations over two hours and up to two days. Up to 20 hours, each major
		/// tick is one hour, with 10- or 30-minute minors labelled in hours and minutes. Longer
		/// ranges use 10-hour periods.
		/// </summary>
		private static void FindTimeTickInfoHours(ColorCodedInformation info, TimeSpan duration)
		{
			info.RangeInMajorUnit = duration.TotalHours;
			info.MajorTickFormatter = (d, o) => $"{Convert.ToInt32(d)}{o.Units.Hours}";

			if (info.RangeInMajorUnit <= 20)
			{
				info.MajorInterval = 1;
				info.MinorTickFormatter = (d, o) =>
				{
					var timeSpan = TimeSpan.FromHours(d);

					if (timeSpan.Hours == 0)
					{
						return $"{timeSpan.Minutes}{o.Units.Minutes}";
					}

					if (timeSpan.Minutes == 0)
					{
						return $"{timeSpan.Hours}{o.Units.Hours}";
					}

					return $"{timeSpan.Hours}{o.Units.Hours}{timeSpan.Minutes}{o.Units.Minutes}";
				};
				info.PossibleMinorTickCount.Clear();
				info.PossibleMinorTickCount.Add(6);
				info.PossibleMinorTickCount.Add(2);
			}
			else
			{
				info.MinorTickFormatter = info.MajorTickFormatter;
				info.PossibleMinorTickCount.Clear();
				info.PossibleMinorTickCount.Add(10);
				info.PossibleMinorTickCount.Add(2);
				info.MajorInterval = LargeTickLength;
			}
		}

		/// <summary>
		/// Day scale for longer durations. Up to 20 days, each major tick is one day, with minors
		/// of 1, 2, 6 or 12 hours tried in that order. Longer ranges use a power-of-ten day period.
		/// The day word switches between the singular and plural resources.
		/// </summary>
		private static void FindTimeTickInfoDays(ColorCodedInformation info, TimeSpan duration)
		{
			info.RangeInMajorUnit = duration.TotalDays;
			info.MajorTickFormatter = (d, o) =>
			{
				var dayValue = Convert.ToInt32(d);
				return $"{dayValue}{(dayValue > 1 ? o.Units.Days : o.Units.Day)}";
			};

			if (info.RangeInMajorUnit <= 20)
			{
				info.MajorInterval = 1;
				info.MinorTickFormatter = (d, o) =>
				{
					var timeSpan = TimeSpan.FromDays(d);

					if (timeSpan.Days == 0)
					{
						return $"{timeSpan.Hours}{o.Units.Hours}";
					}

					if (timeSpan.Hours == 0)
					{
						return $"{timeSpan.Days}{(timeSpan.Days == 1 ? o.Units.Day : o.Units.Days)}";
					}

					return $"{timeSpan.Days}{(timeSpan.Days == 1 ? o.Units.Day : o.Units.Days)}{timeSpan.Hours}{o.Units.Hours}";
				};
				info.PossibleMinorTickCount.Clear();
				info.PossibleMinorTickCount.Add(24);
				info.PossibleMinorTickCount.Add(12);
				info.PossibleMinorTickCount.Add(4);
				info.PossibleMinorTickCount.Add(2);
			}
			else
			{
				info.MinorTickFormatter = info.MajorTickFormatter;
				info.PossibleMinorTickCount.Clear();
				info.PossibleMinorTickCount.Add(10);
				info.PossibleMinorTickCount.Add(2);
				var rangeSize = info.RangeInMajorUnit;
				var tryLargeTick = Math.Log10(rangeSize);
				info.MajorInterval = Math.Pow(LargeTickLength, Math.Floor(tryLargeTick));
			}
		}

		/// <summary>
		/// Chooses the unit by the first threshold the duration does not exceed: two seconds, two
		/// minutes, two hours or two days, and days beyond that. For example, 90 minutes goes to
		/// the minute scale and three hours to the hour scale.
		/// </summary>
		private static void FindTimeTickInfo(ColorCodedInformation info, TimeSpan duration)
		{
			if (duration.TotalSeconds <= 2)
			{
				FindTimeTickInfoMilliseconds(info, duration);
				return;
			}

			if (duration.TotalMinutes <= 2)
			{
				FindTimeTickInfoSeconds(info, duration);
				return;
			}

			if (duration.TotalHours <= 2)
			{
				FindTimeTickInfoMinutes(info, duration);
				return;
			}

			if (duration.TotalDays <= 2)
			{
				FindTimeTickInfoHours(info, duration);
				return;
			}

			FindTimeTickInfoDays(info, duration);
		}

		/// <summary>
		/// True only when every channel is one of the BGR types; an empty channel list also gives
		/// true, as All does for empty sequences.
		/// </summary>
		private static bool AreAllChannelsRGB(DisplaySetting displaySetting)
		{
			return displaySetting.Channels.All(c => IsChannelRGB(c));
		}

		/// <summary>
		/// Builds a zero, a point and count optional digits; for example, 3 gives 0.###.
		/// </summary>
		private static string GetDecimalFormatStringFromDecimalCount(int count)
		{
			var result = string.Empty;

			for (var i = 0; i < count; i++)
			{
				result += "#";
			}

			return $"0.{result}";
		}

		/// <summary>
		/// Draws the color coded palette: first the tick scale, then the palette bitmap stretched
		/// over renderRect. The bitmap is requested from the palette again only when none exists or
		/// the orientation has changed, and the second GetBitmapSource argument follows the
		/// orientation.
		/// </summary>
		private void RenderColorCodedProjection(DrawingContext drawingContext, RenderContext renderContext, Rect renderRect)
		{
			// Calculate render width/rendering height
			var renderLength = (int)renderRect.Width;
			var horizontal = true;

			// Determine palette rendering length
			if (renderRect.Height > renderRect.Width)
			{
				renderLength = (int)renderRect.Height;
				horizontal = false;
			}

			if (renderLength <= 1)
			{
				return;
			}

			// Render scale
			this.RenderColorCodedProjectionScale(drawingContext, renderContext, renderLength, horizontal, renderRect);

			if (this.projectionInfo.Image == null || this.projectionInfo.Horizontal != horizontal)
			{
				if (horizontal)
				{
					this.projectionInfo.Image = this.projectionInfo.Palette.GetBitmapSource(1, false);
				}
				else
				{
					this.projectionInfo.Image = this.projectionInfo.Palette.GetBitmapSource(1, true);
				}

				this.projectionInfo.Horizontal = horizontal;
			}

			drawingContext.DrawImage(this.projectionInfo.Image, renderRect);
		}

		private void RenderColorCodedProjectionScale(DrawingContext drawingContext, RenderContext renderContext, double length, bool horizontal, Rect renderRect)
		{
			// Render parameters
			var effectiveLength = length;

			var linePen = this.GetLinePen(renderContext);

			if (linePen == null)
			{
				return;
			}

			if (length < linePen.Thickness)
			{
				return;
			}

			// Pixels per unit over the projection range. The scale runs from MinValue to MinValue
			// plus the range with no start offset, and index-based scales (MissingUnit) use the
			// integer tick rules.
			var relativeDiffToRelativePixelDist = (length - 1) / this.projectionInfo.RangeInMajorUnit;

			var fullScaleTicksInfo = GetTicks(
				this.projectionInfo.MinValue,
				this.projectionInfo.RangeInMajorUnit + this.projectionInfo.MinValue,
				this.projectionInfo.MajorInterval,
				effectiveLength,
				linePen.Thickness,
				!this.projectionInfo.MissingUnit,
				relativeDiffToRelativePixelDist,
				this.projectionInfo.PossibleMinorTickCount);

			if (fullScaleTicksInfo.AllTicks.Count <= 0)
			{
				return;
			}

			if (horizontal)
			{
				this.RenderScaleHorizontal(drawingContext, renderContext, fullScaleTicksInfo, linePen, 0, renderRect, false, this.GetColorCodedTickText);
			}
			else
			{
				this.RenderScaleVertical(drawingContext, renderContext, fullScaleTicksInfo, linePen, 0, renderRect, false, this.GetColorCodedTickText);
			}
		}

		/// <summary>
		/// Large ticks use the major formatter; min/max and small ticks use the minor formatter.
		/// </summary>
		private string GetColorCodedTickText(ScaleTickInfo sti)
		{
			if (sti.TickType == TickType.Large)
			{
				return this.projectionInfo.MajorTickFormatter(sti.Value, this.projectionInfo);
			}

			return this.projectionInfo.MinorTickFormatter(sti.Value, this.projectionInfo);
		}

		/// <summary>
		/// Cache entry for one channel's gradient bitmap. It keeps the inputs the bitmap was built
		/// from, so RenderCoreSpecificViewModel can tell when to rebuild it.
		/// </summary>
		private class ChannelRenderInfo
		{
			public int RenderLength { get; set; }

			public bool Horizontal { get; set; }

			public bool ShowRangeIndicator { get; set; }

			public BitmapSource Picture { get; set; }

			public ChannelSetting ChannelSetting { get; set; }
		}

		/// <summary>
		/// One tick on a scale. PixelOffset is measured from the scale's start along its length,
		/// and Value is in scale units. DivisionIndex counts small ticks from the aligned large
		/// tick position. TextWidth is filled only for small ticks during the horizontal label
		/// layout.
		/// </summary>
		private class ScaleTickInfo
		{
			public TickType TickType { get; set; }

			public double PixelOffset { get; set; }

			public double Value { get; set; }

			public bool RenderText { get; set; }

			public int DivisionIndex { get; set; }

			public double TextWidth { get; set; }
		}

		/// <summary>
		/// Result of GetTicks: the ticks sorted by pixel offset, the number of small divisions per
		/// large period (0 when there are none) and the large period in pixels.
		/// </summary>
		private class FullScaleTicksInfo
		{
			private List<ScaleTickInfo> allTicks = new List<ScaleTickInfo>();

			public List<ScaleTickInfo> AllTicks
			{
				get
				{
					return this.allTicks;
				}
			}

			public int SmallTicksPerLargeTicks { get; set; }

			public double LargeTicksDistance { get; set; }
		}

		/// <summary>
		/// Font settings shared by every label of one scale.
		/// </summary>
		private class TickTextSettings
		{
			private TextDecorationCollection textDecorationCollection = new TextDecorationCollection();

			public double Size { get; set; }

			public Typeface Typeface { get; set; }

			public bool UpperCase { get; set; }

			public bool SmallCaps { get; set; }

			public TextDecorationCollection TextDecorationCollection
			{
				get
				{
					return this.textDecorationCollection;
				}
			}
		}

		/// <summary>
		/// Color coded scale description, filled once by CheckMetadata and its helpers. The
		/// formatters receive this object, so they can read the units and decimal patterns. Image
		/// and Horizontal cache the palette bitmap and the orientation it was made for. MinValue is
		/// set only by the index fallback and otherwise stays zero.
		/// </summary>
		private class ColorCodedInformation
		{
			public ImagePalette Palette { get; set; }

			public ImageDimension ProjectionDimension { get; set; }

			public double RangeInMajorUnit { get; set; }

			public Func<double, ColorCodedInformation, string> MajorTickFormatter { get; set; }

			public double MajorInterval { get; set; }

			public Func<double, ColorCodedInformation, string> MinorTickFormatter { get; set; }

			public BitmapSource Image { get; set; }

			public bool Horizontal { get; set; }

			public string MajorDecimalFormatString { get; set; }

			public string MinorDecimalFormatString { get; set; }

			public string ZUnit { get; set; }

			public double MinValue { get; set; }

			public bool MissingUnit { get; set; }

			public List<int> PossibleMinorTickCount { get; } = new List<int>();

			public ProjectionUnits Units { get; } = new ProjectionUnits();
		}

		/// <summary>
		/// Localized unit suffixes appended to color coded tick labels.
		/// </summary>
		private class ProjectionUnits
		{
			public string Milliseconds { get; } = ResourceStrings.PaletteGraphics_TimeUnitMilliseconds;

			public string Seconds { get; } = ResourceStrings.PaletteGraphics_TimeUnitSeconds;

			public string Minutes { get; } = ResourceStrings.PaletteGraphics_TimeUnitMinutes;

			public string Hours { get; } = ResourceStrings.PaletteGraphics_TimeUnitHours;

			public string Day { get; } = ResourceStrings.PaletteGraphics_TimeUnitDay;

			public string Days { get; } = ResourceStrings.PaletteGraphics_TimeUnitDays;

			public string Nanometers { get; } = ResourceStrings.PaletteGraphics_ZUnitNanometers;

			public string MicroMeters { get; } = ResourceStrings.PaletteGraphics_ZUnitMicrometers;

			public string Millimeters { get; } = ResourceStrings.PaletteGraphics_ZUnitMillimeters;

			public string Meters { get; } = ResourceStrings.PaletteGraphics_ZUnitMeters;
		}

		/// <summary>
		/// MinMax marks the two end ticks, Large the major period ticks and Small their
		/// subdivisions; tick length and thinning priority switch on these values.
		/// </summary>
		private enum TickType
		{
			MinMax = 0,

			Large = 1,

			Small = 2
		}

		[LocalizationKeyConstant(GroupKey = "GraphicElement")]
		private const string TheCategory = "PaletteGraphics";

		/// <summary>
		/// Divisions tried for small ticks on gray channel scales: ten first, then two.
		/// </summary>
		private static List<int> possibleDivisionsOfMajorTick = new List<int> { 10, 2 };

		/// <summary>
		/// Limits that GetTextSize clamps the label size to.
		/// </summary>
		private const double MaxFontSize = 35791;
		private const double MinFontSize = 0.00000001;

		/// <summary>
		/// These lengths also serve as factors elsewhere: LargeTickLength is the base ten for the
		/// tick period powers, and SmallTickLength is the fivefold widening in GetTickPeriods.
		/// </summary>
		private const double MinMaxTickLength = 15.0;    // Length of the min and max ticks relative to the smallest tick
		private const double LargeTickLength = 10.0;	// Length of the large ticks relative to the small ticks

		private const double SmallTickLength = 5.0;		// Smallest tick width

		/// <summary>
		/// Setting last received without an owner view model; null until a non-null setting
		/// arrives.
		/// </summary>
		private DisplaySetting lastModifiedDisplaySetting;

		// APP-3215 prevents from stop rendering (DisplaySetting is null for 3 views when show capture is pushed)
		private bool ignoreRender;

		private const string AuditTrailXmlName = "AuditTrail";
		private const string ColorCodedProjectionXmlName = "ColorCodedProjection";
		private const string PaletteNameXmlName = "PaletteName";
		private const string ProjectionDimensionXmlName = "ProjectionDimension";
		private const string StartZPositionXmlName = "StartZPosition";
		private const string EndZPositionXmlName = "EndZPosition";
		private const string StartAcquisitionTimeXmlName = "StartAcquisitionTime";
		private const string EndAcquisitionTimeXmlName = "EndAcquisitionTime";
		private const string ROIStartXmlName = "ROIStart";
		private const string ROIEndXmlName = "ROIEnd";

		/// <summary>
		/// Maps an owner view model's hash code to its last non-null display setting.
		/// </summary>
		private readonly Dictionary<int, DisplaySetting> viewModelHashToDisplaySetting = new Dictionary<int, DisplaySetting>();
		/// <summary>
		/// Channel bitmap cache for the ownerless path, keyed by channel index.
		/// </summary>
		private readonly Dictionary<int, ChannelRenderInfo> lastChannelRenderInfoDict = new Dictionary<int, ChannelRenderInfo>();
		/// <summary>
		/// Per-owner channel bitmap caches, keyed by owner hash code and then by channel index.
		/// RenderCore creates the entries and ForgetOwnerViewModel removes them.
		/// </summary>
		private readonly Dictionary<int, Dictionary<int, ChannelRenderInfo>> viewModelSpecificChannelRenderInfoDict = new Dictionary<int, Dictionary<int, ChannelRenderInfo>>();

		/// <summary>
		/// Set only by a successful CheckMetadata and never cleared.
		/// </summary>
		private bool isColorCoded;
		/// <summary>
		/// Set as soon as a non-empty audit trail string is seen, so all later metadata is ignored.
		/// </summary>
		private bool auditTrailWasFound;
		private readonly ColorCodedInformation projectionInfo = new ColorCodedInformation();
	}
}
