/*
 * Adapts one ClippingPlaneModel for a plane tab of the clipping palette. It converts between model
 * values and control values: the render-mode enum becomes an index, the position is scaled by 100,
 * and float color becomes byte color. It also re-raises the model's PropertyChanged events as
 * changes of these derived properties. The model can be replaced or cleared at any time; getters
 * then fall back to defaults and setters do nothing.
 */
using System.ComponentModel;
using System.Windows;

using Vision.Wpf.Controls;
using calnera.eveviewer.Model;
using calnera.eveviewer.core;
using calnera.browser.interop;
using Color = System.Windows.Media.Color;

namespace calnera.eveviewer.Palettes
{
	class PlaneViewModel : PropertyChangedModel
	{
		bool m_syncWithCurrentZ;
		IRelayCommand m_resetOrientation;

		public PlaneViewModel(ClippingPlaneDimension dim)
		{
			Dimension = dim;
		}

		ClippingPlaneModel m_eveModel;

		public ClippingPlaneModel Model
		{
			get { return m_eveModel; }
			set
			{
				// The handler is moved from the old model to the new one, so a detached model no
				// longer raises events here.
				if(m_eveModel != null)
				{
					m_eveModel.PropertyChanged -= Model_PropertyChanged;
				}

				m_eveModel = value;

				if (m_eveModel != null)
				{
					m_eveModel.PropertyChanged += Model_PropertyChanged;
				}

				// After a swap, all derived properties are announced so bindings re-read them from
				// the new model or its defaults.
				OnPropertyChanged("Model");
				OnPropertyChanged("HasModel");
				UpdateUI();
			}
		}

		public ClippingPlaneDimension Dimension { get; }
		public bool HasModel => Model != null;

		/// <summary>
		/// Indices 0 to 4 map in order to None, TexturedOpaque, TexturedBinary, TexturedTransparent
		/// and ColoredTransparent; any other mode, or no model, reads as 0.
		/// </summary>
		public int RenderModeIndex
		{
			get
			{
				if (Model != null)
				{
					switch (Model.RenderMode)
					{
						case SliceRenderMode.None: return 0;
						case SliceRenderMode.TexturedOpaque: return 1;
						case SliceRenderMode.TexturedBinary: return 2;
						case SliceRenderMode.TexturedTransparent: return 3;
						case SliceRenderMode.ColoredTransparent: return 4;
					}
				}

				return 0;
			}
			set
			{
				if (Model != null)
				{
					// Starting from the current mode means an index outside 0 to 4 leaves the mode
					// unchanged, so nothing is written; for example, 7 does nothing.
					SliceRenderMode mode = Model.RenderMode;

					if (value == 0)
					{
						mode = SliceRenderMode.None;
					}
					else if (value == 1)
					{
						mode = SliceRenderMode.TexturedOpaque;
					}
					else if (value == 2)
					{
						mode = SliceRenderMode.TexturedBinary;
					}
					else if (value == 3)
					{
						mode = SliceRenderMode.TexturedTransparent;
					}
					else if(value == 4)
					{
						mode = SliceRenderMode.ColoredTransparent;
					}

					if (mode != Model.RenderMode)
					{
						Model.RenderMode = mode;
						OnPropertyChanged("RenderModeIndex");
					}
				}
			}
		}

		/// <summary>
		/// Exposes the model position times 100: a model value of 0.25 reads as 25, and setting 50
		/// writes 0.5. With no model it reads 0, and setting it does nothing.
		/// </summary>
		public float Position
		{
			get
			{
				if (!HasModel)
				{
					return 0;
				}

				return Model.Position * 100;
			}
			set
			{
				float val = value / 100;
				if (HasModel && val != Model.Position)
				{
					Model.Position = val;
					OnPropertyChanged("Position");
				}
			}
		}

		public string LabelFirstSlider
		{
			get
			{
				if(Dimension == ClippingPlaneDimension.YZ)
				{
					return "Y-Angle:";
				}
				else
					return "X-Angle:";
			}
		}

		public string LabelSecondSlider
		{
			get
			{
				if (Dimension == ClippingPlaneDimension.XY)
				{
					return "Y-Angle:";
				}
				else
					return "Z-Angle:";
			}
		}

		public IRelayCommand ResetOrientation
		{
			get { return m_resetOrientation; }
			set
			{
				m_resetOrientation = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Channels are scaled by 255 and truncated by the byte cast, so 0.5 becomes 127. Alpha is
		/// always 255 on read and dropped on write. With no model, the color is the default of all
		/// zero channels.
		/// </summary>
		public Color ColorForPicker
		{
			get
			{
				if (Model != null)
				{
					return new Color()
					{
						R = (byte)(Model.Color.R * 255f),
						G = (byte)(Model.Color.G * 255f),
						B = (byte)(Model.Color.B * 255f),
						A = 255
					};
				}
				return new Color();
			}
			set
			{
				if (Model != null)
				{
					Model.Color = new Color3((float)value.R / 255f, (float)value.G / 255f, (float)value.B / 255f);
					OnPropertyChanged("ColorForPicker");
				}
			}
		}

		/// <summary>
		/// Pitch and yaw are editable only when a model is present, the plane is enabled, and it is
		/// not synced to the current Z.
		/// </summary>
		public bool EnablePitchAndYaw => (HasModel ? Model.IsEnabled : false) && !SyncWithCurrentZ;

		public bool SyncWithCurrentZ
		{
			get { return m_syncWithCurrentZ; }
			set
			{
				if (m_syncWithCurrentZ != value)
				{
					m_syncWithCurrentZ = value;
					OnPropertyChanged();
					OnPropertyChanged("EnablePitchAndYaw");
				}
			}
		}

		/// <summary>
		/// Only the XY plane shows the sync option, matching the controller, which observes only
		/// PlaneXY.
		/// </summary>
		public Visibility SyncWithCurrentZVisibility => (Dimension == ClippingPlaneDimension.XY) ? Visibility.Visible : Visibility.Collapsed;

		/// <summary>
		/// Called by the controller when clipping planes change, so bindings re-read every derived
		/// property.
		/// </summary>
		internal void UpdateUI()
		{
			OnPropertyChanged("EnablePitchAndYaw");
			OnPropertyChanged("ColorForPicker");
			OnPropertyChanged("Position");
			OnPropertyChanged("RenderModeIndex");
		}

		/// <summary>
		/// Translates the model's property names into the names of the derived properties that
		/// depend on them.
		/// </summary>
		private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsEnabled")
			{
				OnPropertyChanged("EnablePitchAndYaw");
			}
			if (e.PropertyName == "Color")
			{
				OnPropertyChanged("ColorForPicker");
			}
			if (e.PropertyName == "Position")
			{
				OnPropertyChanged("Position");
			}
		}
	}
}
