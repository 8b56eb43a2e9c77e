/*
 * Keeps one object grid view in step with its data: source changes, content-mode switches, drill
 * navigation and summary settings all start background jobs whose results are applied back on the
 * UI thread. A full load runs as a chain in which the tag filter items load first, then the
 * objects, and the objects' finish handler assigns the data and reloads the summary. Every job
 * shares one family object, so CancelTasks stops them together, and each kind of job is tagged
 * with its own rule object. A suspend counter mutes source change events while SetContentMode
 * edits the selection, and SetContentMode then starts a single load itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser.jobs;
using calnera.gridview;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstoreui.data;
using Vision.ProductUsage;

namespace calnera.objectstoreui.dialog
{
    class ObjectGridViewController
    {
        /// <summary>
        /// Family token passed to every job built in ScheduleJob; CancelTasks cancels by this
        /// object.
        /// </summary>
        private readonly object m_jobFamily = new object();
        /// <summary>
        /// The three rule objects mark the kind of job. ScheduleJob compares them by reference to
        /// name the job, and the summary rule lets summary jobs be cancelled without touching the
        /// others.
        /// </summary>
        private readonly SelfConflictRule m_loadObjectsRule = new SelfConflictRule();
        private readonly SelfConflictRule m_loadTagsRule = new SelfConflictRule();
        private readonly SelfConflictRule m_loadSummaryRule = new SelfConflictRule();
        private ObjectDataModel m_dataModel;
        private ObjectGridViewModel m_viewModel;
        private FilterSettingsViewModel m_tagFilterModel;
        private readonly int m_viewIndex;
        /// <summary>
        /// While nonzero, OnObjectsourceChanged ignores source change events.
        /// </summary>
        private int m_suspendUpdate;

        /// <summary>
        /// The filter model is built on the same data model as the grid. Both subscriptions stay in
        /// place for the controller's lifetime, because no code here removes them.
        /// </summary>
        public ObjectGridViewController(int viewIndex, ObjectGridViewModel viewModel)
        {
            m_viewIndex = viewIndex;
            m_dataModel = viewModel.DataModel;
            m_viewModel = viewModel;
            m_tagFilterModel = new FilterSettingsViewModel(m_dataModel);

            m_dataModel.Source.Changed += OnObjectsourceChanged;
            m_viewModel.ColumnsChanged += OnColumnListChanged;
        }

        public ObjectDataModel DataModel
        {
            get
            {
                return m_dataModel;
            }
        }

        public ObjectReferenceSource Source
        {
            get
            {
                return m_dataModel.Source;
            }
        }

        public ObjectGridViewModel GridViewModel
        {
            get
            {
                return m_viewModel;
            }
        }

        public ObjectPageLoader FeatureLoader
        {
            get
            {
                return m_dataModel.FeatureLoader;
            }
        }

        public FilterSettingsViewModel FilterModel
        {
            get
            {
                return m_tagFilterModel;
            }
        }

        public string Status { get; set; }

        public int ViewIndex
        {
            get
            {
                return m_viewIndex;
            }
        }

        /// <summary>
        /// Switches the content mode and parent ids in one UI step, then starts one full load with
        /// the new mode and a tag reload (sortOnly false). Disabled mode also turns off the source.
        /// </summary>
        public void SetContentMode(ObjectDataContentMode contentMode, long[] parentIds)
        {
            BrowserUI.RunUI(delegate
            {
                // Raised so that the selection edits below do not each trigger their own load
                // through OnObjectsourceChanged.
                m_suspendUpdate++;

                m_dataModel.Source.IsEnabled = contentMode != ObjectDataContentMode.Disabled;
                m_dataModel.ContentMode = contentMode;
                m_dataModel.Source.UpdateSelection(delegate (ObjectSelection sel)
                {
                    // In Parents mode, an object type that is not among the parent types is
                    // cleared, so the selection does not keep a type that the mode cannot show.
                    if (contentMode == ObjectDataContentMode.Parents
                        && sel.ObjectType.HasValue
                        && !ObjectTypes.AllParentObjects.Any(x => x == sel.ObjectType))
                    {
                        sel.ObjectType = null;
                    }
                    sel.ParentIds = parentIds;
                });

                // Lowered before the explicit load below, which stands in for the loads the muted
                // events would have started.
                m_suspendUpdate--;

                // A new description built from the current one carries the new content mode into
                // the load, since m_dataModel.ContentMode alone is not read by this overload.
                var sortDescription = new GridViewDescription(m_viewModel.ViewDescription);
                sortDescription.DataViewType = contentMode;
                BeginLoadObjects(sortDescription, false);
            });
        }

        public void RefreshSummary()
        {
            BrowserUI.RunUI(delegate
            {
                if (m_viewModel.SummaryModel.IsEnabled)
                {
                    BeginLoadSummary();
                }
            });
        }

        /// <summary>
        /// Applies summary settings, then loads the summary when it is enabled or cancels pending
        /// summary jobs when it is not.
        /// </summary>
        public void ConfigureSummary(SummarySetting settings, bool logUsage = true)
        {
            BrowserUI.RunUI(delegate
            {
                // Logging must come before Configure, because LogProductUsage compares the new
                // settings against the model's still-old values.
                if (logUsage)
                {
                    LogProductUsage(settings);
                }

                var model = m_viewModel.SummaryModel;
                model.Configure(settings);
                m_viewModel.UpdateSummaryItems();

                if (model.IsEnabled)
                {
                    BeginLoadSummary();
                }
                else
                {
                    Browser.JobManager.cancelJobs(m_loadSummaryRule);
                }
            });
        }

        /// <summary>
        /// Logs one event for each of the three settings that differs from the model. For example,
        /// enabling the summary on view 2 logs "objectstoreui.enablesummary.view2"; unchanged
        /// settings log nothing.
        /// </summary>
        private void LogProductUsage(SummarySetting settings)
        {
            var model = m_viewModel.SummaryModel;
            if (settings.IsEnabled != model.IsEnabled)
            {
                ProductUsage.LogEvent("action_run",
                    settings.IsEnabled
                        ? $"objectstoreui.enablesummary.view{m_viewIndex}"
                        : $"objectstoreui.disablesummary.view{m_viewIndex}",
                    "objects_dialog");
            }

            if (settings.ShowBarchart != model.ShowBarchart)
            {
                ProductUsage.LogEvent("action_run",
                    settings.ShowBarchart
                        ? $"objectstoreui.showsummarybarchart.view{m_viewIndex}"
                        : $"objectstoreui.hidesummarybarchart.view{m_viewIndex}",
                    "objects_dialog");
            }

            if (settings.SelectedOnly != model.SelectedOnly)
            {
                ProductUsage.LogEvent("action_run",
                    settings.SelectedOnly
                        ? $"objectstoreui.summaryselectedonly.view{m_viewIndex}"
                        : $"objectstoreui.summaryallobjects.view{m_viewIndex}",
                    "objects_dialog");
            }
        }

        /// <summary>
        /// Makes the selected objects the new parents. The previous parents, tags, all-tags value
        /// and type are pushed as a history entry for DrillUp and DrillReset. Nothing happens when
        /// nothing is selected.
        /// </summary>
        public void DrillDown()
        {
            BrowserUI.RunUI(delegate
            {
                long[] objectIds = m_viewModel.SelectionModel.GetObjectIds();
                if (objectIds.Length == 0)
                {
                    return;
                }

                var entry = new DrillDownEntry();
                // The old values are saved and the new ones written in the same update, so the
                // entry matches the state being replaced. Tags are cleared, while AllTags and
                // ObjectType carry over.
                m_dataModel.Source.UpdateSelection(delegate (ObjectSelection sel)
                {
                    entry.ParentIds = sel.ParentIds;
                    entry.Tags = sel.Tags;
                    entry.AllTags = sel.AllTags;
                    entry.ObjectType = sel.ObjectType;

                    sel.ParentIds = objectIds;
                    sel.Tags = null;
                });

                m_dataModel.History.Push(entry);
                m_dataModel.NotifyHistoryChanged();
                m_viewModel.SelectionModel.Clear();
                m_viewModel.SelectionModel.NotifyChanged();
            });
        }

        /// <summary>
        /// Undoes the latest drill-down by popping its entry and restoring all four saved fields.
        /// With empty history it does nothing.
        /// </summary>
        public void DrillUp()
        {
            BrowserUI.RunUI(delegate
            {
                if (m_dataModel.History.Count == 0)
                {
                    return;
                }

                var entry = m_dataModel.History.Pop();
                m_dataModel.NotifyHistoryChanged();

                m_dataModel.Source.UpdateSelection(delegate (ObjectSelection sel)
                {
                    sel.AllTags = entry.AllTags;
                    sel.Tags = entry.Tags;
                    sel.ParentIds = entry.ParentIds;
                    sel.ObjectType = entry.ObjectType;
                });
                m_viewModel.SelectionModel.Clear();
                m_viewModel.SelectionModel.NotifyChanged();
            });
        }

        /// <summary>
        /// Restores the entry that History.Last() yields and empties the history. The entry is read
        /// before Clear, since nothing is left to read afterwards.
        /// </summary>
        public void DrillReset()
        {
            BrowserUI.RunUI(delegate
            {
                if (m_dataModel.History.Count == 0)
                {
                    return;
                }

                var entry = m_dataModel.History.Last();
                m_dataModel.History.Clear();
                m_dataModel.NotifyHistoryChanged();

                m_dataModel.Source.UpdateSelection(delegate (ObjectSelection sel)
                {
                    sel.AllTags = entry.AllTags;
                    sel.Tags = entry.Tags;
                    sel.ParentIds = entry.ParentIds;
                    sel.ObjectType = entry.ObjectType;
                });
                m_viewModel.SelectionModel.Clear();
                m_viewModel.SelectionModel.NotifyChanged();
            });
        }

        /// <summary>
        /// Null makes BeginLoadObjectsOnUI build the description from the current view and content
        /// mode; false also reloads the tag filter items.
        /// </summary>
        public void BeginLoadObjects()
        {
            BeginLoadObjects(null, false);
        }

        public void BeginLoadObjects(GridViewDescription sortDescription, bool sortOnly)
        {
            BrowserUI.RunUI(BeginLoadObjectsOnUI, sortDescription, sortOnly);
        }

        /// <summary>
        /// Runs on the UI thread. It cancels this view's pending jobs, normalises the sort, shows a
        /// placeholder and queues the job chain, then stores the sort as a dialog setting.
        /// </summary>
        void BeginLoadObjectsOnUI(GridViewDescription sortDescription, bool sortOnly)
        {
            Status = "Loading objects...";

            // Cancels every job of this view, including tag and summary jobs, before new ones are
            // queued.
            CancelTasks();

            if (sortDescription == null)
            {
                sortDescription = new GridViewDescription(m_viewModel.ViewDescription);
                sortDescription.DataViewType = m_dataModel.ContentMode;
            }

            // A sort is kept only if a feature column shows that exact feature and value index.
            // For example, a sort on value 1 of feature F while only column F/0 is present resets
            // to unsorted ascending.
            bool hasColumn = false;
            if (sortDescription.SortFeature != null && m_viewModel.FeatureColumns != null)
            {
                hasColumn = m_viewModel.FeatureColumns.Any(column => column.Feature == sortDescription.SortFeature && column.ValueIndex == sortDescription.SortValueIndex);
            }
            if (!hasColumn)
            {
                sortDescription.SortFeature = null;
                sortDescription.SortValueIndex = 0;
                sortDescription.SortDirection = SortDirection.Ascending;
            }

            if (sortDescription.SortFeature != null)
            {
                string valueName = sortDescription.SortFeature.GetValueName(sortDescription.SortValueIndex);
                m_viewModel.NoContentMessage = $"Loading {m_dataModel.GetDescription()} sorted by {valueName} ...";
            }
            else
            {
                m_viewModel.NoContentMessage = $"Loading {m_dataModel.GetDescription()} ...";
            }

            // An empty placeholder is assigned at once, so the grid shows NoContentMessage until
            // the objects job delivers data.
            m_viewModel.AssignData(new AsyncLoadData(m_dataModel.Source, sortDescription));

            var summaryModel = m_viewModel.SummaryModel;
            // The summary is emptied so it stops showing figures for the previous data until
            // OnLoadingObjectsFinished reloads it.
            if (summaryModel.IsEnabled)
            {
                summaryModel.Initialize(new long[0], new FeatureValueReference[0]);
            }

            // The lambda captures the normalised sortDescription, so the background load uses the
            // same sort that the message and settings show.
            Func<IProgressMonitor, AsyncLoadData> beginLoadObjects = monitor => m_viewModel.LoadObjects(sortDescription, monitor);
            // A sort-only load skips the tag reload. Otherwise the objects job is queued from the
            // tags job's UI callback, so it starts only after the new tags are assigned.
            if (sortOnly)
            {
                ScheduleJob(m_loadObjectsRule, beginLoadObjects, OnLoadingObjectsFinished);
            }
            else
            {
                ScheduleJob(m_loadTagsRule, m_tagFilterModel.LoadItems, delegate (List<TagReference> tags)
                {
                    m_tagFilterModel.AssignItems(tags);
                    ScheduleJob(m_loadObjectsRule, beginLoadObjects, OnLoadingObjectsFinished);
                });
            }

            // View index 1 stores the primary order; any other index stores the secondary order. A
            // null SortFeature stores a null FeatureId.
            if (m_viewIndex == 1)
            {
                DialogSortSettings.PrimaryOrderSetting = new SortFeatureSetting
                {
                    FeatureId = sortDescription.SortFeature?.Id,
                    FeatureValue = sortDescription.SortValueIndex,
                    Direction = sortDescription.SortDirection
                };
            }
            else
            {
                DialogSortSettings.SecondaryOrderSetting = new SortFeatureSetting
                {
                    FeatureId = sortDescription.SortFeature?.Id,
                    FeatureValue = sortDescription.SortValueIndex,
                    Direction = sortDescription.SortDirection
                };
            }
        }

        /// <summary>
        /// Cancels any pending summary job first, then returns early when the summary is disabled
        /// or no document exists. The ids come from the selection or from the view, depending on
        /// SelectedOnly.
        /// </summary>
        void BeginLoadSummary()
        {
            Browser.JobManager.cancelJobs(m_loadSummaryRule);

            var summaryModel = m_viewModel.SummaryModel;
            if (!summaryModel.IsEnabled || m_dataModel?.Source?.Document == null)
            {
                return;
            }

            long[] objectIds;
            if (summaryModel.SelectedOnly)
            {
                objectIds = m_viewModel.SelectionModel.GetObjectIds();
            }
            else
            {
                objectIds = m_viewModel.GetObjectIds(true);
            }

            // Only feature columns whose value type is numeric become histogram features. The
            // column list is copied with ToArray before the query runs.
            FeatureValueReference[] histogramFeatures = m_viewModel.Columns.ToArray()
                .OfType<FeatureColumn>()
                .Where(featureColumn => featureColumn.Feature.GetValueType(featureColumn.ValueIndex).IsNumeric())
                .Select(featureColumn => new FeatureValueReference(featureColumn.Feature.Id, featureColumn.ValueIndex))
                .ToArray();

            var model = m_viewModel.SummaryModel;
            model.Initialize(objectIds, histogramFeatures);
            ScheduleJob(m_loadSummaryRule, model.LoadValues, model.LoadValuesFinished);
        }

        /// <summary>
        /// Wraps the background function and its UI callback in a job bound to the source document,
        /// this view's family and the given rule. A rule other than the three fields gets no name.
        /// </summary>
        private void ScheduleJob<TResult>(SelfConflictRule rule, Func<IProgressMonitor, TResult> backgroundAction, Action<TResult> uiAction)
        {
            var job = new UIDocumentJob<TResult>(backgroundAction, uiAction, m_dataModel.Source.Document, m_jobFamily, rule);
            if (rule == m_loadTagsRule)
            {
                job.Name = $"Object View {m_viewIndex}, loading tags";
            }
            if (rule == m_loadObjectsRule)
            {
                job.Name = $"Object View {m_viewIndex}, loading objects";
            }
            if (rule == m_loadSummaryRule)
            {
                job.Name = $"Object View {m_viewIndex}, loading summary";
            }
            Browser.JobManager.schedule(job);
        }

        public void CancelTasks()
        {
            Browser.JobManager.cancelFamily(m_jobFamily);
        }

        /// <summary>
        /// UI callback of the objects job. It replaces the placeholder data, restores the
        /// no-content message and shows the item count with group separators in the current culture
        /// (12345 becomes "Items: 12,345" in en-US).
        /// </summary>
        void OnLoadingObjectsFinished(AsyncLoadData data)
        {
            m_viewModel.AssignData(data);
            m_viewModel.NoContentMessage = m_dataModel.GetNoConentDescription();
            Status = $"Items: {m_viewModel.Items.Count:N0}";

            var sortColumn = m_viewModel.SortColumn;
            if (sortColumn != null)
            {
                sortColumn.Sorting = false;
            }

            // A change notification is sent only when trimming the selection to the visible items
            // returns true.
            if (m_viewModel.SelectionModel.LimitSelectionToView())
            {
                m_viewModel.SelectionModel.NotifyChanged();
            }

            // The summary is refreshed last because it reads object ids from the data assigned
            // above.
            RefreshSummary();
        }

        /// <summary>
        /// Outside SetContentMode, any source change triggers a full reload that includes tags.
        /// </summary>
        void OnObjectsourceChanged(object sender, EventArgs e)
        {
            if (m_suspendUpdate != 0)
            {
                return;
            }

            BeginLoadObjects();
        }

        /// <summary>
        /// Only added or removed columns can change the set of histogram features, so other column
        /// changes leave the summary alone.
        /// </summary>
        void OnColumnListChanged(object sender, ColumnListChangedEventArgs e)
        {
            if (e.Change == ColumnListChangedType.ColumnsAdded || e.Change == ColumnListChangedType.ColumnsRemoved)
            {
                RefreshSummary();
            }
        }
    }
}
