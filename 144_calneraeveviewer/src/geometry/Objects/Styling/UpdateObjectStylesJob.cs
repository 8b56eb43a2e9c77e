using calnera.browser;
using calnera.browser.jobs;
using calnera.eveviewer.geometry.Objects.Jobs;
using calnera.eveviewer.geometry.objects;
using calnera.ImageAbstraction;
using calnera.objectstore.styles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace calnera.eveviewer.geometry.Objects.Styling;

/// <summary>
/// Event arguments for when a batch of style updates is completed.
/// Contains the IDs of objects that were successfully processed in the batch.
/// </summary>
public class ObjectStyleBatchCompletedEventArgs : EventArgs
{
    public HashSet<long> CompletedIds { get; }
    public IObjectStyleMap Styles { get; }

    public ObjectStyleBatchCompletedEventArgs(HashSet<long> completedIds, IObjectStyleMap styles)
    {
        CompletedIds = completedIds;
        Styles = styles;
    }
}

/// <summary>
/// A job for updating object styles from the database.
/// </summary>
internal class UpdateObjectStylesJob : Job
{
    /// <summary>
    /// Shared token used by cancelFamily to cancel every style job at once.
    /// </summary>
    public static object Family = new();

    // copy of parameter before work is done
    readonly List<HashSet<long>> m_requestedIds;

    // all work gets collected in this variable after work is done
    IObjectStyleMap? m_loadedStyles;

    // context for additional setup and resource management of object styling
    private readonly calnera.objectstore.styles.RuleContext? m_ruleContext;
    private readonly ObjectProvider m_objectProvider;

    /// <summary>
    /// Provides notification of batches being written.  The IDs of the objects in the batch are provided.
    /// </summary>
    public event EventHandler<ObjectStyleBatchCompletedEventArgs>? BatchCompleted;

    // constructor for jobs including lock acquisition and naming
    public UpdateObjectStylesJob(Document document, IImage5D image, ObjectProvider objectProvider, List<HashSet<long>> objectIds)
    {
        // Holds the document lock and a singleton rule so style loads against one document do not
        // overlap.
        AcquireDocumentLock(document, true);
        Rule = new SingletonObjectsJobRule(document);
        Name = "Loading object colors";
        m_requestedIds = objectIds;
        m_objectProvider = objectProvider;
        // The rule context is null when there is no provider or no styles, and run then fails at
        // once.
        m_ruleContext = m_objectProvider?.Styles?.CreateContext();
    }

    public override void Free()
    {
        // The context is owned by this job and released here.
        m_ruleContext?.Dispose();
        base.Free();
    }

    public override bool belongsTo(object family)
    {
        return Family == family;
    }

    public override JobResult run(IProgressMonitor monitor)
    {
        if (m_ruleContext == null)
        {
            return JobResult.Failed;
        }

        // Cancellation is checked only between batches; a started GetStyles call gets the token
        // itself.
        foreach (var batch in m_requestedIds)
        {
            if (monitor.IsCanceled)
                break;

            IObjectStyleMap batchLoadedStyles = m_ruleContext.GetStyles(batch, monitor.Token);

            // The first batch map becomes the accumulator, so later unions write into that same
            // instance, which was also handed to the first batch's event.
            if (m_loadedStyles == null)
                m_loadedStyles = batchLoadedStyles;
            else
                m_loadedStyles.Union(batchLoadedStyles);

            SignalBatchCompleted(batch, batchLoadedStyles, monitor);
        }

        // A cancel during the last batch still reports Canceled even though every batch ran.
        if (monitor.IsCanceled)
            return JobResult.Canceled;

        return JobResult.Success;
    }

    private void SignalBatchCompleted(HashSet<long> ids, IObjectStyleMap styles, IProgressMonitor monitor)
    {
        // Once cancelled, no further batch events go out.
        if (monitor.IsCanceled)
            return;

        // This notification is decoupled from the worker and runs independently so that work can continue while UI
        // thread handles notification. Fire and forget is ideal since we are only reporting results
        Task.Factory.StartNew(() =>
        {
            // The ids are copied so handlers get their own set, separate from the job's batch
            // list.
            var copy = new HashSet<long>(ids);
            BatchCompleted?.Invoke(this, new ObjectStyleBatchCompletedEventArgs(copy, styles));
        });
    }
}
