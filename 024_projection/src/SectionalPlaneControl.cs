/*
 * Lets the user define a 3D sectional plane and schedules a SectionalPlaneCalculatorJob that draws
 * the section onto the shared canvas. The plane is either picked from those stored with the
 * current document or entered as a start point and normal vector. Setting Model leads into
 * handleProjectionModelChanged, which moves the subscription to SectionalPlaneUserData.Changed
 * from the old document to the new one and rebuilds the plane list on the UI thread. Choosing a
 * list entry fills the text boxes and may switch the viewer's scope and frame. When Auto update is
 * checked, DoAutoUpdate then takes the same path as the Update button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using calnera.browser;
using calnera.browser.sectionalplane;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.objectstore.math;
// using calnera.objectstore.storage; (not in this code base; nothing of it is used here)
using calnera.ImageAbstraction;
using static calnera.Browser;
using projection.viewer;

namespace projection
{
    partial class SectionalPlaneControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Document whose plane data is currently subscribed to; compared with the model's document
        /// to detect a change.
        /// </summary>
        Document m_currentDocument;

        ProjectionViewerModel m_model;

        /// <summary>
        /// One delegate instance is kept so the subscription is removed with the same object it was
        /// added with.
        /// </summary>
        EventHandler m_sectionalPlaneEventHandler;
        
        Canvas m_canvas;

        /// <summary>
        /// Last stored plane applied from the list, used to skip a repeated auto update for the
        /// same plane.
        /// </summary>
        SectionalPlane m_sectionalPlane;

        #region accessor fields

        // a1) (UI): Sectional planes popup
        BrowserControls.SafeComboBox m_sectionalPlaneListbox;

        // a2) (UI): Compute and show
        // b) (UI): Update with every slice
        CheckBox m_autoUpdate;

        // b) (UI): Position
        TextBox m_point;

        // c) (UI): Orientation
        TextBox m_vector;
        #endregion

        #endregion

        #region Constructor

        public SectionalPlaneControl()
        {
            try
            {
                InitializeComponent();

                // Selects the Manual entry added by InitializeComponent; with no document yet, the
                // resulting useSectionalPlane call does nothing.
                m_sectionalPlaneListbox.SelectedIndex = 0;

                m_sectionalPlaneEventHandler = new EventHandler(handleSectionalPlaneChanged);
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Only a change of document moves the subscription and rebuilds the list, while the auto
        /// update runs on every call. A null model yields a null document, which just unsubscribes.
        /// </summary>
        internal void handleProjectionModelChanged(ProjectionModelChanges changes)
        {
            // Scope changes
            calnera.browser.Document newDocument = null, oldDocument;

            ProjectionViewerModel model = m_model;
            if (model != null) newDocument = model.getDocument();

            oldDocument = m_currentDocument;

            if (newDocument != oldDocument)
            {
                if (oldDocument != null)
                    SectionalPlaneUserData.GetInstance(oldDocument).Changed -= m_sectionalPlaneEventHandler;

                m_currentDocument = newDocument;

                if (newDocument != null)
                    SectionalPlaneUserData.GetInstance(newDocument).Changed += m_sectionalPlaneEventHandler;

                // Rebuilds the list right away, as if the new document's planes had changed.
                handleSectionalPlaneChanged(null, EventArgs.Empty);
            }

            DoAutoUpdate();
        }


        internal void Activated()
        {
            DoAutoUpdate();
        }

        #endregion

        #region Private Properties
        internal Canvas Canvas
        {
            get { return m_canvas; }
            set { m_canvas = value; }

        }

		internal ProjectionViewerModel Model
		{
            get { return m_model; }
            // Every assignment, null included, goes through a scope change so the document
            // subscription follows the model.
            set { m_model = value; handleProjectionModelChanged(ProjectionModelChanges.Scope); }
		}

        internal bool AutoUpdate
        {
            get {
                    bool result = m_autoUpdate.Checked;
                    GC.KeepAlive(this);
                    return result; 
                    }
            set{
                m_autoUpdate.Checked = value;
                GC.KeepAlive(this);
                }
        }

        #endregion

        #region Event handling

        // a2) (UI): Update button clicked
        private void handleUpdateClick(object sender, EventArgs e)
        {
            // Runs only with a canvas, model, document and scope. Earlier jobs for the same target
            // storage are cancelled, so only the latest plane is drawn.
            if (m_canvas != null)
            {
                ProjectionViewerModel model = m_model;
                if (model != null && model.getDocument() != null && m_model.getScope() != null)
                {
                    ProjectionInfo info = CreateInfo();

                    Size imageSize = m_canvas.Size;
                    // Preview pass sized to the canvas in pixels rather than full resolution.
                    info.PreviewSize = imageSize;
                    info.FullResolution = false;

                    JobManager.cancelFamily(info.TargetStorage);

                    // With auto update on, the old image stays visible until the new one replaces
                    // it.
                    if (!AutoUpdate) m_canvas.Clear();

                    Point3D p = new Point3D();
                    Vector3D v = new Vector3D();


                    parseDoubleArray(m_point.Text, ref p.X, ref p.Y, ref p.Z);
                    parseDoubleArray(m_vector.Text, ref v.X, ref v.Y, ref v.Z);
                    Plane3D plane = new Plane3D(p, v);

                    SectionalPlaneCalculatorJob job = new SectionalPlaneCalculatorJob(info, plane);
                    JobManager.schedule(job, 0);
                }
            }
            GC.KeepAlive(this);
        }

        // a1) (UI): Sectional planes popup
        private void handlePlaneSelected(object sender, EventArgs e)
        {
            useSectionalPlane();
        }

        /// <summary>
        /// Reads up to three semicolon-separated numbers and ignores any further fields. A field
        /// that fails to parse becomes 0, because TryParse writes 0 on failure, while a missing
        /// field leaves the passed value untouched. So "1; 2" sets a=1 and b=2 and keeps c, and "1;
        /// x; 3" gives 1, 0, 3. Parsing uses the current culture, as does the String.Format that
        /// fills the boxes.
        /// </summary>
        private void parseDoubleArray(string text, ref double a, ref double b, ref double c)
        {
            string[] splitted = text.Split(new char[]{';'});

            int recognized = Math.Min(3, splitted.Length);

            if (recognized > 0)
            {
                double.TryParse(splitted[0].Trim(), out a);
            }
            if (recognized > 1)
            {
                double.TryParse(splitted[1].Trim(), out b);
            }
            if (recognized > 2)
            {
                double.TryParse(splitted[2].Trim(), out c);
            }
            GC.KeepAlive(this);

        }
        #endregion

        #region UI

        private void handleSectionalPlaneChanged(Object s, EventArgs e)
        {
            // The rebuild touches controls, so it is handed to RunUI instead of running in the
            // raising call.
            calnera.BrowserUI.RunUI(new Action(handleSectionalPlaneChangedOnUI));
            GC.KeepAlive(this);
        }

        private void handleSectionalPlaneChangedOnUI()
        {
            // True when only Manual was listed. In that case a previous selection is ignored and
            // the first stored plane is preferred.
            bool isEmpty = m_sectionalPlaneListbox.Items.Count < 2;

            string selection = m_sectionalPlaneListbox.SelectedItem as string;
            m_sectionalPlaneListbox.Items.Clear();

            SectionalPlaneUserData surfPlaneData = SectionalPlaneUserData.GetInstance(m_currentDocument);
            SectionalPlane[] surfPlanes;

            if (surfPlaneData != null)
                surfPlanes = surfPlaneData.GetAll();
            else
                surfPlanes = new SectionalPlane[]{};

            string[] names =  new string[surfPlanes.Length+1];

            names[0] = "Manual";

            for (int i=0; i<surfPlanes.Length; i++)
            {
                string name = surfPlanes[i].Name;
                names[i+1] = name;
            }

            m_sectionalPlaneListbox.Items.AddRange(names);

            // Defaults to the first stored plane if there is one, else to Manual.
            int idx = m_sectionalPlaneListbox.Items.Count > 1 ? 1 : 0;

            // Otherwise the previously selected name wins when it still exists: old selection B
            // with the new list Manual, A, B, C gives index 2. With duplicate names the last match
            // is chosen.
            if (!isEmpty)
            for (int i=0; i<names.Length; i++)
                {
                    idx = names[i].Equals(selection) ? i : idx;
                }

            m_sectionalPlaneListbox.SelectedIndex = idx;
            
            useSectionalPlane();
        }

        private void useSectionalPlane()
        {
            if (m_currentDocument != null)
            {
                IImage5D scope = m_model.getScope();
                if (scope == null)
                {
                    GC.KeepAlive(this);
                    return;
                }

                // Entry 0 is Manual, so list index 1 maps to stored plane 0.
                int idx = m_sectionalPlaneListbox.SelectedIndex - 1;

                if (idx < 0)
                {
                    // Manual mode fills in the volume centre and a z-axis normal; a 512 by 512 by
                    // 40 scope gives 255.5; 255.5; 19.5 and 0; 0; 1.
                    float mx = (scope.Bounds.SizeX-1)*0.5f, my = (scope.Bounds.SizeY-1)*0.5f, mz = (scope.Bounds.SizeZ-1)*0.5f;

                    m_point.Text = String.Format("{0}; {1}; {2}", mx, my, mz);
                    m_vector.Text = String.Format("{0}; {1}; {2}", 0, 0, 1);
                    GC.KeepAlive(this);
                    return;
                }


                SectionalPlaneUserData planeData = SectionalPlaneUserData.GetInstance(m_currentDocument);
                if (planeData == null)
                {
                    GC.KeepAlive(this);
                    return;
                }
                SectionalPlane[] planes = planeData.GetAll();

                if (planes != null && planes.Length > idx)
                {
                    SectionalPlane plane = planes[idx];

                    m_point.Text = String.Format("{0}; {1}; {2}", plane.X, plane.Y, plane.Z);
                    m_vector.Text = String.Format("{0}; {1}; {2}", plane.vX, plane.vY, plane.vZ);

                    // A stored plane carries its own scope and frame, and the viewer is switched
                    // to them when they differ from the current ones.
                    if (plane.ScopeId != m_model.getScope().Id)
                    {
                        IImage5D otherScope = m_currentDocument.ImageContainer.GetImage(plane.ScopeId);
                        StackViewModelCommands.SetScope(m_model.ViewerContext, otherScope);
                    }

                    uint tick = m_model.getTick();
                    if (plane.Frame != (int)tick)
                    {
                        StackViewModelCommands.SetFrame(m_model.ViewerContext, plane.Frame);
                    }

                    // Auto update runs only when a different plane object is chosen, so
                    // re-applying the same one does not restart the job.
                    if (m_sectionalPlane != plane)
                    {
                        m_sectionalPlane = plane;
                        DoAutoUpdate();
                    }
                }
                else
                {
                    GC.KeepAlive(this);
                }
            }
        }
        #endregion

        /// <summary>
        /// Fills and returns the model's own Info object, so these settings also stay on the model.
        /// X and Y use inclusive pixel bounds: a 512 by 256 area at the origin gives 0..511 and
        /// 0..255. Z runs 1..SizeZ, and T is the single frame tick+1, so tick 0 gives 1..1. Without
        /// a model, canvas, document or scope, a new empty ProjectionInfo is returned.
        /// </summary>
        private ProjectionInfo CreateInfo()
        {
            ProjectionViewerModel model = m_model;
            if (model != null && m_canvas != null && model.getDocument() != null && m_model.getScope() != null)
            {
				ProjectionInfo result = m_model.Info;

                result.SourceChannels = m_model.getVisibleChannels();

                // The complete x, y boundaries are always used.
                Rectangle xyRect = m_model.getScope().Bounds.Bounds2D;
                result.RangeX = new Range(xyRect.X, xyRect.Right -1);
                result.RangeY = new Range(xyRect.Y, xyRect.Bottom - 1);

                result.RangeZ = new Range(1, m_model.getScope().Bounds.SizeZ);

                int current = (int) m_model.getTick();
                result.RangeT = new Range(current + 1, current + 1);

                GC.KeepAlive(this);
				return result;
			}
			GC.KeepAlive(this);
			return new ProjectionInfo();
		}
        /// <summary>
        /// Checking the box starts an update right away; unchecking it starts nothing.
        /// </summary>
        private void autoUpdate_CheckedChanged(object sender, EventArgs e)
        {
            DoAutoUpdate();
        }

        private void DoAutoUpdate()
        {
            if(AutoUpdate)
            {
                handleUpdateClick(null, EventArgs.Empty);
            }
        }
         /// <summary>
         /// Builds the fixed layout. Only the plane list, both text boxes and the checkbox are kept
         /// in fields; the buttons and labels are reached only through Controls and their event
         /// wiring here.
         /// </summary>
         private void InitializeComponent()
        {
            System.Windows.Forms.Label planeLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Button updateButton = new System.Windows.Forms.Button();
            m_sectionalPlaneListbox = new BrowserControls.SafeComboBox();
            System.Windows.Forms.Label pointLabel = new System.Windows.Forms.Label();
            m_point = new TextBox();
            System.Windows.Forms.Label vectorLabel = new System.Windows.Forms.Label();
            m_vector = new TextBox();
            m_autoUpdate = new CheckBox();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Button saveAsButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // planeLabel
            // 
            planeLabel.AutoSize = true;
            planeLabel.Location = new System.Drawing.Point(3, 6);
            planeLabel.Name = "planeLabel";
            planeLabel.Size = new System.Drawing.Size(51, 13);
            planeLabel.TabIndex = 1;
            planeLabel.Text = "3d plane:";
            // 
            // updateButton
            // 
            updateButton.Location = new System.Drawing.Point(367, 3);
            updateButton.Name = "updateButton";
            updateButton.Size = new System.Drawing.Size(81, 23);
            updateButton.TabIndex = 2;
            updateButton.Text = "Update";
            updateButton.UseVisualStyleBackColor = true;
            updateButton.Click += new System.EventHandler(this.handleUpdateClick);
            // 
            // m_sectionalPlaneListbox
            // 
            this.m_sectionalPlaneListbox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_sectionalPlaneListbox.Items.AddRange(new object[] {
            "Manual"});
            this.m_sectionalPlaneListbox.Location = new System.Drawing.Point(85, 3);
            this.m_sectionalPlaneListbox.Name = "m_sectionalPlaneListbox";
            this.m_sectionalPlaneListbox.Size = new System.Drawing.Size(226, 21);
            this.m_sectionalPlaneListbox.TabIndex = 3;
            this.m_sectionalPlaneListbox.SelectedIndexChanged += new System.EventHandler(this.handlePlaneSelected);
            // 
            // pointLabel
            // 
            pointLabel.AutoSize = true;
            pointLabel.Location = new System.Drawing.Point(3, 32);
            pointLabel.Name = "pointLabel";
            pointLabel.Size = new System.Drawing.Size(58, 13);
            pointLabel.TabIndex = 4;
            pointLabel.Text = "Start point:";
            // 
            // m_point
            // 
            m_point.Location = new System.Drawing.Point(85, 29);
            m_point.Name = "m_point";
            m_point.Size = new System.Drawing.Size(226, 20);
            m_point.TabIndex = 5;
            // 
            // vectorLabel
            // 
            vectorLabel.AutoSize = true;
            vectorLabel.Location = new System.Drawing.Point(3, 58);
            vectorLabel.Name = "vectorLabel";
            vectorLabel.Size = new System.Drawing.Size(76, 13);
            vectorLabel.TabIndex = 6;
            vectorLabel.Text = "Normal vector:";
            // 
            // m_vector
            // 
            m_vector.Location = new System.Drawing.Point(85, 55);
            m_vector.Name = "m_vector";
            m_vector.Size = new System.Drawing.Size(226, 20);
            m_vector.TabIndex = 7;
            // 
            // m_autoUpdate
            // 
            m_autoUpdate.AutoSize = true;
            m_autoUpdate.Location = new System.Drawing.Point(370, 32);
            m_autoUpdate.Name = "m_autoUpdate";
            m_autoUpdate.Size = new System.Drawing.Size(84, 17);
            m_autoUpdate.TabIndex = 10;
            m_autoUpdate.Text = "Auto update";
            m_autoUpdate.UseVisualStyleBackColor = true;
            m_autoUpdate.CheckedChanged += new System.EventHandler(this.autoUpdate_CheckedChanged);
            // 
            // label2
            // 
            label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label2.Location = new System.Drawing.Point(340, 3);
            label2.Name = "spacerLeft";
            label2.Size = new System.Drawing.Size(2, 76);
            label2.TabIndex = 9;
            // 
            // saveAsButton
            // 
            saveAsButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            saveAsButton.AutoSize = true;
            saveAsButton.Location = new System.Drawing.Point(367, 53);
            saveAsButton.Name = "saveAsButton";
            saveAsButton.Size = new System.Drawing.Size(81, 23);
            saveAsButton.TabIndex = 11;
            saveAsButton.Text = "Save as...";
            saveAsButton.UseVisualStyleBackColor = true;
            saveAsButton.Click += new System.EventHandler(this.handleSaveAsClick);
            // 
            // SectionalPlaneControl
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(saveAsButton);
            this.Controls.Add(m_autoUpdate);
            this.Controls.Add(label2);
            this.Controls.Add(vectorLabel);
            this.Controls.Add(m_vector);
            this.Controls.Add(pointLabel);
            this.Controls.Add(m_point);
            this.Controls.Add(this.m_sectionalPlaneListbox);
            this.Controls.Add(updateButton);
            this.Controls.Add(planeLabel);
            this.Name = "SectionalPlaneControl";
            this.Size = new System.Drawing.Size(453, 81);
            this.ResumeLayout(false);
            this.PerformLayout();
            return;

        }
    }
}
