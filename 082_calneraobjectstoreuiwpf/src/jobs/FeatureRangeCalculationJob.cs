/*
 * Document job that finds the minimum and maximum of one feature value across the objects in a
 * list of selections. The selections are merged into a sorted set of distinct object ids, with ids
 * loaded from the store for selections that carry none. The feature is then computed for each
 * object, and NaN and infinite values are skipped. Callers read MinValue and MaxValue after a
 * Success result; when UseRounding is set, the limits are widened to round numbers.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstoreui.wpf.jobs;

class FeatureRangeCalculationJob : DocumentJob
{
    public FeatureRangeCalculationJob(Document document, bool useAnalysis, IFeatureDescriptor<IFeature> feature, int featureIndex, List<Selection> selections)
       : base(document)
    {
        m_useAnalysis = useAnalysis;
        m_feature = feature;
        m_featureIndex = featureIndex;
        m_selections = selections;
        Name = "Calculating feature range";
    }


    public double MinValue { get; private set; }
    public double MaxValue { get; private set; }

    public bool UseRounding { get; set; }

    public override JobResult run(IProgressMonitor monitor)
    {
        // Fails at once when there is no feature or no selection, before any context is opened.
        if (m_feature is null || m_selections is null || m_selections.Count == 0)
        {
            return JobResult.Failure;
        }

        double min = Double.PositiveInfinity;
        double max = Double.NegativeInfinity;

        int monitorCounter = 0;
        // A sorted set removes duplicates, so an object covered by several selections is counted
        // once.
        SortedSet<long> objectIds = new();
        using (IFeatureContext context = FeatureContextFactory.ForDocument(Document, m_useAnalysis, m_feature))
        {
            foreach (Selection selection in m_selections)
            {
                if (selection.Ids is not null)
                {
                    objectIds.UnionWith(selection.Ids);
                }
                else
                {
                    // A selection without explicit ids is resolved by loading its objects. Parts
                    // are set to None first because only the ids are used.
                    selection.SetParts(ObjectParts.None);
                    IEnumerable<long> selectedIds = ObjectStoreHelper.LoadObjects(context.Store, selection).Select(x => x.Id);
                    objectIds.UnionWith(selectedIds);
                }
            }

            monitor.BeginTask("Calculating features", objectIds.Count);
            foreach (long id in objectIds)
            {
                // Cancellation is checked once per object, and the job returns Canceled without
                // setting MinValue or MaxValue.
                if (monitor.IsCanceled)
                {
                    return JobResult.Canceled;
                }

                IFeature objectFeatures = m_feature.CreateInstance(context, id, monitor.Token);
                // Progress is reported in batches instead of once per object.
                if (++monitorCounter > 100)
                {
                    monitorCounter = 0;
                    monitor.Worked(100);
                }
                // Objects with no feature instance, and values that are NaN or infinite, leave min
                // and max unchanged.
                if (objectFeatures is not null)
                {
                    double value = objectFeatures.GetDoubleValue(m_featureIndex);

                    if(!double.IsNaN(value) && !double.IsInfinity(value))
                    {
                        min = Math.Min(min, value);
                        max = Math.Max(max, value);
                    }
                }
            }
        }
        // min is still positive infinity only when no object gave a finite value, which includes
        // the case of an empty id set.
        if (double.IsInfinity(min))
        {
            return JobResult.Failure;
        }

        MinValue = min;
        MaxValue = max;

        if (UseRounding)
        {
            // if maxValue is much greater than minValue, then we 
            // need to be more tolerant for round-off
            double range = MaxValue - MinValue;
            // A zero range would make Log10 return negative infinity, so the span is widened to 1
            // first.
            if (range == 0)
            {
                MaxValue = MinValue + 1;
                range = MaxValue - MinValue;
            }
            // Example: min 12.34 and max 5678.9 give range 5666.56, exp 3, decimals max(0, 0) = 0
            // and pow 1, so the limits become 12 and 5679. A range of 0.5 gives exp -1, decimals
            // -4 and pow 0.0001.
            int exp = (int)Math.Floor(Math.Log10(range));
            int decimals = exp >= 1 ? Math.Max(0, exp - 3) : exp - 3;
            double pow = Math.Pow(10, decimals);

            // Floor on the minimum and ceiling on the maximum move both limits outward, so the
            // rounded range still contains every value found.
            MinValue = pow * Math.Floor(MinValue / pow);
            MaxValue = pow * Math.Ceiling(MaxValue / pow);
        }

        return JobResult.Success;
    }

    private readonly bool m_useAnalysis;
    private readonly IFeatureDescriptor<IFeature> m_feature;
    private readonly int m_featureIndex;
    private readonly List<Selection> m_selections;
}
