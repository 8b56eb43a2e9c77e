using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.shareui.dialogs.controls;
using calnera.shareui.dialogs.Resources;
using imagecore.interop;
using imagecore.license;
using Vision.Wpf.Controls;
using Timer = System.Timers.Timer;

namespace calnera.shareui.dialogs
{
	[System.Reflection.Obfuscation]
	[DebuggerDisplay("{Id}")]
	public record LicensedModuleViewItem
	{
		public LicensedModuleViewItem()
		{
		}

		[SetsRequiredMembers]
		protected LicensedModuleViewItem(LicensedModuleViewItem original)
		{
			Id = original.Id;
			Name = original.Name;
			IsCloned = original.IsCloned;
			Features = original.Features;
		}

		public required int Id { get; init; }
		public required string Name { get; init; }
		public required bool IsCloned { get; init; }
		public required LicenseFeatureViewItem Features { get; init; }
		public bool Expired => Features.Expired;
		public bool Temporary => Features.Temporary;
		public bool Usable => Features.Usable;
	}

	[System.Reflection.Obfuscation]
	[DebuggerDisplay("{Id}")]
	public record LicensedProductViewItem
	{
		public LicensedProductViewItem()
		{
		}

		protected LicensedProductViewItem(LicensedProductViewItem original)
		{
			Id = original.Id;
			Name = original.Name;
			IsCloned = original.IsCloned;
			Features = original.Features;
		}

		public int Id { get; init; }
		public string Name { get; init; }
		public bool IsCloned { get; init; }
		public List<LicenseFeatureViewItem> Features { get; init; }
	}

	[System.Reflection.Obfuscation]
	[DebuggerDisplay("{Id}")]
	public class LicenseFeatureViewItem
	{
		public int Id { get; set; }
		public bool Expired { get; set; }
		public string LicenseType { get; set; }
		public bool Usable { get; set; }
		public bool Temporary => LicenseType == "expiration" || LicenseType == "trial";
	}

	[DesignerCategory("")]
	public class SplashScreen : System.Windows.Forms.Form, IStartupWindow
	{
		private readonly SplashWindow m_splashWindow;
		private readonly IProgressMonitor m_progressMonitor = new ProgressMonitor(System.Threading.CancellationToken.None);

		public SplashScreen()
		{
			m_splashWindow = new();

			ControlBox = false;
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DummyStartupMainForm";

			MinimumSize = new(16, 16);
			Size = new(16, 16);
			AutoSize = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			Opacity = 0;
		}

		protected override void OnActivated(EventArgs e)
		{
			if (m_splashWindow != null)
			{
				m_splashWindow.Activate();
			}
		}

		IProgressMonitor IStartupWindow.ProgressMonitor => m_progressMonitor;
		System.Windows.Forms.Form IStartupWindow.Form => this;

		void IStartupWindow.Initialize(IProduct product)
		{
			Text = product.GetApplicationName();
			Icon = product.GetApplicationIcon();

			m_splashWindow.SplashControl.Model.Initialize(product);
			m_splashWindow.Title = product.GetApplicationName() + " - Welcome";

			m_progressMonitor.ProgressChanged += OnProgressChanged;
		}

		void IStartupWindow.Show()
		{
			Show();
			m_splashWindow.Show();
		}

		void IStartupWindow.Close()
		{
			m_splashWindow.Close();
			Close();
		}

		void IStartupWindow.Invoke(Action startupAction)
		{
			Invoke(startupAction);
		}

		private void OnProgressChanged(IProgressMonitor sender, calnera.ImageAbstraction.ProgressChangedEventArgs args)
		{
			if (args.IsChangeFlagSet(ProgressMonitorChanges.Text))
			{
				m_splashWindow.SplashControl.SetProgress(sender.Task);
			}
		}
	}
}

namespace calnera.shareui.dialogs.Resources
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
	[DebuggerNonUserCode]
	public class ResourceStrings
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal ResourceStrings()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("calnera.shareui.dialogs.Resources.ResourceStrings", typeof(ResourceStrings).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		public static string LicenseSelectionDialog_Link1
		{
			get
			{
				return ResourceManager.GetString("LicenseSelectionDialog_Link1", resourceCulture);
			}
		}

		public static string LicenseSelectionDialog_Link2
		{
			get
			{
				return ResourceManager.GetString("LicenseSelectionDialog_Link2", resourceCulture);
			}
		}

		public static string LicenseSelectionDialog_TextBlock
		{
			get
			{
				return ResourceManager.GetString("LicenseSelectionDialog_TextBlock", resourceCulture);
			}
		}

		public static string LicenseSelectionDialog_UsbTextBlock
		{
			get
			{
				return ResourceManager.GetString("LicenseSelectionDialog_UsbTextBlock", resourceCulture);
			}
		}
	}
}

namespace calnera.shareui.dialogs.controls
{
	[System.Reflection.Obfuscation]
	public class AboutProductModel : PropertyChangedModel
	{
		private string m_applicationName;
		private string m_applicationWordmark;
		private string m_applicationCopyright;
		private string m_applicationCopyrightLong;
		private string m_applicationLogo;
		private string m_applicationVersion;
		private string m_versionLong;
		private string m_versionEx;
		private string m_versionType;
		private string m_imageCoreVersion;
		private string m_applicationUrl;
		private string m_supportEmail;
		private string m_licenseId;
		private string m_maintenanceEnd;
		private string m_keyVisualImage;

		public virtual void Initialize(IProduct product)
		{
			if (product == null)
			{
				return;
			}

			ApplicationName = product.GetApplicationName();
			ApplicationLogo = SplashControlResources.ApplicationLogo;
			ApplicationWordmark = SplashControlResources.ApplicationWordmark;
			ApplicationCopyright = "© Carl Zenlelio Microscopy GmbH";
			ApplicationCopyrightLong = "© 2004-2026, Carl Zenlelio Microscopy GmbH";
			ApplicationUrl = product.ProductUrl;
			SupportEmail = product.SupportMail;
			KeyVisualImage = SplashControlResources.KeyVisualImage;

			ApplicationVersion = product.BuildVersion + " " + product.BuildLabel;
			VersionLong = "Version: 4.6.0, Build: 33436, 20260930";
			VersionEx = "Build: tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641, 2026-09-30 14:50:56";
			VersionType = "RELEASE";
			ImageCoreVersion = ImageCore.GetVersion() ?? "";

			LicenseId = LicenseHelper.GetLicenseId() ?? "";
			DateTime? maintenance = LicenseHelper.GetMaintenance();
			if (maintenance != null)
			{
				if (maintenance.Value.Year != 9999)
				{
					MaintenanceEnd = "Maintenance: " + maintenance.Value.ToShortDateString();
				}
			}
		}

		public string ApplicationName
		{
			get { return m_applicationName; }
			private set { SetProperty(ref m_applicationName, value, nameof(ApplicationName)); }
		}

		public string ApplicationWordmark
		{
			get { return m_applicationWordmark; }
			set { SetProperty(ref m_applicationWordmark, value, nameof(ApplicationWordmark)); }
		}

		public string ApplicationCopyright
		{
			get { return m_applicationCopyright; }
			private set { SetProperty(ref m_applicationCopyright, value, nameof(ApplicationCopyright)); }
		}

		public string ApplicationCopyrightLong
		{
			get { return m_applicationCopyrightLong; }
			private set { SetProperty(ref m_applicationCopyrightLong, value, nameof(ApplicationCopyrightLong)); }
		}

		public string ApplicationLogo
		{
			get { return m_applicationLogo; }
			set { SetProperty(ref m_applicationLogo, value, nameof(ApplicationLogo)); }
		}

		public string ApplicationVersion
		{
			get { return m_applicationVersion; }
			private set { SetProperty(ref m_applicationVersion, value, nameof(ApplicationVersion)); }
		}

		protected string VersionLong
		{
			get { return m_versionLong; }
			private set { SetProperty(ref m_versionLong, value, nameof(VersionLong)); }
		}

		protected string VersionEx
		{
			get { return m_versionEx; }
			private set { SetProperty(ref m_versionEx, value, nameof(VersionEx)); }
		}

		public string VersionType
		{
			get { return m_versionType; }
			private set { SetProperty(ref m_versionType, value, nameof(VersionType)); }
		}

		public string ImageCoreVersion
		{
			get { return m_imageCoreVersion; }
			private set { SetProperty(ref m_imageCoreVersion, value, nameof(ImageCoreVersion)); }
		}

		public string ApplicationUrl
		{
			get { return m_applicationUrl; }
			private set { SetProperty(ref m_applicationUrl, value, nameof(ApplicationUrl)); }
		}

		public string SupportEmail
		{
			get { return m_supportEmail; }
			private set { SetProperty(ref m_supportEmail, value, nameof(SupportEmail)); }
		}

		public string LicenseId
		{
			get { return m_licenseId; }
			private set { SetProperty(ref m_licenseId, value, nameof(LicenseId)); }
		}

		public string MaintenanceEnd
		{
			get { return m_maintenanceEnd; }
			private set { SetProperty(ref m_maintenanceEnd, value, nameof(MaintenanceEnd)); }
		}

		public string KeyVisualImage
		{
			get { return m_keyVisualImage; }
			private set { SetProperty(ref m_keyVisualImage, value, nameof(KeyVisualImage)); }
		}
	}

	public partial class SplashControl : UserControl
	{
		public SplashControl()
		{
			InitializeComponent();

			DataContext = m_model;

			Loaded += SplashControl_Loaded;
		}

		private void SplashControl_Loaded(object sender, EventArgs e)
		{
			ResourceDictionary resourceDictionary = new();
			resourceDictionary.Source = new Uri("pack://application:,,,/ShareUI.Dialogs;component/controls/SplashGalleryResources.xaml");

			// Read images from resource dictionary
			List<SplashGalleryImage> images = [];
			for (int i = 1; ; i++)
			{
				string imageName = $"{SplashControlResources.GalleryImageBase}{i}";
				if (resourceDictionary[imageName] is not ImageSource imageSource)
				{
					break;
				}
				string descriptionKey = imageName + SplashControlResources.GalleryImageDescriptionSuffix;
				string copyrightKey = imageName + SplashControlResources.GalleryImageCopyrightSuffix;
				images.Add(new SplashGalleryImage()
				{
					Source = imageSource,
					Description = resourceDictionary[descriptionKey] as string,
					Copyright = resourceDictionary[copyrightKey] as string
				});
			}

			// Clean up player when gallery is closed
			Window.GetWindow(this).Closing += SplashControl_Closing;

			// Start gallery player
			m_galleryPlayer = new SplashGalleryPlayer(Model, images);
			m_galleryPlayer.Start();
		}

		private void SplashControl_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_galleryPlayer != null)
			{
				m_galleryPlayer.Stop();
				m_galleryPlayer = null;
			}
		}

		internal SplashControlModel Model => m_model;

		internal void SetProgress(string task)
		{
			m_model.Progress = task;
		}

		/// <summary>
		/// Cross-fade reflection of BlendingImage
		/// </summary>
		private void OnBlendingImageUpdated(object sender, DataTransferEventArgs e)
		{
			// For the first image, we do not cross-fade because the blending image is not there
			if (m_firstUpdate)
			{
				CurrentImage.Source = BlendingImage.Source;
				BlendingImage.Opacity = 0.0;
				m_firstUpdate = false;
				return;
			}

			// For next image, do cross fade
			DoubleAnimation fade1 = new(0, 1, new Duration(new TimeSpan(0, 0, 1)));
			fade1.Completed += (object s, EventArgs ev) =>
			{
				CurrentImage.Source = BlendingImage.Source;
				BlendingImage.Opacity = 0.0;
			};
			BlendingImage.BeginAnimation(UIElement.OpacityProperty, fade1);
		}
	}

	class BadgeTypeToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string type = value as string;
			string expectedType = parameter as string;
			return type == expectedType ? Visibility.Visible : Visibility.Hidden;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}

	[System.Reflection.Obfuscation]
	class SplashGalleryImage
	{
		public ImageSource Source { get; init; }
		public string Description { get; init; }
		public string Copyright { get; init; }
	}

	[System.Reflection.Obfuscation]
	internal class SplashControlModel : AboutProductModel
	{
		private string m_progress;
		private SplashGalleryImage m_galleryImage;
		private bool m_showCompanyLogo = false;

		public string Progress
		{
			get => m_progress;
			set
			{
				if (m_progress != value)
				{
					m_progress = value;
					OnPropertyChanged(nameof(Progress));
				}
			}
		}

		public SplashGalleryImage GalleryImage
		{
			get => m_galleryImage;
			set
			{
				if (m_galleryImage != value)
				{
					m_galleryImage = value;
					OnPropertyChanged(nameof(GalleryImage));
				}
			}
		}

		public bool ShowCompanyLogo
		{
			get => m_showCompanyLogo;
			set => SetProperty(ref m_showCompanyLogo, value, nameof(ShowCompanyLogo));
		}

		public override void Initialize(IProduct product)
		{
			base.Initialize(product);
			ShowCompanyLogo = true;
		}
	}

	public class SplashControlResources
	{
		public const string ApplicationLogo = "Splash.ApplicationLogo";
		public const string ApplicationLogoNoFrame = "Splash.ApplicationLogoNoFrame";
		public const string ApplicationWordmark = "Splash.ApplicationWordmark";
		public const string ZenlelioLogo = "Splash.ZenlelioLogo";
		public const string GalleryImageBase = "Splash.GalleryImage.";
		public const string GalleryImageDescriptionSuffix = ".Description";
		public const string GalleryImageCopyrightSuffix = ".Copyright";
		public const string KeyVisualImage = "Splash.GalleryImage.Default";
	}

	class SplashGalleryPlayer
	{
		private const int Interval = 2500;

		private readonly Random m_random = new();
		private readonly SplashControlModel m_splashModel;
		private readonly List<SplashGalleryImage> m_images;
		private int[] m_imageOrderToShow;
		private Timer m_timer;
		private int m_currentImage = -1;

		public SplashGalleryPlayer(SplashControlModel model, List<SplashGalleryImage> images)
		{
			m_splashModel = model;
			m_images = images;
		}

		public void Start()
		{
			// Do nothing if we have no images to display
			if (m_images == null || m_images.Count == 0)
			{
				return;
			}

			LoadNextImage();
			m_timer = new()
			{
				AutoReset = true,
				Interval = Interval
			};
			m_timer.Elapsed += (s, e) => LoadNextImage();
			m_timer.Start();
		}

		public void Stop()
		{
			if (m_timer != null)
			{
				m_timer.Stop();
				m_timer = null;
			}
		}

		void LoadNextImage()
		{
			if (m_currentImage == -1 || m_imageOrderToShow == null || m_imageOrderToShow.Length == 0)
			{
				// Show KeyVisual first and then display all other images in random order
				m_imageOrderToShow = new[] { 0 }.Concat(Enumerable.Range(1, (m_images.Count - 1)).OrderBy(x => m_random.Next())).ToArray();
				m_currentImage = -1;
			}

			if (m_imageOrderToShow.Length == 0)
			{
				// Nothing to show
				return;
			}

			// Update splash image
			m_currentImage++;
			if (m_currentImage >= m_imageOrderToShow.Length)
			{
				m_currentImage = 0;
			}

			m_splashModel.GalleryImage = m_images[m_imageOrderToShow[m_currentImage]];
		}
	}
}
