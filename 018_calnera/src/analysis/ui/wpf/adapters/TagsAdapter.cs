/*
 * Keeps a tags view model's list of available tag names current for an experiment, and exposes the
 * selected tags as plain strings. Every source-scope change of the experiment swaps the watched
 * document and refreshes the list. Tag changes cause a refresh only when their analysis flag
 * matches this adapter's. Refreshes run on the UI thread through BrowserUI.RunAsync. Disposal
 * detaches both event handlers.
 */
using System;
using System.Linq;

using calnera.analysis.ui.wpf.collections;
using calnera.analysisui;
using calnera.browser;
using calnera.ImageAbstraction;


namespace calnera.analysis.ui.wpf.adapters
{
    public class TagsAdapter : IDisposable
    {

        #region protected members

        private Experiment m_experiment;

        private IDocument m_document;

        private bool m_useAnalysis;

        private bool m_isDisposed;

        #endregion

        #region public properties

        public TagsPropertyModel ViewModel { get; private set; }

        #endregion

        #region protected properties

        private IDocument Document
        {
            get => m_document;
            set
            {
                // Assigning the same document returns early, so the handler is never added twice.
                if (m_document == value) return;

                // unregister old document
                (m_document as Document)?.Let(d =>
                {
                    d.ObjectTagChanged -= ObjectTagsChanged;
                });

                // set new document
                m_document = value;

                // register new document
                (m_document as Document)?.Let(d =>
                {
                    d.ObjectTagChanged += ObjectTagsChanged;
                });
            }
        }

        public string[] SelectedTags
        {
            // A null selection reads as an empty array.
            get => ViewModel.SelectedTags?.Select(option => option.Text).ToArray()
                ?? [];

            set
            {
                if (value is null)
                    value = [];

                // The comparison is order-sensitive: ["a","b"] against ["b","a"] still replaces
                // the collection, while an equal sequence leaves it untouched.
                if (SelectedTags.SequenceEqual(value))
                    return;

                ViewModel.SelectedTags = new ObservablePropertyChangeCollection<ItemModel>(
                    value.Select(v => new ItemModel() { Text = v }));
            }
        }

        #endregion


        #region Construction and disposal

        public TagsAdapter(Experiment experiment, TagsPropertyModel viewModel, bool useAnalysis = false)
        {
            m_experiment = experiment;
            m_useAnalysis = useAnalysis;

            this.ViewModel = viewModel;
            UpdateModel();

            m_experiment.SourceScopeChanged += Experiment_Source_Changed;
            // Calling the handler directly attaches the experiment's current source document and
            // refreshes the list. The handler does not use its arguments.
            Experiment_Source_Changed(null, null);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    m_experiment.SourceScopeChanged -= Experiment_Source_Changed;
                    // Setting Document to null detaches the tag-change handler through the
                    // property setter.
                    this.Document = null;
                }

                m_isDisposed = true;
            }
        }


        #endregion

        #region Experiment_Source_Changed

        private void Experiment_Source_Changed(object sender, EventArgs e)
        {
            this.Document = m_experiment?.SourceDocument;
            UpdateModel();
        }


        #endregion

        #region ObjectTagsChanged

        private void ObjectTagsChanged(object sender, ObjectTagArgs e)
        {
            // Tag changes for the other analysis mode are ignored.
            if (e.UseAnalysis == m_useAnalysis)
            {
                UpdateModel();
            }
        }


        #endregion

        #region UpdateModel

        private void UpdateModel()
        {
            BrowserUI.RunAsync(() =>
            {
                // Document is checked when the queued work runs; while it is null, the previous
                // AvailableTags list stays.
                if (this.Document != null)
                {
                    var tags = ObjectTagSource.GetTagNames(m_experiment, m_useAnalysis);
                    this.ViewModel.AvailableTags = [.. tags.OrderBy(tag => tag)];
                }
            });
        }


        #endregion
    }
}
