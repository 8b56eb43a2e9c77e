using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using calnera.browser.jobs;
using calnera.browser;

using BrowserControls.SegmentedControl;

using calnera.alignment;
using calnera.alignment.ui;
using calnera.alignment.core;


//
// A user control for interaction with the alignment module
//
// It consists of a button "Align" and a child panel for additional
// parameters that will be configured by the alignment module.
//
namespace calnera.browser
{
    /// <summary>
    ///  Contains all user interaction relevant to tile alignment.
    /// </summary>
    internal class AlignmentSetupControl : UserControl
    {
        /// <summary>
        /// Create a new Control
        /// </summary>
        /// <param name="handler">the Handler that manages</param>
        public AlignmentSetupControl(TileSortHandler handler)
        {
            m_tileSortHandler = handler;
            try
            {
                m_lastAlgorithmDescr = calnera.alignment.core.AlignmentCore.AlignmentRegistry.DefaultAlgorithmDescriptor;
                m_lastOptimizerDescr = calnera.alignment.core.AlignmentCore.AlignmentRegistry.DefaultOptimizerDescriptor;
                // Without a default algorithm descriptor no alignment is possible at all; the
                // buttons stay disabled even after a problem is set.
                m_alignmentAlgorithmsAvailable = m_lastAlgorithmDescr != null;
                if (!m_alignmentAlgorithmsAvailable)
                {
                    MessageBox.Show("Unable to use alignment because there is no alignment algorithm module installed.",
                                    "No Alignment Possible",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }

                InitializeComponent();

                m_alignmentButton.Enabled = AlignmentPossible;
                m_batchButton.Enabled = AlignmentPossible;
                // This subscription is never removed in the code shown, so the handler keeps a
                // reference to this control for as long as it lives.
                m_tileSortHandler.CurrentVisiblePlaneChanged += new EventHandler(currentVisiblePlaneChanged);
                // Called once by hand so the switch state and visible tiles match the current
                // plane before the first change event arrives.
                currentVisiblePlaneChanged(this, null);
            }
            catch
            {
                // Anything that throws after construction has begun (including
                // InitializeComponent) releases the partly built control before the exception is
                // rethrown to the caller.
                base.Dispose(true);
                throw;
            }
        }


        /// <summary>
        /// The alignment problem object (or null if none specified)
        /// </summary>
        public calnera.alignment.AlignmentProblem AlignmentProblem
        {
            get { return m_alignmentProblem; }
            set
            {
                m_alignmentProblem = value;

                //
                // As to now the subcontrols are placed on the m_alignemtPropertiesPanel Panel.
                //
                // In the future there will be a list of sub controls to manage a pipeline of
                // multiple alignemnt algorithms.
                //
                m_alignemtPropertiesPanel.Controls.Clear();
                // The panel holds exactly one child after this; setMaxCorrectionRange and
                // setMaxCorrection read it back as Controls[0].
                Control propertiesControl = new AlignmentPropertiesControl(m_alignmentProblem);
                propertiesControl.Dock = DockStyle.Fill;
                m_alignemtPropertiesPanel.Controls.Add(propertiesControl);

                //..............................................................................
                // Make sure that the "this" Reference remains valid as long as a function
                // within this class is running.
                // Now in this case the Garbage Collecotr should not choose this object
                // to finalize within setProperty .....
                //..............................................................................
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Is there a possible AlignmentProblem set?
        /// </summary>
        public bool AlignmentPossible
        {
            // Both a registered algorithm and an assigned problem are needed; either one missing
            // disables both align buttons.
            get { return m_alignmentAlgorithmsAvailable && m_alignmentProblem != null; }
        }


        /// <summary>
        /// Create a AlignmentProblem with the most recently used algorithm and optimizer
        /// and make it the current AlignmentProblem.
        /// </summary>
        public void initializeAlignmentProblem()
        {
            SizeF maxCorrection = SizeF.Empty;
            // Settings of the current problem (algorithm, optimizer, max. correction) carry over
            // into the new one, so recreating the problem keeps the user's last choices.
            if (AlignmentProblem != null)
            {
                m_lastAlgorithmDescr = AlignmentProblem.Algorithm.Descriptor;
                m_lastOptimizerDescr = AlignmentProblem.Optimizer.Descriptor;
                maxCorrection = AlignmentProblem.MaxCorrection;
            }

            AlgorithmDescriptor algorithmDescr = m_lastAlgorithmDescr;
            OptimizerDescriptor optimizerDescr = m_lastOptimizerDescr;
            AlignmentProblem alignmentProblem = new AlignmentProblem();
            // An empty size means no previous correction was taken over, and the new problem keeps
            // its own default.
            if (!maxCorrection.IsEmpty)
            {
                alignmentProblem.MaxCorrection = maxCorrection;
            }
            alignmentProblem.TileContainer = new DefaultTileContainer();

            // Without an algorithm descriptor the old problem stays in place and only the button
            // states are refreshed.
            if (algorithmDescr != null)
            {
                alignmentProblem.Algorithm = algorithmDescr.CreateInstance();
                if (optimizerDescr != null)
                {
                    alignmentProblem.Optimizer = optimizerDescr.CreateInstance();
                }

                // Assigning through the property rebuilds the properties panel for the new
                // problem.
                AlignmentProblem = alignmentProblem;
            }

            m_alignmentButton.Enabled = AlignmentPossible;
            m_batchButton.Enabled = AlignmentPossible;
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Called whenever you believe that the window is about to change,
        /// switch the currently displayed one back
        /// </summary>
        public void resetBeforeAfterSwitch()
        {
            // An enabled switch means saved before/after positions exist for the current frame and
            // plane; they are removed and the view falls back to "Before".
            if (m_showSwitch.Enabled)
            {
                m_tileSortHandler.removeSavedPositions("AlignmentBefore", m_tileSortHandler.CurrentFrame, m_tileSortHandler.CurrentPlane);
                m_tileSortHandler.removeSavedPositions("AlignmentAfter", m_tileSortHandler.CurrentFrame, m_tileSortHandler.CurrentPlane);
                m_showSwitch.SelectedIndex = 0;
                m_showSwitch.Enabled = false;
            }
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Sets the GUI control domain values for the max. correction
        /// </summary>
        /// <param name="x">maximum horizontal correction in pixels</param>
        /// <param name="y">maximum vertical correction in pixels</param>
        public void setMaxCorrectionRange(int x, int y)
        {
            if (AlignmentPossible)
            {
                // The "as" cast yields null if the first child is some other control, in which
                // case the range is left unchanged.
                AlignmentPropertiesControl propertiesControl = this.m_alignemtPropertiesPanel.Controls[0] as AlignmentPropertiesControl;
                if (propertiesControl != null)
                {
                    propertiesControl.MaxHCorrectionRange = x;
                    propertiesControl.MaxVCorrectionRange = y;
                    propertiesControl.updateAdjustControls();
                }
                GC.KeepAlive(this);
            }
        }



        /// <summary>
        /// sets the maximum correction stored in the alignment problem
        /// </summary>
        /// <param name="x">maximum horizontal correction in pixels</param>
        /// <param name="y">maximum vertical correction in pixels</param>
        public void setMaxCorrection(int x, int y)
        {
            if (AlignmentPossible)
            {
                // The values go straight into the problem; the properties control only redraws its
                // adjusters from it.
                m_alignmentProblem.MaxCorrectionWidth = x;
                m_alignmentProblem.MaxCorrectionHeight = y;
                (this.m_alignemtPropertiesPanel.Controls[0] as AlignmentPropertiesControl).updateAdjustControls();
                GC.KeepAlive(this);
            }
        }




        /// <summary>
        /// Align implementation
        /// </summary>
        /// <param name="range">All frames and planes to align</param>
        protected void align(FramePlaneRange range)
        {
            if (AlignmentPossible)
            {
                // The switch stays off while the job runs and after a failed job, so the user
                // cannot toggle between saved positions that are being replaced.
                m_showSwitch.Enabled = false;
                // When preprocessing reports false, no job is scheduled and the switch stays
                // disabled.
                if (m_tileSortHandler.preprocessTileData(range))
                {
                    AlignPlanesJob alignmentJob = new AlignPlanesJob(m_alignmentProblem,
                                                                     m_tileSortHandler,
                                                                     range);
                    // The result is read right after scheduling, so this relies on schedule
                    // returning only once the job has finished; a job still running would not
                    // count as Success here.
                    calnera.Browser.JobManager.schedule(alignmentJob, JobSchedulingFlags.SuggestJobAttachWindow);
                    if (alignmentJob.Result == JobResult.Success)
                    {
                        // The switch is offered only when the visible frame lies inside the
                        // aligned range and, unless plane projection is active, the visible plane
                        // is one of the aligned planes; otherwise there are no "AlignmentAfter"
                        // positions to show.
                        if (range.Frames.Start <= m_tileSortHandler.CurrentFrame &&
                            m_tileSortHandler.CurrentFrame <= range.Frames.End &&
                            (m_tileSortHandler.PlaneProjectionActive || range.Planes.Contains(m_tileSortHandler.CurrentPlane)))
                        {
                            m_showSwitch.SelectedIndex = 1;
                            m_showSwitch.Enabled = true;
                        }
                    }
                }

                GC.KeepAlive(this);
            }
        }



        /// <summary>
        /// called via event if the current frame or plane changes
        /// </summary>
        /// <param name="sender">the TileHandler</param>
        /// <param name="args">Not used</param>
        protected void currentVisiblePlaneChanged(object sender, EventArgs args)
        {
            // Saved positions are keyed by name, frame and plane, so each frame/plane pair has its
            // own before and after sets.
            bool haveAfterAlignment = m_tileSortHandler.existsSavedPositions("AlignmentAfter", m_tileSortHandler.CurrentFrame, m_tileSortHandler.CurrentPlane);
            bool haveBeforeAlignment = m_tileSortHandler.existsSavedPositions("AlignmentBefore", m_tileSortHandler.CurrentFrame, m_tileSortHandler.CurrentPlane);

            //if we're currently showing tiles of an aligned frame/plane, but switch to a
            //not-aligned plane, also switch back to the unaligned ones
            if ((this.m_showSwitch.SelectedIndex == 1) && !haveAfterAlignment)
            {
                this.m_showSwitch.SelectedIndex = 0;
            }

            // The switch is usable only where aligned positions exist, so "After" is never
            // selectable for an unaligned plane.
            this.m_showSwitch.Enabled = haveAfterAlignment;
            updateVisibleTiles();
        }



        /// <summary>
        /// Show "after alignment" or "before alignment" tiles
        /// </summary>
        protected void updateVisibleTiles()
        {
            // Index 0 is "Before" and index 1 is "After", in the order the segments are added in
            // InitializeComponent.
            if (this.m_showSwitch.SelectedIndex == 1)
            {
                m_tileSortHandler.restorePositions("AlignmentAfter", m_tileSortHandler.CurrentFrame, m_tileSortHandler.CurrentPlane);
            }
            else
            {
                m_tileSortHandler.restorePositions("AlignmentBefore", m_tileSortHandler.CurrentFrame, m_tileSortHandler.CurrentPlane);
            }
            GC.KeepAlive(this);
        }


        /// <summary>
        /// remove everything
        /// </summary>
        void DisposeComponents()
        {
            // The field is copied to a local before the null check so the check and the Dispose
            // call see the same object.
            Container temp = components;
            if (temp != null)
            {
                temp.Dispose();
            }
            GC.KeepAlive(this);
        }


        //#################################################################################################
        //# private branch
        //#################################################################################################


        //# Automatisch generierte Windows.Forms-Komponente

        #region InitializeComponent
        /// <summary>
        /// Creates all components in the Control and places them good looking
        /// onto the Control. Warning: Can majorly be changed when editing the
        /// Control in Visual Studio!
        /// </summary>
        private void InitializeComponent()
        {
            Label showLabel = new System.Windows.Forms.Label();
            m_alignmentButton = new System.Windows.Forms.Button();
            m_alignemtPropertiesPanel = new System.Windows.Forms.Panel();
            m_showSwitch = new SegmentedControl();
            var beforeSegment = new Segment() { Label = "Before", Width = 50 };
            var afterSegment = new Segment() { Label = "After", Width = 50 };
            m_batchButton = new System.Windows.Forms.Button();
            this.SuspendLayout();

            //----------------------
            // showLabel
            //----------------------
            showLabel.AutoSize = true;
            showLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            showLabel.Location = new Point(366, 18);
            showLabel.Name = "showLabel";
            showLabel.Size = new Size(38, 13);
            showLabel.TabIndex = 3;
            showLabel.Text = "Show";

            //----------------------
            // m_allignmentButton
            //----------------------
            m_alignmentButton.Location = new Point(12, 12);
            m_alignmentButton.Name = "m_alignmentButton";
            m_alignmentButton.Size = new Size(120, 23);
            m_alignmentButton.TabIndex = 0;
            m_alignmentButton.Text = "Align Current Plane";
            m_alignmentButton.UseVisualStyleBackColor = true;
            m_alignmentButton.Click += new EventHandler(m_alignmentButton_Click);

            //----------------------
            // m_alignemtPropertiesPanel
            //----------------------
            m_alignemtPropertiesPanel.Location = new Point(0, 42);
            m_alignemtPropertiesPanel.Name = "m_alignemtPropertiesPanel";
            m_alignemtPropertiesPanel.Size = new Size(547, 151);
            m_alignemtPropertiesPanel.TabIndex = 1;

            //----------------------
            // m_showSwitch
            //----------------------
            m_showSwitch.Centered = false;
            m_showSwitch.Enabled = true;
            m_showSwitch.Location = new Point(410, 13);
            m_showSwitch.Name = "m_showSwitch";
            m_showSwitch.Segments.Add(beforeSegment);
            m_showSwitch.Segments.Add(afterSegment);
            m_showSwitch.SelectedIndex = 0;
            m_showSwitch.Size = new Size(123, 22);
            m_showSwitch.BorderStyle = SegmentBorderStyle.BlackBorder;
            m_showSwitch.TabIndex = 2;
            m_showSwitch.SelectionChanged += new SelectionChangedEventHandler(m_showSwitch_SelectionChanged);

            //----------------------
            // m_batchButton
            //----------------------
            m_batchButton.Location = new Point(138, 12);
            m_batchButton.Name = "m_batchButton";
            m_batchButton.Size = new Size(120, 23);
            m_batchButton.TabIndex = 4;
            m_batchButton.Text = "Batch Alignment...";
            m_batchButton.UseVisualStyleBackColor = true;
            m_batchButton.Click += new EventHandler(m_batchButton_Click);

            //----------------------
            // AlignmentSetupControl
            //----------------------
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(m_batchButton);
            this.Controls.Add(showLabel);
            this.Controls.Add(m_showSwitch);
            this.Controls.Add(m_alignemtPropertiesPanel);
            this.Controls.Add(m_alignmentButton);
            this.Name = "AlignmentSetupControl";
            this.Size = new Size(550, 200);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion


        void m_showSwitch_SelectionChanged(SegmentedControl sender, SelectionChangedEventArgs args)
        {
            this.updateVisibleTiles();
        }


        void m_alignmentButton_Click(object sender, System.EventArgs e)
        {
            // The current plane range covers only the visible frame and plane.
            align(m_tileSortHandler.CurrentPlaneRange);
        }


        void m_batchButton_Click(object sender, EventArgs e)
        {
            // The dialog is given the full range plus the visible frame, plane and projection
            // state to preset its selection.
            BatchAlignDialog dialog = new BatchAlignDialog(m_tileSortHandler.AllPlanesRange,
                  m_tileSortHandler.CurrentFrame, m_tileSortHandler.CurrentPlane, m_tileSortHandler.PlaneProjectionActive);
            // Any result other than OK leaves the tiles untouched.
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                align(dialog.TargetRange);
            }
        }


        //# /Automatisch generierte Windows.Forms-Komponente

        protected override void Dispose(bool disposing)
        {
            // Managed resources are released only on explicit disposal; base.Dispose runs even if
            // releasing the components throws.
            if (disposing)
            {
                try
                {
                    DisposeComponents();
                }
                finally
                {
                     base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }


        private AlignmentProblem m_alignmentProblem;
        private AlgorithmDescriptor m_lastAlgorithmDescr;
        private OptimizerDescriptor m_lastOptimizerDescr;
        private bool m_alignmentAlgorithmsAvailable;

        private TileSortHandler m_tileSortHandler;
        private Button m_alignmentButton;
        private Panel m_alignemtPropertiesPanel;
        private SegmentedControl m_showSwitch;
        private Button m_batchButton;
        private System.ComponentModel.Container components = null;
    }
}
