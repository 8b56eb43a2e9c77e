using calnera.ImageAbstraction;

using static calnera.Browser;

using static calnera.BrowserUI;

using calnera.browser;
using calnera.browser.commands;
using calnera.browser.ui;
using calnera.browser.util;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Vision.Wpf.Controls;

using WellPlateEditor.commands;

namespace WellPlateEditor.dialog
{
    /// <summary>
    /// Single-instance tool window that edits the well plate layout of one document; edits go to a
    /// cloned descriptor and reach the document only through undoable commands.
    /// </summary>
    class WellplateEditor
    {
        public static void Open(ViewerContext viewerContext)
        {
            // Only one editor exists at a time; a second Open brings the existing dialog to the
            // front, even if it was opened for another document.
            if (m_instance != null)
            {
                m_instance.Dialog.Activate();
                ScreenWpf.FitOnScreen(m_instance.Dialog);
            }
            else
            {
                // A null context leaves no instance, so the next Open tries again.
                m_instance = viewerContext is not null ? new WellplateEditor(viewerContext) : null;
                if (m_instance?.Dialog == null)
                {
                    m_instance = null;
                }
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<string> m_knownImageTypes = [];
        private System.Collections.ObjectModel.ObservableCollection<string> m_knownProjectionTypes = [];

        private ViewerContext m_viewerContext;
        readonly private Document m_document;
        WellplateDialog Dialog;

        // keep a clone of the currently loaded wellplate, so we can discard modifications "on cancel"
        private WritableWellPlateDescriptor m_wellplate;
        // keep a reference of the wellplate metadata as it currenlty exists within the image file
        // switching between the "saved in file" and the "currently active clone" may not be harmfull for well plate descriptors, as the metadata container omits empty descriptors
        // for toplevel metadata containers the container will throw an exception if attempting to remove the actual wellplate descriptor 
        private IWellPlateDescriptor m_initialWellplate;

        private WellplateDialogModel m_model;

        static WellplateEditor m_instance;

        /// <summary>
        /// If the context, stack model or document is missing, the constructor returns early and no
        /// dialog is shown; Open then does not keep the half-built object in m_instance, so later
        /// Open calls try again.
        /// </summary>
        private WellplateEditor(ViewerContext viewerContext)
        {
            if (viewerContext == null)
            {
                // error
                return;
            }
            m_viewerContext = viewerContext;
            var stackModel = m_viewerContext.getStackViewModel();
            if (stackModel == null)
            {
                // error
                return;
            }
            m_document = stackModel.getDocument();
            if (m_document == null)
            {
                // error
                return;
            }

            var scope = stackModel.getScope();

            // Edits go to a clone, so changes to m_wellplate do not touch the document's
            // descriptor until SaveWellplateMetadata runs a command.
            m_wellplate = LoadWellplate(m_document).Clone();
            // Runs after the clone exists because UpdateImageAndProjectionTypes returns early
            // while m_wellplate is null.
            UpdateImageAndProjectionTypes();
            // Read after the clone, so this holds the document's own descriptor (or a new empty
            // one), used by Revert and as each entry's saved reference.
            m_initialWellplate = LoadWellplate(m_document);


            m_model = new WellplateDialogModel()
            {
                AutoAssignCommand = new RelayCommand(AutoAssign_Execute),
                SaveChangesCommand = new RelayCommand(SaveChanges_Execute),
                ClearAllCommand = new RelayCommand(ClearAll_Execute, ClearAll_CanExecute),
                RevertChangesCommand = new RelayCommand(RevertChanges_Execute)
            };
            m_model.EditorDialogName = WellplateDialogModel.DefaultEditorDialogName + " - " + m_document.getFileName();
            m_model.InitializeWellplateType(m_wellplate.Size.Count);
            m_model.InitializeItems(CreateWellEntryList(m_wellplate));
            // Every valid edit is saved at once as an undoable command; an edit that leaves any
            // error or warning stays only in the dialog.
            m_model.PropertyChanged += (sender, e) =>
            {
                if (sender != m_model)
                    return;

                switch (e.PropertyName)
                {
                    case nameof(WellplateDialogModel.CurrentWellplateType):
                        // Only the chosen plate type sets the size here; wells beyond it are not
                        // counted, so the validation below can flag them.
                        UpdateWellplateSize(autoenlarge: false);
                        ValidateWellPositions();
                        if (HasNoErrorOrWarning)
                        {
                            SaveItems();
                        }
                        break;
                    case nameof(WellplateDialogModel.LastModifiedItem):
                        ValidateWellPosition(m_model.LastModifiedItem);
                        if (HasNoErrorOrWarning)
                        {
                            SaveItems();
                        }
                        break;
                    case nameof(WellplateDialogModel.CurrentItem):
                        // change active scope in viewer
                        if (m_model.CurrentItem != null)
                        {
                            SwitchToImageset(m_model.CurrentItem.ImagesetId);
                        }
                        break;
                }
            };
            // Undo, redo and edits from elsewhere reach the dialog through this event; it is
            // removed again in Dialog.Closed.
            m_document.WellPlateChanged += Document_WellPlateChanged;

            // Runs before the dialog exists, so the first CurrentItem change can already switch
            // the viewer scope.
            m_model.SetCurrentItem(scope?.Id);

            Dialog = new()
            {
                ShowInTaskbar = false,
                DataContext = m_model,
            };

            // handle global events that may require to close this dialog
            calnera.BrowserUI.ViewerManager.ViewerContextDisposing += HandleViewerContextDisposing;
            // Activating another viewer on the same document moves the dialog to that viewer's
            // scope events.
            calnera.BrowserUI.ViewerManager.ViewerContextActivated += HandleViewerContextActivated;
            calnera.Browser.DocumentHandler.DocumentAboutToClose += HandleDocumentAboutToClose;
            SetViewerContext(viewerContext);

            Dialog.Closed += (sender, e) =>
            {
                // Every handler added in the constructor is removed here so the closed editor no
                // longer receives events, and m_instance is cleared so Open builds a new one.
                m_document.WellPlateChanged -= Document_WellPlateChanged;

                calnera.Browser.DocumentHandler.DocumentAboutToClose -= HandleDocumentAboutToClose;

                calnera.BrowserUI.ViewerManager.ViewerContextActivated -= HandleViewerContextActivated;
                calnera.BrowserUI.ViewerManager.ViewerContextDisposing -= HandleViewerContextDisposing;

                SetViewerContext(null);
                m_instance = null;
            };

            WindowManager.OpenToolWindow(Dialog);
        }

        /// <summary>
        /// Moves the DocumentClosing and ScopeChanged subscriptions from the old context to the new
        /// one; null only unsubscribes.
        /// </summary>
        private void SetViewerContext(ViewerContext viewerContext)
        {
            if (m_viewerContext != null)
            {
                m_viewerContext.DocumentClosing -= ViewerContext_DocumentClosing;
                m_viewerContext.ScopeChanged -= ViewerContext_ScopeChanged;
            }

            m_viewerContext = viewerContext;

            if (m_viewerContext != null)
            {
                m_viewerContext.DocumentClosing += ViewerContext_DocumentClosing;
                m_viewerContext.ScopeChanged += ViewerContext_ScopeChanged;

                var stackModel = m_viewerContext.getStackViewModel();
                if (stackModel != null)
                {
                    m_model.SetCurrentItem(stackModel.getScope()?.Id);
                }
            }
        }

        /// <summary>
        /// Automatically assigns well positions based on file names or metadata.
        /// </summary>
        private void AutoAssign_Execute(object parameter)
        {
            // Afterwards this count is compared with the new sample count to tell whether auto
            // assignment found anything.
            int oldSampleCount = m_wellplate?.SampleCount ?? 0;
            List<WellEntryModel> well = [];
            int imagesetCount = m_document.ImageContainer.ImageCount;
            for (int i = 0; i < imagesetCount; ++i)
            {
                var image = m_document.ImageContainer.GetImageAt(i);
                var name = image.Name;

                // search for a  pattern in the form of [A-Z]+/[0-9]+
                // either include "Well" or use an initial non-greedy expression which will be the start of the name if no match for Well was found
                var wellDescriptor = m_wellplate?.Wells.Where(wd => wd.ImageId.Equals(image.Id)).FirstOrDefault();

                // Wells that already have a defined position are kept; only unassigned image sets
                // are parsed from their names.
                if (wellDescriptor == null || wellDescriptor.Position.IsUndefined())
                {
                    // The first pattern needs "Well" or "well" followed by letters, digits and a
                    // separator. The fallback takes the first letters and digits in the name, so
                    // "Plate1_B03" gives "B03" from the first pattern's group captures only if
                    // "Well" is present, otherwise from the fallback.
                    Match match = Regex.Match(name, @"(?s)[wW]ell.*?([A-Z]+)[\s\-\/]*(\d+)[\s.,\-_\/]+");
                    if (!match.Success)
                    {
                        match = Regex.Match(name, @"(?s)^.*?([A-Z]+)[\s\-\/]*(\d+)");
                    }
                    if (match.Success)
                    {
                        string posString = match.Groups[1].Value + match.Groups[2].Value;
                        WellPos well_pos = WellPos.Parse(posString);
                        if (!well_pos.IsUndefined())
                        {
                            // try to find a field of view
                            match = Regex.Match(name, @"(?i)field\D+(\d+)");
                            if (match.Success)
                            {
                                try
                                {
                                    // Field numbers in names count from 1 and are stored from 0,
                                    // so "field 3" becomes 2; 0 or less is clamped to 0, and a
                                    // number too large for int is ignored.
                                    well_pos.Field = Math.Max(int.Parse(match.Groups[1].Value) - 1, 0);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                // found no field of view, assign first field without image
                                var existing = well
                                    .Where(w => w.WellDescriptor != null
                                        && w.WellDescriptor.Position.Column == well_pos.Column
                                        && w.WellDescriptor.Position.Row == well_pos.Row);
                                // Only entries built earlier in this loop are checked, so image
                                // sets at the same well without a field number get fields 0, 1, 2
                                // in image order.
                                if (existing.Any())
                                {
                                    int field = existing.Max(f => f.WellDescriptor.Position.Field);
                                    well_pos.Field = field + 1;
                                }
                            }
                            wellDescriptor = new WellDescriptor(well_pos, image.Id, null, null, null);
                        }
                    }
                }

                var e = wellDescriptor == null ? CreateWellEntry(image.Id) : CreateWellEntry(wellDescriptor);
                well.Add(e);
            }

            // Type 0 is set before the items and the validation, so positions are not checked
            // against a fixed plate size and the plate grows to fit them.
            m_model.InitializeWellplateType(0);
            m_model.InitializeItems(well);
            UpdateWellplate();
            ValidateWellPositions();

            // Only errors block the save here, not warnings, unlike the property-change path.
            if (!m_model.Items.Where(x => x.HasError).Any())
            {
                // save the wellplate to persist auto assignment
                SaveItems();
            }
            // reset scope after auto assignment
            var stackModel = m_viewerContext.getStackViewModel();
            if (stackModel != null)
            {
                var image = stackModel.getScope();
                m_model.SetCurrentItem(image?.Id);
            }
            // The message is shown only if the count did not change and not every image set has a
            // well, so a run where everything was already assigned stays silent.
            if (m_wellplate.SampleCount == oldSampleCount && m_wellplate.SampleCount != imagesetCount)
            {
                MessageBox.Show(
                    "The automatic assignment did not produce any new result.\n" +
                    "Unable to find additional well assignments from the name of the imagesets. Please edit each imageset manually.",
                    "Auto Assign without Result",
                    MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Saves changes to the dialog.
        /// </summary>
        void SaveChanges_Execute(object parameter)
        {
            // SaveItems runs first so the reloaded reference holds the descriptor that was just
            // saved.
            SaveItems();

            // change saved reference to metadata, as metadata has changed
            m_initialWellplate = LoadWellplate(m_document);

            m_model.InitializeWellplateType(m_wellplate.Size.Count);
            m_model.InitializeItems(CreateWellEntryList(m_wellplate));
        }

        void RevertChanges_Execute(object parameter)
        {
            // An empty saved state is restored by removing the metadata rather than writing an
            // empty descriptor.
            if (m_initialWellplate == null || m_initialWellplate.SampleCount == 0)
            {
                // remove wellplate
                RemoveWellplateMetadata(m_document);
            }
            else
            {
                // recover saved setup
                SaveWellplateMetadata(m_document, m_initialWellplate);
            }
            // update local reference after "saving"
            m_initialWellplate = LoadWellplate(m_document);
        }

        /// <summary>
        /// Implements the clear all command.
        /// </summary>
        private bool ClearAll_CanExecute(object parameter)
        {
            // Enabled while at least one entry is not a plain image set entry.
            return m_model.Items.Where(e => !e.IsImageset).Any();
        }

        /// <summary>
        /// Implements the clear all command.
        /// </summary>
        private void ClearAll_Execute(object parameter)
        {
            // Model reset comes first; the removal command then raises WellPlateChanged. Removal
            // does nothing if the stored plate has an empty size.
            m_model.InitializeWellplateType(0);
            m_model.InitializeItems(CreateWellEntryList(null));
            RemoveWellplateMetadata(m_document);
        }

        private void ViewerContext_ScopeChanged(object sender, ScopeEventArgs e)
        {
            m_model.SetCurrentItem(e.Image.Id);
        }

        private void ViewerContext_DocumentClosing(object source, DocumentClosingEventArgs e)
        {
            if (m_instance == null || Dialog == null)
            {
                return;
            }
            Dialog.Close();
        }

        private void HandleViewerContextActivated(ViewerContext viewerContext)
        {
            if (viewerContext.getDocument() == m_document)
            {
                SetViewerContext(viewerContext);
            }

        }

        private void HandleDocumentAboutToClose(object sender, DocumentEventArgs e)
        {
            // assume the context wants to get destroyed
            if (e.Document == m_document && m_instance != null && Dialog != null)
            {
                Dialog.Close();
            }
        }

        // assume that the context is the one that opened the settings and is now destroyed
        private void HandleViewerContextDisposing(ViewerContext viewerContext)
        {
            // close if the current viewer context gets deleted
            if (m_viewerContext == viewerContext && m_instance != null && Dialog != null)
            {
                Dialog.Close();
            }
        }

        private void Document_WellPlateChanged(object sender, EventArgs e)
        {
            // allow delegates from within the Document object handling WellPlateChanged to finish first,
            // in case those alter the metadata and for example invoke RaiseImageChanged
            Task.Delay(500).ContinueWith(t => 
                calnera.BrowserUI.RunAsync(() => UpdateFromMetadata()));
        }

        /// <summary>
        /// The model is rebuilt only if the document's descriptor differs from the working clone,
        /// so the dialog's own saves do not reset the grid.
        /// </summary>
        private void UpdateFromMetadata()
        {
            var wellplate = LoadWellplate(m_document);
            if (wellplate == null)
            {
                return;
            }
            if (!wellplate.Equals(m_wellplate))
            {
                m_wellplate = wellplate.Clone();
                m_model.InitializeItems(CreateWellEntryList(m_wellplate));
                m_model.InitializeWellplateType(m_wellplate.Size.Count);
                var stackModel = m_viewerContext.getStackViewModel();
                if (stackModel != null)
                {
                    var scope = stackModel.getScope();
                    // Unlike AutoAssign, this uses scope without a null check.
                    m_model.SetCurrentItem(scope.Id);
                }
            }
        }

        private void SwitchToImageset(string scopeId)
        {
            var othercontext = m_document.ImageContainer.GetImage(scopeId);
            StackViewModelCommands.SetScope(m_viewerContext, othercontext);
        }

        /// <summary>
        /// Checks the integrity of the given entries' wellplate assignment.
        /// E.g. these must be between the borders of the wellplate size.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns>True without error. False if errors occurred.</returns>
        private bool ValidateWellPosition(WellEntryModel entry)
        {
            // in automatic mode wells may be placed according to metadata
            if (m_model.IsWellplateTypeAuto)
            {
                entry.ClearWarning();
                return true;
            }

            if (entry.WellDescriptor == null || !entry.WellDescriptor.IsValid)
            {
                entry.ClearWarning();
                return true;
            }
            WellPos pos = entry.WellDescriptor.Position;
            if (pos.IsUndefined())
            {
                entry.ClearWarning();
                return true;
            }

            // Row and column count from 0, so on an 8 x 12 plate row 8 or column 12 is already
            // outside.
            if (pos.Column >= m_wellplate.Size.Columns || pos.Row >= m_wellplate.Size.Rows)
            {
                entry.SetWarning("Well position is outside of configured well plate size.");
                return false;
            }

            entry.ClearWarning();
            return true;
        }

        private void ValidateWellPositions()
        {
            foreach (var item in m_model.Items)
            {
                ValidateWellPosition(item);
            }
        }

        /// <summary>
        /// Any single error or warning blocks the automatic save on edit.
        /// </summary>
        private bool HasNoErrorOrWarning
        {
            get
            {
                foreach (var item in m_model.Items)
                {
                    if (item.HasError || item.HasWarning)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// With autoenlarge the size covers the largest used row and column plus one; a fixed plate
        /// type is the lower bound. For an unknown count the rows are sqrt(count * 2/3): 150 gives
        /// 10 rows and 15 columns. Counts 0 and 1 give 0 rows, so the division then throws.
        /// </summary>
        private void UpdateWellplateSize(bool autoenlarge)
        {
            int rows = 0;
            int cols = 0;
            if (autoenlarge)
            {
                foreach (var well in m_wellplate.Wells)
                {
                    rows = Math.Max((well.Position.Row + 1), rows);
                    cols = Math.Max((well.Position.Column + 1), cols);
                }
            }
            if (!m_model.IsWellplateTypeAuto)
            {
                int wellCount = m_model.CurrentWellplateTypeCount;
                int standardRows, standardCols;
                if (WellSize.StandardPlateDefinitions.TryGetValue(wellCount, out var wellSize))
                {
                    standardRows = wellSize.Rows;
                    standardCols = wellSize.Columns;
                }
                else
                {
                    standardRows = (int)Math.Sqrt(wellCount * 2.0 / 3.0);
                    standardCols = wellCount / standardRows;
                }
                rows = Math.Max(standardRows, rows);
                cols = Math.Max(standardCols, cols);
            }
            m_wellplate.Size = new WellSize(rows, cols);
        }

        private void UpdateWellplate()
        {
            // With no entries the working plate and its size stay as they are.
            if (!m_model.Items.Any())
            {
                // well plate remains unmodified
                return;
            }

            // update well plate with information
            m_model.Items.ToList().ForEach(w =>
            {
                // Entries without a position remove their image set's well, so clearing a cell
                // removes the well on save.
                if (w.WellDescriptor == null || w.WellDescriptor.Position.IsUndefined())
                {
                    m_wellplate.RemoveWell(w.ImagesetId);
                }
                else
                {
                    m_wellplate.SetWell(w.WellDescriptor);
                }
            });

            UpdateImageAndProjectionTypes();
            UpdateWellplateSize(autoenlarge: true);
        }

        /// <summary>
        /// Only save well plate if entries exist
        /// </summary>
        private void SaveItems()
        {
            if (!m_model.Items.Any())
            {
                return;
            }

            UpdateWellplate();
            // The image-type lists and size are refreshed in UpdateWellplate before the command
            // copies the plate.
            SaveWellplateMetadata(m_document, m_wellplate, null);
        }

        /// <summary>
        /// Populates the datagrid with entries based the given model or from the data within
        /// the document.
        /// </summary>
        /// <param name="wellplate"></param>
        private IList<WellEntryModel> CreateWellEntryList(IWellPlateDescriptor wellplate)
        {
            List<WellEntryModel> well = [];
            int imagesetCount = m_document.ImageContainer.ImageCount;
            for (int i = 0; i < imagesetCount; ++i)
            {
                var scope = m_document.ImageContainer.GetImageAt(i);
                var wellDescriptor = wellplate?.Wells.Where(wd => wd.ImageId.Equals(scope.Id)).FirstOrDefault();
                var e = wellDescriptor == null ? CreateWellEntry(scope.Id) : CreateWellEntry(wellDescriptor);
                well.Add(e);
            }
            return well;
        }

        private WellEntryModel CreateWellEntry(WellDescriptor well)
        {
            var scopeId = well.ImageId;
            return CreateWellEntry(scopeId, well);
        }

        private WellEntryModel CreateWellEntry(string scopeId)
        {
            return CreateWellEntry(scopeId, null);
        }

        private WellEntryModel CreateWellEntry(string scopeId, WellDescriptor well)
        {
            if (scopeId == null)
            {
                throw new ArgumentNullException(nameof(scopeId));
            }

            // GetImage must find the id; the name comes straight from its result.
            WellEntryModel e = new(scopeId)
            {
                Imageset = m_document.ImageContainer.GetImage(scopeId).Name,
                KnownImageTypes = m_knownImageTypes,
                KnownProjectionTypes = m_knownProjectionTypes,
            };

            // initialize without yet raising property changed, as non-propertychanged will have a different set of
            // initial values due to other state of document and/or user interaction
            e.InitializeWithWell(well, m_initialWellplate.GetWell(scopeId));
            return e;
        }

        /// <summary>
        /// Loads the well plate descriptor of the given document.
        /// If the given document is <em>null</em> then <em>null</em> is returned.
        /// If no well plate was defined then an empty descriptor is returned.
        /// </summary>
        private IWellPlateDescriptor LoadWellplate(Document document)
        {
            if (document == null)
            {
                return null;
            }
            IWellPlateDescriptor wellplate = document.ImageContainer.WellPlate;
            // Callers never get null for an existing document; with no plate in the file they get
            // a new empty descriptor.
            wellplate ??= new WritableWellPlateDescriptor();
            return wellplate;
        }

        /// <summary>
        /// Saves well information <em>well</em> of the given document.
        /// All wells not defined in <em>well</em> are preserved.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="well"></param>
        void SaveWellplateMetadata(Document document, WritableWellPlateDescriptor wellplate, WellDescriptor well)
        {
            if (document == null)
            {
                // error
                return;
            }

            if (well == null && wellplate == null)
            {
                return;
            }

            // If only a single well is given, it is applied to a clone of the stored plate so all
            // other wells stay.
            wellplate ??= LoadWellplate(document).Clone();
            if (well != null)
            {
                if (well.Position.IsUndefined())
                {
                    wellplate.RemoveWell(well.ImageId);
                }
                else
                {
                    wellplate.SetWell(well);
                }
            }

            SaveWellplateMetadata(document, wellplate);
        }

        void SaveWellplateMetadata(Document document, IWellPlateDescriptor wellplate)
        {
            // Saving a descriptor equal to the stored one is skipped, so no empty undo entry is
            // added.
            if (LoadWellplate(document).Equals(wellplate))
            {
                return;
            }
            // The command keeps a clone, so later edits to the working plate do not change what
            // undo/redo apply.
            calnera.Browser.ExecuteCommand(new SaveWellplateMetadataCommand(document, wellplate.Clone()));
        }

        void RemoveWellplateMetadata(Document document)
        {
            if (document == null)
            {
                // error
                return;
            }
            calnera.Browser.ExecuteCommand(new RemoveWellplateMetadataCommand(document));
        }

        /// <summary>
        /// The collections are cleared and refilled in place, because every entry holds a reference
        /// to the same two lists.
        /// </summary>
        void UpdateImageAndProjectionTypes()
        {
            if (m_wellplate == null)
            {
                return;
            }
            WellImageType[] wellTypes = WellUtils.GetAllWellImageTypes(m_wellplate);
            m_knownImageTypes.Clear();
            foreach (var entry in wellTypes.Select(t => t.ImageType).Where(t => !string.IsNullOrEmpty(t)).Distinct())
            {
                m_knownImageTypes.Add(entry);
            }
            m_knownProjectionTypes.Clear();
            foreach (var entry in wellTypes.Select(t => t.ProjectionType).Where(t => !string.IsNullOrEmpty(t)).Distinct())
            {
                m_knownProjectionTypes.Add(entry);
            }
        }
    }
}
