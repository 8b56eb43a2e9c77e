/*
 * Adapts the job's pipeline to one multi-run item before the job runs it. AdaptPipeline points the
 * leading selection operation at this item's image and keeps its channels. If a sub-region was
 * selected, it moves that region to the same offset in the new image. It then tags the first
 * store-object operation, injects the shared aggregation run values and fills batch parameters
 * with the item's label. Warnings, Errors and ProgressInPercentage are read by the runner when it
 * reports.
 */
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysisoperations.store;
using calnera.analysisui.documents;
using calnera.ImageAbstraction;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace calnera.analysisui.multiRunPanel;

internal class MultiRunnerBatchItem : IBatchAnalysisItem
{

    /// <summary>
    /// The aggregation fields are assigned afterwards by the runner.
    /// </summary>
    internal MultiRunnerBatchItem(IDocument document, MultiRunnerItem multiRunItem)
    {
        Document = document;
        UniqueLabel = multiRunItem.UniqueLabel;
        ImageId = multiRunItem.ImageId;
        StoreObjectMultiRunTag = multiRunItem.StoreObjectMultiRunTag;
    }

    public string ItemDescription => UniqueLabel;

    public List<string> Warnings { get; } = [];
    public List<ErrorDescription> Errors { get; } = [];

    public string ImageId { get; }
    public string UniqueLabel { get; }
    public IDocument Document { get; }
    public string StoreObjectMultiRunTag { get; }
    public int ProgressInPercentage { get; set; }
    public string AggregationRunId { get; set; }
    public string AggregationRunConfig { get; set; }

    /// <summary>
    /// Throws a plain Exception if the image doesn't load or if the first pipeline item isn't a
    /// selection operation.
    /// </summary>
    public void AdaptPipeline(Pipeline pipeline)
    {
        IImage5D image5D = GetImage5D();
        if (image5D == null)
        {
            throw new Exception("Image could not be loaded.");
        }

        
        if (pipeline.Items[0].Operation is not SelectionOperation selectionOperation)
        {
            throw new Exception("Pipeline has no selection operation!");
        }

        SelectionOperationSettings settings = selectionOperation.Settings;
        // Translation applies only when the selection isn't bound to the current image set and
        // full bounds are known.
        bool boundsTranslationEnabled = settings.SelectionHint != SelectionHint.CurrentImageSet && settings.FullBounds != default(SelectionBounds);
        SelectionBounds resultBounds = settings.Bounds;
        Point delta = default;

        // Example: full bounds starting at X 100 and a selection from 150 to 250 give delta 50. If
        // the new image starts at X 0, the selection becomes 50 to 150, keeping its width of 100,
        // while Z and T ranges are copied unchanged.
        if (boundsTranslationEnabled)
        {
            SelectionBounds imageBounds = settings.FullBounds;
            delta = new Point
            {
                X = resultBounds.X1 - imageBounds.X1,
                Y = resultBounds.Y1 - imageBounds.Y1,
            };
        }

        // Channels are saved before UpdateFromScope and restored after it.
        int[] channels = settings.Channels;
            
        settings.ImageSetId = image5D.Id;
        settings.UpdateFromScope(image5D);
            
        settings.Channels = channels;
        
        if (boundsTranslationEnabled)
        {
            SelectionBounds newBounds = settings.Bounds;
            SelectionBounds newImageBounds = settings.FullBounds;

            newBounds.X1 = newImageBounds.X1 + delta.X;
            newBounds.X2 = newBounds.X1 + resultBounds.X2 - resultBounds.X1;

            newBounds.Y1 = newImageBounds.Y1 + delta.Y;
            newBounds.Y2 = newBounds.Y1 + resultBounds.Y2 - resultBounds.Y1;

            newBounds.Z1 = resultBounds.Z1;
            newBounds.Z2 = resultBounds.Z2;
            newBounds.T1 = resultBounds.T1;
            newBounds.T2 = resultBounds.T2;

            settings.Bounds = newBounds;
        }
        settings.SwitchToScope(image5D);
        selectionOperation.Settings = settings;

        AdaptStoreObjectTag(pipeline);
        UpdateAggreagtionOperation(pipeline);
        AdaptPipelineSettings(pipeline);
    }

    /// <summary>
    /// Appends this item's tag to the first store-object operation, so [a] becomes [a, tag], and a
    /// null list becomes [tag].
    /// </summary>
    private void AdaptStoreObjectTag(Pipeline pipeline)
    {
        var storeObjectOperation = pipeline.Items
            .FirstOrDefault(item => item.Operation is StoreObjectOperation)?.Operation as StoreObjectOperation;
        if (storeObjectOperation != null)
        {
            storeObjectOperation.TagsToAdd = storeObjectOperation.TagsToAdd
                ?.Concat(new[] { StoreObjectMultiRunTag })
                .ToArray() ?? [StoreObjectMultiRunTag];
        }
    }

    IDocument IBatchAnalysisItem.GetCurrentDocument()
    {
        return Document;
    }

    private IImage5D GetImage5D()
    {
        return Document.ImageContainer.GetImage(ImageId);
    }

    /// <summary>
    /// Writes each parameter's derived value by reflection to the property of the same name on its
    /// operation; unknown property names are skipped.
    /// </summary>
    private void AdaptPipelineSettings(Pipeline pipeline)
    {
        BatchAnalysisParameter[] parameters = BatchAnalysisParameter.GetParameter(pipeline).ToArray();

        foreach (BatchAnalysisParameter parameter in parameters)
        {
            ProcessParameter(parameter, UniqueLabel);

            Operation operation = pipeline.GetOperation(parameter.OperationId).Operation;
            operation.GetType().GetProperty(parameter.ParameterName)
                ?.SetValue(operation, parameter.Value);
        }
    }

    /// <summary>
    /// Does nothing if neither aggregation value is set or there is no aggregate-features
    /// operation. The settings round-trip through JSON, the run fields are overwritten and
    /// RemoveOldRuns is forced to true. Exceptions are caught without being reported.
    /// </summary>
    private void UpdateAggreagtionOperation(Pipeline pipeline)
    {
        if(AggregationRunId == null && AggregationRunConfig == null)
            return;
        //nur storeoperation featuresAggregate
        var aggregationOperation = pipeline.Items.FirstOrDefault(x => x.OperationDescriptor.Identifier == "calnera.analysis.store.AggregateFeatures");
        if (aggregationOperation == null)
            return;

        try
        {
            var settings = GetSettings(aggregationOperation.Operation);

            if (AggregationRunId != null)
            {
                settings["RunIdentifier"] = AggregationRunId;
            }

            if (AggregationRunConfig != null)
            {
                settings["RunConfiguration"] = AggregationRunConfig;
            }
                

            settings["RemoveOldRuns"] = true;

            ApplySettings(aggregationOperation.Operation, settings);
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// An empty template yields the bare label. Otherwise the label goes before the last dot, so
    /// "result.csv" with "A1" gives "result_A1.csv" and "result" gives "result_A1".
    /// </summary>
    private void ProcessParameter(BatchAnalysisParameter batchParameter, string label)
    {
        string newValue = batchParameter.TemplateValue;
        if (string.IsNullOrEmpty(newValue))
        {
            batchParameter.Value = label;
            return;
        }

        int lastIndex = newValue.LastIndexOf('.');

        if (lastIndex != -1)
        {
            newValue = newValue.Insert(lastIndex, "_" + label);
        }
        else
        {
            newValue = newValue + "_" + label;
        }
        batchParameter.Value = newValue;
    }

    /// <summary>
    /// SaveSettings writes the settings as text into a temporary element, and that text is parsed
    /// as a JSON object.
    /// </summary>
    private static Newtonsoft.Json.Linq.JObject GetSettings(Operation operation)
    {
        XmlDocument doc = new XmlDocument();
        XmlElement settings = doc.CreateElement(("Settings"));
        operation.SaveSettings(settings, 
            new SerializationContext(SerializationContext.Latest, new NullErrorHandler()));
        return Newtonsoft.Json.Linq.JObject.Parse(settings.InnerText);
    }

    private static void ApplySettings(Operation operation, JObject settings)
    {
        operation.LoadJsonSettings(settings.ToString(), new SettingsErrorHandler());
    }
}
