/*
 * A WinForms user control that shows two landmark annotation lists side by side, one for the base
 * image set and one for the moving image set of a RegistrationDescriptor, and lets the user add
 * the viewer's currently selected objects to the matching list. Init wires the model's change
 * events and puts a ColumnControl over a LandmarkColumnAdapter into each panel. Setting
 * ViewerContext subscribes to the viewer's selection, which flows through
 * handleViewSelectionChanged and handleAnnotationSelected into m_selectedAnnotation. That field
 * decides which add button is enabled. Both adapters call back into the explicit
 * ILandmarkListController members for labels and list edits, and double-clicking a row jumps the
 * viewer to that object.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using calnera.browser.commands;
using calnera.browser.labelprovider;
using calnera.ImageAbstraction;
using calnera.alignment;
using calnera.browser.actions;

namespace calnera.browser.scopefusion
{
    /// <summary>
    /// Both adapters are given this control as their controller, so every list action from either
    /// column comes back through the explicit interface members below.
    /// </summary>
    class LandmarkControl : UserControl, ILandmarkListController
    {
        private ViewerContext m_viewerContext;
        private StackViewModel m_viewModel;
        private RegistrationDescriptor m_model;
        /// <summary>
        /// Null until the first selection is handled; updateAddButtonState replaces null with
        /// AnnotationSelection.Empty.
        /// </summary>
        private AnnotationSelection m_selectedAnnotation;

        private LandmarkColumnAdapter m_baseLandmarkAdater;
        private LandmarkColumnAdapter m_movingLandmarkAdapter;
        private IContainer components;

        private Button m_addBaseAnno;
        private Panel m_baseScopeAnnoListPanel;
        private Panel m_movingScopeAnnoListPanel;

        /// <summary>
        /// Last row indices reported by each column's SelectionChanged, kept so RemoveLandmark
        /// knows what to remove; empty until the user selects rows.
        /// </summary>
        private int[] m_baseListSelection = new int[0];
        private int[] m_movingListSelection = new int[0];
        private Button m_addMoveAnno;

        public LandmarkControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Can only run once InitializeComponent has created the two panels, because each new
        /// ColumnControl is added to one of them.
        /// </summary>
        public void Init(RegistrationDescriptor model)
        {
            m_model = model;
            m_model.ParameterChanged += m_model_ParameterChanged;
            // A change of input scope uses the same handler, so column titles, read-only state and
            // the current selection are all recomputed.
            m_model.InputScopeChanged += m_model_ParameterChanged;
            m_baseLandmarkAdater = new LandmarkColumnAdapter(m_model.BaseScopeLandmarkAnnotations, this);
            m_baseLandmarkAdater.SelectionChanged += annoColumn_SelectionChanged;
            m_baseLandmarkAdater.SelectionDoubleClicked += annoColumn_SelectionDoubleClicked;

            var baseAnnoListControl = new ColumnControl(m_baseLandmarkAdater)
            {
                Dock = DockStyle.Fill,
                HeaderColor = System.Drawing.SystemColors.ControlLight
            };
            m_baseScopeAnnoListPanel.Controls.Add(baseAnnoListControl);

            m_movingLandmarkAdapter = new LandmarkColumnAdapter(m_model.MovingScopeLandmarkAnnotations, this);
            m_movingLandmarkAdapter.SelectionChanged += annoColumn_SelectionChanged;
            m_movingLandmarkAdapter.SelectionDoubleClicked += annoColumn_SelectionDoubleClicked;

            var movingAnnoListControl = new ColumnControl(m_movingLandmarkAdapter)
            {
                Dock = DockStyle.Fill,
                HeaderColor = System.Drawing.SystemColors.ControlLight
            };
            m_movingScopeAnnoListPanel.Controls.Add(movingAnnoListControl);
        }

        public ViewerContext ViewerContext
        {
            set
            {
                // The old context and view model are unsubscribed before being replaced, so a
                // swapped-out context no longer calls into this control.
                if (m_viewerContext != null)
                {
                    { m_viewerContext.ViewerTypeChanging -= handle_ViewerContext_ViewerTypeChanging; }
                    { m_viewerContext.ViewerTypeChanged -= handle_ViewerContext_ViewerTypeChanged; }
                }
                if (m_viewModel != null)
                {
                    m_viewModel.getViewSelection().ViewSelectionChanged -= handleViewSelectionChanged;
                }
                m_viewerContext = value;
                m_viewModel = m_viewerContext == null ? null : m_viewerContext.getStackViewModel();

                initializeLandmarkColumns();

                if (m_viewerContext != null)
                {
                    { m_viewerContext.ViewerTypeChanging += handle_ViewerContext_ViewerTypeChanging; }
                    { m_viewerContext.ViewerTypeChanged += handle_ViewerContext_ViewerTypeChanged; }
                }
                if (m_viewModel != null)
                {
                    m_viewModel.getViewSelection().ViewSelectionChanged += handleViewSelectionChanged;
                    // Replaying the current selection right away syncs m_selectedAnnotation and
                    // the add buttons with whatever the new view already has selected.
                    handleViewSelectionChanged(m_viewModel.getViewSelection(), ViewSelectionEventArgs.Empty);

                }
            }

            get => m_viewerContext;
        }

        /// <summary>
        /// Pairs with the Changing handler: Changing drops the old view model's subscription, and
        /// this handler fetches the new view model and subscribes. Unlike the ViewerContext setter,
        /// it does not replay the current selection.
        /// </summary>
        void handle_ViewerContext_ViewerTypeChanged(object sender, System.EventArgs e)
        {
            m_viewModel = m_viewerContext.getStackViewModel();
            if (m_viewModel != null)
            {
                m_viewModel.getViewSelection().ViewSelectionChanged += handleViewSelectionChanged;
            }
        }

        void handle_ViewerContext_ViewerTypeChanging(object sender, System.EventArgs e)
        {
            if (m_viewModel != null)
            {
                m_viewModel.getViewSelection().ViewSelectionChanged -= handleViewSelectionChanged;
            }
            m_viewModel = null;
        }


        void handleViewSelectionChanged(ViewSelection source, ViewSelectionEventArgs args)
        {
            // Events from any selection other than the current view model's are ignored.
            if (m_viewModel != null && m_viewModel.getViewSelection() == source)
            {
                // While the view uses analysis, null is passed, which leaves m_selectedAnnotation
                // empty and so disables both add buttons.
                long[] selectedObjects = m_viewModel.ObjectSettings.UseAnalysis ? null : source.ToArray();
                handleAnnotationSelected(selectedObjects);
            }
        }

        /// <summary>
        /// Columns are refreshed first, and then the selection is replayed so it is matched against
        /// the possibly new scope ids.
        /// </summary>
        private void m_model_ParameterChanged(object sender, System.EventArgs e)
        {
            initializeLandmarkColumns();
            if (m_viewModel != null)
            {
                handleViewSelectionChanged(m_viewModel.getViewSelection(), ViewSelectionEventArgs.Empty);
            }
        }

        /// <summary>
        /// A button is enabled only when the selection allows adding and its scope id equals that
        /// side's scope id. If base and moving share one scope id, both buttons enable together.
        /// </summary>
        private void updateAddButtonState()
        {
            if (m_selectedAnnotation == null)
            {
                m_selectedAnnotation = AnnotationSelection.Empty;
            }
            string scopeId = m_selectedAnnotation.ScopeId;
            bool baseSelected = m_model != null && m_model.BaseScopeDescriptor != null && scopeId == m_model.BaseScopeDescriptor.ScopeId;
            bool movingSelected = m_model != null && m_model.MovingScopeDescriptor != null && scopeId == m_model.MovingScopeDescriptor.ScopeId;

            bool isAddPossible = m_selectedAnnotation.IsAddPossible;
            m_addBaseAnno.Enabled = isAddPossible & baseSelected;
            m_addMoveAnno.Enabled = isAddPossible & movingSelected;
        }

        private IImage5D getAnnotationScope(long annoId)
        {
            return AnnotationHelper.getAnnotationScope(m_model.Document, annoId);
        }

        /// <summary>
        /// A side with no scope descriptor becomes read-only and shows a placeholder title. m_model
        /// is read without a null check once an adapter exists, which is only after Init.
        /// </summary>
        internal void initializeLandmarkColumns()
        {
            if (m_baseLandmarkAdater != null)
            {
                m_baseLandmarkAdater.ReadOnly = m_model.BaseScopeDescriptor == null;
                m_baseLandmarkAdater.Name = m_model.BaseScopeDescriptor != null ? m_model.BaseScopeDescriptor.ScopeName : "No Image Set Selected";
                m_baseLandmarkAdater.refresh();
            }
            if (m_movingLandmarkAdapter != null)
            {
                m_movingLandmarkAdapter.ReadOnly = m_model.MovingScopeDescriptor == null;
                m_movingLandmarkAdapter.Name = m_model.MovingScopeDescriptor != null ? m_model.MovingScopeDescriptor.ScopeName : "No Image Set Selected";
                m_movingLandmarkAdapter.refresh();
            }
            // The add buttons exist only after InitializeComponent has run.
            if (m_addBaseAnno != null && m_addMoveAnno != null)
            {
                updateAddButtonState();
            }
        }

        private void handleAnnotationSelected(long[] annotationIds)
        {
            // Only the first id determines the scope. All the ids are still kept in the new
            // AnnotationSelection.
            var scope = m_model == null || annotationIds == null || annotationIds.Length == 0 ? null : getAnnotationScope(annotationIds[0]);
            if (scope == null)
            {
                m_selectedAnnotation = AnnotationSelection.Empty;
            }
            else
            {
                var relatedAnnoList = getRelatedAnnotationList(scope.Id);
                m_selectedAnnotation = new AnnotationSelection(annotationIds, scope.Id, relatedAnnoList);
                // Highlights the selected object's row in the column for its scope.
                getRelatedListAdapter(relatedAnnoList).setSelection(m_selectedAnnotation.GetIndexInRelatedAnnoList());
            }
            updateAddButtonState();
        }

        private IList<long> getRelatedAnnotationList(string scopeId)
        {
            if (scopeId == null || m_model == null)
            {
                return null;
            }
            // Base is tested first and wins if both sides have the same scope id. Moving is
            // checked only when base did not match, and null is returned when neither matches.
            bool baseIsSel = m_model.BaseScopeDescriptor != null ? scopeId.Equals(m_model.BaseScopeDescriptor.ScopeId) : false;
            bool movingIsSel = !baseIsSel && (m_model.MovingScopeDescriptor != null ? scopeId.Equals(m_model.MovingScopeDescriptor.ScopeId) : false);
          
            if (baseIsSel)
            {                
                return m_model.BaseScopeLandmarkAnnotations;
            }
            return movingIsSel ? m_model.MovingScopeLandmarkAnnotations : null;
        }

        private LandmarkColumnAdapter getRelatedListAdapter(IList<long> annoList)
        {
            // Compares list references: any list that is not the moving list, null included, maps
            // to the base adapter.
            return annoList == m_model.MovingScopeLandmarkAnnotations ? m_movingLandmarkAdapter : m_baseLandmarkAdater;
        }

        private void annoColumn_SelectionChanged(object sender, ListView.SelectedIndexCollection selection)
        {
            // The indices are copied into an array so the stored selection does not follow later
            // changes to the ListView. Any sender other than the base adapter counts as the moving
            // column.
            int[] selArr = new int[selection.Count];
            selection.CopyTo(selArr, 0);

            if (sender == m_baseLandmarkAdater)
            {
                m_baseListSelection = selArr;
            }
            else
            {
                m_movingListSelection = selArr;
            }
        }

        /// <summary>
        /// Exits quietly if no row is selected, no viewer or view model is set, the side has no
        /// scope descriptor, or the image is missing from the view model's document.
        /// </summary>
        private void annoColumn_SelectionDoubleClicked(object sender, ListView.SelectedIndexCollection selection)
        {
            if (selection.Count == 0)
            {
                return;
            }

            if (m_viewerContext == null || m_viewModel == null)
            {
                return;
            }

            LandmarkColumnAdapter source = (LandmarkColumnAdapter)sender;
           
            var scopeDescriptor = source == m_baseLandmarkAdater ? m_model.BaseScopeDescriptor : m_model.MovingScopeDescriptor;
            if (scopeDescriptor == null)
            {
                return;
            }

            var scope = m_viewModel.getDocument().ImageContainer.GetImage(scopeDescriptor.ScopeId);
            if (scope == null)
            {
                return;
            }

            // Only the first selected row is used, and then only the first annotation id it
            // yields.
            var idx = selection[0];
            var cluster = source.GetAnnotationIds(new int[] { idx });
            // The scope is switched before the jump so that JumpToObject runs against the image
            // that holds the landmark.
            if (m_viewModel.getScope() != scope)
            {
                StackViewModelCommands.SetScope(m_viewerContext, scope);
            }
            JumpToObject.Run(m_viewerContext, cluster[0], true, "scopeFusion");
        }

        /// <summary>
        /// Each button is matched by sender. The column is refreshed after adding so it shows the
        /// new entry.
        /// </summary>
        private void handleAddAnnotationClick(object sender, System.EventArgs e)
        {
            ILandmarkListController iface = this;
            if (sender == m_addBaseAnno)
            {
                iface.AddLandmark(m_baseLandmarkAdater);
                m_baseLandmarkAdater.refresh();
            }
            if (sender == m_addMoveAnno)
            {
                iface.AddLandmark(m_movingLandmarkAdapter);
                m_movingLandmarkAdapter.refresh();
            }
        }

        /// <summary>
        /// Returns null for an index past the end of the list.
        /// </summary>
        string ILandmarkListController.getLandmarkLabel(LandmarkColumnAdapter source, int idx)
        {
            if (idx < source.LandmarkList.Count)
            {
                var cluster = source.LandmarkList[idx];
                return AnnotationHelper.getAnnotationName(m_model.Document, cluster);
            }
            return null;
        }

        /// <summary>
        /// The source is not used: the ids go to whatever list the selection belongs to.
        /// IsAddLandmarkPossible checks that this list matches the source.
        /// </summary>
        bool ILandmarkListController.AddLandmark(LandmarkColumnAdapter source)
        {
            if (m_selectedAnnotation.IsAddPossible)
            {
                m_selectedAnnotation.Add();
                updateAddButtonState();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects up to 15 of the scope's first annotation ids and appends any not already in the
        /// list, so repeated calls add no duplicates. Returns false when the side has no scope, the
        /// image is missing, or it has no annotations.
        /// </summary>
        bool ILandmarkListController.AddAllLandmarks(LandmarkColumnAdapter source)
        {
            if (source == m_baseLandmarkAdater && m_model.BaseScopeDescriptor == null)
            {
                return false;
            }
            if (source == m_movingLandmarkAdapter && m_model.MovingScopeDescriptor == null)
            {
                return false;
            }

            string scopeId = (source == m_baseLandmarkAdater) ? m_model.BaseScopeDescriptor.ScopeId : m_model.MovingScopeDescriptor.ScopeId;

            IImage5D scope = m_model.Document.ImageContainer.GetImage(scopeId);
            if (scope == null)
            {
                return false;
            }

            List<long> ids = AnnotationHelper.getFirstAnnotationsIdList(m_model.Document, scope, 15);
            if (ids.Count == 0)
            {
                return false;
            }
            foreach (var id in ids)
            {
                if (!source.LandmarkList.Contains(id))
                {
                    { source.LandmarkList.Add(id); }
                }
            }
            updateAddButtonState();
            return true;
        }

        /// <summary>
        /// Returns false when the list is already empty, so the caller can tell nothing changed.
        /// </summary>
        bool ILandmarkListController.RemoveAllLandmarks(LandmarkColumnAdapter source)
        {
            if (source.LandmarkList.Count == 0)
            {
                return false;
            }
            source.LandmarkList.Clear();
            updateAddButtonState();
            return true;
        }

        /// <summary>
        /// Acts on the last indices stored by annoColumn_SelectionChanged for this side. It returns
        /// true even when none of the ids were in the list.
        /// </summary>
        bool ILandmarkListController.RemoveLandmark(LandmarkColumnAdapter source)
        {
            int[] selection = source == m_baseLandmarkAdater ? m_baseListSelection : m_movingListSelection;
            var idsToRemove = source.GetAnnotationIds(selection);

            var landmarkList = source == m_baseLandmarkAdater ? m_model.BaseScopeLandmarkAnnotations : m_model.MovingScopeLandmarkAnnotations;

            foreach (var id in idsToRemove)
            {
                landmarkList.Remove(id);
            }

            updateAddButtonState();
            return true;
        }

        void ILandmarkListController.OnOrderChange(LandmarkColumnAdapter source)
        {
            // do nothing
        }

        bool ILandmarkListController.IsAddLandmarkPossible(LandmarkColumnAdapter source)
        {
            if (m_selectedAnnotation == null)
            {
                return false;
            }
            if (!m_selectedAnnotation.IsAddPossible)
            {
                return false;
            }
            // Lists are compared by reference, so the source must be the column whose model list
            // the selected object's scope maps to.
            if (source == m_baseLandmarkAdater && m_selectedAnnotation.RelatedAnnoList == m_model.BaseScopeLandmarkAnnotations)
            {
                return true;
            }
            else if (source == m_movingLandmarkAdapter && m_selectedAnnotation.RelatedAnnoList == m_model.MovingScopeLandmarkAnnotations)
            {
                return true;
            }
            return false;

        }

        bool ILandmarkListController.IsAddAllLandmarksPossible(LandmarkColumnAdapter source)
        {
            if (source == m_baseLandmarkAdater && m_model.BaseScopeDescriptor == null)
            {
                return false;
            }
            if (source == m_movingLandmarkAdapter && m_model.MovingScopeDescriptor == null)
            {
                return false;
            }
            // The checks above leave a non-null descriptor for the side chosen here when source is
            // one of the two adapters.
            string scopeId = (source == m_baseLandmarkAdater) ? m_model.BaseScopeDescriptor.ScopeId : m_model.MovingScopeDescriptor.ScopeId;
            IImage5D scope = m_model.Document.ImageContainer.GetImage(scopeId);
            if (scope == null)
            {
                return false;
            }
            // A limit of 1 is enough to learn whether the scope has any annotation at all.
            return AnnotationHelper.getFirstAnnotationsIdList(m_model.Document, scope, 1).Count > 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Builds a two-column table: labels in row 0, the two list panels filling row 1, and the
        /// add buttons in row 2. Init later fills the panels. Both buttons share
        /// handleAddAnnotationClick, which tells them apart by sender.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_addBaseAnno = new System.Windows.Forms.Button();
            this.m_baseScopeAnnoListPanel = new System.Windows.Forms.Panel();
            this.m_movingScopeAnnoListPanel = new System.Windows.Forms.Panel();
            this.m_addMoveAnno = new System.Windows.Forms.Button();
            var baseScopeLabel = new Label();
            var movingScopeLabel = new Label();
            var tableLayout = new TableLayoutPanel();
            tableLayout.SuspendLayout();
            this.SuspendLayout();

            baseScopeLabel.Text = "Base Image Set:";
            baseScopeLabel.AutoSize = true;
            baseScopeLabel.Location = new System.Drawing.Point(3, 0);
            baseScopeLabel.Name = "baseScopeLabel";
            baseScopeLabel.Size = new System.Drawing.Size(68, 13);
            baseScopeLabel.TabIndex = 3;

            movingScopeLabel.Text = "Moving Image Set:";
            movingScopeLabel.AutoSize = true;
            movingScopeLabel.Location = new System.Drawing.Point(178, 0);
            movingScopeLabel.Name = "movingScopeLabel";
            movingScopeLabel.Size = new System.Drawing.Size(79, 13);
            movingScopeLabel.TabIndex = 4;

            tableLayout.ColumnCount = 2;
            tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayout.Controls.Add(baseScopeLabel, 0, 0);
            tableLayout.Controls.Add(m_addBaseAnno, 0, 2);
            tableLayout.Controls.Add(movingScopeLabel, 1, 0);
            tableLayout.Controls.Add(m_baseScopeAnnoListPanel, 0, 1);
            tableLayout.Controls.Add(m_movingScopeAnnoListPanel, 1, 1);
            tableLayout.Controls.Add(m_addMoveAnno, 1, 2);
            tableLayout.Dock = DockStyle.Fill;
            tableLayout.Location = new System.Drawing.Point(0, 0);
            tableLayout.Name = "tableLayout";
            tableLayout.RowCount = 3;
            tableLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayout.Size = new System.Drawing.Size(350, 229);
            tableLayout.TabIndex = 9;

            // 
            // m_addBaseAnno
            // 
            this.m_addBaseAnno.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_addBaseAnno.Location = new System.Drawing.Point(3, 203);
            this.m_addBaseAnno.Name = "m_addBaseAnno";
            this.m_addBaseAnno.Size = new System.Drawing.Size(150, 23);
            this.m_addBaseAnno.TabIndex = 8;
            this.m_addBaseAnno.Text = "Add selected objects";
            this.m_addBaseAnno.UseVisualStyleBackColor = true;
            this.m_addBaseAnno.Click += new System.EventHandler(this.handleAddAnnotationClick);
            // 
            // m_baseScopeAnnoListPanel
            // 
            this.m_baseScopeAnnoListPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_baseScopeAnnoListPanel.Location = new System.Drawing.Point(3, 16);
            this.m_baseScopeAnnoListPanel.Name = "m_baseScopeAnnoListPanel";
            this.m_baseScopeAnnoListPanel.Size = new System.Drawing.Size(169, 181);
            this.m_baseScopeAnnoListPanel.TabIndex = 9;
            // 
            // m_movingScopeAnnoListPanel
            // 
            this.m_movingScopeAnnoListPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_movingScopeAnnoListPanel.Location = new System.Drawing.Point(178, 16);
            this.m_movingScopeAnnoListPanel.Name = "m_movingScopeAnnoListPanel";
            this.m_movingScopeAnnoListPanel.Size = new System.Drawing.Size(169, 181);
            this.m_movingScopeAnnoListPanel.TabIndex = 10;
            // 
            // m_addMoveAnno
            // 
            this.m_addMoveAnno.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_addMoveAnno.Location = new System.Drawing.Point(178, 203);
            this.m_addMoveAnno.Name = "m_addMoveAnno";
            this.m_addMoveAnno.Size = new System.Drawing.Size(150, 23);
            this.m_addMoveAnno.TabIndex = 8;
            this.m_addMoveAnno.Text = "Add selected objects";
            this.m_addMoveAnno.UseVisualStyleBackColor = true;
            this.m_addMoveAnno.Click += new System.EventHandler(this.handleAddAnnotationClick);

            // 
            // LandmarkControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(tableLayout);
            this.MinimumSize = new System.Drawing.Size(350, 200);
            this.Name = "LandmarkControl";
            this.Size = new System.Drawing.Size(350, 229);
            tableLayout.ResumeLayout(false);
            tableLayout.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
