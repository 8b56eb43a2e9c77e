/*
 * Caches histograms for each image scope of one document, in separate low- and high-resolution
 * maps keyed by image Id, and starts a background job to fill an entry whenever it is missing or
 * no longer valid. ForDocument keeps a single provider in the document's user data. Document edit
 * events queue invalidations, and an EventHandlingTimer batches them, so many edits inside its
 * interval are handled in one pass that cancels the scope's jobs and drops its entries. A snapshot
 * restore clears every entry at once. When the document keeps no lock other than reader-only ones,
 * the provider stops scheduling jobs, and m_isStopped is never cleared. m_lockObject guards both
 * maps, the pending list and the flag.
 */
namespace calnera.shareui.controls
{
    using System.Collections.Generic;
    using System.Linq;
    using calnera.browser;
    using calnera.browser.jobs;
    using calnera.ImageAbstraction;
    using calnera.shareui.controls.histogram;

    public class DocumentHistogramProvider
    {
        /// <summary>
        /// Returns null when the document has no user data store. Otherwise the first call creates
        /// the provider and stores it under a fixed key, so later calls for the same document get
        /// the same instance.
        /// </summary>
        public static DocumentHistogramProvider ForDocument(Document document)
        {
            if (document.UserData == null)
            {
                return null;
            }

            DocumentHistogramProvider provider;

            if (!document.UserData.GetData("DocumentHistogramProvider", out provider))
            {
                provider = new DocumentHistogramProvider(document);
                document.UserData.SetData("DocumentHistogramProvider", provider);
            }

            return provider;
        }

        private Document m_document;
        private Dictionary<string, HistogramData> m_lowResHistograms = new Dictionary<string, HistogramData>();
        private Dictionary<string, HistogramData> m_highResHistograms = new Dictionary<string, HistogramData>();
        private object m_lockObject = new object();
        /// <summary>
        /// Batches data-change handling; 1000 * 30 gives an interval of 30 000 ms.
        /// </summary>
        private EventHandlingTimer m_dataChangeEventCollector = new EventHandlingTimer(1000 * 30);
        /// <summary>
        /// Invalidations queued by HandleDataChanged; the timer's action drains them all together.
        /// </summary>
        private List<System.Action> m_pendingDataChanges = new List<System.Action>();
        /// <summary>
        /// Once set by Stop, GetHistogram still creates and returns histograms but schedules no job
        /// for them, and queued changes return early.
        /// </summary>
        private bool m_isStopped;

        private DocumentHistogramProvider(Document document)
        {
            m_document = document;
            document.ScopeRemoving += HandleDataChanged;
            document.StructureChanged += HandleDataChanged;
            document.RegionModified += HandleDataChanged;
            document.RestorePointManager.SnapshotRestoring += HandleSnapshotRestoring;
            Browser.DocumentHandler.DocumentLockRemoved += HandleDocumentLockRemoved;
            // Passing true also lets the timer run queued work on its own interval, not only when
            // the document finishes an operation.
            m_dataChangeEventCollector.ConfigureUpdateOnEndOperation(m_document, true);
        }

        private void HandleDocumentLockRemoved(object sender, DocumentLockEventArgs e) => HandleDocumentLockRemoved(e.DocumentLock);

        private void HandleDocumentLockRemoved(DocumentLock docLock)
        {
            if (docLock.Document == m_document)
            {
                var locks = Browser.DocumentHandler.getDocumentLocks(m_document);

                // Stops when no locks remain or all are reader-only; the handler is unsubscribed
                // first so it does not fire again.
                if (locks == null || !locks.Any() || locks.All(lck => lck.ReaderOnly))
                {
                    Browser.DocumentHandler.DocumentLockRemoved -= HandleDocumentLockRemoved;
                    Stop();
                }
            }
        }


        public HistogramData GetLowResolution(IImage5D scope)
        {
            return GetHistogram(m_lowResHistograms, scope);
        }

        public HistogramData GetHighResolution(IImage5D scope)
        {
            return GetHistogram(m_highResHistograms, scope);
        }

        private HistogramData GetHistogram(Dictionary<string, HistogramData> container, IImage5D image)
        {
            HistogramData histogram;
            // The container's identity selects the resolution, so callers must pass one of the two
            // fields.
            var forLowResolution = container == m_lowResHistograms;

            lock (m_lockObject)
            {
                // A new computation starts only when no entry exists for the Id or the cached one
                // reports it is no longer valid; otherwise the cached object is returned as it is,
                // possibly still being filled.
                if (!container.TryGetValue(image.Id, out histogram) || !histogram.IsValid)
                {
                    histogram = ScalableHistogramJob.InitHistogramData(image);
                    container[image.Id] = histogram;

                    var roi = new Roi(image);
                    var family = GetFamily(image, forLowResolution);

                    // Cancels any job of the same scope and resolution before the replacement is
                    // scheduled.
                    Browser.JobManager.cancelFamily(family);

                    var job = new ScalableHistogramJob(m_document)
                    {
                        MaxMbToAnalyze = forLowResolution ? 300 : 0,
                        Family = family,
                    };

                    // Covers every channel, from 0 to SizeC - 1.
                    job.Init(histogram, roi, Enumerable.Range(0, image.Bounds.SizeC));

                    histogram.BeginOperation();

                    if (!m_isStopped)
                    {
                        Browser.JobManager.schedule(job);
                    }
                }
            }

            return histogram;
        }

        private HistogramJobFamily GetFamily(IImage5D image, bool lowRes)
        {
            return new HistogramJobFamily
            {
                Document = m_document,
                ScopeId = image.NumericId,
                IsLowRes = lowRes
            };
        }

        /// <summary>
        /// The timer holds only one pending action, so a drain may already be waiting; each drain
        /// copies and clears the whole list under the lock, then runs the changes outside it.
        /// </summary>
        private void HandleDataChanged(object sender, ScopeEventArgs e)
        {
            var id = e.Image.NumericId;
            var scopeId = e.Image.Id;

            System.Action change = () =>
            {
                HistogramData lowResHistogram = null;
                HistogramData highResHistogram = null;

                lock (m_lockObject)
                {
                    if (m_isStopped)
                    {
                        return;
                    }

                    // Cancels with a family that sets only the document and scope id, without a
                    // resolution.
                    Browser.JobManager.cancelFamily(new HistogramJobFamily { Document = m_document, ScopeId = id });

                    m_highResHistograms.TryGetValue(scopeId, out highResHistogram);
                    m_lowResHistograms.TryGetValue(scopeId, out lowResHistogram);

                    // With the entries removed, the next Get call starts a fresh job; the removed
                    // objects are invalidated after the lock is released.
                    m_highResHistograms.Remove(scopeId);
                    m_lowResHistograms.Remove(scopeId);
                }

                lowResHistogram?.Invalidate();
                highResHistogram?.Invalidate();
            };

            lock (m_lockObject)
            {
                m_pendingDataChanges.Add(change);
            }

            m_dataChangeEventCollector.Do(() =>
            {
                List<System.Action> changes;

                lock (m_lockObject)
                {
                    changes = new List<System.Action>(m_pendingDataChanges);
                    m_pendingDataChanges.Clear();
                }

                foreach (var pendingChange in changes)
                {
                    pendingChange();
                }
            });
        }

        /// <summary>
        /// Unlike data changes, a restore cancels the document's histogram jobs and clears both
        /// maps at once, not through the timer.
        /// </summary>
        private void HandleSnapshotRestoring(object sender, SnapshotEventArgs e)
        {
            lock (m_lockObject)
            {
                Browser.JobManager.cancelFamily(new HistogramJobFamily { Document = m_document });
                m_highResHistograms.Clear();
                m_lowResHistograms.Clear();
            }
        }

        /// <summary>
        /// Clears the same state as a snapshot restore, and also sets the flag that blocks further
        /// scheduling.
        /// </summary>
        private void Stop()
        {
            lock (m_lockObject)
            {
                m_isStopped = true;
                Browser.JobManager.cancelFamily(new HistogramJobFamily { Document = m_document });
                m_highResHistograms.Clear();
                m_lowResHistograms.Clear();
            }
        }
    }
}
