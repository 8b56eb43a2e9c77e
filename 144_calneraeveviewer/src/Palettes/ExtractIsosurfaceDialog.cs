/*
 * Lets the user choose a channel, intensity threshold, surface quality, color, smoothing and
 * precision for isosurface extraction, with an optional live preview. While previewing, it
 * switches rendering to maximum intensity projection with segment preview, shows only the chosen
 * channel, and rewrites that channel's ITF into a single-color opacity step at the threshold. The
 * original opacity points, render and light modes, active preview and visible channels are saved
 * in fields, so the reset methods can restore them when the preview is turned off, the channel
 * changes or the form closes. Callers read the results through the public properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using calnera.browser;
using calnera.eve;
using calnera.eve.model;
using calnera.eve.model.eveinternal;
using calnera.common.extensions;

using BrowserControls;
using BrowserControls.Dialogs;

using calnera.eveviewer.OpacityHandling;
using calnera.objectstore.meshing.preferences;
using calnera.eveviewer.ImageHandling;
namespace calnera.eveviewer.palettes {
	/// <summary>
	/// Dialog for extracting an isosurface from a channel.
	/// </summary>
	[System.ComponentModel.DesignerCategory( "Generic" )]
	class ExtractIsosurfaceDialog : StatusDialog {
		private const int HighResolutionSliderScaling = 100000;

		/// <summary>
		/// Set to true by OnColorChanged; while it is true, UpdateColorFromChannel leaves the color
		/// alone, so a color the user picks survives later channel changes.
		/// </summary>
		private bool m_customColorSelected;
		private EveViewerModel m_viewerModel;
		
		// General
		private ComboBoxDialogPart	m_channelPart;
		private SliderDialogPart	m_smoothingPart;
		private SeparatorDialogPart	m_advancedPart;
		private SliderDialogPart	m_surfacePrecisionPart;
		private ComboBoxDialogPart	m_surfaceQualityPart;
		private FloatSliderDialogPart	m_floatThresholdPart;
		private NumericUpDownDialogPart m_32bitThresholdPart;
		/// <summary>
		/// True when the data reader reports UInt32 pixels; it decides which of the two threshold
		/// parts is created, and the other one stays null.
		/// </summary>
		private bool				m_32bitData;
		private ColorButtonDialogPart m_colorPart;
		private CheckBoxDialogPart	m_previewEnabled;
		/// <summary>
		/// Opacity points of the selected channel's ITF, saved by setPreview before the preview
		/// overwrites them; null means no preview change is pending, and resetPreview and the
		/// threshold handlers check for this.
		/// </summary>
		private PointF[]			m_savedChannelOpacitySamples = null;
		/// <summary>
		/// Render mode, enhancement, light mode and active preview are captured by
		/// setPreviewRendermode and written back by resetRendermode.
		/// </summary>
		private RenderMode			m_renderMode;
		private VolumetricEnhancementMode	m_enhancement;
		private Lightmode			m_lightmode;
		private ActivePreview		m_previouslyActivePreview;
		/// <summary>
		/// Copy of the channel combo box index taken in updateSelection; -1 means no channel, and
		/// the preview methods return early on it.
		/// </summary>
		private int					m_selectedChannel;
		/// <summary>
		/// Set by UpdateColorFromChannel so that its own color change does not rebuild the preview
		/// through OnColorChanged.
		/// </summary>
		private bool				m_suspendColorUpdates;
		/// <summary>
		/// Visible SIS channels at construction, restored when the preview is turned off and when
		/// the form closes.
		/// </summary>
		private uint[]				m_initiallyVisibleChannels;

		/// <summary>
		/// The slider range is 0 to 40, seeded from MeshingPreferences.IsoSurfaceSmoothing.
		/// </summary>
		public int Smoothing { get { return m_smoothingPart.Slider.Value; } }
		/// <summary>
		/// Higher means more precise; the slider holds 100 minus the meshing error preference, so
		/// an error of 20 shows as 80.
		/// </summary>
		public int SurfacePrecision { get { return m_surfacePrecisionPart.Slider.Value; } }

		public objectstore.meshing.SurfaceQuality SurfaceQuality {
			get {
				// Index 3 ("Ultra") maps to VeryHigh; any index outside 0 to 3, such as -1 with
				// nothing selected, falls back to High.
				switch ( m_surfaceQualityPart.ComboBox.SelectedIndex ) {
					case 0:		return objectstore.meshing.SurfaceQuality.Low;
					case 1:		return objectstore.meshing.SurfaceQuality.Medium;
					case 2:		return objectstore.meshing.SurfaceQuality.High;
					case 3:		return objectstore.meshing.SurfaceQuality.VeryHigh;
				}

				return objectstore.meshing.SurfaceQuality.High;
			}
		}

		/// <summary>
		/// Inverse of the SurfaceQuality getter, used to preselect the saved preference; unknown
		/// values select High at index 2.
		/// </summary>
		private static int IndexForSurfaceQuality( objectstore.meshing.SurfaceQuality quality ) {
			switch ( quality ) {
				case objectstore.meshing.SurfaceQuality.Low:
					return 0;

				case objectstore.meshing.SurfaceQuality.Medium:
					return 1;

				case objectstore.meshing.SurfaceQuality.VeryHigh:
					return 3;

				case objectstore.meshing.SurfaceQuality.High:
				default:
					return 2;
			}
		}

		public int SelectedChannel { get { return m_selectedChannel; } }
		/// <summary>
		/// For UInt32 data the decimal value of the numeric box is converted to float; otherwise
		/// the float slider value is returned.
		/// </summary>
		public float SelectedThreshold {
			get {
				if ( !m_32bitData ) {
					return m_floatThresholdPart.Value;
				}

				return decimal.ToSingle( m_32bitThresholdPart.Value );
			}
		}

		/// <summary>
		/// The minimum of the displayed threshold range.
		/// </summary>
		private	float	RangeMinimum { get; set; }

		/// <summary>
		/// The maximum of the displayed threshold range.
		/// </summary>
		private float RangeMaximum { get; set; }

		/// <summary>
		/// The currently selected color.
		/// </summary>
		public Color SelectedColor => m_colorPart.Color;

		/// <summary>
		/// Gets whether the preview is enabled.
		/// </summary>
		public bool IsPreviewEnabled => m_previewEnabled.Checked;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ExtractIsosurfaceDialog( EveViewerModel viewModel ) {
			m_viewerModel = viewModel;

			
			// General options
			m_channelPart = new ComboBoxDialogPart();
			m_channelPart.Name = "Channel:";
			m_channelPart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

			// Surface quality
			m_surfaceQualityPart = new ComboBoxDialogPart();
			m_surfaceQualityPart.Name = "Surface quality:";
			m_surfaceQualityPart.ComboBox.Items.AddRange( new object[] { "Low", "Medium", "High", "Ultra" } );
			m_surfaceQualityPart.ComboBox.SelectedIndex = IndexForSurfaceQuality( MeshingPreferences.IsoSurfaceQuality );
			m_surfaceQualityPart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

			// Color
			m_colorPart = new ColorButtonDialogPart();
			// Every back color change of the button runs OnColorChanged, which marks the color as
			// custom.
			m_colorPart.Button.BackColorChanged += OnColorChanged;
			m_colorPart.Name = "Surface color:";
			m_customColorSelected = false; // Even if the user selects it, change it to default.

			m_previewEnabled = new CheckBoxDialogPart();
			m_previewEnabled.CheckBox.Text = "Show preview";
			m_previewEnabled.Checked = true;	// Enable preview as default.
			// Toggling the checkbox applies or removes the whole preview state through
			// previewStatusChanged.
			m_previewEnabled.CheckBox.CheckedChanged += previewStatusChanged;

			// Advanced options
			m_advancedPart = new SeparatorDialogPart();
			m_advancedPart.Name = "Advanced settings";

			m_smoothingPart = new SliderDialogPart();
			m_smoothingPart.Name = "Smoothing:";
			m_smoothingPart.SetSliderValue( 0, 40, MeshingPreferences.IsoSurfaceSmoothing );
			m_smoothingPart.StatusChanged += thresholdPart_StatusChanged;

			m_surfacePrecisionPart = new SliderDialogPart();
			m_surfacePrecisionPart.Name = "Surface precision:";
			// The value is stored inverted, so precision 100 means a meshing error preference of
			// 0.
			m_surfacePrecisionPart.SetSliderValue( 0, 100, 100 - MeshingPreferences.IsoSurfaceError );
			m_surfacePrecisionPart.Slider.TickFrequency = 10;
			m_surfacePrecisionPart.Slider.TickLargeFrequency = 20;
			m_surfacePrecisionPart.StatusChanged += thresholdPart_StatusChanged;

			// Channel selection
			m_32bitData = (m_viewerModel.DataReader.GetPixelType() == EvePixelType.UInt32);
			if ( m_32bitData ) {
				m_32bitThresholdPart = new NumericUpDownDialogPart();
				m_32bitThresholdPart.Name = "Threshold:";
				m_32bitThresholdPart.StatusChanged += thresholdPart_StatusChanged;
				m_32bitThresholdPart.NumericUpDown.ValueChanged += thresholdValueChanged;
			} else {
				m_floatThresholdPart = new FloatSliderDialogPart();
				m_floatThresholdPart.Name = "Threshold:";
				m_floatThresholdPart.StatusChanged += thresholdPart_StatusChanged;
				// The float slider also updates the preview on ValueChanging, not only on
				// ValueChanged; the numeric box only reports ValueChanged.
				m_floatThresholdPart.Slider.ValueChanging += thresholdValueChanging;
				m_floatThresholdPart.Slider.ValueChanged += thresholdValueChanged;
			}

			// Store current visible channels.
			m_initiallyVisibleChannels = m_viewerModel.getVisibleChannels();

			// Captures the user's render settings before initChannels runs updateSelection, which
			// already applies the preview when it is enabled.
			setPreviewRendermode();
			initChannels();
			// Hooked after initChannels, so the initial selection is handled once, by the explicit
			// updateSelection call.
			m_channelPart.ComboBox.SelectedIndexChanged += OnChannelSelected;

			AddPart( m_channelPart );
			if ( m_32bitData ) {
				AddPart( m_32bitThresholdPart );
			} else {
				AddPart( m_floatThresholdPart );
			}
			AddPart( m_surfaceQualityPart );
			AddPart( m_colorPart );
			AddPart( m_previewEnabled );

			AddPart( m_advancedPart );

			AddPart( m_smoothingPart );
			AddPart( m_surfacePrecisionPart );
			
						
			CreatePartControls();

			// The size is given for a 6 by 13 base font and scaled by ApplyAutoScaleDimensions;
			// the minimum size is then locked to the result.
			ClientSize = ApplyAutoScaleDimensions( new Size( 435, 340 ), new SizeF( 6f, 13f ) );
			MinimumSize = Size;
			Text = "Extract Isosurface";
			InfoHeader = "Select a channel and intensity value to extract an isosurface.";
			FinishButtonText = "Extract";
			FormBorderStyle = FormBorderStyle.FixedDialog;

		}

		protected override void OnHelpRequested( HelpEventArgs hevent ) {
			BrowserControls.ContextHelpProvider.ShowHelp( BrowserControls.FusionvHelpPages.InspectorsDataSourceOverview );
			hevent.Handled = true;	// must be set to handle help!
		}


		protected override void OnFormClosed( FormClosedEventArgs e ) {
			// Dialog has been closed, exit this mode and disable preview.
			resetPreview();
			resetRendermode();
			base.OnFormClosed( e );
			m_viewerModel.InternalModel.RaiseModelChanges( EveModelChanges.LayoutStyle );
			resetVisibleChannels();
		}

		/// <summary>
		/// Checks whether a dialog part reports an error.
		/// </summary>
		private static bool HasPartError( IStatusDialogPart part ) {
			return ( part.Status != null ) && ( part.Status.Type == StatusType.Error );
		}

		/// <summary>
		/// An error in the active threshold, smoothing or precision part disables Extract; the
		/// channel, quality and color parts are not checked.
		/// </summary>
		private void thresholdPart_StatusChanged( object sender, EventArgs e ) {
			var part = ( m_32bitData ) ? ( IStatusDialogPart )m_32bitThresholdPart : m_floatThresholdPart;
			bool hasError =
				HasPartError( part ) ||
				HasPartError( m_smoothingPart ) ||
				HasPartError( m_surfacePrecisionPart );
			ButtonPanel.FinishButton.Enabled = !hasError;
		}

		private void previewStatusChanged( object sender, EventArgs e ) {

			if ( IsPreviewEnabled ) {
				// Preview enabled.
				setPreviewRendermode();
				resetPreview();
				setPreview();
				setVisibleChannel();

			} else {
				// Preview disabled.
				resetPreview();
				resetRendermode();
				resetVisibleChannels();
			}
			m_viewerModel.InternalModel.RaiseModelChanges( EveModelChanges.LayoutStyle );
		}

		private void initChannels() {
			object[] channels;
			// Combo indices follow the order of GetChannels, which updateSelection and the preview
			// methods rely on when indexing by m_selectedChannel.
			channels = m_viewerModel.InternalModel.RenderSettings.GetChannels( null ).Select( x => x.Name ).ToArray();

			// Init all channels.
			m_channelPart.ComboBox.Items.AddRange( channels );
			// With an empty list, no selection is made and no threshold range is set.
			if ( m_channelPart.ComboBox.Items.Count > 0 ) {
				m_channelPart.ComboBox.SelectedIndex = 0;
				updateSelection();
			}
		}

		private void updateSelection() {
			if ( null == m_viewerModel ) {
				return;
			}
			// Must run before m_selectedChannel changes, so that the previous channel's ITF is
			// restored, not the new one.
			resetPreview();
			var comboBox = m_channelPart.ComboBox;
			m_selectedChannel = comboBox.SelectedIndex;

			// An invalid index leaves the threshold controls and the preview untouched.
			if ( comboBox.SelectedIndex == -1 || comboBox.SelectedIndex >= m_viewerModel.InternalModel.RenderSettings.GetChannels( null ).Count ) {
				m_selectedChannel = comboBox.SelectedIndex;
				return;
			}

			var channel = m_viewerModel.InternalModel.RenderSettings.GetChannels( null )[m_selectedChannel];

			// Update color based on the channel ITF.
			UpdateColorFromChannel( channel );

			RangeMinimum = channel.MinIntensity;
			RangeMaximum = channel.MaxIntensity;

			// Set threshold to mid-range.
			var defaultThreshold = ( ( RangeMaximum - RangeMinimum ) / 2 ) + RangeMinimum;
			if ( m_32bitData ) {
				var scale = m_32bitThresholdPart.NumericUpDown;
				// Minimum and Maximum are set before Value, so the new default lies inside the
				// range; NumericUpDown rejects values outside it.
				scale.Minimum = ( decimal )( double )RangeMinimum;
				scale.Maximum = ( decimal )( double )RangeMaximum;
				scale.Value = ( decimal )( double )defaultThreshold;
			} else {
				var type = m_viewerModel.DataReader.GetPixelType();
				// Only Float32 data is flagged as float; other pixel types that are not UInt32 use
				// the same slider without that flag.
				m_floatThresholdPart.IsFloatValue = (type == EvePixelType.Float32);
				m_floatThresholdPart.SetSliderValue( RangeMinimum, RangeMaximum, defaultThreshold );
			}

			// updateSelection began with resetPreview, so the preview is rebuilt here for the new
			// channel.
			if ( IsPreviewEnabled ) {
				setPreview();
				setVisibleChannel();
				m_viewerModel.InternalModel.RaiseModelChanges( EveModelChanges.LayoutStyle );
			}
		}

		/// <summary>
		/// Updates the surface color based on a channel's
		/// color transfer function.
		/// This will do nothing when the user selected
		/// a custom color.  Otherwise, the color will
		/// still reset when the selected channel is changed.
		/// </summary>
		private void UpdateColorFromChannel( ChannelSettings eveChannel ) {
			// A color the user picked is kept across channel changes.
			if ( m_customColorSelected ) {
				return;
			}

			m_suspendColorUpdates = true;

			// Get the brightest color in the channel's color transfer function
			// and multiply it by 0.75f to being a bit more contrast.
			var color = Utilities.GetBrightestColor( eveChannel.ITF, 0.75f );
			m_colorPart.Color = color;
			// If setting the color raised OnColorChanged, that handler marked the color as custom.
			// Clearing the flag here keeps a channel-derived color replaceable on the next channel
			// change.
			m_customColorSelected = false;

			m_suspendColorUpdates = false;
		}

		private void setVisibleChannel() {
			// Maps the combo index to the reader's SIS channel number; when there is none,
			// visibility is left as it is.
			uint? sisChannel = m_viewerModel.DataReader.GetSisChannel( m_selectedChannel );
			if ( sisChannel != null ) {
				m_viewerModel.setVisibleChannels( new uint[] { sisChannel.Value } );
			}
		}

		private void resetVisibleChannels() {
			m_viewerModel.setVisibleChannels( m_initiallyVisibleChannels );
		}


		/// <summary>
		/// Computes the opacity curve on the fly.
		/// </summary>
		private void thresholdValueChanged( object sender, EventArgs e ) {
			// Without saved original opacity points the ITF has not been switched to preview, and
			// overwriting it would leave nothing for resetPreview to restore.
			if ( !IsPreviewEnabled || null == m_savedChannelOpacitySamples ) {
				return;
			}

			updatePreview();
			m_viewerModel.InternalModel.RaiseModelChanges( EveModelChanges.LayoutStyle );
		}

		/// <summary>
		/// Same guard and update as thresholdValueChanged, run by the float slider while its value
		/// is changing.
		/// </summary>
		private void thresholdValueChanging( object sender, EventArgs e ) {
			if ( !IsPreviewEnabled || null == m_savedChannelOpacitySamples ) {
				return;
			}

			updatePreview();
			m_viewerModel.InternalModel.RaiseModelChanges( EveModelChanges.LayoutStyle );
		}


		private void setPreview() {
			if ( -1 == m_selectedChannel ) return;
			EveItf itf = ( EveItf )m_viewerModel.InternalModel.RenderSettings.GetChannels( null )[m_selectedChannel].ITF;

			// Saved before updatePreview overwrites NormalizedOpacityPoints; resetPreview writes
			// them back.
			m_savedChannelOpacitySamples = itf.NormalizedOpacityPoints;
			updatePreview();
		}

		private void updatePreview() {
			var channels = m_viewerModel.InternalModel.RenderSettings.GetChannels( null );
			// Guards against an empty channel list or a stale index.
			if ( channels.Count == 0 || -1 == m_selectedChannel || m_selectedChannel >= channels.Count ) return;
			EveItf itf = ( EveItf )channels[m_selectedChannel].ITF;

			// Build color buffer.
			byte[] buffer = buildColorBuffer();
			// The ITF's color table becomes one flat color; the opacity comes from the step curve
			// built next.
			itf.CopyITFBuffer( buffer );

			// Build threshold curve.
			var segments = buildThresholdCurve();
			itf.NormalizedOpacityPoints = segments;
			// Rebuilt only after both the color buffer and the opacity points are in place.
			itf.buildATF();
		}

		private void resetPreview() {
			// There is nothing to restore unless setPreview saved points; clearing them afterwards
			// makes a second call do nothing.
			if ( -1 == m_selectedChannel || null == m_savedChannelOpacitySamples ) return;
			EveItf itf = ( EveItf )m_viewerModel.InternalModel.RenderSettings.GetChannels( null )[m_selectedChannel].ITF;

			itf.NormalizedOpacityPoints = m_savedChannelOpacitySamples;
			itf.buildITF();	// needed to update BLACKBOX!
			m_savedChannelOpacitySamples = null;

		}

		private void setPreviewRendermode() {
			m_renderMode = m_viewerModel.InternalModel.RenderSettings.RenderMode;
			m_enhancement = m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode;
			m_lightmode = m_viewerModel.Light.Lightmode;

			// Each call must be followed by resetRendermode before the next one; otherwise the
			// saved fields would capture these overrides instead of the user's settings.
			m_viewerModel.InternalModel.RenderSettings.RenderMode = RenderMode.MaximumIntensityProjection;
			m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode = VolumetricEnhancementMode.None;
			m_viewerModel.Light.Lightmode = Lightmode.MinimalWithDynamicModulationForMPR;

			m_previouslyActivePreview = m_viewerModel.ActivePreview;
			m_viewerModel.ActivePreview = ActivePreview.Segments;

		}

		private void resetRendermode() {
			m_viewerModel.InternalModel.RenderSettings.RenderMode = m_renderMode;
			m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode = m_enhancement;
			m_viewerModel.Light.Lightmode = m_lightmode;

			m_viewerModel.ActivePreview = m_previouslyActivePreview;
		}

		private byte[] buildColorBuffer() {
			// Color in 1D in the flat buffer. set all values to the selected color.
			// Use a constant opacity for all values.
			byte[] buffer = new byte[1024];
			for ( int i = 0; i < 1024; i += 4 ) {
				buffer[i] = SelectedColor.B;
				buffer[i + 1] = SelectedColor.G;
				buffer[i + 2] = SelectedColor.R;
				buffer[i + 3] = 0;
			}

			return buffer;
		}

		private PointF[] buildThresholdCurve() {
			float threshold;
			if ( m_32bitData ) {
				float range = RangeMaximum - RangeMinimum;
				// Normalizes the threshold to 0..1 within the channel's intensity range; for
				// example, a range of 0 to 1000 and a value of 250 give 0.25.
				threshold = ( ( float )m_32bitThresholdPart.Value - RangeMinimum ) / range;
			} else {
				int range = m_floatThresholdPart.Slider.Maximum - m_floatThresholdPart.Slider.Minimum;
				// Uses slider positions; for example, minimum 0, maximum 200 and value 50 give
				// 0.25.
				threshold = ( float )( m_floatThresholdPart.Slider.Value - m_floatThresholdPart.Slider.Minimum ) / ( float )range;
			}

			// exactly 1-(1/255) is needed to build transparency values up to the last value.
			// 0.0 / 1.0 does default the threshold to index 128 and the last values are still transparent.
			float delta = 1.0f / 255.0f;
			// Example: threshold 0.5 gives the points (0.5 - 1/255 ≈ 0.4961, 0) and (0.5, 1), a
			// step from transparent to opaque; a threshold of exactly 1 gives (1, 0) and (1, 1).
			return new PointF[] { new PointF( threshold == 1.0f ? 1f : threshold - delta, 0 ), new PointF( threshold, 1 ) };
		}




		private void OnChannelSelected( object sender, EventArgs e ) {
			updateSelection();
		}

		private void OnColorChanged( object sender, EventArgs e ) {
			// If the color was manually changed, remember
			// that for resetting the selection.
			m_customColorSelected = true;

			// While m_suspendColorUpdates is set, the preview is not rebuilt here, because
			// UpdateColorFromChannel is changing the color itself.
			if ( !IsPreviewEnabled || m_suspendColorUpdates ) {
				return;
			}

			updatePreview();
			m_viewerModel.InternalModel.RaiseModelChanges( EveModelChanges.LayoutStyle );
		}

	}
}
