/*
 * Computes feature preview thumbnails for a feature-selection grid as a background job. run takes
 * one feature descriptor per grid row and fits the current view rectangle into a square patch of
 * about 300 pixels times the feature zoom. It then builds a feature set with one instance per row
 * and feature size, asks ClassifierFeaturePreview for the images, and pads and upscales them into
 * PreviewImages. Callers read PreviewImages and ShowInaccuracyWarning after run returns. The
 * scheduling rule reports a conflict with every other rule of its own type.
 */
using calnera.analysis.classifier;
using calnera.browser.jobs;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using System.Windows.Forms;
using calnera.analysis.classifier.operation.scikit;
using calnera.browser.MachineLearningPalette.Resources;

namespace calnera.browser.MachineLearningPalette.model
{
	internal class UpdateFeatureSelectionPreviewJob : Job
	{
		private ViewerContext m_viewerContext;
		private DataGridView m_dataGridView;
		/// <summary>
		/// Feature scales; each grid row with a descriptor gets one preview per entry.
		/// </summary>
		private List<double> m_featureSizes;
		private object m_family;
		private int m_channelIndex;
		private bool m_use3DFeatures;
		/// <summary>
		/// Scales the preview patch: its edge is 300 times this value in preview pixels.
		/// </summary>
		private double m_featureZoom;
		private bool m_showInaccuracyWarning;
		/// <summary>
		/// The write lock on the viewer's document is requested here in the constructor, not in
		/// run.
		/// </summary>
		public UpdateFeatureSelectionPreviewJob(ViewerContext viewerContext, DataGridView dataGridView, List<double> featureSizes, int channelIndex, object family, bool use3DFeatures, double featureZoom)
		{
			base.Name = "Feature Preview";
			m_featureZoom = featureZoom;
			m_use3DFeatures = use3DFeatures;
			m_family = family;
			m_viewerContext = viewerContext;
			m_dataGridView = dataGridView;
			m_featureSizes = featureSizes;
			m_channelIndex = channelIndex;
			m_showInaccuracyWarning = false;
			base.Rule = new UpdateFeatureSelectionSchedulingRule();
			AcquireDocumentLock(viewerContext.getDocument(), writeAccess: true);
		}

		/// <summary>
		/// Row-major: each grid row contributes one image per feature size, and rows without a
		/// descriptor contribute null entries in their slots.
		/// </summary>
		public List<System.Drawing.Bitmap> PreviewImages { get; set; }

		/// <summary>
		/// run clears this flag at the start of each row, so after run it describes the last row
		/// that had a descriptor.
		/// </summary>
		public bool ShowInaccuracyWarning
		{
			get { return m_showInaccuracyWarning; }
		}

		public override JobResult run(IProgressMonitor monitor)
		{
			if (m_viewerContext == null)
			{
				return JobResult.ERROR;
			}
			monitor.BeginTask(ResourceStrings.ImageML_Task_ComputeFeatures, 100.0);
			StackViewModel stackViewModel = m_viewerContext.getStackViewModel();
			if (stackViewModel == null)
			{
				return JobResult.ERROR;
			}
			double zoomFactor = stackViewModel.getZoomFactor();
			// Grid row 0 is not read; grid row i fills slot i-1. Only the first descriptor of a
			// row's feature group is used, and the slot stays null when the group has none.
			ClassifierFeatureDescriptor[] array = new ClassifierFeatureDescriptor[m_dataGridView.RowCount - 1];
			for (int i = 1; i < array.Length + 1; i++)
			{
				ClassifierFeatureGroup classifierFeatureGroup = (ClassifierFeatureGroup)m_dataGridView.Rows[i].Tag;
				ICollection<ClassifierFeatureDescriptor> classifierFeaturesByGroup = ClassifierRegistry.Instance.GetClassifierFeaturesByGroup(classifierFeatureGroup);
				if (classifierFeaturesByGroup != null)
				{
					using IEnumerator<ClassifierFeatureDescriptor> enumerator = classifierFeaturesByGroup.GetEnumerator();
					if (enumerator.MoveNext())
					{
						ClassifierFeatureDescriptor current = enumerator.Current;
						array[i - 1] = current;
					}
				}
			}

			// The list is reused across runs and emptied before it is refilled.
			if (PreviewImages == null)
			{
				PreviewImages = new List<System.Drawing.Bitmap>();
			}
			else
			{
				PreviewImages.Clear();
			}

			IDocument document = stackViewModel.getDocument();
			IImage5D scope = stackViewModel.getScope();
			System.Drawing.Rectangle viewBounds = stackViewModel.getViewBounds();
			System.Drawing.Rectangle rectangle2 = stackViewModel.getViewBoundsMax();

			// Minimum patch edge in view units, for example 35 at feature zoom 1 and 70 at feature
			// zoom 0.5; it is multiplied by the view zoom before comparing.
			int minSize = (int)(35.0 / m_featureZoom);

			if (viewBounds.Width < minSize * zoomFactor || viewBounds.Height < minSize * zoomFactor)
			{
				// Inflate adds the amount on each side, so a 20-wide view with a 35 minimum grows
				// by 15 on both sides to 50. The origin is then clamped to zero.
				viewBounds.Inflate((int)(minSize * zoomFactor - Math.Min(viewBounds.Width, minSize * zoomFactor)), (int)(minSize * zoomFactor - Math.Min(viewBounds.Height, minSize * zoomFactor)));
				viewBounds.Location = new System.Drawing.Point(Math.Max(0, viewBounds.X), Math.Max(0, viewBounds.Y));

				int minX = viewBounds.Location.X;
				int minY = viewBounds.Location.Y;

				// A patch that overhangs the maximum bounds is moved left or up by the overhang,
				// never past zero.
				if (viewBounds.Right > rectangle2.Right)
				{
					minX = Math.Max(0, viewBounds.X - (viewBounds.Right - rectangle2.Right));
				}
				if (viewBounds.Bottom > rectangle2.Bottom)
				{
					minY = Math.Max(0, viewBounds.Y - (viewBounds.Bottom - rectangle2.Bottom));
				}
				viewBounds.Location = new System.Drawing.Point(minX, minY);

				// If the patch still overhangs both edges, both sides shrink by one factor. For
				// example, with max right 100 and bottom 80 and view right 120 and bottom 90, the
				// right overhang is larger, so the factor is 80/90.
				if (viewBounds.Right > rectangle2.Right && viewBounds.Bottom > rectangle2.Bottom)
				{
					double factor = 1.0;
					if (viewBounds.Right - rectangle2.Right > viewBounds.Bottom - rectangle2.Bottom)
					{
						factor = (double)rectangle2.Bottom / (double)viewBounds.Bottom;
					}
					else
					{
						factor = (double)rectangle2.Right / (double)viewBounds.Right;
					}
					viewBounds.Width = (int)((double)viewBounds.Width * factor);
					viewBounds.Height = (int)((double)viewBounds.Height * factor);
				}
			}

			// The larger edge becomes the side of a square patch.
			double size = Math.Max(viewBounds.Width, viewBounds.Height);

			// Maps view units to preview pixels; a 150-unit side at feature zoom 1 gives 2.0, so
			// the square becomes 300 pixels. Both rectangles use this same factor.
			double previewTexZoom = 300.0 * m_featureZoom / size;
			viewBounds = new System.Drawing.Rectangle((int)(viewBounds.X * previewTexZoom), (int)(viewBounds.Y * previewTexZoom),
				(int)(size * previewTexZoom), (int)(size * previewTexZoom));
			rectangle2 = new System.Drawing.Rectangle((int)(rectangle2.X * previewTexZoom), (int)(rectangle2.Y * previewTexZoom),
				(int)(rectangle2.Width * previewTexZoom), (int)(rectangle2.Height * previewTexZoom));

			// Pushes the square back inside the scaled maximum rectangle when it overhangs on the
			// right or bottom and is narrower than that rectangle.
			if (viewBounds.X + viewBounds.Width > rectangle2.X + rectangle2.Width && viewBounds.Width < rectangle2.Width)
			{
				viewBounds.X = rectangle2.X + rectangle2.Width - viewBounds.Width;
			}
			if (viewBounds.Y + viewBounds.Height > rectangle2.Y + rectangle2.Height && viewBounds.Height < rectangle2.Height)
			{
				viewBounds.Y = rectangle2.Y + rectangle2.Height - viewBounds.Height;
			}

			List<int> sampleCounts = new List<int>();

			// Preview pixels per view unit without the feature zoom, for example 2 for a 150-unit
			// side.
			double voxelDim = 300.0 / size;
			bool use3DFeatures = m_use3DFeatures;
			int previewSizeZ = stackViewModel.getScope().Bounds.SizeZ;
			if (m_use3DFeatures)
			{
				// The 3D check applies only when a view unit maps to more than one preview pixel.
				// Sizes are scanned in order up to the first one whose pixel reach is too deep for
				// the z extent. If any of those sizes still needs more slices than the scope has
				// after scaling, 3D features are dropped for every row.
				if (!(zoomFactor * voxelDim <= 1.0))
				{
					int thumbnailMaxIndex = 0;
					for (int cnt = 0; cnt < m_featureSizes.Count; cnt++)
					{
						if (ClassifierFeature.ScaleToMaxPixel(m_featureSizes[cnt]) * 2 < previewSizeZ)
						{
							thumbnailMaxIndex = cnt;
							continue;
						}
						break;
					}

					for (int i = 0; i <= thumbnailMaxIndex; i++)
					{
						if (ClassifierFeature.ScaleToMaxPixel(m_featureSizes[i] * zoomFactor * voxelDim / m_featureZoom) * 2 + 1 > previewSizeZ)
						{
							use3DFeatures = false;
						}
					}
				}
			}

			FeatureSet featureSet = new FeatureSet(1);
			for (int cnt = 0; cnt < array.Length; cnt++)
			{
				// Cancellation is checked once per row, before that row's features are built.
				if (monitor.IsCanceled)
				{
					return JobResult.CANCELLED;
				}

				if (array[cnt] == null)
				{
					continue;
				}

				// One sample count per row with a descriptor, matching the 2D or 3D choice.
				if (use3DFeatures)
				{
					sampleCounts.Add(array[cnt].SampleCount3D);
				}
				else
				{
					sampleCounts.Add(array[cnt].SampleCount2D);
				}

				m_showInaccuracyWarning = false;
				for (int i = 0; i < m_featureSizes.Count; i++)
				{
					// When 3D was requested but this size reaches past the scaled z extent, a
					// fixed 0.1 scale is used, and the instance may be 2D if 3D was dropped above.
					if (m_use3DFeatures && ClassifierFeature.ScaleToMaxPixel(m_featureSizes[i]) * 2 + 1 > previewSizeZ * m_featureZoom)
					{
						featureSet.Add(array[cnt].CreateInstance(0.1, use3DFeatures));
					}
					else
					{
						//min pixel scale of 0.3 so no NaNs apear in data
						//higher scale is applied for larger features
						double factor = Math.Max(m_featureSizes[i] * zoomFactor * voxelDim, 0.3 + i * 0.01);

						//Ensure that the closer-in patterns are fit within the orthoview's bounding box.
						//Sometimes, the high-frequency features require more pixels than are given in the patch.
						//It should safe to limit the frequencies to avoid them stepping over the side of the patch though,
						//because the exception scenario is a very zoomed-in view where we use anything above a factor of 0.3.
						int neededTexPixels = (int)Math.Ceiling(ClassifierFeature.ScaleToMaxPixel(factor) * 2.0) + 1;
						// The patch edge in preview pixels is the upper limit for the pixels a
						// feature may span.
						int minTexPixels = (int)Math.Floor(300.0 * m_featureZoom);
						if (m_use3DFeatures)
						{
							// In 3D mode the limit also depends on the z extent, capped at 100
							// times the feature zoom.
							int minScopePixels = (int)Math.Floor(Math.Min(previewSizeZ * m_featureZoom, 100 * m_featureZoom));
							int minimumPixels = Math.Min(minTexPixels, minScopePixels);
							if (neededTexPixels > minimumPixels)
							{
								// The scale is derived back from the pixel limit, and the warning
								// flag is set because this feature is no longer computed at its
								// requested scale.
								factor = (ClassifierFeature.MaxPixelToScale(Math.Min(minScopePixels, minimumPixels)) - 1) / 2.0;
								m_showInaccuracyWarning = true;
							}
						}
						else if (neededTexPixels > minTexPixels)
						{
							factor = (ClassifierFeature.MaxPixelToScale(minTexPixels) - 1) / 2.0;
							m_showInaccuracyWarning = true;
						}

						featureSet.Add(array[cnt].CreateInstance(factor, use3DFeatures));
					}
				}
			}
			featureSet.SetOriginalPixelSize(scope.PixelSize);

			// THREED when 3D was requested and kept, FALLBACK when it was requested but dropped
			// above, and TWOD otherwise.
			FeatureMode featureMode = FeatureMode.TWOD;
			if (m_use3DFeatures && use3DFeatures)
			{
				featureMode = FeatureMode.THREED;
			}
			else if (m_use3DFeatures && !use3DFeatures)
			{
				featureMode = FeatureMode.FALLBACK;
			}

			VoxelStorage voxelStorage = StorageFactory.CreateReadonlyVoxelStorage(document, scope);
			int maxChannel = Math.Max(0, voxelStorage.Extent.Channels.Count() - 1);
			// Out-of-range indexes are clamped, so index 5 with 3 channels reads channel 2 and a
			// negative index reads channel 0.
			int channel = Math.Clamp(m_channelIndex, 0, maxChannel);
			using MLComputationDevices computationDevices = new MLComputationDevices();
			if (computationDevices?.IplDevice == null)
			{
				return JobResult.ERROR;
			}

			try
			{
				PreviewImages = ClassifierFeaturePreview.ProvideFeaturePreview(voxelStorage, viewBounds,
					rectangle2, new ChannelIdentifierWithComponent(voxelStorage.Extent.Channels[channel], null),
					(int)stackViewModel.getPlane(), (int)stackViewModel.getTick(), m_featureZoom,
					featureSet, sampleCounts, m_featureSizes, featureMode, computationDevices, monitor);

				// Rows skipped for lack of a descriptor keep their place with empty previews.
				for (int cnt = 0; cnt < array.Length && PreviewImages.Count > 0; cnt++)
				{
					// Rows are visited in ascending order, so slots inserted earlier have already
					// shifted later rows to their positions.
					if (array[cnt] == null)
					{
						PreviewImages.InsertRange(cnt * m_featureSizes.Count, new System.Drawing.Bitmap[m_featureSizes.Count]);
					}
				}

				//increase image size with interpolation to 300x300 px, if the size is smaller
				for (int i = 0; i < PreviewImages.Count; i++)
				{
					if (PreviewImages[i] == null)
						continue;

					// Only the width is checked, and the image is stretched to a 300×300 square.
					// The original bitmap is disposed after replacement.
					if (PreviewImages[i].Width < 300)
					{
						var newPreviewImage = ResizeImage(PreviewImages[i], 300, 300);
						PreviewImages[i]?.Dispose();
						PreviewImages[i] = newPreviewImage;
					}
				}
			}
			finally
			{
				// The storage is closed even when the preview computation throws.
				voxelStorage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
			}

			// A cancel seen after computing still returns CANCELLED, even though PreviewImages is
			// already filled.
			if (monitor.IsCanceled)
			{
				return JobResult.CANCELLED;
			}

			return JobResult.OK;
		}

		public override bool belongsTo(object family)
		{
			// Both sides are typed object, so this compares references.
			if (family == m_family)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns a new bitmap that the caller owns; the source image is not disposed here.
		/// TileFlipXY mirrors edge pixels so that bicubic sampling at the border does not blend in
		/// transparent black.
		/// </summary>
		private System.Drawing.Bitmap ResizeImage(System.Drawing.Bitmap image, int targetWidth, int targetHeight)
		{
			System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, targetWidth, targetHeight);
			System.Drawing.Bitmap destImage = new System.Drawing.Bitmap(targetWidth, targetHeight);

			destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

			using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(destImage))
			{
				graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
				graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

				using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
				{
					wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY); // Prevents ghosting
					graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
				}
			}

			return destImage;
		}
	}

	internal class UpdateFeatureSelectionSchedulingRule : ISchedulingRule
	{
		public UpdateFeatureSelectionSchedulingRule()
		{
		}

		public bool isConflicting(ISchedulingRule rule)
		{
			// Every rule of this type conflicts with every other rule of the same type; rules of
			// other types never conflict with it.
			if (rule is UpdateFeatureSelectionSchedulingRule)
			{
				return true;
			}
			return false;
		}
	}
}
