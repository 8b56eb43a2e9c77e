/*
 * Keeps the object style editor in step with whichever viewer is active, and turns the editor's
 * models back into stored style rules. When a viewer context is set, the site subscribes to that
 * viewer, its document and its object style engine. Tag and style rule changes are then reloaded
 * on the UI thread into AvailableTags and StyleRules. Stored rules are grouped per tag name and
 * merged from highest to lowest order into one rule per tag. ApplyChanged compares the edited
 * models with the rules last loaded and sends one update command with the additions, changes and
 * removals. A live preview rule is also pushed to the engine, and PreviewDisabled is raised as
 * soon as the engine stops showing it.
 */
using calnera.browser;
using calnera.browser.gradients;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.styles;
using calnera.objectstore.styles.commands;
using calnera.objectstoreui.wpf.dialogs;
using calnera.objectstoreui.wpf.jobs;
using calnera.visionui;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Vision.Wpf.Controls;

using Browser = calnera.Browser;

namespace calnera.objectstoreui.wpf.actions
{
    /// <summary>
    /// Owns event subscriptions on the viewer manager, the feature registry, the current viewer
    /// context, its document and its style engine; Dispose releases all of them.
    /// </summary>
    class ObjectStyleSite
        : PropertyChangedModel
        , IObjectStyleSite
    {
        #region standard definitions
        /// <summary>
        /// Numeric features offered by the editor; rebuilt whenever the feature registry reports a
        /// change.
        /// </summary>
        List<FeatureValueItem> m_features;
        /// <summary>
        /// Gradients registered for statistics use, read once at construction and not refreshed
        /// afterwards.
        /// </summary>
        List<GradientDescriptor> m_gradients;

        ViewerContext m_viewerContext;
        /// <summary>
        /// Tag set from the last reload, kept so the next reload can tell whether tags were only
        /// added or were removed or renamed; sorted by TagReference.CompareTo.
        /// </summary>
        ISet<TagReference> m_objectTags = new SortedSet<TagReference>();
        ICollection<string> m_tagNames = new List<string>();
        /// <summary>
        /// One merged rule per tag name as shown in the editor, built from m_originalStyleRules by
        /// GetSimpleStyleRules.
        /// </summary>
        List<StyleRuleWithState> m_simpleStyleRules;
        /// <summary>
        /// Rules exactly as loaded from the document for the current scope; ApplyChanged diffs the
        /// edited models against this list, so it has to be loaded before ApplyChanged runs.
        /// </summary>
        List<StyleRule> m_originalStyleRules;

        /// <summary>
        /// Document whose tag and rule events are currently subscribed; replaced only through
        /// SetDocument so that handlers are never attached twice.
        /// </summary>
        Document m_document;
        bool m_isEnabled;

        IObjectStyleEngine m_objectStyleEngine;
        /// <summary>
        /// Preview this site installed on the engine; reset to null once the engine shows something
        /// else.
        /// </summary>
        IPreviewEngineRule m_preview;
        bool m_outOfOrderMerge = false;


        /// <summary>
        /// Feature and gradient lists are filled here, so the bindings have data before any viewer
        /// context is set.
        /// </summary>
        public ObjectStyleSite()
        {
            m_features = FeatureValueItem.GetNumericFeatures().ToList();
            m_gradients = Browser.GradientRegistry.GetGradients( UsageType.Statistics ).ToList();

            //  Initialize the relay commands
            AutoFeatureRangeCommnd = new RelayCommand<DynamicColorModel>( AutoRange_Execute );

            //  Watch viewer context and feature registry changes
            BrowserUI.ViewerManager.ViewerContextActivated += OnViewerManager_ViewerContextActivated;
            // The registry event may arrive off the UI thread, so its handler marshals the list
            // rebuild to the UI.
            FeatureRegistry.Instance.FeaturesChanged += OnFeatureRegistry_FeaturesChanged;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Provides a site for the object style editor to operate with. This site is primarily used
        /// to determine if the editor should be enabled and provide context for that enablement.
        /// </summary>
        public ViewerContext ViewerContext
        {
            get { return m_viewerContext; }
            // The old document is taken from m_document rather than from the old context, so the
            // comparison below is made against the document that is actually subscribed.
            set
            {
                var oldScope = default( IImage5D );
                var oldDocument = m_document;

                if (m_viewerContext != null)
                {
                    // The old scope is read before unsubscribing, so a change of scope alone still
                    // triggers a reload further down.
                    oldScope = m_viewerContext.getStackViewModel().getScope();
                    //  Unsink from the viewer context
                    m_viewerContext.DocumentChanged -= OnViewerContext_DocumentChanged;
                    m_viewerContext.ScopeChanged -= OnViewerContext_ScopeChanged;
                    m_viewerContext.ViewerTypeChanged -= OnViewerContext_ViewerTypeChanged;
                }
                // With a null value the site detaches completely: the engine becomes null and the
                // document is cleared when one was set.
                m_viewerContext = value;
                var newScope = default( IImage5D );
                var newDocument = default( Document );
                var newEngine = default( IObjectStyleEngine );
                if (m_viewerContext != null)
                {
                    //  Sink to the new viewer context
                    m_viewerContext.DocumentChanged += OnViewerContext_DocumentChanged;
                    m_viewerContext.ScopeChanged += OnViewerContext_ScopeChanged;
                    m_viewerContext.ViewerTypeChanged += OnViewerContext_ViewerTypeChanged;
                    newScope = m_viewerContext.getStackViewModel().getScope();
                    newDocument = m_viewerContext.getDocument();
                    newEngine = m_viewerContext.getStackViewModel().ObjectStyles;
                }

                // The engine is switched before the document, so an existing preview is moved to
                // the new engine or dropped before the data reloads.
                SetObjectStyleEngine( newEngine );

                // Both references are compared, because two viewers can share one document yet
                // show different scopes; either difference needs a full reload.
                if (newDocument != oldDocument || newScope != oldScope)
                {
                    SetDocument( newDocument );
                }
            }
        }


        void OnViewerContext_ViewerTypeChanged(Object sender, EventArgs e)
        {
            // A change of viewer type can change which style engine the stack view model exposes,
            // so only the engine is rebound; document and scope stay as they are.
            SetObjectStyleEngine( m_viewerContext?.getStackViewModel().ObjectStyles );
        }

        /// <summary>
        /// Gets or sets if the editor should be enabled.
        /// </summary>
        public Boolean IsEnabled
        {
            get { return m_isEnabled; }
            private set
            {
                // Notification is raised only on a real change, unlike the list properties below,
                // which notify on every assignment.
                if (m_isEnabled != value)
                {
                    m_isEnabled = value;
                    OnPropertyChanged( nameof( IsEnabled ) );
                }
            }
        }

        /// <summary>
        /// Bound to the auto range button of a dynamic color model; it runs AutoRange_Execute with
        /// that model.
        /// </summary>
        public ICommand AutoFeatureRangeCommnd { get; }

        /// <summary>
        /// Gets a list of the available features.
        /// </summary>
        public List<FeatureValueItem> FeatureList
        {
            get { return m_features; }
            private set
            {
                // Every assignment raises PropertyChanged, even with the same list, so bindings
                // always re-read it.
                m_features = value;
                OnPropertyChanged( nameof( FeatureList ) );
            }
        }

        /// <summary>
        /// Gets a list of the available gradients for display of features values.
        /// </summary>
        public List<GradientDescriptor> GradientList
        {
            get { return m_gradients; }
            private set
            {
                m_gradients = value;
                OnPropertyChanged( nameof(GradientList) );
            }
        }

        /// <summary>
        /// Gets a list of the available style rules from the scope.
        /// </summary>
        public List<StyleRuleWithState> StyleRules
        {
            get { return m_simpleStyleRules; }
            private set
            {
                m_simpleStyleRules = value;
                 OnPropertyChanged( nameof( StyleRules ) );
            }
        }

        /// <summary>
        /// Gets if the style rules have an out of order restriction.
        /// </summary>
        public bool OutOfOrderMerge
        {
            // True when GetSimpleStyleRules merged a rule for a tag across a rule of another tag,
            // meaning the merged view can differ from how the stored rules apply.
            get => m_outOfOrderMerge;
            private set
            {
                if (m_outOfOrderMerge != value)
                {
                    m_outOfOrderMerge = value;
                    OnPropertyChanged( nameof( OutOfOrderMerge ) );
                }
            }
        }


        /// <summary>
        /// Gets a list of tags names available for the current scope in the current viewer context.
        /// </summary>
        public ICollection<string> AvailableTags
        {
            get { return m_tagNames; }
            private set
            {
                m_tagNames = value;
                OnPropertyChanged( nameof(AvailableTags) );
            }
        }

        /// <summary>
        /// Raised when the preview of this site is no longer shown by the object style engine.
        /// </summary>
        public event EventHandler PreviewDisabled;

        #endregion

        #region Methods
        /// <summary>
        /// A non-null collection replaces the preview; null removes it, but only if the engine
        /// still shows this site's preview.
        /// </summary>
        public void UpdatePreview(ICollection<ObjectStyleModel> objectStyleModels )
        {
            // With no engine there is nowhere to show a preview, and m_preview is left unchanged.
            if (m_objectStyleEngine == null) { return; }
            if (objectStyleModels != null)
            {
                // The models are reversed, so the last model in the editor becomes the first
                // preview rule. The Select is a deferred LINQ query, so the models are read when
                // the preview rule enumerates it, not here.
                var previewRules = objectStyleModels.Reverse()
                    .Select( style =>
                    {
                        var objectStyle = style.EffectiveStyle;
                        // Advanced tag mode previews against the model's tag selection; every
                        // other mode previews against a single effective tag name.
                        if(style.TagModel.TagMode == TagMode.Advanced)
                        {
                            return new PreviewRule( objectStyle, style.TagModel.Selection);
                        }

                        return new PreviewRule( objectStyle, style.TagModel.EffectiveTagName );
                    } );
                m_preview = new MultiPreviewRule( "Object Style Editor", previewRules, true )
                {
                    ActionId = "calnera.objectstoreui.wpf.actions.EditObjectStyle"
                };
                // Assigning the preview makes the engine raise PreviewChanged. By then m_preview
                // already equals the engine's preview, so OnObjectStyleEngine_PreviewChanged keeps
                // it.
                m_objectStyleEngine.Preview = m_preview;
            }
            else if (m_preview != null && m_objectStyleEngine.Preview == m_preview)
            {
                m_preview = null;
                m_objectStyleEngine.Preview = null;
            }
        }
        /// <summary>
        /// Applies the changes for the supplied <paramref name="objectStyleModels"/>.
        /// </summary>
        /// <param name="objectStyleModels">The <see cref="ObjectStyleModel"/>s to apply.</param>
        public void ApplyChanged(ICollection<ObjectStyleModel> objectStyleModels )
        {
            // Applying needs a view model, a document and a scope; if any of them is missing the
            // call returns without changes.
            var vm = m_viewerContext?.getStackViewModel();
            if (vm is null) { return; }
            var document = vm.getDocument();
            var scope = vm.getScope();
            var useAnalysisStores = vm.ObjectSettings.UseAnalysis;
            if (document is null || scope is null ) { return; }
            // The loaded rules are copied to an array so that a reload during this method cannot
            // alter the list being compared.
            var originalStyleRules = m_originalStyleRules.ToArray();

            var newStyleRules = new List<StyleRule>( originalStyleRules.Length );
            // Ids of original rules that match their model exactly; these are left out both of the
            // updates and of the removals.
            var allIds = new List<long>();
            int maxOrder = 0;

            // The scope id is looked up in the store chosen by UseAnalysis, the same store the
            // command below writes to.
            var scopeId = document.GetObjectStoreFactory(useAnalysisStores).GetScopeID(scope);
            foreach (var objectStyleModel in objectStyleModels)
            {
                var objectStyle = ObjectStyleModelFactory.ToObjectStyle( objectStyleModel );
                // A non-global model with an empty style is skipped, so its original rule, if any,
                // ends up in the removal list below.
                if (!objectStyleModel.IsGlobal && objectStyle.IsEmpty)
                {
                    continue;
                }
                // Models without an original rule get id 0 and no original to compare with, so
                // they are always sent as new rules.
                var ruleId = objectStyleModel.OriginalRule?.Id ?? default;
                var originalRule = ruleId != 0 ? originalStyleRules.FirstOrDefault( x => x.Id == ruleId ) : null;
                // A model without an effective tag name produces a rule with no tag, which is the
                // general rule.
                var match = new StyleRule
                {
                    Id = ruleId,
                    ScopeID = scopeId,
                    Tag = objectStyleModel.TagModel.EffectiveTagName is string tag ? new ObjectTag { Name = tag, ScopeID = scopeId } : null,
                    Style = objectStyle.ToJson(),
                };
                // Orders go strictly up along the model sequence, and an original order is kept
                // when it is already high enough. Example with originals 5, 3, 7: max(5,1)=5,
                // max(3,6)=6, max(7,7)=7, so only the second rule is renumbered.
                match.Order = maxOrder = Math.Max( originalRule?.Order ?? 0, maxOrder + 1 );
                // A rule is sent when it is new or when its order, style JSON or tag name differ;
                // otherwise it counts as unchanged.
                if (originalRule is null || originalRule.Order != match.Order || originalRule.Style != match.Style
                    || originalRule.Tag?.Name != match.Tag?.Name)
                {
                    newStyleRules.Add( match );
                }
                else
                {
                    allIds.Add( ruleId );
                }
            }
            // True when fewer models were matched or sent than rules were loaded, which covers
            // skipped empty styles and deleted models.
            var hasRemoved = newStyleRules.Count + allIds.Count < originalStyleRules.Length;
            // Removals are the loaded ids found neither among the sent rules nor among the
            // unchanged ones, and they go first in the entry list, ahead of the create or update
            // entries.
            var updateEntries = originalStyleRules.Select( x=> x.Id ).Except( newStyleRules.Select( x => x.Id ) ).Except( allIds ).Select( UpdateRuleEntry.Remove ).ToList();
            foreach (var update in newStyleRules)
            {
                var entry = UpdateRuleEntry.CreateOrUpdate( update );
                updateEntries.Add( entry );
            }
            if(updateEntries.Count > 0)
            {
                // All removals, creates and updates go into a single command against the same
                // scope and store.
                var command = new UpdateRuleCommand( document, scopeId, updateEntries.ToArray(), false )
                {
                    UseAnalysisStore = useAnalysisStores
                };
                Browser.ExecuteCommand( command );
            }
            else if(hasRemoved || objectStyleModels.Any( x => x.IsModified ))
            {
                // With nothing to send, deleted or modified models are still out of step with the
                // stored rules, so StyleRules is re-raised and the editor rebinds to the stored
                // state.
                OnPropertyChanged( nameof( StyleRules ) );
            }

            // The legend is updated after the command, whether or not anything was sent.
            UpdateLegend(objectStyleModels);
        }

        /// <summary>
        /// Updates the appearance of the legend to match the input object style models
        /// </summary>
        /// <param name="objectStyleModels">The object style models to use to generate
        /// the legend</param>
        private void UpdateLegend(ICollection<ObjectStyleModel> objectStyleModels)
        {
            var colorLegendModes = BrowserUI.LegendsManager.GetLegendColorModes();

            // Only the last modified model whose color mode has a legend drives the legend; if
            // none qualifies, the legend is left untouched.
            var lastModel = objectStyleModels.Where(x => x.IsModified)
                .LastOrDefault(x => colorLegendModes.Contains(x.ColorMode));

            if(lastModel != null)
            {
                var style = ObjectStyleModelFactory.ToObjectStyle(lastModel);
                var options = style.DynamicColoring;
                BrowserUI.LegendsManager.UpdateActiveLegend(m_viewerContext, options);
                // The legend is made visible only when an active legend exists after the update
                // and is currently hidden.
                if(BrowserUI.LegendsManager.GetActiveLegend(m_viewerContext) != null &&
                    !BrowserUI.LegendsManager.GetLegendVisibility(m_viewerContext))
                {
                    BrowserUI.LegendsManager.SetLegendVisibility(m_viewerContext, true, false);
                }
            }
        }

        /// <summary>
        /// Gets all the currently selected object ids in the viewer context.
        /// </summary>
        /// <returns>An array of the selected object ids.</returns>
        public long[] GetSelection()
        {
            // There is no null check, so this expects a viewer context to be set.
            return m_viewerContext.getStackViewModel().getViewSelection().ToArray();
        }
 
        public void Dispose()
        {
            FeatureRegistry.Instance.FeaturesChanged -= OnFeatureRegistry_FeaturesChanged;
            BrowserUI.ViewerManager.ViewerContextActivated -= OnViewerManager_ViewerContextActivated;
            ViewerContext = null;
        }
        #endregion

        #region TooltipMethods
        void AutoRange_Execute( DynamicColorModel model )
        {
            // Nothing happens without a model and a feature, and the model's range stays as it
            // was.
            if (model == null || model.Feature == null)
                return;

            var viewModel = m_viewerContext.getStackViewModel();
            var objectSettings = viewModel.ObjectSettings;
            bool useAnalysisStores = objectSettings.UseAnalysis;

            // The range covers the objects matched by the primary and the secondary filters, each
            // added only when it is set.
            var mainSelection = new List<Selection>();
            if (objectSettings.Primary != null)
                mainSelection.Add( CreateObjectStoreSelection( viewModel, objectSettings.Primary ) );
            if (objectSettings.Secondary != null)
                mainSelection.Add( CreateObjectStoreSelection( viewModel, objectSettings.Secondary ) );

            var job = new FeatureRangeCalculationJob( m_viewerContext.getDocument(), useAnalysisStores,
                model.Feature.Descriptor, model.Feature.ValueIndex, mainSelection );
            job.UseRounding = true;
            // The result is read straight after scheduling, so this depends on the Wait flag
            // finishing the job before the call returns.
            Browser.JobManager.schedule( job, JobSchedulingFlags.Wait );

            // On any result other than success the model keeps its previous range.
            if (job.Result == JobResult.Succeeded)
                model.SetFeatureRange( job.MinValue, job.MaxValue );
        }

        /// <summary>
        /// Turns the filter settings of one object filter into a store selection for the current
        /// scope.
        /// </summary>
        static Selection CreateObjectStoreSelection( StackViewModel model, ObjectFilterSettings settings )
        {
            var useAnalysisStores = model.ObjectSettings.UseAnalysis;
            var currentScopeId = model.getDocument().GetObjectStoreFactory( useAnalysisStores ).GetScopeID( model.getScope() );
            var selection = new Selection();
            selection.SetScope( currentScopeId );
            selection.SetTags( settings.Tags );
            // AllTags requires objects to carry every listed tag; otherwise any one listed tag is
            // enough.
            selection.TagMode = settings.AllTags ? TagSelectionMode.MatchAll : TagSelectionMode.MatchAny;
            selection.ObjectTypes = settings.ObjectTypes;
            selection.ParentIds = settings.ParentIds;
            // Bounds are added only when the current plane or tick is requested. Each requested
            // axis is pinned to a single value, for example Z1 = Z2 = 4 on plane 4; an axis not
            // requested keeps the defaults of a new SelectionBounds.
            if (settings.CurrentZ || settings.CurrentT)
            {
                selection.SetBounds( new SelectionBounds() );
                if (settings.CurrentZ)
                    selection.Bounds.Z1 = selection.Bounds.Z2 = Convert.ToInt32( model.getPlane() );
                if (settings.CurrentT)
                    selection.Bounds.T1 = selection.Bounds.T2 = Convert.ToInt32( model.getTick() );
            }
            return selection;
        }


        #endregion
        #region Events Methods
        void OnFeatureRegistry_FeaturesChanged( object sender, EventArgs e )
        {
            BrowserUI.RunUI( () =>
             {
                 FeatureList = FeatureValueItem.GetNumericFeatures().ToList();
             } );
        }

        void OnViewerManager_ViewerContextActivated( ViewerContext viewerContext )
        {
            // Every viewer activation rebinds the site, so the editor follows whichever viewer is
            // active.
            ViewerContext = viewerContext;
        }

        void OnViewerContext_ScopeChanged( object sender, ScopeEventArgs e )
        {
            // A scope change keeps the same document, so only the data is reloaded; the document
            // subscriptions stay.
            ReloadDocumentData( DocumentChanges.All );
        }

        void OnViewerContext_DocumentChanged( object sender, DocumentChangedEventArgs args )
        {
            // SetDocument is passed the context's current document, which moves the event
            // subscriptions as well as reloading.
            SetDocument( m_viewerContext?.getDocument() );
        }

        void OnDocument_ObjectTagChanged( object sender, ObjectTagArgs e )
        {
            var vm = m_viewerContext?.getStackViewModel();
            if (vm is null) { return; }
            // Changes in the other store (analysis or not) are ignored, because the editor only
            // shows the store the viewer currently uses.
            if (e.UseAnalysis != vm.ObjectSettings.UseAnalysis)
            {
                return;
            }
            // Only tags are reloaded here; rules follow only if the tag comparison finds removed
            // or renamed tags.
            ReloadDocumentData( DocumentChanges.Tags );
        }

        void OnDocument_ObjectStyleRuleChanged( object sender, ObjectStyleRuleArgs e )
        {
            var vm = m_viewerContext?.getStackViewModel();
            if (vm is null) { return; }
            if (e.UseAnalysis != vm.ObjectSettings.UseAnalysis)
            {
                return;
            }
            ReloadDocumentData( DocumentChanges.All );
        }

        /// <summary>
        /// The work is queued to the UI thread, so context, document and scope are read when it
        /// runs, not when it was requested.
        /// </summary>
        void ReloadDocumentData( DocumentChanges changes )
        {
            //  All the UI stuff should happen in the UI thread
            BrowserUI.RunUI( () =>
             {
                 var document = m_viewerContext?.getDocument();
                 var vm = m_viewerContext?.getStackViewModel();
                 var scope = vm?.getScope();
                 // Without a scope the editor is disabled and the tags and rules are cleared,
                 // whichever flags were asked for.
                 if (scope == null)
                 {
                     //  There's nothing to show, so...
                     IsEnabled = false;

                     //  ...set default values
                     m_objectTags = new SortedSet<TagReference>();
                     AvailableTags = new List<string>();
                     StyleRules = new List<StyleRuleWithState>();

                     //  All done
                     return;
                 }
                 else
                 {
                     IsEnabled = true;
                 }

                 if (changes.HasFlag( DocumentChanges.Tags ))
                 {
                     //  Load the available tags for this scope
                     ISet<TagReference> tags;
                     if (document != null)
                     {
                         // The command set is disposed as soon as the tags are read; a missing
                         // document yields an empty tag set.
                         using (var commands = document.GetObjectStoreFactory( vm.ObjectSettings.UseAnalysis ).CreateCommands())
                         {
                             var scopeId = commands.GetScopeID( scope );
                             tags = new SortedSet<TagReference>( commands.GetTagsForScope( scopeId )
                                 .Select( tag => new TagReference( tag ) ) );
                         }
                     }
                     else
                     {
                         tags = new SortedSet<TagReference>();
                     }

                     var tagChanges = GetObjectTagsChanges(tags);
                     // The stored tags and the names are replaced only on a real change, which
                     // saves a needless rebind.
                     if (tagChanges != TagChanges.None)
                     {
                         m_objectTags = tags;
                         AvailableTags = tags.Select( x => x.Name ).ToList();
                     }

                     // A removed or renamed tag can change which rules are valid, so the rules are
                     // reloaded as well; tags that were only added leave the rules alone.
                     if (tagChanges == TagChanges.Modified)
                     {
                         changes |= DocumentChanges.StyleRules;
                     }
                 }

                 if (changes.HasFlag( DocumentChanges.StyleRules ))
                 {
                     if(vm != null && document != null)
                     {
                         // The loaded list becomes the new baseline for ApplyChanged before it is
                         // merged into the editor view.
                         m_originalStyleRules = document.LoadStyleRules( vm.getScope(), vm.ObjectSettings.UseAnalysis ).ToList();
                         GetSimpleStyleRules(
                             m_originalStyleRules,
                             out var simpleStyleRules,
                             out var outOfOrderMerge );

                         StyleRules = simpleStyleRules;
                         // we want to set the value after we set the style rules 
                         OutOfOrderMerge = outOfOrderMerge;
                     }
                     else
                     {
                         // Without a view model or a document, the rules are emptied and the merge
                         // warning is cleared.
                         StyleRules = new List<StyleRuleWithState>();
                         OutOfOrderMerge = false;
                     }
                 }
             } );
        }
        #endregion

        #region Properties
        /// <summary>
        /// Moves the tag and rule subscriptions to the new document, then always reloads
        /// everything, even when the same document is passed again.
        /// </summary>
        void SetDocument( Document document )
        {
            if (m_document != null)
            {
                m_document.ObjectTagChanged -= OnDocument_ObjectTagChanged;
                m_document.ObjectStyleRuleChanged -= OnDocument_ObjectStyleRuleChanged;
            }

            m_document = document;

            if (m_document != null)
            {
                m_document.ObjectTagChanged += OnDocument_ObjectTagChanged;
                m_document.ObjectStyleRuleChanged += OnDocument_ObjectStyleRuleChanged;
            }

            ReloadDocumentData( DocumentChanges.All );
        }

        void SetObjectStyleEngine( IObjectStyleEngine engine )
        {
            // Setting the same engine does nothing, so an existing preview is not disturbed.
            if (m_objectStyleEngine == engine) { return; }
            if (m_objectStyleEngine != null)
            {
                // The handler is removed before the preview is cleared, so clearing the old
                // engine's preview does not reach OnObjectStyleEngine_PreviewChanged.
                m_objectStyleEngine.PreviewChanged -= OnObjectStyleEngine_PreviewChanged;
                if(m_preview != null && 
                    m_objectStyleEngine.Preview == m_preview)
                {
                    m_objectStyleEngine.Preview = null;
                }
            }
            m_objectStyleEngine = engine;
            if (m_objectStyleEngine != null)
            {
                m_objectStyleEngine.PreviewChanged += OnObjectStyleEngine_PreviewChanged;
            }

            // An existing preview moves to the new engine only if that engine shows no preview;
            // otherwise it is dropped and PreviewDisabled tells the editor.
            if (m_preview != null)
            {
                if (m_objectStyleEngine != null && m_objectStyleEngine.Preview == null)
                {
                    m_objectStyleEngine.Preview = m_preview;
                }
                else
                {
                    m_preview = null;
                    PreviewDisabled?.Invoke( this, EventArgs.Empty );
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. When the engine shows another preview, or there is no engine,
        /// this site's preview is dropped and PreviewDisabled is raised once, since m_preview is
        /// null after that.
        /// </summary>
        void OnObjectStyleEngine_PreviewChanged( object sender, EventArgs e )
        {
            BrowserUI.RunUI( () =>
            {
                if (m_preview == null) { return; }
                if (m_objectStyleEngine == null || m_objectStyleEngine.Preview != m_preview)
                {
                    m_preview = null;
                    PreviewDisabled?.Invoke( this, EventArgs.Empty );
                }
            } );
        }

        /// <summary>
        /// Example: old {A,B} and new {A,B,C} gives Added; new {A} or {A,C} gives Modified, because
        /// A tag that is missing or renamed (same id, new name) makes the old set no longer a
        /// subset.
        /// </summary>
        TagChanges GetObjectTagsChanges(ISet<TagReference> newTagReferences)
        {
            bool isSubset = m_objectTags.IsSubsetOf( newTagReferences );
            bool isSuperset = newTagReferences.IsSubsetOf( m_objectTags );

            if (isSubset && isSuperset)
            {
                return TagChanges.None;
            }
            return isSubset ? TagChanges.Added : TagChanges.Modified;
        }

        /// <summary>
        /// When supplied, removed receives the first rule of each key, the one with the highest
        /// order; this call site leaves it null.
        /// </summary>
        void GetSimpleStyleRules( IEnumerable<StyleRule> allStyleRules, out List<StyleRuleWithState> styleRules, out bool outOfOrderMerge, List<StyleRule> removed = null )
        {
            outOfOrderMerge = false;
            var rules = new Dictionary<StyleRuleKey, MergeStyleRule>();
            var index = 0;
            // Rules are visited from highest to lowest order; index is each rule's position in
            // that sequence, and MergeWith uses it to detect rules of other tags between them.
            foreach (var allStyleRule in allStyleRules.OrderByDescending( x => x.Order ))
            {
                var key = new StyleRuleKey( allStyleRule.Tag?.Name );
                // Rules with the same tag name collapse into the first, highest-order one, and
                // lower rules are merged into it. Example: A at index 0, B at 1, A at 2 merges
                // across B, so 0 != 2-1 and outOfOrderMerge becomes true.
                if (rules.TryGetValue( key, out var existing ))
                {
                    outOfOrderMerge = existing.MergeWith( allStyleRule, index ) || outOfOrderMerge;
                }
                else
                {
                    rules[key] = new MergeStyleRule( allStyleRule, index );
                    removed?.Add( allStyleRule );
                }
                index++;
            }
            styleRules = rules.Values.Select( x => x.Finish() ).ToList();
            // With no rules at all, minOrder defaults to 2, so a new general rule gets order 1.
            var minOrder = styleRules.Count == 0 ? 2 : styleRules.Min( x => x.Order );

            //  Default object style rule should be bounded
            var generalRule = styleRules.FirstOrDefault( x => x.Tag == null );
            // The editor always has a general rule with no tag; when none is stored, one with an
            // empty style is added just below the lowest order.
            if (generalRule is null)
            {
                generalRule = new StyleRuleWithState( new StyleRule {  Order = minOrder - 1 } );
                styleRules.Add( generalRule );
            }
            // A general rule above the lowest order is moved just below it, so it always comes
            // last.
            if(generalRule.Order > minOrder)
            {
                generalRule.Order = minOrder - 1;
            }
            // Order 0 is avoided: when the general rule lands there, every rule goes up by one and
            // is marked modified. Example: a single tagged rule with order 1 gives a general rule
            // at 0, then orders become 2 and 1.
            if(generalRule.Order == 0)
            {
                foreach (var styleRuleWithState in styleRules)
                {
                    styleRuleWithState.Order = styleRuleWithState.Order + 1;
                    styleRuleWithState.IsModified = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Result of comparing the reloaded tag set with the previous one.
        /// </summary>
        enum TagChanges
        {
            None,
            /// <summary>
            /// Some tags where removed.
            /// </summary>
            Modified,
            /// <summary>
            /// Only new tags where added.
            /// </summary>
            Added
        }

        /// <summary>
        /// Flags for which parts of the document data to reload; All requests both tags and rules.
        /// </summary>
        [Flags]
        enum DocumentChanges
        {
            None = 0,
            StyleRules = 1 << 0,
            Tags = 1 << 1,

            All = StyleRules | Tags
        }

        /// <summary>
        /// Provides the key for identifying style rules when merging style rules by priority
        /// </summary>
        class StyleRuleKey : IEquatable<StyleRuleKey>
        {
            readonly string m_key;

            public StyleRuleKey( string key )
            {
                m_key = key;
            }

            /// <summary>
            /// Gets the Key used to identify the style.
            /// </summary>
            public string Key => m_key;
            /// <inheritdoc/>
            public override bool Equals( object obj )
            {
                return Equals( obj as StyleRuleKey );
            }
            public bool Equals( StyleRuleKey other )
            {
                // The != here is the overloaded operator, so a null argument returns false instead
                // of throwing.
                return other != default &&
                       m_key == other.m_key;
            }

            /// <inheritdoc/>
            public override int GetHashCode()
            {
                return m_key?.GetHashCode() ?? 0;
            }

            /// <summary>
            /// Compares keys for equality.
            /// </summary>
            /// <param name="left">The first key.</param>
            /// <param name="right">The key to compare against.</param>
            /// <returns>True if the input are equivalent; otherwise false.</returns>
            public static bool operator ==( StyleRuleKey left, StyleRuleKey right )
            {
                if( left is null && right is null) { return true; }
                if( left is null || right is null) { return false; }
                return left.m_key == right.m_key;
            }

            /// <summary>
            /// Compares keys for inequality.
            /// </summary>
            /// <param name="left">The first key.</param>
            /// <param name="right">The key to compare against.</param>
            /// <returns>True if the inputs are not equivalent; otherwise false.</returns>
            public static bool operator !=( StyleRuleKey left, StyleRuleKey right )
            {
                return !( left == right );
            }
        }

        /// <summary>
        /// Builds one rule from several stored rules that share a tag name. The stored style is
        /// parsed only on the first merge, so a tag with one rule is returned unchanged.
        /// </summary>
        class MergeStyleRule
        {
            readonly StyleRule m_originalRule;
            ObjectStyle m_style;
            int m_index;

            public MergeStyleRule( StyleRule styleRule, int index )
            {
                m_originalRule = styleRule;
                m_index = index;
            }

            /// <summary>
            /// Merges a style rule from a lower priority into a current style rule.
            /// </summary>
            /// <param name="other">The style rule to merge from a lower priority.</param>
            /// <returns>True if this rule was out of ordered merged; otherwise, false.</returns>
            public bool MergeWith( StyleRule other, int index )
            {
                if (m_style is null) //  We need to create a new rule based on the original rule
                {
                    m_style = ObjectStyle.SafeFromJson( m_originalRule.Style );
                }

                //  Merge the two styles
                m_style.MergeWith( ObjectStyle.SafeFromJson( other.Style ) );

                // The merge counts as out of order when the merged rule is not directly after the
                // last rule merged for this key in the descending sequence.
                var outOfOrderMerge = m_index != (index - 1);
                m_index = index;
                return outOfOrderMerge;
            }

            /// <summary>
            /// Creates a new <see cref="StyleRuleWithState"/> from this <see cref="MergeStyleRule"/>
            /// </summary>
            /// <returns>The original <see cref="StyleRule"/> or a new merged one.</returns>
            public StyleRuleWithState Finish()
            {
                if (m_style != null)
                {
                    var newRule = new StyleRule
                    {
                        Id = m_originalRule.Id,
                        Order = m_originalRule.Order,
                        ScopeID = m_originalRule.ScopeID,
                        Tag = m_originalRule.Tag,
                        Style = m_style.ToJson()
                    };
                    // The merged rule keeps the id, order, scope and tag of the highest-order
                    // rule, and is flagged when its JSON differs from the stored JSON.
                    return new StyleRuleWithState( newRule, newRule.Style != m_originalRule.Style );
                }
                return new StyleRuleWithState( m_originalRule );
            }
        }

        /// <summary>
        /// Provides a table of unique tag references.
        /// </summary>
        class TagReference : IEquatable<TagReference>, IComparable<TagReference>
        {
            public long Id { get; }
            public string Name { get; }

            public TagReference( ObjectTag tag )
            {
                Id = tag.Id;
                Name = tag.Name;
            }

            public bool Equals( TagReference other )
            {
                return this == other;
            }

            public static bool operator ==( TagReference left, TagReference right )
            {
                if(left is null || right is null) {  return left is null && right is null; }
                return left.Id == right.Id 
                    && left.Name == right.Name;
            }

            public static bool operator !=( TagReference left, TagReference right )
            {
                return !( left == right );
            }

            public override bool Equals( object obj )
            {
                return obj is TagReference tag && this == tag;
            }

            public override int GetHashCode()
            {
                // Hashing by id alone is consistent with equality, because equal references always
                // share an id.
                return Id.GetHashCode();
            }

            public int CompareTo( TagReference other )
            {
                // A null argument sorts after this instance; otherwise the order is by id and then
                // by name, using culture-sensitive string comparison.
                int ret = other is null ? -1 : 0;
                if (ret == 0) { ret = Id.CompareTo( other.Id ); }
                if (ret == 0) { ret = Name.CompareTo( other.Name ); }
                return ret;
            }
        }
    }
}
