using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;

using calnera.browser;
using calnera.browser.runtime;
// using calnera.BrowserUI.Runtime; -- calnera.BrowserUI is the host's static class, so no namespace of that name can stand beside it; the types come from calnera.browser.runtime

using calnera.ImageAbstraction;

using Vision.Wpf.Controls;
using System.Collections.Concurrent;
using calnera.shareui.controls;
using System.Drawing;

namespace HistogramPanel
{
	/// <summary>
	/// Class defining the "Histogram" UI contribution (e.g. palette view, toolbox entry,...)
	/// </summary>
	class HistogramPanelDescriptor : PanelDescriptor
	{
		public HistogramPanelDescriptor()
		{
			// Must match the id passed to showPalette in HistogramAction, or the menu action opens
			// nothing.
			id = "analysismodule.palette.histogram";
			label = "Histogram";
			menubarPath = "Stack";
			image = HistogramPanel.Properties.Resources.histogram_icon;
			Category = "Data";
			CanResize = true;
		}

		public override PanelAdapter CreatePanelAdapter()
		{
			// The adapter gets the same id as the descriptor so both refer to one panel.
			return new HistogramAdapter(base.id);
		}
	}


	internal class HistogramViewModel : PropertyChangedModel
	{
		private HistogramDisplayData histogram;
		private HistogramIntensityRange histogramRange;
		private List<string> regions = new List<string>();
		private List<Channel> channels;
		private List<Channel> selectedChannels;
		private System.Windows.Input.ICommand useFullRange;
		private System.Windows.Input.ICommand useCustomRange;
		private string selectedRegion = string.Empty;
		private bool isEnabled;

		private bool linesStyleActive = true;
		private bool logScalingActive = true;


		private string histogramToolTip;
		private calnera.shareui.controls.HistogramHitTestResult hitTestResult;

		public HistogramViewModel()
		{
		}

		public HistogramDisplayData Histogram
		{
			get { return histogram; }
			set
			{
				// Always notifies, even for the same value, so a bound view redraws whenever a
				// histogram is assigned.
				histogram = value;
				this.OnPropertyChanged("Histogram");
			}
		}

		public HistogramIntensityRange HistogramRange
		{
			get { return histogramRange; }
			set
			{
				// Notifies only on a reference or operator change, so changing the same range
				// object in place is not reported.
				if (histogramRange != value)
				{
					histogramRange = value;
					this.OnPropertyChanged("HistogramRange");
				}
			}
		}

		public List<string> Regions
		{
			get { return regions; }
			internal set
			{
				var oldregions = this.SelectedRegion;
				regions = value;
				this.OnPropertyChanged("Regions");
				var index = regions.FindIndex(t => t == oldregions);
				// Falls back to the third region when the previous selection is missing from the
				// new list, so the list must hold at least three entries or this throws. Notifies
				// Regions before SelectedRegion so bound lists hold the new items when the
				// selection changes.
				this.selectedRegion = Regions[index >= 0 ? index : 2];
				this.OnPropertyChanged("SelectedRegion");
			}
		}
		public string SelectedRegion
		{
			get { return this.selectedRegion; }
			set
			{
				if (this.selectedRegion != value)
				{
					this.selectedRegion = value;
					this.OnPropertyChanged("SelectedRegion");
				}
			}
		}
		public List<Channel> Channels
		{
			get { return channels; }
			set
			{
				this.channels = value;
				if (this.channels != null && this.channels.Count > 0)
				{
					// Selects every channel again when no selection exists or when any selected
					// channel is no longer present; a valid partial selection is kept as it is.
					if (this.SelectedChannels == null || this.SelectedChannels.Count == 0 || this.SelectedChannels.Any(chan => { return !this.channels.Contains(chan); }))
					{
						// Copies the channels into a new list so the selection is a separate list,
						// and the reference change makes the SelectedChannels setter raise its
						// notification.
						var newlist = new List<Channel>();
						newlist.AddRange(this.channels);
						this.SelectedChannels = newlist;
					}
				}
				else
					this.SelectedChannels = new List<Channel>();
				this.OnPropertyChanged("Channels");
			}
		}
		public List<Channel> SelectedChannels
		{
			get { return this.selectedChannels; }
			set
			{
				// Compares references only, so changing items inside the same list raises no
				// notification; assign a new list instead.
				if ((this.selectedChannels != value))
				{
					this.selectedChannels = value;
					this.OnPropertyChanged("SelectedChannels");
				}
			}
		}

		public System.Windows.Input.ICommand UseFullRange
		{
			get { return useFullRange; }
			set
			{
				useFullRange = value;
				OnPropertyChanged("UseFullRange");
			}
		}

		public System.Windows.Input.ICommand UseCustomRange
		{
			get { return useCustomRange; }
			set
			{
				useCustomRange = value;
				OnPropertyChanged("UseCustomRange");
			}
		}

		public bool LinesStyleActive
		{
			get { return linesStyleActive; }
			set
			{
				if (linesStyleActive != value)
				{
					linesStyleActive = value;
					this.OnPropertyChanged("LinesStyleActive");
				}
			}
		}

		public bool LogScalingActive
		{
			get { return logScalingActive; }
			set
			{
				if (logScalingActive != value)
				{
					logScalingActive = value;
					this.OnPropertyChanged("LogScalingActive");
				}
			}
		}

		public bool IsEnabled
		{
			get { return this.isEnabled; }
			set
			{
				if (this.isEnabled != value)
				{
					this.isEnabled = value;
					this.OnPropertyChanged("IsEnabled");
				}
			}
		}

		/// <summary>
		/// Raises no change notification, so bindings do not see later updates.
		/// </summary>
		public bool UseRangeRounding { get; set; }

		public string HistogramToolTip
		{
			get { return this.histogramToolTip; }
			set
			{
				// Raises a change on every set, including an unchanged text.
				this.histogramToolTip = value;
				this.OnPropertyChanged("HistogramToolTip");
			}
		}

		public HistogramHitTestResult HitTestResult
		{
			get { return this.hitTestResult; }
			set
			{
				if ((this.hitTestResult != value))
				{
					this.hitTestResult = value;
					this.OnPropertyChanged("HitTestResult");
				}
			}
		}
	} // class HistogramViewModel




	/// <summary>
	/// Plugin class providing palette and action functionality
	/// </summary>
	[PluginFeature(10)]
	public class Plugin : IPlugin, IPaletteProvider, IActionProvider
	{
		/// <summary>
		/// Get extension object for a given extension point id
		/// </summary>
		/// <param name="extensionPointId">Id of the extension point</param>
		/// <returns>Object of interface type corresponding to extension point</returns>
		public object getExtensionObject(string extensionPointId)
		{
			// Returns this plugin for every extension point id, since it implements all the
			// provider interfaces it offers.
			return this;
		}

		/// <summary>
		/// Register own palettes (panels)
		/// </summary>
		/// <param name="paletteManager">Object used to register own palettes</param>
		void IPaletteProvider.registerPalettes(PaletteManager paletteManager)
		{
			// Register the palette
			paletteManager.RegisterPanel(new HistogramPanelDescriptor());
		}

		/// <summary>
		/// Register own actions
		/// </summary>
		/// <param name="actionManager">Object used to register own actions</param>
		public void registerActions(ActionManager actionManager)
		{
			actionManager.addAction(new HistogramAction(),
				new HistogramAvailableActionEnabler());
		}

		// Nested action class: calls PaletteManager.showPalette()
		private class HistogramAction : UIContributionInfo
		{
			public HistogramAction()
			{
				menubarPath = "Data/Color"; // Submenu path
				label = "Show Histogram Panel";
				id = "analysismodule.showHistogramPalette";
				image = HistogramPanel.Properties.Resources.histogram_icon;
			}

			/// <summary>
			/// Implement abstract method
			/// </summary>
			/// <param name="context">Handle for the StackView the action operates on</param>
			/// <param name="userData">Not used</param>
			public override void Run(ViewerContext context, object userData)
			{
				// Opens by the descriptor id above; the two strings must stay identical.
				calnera.BrowserUI.PaletteManager.showPalette("analysismodule.palette.histogram");
			}
		}

		// Nested action enabler class
		private class HistogramAvailableActionEnabler : DataAvailableActionEnabler
		{
			/// <summary>
			/// Overwrite base class method to define more conditions for action availability
			/// </summary>
			/// <param name="viewerContext">Handle for the StackView to obtain state information</param>
			/// <returns>True if action can be executed, false otherwise</returns>
			public override bool isEnabled(ViewerContext viewerContext)
			{
				// Check if base conditions are fulfilled
				if (base.isEnabled(viewerContext))
				{
					// Pixel type must be 8 or 16-bit unsigned
					PixelType pt = viewerContext.getStackViewModel().getScope().PixelType;
					// Every other pixel type, including signed and floating-point data, keeps the
					// action disabled.
					return (pt == PixelType.UInt8 || pt == PixelType.UInt16);
				}
				return false;
			}
		}
	} // class Plugin
}
