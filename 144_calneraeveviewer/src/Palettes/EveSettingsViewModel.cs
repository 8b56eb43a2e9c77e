/*
 * Holds the bindable state of the lighting and projection panel: slider values in the panel's
 * units, combo indices, tab selection and enablement flags. Setters raise PropertyChanged only
 * when the value changes, except Reset and InteractiveUpdate, which raise on every assignment. The
 * controller tests these property names as strings, so renaming a property means changing the
 * string there as well. Choosing a lighting effect also derives two enablement flags, and hiding
 * the stereo tab moves the selection away from it.
 */
using System.Windows.Input;
using calnera.eveviewer.preferences;
using Vision.Wpf.Controls;

namespace calnera.eveviewer.Palettes
{
	class EveSettingsViewModel : PropertyChangedModel
	{
		#region Fields (23)

		int selectedTabIndex;
		bool showAdvancedSettings;
		double exposure;
		double azimuth;
		double elongation;
		/// <summary>
		/// WhitePoint and Shadows are whole numbers, so the controller converts model values to int
		/// before storing them here.
		/// </summary>
		int whitePoint;
		int shadows;
		double shineVolume;
		double shineGeoemtry;
		double perspective;
		double zScaling;
		double eyeSeparation;
		double parallax;
		bool enableStereo;
		bool isEnabled;
		int selectedStereoMode;
		int lightingEffectsSelectedIndex;
		bool lightingEffectsEnabled;
		bool advancedLightingEffectsEnabled;
		bool interactiveUpdate;
		bool resetEnabled;
		bool stereoTabVisible;

		ICommand reset;
		#endregion Fields

		#region Constructors (1)

		public EveSettingsViewModel()
		{
			// The initial value is read from preferences without notification; later changes come
			// through the controller's preference handler.
			stereoTabVisible = EvePreferences.ShowStereoTab;
		}

		#endregion Constructors

		#region Properties (23)

		public bool IsEnabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled != value)
				{
					isEnabled = value;
					this.OnPropertyChanged("IsEnabled");
				}
			}
		}
		public double Exposure
		{
			get { return exposure; }
			set
			{
				if (exposure != value)
				{
					exposure = value;
					this.OnPropertyChanged("Exposure");
				}
			}
		}
		public double Azimuth
		{
			get { return azimuth; }
			set
			{
				if (azimuth != value)
				{
					azimuth = value;
					this.OnPropertyChanged("Azimuth");
				}
			}
		}
		public double Elongation
		{
			get { return elongation; }
			set
			{
				if (elongation != value)
				{
					elongation = value;
					this.OnPropertyChanged("Elongation");
				}
			}
		}
		public int WhitePoint
		{
			get { return whitePoint; }
			set
			{
				if (whitePoint != value)
				{
					whitePoint = value;
					this.OnPropertyChanged("WhitePoint");
				}
			}
		}
		public int Shadows
		{
			get { return shadows; }
			set
			{
				if (shadows != value)
				{
					shadows = value;
					this.OnPropertyChanged("Shadows");
				}
			}
		}
		public double ShineVolume
		{
			get { return shineVolume; }
			set
			{
				if (shineVolume != value)
				{
					shineVolume = value;
					this.OnPropertyChanged("ShineVolume");
				}
			}
		}
		public double ShineGeoemtry
		{
			get { return shineGeoemtry; }
			set
			{
				if (shineGeoemtry != value)
				{
					shineGeoemtry = value;
					this.OnPropertyChanged("ShineGeoemtry");
				}
			}
		}
		public double Perspective
		{
			get { return perspective; }
			set
			{
				if (perspective != value)
				{
					perspective = value;
					this.OnPropertyChanged("Perspective");
				}
			}
		}
		public double ZScaling
		{
			get { return zScaling; }
			set
			{
				if (zScaling != value)
				{
					zScaling = value;
					this.OnPropertyChanged("ZScaling");
				}
			}
		}

		public bool StereoTabVisible
		{
			get { return stereoTabVisible; }
			set
			{
				if (stereoTabVisible != value)
				{
					// Tab index 2 is treated as the stereo tab; the selection moves to tab 0
					// before the tab is hidden, so it is not left on a hidden tab.
					if (!value && SelectedTabIndex == 2)
						SelectedTabIndex = 0;
					stereoTabVisible = value;
					this.OnPropertyChanged("StereoTabVisible");
				}
			}
		}

		public double EyeSeparation
		{
			get { return eyeSeparation; }
			set
			{
				if (eyeSeparation != value)
				{
					eyeSeparation = value;
					this.OnPropertyChanged("EyeSeparation");
				}
			}
		}
		public double Parallax
		{
			get { return parallax; }
			set
			{
				if (parallax != value)
				{
					parallax = value;
					this.OnPropertyChanged("Parallax");
				}
			}
		}
		public bool EnableStereo
		{
			get { return enableStereo; }
			set
			{
				if (enableStereo != value)
				{
					enableStereo = value;
					this.OnPropertyChanged("EnableStereo");
				}
			}
		}
		public int SelectedStereoModeIndex
		{
			get { return selectedStereoMode; }
			set
			{
				if (selectedStereoMode != value)
				{
					selectedStereoMode = value;
					this.OnPropertyChanged("SelectedStereoModeIndex");
				}
			}
		}

		/// <summary>
		/// Read-only to bindings; it is set only as a side effect of LightingEffectsSelectedIndex.
		/// </summary>
		public bool AdvancedLightingEffectsEnabled
		{
			get { return advancedLightingEffectsEnabled; }
			private set
			{
				if (advancedLightingEffectsEnabled != value)
				{
					advancedLightingEffectsEnabled = value;
					this.OnPropertyChanged("AdvancedLightingEffectsEnabled");
				}
			}
		}

		public bool LightingEffectsEnabled
		{
			get { return lightingEffectsEnabled; }
			private set
			{
				if (lightingEffectsEnabled != value)
				{
					lightingEffectsEnabled = value;
					this.OnPropertyChanged("LightingEffectsEnabled");
				}
			}
		}
		public int LightingEffectsSelectedIndex
		{
			get { return lightingEffectsSelectedIndex; }
			set
			{
				if (lightingEffectsSelectedIndex != value)
				{
					lightingEffectsSelectedIndex = value;
					// Index 0 disables the lighting effect controls, 1 enables the basic ones and
					// 2 also enables the advanced ones; both flags notify before the index itself
					// does.
					this.LightingEffectsEnabled = (lightingEffectsSelectedIndex != 0);
					this.AdvancedLightingEffectsEnabled = (lightingEffectsSelectedIndex == 2);
					this.OnPropertyChanged("LightingEffectsSelectedIndex");
				}
			}
		}
		public ICommand Reset
		{
			get
			{
				return reset;
			}
			// No equality check, so the controller's assignment in its constructor always notifies
			// the view.
			set
			{
				reset = value;
				this.OnPropertyChanged("Reset");
			}
		}
		public bool ShowAdvancedSettings
		{
			get { return showAdvancedSettings; }
			set
			{
				if (showAdvancedSettings != value)
				{
					showAdvancedSettings = value;
					this.OnPropertyChanged("ShowAdvancedSettings");
				}
			}
		}
		public int SelectedTabIndex
		{
			get { return selectedTabIndex; }
			set
			{
				if (selectedTabIndex != value)
				{
					selectedTabIndex = value;
					this.OnPropertyChanged("SelectedTabIndex");
				}
			}
		}
		public bool ResetEnabled { 
			get { return resetEnabled; }
			set
			{
				if (resetEnabled != value)
				{
					resetEnabled = value;
					this.OnPropertyChanged("ResetEnabled");
				}
			}
		}
		/// <summary>
		/// No equality check, so every drag start or end raises the notification and the controller
		/// opens or closes an interactive operation each time.
		/// </summary>
		internal bool InteractiveUpdate
		{
			get { return interactiveUpdate; }
			set
			{
				interactiveUpdate = value;
				this.OnPropertyChanged("InteractiveUpdate");
			}
		}

		#endregion Properties

		#region Methods (2)

		// Internal Methods (2) 

		internal void StartDragging()
		{
			InteractiveUpdate = true;
		}

		internal void EndDragging()
		{
			// Dropping back to false makes the controller end the interactive operation and raise
			// a Data change.
			InteractiveUpdate = false;
		}

		#endregion Methods
	}
}
