/*
 * Edits a zero-based frame and plane range inside fixed bounds, through four preset radio buttons
 * and two text boxes that show one-based values. The constructor sets MaxRange, which enables the
 * presets the bounds allow, clamps the current frame and plane into them and recomputes the
 * target. Radio changes run rangeSelectionChanged, which derives TargetRange from the preset,
 * locks or unlocks the text boxes and writes the range back as text. Text edits run
 * checkTextValues, which parses both boxes through parseRange and updates only the parts that
 * pass. rangeSelectionChanged raises RangeModified when the range changes; checkTextValues raises
 * it when the range or the error level changes.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using BrowserControls;

namespace calnera.browser
{
    /// <summary>
    /// The FramePlaneRangeEditor is responsible for displaying and modifying two FrameRange and PlaneRange 
    /// structs.  The user can also select one of four static range combinations.
    /// </summary>
    /// <seealso cref="FramePlaneRange" />
    class FramePlaneRangeEditor : UserControl
    {
        /// <summary>
        /// The selection being edited, zero-based; each text box shows it plus one.
        /// </summary>
        private FramePlaneRange m_targetRange;
        /// <summary>
        /// Bounds that both the selection and the typed input must stay within.
        /// </summary>
        private FramePlaneRange m_maxRange;
        private uint m_currentFrame;
        private uint m_currentPlane;
        
        /// <summary>
        /// Result of the latest parse of each text box; ErrorType reports the worse of the two.
        /// </summary>
        private EditorErrorType m_planesError = EditorErrorType.OK;
        private EditorErrorType m_framesError = EditorErrorType.OK;
        
        /// <summary>
        /// Message from the latest failing parseRange call. A successful parse does not clear it,
        /// so it is only meaningful when ErrorType is not OK.
        /// </summary>
        private string m_errorString;

        private Panel m_rangePanel;
        private RadioButton m_customRadioButton;
        private RadioButton m_planeRadioButton;
        private RadioButton m_frameRadioButton;
        private RadioButton m_allRadioButton;
        private TextBox m_planesTextBox;
        private TextBox m_framesTextBox;
        private System.ComponentModel.Container components;
        
        public FramePlaneRangeEditor(FramePlaneRange maxRange, uint currentFrame, uint currentPlane)
        {
            try
            {
                InitializeComponent();
                
               
                MaxRange = maxRange;
                CurrentFrame = currentFrame;
                CurrentPlane = currentPlane;
               
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Returns the most important error that the editor has registered
        /// </summary>
        public EditorErrorType ErrorType
        {
            // Ranks FatalError above Warning above OK; for example, planes Warning and frames OK
            // gives Warning.
            get
            {
                if (m_planesError == EditorErrorType.FatalError || m_framesError == EditorErrorType.FatalError)
                    return EditorErrorType.FatalError;
                if (m_planesError == EditorErrorType.Warning || m_framesError == EditorErrorType.Warning)
                    return EditorErrorType.Warning;

                return EditorErrorType.OK;
            }
        }

        public string ErrorString
        {
            get
            {
                return m_errorString;
            }
        }

        /// <summary>
        /// The maximum allowed value for the target range.
        /// </summary>
        public FramePlaneRange MaxRange
        {
            get
            {
                return m_maxRange;
            }
            set
            {
                m_maxRange = value;
               
                			// Re-enables presets that a previous maximum may have disabled, before
                			// deciding which ones this maximum allows.
                			m_frameRadioButton.Enabled = true;
				m_allRadioButton.Enabled = true; 
				m_customRadioButton.Enabled = true; 


                if (m_maxRange.Size == 1)
                {
                    // Checking a button raises its CheckedChanged, so rangeSelectionChanged can
                    // run here, before the clamping below.
                    m_planeRadioButton.Checked = true;
                    m_frameRadioButton.Enabled = false;
                    m_allRadioButton.Enabled = false;
                    m_customRadioButton.Enabled = false;
                }
                else if(m_maxRange.Frames.End + (1 - m_maxRange.Frames.Start) == 1)
                {
                    // Reached when Frames.End + (1 − Frames.Start), the frame count, is 1 (e.g.
                    // Start 4, End 4). The frame preset is selected and the all preset disabled,
                    // while Custom stays available.
                    m_frameRadioButton.Checked = true;
                    m_allRadioButton.Enabled = false;
                }
                else
                    m_allRadioButton.Checked = true;
                
                // Moves the current frame and plane back to the first values of the new bounds, so
                // presets built from them stay inside MaxRange.
                if (!(m_maxRange.Frames.Start <= CurrentFrame && CurrentFrame <= m_maxRange.Frames.End))
                    CurrentFrame = m_maxRange.Frames.Start;

                if (!m_maxRange.Planes.Contains(CurrentPlane))
                    CurrentPlane = m_maxRange.FirstPlane;

                // Recomputes TargetRange and the text boxes for the preset chosen above.
                rangeSelectionChanged();
            }
        }
        
        /// <summary>
        /// The current range to operate on
        /// </summary>
        public FramePlaneRange TargetRange
        {
            get
            {
                return m_targetRange;
            }
            set 
            {
                m_targetRange = value;
            }
        }
       
        /// <summary>
        /// Setting CurrentFrame or CurrentPlane only stores the value; TargetRange follows it at
        /// the next rangeSelectionChanged.
        /// </summary>
        public uint CurrentFrame
        {
            get
            {
                return m_currentFrame;
            }
            set
            {
                m_currentFrame = value;
            }
        }
        
        public uint CurrentPlane
        {
            get
            {
                return m_currentPlane;
            }
            set
            {
                m_currentPlane = value;
            }
        }
        
        public RangePreset RangeSelection
        {
            set
            {
                switch (value)
                {
                    case RangePreset.CurrentPlaneRange:
                    {
                        m_planeRadioButton.Checked = true;
                    } break;
                    case RangePreset.CurrentFrameRange:
                    {
                        m_frameRadioButton.Checked = true;
                    } break;
                    case RangePreset.AllFramesAndPlanesRange:
                    {
                        m_allRadioButton.Checked = true;
                    } break;
                    case RangePreset.Custom:
                    {
                        m_customRadioButton.Checked = true;
                    } break;
                }
            }
            // Checks the buttons in order and falls back to Custom, so with no button checked the
            // editor behaves as in Custom.
            get
            {
                if (m_planeRadioButton.Checked)
                    return RangePreset.CurrentPlaneRange;
                else if (m_frameRadioButton.Checked)
                    return RangePreset.CurrentFrameRange;
                else if (m_allRadioButton.Checked)
                    return RangePreset.AllFramesAndPlanesRange;
                else
                    return RangePreset.Custom;
            }
        }

        /// <summary>
        /// Raised after a preset change alters TargetRange, and after a text edit alters
        /// TargetRange or ErrorType.
        /// </summary>
        public event EventHandler RangeModified;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();

                }


            }
            base.Dispose(disposing);

        }





        /// <summary>
        /// Both boxes are parsed on every edit of either one. A box that fails keeps its part of
        /// TargetRange unchanged and takes the error colour.
        /// </summary>
        protected void checkTextValues()
        {
            int firstValue = 0;
            int secondValue = 0;
            FramePlaneRange previousTargetRange = TargetRange;

            EditorErrorType previousError;

            // Captured before parsing, so the event at the end fires only on a real change.
            previousError = ErrorType;

            EditorErrorType planesReturnValue = parseRange(m_planesTextBox.Text, ref firstValue, ref secondValue,
                                                ValueType.Plane);

            m_planesError = planesReturnValue;

            if (planesReturnValue == EditorErrorType.OK)
            {
                m_planesTextBox.ResetBackColor();

                // Text is one-based, so "2 - 5" becomes planes 1 to 4. An OK result means the
                // first value is at least the lower bound, which is at least 1, so subtracting one
                // stays non-negative.
                TargetRange = new FramePlaneRange((uint)TargetRange.Frames.Start,
                                                  (uint)TargetRange.Frames.End,
                                                  (uint)(firstValue - 1), (uint)(secondValue - 1));
            }
            else
            {
                m_planesTextBox.BackColor = InfoPanel.ErrorBorderColor;
            }



            EditorErrorType framesReturnValue = parseRange(m_framesTextBox.Text, ref firstValue, ref secondValue,
                                                ValueType.Frame);

            m_framesError = framesReturnValue;

            if (framesReturnValue == EditorErrorType.OK)
            {
                m_framesTextBox.ResetBackColor();

                int left = firstValue - 1;
                int right = secondValue - 1;

                // Frames keep the plane part just written; for example, "3" gives frames 2 to 2.
                TargetRange = new FramePlaneRange((uint)left, (uint)right,
                                                  TargetRange.FirstPlane, TargetRange.LastPlane);
            }
            else
            {
                m_framesTextBox.BackColor = InfoPanel.ErrorBorderColor;
            }

            // Compared with the state before both parses, so an edit that changes nothing raises
            // no event.
            if (!previousTargetRange.Equals(TargetRange) || ErrorType != previousError)
            {
                if (RangeModified != null)
                    RangeModified(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Parses one-based "a" or "a - b" into i1 and i2, checks them against MaxRange and writes
        /// a message to m_errorString on any failure. Empty text and bad syntax are FatalError; a
        /// reversed or out-of-bounds range is Warning.
        /// </summary>
        protected EditorErrorType parseRange(string text, ref int i1, ref int i2, ValueType type)
        {
            string valueType;

            if (type == ValueType.Frame)
                valueType = "time point";
            else
                valueType = "plane";

            if (string.IsNullOrEmpty(text))
            {
                m_errorString = string.Format("Input: There must be either 1 value or 2 values delimited by '-' in {0} parameter", valueType);

                return EditorErrorType.FatalError;
            }

            // Any '-' selects the two-value form, so "-3" splits into an empty part and "3" and
            // fails as a syntax error.
            if (text.IndexOf('-') == -1)
            {
                if (!int.TryParse(text.Trim(), out i1))
                {
                    m_errorString = string.Format("Input: Syntax error in {0} parameter", valueType);
                    return EditorErrorType.FatalError;
                }

                i2 = i1;
            }
            else
            {
                // Split keeps empty parts: "1-2-3" gives three pieces and fails the count check,
                // while "4-" gives an empty second piece and fails to parse.
                string[] values = text.Split('-');

                if (values.Length != 2)
                {
                    m_errorString = string.Format("Input: There must be either 1 value or 2 values delimited by '-' in {0} parameter", valueType);
                    return EditorErrorType.FatalError;
                }

                bool success1, success2;

                success1 = int.TryParse(values[0].Trim(), out i1);
                success2 = int.TryParse(values[1].Trim(), out i2);

                if (!success1 || !success2)
                {
                    m_errorString = string.Format("Input: Syntax error in {0} parameter", valueType);

                    return EditorErrorType.FatalError;
                }
            }

            // Checked before the bounds, so "5 - 2" is a Warning whatever MaxRange holds.
            if (i1 > i2)
            {
                m_errorString = string.Format("Input: Left value must not be larger than right in {0} parameter", valueType);
                
                return EditorErrorType.Warning;
            }

           
            int lowerLimit;
            uint upperLimit;

            // Bounds shift to one-based: frames 0 to 9 accept 1 to 10, so "3 - 11" fails because
            // 11 is above 9 + 1.
            if (type == ValueType.Frame)
            {
                lowerLimit = (int)(MaxRange.Frames.Start + 1);
                upperLimit = MaxRange.Frames.End;
            }
            else
            {
                lowerLimit = (int)(MaxRange.FirstPlane + 1);
                upperLimit = MaxRange.LastPlane;
            }

            if (i1 < lowerLimit || i2 > upperLimit + 1) // +1 since the frame or plane index is one less
            {
                m_errorString = string.Format("Input: The specified {0} bounds are invalid", valueType);
                return EditorErrorType.Warning;
            }

            return EditorErrorType.OK;
        }

       
        /// <summary>
        /// Derives TargetRange from the checked preset; under Custom the typed range stays as it
        /// is.
        /// </summary>
        protected void rangeSelectionChanged()
        {
            bool dontTestRanges = false;
            FramePlaneRange prevTargetRange = TargetRange;

           
            switch (RangeSelection)
            {
                case RangePreset.CurrentPlaneRange:
                    {
                        TargetRange = new FramePlaneRange(CurrentFrame, CurrentFrame,
                                                    CurrentPlane, CurrentPlane);
                        break;
                    }
                case RangePreset.CurrentFrameRange:
                    {
                        TargetRange = new FramePlaneRange(CurrentFrame, CurrentFrame,
                                                    MaxRange.FirstPlane, MaxRange.LastPlane);
                        break;
                    }

                case RangePreset.AllFramesAndPlanesRange:
                    {
                        TargetRange = MaxRange;
                        break;
                    }

                default:
                    dontTestRanges = true;
                    break;
            }

            // Planes are editable only under Custom with more than one plane in MaxRange; the
            // frames box follows the same rule below.
            m_planesTextBox.ReadOnly = (!dontTestRanges || MaxRange.Planes.Size == 1);
			
           
				/* a custom range over a single time point is not editable */
				
			   if(dontTestRanges && MaxRange.Frames.End + (1 - MaxRange.Frames.Start) == 1 )
			   	m_framesTextBox.ReadOnly =true;
				else
			    m_framesTextBox.ReadOnly =!dontTestRanges;
				
            

            // Can run several times for one change, since CheckedChanged also fires for a button
            // being unchecked. An unchanged range returns here without rewriting text or raising
            // RangeModified.
            if (prevTargetRange.Equals(TargetRange))
                return;

            if (TargetRange.Planes.Size > 1)
            {
                // Writes one-based text, e.g. planes 1 to 4 as "2 - 5". Setting Text raises
                // TextChanged, so checkTextValues reparses it and may raise RangeModified before
                // the call at the end.
                m_planesTextBox.Text = string.Format("{0} - {1}",
                                                  TargetRange.FirstPlane + 1, TargetRange.LastPlane + 1);
            }
            else
            {
                m_planesTextBox.Text = string.Format("{0}", TargetRange.FirstPlane + 1);
            }

            // Same frame-count expression as in MaxRange: with more than one frame the box shows
            // "start - end".
            if (TargetRange.Frames.End + (1 - TargetRange.Frames.Start) > 1)
            {
                m_framesTextBox.Text = string.Format("{0} - {1}", TargetRange.Frames.Start + 1, TargetRange.Frames.End + 1);
            }
            else
            {
                m_framesTextBox.Text = string.Format("{0}", TargetRange.Frames.Start + 1);
            }

            if (RangeModified != null)
                RangeModified(this, EventArgs.Empty);
        }

        #region designer generated code
        
        /// <summary>
        /// The four radio buttons share m_rangePanel, so checking one unchecks the others; both
        /// text boxes start at "1".
        /// </summary>
        private void InitializeComponent()
        {
            m_rangePanel = new Panel();
            m_customRadioButton = new RadioButton();
            m_planeRadioButton = new RadioButton();
            m_frameRadioButton = new RadioButton();
            m_allRadioButton = new RadioButton();
            m_planesTextBox = new TextBox();
            m_framesTextBox = new TextBox();
            Label planesLabel = new Label();
            Label framesLabel = new Label();
            m_rangePanel.SuspendLayout();
            SuspendLayout();
            //
            // planesLabel
            //
            planesLabel.AutoSize = true;
            planesLabel.Location = new Point(196, 8);
            planesLabel.Name = "planesLabel";
            planesLabel.Size = new Size(39, 13);
            planesLabel.TabIndex = 10;
            planesLabel.Text = "Planes";
            //
            // framesLabel
            //
            framesLabel.AutoSize = true;
            framesLabel.Location = new Point(196, 56);
            framesLabel.Name = "framesLabel";
            framesLabel.Size = new Size(41, 13);
            framesLabel.TabIndex = 12;
            framesLabel.Text = "Time Points";
            //
            // m_rangePanel
            //
            m_rangePanel.AutoSize = true;
            m_rangePanel.Controls.Add(m_customRadioButton);
            m_rangePanel.Controls.Add(m_planeRadioButton);
            m_rangePanel.Controls.Add(m_frameRadioButton);
            m_rangePanel.Controls.Add(m_allRadioButton);
            m_rangePanel.Location = new Point(3, 3);
            m_rangePanel.Name = "m_rangePanel";
            m_rangePanel.Size = new Size(174, 97);
            m_rangePanel.TabIndex = 8;
            //
            // m_customRadioButton
            //
            m_customRadioButton.AutoSize = true;
            m_customRadioButton.Location = new Point(3, 72);
            m_customRadioButton.Name = "m_customRadioButton";
            m_customRadioButton.Size = new Size(60, 17);
            m_customRadioButton.TabIndex = 1;
            m_customRadioButton.Text = "Custom";
            m_customRadioButton.UseVisualStyleBackColor = true;
            m_customRadioButton.CheckedChanged += new EventHandler(m_customRadioButton_CheckedChanged);
            //
            // m_planeRadioButton
            //
            m_planeRadioButton.AutoSize = true;
            m_planeRadioButton.Location = new Point(3, 3);
            m_planeRadioButton.Name = "m_planeRadioButton";
            m_planeRadioButton.Size = new Size(88, 17);
            m_planeRadioButton.TabIndex = 0;
            m_planeRadioButton.Text = "Current plane";
            m_planeRadioButton.UseVisualStyleBackColor = true;
            m_planeRadioButton.CheckedChanged += new EventHandler(m_planeRadioButton_CheckedChanged);
            //
            // m_frameRadioButton
            //
            m_frameRadioButton.AutoSize = true;
            m_frameRadioButton.Location = new Point(3, 26);
            m_frameRadioButton.Name = "m_frameRadioButton";
            m_frameRadioButton.Size = new Size(158, 17);
            m_frameRadioButton.TabIndex = 0;
            m_frameRadioButton.Text = "All planes from current time point";
            m_frameRadioButton.UseVisualStyleBackColor = true;
            m_frameRadioButton.CheckedChanged += new EventHandler(m_frameRadioButton_CheckedChanged);
            //
            // m_allRadioButton
            //
            m_allRadioButton.AutoSize = true;
            m_allRadioButton.Location = new Point(3, 49);
            m_allRadioButton.Name = "m_allRadioButton";
            m_allRadioButton.Size = new Size(125, 17);
            m_allRadioButton.TabIndex = 0;
            m_allRadioButton.Text = "All time points and planes";
            m_allRadioButton.UseVisualStyleBackColor = true;
            m_allRadioButton.CheckedChanged += new EventHandler(m_allRadioButton_CheckedChanged);
            //
            // m_planesTextBox
            //
            m_planesTextBox.Location = new Point(199, 24);
            m_planesTextBox.Name = "m_planesTextBox";
            m_planesTextBox.Size = new Size(100, 20);
            m_planesTextBox.TabIndex = 9;
            m_planesTextBox.Text = "1";
            m_planesTextBox.TextChanged += new EventHandler(m_planesTextBox_TextChanged);
            //
            // m_framesTextBox
            //
            m_framesTextBox.Location = new Point(199, 72);
            m_framesTextBox.Name = "m_framesTextBox";
            m_framesTextBox.Size = new Size(100, 20);
            m_framesTextBox.TabIndex = 11;
            m_framesTextBox.Text = "1";
            m_framesTextBox.TextChanged += new EventHandler(m_framesTextBox_TextChanged);
            //
            // FramePlaneRangeEditor
            //
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(framesLabel);
            Controls.Add(m_framesTextBox);
            Controls.Add(planesLabel);
            Controls.Add(m_planesTextBox);
            Controls.Add(m_rangePanel);
            Name = "FramePlaneRangeEditor";
            Size = new Size(310, 104);
            m_rangePanel.ResumeLayout(false);
            m_rangePanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        #region notifications
        
        /// <summary>
        /// Every preset button change, whether checking or unchecking, recomputes the range.
        /// </summary>
        private void m_planeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            rangeSelectionChanged();
        }

        private void m_frameRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            rangeSelectionChanged();
        }

        private void m_allRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            rangeSelectionChanged();
        }

        private void m_customRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            rangeSelectionChanged();
        }

        /// <summary>
        /// Every edit in either box reparses both boxes.
        /// </summary>
        private void m_planesTextBox_TextChanged(object sender, EventArgs e)
        {
            checkTextValues();
        }

        private void m_framesTextBox_TextChanged(object sender, EventArgs e)
        {
            checkTextValues();
        }

        #endregion
	
	}
}
