/*
 * Lets the user pick the object features used for similarity comparison, then set a weight and a
 * maximum deviation for each one. The window only records OK or Cancel in DialogResult and shows
 * context help. The model copies the incoming feature references and shows a read-only summary
 * entry whose tool opens a feature picker. It then builds one flat Items list of property editors
 * for each selected feature. Each editor's PropertyChanged handler writes straight back into its
 * copied reference, so SimilarityFeatures holds the edited values as soon as a change is made.
 */
namespace analysis.operations.ui.segment;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using calnera.analysis.ui;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.tools;
using calnera.analysisoperations.tracking;
using analysis.operations.ui.Resources;
using calnera.objectstore.features;
using calnera.units;
using BrowserControls;
using Vision.Wpf.Controls;

/// <summary>Interaction logic for SimilarityFeaturesDialog.xaml</summary>
public partial class SimilarityFeaturesDialog : VisionWindow
{
    #region Ctor

    public SimilarityFeaturesDialog()
    {
        InitializeComponent();
    }

    #endregion

    #region Callbacks/Events/Handlers

    void Button_OkClick(object sender, RoutedEventArgs e)
    {
        // ShowDialog returns this value to the caller, which tells it whether to apply the edits.
        DialogResult = true;
        Close();
    }

    private void Button_CancelClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    void Help_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        ContextHelpProvider.ShowHelp(1053);
        // Marking the command handled stops it from routing further up the element tree.
        e.Handled = true;
    }

    #endregion
}

partial class SimilarityFeaturesDialogModel : INotifyPropertyChanged
{
    /// <summary>
    /// May be null; it is only used, through a null-conditional call, to scope the feature picker.
    /// </summary>
    private readonly Experiment m_experiment;

    /// <summary>
    /// Rebuilt from scratch on every change, and the summary entry is always first.
    /// </summary>
    public ObservableCollection<PropertyModelBase> Items { get; } = [];

    /// <summary>
    /// Holds copies of the caller's references; the editors change these instances in place.
    /// </summary>
    public List<SimilarityFeatureReference> SimilarityFeatures { get; set; }

    /// <summary>
    /// Created once and re-added on each rebuild, so its picker tool stays attached.
    /// </summary>
    private StringPropertyModel m_features;

    public SimilarityFeaturesDialogModel(SimilarityFeatureReference[] operationFeatures, Experiment experiment)
    {
        m_experiment = experiment;
        // Must run before InitializeProperties, which reads SimilarityFeatures for the summary
        // text.
        SimilarityFeatures = CloneFeatures(operationFeatures);

        InitializeProperties();
        // Depends on m_features already existing, so it has to follow InitializeProperties.
        RebuildDynamicProperties();
    }

    private void InitializeProperties()
    {
        // Read-only; the feature set can only change through the picker tool.
        m_features = new StringPropertyModel
        {
            Id = "Features",
            Name = ResourceStrings.Tracking_Weighting_Name,
            Description = ResourceStrings.Tracking_Weighting_Description,
            IsReadOnly = true,
            ValueAsString = GetSelectedFeaturesText(SimilarityFeatures),
            Tools = [ActionBasedToolModelFactory.CreateOpenDialogTool(OpenSelectFeaturesDialog, ResourceStrings.Tracking_Weighting_Description)]
        };
    }

    /// <summary>
    /// Summary cases: null or empty gives the none text. One feature gives its name, formatted with
    /// the value name when the descriptor has several values, or the missing text if unknown.
    /// Several features give a count of the unresolvable ones, e.g. three features with one unknown
    /// id format 1 into the message.
    /// </summary>
    public static string GetSelectedFeaturesText(IReadOnlyList<SimilarityFeatureReference> features)
    {
        if (features is null || features.Count == 0)
            return ResourceStrings.Tracking_Weighting_None;

        if (features.Count == 1)
        {
            var f = features[0];
            var desc = FeatureRegistry.Instance.GetFeatureDescriptor(f.FeatureId);
            if (desc is null)
                return ResourceStrings.Tracking_Weighting_MissingFeature;
            return desc.ValueCount > 1 ? string.Format(ResourceStrings.Tracking_Feature_NameFormat, desc.GetValueName(f.ValueIndex), desc.Name) : desc.Name;
        }

        // A null entry passes a null id to the registry lookup instead of throwing here.
        var missing = features.Count(f => FeatureRegistry.Instance.GetFeatureDescriptor(f?.FeatureId) is null);
        return missing > 0 ? string.Format(ResourceStrings.Tracking_Weighting_MultipleFeaturesWithMissing, missing) : ResourceStrings.Tracking_Weighting_MultipleFeatures;
    }

    /// <summary>
    /// Lets the user choose the features objects are compared by. Features kept keep their
    /// deviation and weight; new ones start with 100 % relative deviation and weight 1.
    /// </summary>
    private void OpenSelectFeaturesDialog()
    {
        using var dialog = new calnera.objectstoreui.features.MultiFeatureSelectionDialog();
        dialog.FeatureTreeView.Initialize(new calnera.objectstoreui.features.FeatureTreeViewFilter() { ScopeDescription = m_experiment?.GetResultStorageScopeDescription() });
        // Preselects the current features so the user edits rather than restarts the selection.
        dialog.FeatureTreeView.AddSelection(SimilarityFeatures);
        // Any result other than OK leaves the features and editors untouched.
        if (calnera.BrowserUI.WindowManager.showDialog(dialog) != System.Windows.Forms.DialogResult.OK)
            return;

        // Follows the picker's order. A selection matching an existing entry on FeatureId and
        // ValueIndex reuses that same object, keeping its deviation, mode and weight. Other
        // selections get deviation 100, relative mode and weight 1. Deselected entries are
        // dropped.
        SimilarityFeatures = dialog.FeatureTreeView.GetSelection()
            .Select(s => SimilarityFeatures.FirstOrDefault(f => f.FeatureId == s.FeatureId && f.ValueIndex == s.ValueIndex)
                ?? new SimilarityFeatureReference(s.FeatureId, s.ValueIndex, 100, true, 1))
            .ToList();
        SimilarityFeaturesChanged();
    }

    private void SimilarityFeaturesChanged()
    {
        // Updates the summary text and the editor list together so they stay consistent.
        m_features.ValueAsString = GetSelectedFeaturesText(SimilarityFeatures);
        RebuildDynamicProperties();
    }

    private void RebuildDynamicProperties()
    {
        // The old editor models are discarded along with their handlers.
        Items.Clear();
        Items.Add(m_features);

        foreach (var featureRef in SimilarityFeatures)
        {
            var desc = FeatureRegistry.Instance.GetFeatureDescriptor(featureRef.FeatureId);
            // Entries with an unknown descriptor or an out-of-range value index get no editors,
            // but they stay in SimilarityFeatures and are still counted in the summary.
            if (desc is null || featureRef.ValueIndex < 0 || featureRef.ValueIndex >= desc.ValueCount)
                continue;

            string featureName = GetFeatureName(featureRef) ?? ResourceStrings.Tracking_Feature_Missing;
            var header = new SeparatorModel
            {
                Id = $"Separator_{featureRef.FeatureId}_{featureRef.ValueIndex}",
                Name = featureName,
                ShowSeparator = true
            };

            var weight = new PercentagePropertyModel
            {
                Id = $"Weight_{featureRef.FeatureId}_{featureRef.ValueIndex}",
                Name = ResourceStrings.Tracking_Weight_Name,
                Description = ResourceStrings.Tracking_Weight_Description,
                PercentageValue = featureRef.Weight
            };

            // The foreach variable is fresh on each iteration, so each handler updates only its
            // own reference.
            weight.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == "PercentageValue")
                    featureRef.Weight = weight.PercentageValue;
            };

            // Per feature the order is: separator, relative toggle, absolute deviation, percent
            // deviation, weight.
            Items.Add(header);
            foreach (var deviationProperty in BuildMaxDeviationProperties(featureRef, desc))
                Items.Add(deviationProperty);
            Items.Add(weight);
        }

        // The Items instance is unchanged, but raising the event still prompts bindings to
        // refresh.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Items)));
    }

    /// <summary>
    /// An iterator whose body runs only when the foreach in RebuildDynamicProperties enumerates it.
    /// Both deviation editors write to the same MaxDeviation, and only one is visible at a time.
    /// </summary>
    private static IEnumerable<PropertyModelBase> BuildMaxDeviationProperties(SimilarityFeatureReference featureRef, IFeatureDescriptor<IFeature> descriptor)
    {
        // Supplies the unit information used by the absolute editor.
        var measure = descriptor.GetValueMeasure(featureRef.ValueIndex);
        var deviationModel = new UnitPropertyModel
        {
            Id = $"MaxDeviation_{featureRef.FeatureId}_{featureRef.ValueIndex}",
            Name = ResourceStrings.Tracking_MaxDeviation_Name,
            Description = ResourceStrings.Tracking_MaxDeviation_Description,
            MeasureInfo = measure,
            AllowsNegativeValues = false,
            IsVisible = !featureRef.Relative,
            Value = featureRef.MaxDeviation
        };
        deviationModel.PropertyChanged += (o, e) =>
        {
            if (e.PropertyName == "Value")
                featureRef.MaxDeviation = deviationModel.Value;
        };

        var percentModel = new DoublePropertyModel
        {
            Id = $"MaxDeviationPercent_{featureRef.FeatureId}_{featureRef.ValueIndex}",
            Name = ResourceStrings.Tracking_MaxDeviation_Name,
            Description = ResourceStrings.Tracking_MaxDeviation_Description,
            Minimum = 0,
            IsVisible = featureRef.Relative,
            Value = featureRef.MaxDeviation,
            Unit = "%"
        };
        percentModel.PropertyChanged += (o, e) =>
        {
            if (e.PropertyName == "Value")
                featureRef.MaxDeviation = percentModel.Value;
        };

        var isRelativeModel = new BooleanPropertyModel
        {
            Id = $"IsRelative_{featureRef.FeatureId}_{featureRef.ValueIndex}",
            Name = ResourceStrings.Tracking_MaxDeviation_IsRelative_Name,
            Description = ResourceStrings.Tracking_MaxDeviation_IsRelative_Description,
            Value = featureRef.Relative
        };

        // Toggling the mode swaps which of the two editors is visible and shows the stored
        // MaxDeviation in the one now visible. The stored value is not converted.
        isRelativeModel.PropertyChanged += (o, e) =>
        {
            if (e.PropertyName == "Value")
            {
                // The reference is updated first because the visibility lines below read the new
                // mode from it.
                featureRef.Relative = isRelativeModel.Value;
                deviationModel.IsVisible = !featureRef.Relative;
                percentModel.IsVisible = featureRef.Relative;
                deviationModel.Value = featureRef.MaxDeviation;
                percentModel.Value = featureRef.MaxDeviation;
            }
        };
        yield return isRelativeModel;
        yield return deviationModel;
        yield return percentModel;
    }

    /// <summary>
    /// Uses the same name formatting as the single-feature summary, and returns null when the id is
    /// unknown.
    /// </summary>
    private static string GetFeatureName(SimilarityFeatureReference featureRef)
    {
        var desc = FeatureRegistry.Instance.GetFeatureDescriptor(featureRef.FeatureId);
        if (desc is null)
            return null;
        return desc.ValueCount > 1 ? string.Format(ResourceStrings.Tracking_Feature_NameFormat, desc.GetValueName(featureRef.ValueIndex), desc.Name) : desc.Name;
    }

    /// <summary>
    /// Builds new instances so that edits never touch the caller's objects.
    /// </summary>
    private static List<SimilarityFeatureReference> CloneFeatures(SimilarityFeatureReference[] features)
    {
        if (features is null || features.Length == 0)
            return [];

        // Weights are rescaled so the largest becomes 1, for example weights 2, 4 and 8 become
        // 0.25, 0.5 and 1. If every weight is 0 the weights are kept as they are, and a mix of
        // signs changes which entry ends up at 1.
        var maxWeight = features.Max(f => f.Weight);
        if (maxWeight == 0)
            maxWeight = 1;
        // Keeps the input order, and copies each field except the rescaled weight.
        return features.Select(f => new SimilarityFeatureReference(f.FeatureId, f.ValueIndex, f.MaxDeviation, f.Relative, f.Weight / maxWeight)).ToList();
    }

    /// <summary>
    /// Raised only for Items, after each rebuild.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
}
