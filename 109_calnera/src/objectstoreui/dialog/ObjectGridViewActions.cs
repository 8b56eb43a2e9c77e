/*
 * Connects an object grid view to its toolbar, menus and mouse and keyboard input: feature column
 * selection, sorting by column header, jumping to objects, Delete key handling, an import/export
 * drop-down and Excel export. The constructor subscribes to the main grid's events and keeps the
 * controller's grid view model, which the handlers read and change. An optional second grid turns
 * on drill-down buttons and supplies detail features to the Excel export. Sorting copies the
 * model's current view description, changes it and passes it to the controller's BeginLoadObjects,
 * while column changes go straight through the grid's Columns collection. InitToolbar has to run
 * before UpdateToolbar, because UpdateToolbar finds items by the names InitToolbar gives them.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.menus;
using calnera.gridview;
using calnera.gridview.data;
using calnera.ImageAbstraction;
using calnera.objectstore.excelexport;
using calnera.objectstore.features;
using calnera.objectstoreui.actions;
using calnera.objectstoreui.data;
using calnera.objectstoreui.excelexport;
using calnera.objectstoreui.features;
using calnera.browser.actions;
using calnera.browser.image;
using calnera.browser.jobs;

namespace calnera.objectstoreui.dialog
{
    internal class ObjectGridViewActions
    {
        /// <summary>
        /// Taken once from the controller in the constructor; it holds the displayed items, the
        /// current sort column and the view description that sorting starts from.
        /// </summary>
        private ObjectGridViewModel m_gridViewModel;
        private ObjectGridViewController m_controller;
        private ObjectGridView m_gridView;

        /// <summary>
        /// Optional detail grid; when null, no drill-down buttons are added and the Excel export
        /// gets no detail features.
        /// </summary>
        private ObjectGridView m_gridView2;

        /// <summary>
        /// Menu host passed to every ActionToolStripMenuItem that AddMenuItems creates; its
        /// ViewerContext comes from this object.
        /// </summary>
        private ExportDropDownMenu m_menuToolbar;
        /// <summary>
        /// Resolved from the application services when the instance is built and handed to each
        /// ObjectExportJob.
        /// </summary>
        private readonly ILoggerFactory loggerFactory = Browser.GetApplicationService<ILoggerFactory>();

        /// <summary>
        /// The controller must be non-null because its GridViewModel is read at once; only the main
        /// grid gets event handlers, the second grid is only stored.
        /// </summary>
        public ObjectGridViewActions(ObjectGridView gridView, ObjectGridViewController controller, ObjectGridView gridView2 = null)
        {
            m_gridView = gridView;
            m_gridView2 = gridView2;
            m_controller = controller;
            m_gridViewModel = controller.GridViewModel;
            m_gridView.CellDoubleClick += OnCellDoubleClick;
            m_gridView.ColumnHeaderMouseClick += OnColumnHeaderMouseClick;
            m_gridView.KeyDown += OnGridView_KeyDown;
            m_menuToolbar = new ExportDropDownMenu(this);
        }

        /// <summary>
        /// Set by the owner after construction; it stays null until then and is passed to
        /// JumpToObject, to the delete action and, through ExportDropDownMenu, to menu actions.
        /// </summary>
        public ViewerContext ViewerContext { get; set; }

        /// <summary>
        /// Each item goes in at mergeIndex, and the index is increased after each insert, so the
        /// items stay together in this order; with mergeIndex 3 the items fill positions 3 to 8,
        /// and positions 9 to 12 when the drill-down buttons are added.
        /// </summary>
        public void InitToolbar(ToolStrip toolbar, int mergeIndex)
        {
            ToolStripItemCollection items = toolbar.Items;

            var fc = new ToolStripButton("Feature Columns...", Resources.ColumnDetail_16x, SelectFeatures);
            fc.ToolTipText = "Select feature columns...";
            items.Insert(mergeIndex++, fc);

            var goto_ = new ToolStripButton("Go to", (Image)Resources.GotoRow_16x, OnGoToSelection);
            goto_.ToolTipText = "Go to selected object";
            items.Insert(mergeIndex++, goto_);

            items.Insert(mergeIndex++, new ToolStripSeparator());

            // UpdateToolbar looks this button up by the name "summary".
            items.Insert(mergeIndex++, new SummarySplitButton(m_controller) { Name = "summary" });

            items.Insert(mergeIndex++, new ToolStripSeparator());

            // export dialog

            var exportButton = new ToolStripDropDownButton("Im/Export...");
            items.Insert(mergeIndex++, exportButton);

            // May be null; the FindEntry calls below use ?. so the general and special groups are
            // then just skipped.
            var menuManager = BrowserUI.Menus.GetMenuToolbarManager("objectDialog.importExport");

            // The menu is cleared and rebuilt every time it opens, so it shows the actions and
            // document state of that moment.
            exportButton.DropDownOpening += (sender, e) =>
            {
                var menu = exportButton.DropDownItems;
                menu.Clear();

                // excel export is handled in ObjectGridviewActions
                menu.Add(new ToolStripMenuItem("Excel Export...", Resources.OfficeExcel2013Logo_16x, ExcelExport));

                // AddMenuItems adds a separator before these entries only when at least one of the
                // ids resolves to an action.
                AddMenuItems(menu, "objectstoreui.actions.ImportObjects", "objectstoreui.actions.ExportObjects");

                var groupGeneral = menuManager?.FindEntry("importExportGeneral");
                if (groupGeneral != null)
                {
                    // use a menu without validators, so we can always export object data (even for extern document)
                    groupGeneral.FillMenubar(new ExportDropDownMenu(this), menu);
                }

                AddMenuItems(menu, "eveviewer.actions.ImportMeshes", "eveviewer.actions.ExportMeshes");

                var groupSpecial = menuManager?.FindEntry("importExportSpecial");
                if (groupSpecial != null)
                {
                    // use a menu without validators, so we can always export visualization data (even for extern document)
                    groupSpecial.FillMenubar(new ExportDropDownMenu(this), menu);
                }
                // disable items, when there is no document
                if (m_controller.Source.Document == null)
                {
                    // The sender is the export button, and this runs after every group is filled,
                    // so entries added by FillMenubar are disabled as well.
                    var dropDown = sender as ToolStripDropDownButton;
                    foreach (var item in dropDown.DropDownItems.Cast<ToolStripItem>())
                    {
                        item.Enabled = false;
                    }

                }


            };

            // These four names are the keys UpdateToolbar uses to show or hide the drill-down
            // items; they exist only when a second grid was given.
            if (m_gridView2 != null)
            {
                items.Insert(mergeIndex++, new ToolStripSeparator() { Name = "drilldown0" });
                items.Insert(mergeIndex++, new DrillDownToolStripButton(m_controller) { Name = "drilldown1" });
                items.Insert(mergeIndex++, new DrillUpToolStripButton(m_controller) { Name = "drilldown2" });
                items.Insert(mergeIndex++, new DrillResetToolStripButton(m_controller) { Name = "drilldown3" });
            }
        }

        /// <summary>
        /// Ids that ActionManager cannot resolve are dropped. Each remaining action becomes a menu
        /// item with a dummy contribution validator and a DocumentAvailableActionEnabler, so
        /// whether it can run depends on a document being available.
        /// </summary>
        void AddMenuItems(ToolStripItemCollection items, params string[] ids)
        {
            var actions = ids.Select((id) => BrowserUI.ActionManager.getAction(id)).Where(x => x != null);
            if (actions.Any())
            {
                items.Add(new ToolStripSeparator());
            }

            var actionCanRunValidator = new DocumentAvailableActionEnabler();
            foreach (var info in actions)
            {
                items.Add(new ActionToolStripMenuItem(m_menuToolbar, info, DummyUIContributionValidator.Instance, actionCanRunValidator));
            }            
        }

        /// <summary>
        /// The drill-down items are shown only while the data model's content mode is Parents; the
        /// summary button is refreshed only if an item named "summary" is a SummarySplitButton.
        /// </summary>
        public void UpdateToolbar(ObjectDataModel dataModel, ToolStrip toolstrip)
        {
            var viewType = dataModel.ContentMode;

            var sumSplitButton = toolstrip.Items["summary"] as SummarySplitButton;
            sumSplitButton?.UpdateFromModel();

            if (m_gridView2 != null)
            {
                toolstrip.Items["drilldown0"].Visible = viewType == ObjectDataContentMode.Parents;
                toolstrip.Items["drilldown1"].Visible = viewType == ObjectDataContentMode.Parents;
                toolstrip.Items["drilldown2"].Visible = viewType == ObjectDataContentMode.Parents;
                toolstrip.Items["drilldown3"].Visible = viewType == ObjectDataContentMode.Parents;
            }
        }

        /// <summary>
        /// First removes the feature columns whose feature id no longer has a descriptor in the
        /// registry, then calls InitName on every feature column that remains.
        /// </summary>
        public void UpdateFeatureColumns()
        {
            var registry = FeatureRegistry.Instance;
            var list = m_gridView.GetFeatureColumns(false).Where(column => registry.GetFeatureDescriptor(column.Feature.Id) == null).ToList();
            m_gridView.Columns.RemoveAll(list);
            foreach (var item in m_gridView.GetFeatureColumns(false))
            {
                item.InitName();
            }
        }

        /// <summary>
        /// Does nothing unless the items are an ObjectGridViewItemCollection; SetExpandedGroups is
        /// called only if at least one group is expanded, so a model that is already collapsed is
        /// left alone.
        /// </summary>
        private void CollapseAll(object sender, EventArgs e)
        {
            var items = m_gridViewModel.Items as ObjectGridViewItemCollection;
            if (items == null) return;

            var groups = items.GetGroups();
            if (groups.Any((g) => g.IsExpanded))
            {
                m_gridViewModel.SetExpandedGroups(groups, false);
            }
        }

        /// <summary>
        /// Mirror of CollapseAll: the model is changed only if at least one group is still
        /// collapsed.
        /// </summary>
        private void ExpandAll(object sender, EventArgs e)
        {
            var items = m_gridViewModel.Items as ObjectGridViewItemCollection;
            if (items == null) return;

            var groups = items.GetGroups();
            if (groups.Any((g) => !g.IsExpanded))
            {
                m_gridViewModel.SetExpandedGroups(groups, true);
            }
        }

        /// <summary>
        /// Returns without a message for extern document storage or when the document or image is
        /// missing.
        /// </summary>
        private void ExcelExport(object sender, EventArgs e)
        {
            var document = m_controller.Source.Document;
            var image = (IImage5D)m_controller.Source.Image;
            var storage = m_controller.Source.StorageType;

            if (storage == DocumentStorageType.ExternDocument)
                return;
            if (document == null || image == null)
                return;

            var mainMetadata = ExportFeatureHelper.GetGridViewFeatures(m_gridView);
            // Detail features come from the second grid only in Parents content mode; in any other
            // mode null is passed and no detail metadata is built.
            var detailMetadata = ExportFeatureHelper.GetGridViewFeatures(m_controller.DataModel.ContentMode == ObjectDataContentMode.Parents ? m_gridView2 : null);
            var dialog = new ExportObjectsDialog();
            dialog.Init(m_controller.Source.Document, m_controller.Source.Image, mainMetadata, detailMetadata);

            // The dialog is warned separately about the total item count and the selection count;
            // with 600000 rows and 10 selected, only the first flag is true.
            int maxSize = 500000;
            dialog.ActivateExcelWarnings(m_gridViewModel.Items.Count > maxSize, m_gridView.Selection.Count > maxSize);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The document and image were captured before the modal dialog; if the source
                // changed while it was open, the export is dropped rather than run on data other
                // than the one the dialog was set up for.
                if (document != m_controller.Source.Document || image != m_controller.Source.Image)
                    return;

                long[] objectIds;
                // Uses either the ids of the selected rows or every object id from the model.
                if (dialog.OnlySelectedObjects)
                {
                    objectIds = m_gridView.Selection.GetObjectIds();
                }
                else
                {
                    objectIds = m_gridViewModel.GetObjectIds(true);
                }

                ObjectExportJobHelper data = new ObjectExportJobHelper
                {
                    ReportType = dialog.ReportType,
                    Image = image,
                    ObjectIds = objectIds,
                    MainFeatures = ExportFeatureHelper.GetExportFeatures(dialog.MainFeatures, mainMetadata),
                    DetailFeatures = ExportFeatureHelper.GetExportFeatures(dialog.DetailFeatures, detailMetadata),
                    FileFormat = dialog.ExportFileFormat,
                    FileName = dialog.Filename
                };

                // The job gets the storage type read at the start, together with the chosen
                // features, the format, the file name and the open-after-export flag.
                var job = new ObjectExportJob(loggerFactory, document, storage, data, dialog.OpenFileAfterExport);

                // Scheduled through the browser's job manager with the spawn-process flag instead
                // of running inside this handler.
                Browser.JobManager.schedule(job, JobSchedulingFlags.UseSpawnProcess);
            }
        }

        /// <summary>
        /// Only a left-button double click counts. An ObjectReference row jumps to its object,
        /// tagged with "objects_dialog", and an IExpandableItem row toggles its expanded state; the
        /// two checks are separate, so a row that is both does both.
        /// </summary>
        private void OnCellDoubleClick(object sender, GridViewMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                var item = m_gridViewModel.Items.GetItemAt(e.RowIndex);

                var objItem = item as ObjectReference;
                if (objItem != null)
                {
                    var jumpToObjectAction = new JumpToObject() { ObjectId = objItem.Id };
                    JumpToObject.Run(ViewerContext, jumpToObjectAction, "objects_dialog");
                }


                if (item is IExpandableItem grpItem)
                {
                    m_gridViewModel.SetExpandedGroup(grpItem, !grpItem.IsExpanded);
                }
            }
        }

        private void OnColumnHeaderMouseClick(object sender, GridViewMouseEventArgs e)
        {
            // Clicks after the first are ignored, so a double click on a header does not move the
            // sort state on twice.
            if (e.Button != MouseButtons.Left || e.Clicks > 1)
                return;

            var column = m_gridView.Columns[e.ColumnIndex];
            // Only feature columns sort; clicks on any other column are ignored.
            if (column is FeatureColumn featureColumn)
            {
                // A copy is changed so that the model's own description stays as it is until the
                // controller reloads.
                var oldDescription = m_gridViewModel.ViewDescription;

                var desc = new GridViewDescription(oldDescription);
                desc.DataViewType = m_controller.DataModel.ContentMode;
                // Clicking the current sort column cycles it: ascending goes to descending, and
                // descending clears the sort. Feature A ascending gives A descending, and the next
                // click gives no sort.
                if (featureColumn.Feature == desc.SortFeature && featureColumn.ValueIndex == desc.SortValueIndex)
                {
                    if (desc.SortDirection == data.SortDirection.Ascending)
                    {
                        desc.SortDirection = data.SortDirection.Descending;
                    }
                    else
                    {
                        desc.SortFeature = null;
                        desc.SortValueIndex = 0;
                        desc.SortDirection = data.SortDirection.Ascending;

                        // A null column means that no column shows a sort indicator after this
                        // click.
                        column = null;
                    }
                }
                else
                {
                    // do not update sorting - columns are recreated! 
                    if (featureColumn.IsSortable)
                    {
                        desc.SortFeature = featureColumn.Feature;
                        desc.SortValueIndex = featureColumn.ValueIndex;
                        desc.SortDirection = data.SortDirection.Ascending;
                    }
                    else
                    {
                        // A non-sortable column clears any existing sort instead of leaving the
                        // old one in place.
                        desc.SortFeature = null;
                        desc.SortValueIndex = 0;
                        desc.SortDirection = data.SortDirection.Ascending;

                        column = null;
                    }
                }
                // Nothing was sorted and nothing is sorted now, so no reload is needed.
                if (m_gridViewModel.SortColumn == null && column == null)
                    return;

                // Clears the indicator on the previous sort column when another column, or none,
                // takes over.
                if(m_gridViewModel.SortColumn != null && m_gridViewModel.SortColumn != column)
                {
                    m_gridViewModel.SortColumn.Sorting = false;
                    m_gridViewModel.SortColumn.SortIndicator = SortOrder.None;
                }

                m_gridViewModel.SortColumn = column;
                if (m_gridViewModel.SortColumn != null)
                {
                    m_gridViewModel.SortColumn.SortIndicator = desc.SortDirection == data.SortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending;
                    m_gridViewModel.SortColumn.Sorting = true;
                }

                // Reloads the objects with the new description.
                m_controller.BeginLoadObjects(desc, true);
            }
        }

        /// <summary>
        /// Shows a feature tree that lists every feature already shown, hides export-only features
        /// and, when an image is present, hides features that do not support its scope; values in
        /// the fixed UI list cannot be picked.
        /// </summary>
        public void SelectFeatures(object sender, EventArgs e)
        {
            // Feature and value-index pairs that the value filter below keeps out of the dialog.
            var excludedValues = KnownFeatures.FixedUIFeatures;

            FeatureColumn[] currentColumns = m_gridView.GetFeatureColumns(true).ToArray();
            
            // Feature id and value index of every column now shown; used for the filter and as the
            // starting selection.
            var initialSelection = currentColumns.Select((col) => new FeatureValueReference(col.Feature.Id, col.ValueIndex)).ToArray();

            // get current scope of used image, if any
            var currentScope = (m_controller.Source.Image == null) ? null : m_controller.Source.Image.ToScopeDescription();

            var exportOnlyIds = KnownFeatures.ExportOnlyIds;

            var featureDialog = new MultiFeatureSelectionDialog
            {
                StartPosition = FormStartPosition.CenterParent
            };            

            // initialize feature selection
            featureDialog.FeatureTreeView.Initialize(
                // exclude feature filter
                (feature) => {
                    // Always show already selected ones
                    if (initialSelection.Any((x) => x.FeatureId == feature.Id))
                        return true;

                    // exclude e.g. export only features
                    if (exportOnlyIds.Contains(feature.Id))
                        return false;

                    // filter features by image scope, 
                    return currentScope == null || feature.IsScopeSupported(currentScope);
                },
                // value filter
                (feature, valueIndex) =>
                {
                    var id = feature.Id;
                    return !excludedValues.Any((x) => x.FeatureId == id && x.ValueIndex == valueIndex);
                }
            );
            featureDialog.FeatureTreeView.AddSelection(initialSelection);

            featureDialog.EnableCustomFeturesButton = true;

            if (featureDialog.ShowDialog() == DialogResult.OK)
            {
                var selectedFeatures = featureDialog.FeatureTreeView.GetSelectedItems();

                // Current columns that match no selected item, by feature instance and value
                // index, are removed.
                var columnsToBeRemoved = currentColumns.Where(
                    col => selectedFeatures.All(item => NotEqual(col, item))
                    );
                if (columnsToBeRemoved.Any())
                {
                    m_gridView.Columns.RemoveAll(columnsToBeRemoved);
                }

                // Selected items that match no current column become new FeatureColumn instances,
                // so columns already shown stay and keep their position.
                var newColumns = selectedFeatures.Where(
                    item => currentColumns.All(col => NotEqual(col, item))
                ).Select(item => new FeatureColumn(item.Feature, item.ValueIndex));
                if (newColumns.Any())
                {
                    m_gridView.Columns.AddRange(newColumns, true);
                }
            }
            //call Custom Features:
            if (featureDialog.ShowCustomFeaturesSelected)
            {
                AddCustomFeatures();
            }
        }

        public void AddCustomFeatures()
        {
            CustomFeaturesAction.Run(m_controller, m_gridView);
        }

        /// <summary>
        /// Adds only references not already shown, matched by feature id and value index;
        /// ResolveColumns then drops unknown ids and out-of-range value indexes.
        /// </summary>
        public void ShowFeatureColumns(IEnumerable<FeatureValueReference> references)
        {
            var existingColumns = m_gridView.GetFeatureColumns(false);

            m_gridView.Columns.AddRange(
                ResolveColumns(references.Where((x) => !existingColumns.Any((y) => x.FeatureId == y.Feature.Id && x.ValueIndex == y.ValueIndex))),
                true
            );
        }

        /// <summary>
        /// Lazy iterator: a reference is kept only if the registry knows its feature id and its
        /// index is below ValueCount, so with ValueCount 3, indexes 0 to 2 pass and 3 is skipped.
        /// </summary>
        private static IEnumerable<FeatureColumn> ResolveColumns(IEnumerable<FeatureValueReference> _references)
        {
            var registry = FeatureRegistry.Instance;
            foreach (FeatureValueReference reference in _references)
            {
                var desc = FeatureRegistry.Instance.GetFeatureDescriptor(reference.FeatureId);
                if (desc != null && reference.ValueIndex < desc.ValueCount)
                {
                    yield return new FeatureColumn(desc, reference.ValueIndex);
                }
            }
        }

        private void OnGoToSelection(object sender, EventArgs e)
        {
            GoToSelection();
        }

        /// <summary>
        /// Collects the ids of the selected objects that are in view into a sorted set, then
        /// scrolls so the first row, in item order, holding one of them becomes the top row; with
        /// nothing selected it does nothing.
        /// </summary>
        public void GoToSelection()
        {
            var items = m_gridViewModel.Items;
            if (items == null || items.Count == 0)
                return;

            var objectsToSearch = new SortedSet<long>();
            m_gridView.Selection.GetObjectIdsInView(objectsToSearch);
                if (objectsToSearch.Count == 0)
                    return;

            // Linear scan over all items; group rows and other items that are not object
            // references are skipped by the cast.
            for (int i = 0; i < items.Count; i++)
            {
                var item = items.GetItemAt(i) as ObjectReference;
                if (item != null && objectsToSearch.Contains(item.Id))
                {
                    m_gridView.FirstDisplayedScrollingRowIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Same scan for a single id; if no row holds it, the view does not scroll.
        /// </summary>
        public void GoToObject(long objectId)
        {
            var items = m_gridViewModel.Items;
            if (items == null || items.Count == 0)
            {
                return;
            }

            for (int i = 0; i < items.Count; i++)
            {
                var item = items.GetItemAt(i) as ObjectReference;
                if (item != null && objectId == item.Id)
                {
                    m_gridView.FirstDisplayedScrollingRowIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the columns the dialog marks as removed, then reorders what remains; nothing
        /// changes on Cancel.
        /// </summary>
        public void EditColumnOrder(object sender, EventArgs e)
        {
            var columns = m_gridView.GetFeatureColumns(false).ToArray();

            var colorder = new ColumnOrderDialog();
            colorder.SetColumns(columns);
            if (colorder.ShowDialog() == DialogResult.OK)
            {
                m_gridView.Columns.RemoveAll(colorder.GetRemovedColumns());
                var cols = colorder.GetColumns();
                m_gridView.Columns.Reorder(cols);
            }
        }

        private void OnGridView_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData includes modifiers, so only a plain Delete runs the delete action, not
            // Shift+Delete or Ctrl+Delete.
            if (e.KeyData == Keys.Delete)
            {
                // The selection is built from the main grid with row and column -1, and the action
                // runs through the action manager with "shortcut" as its source.
                var selection = new ContextMenuSelection(m_gridView, -1, -1);
                calnera.BrowserUI.ActionManager.runActionWithLogging("objectstoreui.actions.DeleteObjects", ViewerContext, selection, "shortcut");
            }
        }

        /// <summary>
        /// True when the feature instances differ by reference or the value indexes differ; two
        /// separate descriptor objects with the same id therefore count as different.
        /// SelectFeatures uses it with All() as "matches none".
        /// </summary>
        private static bool NotEqual(FeatureColumn colum, FeatureItem item)
        {
            return ReferenceEquals(item.Feature, colum.Feature) == false || item.ValueIndex != colum.ValueIndex;
        }

        /// <summary>
        /// Menu toolbar to create menus with validators that are not displayed but always enable a menu entry
        /// </summary>
        private class ExportDropDownMenu : IMenuToolBar
        {
            /// <summary>
            /// Source of the ViewerContext this menu passes on to actions.
            /// </summary>
            private ObjectGridViewActions m_parent;
            /// <summary>
            /// Without an id, the outer class name is used as the menu id.
            /// </summary>
            public ExportDropDownMenu(ObjectGridViewActions parent) : this(parent, nameof(ObjectGridViewActions))
            {
            }

            public ExportDropDownMenu(ObjectGridViewActions parent, string id)
            {
                m_parent = parent;
                Id = id;
            }

            public string Id { get; }

            public ViewerContext ViewerContext
            {
                get { return m_parent.ViewerContext; }
            }

            /// <summary>
            /// No window and no selection are supplied to the actions; the kind is always Menu and
            /// icons are 16 by 16.
            /// </summary>
            public calnera.browser.ui.IBrowserWindow Window
            {
                get { return null; }
            }

            public object Selection
            {
                get { return null; }
            }

            public MenuToolBarKind Kind
            {
                get { return MenuToolBarKind.Menu; }
            }

            public Size IconSize
            {
                get { return new Size(16, 16); }
            }
        }
    }
}
