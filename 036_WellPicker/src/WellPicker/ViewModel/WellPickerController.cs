/*
 * Keeps the well picker view model in step with the active document and its scope, and turns user
 * picks back into scope changes. Viewer-context and document events lead to SetDocument or
 * On_ScopeChanged. These rebuild the well grid via LoadWellPlateDescriptor and select the well,
 * image type and field that match the current scope. Selecting a well or field in the view model
 * goes the other way: GetSelectedWellPosition maps the selection to a plate position and SetScope
 * shows that well's image. The m_suspendUpdate counter marks programmatic updates so the view
 * model changes they make are not sent back as new scope changes, and HideEmptyWells is mirrored
 * both ways with the shared WellPreferences.
 */
using calnera.browser.util;
using calnera.ImageAbstraction;
using BrowserControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Vision.Wpf.Controls;

namespace WellPicker.ViewModel
{
    class WellPickerController : IDisposable
    {
        readonly WellPickerViewModel m_viewModel;

        private calnera.browser.ViewerContext m_viewerContext;
        calnera.browser.Document m_document;
        /// <summary>
        /// Above zero while SetDocument or On_ScopeChanged is running; On_WellField_Selected does
        /// nothing then, so their own selection updates don't call SetScope again.
        /// </summary>
        int m_suspendUpdate;
        int m_fieldCount;
        IWellPlateDescriptor m_wellPlateDesc;

        /// <summary>
        /// One WellStack per plate cell in row-major order, parallel to m_viewModel.Wells, so one
        /// index addresses both.
        /// </summary>
        List<WellStack> m_wellCollection = new List<WellStack>();


        public WellPickerController(WellPickerViewModel vm)
        {
            m_viewModel = vm;
            m_viewModel.PropertyChanged += On_ViewModel_PropertyChanged;
            // WellPreferences is static, so this subscription keeps the controller reachable until
            // Dispose removes it.
            WellPreferences.PropertyChanged += WellPreferencesPropertyChanged;
        }

        private void WellPreferencesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The view model setter ignores an unchanged value, so the write-back from
            // On_ViewModel_PropertyChanged stops there instead of bouncing back and forth.
            if (e.PropertyName == nameof(WellPreferences.HideEmptyWells) && m_viewModel != null) { m_viewModel.HideEmptyWells = WellPreferences.HideEmptyWells; }
        }

        public void Dispose()
        {
            WellPreferences.PropertyChanged -= WellPreferencesPropertyChanged;
            m_viewModel.PropertyChanged -= On_ViewModel_PropertyChanged;
            if (m_viewerContext != null)
            {
                m_viewerContext.DocumentChanged -= ViewerContext_DocumentChanged;
                m_viewerContext.ScopeChanged -= ViewerContext_ScopeChanged;
            }
            if (m_document != null)
            {
                m_document.WellPlateChanged -= Document_WellPlateChanged;
                m_document.ScopeRemoved -= Document_ScopeCountChanged;
                m_document.ScopeAdded -= Document_ScopeCountChanged;
            }
        }

        public calnera.browser.ViewerContext ViewerContext
        {
            get { return m_viewerContext; }
            set
            {
                if (m_viewerContext == value)
                    return;

                if (m_viewerContext != null)
                {
                    m_viewerContext.DocumentChanged -= ViewerContext_DocumentChanged;
                    m_viewerContext.ScopeChanged -= ViewerContext_ScopeChanged;
                }
                m_viewerContext = value;
                if (m_viewerContext != null)
                {
                    m_viewerContext.DocumentChanged += ViewerContext_DocumentChanged;
                    m_viewerContext.ScopeChanged += ViewerContext_ScopeChanged;
                }

                // With the same document only the selection is resynced from the current scope; a
                // different or null document goes through the full reload. A null context with no
                // document passes null, which clears the selection.
                if (m_document == m_viewerContext?.getDocument())
                    On_ScopeChanged(m_viewerContext?.getStackViewModel()?.getScope()?.Id);
                else
                    SetDocument(m_viewerContext?.getDocument());
            }
        }

        private void On_ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(WellPickerViewModel.SelectedFieldItem):
                case nameof(WellPickerViewModel.SelectedWell):
                    On_WellField_Selected();
                    break;
                case nameof(WellPickerViewModel.SelectedWellImageType):
                    OnImageTypeChanged();
                    break;
                case nameof(WellPickerViewModel.HideEmptyWells):
                    WellPreferences.HideEmptyWells = m_viewModel.HideEmptyWells;
                    break;
            }
        }

        /// <summary>
        /// Runs only for user changes: reads the selected well and field as a plate position, looks
        /// up its descriptor and switches the viewer scope to that image. A position without a well
        /// or without an image id is ignored.
        /// </summary>
        void On_WellField_Selected()
        {
            if (m_suspendUpdate == 0)
            {
                var wellPos = GetSelectedWellPosition();
                WellDescriptor wellDescr = m_wellPlateDesc?.GetWell(wellPos);

                if (wellDescr?.ImageId == null)
                    return;

                var img = m_viewerContext?.getDocument()?.ImageContainer.GetImage(wellDescr.ImageId);
                if (img != null)
                    calnera.browser.commands.StackViewModelCommands.SetScope(m_viewerContext, img);
            }
        }

        /// <summary>
        /// Rebuilds the grid for the newly chosen image and projection type, then asks WellUtils
        /// for the well that matches the current scope under that type and shows its image if it
        /// has an id.
        /// </summary>
        void OnImageTypeChanged()
        {
            if (m_document is null || m_viewerContext is null)
                return;

            var wellImgType = m_viewModel.SelectedWellImageType;
            if (wellImgType is null)
                return;

            var wellPlateDesc = m_document.ImageContainer.WellPlate;
            if (wellPlateDesc is null)
                return;

            string imgType = wellImgType.ImageType;
            string projType = wellImgType.ProjectionType;

            // The reload reads SelectedWellImageType, so running it here makes the grid show the
            // wells of the new type.
            LoadWellPlateDescriptor(wellPlateDesc);

            var wellDescr = WellUtils.GetWellForImageTypeSwitch(wellPlateDesc, m_viewerContext.getStackViewModel().getScope().Id, imgType, projType);

            if (wellDescr?.ImageId != null)
            {
                var img = m_document.ImageContainer.GetImage(wellDescr.ImageId);
                calnera.browser.commands.StackViewModelCommands.SetScope(m_viewerContext, img);
            }
        }
        private void ViewerContext_DocumentChanged(object sender, calnera.browser.DocumentChangedEventArgs args)
        {
            SetDocument(args.NewDocument);
        }

        private void SetDocument(calnera.browser.Document document)
        {
            // The body runs inside the RunAsync delegate rather than inline, so it works on
            // m_document and the view model as they are when the delegate executes.
            calnera.BrowserUI.RunAsync(() =>
            {
                ++m_suspendUpdate;

                // Subscriptions move only when the document really changes; reloads from
                // WellPlateChanged or scope add/remove pass the current document and just rebuild.
                if (m_document != document)
                {
                    if (m_document != null)
                    {
                        m_document.WellPlateChanged -= Document_WellPlateChanged;
                        m_document.ScopeRemoved -= Document_ScopeCountChanged;
                        m_document.ScopeAdded -= Document_ScopeCountChanged;
                    }
                    m_document = document;
                    if (m_document != null)
                    {
                        m_document.WellPlateChanged += Document_WellPlateChanged;
                        m_document.ScopeRemoved += Document_ScopeCountChanged;
                        m_document.ScopeAdded += Document_ScopeCountChanged;
                    }
                }

                var wellPlateDesc = document?.ImageContainer.WellPlate;
                // A plate with zero fields is treated like no plate and clears the panel.
                if (wellPlateDesc != null && wellPlateDesc.FieldCount > 0)
                {
                    // Picks the first item of the field list still in the view model;
                    // LoadWellPlateDescriptor may then replace both list and selection from the
                    // active scope.
                    m_viewModel.SelectedFieldItem = m_viewModel.FieldItems.FirstOrDefault();
                    LoadWellPlateDescriptor(wellPlateDesc);
                    var activeScopeId = m_viewerContext?.getStackViewModel()?.getScope();
                    if (activeScopeId != null)
                        On_ScopeChanged(activeScopeId.Id);
                }
                else
                {
                    LoadWellPlateDescriptor(null);
                    m_viewModel.SelectedFieldItem = null;
                }
                --m_suspendUpdate;
            }
          );
        }

        /// <summary>
        /// Builds the field list for the well under the current scope; field names that
        /// FieldNameToIndex cannot parse are left out. Without a stack view model nothing changes,
        /// and with no well for the scope the list is emptied.
        /// </summary>
        private void UpdateFieldItems(IWellPlateDescriptor wellPlateDescriptor)
        {
            calnera.ImageAbstraction.WellDescriptor wellDescr = null;
            var svm = m_viewerContext?.getStackViewModel();
            if (svm == null)
                return;
            var scope = svm.getScope();
            if (scope != null)
                wellDescr = wellPlateDescriptor.GetWell(scope.Id);

            if (wellDescr != null)
            {
                List<WellFieldItem> allFieldNames = new List<WellFieldItem>();
                foreach (var fieldName in WellUtils.GetAllFieldNamesForWell(wellPlateDescriptor, wellDescr))
                {
                    if (WellUtils.FieldNameToIndex(fieldName, out int idx))
                    {
                        allFieldNames.Add(new WellFieldItem(idx, fieldName));
                    }
                }

                int selectedIndex = wellDescr.Position.Field;
                m_viewModel.FieldItems = allFieldNames;
                // Selects the item carrying the scope's own field index, or null if no parsed name
                // has it.
                m_viewModel.SelectedFieldItem = allFieldNames.FirstOrDefault(item => item.Field == selectedIndex);
            }
            else
            {
                m_viewModel.FieldItems = new();
            }

        }


        /// <summary>
        /// A null descriptor resets every grid property to empty. Otherwise the grid gets one null
        /// WellItem slot and one WellStack per cell, and only wells whose image and projection type
        /// equal the selected WellImageType are placed. With no selection both types are null, so
        /// only wells with null types match.
        /// </summary>
        private void LoadWellPlateDescriptor(IWellPlateDescriptor wellPlateDescriptor)
        {
            if (wellPlateDescriptor == null)
            {
                m_wellCollection = new List<WellStack>();
                m_wellPlateDesc = null;
                m_fieldCount = 0;
                m_viewModel.FieldItems = new List<WellFieldItem>();
                m_viewModel.Wells = new List<WellItem>();
                m_viewModel.WellImageTypes = Array.Empty<WellImageType>();
                m_viewModel.HasFields = false;
                m_viewModel.WellPlateSize = new DimensionSize(0, 0);
                m_viewModel.IsWellDataSet = false;
                return;
            }
            m_wellPlateDesc = wellPlateDescriptor;
            m_fieldCount = wellPlateDescriptor.FieldCount;
            m_viewModel.HasFields = wellPlateDescriptor.FieldCount > 1;
            m_viewModel.WellPlateSize = new DimensionSize(wellPlateDescriptor.Size.Columns, wellPlateDescriptor.Size.Rows);
            m_viewModel.IsWellDataSet = true;

            m_viewModel.WellImageTypes = WellUtils.GetAllWellImageTypes(wellPlateDescriptor);

            UpdateFieldItems(wellPlateDescriptor);

            // Note: the wells are added to the list with column move fast index (wells 001-096 -> wwId 0-95)
            List<WellItem> wells = Enumerable.Repeat<WellItem?>(null, wellPlateDescriptor.Size.Columns * wellPlateDescriptor.Size.Rows).ToList();
            // skip empty columns and rows
            List<bool> emptyRows = Enumerable.Repeat(true, wellPlateDescriptor.Size.Rows).ToList();
            List<bool> emptyColumns = Enumerable.Repeat(true, wellPlateDescriptor.Size.Columns).ToList();

            var wellcoords = new List<WellStack>(wellPlateDescriptor.Size.Rows * wellPlateDescriptor.Size.Columns);
            for (int y = 0; y < wellPlateDescriptor.Size.Rows; y++)
            {
                for (int x = 0; x < wellPlateDescriptor.Size.Columns; x++)
                {
                    wellcoords.Add(new WellStack(m_fieldCount, y, x));
                }
            }

            var curSwitchType = m_viewModel.SelectedWellImageType;
            string imgType = curSwitchType?.ImageType;
            string projType = curSwitchType?.ProjectionType;

            var chWells = wellPlateDescriptor.Wells.Where(w => w.Position.ImageType == imgType && w.Position.ProjectionType == projType);

            foreach (var w in chWells)
            {
                int wwId = IndexOf(w.Position);
                if (wwId >= 0)
                {
                    // Example: on a 12-column plate a well at row 1, column 2 gets index 14; its
                    // field goes into that stack, and the cell's WellItem is created once, however
                    // many fields the well has.
                    WellStack ws = wellcoords[wwId];
                    ws.AddField(new WellField(w));

                    emptyRows[ws.Position.Row] = false;
                    emptyColumns[ws.Position.Column] = false;
                    var wid = ws.Position.Row * wellPlateDescriptor.Size.Columns + ws.Position.Column;
                    if (wells[wid] == null)
                        wells[wid] = new WellItem(ws.Position.WellName) { Color = WellItem.DefaultColor };

                }
            }

            // True when at least one row or column has no matching well, so hiding empty wells
            // would change the view.
            m_viewModel.CanHideEmptyWells = emptyRows.Any(r => r) || emptyColumns.Any(c => c);
            m_viewModel.Wells = wells;
            m_wellCollection = wellcoords;
        }

        private void Document_WellPlateChanged(object sender, EventArgs e)
        {
            // Reloads the same document; see the subscription check in SetDocument.
            SetDocument(m_document);
        }

        private void Document_ScopeCountChanged(object sender, calnera.browser.ScopeEventArgs e)
        {
            SetDocument(m_document);
        }

        private void ViewerContext_ScopeChanged(object sender, calnera.browser.ScopeEventArgs e)
        {
            On_ScopeChanged(e.Image?.Id);
        }

        /// <summary>
        /// Selects in the view model the image type, well and field of the well shown by the scope;
        /// an unknown or null scope id clears the well, the field and the field list.
        /// </summary>
        private void On_ScopeChanged(string scopeId)
        {
            calnera.BrowserUI.RunAsync(() =>
            {
                ++m_suspendUpdate;

                var wellPos = GetSelectedWellPosition();
                var newSelectedWell = scopeId == null ? null : m_wellPlateDesc?.GetWell(scopeId);
                
                if (newSelectedWell != null && m_wellPlateDesc != null)
                {
                    // Null when WellImageTypes lacks the well's type pair.
                    m_viewModel.SelectedWellImageType = m_viewModel.WellImageTypes.FirstOrDefault(x => x.ImageType == newSelectedWell.Position.ImageType && x.ProjectionType == newSelectedWell.Position.ProjectionType);

                    UpdateFieldItems(m_wellPlateDesc);
                    int index = IndexOf(newSelectedWell.Position);
                    if (index != -1)
                        m_viewModel.SelectedWell = m_viewModel.Wells[index];

                    m_viewModel.SelectedFieldItem = m_viewModel.FieldItems.FirstOrDefault(item => item.Field == newSelectedWell.Position.Field);
                }
                else
                {
                    m_viewModel.SelectedWell = null;
                    m_viewModel.SelectedFieldItem = null;
                    m_viewModel.FieldItems = new List<WellFieldItem>();
                }

                --m_suspendUpdate;
            }
            );
        }

        /// <summary>
        /// Finds the selected WellItem by reference in Wells and uses that index into
        /// m_wellCollection. It then takes the selected field of that stack, falling back to its
        /// first filled field, and returns WellPos.Undefined() when there is no selected well or no
        /// field.
        /// </summary>
        WellPos GetSelectedWellPosition()
        {
            var ws = m_viewModel.Wells.FindIndex(w => object.ReferenceEquals(w, m_viewModel?.SelectedWell));

            if (ws == -1)
                return WellPos.Undefined();

            WellField curWf = null;
            WellStack stack = m_wellCollection[ws];

            if (m_viewModel.SelectedFieldItem != null)
                curWf = stack?.GetWellField(m_viewModel.SelectedFieldItem.Field);

            if (curWf == null)
                curWf = stack?.GetFirstWellField();

            if (curWf != null)
                return curWf.Position;

            return WellPos.Undefined();
        }

        /// <summary>
        /// Row-major cell index that ignores field and image type; -1 only when no plate is loaded.
        /// Example: 12 columns, row 2, column 5 gives 29.
        /// </summary>
        internal int IndexOf(WellPos wellPos)
        {
            if (m_wellPlateDesc == null)
                return -1;

            // Note: the a stack of well fields for a well is stored with the wellname index
            return (m_wellPlateDesc.Size.Columns * wellPos.Row + wellPos.Column); 
        }
    }


}
