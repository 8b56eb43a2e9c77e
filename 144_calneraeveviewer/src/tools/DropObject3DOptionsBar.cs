/*
 * Keeps a WinForms options bar and a DropObject3DModel in step both ways: button clicks, tag
 * edits, the clear button and diameter edits write into the model, and each model PropertyChanged
 * runs RefreshUI, which redraws button states, the diameter and the tags from the model. The
 * handlers use m_model without null checks, so Model must be set before the user can interact with
 * the bar. Tag completion runs through a MultiItemAutoCompleter attached to the tag box here and
 * released, together with the model subscription, in Dispose.
 */
using System;
using System.Windows.Forms;
using calnera.visionui.util;
using BrowserControls;
using calnera.shareui.controls;
using calnera.units;
using System.ComponentModel;

namespace calnera.eveviewer.tools
{
    internal partial class DropObject3DOptionsBar : UserControl
    {
        #region Constructors

        public DropObject3DOptionsBar()
        {
            // Must run first, because the lines below use the designer-created tag box, clear
            // button, diameter strip and diameter text box.
            InitializeComponent();

            m_tagsAutoCompleter = new MultiItemAutoCompleter();
            m_tagsAutoCompleter.Connect( m_tagTextBox );

            // Image in toolstrip seems to get resized. Explicitly set it to the optimal size.
            m_clearTagsButton.Image = TeltaTec.Resources.Images.clear_input_icon_16;

            // The UnitTextBox is a Control, not a ToolStripItem, so it is wrapped in a
            // ToolStripControlHost and placed after the "Diameter:" label; hiding the strip in
            // RefreshUI therefore hides the box as well.
            m_diameterToolStrip.Items.Add( new ToolStripControlHost( m_diameterTextbox ) );
            m_diameterTextbox.UnitValuePropertyChanged += OnFixedSphereDiameterChanged;
        }

        #endregion Constructors

        #region Properties

        public DropObject3DModel Model
        {
            get { return m_model; }
            // Unsubscribing from the previous model keeps it from driving this bar. Assigning null
            // only detaches, and the controls keep their last values because RefreshUI is skipped.
            set
            {
                if( m_model != null )
                    m_model.PropertyChanged -= OnModelPropertyChanged;
                m_model = value;
                if( m_model != null )
                {
                    m_model.PropertyChanged += OnModelPropertyChanged;
                    RefreshUI();
                }
            }
        }

        #endregion Properties

        #region Private Methods

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new default diameter resets the fixed sphere size; for example, with 0.5 µm pixels
            // the tool sets the default to 20 pixels, which is 10 µm.
            if( e.PropertyName == "DefaultDiameter" )
                m_model.FixedSphereSize = m_model.DefaultDiameter;
            RefreshUI();
        }

        private void RefreshUI()
        {
            // Interactor may be on a non-UI thread. Marshal UI updates.
            BrowserUI.RunUI(() =>
            {
                m_marker.Checked = m_model.Mode == DropMode.Marker;
                m_fixedSphere.Checked = m_model.Mode == DropMode.Fixed;
                m_dynamicSphere.Checked = m_model.Mode == DropMode.Dynamic;
                m_diameterToolStrip.Visible = m_model.Mode == DropMode.Fixed;
                m_diameterTextbox.UnitValue = m_model.FixedSphereSize.AsUnitValue();
                m_tagsAutoCompleter.Items = m_model.TagsAvailable;
                // The text is written only when it differs, because setting Text fires
                // OnTagsTextChanged, which pushes the text back into the model. Skipping equal
                // text also avoids moving the caret while the user types; after a real replacement
                // the caret goes to the end.
                if( m_tagTextBox.Text != m_model.TagsToAddAsString )
                {
                    m_tagTextBox.Text = m_model.TagsToAddAsString;
                    m_tagTextBox.SelectionStart = m_tagTextBox.Text.Length;
                    m_tagTextBox.SelectionLength = 0;
                }
                // When TagsToAdd is null, the lifted comparison null > 0 is false, so the button
                // is disabled, just as it is for an empty array.
                m_clearTagsButton.Enabled = m_model.TagsToAdd?.Length > 0;
            });
        }

        private void OnMarkerClick(object sender, EventArgs e)
        {
            m_model.Mode = DropMode.Marker;
        }

        private void OnFixedSphereClick(object sender, EventArgs e)
        {
            m_model.Mode = DropMode.Fixed;
        }

        private void OnDynamicSphereClick(object sender, EventArgs e)
        {
            m_model.Mode = DropMode.Dynamic;
        }

        private void OnTagsTextChanged(object sender, EventArgs e)
        {
            m_model.TagsToAddAsString = m_tagTextBox.Text;
        }

        /// <summary>
        /// Marking Enter handled and suppressing the key press stops the text box from receiving it
        /// as input.
        /// </summary>
        private void FilterEnterKey(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        private void OnClearTagsClicked(object sender, EventArgs e)
        {
            // Clears the tags through the model rather than the text box; RefreshUI then copies
            // the model's tag string into the box.
            m_model.TagsToAdd = null;
        }

        private void OnFixedSphereDiameterChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base numeric value is read as meters and stored in the model even when it is out
            // of range; only the colour marks the problem. For example, with a minimum of 0.5 µm,
            // an entry of 0.2 µm is stored and turns the first child control LightCoral. An
            // in-range value that is not valid leaves the colour unchanged.
            var ut = sender as UnitTextBox;
            m_selectedSphereSize = Length.Meters(ut.UnitValue.NumericBaseValue);
            m_model.FixedSphereSize = m_selectedSphereSize;

            if (m_selectedSphereSize < m_model.MinDiameter)
            {
                m_diameterTextbox.Controls[0].BackColor = System.Drawing.Color.LightCoral;
            }
            else if (m_selectedSphereSize > m_model.MaxDiameter)
            {
                m_diameterTextbox.Controls[0].BackColor = System.Drawing.Color.LightCoral;
            }
            else if (ut.UnitValue.IsValid)
            {
                m_diameterTextbox.Controls[0].BackColor = System.Drawing.Color.White;
            }          
        }

        #endregion Private Methods

        #region Private Fields

        private DropObject3DModel m_model;
        private MultiItemAutoCompleter m_tagsAutoCompleter;
        private Length m_selectedSphereSize;

        #endregion Private Fields
    }
}
