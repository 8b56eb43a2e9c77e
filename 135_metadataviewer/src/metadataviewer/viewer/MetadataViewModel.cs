/*
 * Builds the metadata shown by the viewer: a general category for the whole document and a list of
 * sources for the selected scope. SetDocument rebuilds the document source and GeneralCategory. A
 * scope change rebuilds Sources, which re-selects a source; selecting a source regroups its items
 * into SelectedContent. Document and scope events from the viewer context are passed through
 * BrowserUI.RunUI before touching state. Replaced sources are disposed, and Dispose detaches the
 * event handlers.
 */
using calnera;
using calnera.browser;
using calnera.browser.labelprovider;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using imagecore.metadata;
using metadataviewer.dialogs;
using metadataviewer.document;
using metadataviewer.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace metadataviewer.viewer
{
    internal class MetadataViewModel : DocumentViewModel, IDisposable
    {
        #region Constructors

        public MetadataViewModel()
        {
        }

        /// <summary>
        /// Passing null unsubscribes both context event handlers, so the context stops calling into
        /// this instance.
        /// </summary>
        public void Dispose()
        {
            SetViewerContext(null);
        }

        #endregion Constructors

        #region Properties

        public ViewerContext ViewerContext => m_viewerContext;

        public ViewCategory GeneralCategory
        {
            get => m_generalCategory;
            private set
            {
                m_generalCategory = value;
                OnPropertyChanged(nameof(GeneralCategory));
            }
        }

        /// <summary>
        /// True only with two or more sources. A scope source alone gives false; a scope source
        /// plus an OME source gives true.
        /// </summary>
        public bool ShowSources => (m_imagesetSources is not null) && (m_imagesetSources.Count > 1);

        public IList<IMetadataSource> Sources
        {
            get => m_imagesetSources;
            private set
            {
                // Both values are captured before the swap so a change in ShowSources can be
                // detected and the previously selected source found again by name.
                bool oldShowSource = ShowSources;
                string oldSelectedName = m_selectedSource?.Name;

                // The old list is swapped out and any of its entries that implement IDisposable
                // are disposed.
                var old = Interlocked.Exchange(ref m_imagesetSources, value);
                if (old is not null)
                {
                    // Free old
                    foreach (IDisposable dispo in old.OfType<IDisposable>())
                    {
                        dispo.Dispose();
                    }
                }

                OnPropertyChanged(nameof(Sources));
                if (oldShowSource != ShowSources)
                {
                    OnPropertyChanged(nameof(ShowSources));
                }

                if (value is not null)
                {
                    // A source with the old selected name is preferred. If none matches, the first
                    // source is taken, and an empty list gives null, which also clears
                    // SelectedContent.
                    SelectedSource = value.FirstOrDefault(x => x.Name == oldSelectedName) ?? value.FirstOrDefault();
                }
            }
        }

        public IMetadataSource SelectedSource
        {
            get => m_selectedSource;
            set
            {
                // Reference comparison: re-assigning the current source does not rebuild the
                // content.
                if (m_selectedSource != value)
                {
                    m_selectedSource = value;
                    // The content is rebuilt before SelectedSource is announced, so listeners
                    // reacting to that notification already see the matching content.
                    SelectedContent = CreateCategoryListViewModel(value);
                    OnPropertyChanged(nameof(SelectedSource));
                }
            }
        }

        public CategoryListViewModel SelectedContent
        {
            get => m_selectedContent;
            private set
            {
                if (m_selectedContent != value)
                {
                    m_selectedContent = value;
                    OnPropertyChanged(nameof(SelectedContent));
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Handlers are detached from the context held before the base call and attached to the one
        /// held after it, so no context stays subscribed twice.
        /// </summary>
        public override void SetViewerContext(ViewerContext viewerContext)
        {
            if (m_viewerContext is not null)
            {
                m_viewerContext.DocumentChanged -= ViewerContext_DocumentChanged;
                m_viewerContext.ScopeChanged -= ViewerContext_ScopeChanged;
            }

            base.SetViewerContext(viewerContext);

            if (m_viewerContext is not null)
            {
                m_viewerContext.DocumentChanged += ViewerContext_DocumentChanged;
                m_viewerContext.ScopeChanged += ViewerContext_ScopeChanged;
            }
        }

        public override void SetDocument(Document document)
        {
            base.SetDocument(document);
            UpdateDocumentSource();
        }

        protected override void OnSelectedScopeChanged()
        {
            base.OnSelectedScopeChanged();
            UpdateImagesetSources();
        }

        private void ViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            // The event's new document is handed to SetDocument through BrowserUI.RunUI.
            BrowserUI.RunUI<Document>(SetDocument, args.NewDocument);
        }

        private void ViewerContext_ScopeChanged(object sender, ScopeEventArgs e)
        {
            // The id is read before scheduling so the closure captures only the string. An
            // unmatched id sets SelectedImageset to null.
            string selectedId = e.Image.Id;
            BrowserUI.RunUI(() =>
            {
                SelectedImageset = Imagesets.FirstOrDefault(x => x.ScopeId == selectedId);
            });
        }

        /// <summary>
        /// Creates a DocumentSource only when a document is set, swaps it in, disposes the previous
        /// one, and rebuilds GeneralCategory. A null document therefore leaves GeneralCategory
        /// null.
        /// </summary>
        private void UpdateDocumentSource()
        {
            DocumentSource documentSource = null;

            Document document = m_document;
            if (document is not null)
            {
                documentSource = new DocumentSource(document);
            }

            var old = Interlocked.Exchange(ref m_documentSource, documentSource);
            old?.Dispose();

            GeneralCategory = CreateGeneralCategory(documentSource);
        }

        /// <summary>
        /// The list starts with a scope source whenever a scope is selected. Extra sources from
        /// imported metadata are added only for SisImage5D scopes.
        /// </summary>
        private void UpdateImagesetSources()
        {
            var res = new List<IMetadataSource>();

            var imageset = GetSelectedScope();
            if (imageset is not null)
            {
                res.Add(new ScopeSource(m_document, imageset));
            }

            if (imageset is SisImage5D)
            {
                var query = new MetadataQuery();
                query.ScopeId = imageset.Id;
                query.Tag = "ImportMetadata";
                query.Parts = MetadataEntryParts.Tags | MetadataEntryParts.Value;
                // The using declaration disposes the store when the enclosing if block ends.
                using var store = m_document.CreateMetadataStore();
                foreach (var entry in store.Query(query, -1))
                {
                    // Only the first tag with the prefix is considered, and tags not matched below
                    // are ignored. For example, an entry tagged ImportMetadata_CZI adds a
                    // CziSource built from its string value.
                    string tag = entry.Tags.FirstOrDefault(x => x.StartsWith("ImportMetadata_"));
                    if (tag is not null)
                    {
                        switch (tag)
                        {
                            case "ImportMetadata_OME_XML":
                                res.Add(new OmeSource(entry.StringValue));
                                break;

                            case "ImportMetadata_CZI":
                                res.Add(new CziSource(entry.StringValue));
                                break;

                            case "ImportMetadata_Fields":
                                res.Add(new KeyValueSource(entry.StringValue));
                                break;
                        }
                    }
                }
            }

            // Assigning the property disposes the previous sources and re-selects one in the new
            // list.
            Sources = res;
        }

        /// <summary>
        /// Returns null for a null source. Otherwise it puts all items in one category whose
        /// heading is hidden.
        /// </summary>
        private ViewCategory CreateGeneralCategory(IMetadataSource metadataSource)
        {
            if (metadataSource is null)
            {
                return null;
            }

            var generalCategory = new ViewCategory()
            {
                Name = metadataSource.Name,
                Items = metadataSource.GetItems().ToList(),
                ShowName = false
            };

            return generalCategory;
        }

        private CategoryListViewModel CreateCategoryListViewModel(IMetadataSource metadataSource)
        {
            if (metadataSource is null)
            {
                return null;
            }

            // GroupBy keeps first-appearance order. Items with categories A, B, A give category A
            // with two items and category B with one, and the constructor then shows both headings
            // because there are two.
            var categoryListViewModel = new CategoryListViewModel(
                metadataSource.Name,
                metadataSource.GetItems()
                              .GroupBy(item => item.Category)
                              .Select(group => CreateViewCategory(group.Key, group))
                              .ToList());

            return categoryListViewModel;
        }

        /// <summary>
        /// ShowName keeps its default of true here; the CategoryListViewModel constructor sets the
        /// final value.
        /// </summary>
        private ViewCategory CreateViewCategory(string name, IEnumerable<ViewItem> items)
        {
            return new ViewCategory()
            {
                Name = name,
                Items = items.ToList(),
            };
        }

        #endregion Methods

        #region Fields

        private DocumentSource m_documentSource;
        private ViewCategory m_generalCategory;
        private IList<IMetadataSource> m_imagesetSources;
        private IMetadataSource m_selectedSource;
        private CategoryListViewModel m_selectedContent;

        #endregion Fields
    }
}
