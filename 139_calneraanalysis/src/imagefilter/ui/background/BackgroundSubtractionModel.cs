/*
 * Builds the settings for background subtraction on one image scope and tracks the dialog's
 * editing state: one channel model per image channel, a shared BackgroundCorrectionSettings, and
 * the frame, plane and channel shown in the preview. Every change raises PropertyChanged with one
 * of the Prop_ constants, and listeners such as the preview switch on these names.
 * CreatePreviewInput builds a reduced, single frame and plane input for the visible channels.
 * CreateSettings and CreateDialogSettings build the full run settings, and CreateDialogSettings
 * reads the output choice from SaveAdapter, which must be assigned first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Image; (no such namespace; nothing of it is used here)
using calnera.analysis.core;
using calnera.processing.execution;
using calnera.analysis.binaryImageToImage.operations;
using calnera.analysis.ui.generic.voxel;
using calnera.browser;

namespace calnera.analysis.imagefilter.ui.background
{
	public class BackgroundSubtractionModel : INotifyPropertyChanged
	{
		public const string Prop_PreviewFrame				= "PreviewFrame";
		public const string Prop_PreviewPlane				= "PreviewPlane";
		public const string Prop_PreviewChannel			= "Channel";
		public const string Prop_CompleteMethod			= "Method";
		public const string Prop_ExtractionMethod		= "ExtractionMethod";
		public const string Prop_ExtractionSetting	= "ExtractionSetting";
		public const string Prop_SubtractionMethod	= "SubtractionMethod";
		public const string Prop_SubtractionSetting	= "SubtractionSetting";
		public const string Prop_Action							= "Action";

		/// <summary>
		/// Lower bound in pixels on the preview width and height used to compute the preview zoom,
		/// so a tiny or collapsed preview box still gives a usable zoom.
		/// </summary>
		private const int kMinMatrixPreviewSize = 16;

		private int m_previewPlane;
		private int m_previewFrame;
		private List<BackgroundSubtractionChannel> m_channelModels = new List<BackgroundSubtractionChannel>();
		private BackgroundCorrectionSettings m_methodSettings;
		private BackgroundSubtractionChannel m_previewChannelModel;

		public BackgroundSubtractionModel(Document sourceDocument, IImage5D sourceImage, uint[] visibleChannels)
		{
			SaveAdapter = null;
			Document = sourceDocument;
			Scope = sourceImage;
			if (visibleChannels == null)
			{
				if (Scope.Bounds.SizeC > 0)
					VisibleChannels = new int[0];
				else
					VisibleChannels = new int[1];
			}
			else
			{
				VisibleChannels = visibleChannels.Select(i => (int)i).ToArray();
			}

			// One channel model exists for every channel index from 0 to SizeC - 1, so indices
			// taken from visibleChannels must be below SizeC or the indexing below throws.
			m_channelModels = Enumerable.Range(0, sourceImage.Bounds.SizeC).Select(
					channel => new BackgroundSubtractionChannel(this, channel)
				).ToList();
			if (visibleChannels != null)
			{
				foreach (uint channel in visibleChannels)
				{
					m_channelModels[(int)channel].Action = ChannelAction.Correct;
				}
			}
			if (VisibleChannels.Length != 0)
			{
				// The first visible channel becomes the preview channel; with no visible channels
				// it stays null, and the preview then clears itself instead of running a job.
				m_previewChannelModel = m_channelModels[VisibleChannels[0]];
			}

			var methodSettings = BackgroundCorrectionSettings.CreateDefault();
			PixelSize pixelSize = sourceImage.PixelSize;
			double pixelSizeMin = Math.Min(pixelSize.X, pixelSize.Y);
			// The Z pixel size only counts for real stacks, so a single plane's Z spacing cannot
			// shrink the default blur.
			if (sourceImage.Bounds.SizeZ > 1)
				pixelSizeMin = Math.Min(pixelSizeMin, pixelSize.Z);
			// The default diameter is scaled by the smallest pixel size, giving a physical blur
			// size that matches the image sampling.
			methodSettings.BlurDiameter = BackgroundCorrectionViewModel.DefaultBlurDiameter * pixelSizeMin;
			try
			{
				double max = sourceImage.GetChannelSettings(0).RangeMax;
				double min = sourceImage.GetChannelSettings(0).RangeMin;
				// Example: for a channel range of 0 to 4095 the threshold is 0.25 * 4095 + 0 =
				// 1023.75; if reading channel 0's settings throws, the threshold falls back to
				// 1.0.
				methodSettings.Threshold = 0.25 * (max - min) + min;	// preselect intensity range of 25%
			}
			catch (Exception) { methodSettings.Threshold = 1.0; }

			m_methodSettings = methodSettings;
		}

		public Document Document { get; private set; }

		public IImage5D Scope { get; private set; }

		public int[] VisibleChannels { get; private set; }

		#region Properties

		public List<BackgroundSubtractionChannel> Channels
		{
			get { return m_channelModels; }
		}

		public BackgroundSubtractionChannel PreviewChannel
		{
			get { return m_previewChannelModel; }
		}

		public BackgroundCorrectionSettings MethodSettings
		{
			get { return m_methodSettings; }
			set
			{
				// Assigning the same settings object again raises no notification, so in-place
				// edits of the current object are not reported through this setter.
				if (m_methodSettings != value)
				{
					m_methodSettings = value;
					OnPropertyChanged(Prop_CompleteMethod);
				}
			}
		}

		public void SetPreviewChannel(BackgroundSubtractionChannel previewChannel)
		{
			if (m_previewChannelModel != previewChannel)
			{
				m_previewChannelModel = previewChannel;
				OnPropertyChanged(Prop_PreviewChannel);
			}
		}

		public int PreviewFrame
		{
			get { return m_previewFrame; }
			set
			{
				if (m_previewFrame != value)
				{
					m_previewFrame = value;
					OnPropertyChanged(Prop_PreviewFrame);
				}
			}
		}

		public int PreviewPlane
		{
			get { return m_previewPlane; }
			set
			{
				if (m_previewPlane != value)
				{
					m_previewPlane = value;
					OnPropertyChanged(Prop_PreviewPlane);
				}
			}
		}

		/// <summary>
		/// The model itself serves as the job family, so every preview job of this model can be
		/// cancelled with one cancelFamily call.
		/// </summary>
		public object PreviewJobFamily { get { return this; } }

		#endregion // Properties

		#region Settings

		/// <summary>
		/// Builds input for the visible channels only, cropped to the current frame and plane. It
		/// reads PreviewChannel.Sigma, so the preview channel must be set before calling.
		/// </summary>
		public BackgroundSubtractionDialogSettings CreatePreviewInput(Rectangle previewSize)
		{
			var channels = VisibleChannels.Select(i => m_channelModels[i]).ToArray();
			var settings = CreateSettingsCore(channels);

			// apply matrix presentation area to zoom factor for input
			settings.Input.Extent.CroppedBounds = settings.Input.Extent.CroppedBounds.SetT(PreviewFrame);
			settings.Input.Extent.CroppedBounds = settings.Input.Extent.CroppedBounds.SetZ(PreviewPlane);
			// Clamping happens on the local copy of the rectangle; the caller's rectangle is
			// unchanged.
			previewSize.Width = Math.Max(kMinMatrixPreviewSize, previewSize.Width);
			previewSize.Height = Math.Max(kMinMatrixPreviewSize, previewSize.Height);

			Rectangle bounds2d = settings.Input.Extent.CroppedBounds.Bounds2D;
			// A zero width or height skips the zoomed input, leaving ZoomedInput unset.
			if (bounds2d.Width != 0 && bounds2d.Height != 0)
			{
				// Example: for a 2048x1024 image and a 256x256 preview the zoom is min(0.125,
				// 0.25) = 0.125.
				double zoom = Math.Min(1.0, Math.Min((double)previewSize.Width / (double)bounds2d.Width, (double)previewSize.Height / (double)bounds2d.Height));
				settings.ZoomedInput = StorageFactory.CreateZoomedVoxelStorage(settings.Input, settings.Input.Extent.Clone().Zoom(zoom, true)); ;
				var kernel = KernelSize.FromDiameter(new PixelSize(Scope.PixelSize.X, Scope.PixelSize.Y, Scope.PixelSize.Z), PreviewChannel.Sigma);
				if (kernel.MaxSize * zoom < 1.0)
					zoom = 0;
			}

			return settings;
		}

		/// <summary>
		/// Keep channels are copied unchanged and are added only when the output goes somewhere
		/// other than the source; Skip and other actions are always left out.
		/// </summary>
		public BackgroundSubtractionDialogSettings CreateSettings(bool includeCopyChannels)
		{
			IEnumerable<BackgroundSubtractionChannel> channels;
			if (includeCopyChannels)
				channels = m_channelModels.Where(x => x.Action == ChannelAction.Correct || x.Action == ChannelAction.Keep);
			else
				channels = m_channelModels.Where(x => x.Action == ChannelAction.Correct);

			return CreateSettingsCore(channels);
		}

		/// <summary>
		/// Each call opens a new read-only voxel storage for Input. The caller owns it and must
		/// close it; for previews, the job-finished handler does this.
		/// </summary>
		private BackgroundSubtractionDialogSettings CreateSettingsCore(IEnumerable<BackgroundSubtractionChannel> channels)
		{
			var result =
				new BackgroundSubtractionDialogSettings()
				{
					Input = StorageFactory.CreateReadonlyVoxelStorage(Document, Scope, true),
					Channels = channels.Select(x => x.ToSettings()).ToList(),
					MethodSettings = MethodSettings
				};
			return result;
		}

		public SaveAsAdapter SaveAdapter { get; set; }

		/// <summary>
		/// Returns null when no SaveAdapter is set, when creating a new file fails, or for an
		/// unknown save option. In-place output gets only the corrected channels, because Keep
		/// channels would only copy data onto itself.
		/// </summary>
		public BackgroundSubtractionDialogSettings CreateDialogSettings()
		{
			if (SaveAdapter == null)
				return null;

			BackgroundSubtractionDialogSettings settings = CreateSettings(SaveAdapter.SelectedOption != SaveAsOption.Inplace);
			// By default the output goes to the input's document; only the NewFile case below
			// replaces it.
			settings.OutputDocument = (Document)settings.Input.Document;

			switch (SaveAdapter.SelectedOption)
			{
				case SaveAsOption.NewChannels:
					settings.Mode = BackgroundSubtractionOutputMode.NewChannel;
					break;
				case SaveAsOption.NewFile:
					settings.Mode = BackgroundSubtractionOutputMode.NewFile;
					settings.NewTargetScopeName = SaveAdapter.NewScopeName;
					VoxelStorage storage = null;
					// This temporary storage is only used to describe the target stack for the new
					// document, and the finally block closes it even if document creation throws.
					try
					{
						storage = StorageFactory.CreateReadonlyVoxelStorage(Document, Scope);
						var stackDescription = new StackDescription((BackgroundCorrectionCommand.GetTargetScopeDescription(settings, storage)));
						settings.OutputDocument = Browser.DocumentHandler.createDocument(SaveAdapter.FileName, stackDescription);
					}
					finally
					{
						if (storage != null)
							storage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
					}
					if (settings.OutputDocument == null)
					{
						MessageBox.Show("There was a problem creating the new file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return null;
					}
					break;
				case SaveAsOption.NewScope:
					settings.Mode = BackgroundSubtractionOutputMode.NewScope;
					settings.NewTargetScopeName = SaveAdapter.NewScopeName;
					break;
				case SaveAsOption.ExistingScope:
					settings.Mode = BackgroundSubtractionOutputMode.ExistingScope;
					settings.ExistingTargetScopeId = SaveAdapter.ExistingScopeId;
					break;
				case SaveAsOption.Inplace:
					settings.Mode = BackgroundSubtractionOutputMode.Inplace;
					break;
				default:
					return null;
			}
			return settings;
		}

		#endregion // Settings

		#region PropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The handler is checked for null because no listener may be attached yet.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Separate notifications let listeners tell extraction changes, which make the computed
		/// background stale, from subtraction changes, which do not.
		/// </summary>
		internal void NotifyExtractionMethodChanged() { OnPropertyChanged(BackgroundSubtractionModel.Prop_ExtractionMethod); }
		internal void NotifyExtractionSettingChanged() { OnPropertyChanged(BackgroundSubtractionModel.Prop_ExtractionSetting); }
		internal void NotifySubtractionMethodChanged() { OnPropertyChanged(BackgroundSubtractionModel.Prop_SubtractionMethod); }
		internal void NotifySubtractionSettingChanged() { OnPropertyChanged(BackgroundSubtractionModel.Prop_SubtractionSetting); }
		internal void NotifyActionChanged() { OnPropertyChanged(BackgroundSubtractionModel.Prop_Action); }

		#endregion // PropertyChanged
	}
}
