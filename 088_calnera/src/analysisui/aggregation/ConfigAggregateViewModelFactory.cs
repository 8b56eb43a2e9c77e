/*
 * Builds a ConfigAggregateViewModel for one pipeline descriptor and writes the edited aggregation
 * settings back into the pipeline. Create first asks the aggregation store whether a run with the
 * current configuration hash exists. It then parses the descriptor's serialized pipeline XML to
 * fill in object tags and column view models. ApplyViewModel and ApplyHcaSetup both go through
 * InternalUpdatePipeline, which changes either the held pipeline or one freshly loaded from the
 * descriptor, saves it, and keeps the stored run's setup in step when the hash did not change.
 * Gradients come from the registry, filtered to statistics usage, and unknown gradients named by
 * columns are registered on the fly.
 */
using calnera.analysis.core;
using calnera.analysisoperations.aggregatefeatures;
using calnera.analysisui.documents;
using calnera.browser.gradients;
using calnera.ImageAbstraction;
using calnera.objectstore.aggregation;
// using calnera.objectstore.controls; (no such namespace; nothing of it is used here)
using calnera.objectstore.features;
using calnera.objectstore.features.aggregation;
using calnera.objectstore.features.aggregation.json;
using calnera.objectstoreui.features;
using System.Xml;

namespace calnera.analysisui.aggregation;

public class ConfigAggregateViewModelFactory
{
    /// <summary>
    /// Filters the gradient list, and is the usage type attached to gradients that
    /// GetGradientDescriptor registers or updates.
    /// </summary>
    internal static readonly UsageType GradientUsageType = UsageType.Statistics;

    /// <summary>
    /// Gradient used when a column names none or an unusable one; if the registry has no gradient
    /// with this id, m_defaultGradient is null.
    /// </summary>
    internal static readonly Guid DefaultGradientID = new("{709663D6-5F46-45BC-AAB0-1058F4108401}");
    private readonly IAggregationStoreFactory m_aggregationStoreFactory;
    private readonly PipelineDescriptor m_descriptor;
    /// <summary>
    /// Computed on the first column conversion and reused for every later one.
    /// </summary>
    private readonly Lazy<DisplayItem<string>[]> m_metadataOptions = new(DisplayItemHelper.GetMetadataOptions);
    private readonly GradientDescriptor m_defaultGradient;
    /// <summary>
    /// Null when the two-argument constructor is used; updates then load a fresh pipeline from the
    /// descriptor each time.
    /// </summary>
    private readonly Pipeline? m_pipeline;
    /// <summary>
    /// Not readonly because GetGradientDescriptor replaces it after adding or updating a registry
    /// gradient.
    /// </summary>
    private List<GradientDescriptor> m_gradientList;

    public bool HasPipeline => m_pipeline != null;

    public ConfigAggregateViewModelFactory(IAggregationStoreFactory aggregationStoreFactory, PipelineDescriptor descriptor, Pipeline? pipeline)
    {
        m_aggregationStoreFactory = aggregationStoreFactory;
        // Takes a snapshot copy, so later registry changes are only seen after an explicit
        // refresh.
        m_gradientList = [.. Browser.GradientRegistry.GetGradients(GradientUsageType)];
        m_defaultGradient = m_gradientList.FirstOrDefault(x => x.Id == DefaultGradientID);
        m_pipeline = pipeline;
        m_descriptor = descriptor;
    }

    public ConfigAggregateViewModelFactory(IAggregationStoreFactory aggregationStoreFactory, PipelineDescriptor descriptor)
    {
        m_aggregationStoreFactory = aggregationStoreFactory;
        m_gradientList = [.. Browser.GradientRegistry.GetGradients(GradientUsageType)];
        m_defaultGradient = m_gradientList.FirstOrDefault(x => x.Id == DefaultGradientID);
        m_descriptor = descriptor;
    }

    public ConfigAggregateViewModel Create()
    {
        var pipelineId = m_descriptor.PipelineId.ToString();
        // A live pipeline's hash is recomputed from its current state, so edits not yet saved are
        // reflected; otherwise the descriptor's stored hash is used.
        var hash = m_pipeline == null
            ? m_descriptor.ConfigurationHash
            : PipelineConfigurationHash.Create(m_pipeline, null);
        var runAlreadyExists = false;

        using (var store = m_aggregationStoreFactory.CreateCommands())
        {
            // Only the existence of a matching run matters here; the store is disposed before the
            // view model is built.
            var currentRun = store.GetRuns(pipelineId).FirstOrDefault(x => x.Configuration == hash);

            if (currentRun != null)
            {
                runAlreadyExists = true;
            }
        }

        var viewModel = new ConfigAggregateViewModel(m_descriptor.Name, runAlreadyExists, m_gradientList);

        // Any exception skips the remaining steps. For example, malformed XML leaves ObjectTags
        // and Columns unset, but the view model is still returned with its run flag and gradient
        // list.
        try
        {
            // A null resolver stops external references in the XML from being resolved while it
            // loads.
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(m_descriptor.SerializedPipeline);

            var pipelineXml = new PipelineXml();
            pipelineXml.LoadOnlyFeatures(document);

            // Tags must be set before the columns are built, because ToColumnViewModel matches
            // each column's tag against parent.ObjectTags.
            viewModel.ObjectTags = [.. pipelineXml.ExtractObjectTags(document)];

            var hcaSettings = pipelineXml.GetHcaSettings(document);
            CreateColumnsFromXML(viewModel, hcaSettings);
        }
        catch
        {
            // ignored
        }

        return viewModel;
    }

    /// <summary>
    /// Gives an empty HcaSettings instead of throwing when the serialized pipeline is missing or
    /// cannot be parsed.
    /// </summary>
    public HcaSettings GetHcaSettings()
    {
        try
        {
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(m_descriptor.SerializedPipeline);
            return new PipelineXml().GetHcaSettings(document);
        }
        catch
        {
            return new HcaSettings();
        }
    }

    public void ApplyViewModel(ConfigAggregateViewModel viewModel)
    {
        InternalUpdatePipeline(pipeline => UpdatePipeline(pipeline, viewModel));
    }

    public void ApplyHcaSetup(HcaSettings settings)
    {
        InternalUpdatePipeline(pipeline => pipeline.HcaSetup = HcaSettingsConverter.ToJson(settings));
    }

    public static bool HasAggregationOperation(PipelineDescriptor? descriptor)
    {
        // A null descriptor or empty XML yields false without any parsing.
        if (descriptor == null || string.IsNullOrEmpty(descriptor.SerializedPipeline))
        {
            return false;
        }

        try
        {
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(descriptor.SerializedPipeline);
            // Matches only operation elements directly under /pipeline/operations whose type-id
            // attribute equals the aggregate-features id.
            var operationNodes = document.SelectNodes("/pipeline/operations/operation[@type-id='calnera.analysis.store.AggregateFeatures']");
            return operationNodes != null && operationNodes.Count > 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Applies a change to the pipeline, saves it through the descriptor, and updates the matching
    /// stored run's setup when the configuration hash stayed the same.
    /// </summary>
    private void InternalUpdatePipeline(Action<Pipeline> modify)
    {
        // Read before saving so it can be compared with the descriptor's hash after saving.
        var oldConfigurationHash = m_descriptor.ConfigurationHash;
        string oldHcaSetup;

        if (m_pipeline != null)
        {
            modify(m_pipeline);
            // Read after modify runs, so despite its name this holds the modified setup that gets
            // written to the run.
            oldHcaSetup = m_pipeline.HcaSetup;
            m_descriptor.InternalSavePipeline(m_pipeline, null);
        }
        else
        {
            var pipeline = new Pipeline(new NullErrorHandler());
            m_descriptor.LoadPipeline(pipeline, true);
            modify(pipeline);
            oldHcaSetup = pipeline.HcaSetup;
            m_descriptor.InternalSavePipeline(pipeline, null);
        }

        var newConfigurationHash = m_descriptor.ConfigurationHash;

        // The run is only touched when the hash is unchanged. A changed hash leaves existing runs
        // as they are, because none of them match the new configuration.
        if (oldConfigurationHash == newConfigurationHash)
        {
            using var store = m_aggregationStoreFactory.CreateCommands();
            var run = store
                .GetRuns(m_descriptor.PipelineId.ToString())
                .FirstOrDefault(r => r.Configuration == oldConfigurationHash);

            // Writes only when the stored setup differs, so an unchanged setup causes no store
            // update.
            if (run != null && run.Setup != oldHcaSetup)
            {
                store.UpdateRunSetup(run.Id, oldHcaSetup);
            }
        }
    }

    /// <summary>
    /// Serializes every view model column into HcaSetup, then rebuilds the feature list of the
    /// first aggregate-features operation from the count and object-feature columns.
    /// </summary>
    private static void UpdatePipeline(Pipeline pipeline, ConfigAggregateViewModel viewModel)
    {
        var hcaSettings = new HcaSettings
        {
            Columns = [.. viewModel.Columns.Select(column => column.ToColumnDefinition())]
        };

        pipeline.HcaSetup = HcaSettingsConverter.ToJson(hcaSettings);

        // Both column filters drop columns whose definition comes back null, so they do not reach
        // GetAggregateFeatureInfo.
        var countColumns = viewModel.Columns
            .Where(column => column.Type?.Value == ColumnType.ObjectCount)
            .Select(column => column.ToColumnDefinition())
            .WhereNotNull();

        var objectFeatureColumns = viewModel.Columns
            .Where(column => column.Type?.Value == ColumnType.ObjectFeature)
            .Select(column => column.ToColumnDefinition())
            .WhereNotNull();

        // Only the first aggregate-features operation is updated; a pipeline without one keeps
        // only the new HcaSetup.
        var aggregateOptions = pipeline.Items.FirstOrDefault(op => op.Operation is AggregateFeaturesOperation);

        if (aggregateOptions?.Operation is AggregateFeaturesOperation aggregate)
        {
            var aggregateFeatureInfos = GetAggregateFeatureInfo(objectFeatureColumns, countColumns);
            // A new array is assigned only when none is set or the element-wise contents differ.
            // Otherwise the existing features stay and listeners are just notified.
            if (aggregate.Features == null || !aggregateFeatureInfos.AsSpan().SequenceEqual(aggregate.Features))
            {
                aggregate.Features = aggregateFeatureInfos;
            }
            else
            {
                aggregate.NotifyPropertiesChanged();
            }
        }
    }

    /// <summary>
    /// Feature columns are sorted by tag id, feature id and value, then deduplicated. Each tagged
    /// count column becomes an entry for the id feature. Union appends those entries after the
    /// feature entries, skipping ones already present. Example: count columns for tags A, A and B
    /// give two id-feature entries, for A and B. Distinct and Union rely on AggregateFeatureInfo's
    /// equality.
    /// </summary>
    internal static AggregateFeatureInfo[] GetAggregateFeatureInfo(IEnumerable<ColumnDefinition> objectFeatureColumns, IEnumerable<ColumnDefinition> objectCountColumns)
    {
        var objectFeatureColumnDefinitions = objectFeatureColumns
            .OrderBy(c => c.Tag?.Id)
            .ThenBy(c => c.FeatureId)
            .ThenBy(c => c.FeatureValue)
            .Select(column => new AggregateFeatureInfo
            {
                Tag = column.Tag,
                FeatureId = column.FeatureId,
                Value = column.FeatureValue
            })
            .Distinct()
            .ToArray();

        var idFeatureDesc = new IdFeatureDescriptor();

        // Count columns without a tag are dropped, since the entry is keyed by tag.
        var objectCountColumnDefinitions = objectCountColumns
            .Where(col => col.Tag != null)
            .Select(col => new AggregateFeatureInfo
            {
                Tag = col.Tag,
                FeatureId = idFeatureDesc.Id,
                Value = idFeatureDesc.Name
            })
            .OrderBy(col => col.Tag?.Id)
            .Distinct();

        return objectFeatureColumnDefinitions
            .Union(objectCountColumnDefinitions)
            .ToArray();
    }

    /// <summary>
    /// Builds column view models from the settings in two passes, then links calculation columns to
    /// their operands by name.
    /// </summary>
    private void CreateColumnsFromXML(ConfigAggregateViewModel parent, HcaSettings? hcaSettings)
    {
        try
        {
            var columnDefinitions = hcaSettings?.Columns ?? [];
            var definitionsByName = new Dictionary<string, ColumnDefinition>();
            foreach (var columnDefinition in columnDefinitions)
            {
                var columnViewModel = ToColumnViewModel(columnDefinition, parent);
                columnViewModel.SetOriginalColumnDef(columnDefinition);
                // Columns without a name are converted but neither shown nor indexed, so
                // calculation columns cannot refer to them.
                if (columnDefinition.Name != null)
                {
                    parent.Columns.Add(columnViewModel);

                    // With duplicate names, the later definition overwrites the earlier one here,
                    // so calculation wiring uses the last definition.
                    definitionsByName[columnDefinition.Name] = columnDefinition;
                }
            }
            // A second pass is needed because a calculation can name columns defined after it.
            foreach (var columnCombine in parent.Columns.OfType<ColumnViewModel>().Where(c => c.Type?.Value == ColumnType.Calculation))
            {
                if (columnCombine.Name != null)
                {
                    var columnDef = definitionsByName[columnCombine.Name];

                    // Operand names that match no column leave the operand null.
                    columnCombine.FirstColumn = parent.Columns.FirstOrDefault(c => c.Name == columnDef.ColumnA);
                    columnCombine.SecondColumn = parent.Columns.FirstOrDefault(c => c.Name == columnDef.ColumnB);
                    columnCombine.AutoGenerateName = columnCombine.IsNameAutoGenerated();

                    var range = columnDef.Range ?? GradientRange.Default;
                    columnCombine.InitializeRange(range.Min, range.Max);
                }
            }

            // Keeps a current column that is already set; with no columns at all it stays null.
            parent.CurrentColumn ??= parent.Columns.FirstOrDefault();

            // Built from every raw definition, including unnamed ones, rather than from the view
            // model columns.
            parent.SetOriginalAggregateFeatureInfo(GetAggregateFeatureInfo(columnDefinitions.Where(c => c.Type == ColumnType.ObjectFeature),
                columnDefinitions.Where(c => c.Type == ColumnType.ObjectCount)));
        }
        catch
        {
            // ignored
        }
    }

    private ColumnViewModel ToColumnViewModel(ColumnDefinition columnDefinition, ConfigAggregateViewModel parent)
    {
        var featureDesc = FeatureRegistry.Instance.GetFeatureDescriptor(columnDefinition.FeatureId);
        var featureMember = featureDesc?.GetFeatureMemberInfos().FirstOrDefault(i => i.Name == columnDefinition.FeatureValue);
        // Null when the feature id is unknown or its value name matches no member of the
        // descriptor.
        var feature = featureMember != null
            ? new FeatureItem { Feature = featureDesc, ValueIndex = featureMember.Index }
            : null;
        var gradient = GetGradientDescriptor(columnDefinition.Gradient, parent);
        var gradientRange = columnDefinition.Range ?? GradientRange.Default;
        // Missing or unrecognised type, aggregation and formula fall back to count, min and ratio
        // respectively.
        var columnType = DisplayItemHelper.GetDisplayItem(columnDefinition.Type) ?? DisplayItemHelper.CountColumnType;

        var columnViewModel = new ColumnViewModel(parent, columnType)
        {
            Name = columnDefinition.Name,
            SelectedMetadata = m_metadataOptions.Value.FirstOrDefault(x => x.Value == columnDefinition.Key),
            SelectedTag = parent.ObjectTags.FirstOrDefault(c => c.Id == columnDefinition.Tag?.Id),
            ObjectFeature = feature,
            SelectedAggregation = DisplayItemHelper.GetDisplayItem(columnDefinition.Aggregation) ?? DisplayItemHelper.MinAggregation,
            Formula = DisplayItemHelper.GetDisplayItem(columnDefinition.Formula) ?? DisplayItemHelper.RatioFormula,
            Gradient = gradient,
            UseAutomaticRange = gradientRange.UseAutomatic
        };
        columnViewModel.AutoGenerateName = columnViewModel.IsNameAutoGenerated();
        columnViewModel.InitializeRange(gradientRange.Min, gradientRange.Max);

        return columnViewModel;
    }

    /// <summary>
    /// Resolves a column's gradient. Missing info or a non-GUID id gives the default. An id missing
    /// from the current list is registered, or gets the statistics usage added, and then the list
    /// is refreshed and looked up again.
    /// </summary>
    private GradientDescriptor GetGradientDescriptor(GradientInfo? gradientInfo, ConfigAggregateViewModel viewModel)
    {
        if (gradientInfo == null)
        {
            return m_defaultGradient;
        }

        if (!Guid.TryParse(gradientInfo.Id, out var gradientInfoGuid))
        {
            return m_defaultGradient;
        }

        var gradient = m_gradientList.FirstOrDefault(x => x.Id == gradientInfoGuid);

        if (gradient == null)
        {
            //Gradient is not in collection
            if (gradientInfo.Id == null || gradientInfo.Name == null || gradientInfo.Points == null)
            {
                return m_defaultGradient;
            }

            // The registry may hold this id under other usage types, which is why it was absent
            // from the filtered list.
            var existingGradient = Browser.GradientRegistry.GetGradient(gradientInfoGuid);

            //Create new Gradient and add it to registry
            if (existingGradient == null)
            {
                //Create new Gradient
                Browser.GradientRegistry.Add(new GradientDescriptor(gradientInfoGuid)
                {
                    Name = gradientInfo.Name,
                    Gradient = gradientInfo.AsColorGradient(),
                    UsageTypes = [GradientUsageType]
                });
            }
            else if (!existingGradient.UsageTypes.Contains(GradientUsageType))
            {
                //Add missing usage type
                existingGradient.UsageTypes = [.. existingGradient.UsageTypes.Prepend(GradientUsageType)];
                // Prepend keeps the existing usage types and adds statistics in front of them.
                Browser.GradientRegistry.UpdateGradient(existingGradient);
            }

            // Pushes the refreshed list to the view model as well, so the newly registered
            // gradient can be selected there.
            m_gradientList = [.. Browser.GradientRegistry.GetGradients(GradientUsageType)];
            viewModel.GradientList = m_gradientList;

            // Falls back to the default if the registry still does not list the gradient under
            // statistics usage.
            return m_gradientList.FirstOrDefault(x => x.Id == gradientInfoGuid) ?? m_defaultGradient;
        }

        return gradient ?? m_defaultGradient;
    }
}
