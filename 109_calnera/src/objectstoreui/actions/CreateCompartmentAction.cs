/*
 * Turns a selection of objects into a compartment: the user picks one parent, and all the other
 * objects become its children. InternalRun reads the selection from the store chosen by the stack
 * model's UseAnalysis flag. It keeps objects whose numeric type id is 30 and that share the first
 * object's scope and start time point, and sorts them by volume, largest first.
 * CreateCompartmentDialog lists them with the largest preselected and mirrors the current choice
 * into the view selection. On OK, an AddCompartmentChildrenCommand adds every other kept item to
 * the chosen parent.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.menus;
using calnera.objectstore;
using calnera.objectstore.commands;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
    /// <summary>
    /// Holds an object's id, name and bounding-box volume, and the drop-down shows it by name.
    /// </summary>
    class CompartmentItem
    {
        public readonly long Id;
        public readonly string Name;
        public readonly long SizeXYZ;

        public CompartmentItem(StorageObject storageObject)
        {
            Id = storageObject.Id;
            Name = storageObject.Name;
            var bounds = storageObject.Bounds;
            // The cast makes the product be computed in long, so bounds of 2000 by 2000 by 1000
            // give 4,000,000,000.
            SizeXYZ = bounds.SizeX * (long) bounds.SizeY * bounds.SizeZ;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    class CreateCompartmentAction : UIContributionInfo
    {
        public CreateCompartmentAction()
        {
            id = "objectstoreui.actions.CreateCompartment";
            label = "Create Compartment...";
            sortLabel = "31";
            menubarPath = MenuEntryIds.Combine(new[] { "Objects", "Manage" });
        }
        public override void Run(ViewerContext viewerContext, object userData)
        {
            var viewModel = viewerContext?.getViewModel();
            if (viewModel == null) return;

            long[] objectIds = viewerContext.GetSelection(userData);
            InternalRun(viewerContext, objectIds);
        }

        private void InternalRun(ViewerContext viewerContext, long[] objectIds)
        {
            var document = viewerContext.getDocument();
            if (document == null) return;

            if (objectIds == null || objectIds.Length == 0)
            {
                MessageBox.Show("Select at least two segments on the same time point.");
                return;
            }

            var stackViewModel = viewerContext.getStackViewModel();
            var useAnalysisStore = stackViewModel.ObjectSettings.UseAnalysis;
            var objectStoreFactory = DocumentObjectStore.GetStore(document, useAnalysisStore);
            if (objectStoreFactory == null) 
                return;
            
            CompartmentItem[] items;
            using (var command = objectStoreFactory.CreateCommands())
            {
                // The first selected id sets the reference scope and time point, and ScopeID is
                // read through Value. Objects are kept only when their T1 equals that time point.
                var obj = command.GetObject(objectIds[0]);
                var scope = obj.ScopeID;
                var timepoint = obj.Bounds.T1;
                items = command.GetObjects(objectIds)
                    .Where(x => x.NumericTypeId == 30 && x.InternalScopeId == scope.Value &&
                                x.Bounds.T1 == timepoint).Select(x => new CompartmentItem(x))
                    .OrderByDescending(x => x.SizeXYZ).ToArray();
            }

            // A selection with one object on each of two time points keeps only one object. That
            // leaves no parent and child pair, so the same message is shown.
            if (items.Length < 2)
            {
                MessageBox.Show("Select at least two segments on the same time point.");
                return;
            }

            // Because the items are sorted by volume, the default parent is the largest kept
            // object.
            var parent = items[0];
            // Only take up the first 1000 items since we have no way to filter.
            var dialogItems = items;
            // With 1500 kept items the dialog lists only the 1000 largest, but childIds below is
            // built from all 1500, minus the parent.
            if (items.Length > 1000)
            {
                dialogItems = new CompartmentItem[1000];
                System.Array.Copy(items, dialogItems, 1000);
            }

            var dialog = new CreateCompartmentDialog();
            dialog.InitItems(viewerContext, dialogItems, parent);
            if (BrowserUI.WindowManager.showDialog(dialog) == DialogResult.OK)
            {
                parent = dialog.SelectedItem;
                // A null choice ends the action even after OK.
                if (parent == null) return;
                var childIds = items.Where(item => item != parent).Select(item => item.Id).ToArray();
                var job = new AddCompartmentChildrenCommand(document, parent.Id, childIds) { UseAnalysisStore = useAnalysisStore };
                Browser.ExecuteCommand(job);
            }
        }
    }

    [System.ComponentModel.DesignerCategory("Generic")]
    class CreateCompartmentDialog : BrowserControls.Dialogs.StatusDialog
    {
        /// <summary>
        /// InitItems sets this and the selection handler uses it, so InitItems must run before the
        /// selection changes.
        /// </summary>
        ViewerContext m_viewerContext;
        protected BrowserControls.Dialogs.ComboBoxDialogPart m_parentPart;

        public CreateCompartmentDialog()
        {
            m_parentPart = new BrowserControls.Dialogs.ComboBoxDialogPart();
            m_parentPart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_parentPart.Name = "Parent:";
            AddPart(m_parentPart);
            CreatePartControls();

            Text = "Create Compartment";
            InfoPanel.Visible = false;
			Size = ApplyAutoScaleDimensions(new System.Drawing.Size (400, 140), new System.Drawing.SizeF (6f, 13f));
            MinimumSize = Size;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = ButtonPanel.FinishButton;

            ButtonPanel.FinishButton.Enabled = false;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(5016);

            hevent.Handled = true;
        }

        public CompartmentItem SelectedItem { get { return m_parentPart.ComboBox.SelectedItem as CompartmentItem; } }

        public void InitItems(ViewerContext viewerContext, CompartmentItem[] items, CompartmentItem selected)
        {
            m_viewerContext = viewerContext;
            m_parentPart.ComboBox.Items.AddRange(items);
            // The handler is attached before SelectedItem is set, so preselecting the parent
            // already runs it and selects that parent in the view.
            m_parentPart.ComboBox.SelectedIndexChanged += ComboBox_SelectedIndexChanged;
            m_parentPart.ComboBox.SelectedItem = selected;
        }

        /// <summary>
        /// A null item shows an error status and clears the view selection. Otherwise only that
        /// item is selected and the status is cleared.
        /// </summary>
        private void ComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var item = SelectedItem;
            if (item == null)
            {
                m_parentPart.UpdateStatus(BrowserControls.Status.Error("Select a parent"));
                m_viewerContext.getStackViewModel().getViewSelection().Clear();
            }
            else
            {
                m_viewerContext.getStackViewModel().getViewSelection().Set(item.Id);
                m_parentPart.UpdateStatus(null);
            }
        }
    }
}
