/*
 * Extends the save-target dialog with input settings for colocalization output: plane and
 * time-point ranges, source intensities or a constant value, colocalized or inverted voxels, and
 * an option to remove the offset. The input parts are added first. AddDialogParts(true) then adds
 * the base output parts, including the New Channel(s) option, and the offset checkbox comes after
 * them. SourceRegion converts between 0-based region indices and 1-based slider positions in both
 * directions. The offset checkbox is disabled and cleared while New Channel(s) is the chosen
 * output.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using calnera.ImageAbstraction;

using calnera.browser.labelprovider;
using calnera.browser.preferences;

using TeltaTec.Resources;

using BrowserControls;
using BrowserControls.Dialogs;

using Colocalization.data;


namespace Colocalization.palette
{
    [DesignerCategory("")]
    class SaveColocDialog : SaveAsScopeDialog
    {        
        SliderRangeDialogPart        m_planesPart;
        SliderRangeDialogPart        m_framesPart;        
        CheckBoxDialogPart           m_offsetPart;
        RadioGroupDialogPart         m_channelMode;
        RadioGroupDialogPart         m_invertPart;
		SourceRegion                 m_sourceRegion;


		public SaveColocDialog()
        {            
            // Add controls

            SeparatorDialogPart inputSeparator = new SeparatorDialogPart();
            inputSeparator.Name = "Input";            

            m_planesPart = new SliderRangeDialogPart();
            m_planesPart.Name = "Planes:";            

            m_framesPart = new SliderRangeDialogPart();
            m_framesPart.Name = "Time Points:";            
                        
            m_offsetPart = new CheckBoxDialogPart();
            m_offsetPart.SeparateLabel = true;
            m_offsetPart.CheckBox.Padding = new Padding(0);
            m_offsetPart.Name = "Plane/Time Point Offset:";            
            m_offsetPart.Text = "Remove Offset";

            m_channelMode = new RadioGroupDialogPart(new string[]
            {                
                "Source channels",
                "Constant value"
            });
            m_channelMode.Name = "Coloc Intensities:";            
            m_channelMode.SelectedIndex = 0;

            m_invertPart = new RadioGroupDialogPart(new string[]
            {
                "Colocalized voxels",
                "Not colocalized voxels (inverted colocalization)"
            });
            m_invertPart.Name = "Image parts to save:";
            m_invertPart.SelectedIndex = 0;

            SeparatorDialogPart outputSeparator = new SeparatorDialogPart();
            outputSeparator.Name = "Output";            

            AddPart(inputSeparator);
            AddPart(m_planesPart);
            AddPart(m_framesPart);
            AddPart(m_channelMode);
            AddPart(m_invertPart);
            AddPart(outputSeparator);            
           
            // Passing true puts NewChannels first, so the base class's SelectedIndex = 0 makes it
            // the initial choice.
            AddDialogParts(true);

            // The offset part is added after the base output parts, so it can only be created once
            // AddDialogParts has set up the option group.
            AddPart(m_offsetPart);

            // Adjust dialog

            this.Text = "Create Colocalization Channel(s)";
            ActivePanel.Header = "Specify the region and output for the colocalization image data.";
            
            Size size = ApplyAutoScaleDimensions(new Size(700, 405));
            ClientSize = size;

            MinimumSize = Size;

            CreatePartControls();
        }

        public SourceRegion SourceRegion
        {
			set
			{
				m_sourceRegion = value;
				// Shifts the 0-based region values to 1-based slider positions: MaxZ 9, Z1 2 and
				// Z2 5 give a 1–10 slider with 3–6 selected.
				m_planesPart.SetSliderRange(1, value.MaxZ + 1, value.Z1 + 1, value.Z2 + 1);
				m_framesPart.SetSliderRange(1, value.MaxT + 1, value.T1 + 1, value.T2 + 1);
			}
			get
			{
				// Overwrites the Z and T bounds on every read by subtracting 1 from each slider
				// position; the with expression keeps every other member of the region.
				m_sourceRegion = m_sourceRegion with
				{
					Z1 = m_planesPart.Slider.LeftValue - 1,
					Z2 = m_planesPart.Slider.RightValue - 1,
					T1 = m_framesPart.Slider.LeftValue - 1,
					T2 = m_framesPart.Slider.RightValue - 1
				};
				return m_sourceRegion;
			}
        }

        public bool RemoveOffset
        {
            get 
            {
                // Offset removal is reported only for outputs other than new channels, even if the
                // box was left checked.
                if ((SelectedOption != SaveAsScopeDialogOption.NewChannels) && 
                     m_offsetPart.Checked)
                {
                    return true;
                }
                return false;
            }
            set 
            { 
                m_offsetPart.Checked = value;                 
            }
        }

        public bool UseSourceChannel
        {
            get 
            { 
                // Index 0 is "Source channels"; index 1 means a constant value.
                return m_channelMode.SelectedIndex == 0;
            }
        }

        public bool InvertMask
        {
            get 
            { 
                // Index 1 is the inverted option, which saves the voxels that are not colocalized.
                return m_invertPart.SelectedIndex == 1;
            }
        }

        protected override void OnHelpRequested(HelpEventArgs e)
		{
			e.Handled = true;
			ContextHelpProvider.ShowHelp(6002);
		}

		protected override void handleOptionChanged(object sender, EventArgs e)
		{
			base.handleOptionChanged(sender, e);
            // Runs after the base class has set which parts are enabled. The checkbox is disabled
            // for new channels, and its check is cleared whenever it is disabled, so it shows up
            // unchecked when enabled again.
            m_offsetPart.Enabled = 
                SelectedOption != SaveAsScopeDialogOption.NewChannels;
            m_offsetPart.Checked = m_offsetPart.Checked && m_offsetPart.Enabled;
		}
    }
}
