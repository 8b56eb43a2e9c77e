/*
 * Builds the localized choices for editing aggregation columns: column types, metadata fields,
 * aggregation functions and calculation formulas, each as a DisplayItem pairing a value with a
 * resource string. The array methods return full option lists in a fixed order. The GetDisplayItem
 * overloads map one value back to its item and return null for null or unmapped values. Because
 * DisplayItem is a record, an item built by a lookup compares equal to the matching array entry
 * even though it is a separate instance.
 */
using System;

using calnera.analysisui.Resources;
using calnera.objectstore.features.aggregation;

namespace calnera.analysisui.aggregation;

internal class DisplayItemHelper
{
    /// <summary>
    /// Each access creates a new item; equality still holds by value and name.
    /// </summary>
    public static DisplayItem<CalculationFormula> ProductFormula => new DisplayItem<CalculationFormula>(CalculationFormula.Product, ResourceStrings.AddEditColumn_Product);
    public static DisplayItem<CalculationFormula> RatioFormula => new DisplayItem<CalculationFormula>(CalculationFormula.Ratio, ResourceStrings.AddEditColumn_Ratio);
    public static DisplayItem<AggregationValue> MinAggregation => new DisplayItem<AggregationValue>(AggregationValue.Min, ResourceStrings.AddEditColumn_Min);
    public static DisplayItem<ColumnType> CountColumnType => new DisplayItem<ColumnType>(ColumnType.ObjectCount, ResourceStrings.AddEditColumn_CountType);

    public static DisplayItem<CalculationFormula>? GetDisplayItem(CalculationFormula? formula)
    {
        // Only Ratio and Product are mapped; null input gives null.
        return formula switch
        {
            CalculationFormula.Ratio => RatioFormula,
            CalculationFormula.Product => ProductFormula,
            _ => null
        };
    }

    public static DisplayItem<ColumnType>? GetDisplayItem(ColumnType? type)
    {
        // Covers the same four types and labels as GetColumnTypes.
        return type switch
        {
            ColumnType.ObjectCount => new DisplayItem<ColumnType>(ColumnType.ObjectCount, ResourceStrings.AddEditColumn_CountType),
            ColumnType.ObjectFeature => new DisplayItem<ColumnType>(ColumnType.ObjectFeature, ResourceStrings.AddEditColumn_FeatureType),
            ColumnType.Calculation => new DisplayItem<ColumnType>(ColumnType.Calculation, ResourceStrings.AddEditColumn_CalculationType),
            ColumnType.Metadata => new DisplayItem<ColumnType>(ColumnType.Metadata, ResourceStrings.AddEditColumn_MetadataType),
            _ => null
        };
    }

    public static DisplayItem<ColumnType> GetRequiredDisplayItem(ColumnType type)
    {
        // Turns a null lookup into an exception, for example for a ColumnType value outside the
        // four mapped ones.
        return GetDisplayItem(type) ?? throw new InvalidOperationException("Invalid column type");
    }

    public static DisplayItem<AggregationValue>? GetDisplayItem(AggregationValue? aggregation)
    {
        // Covers the same six functions as GetAggregationOptions; null gives null.
        return aggregation switch
        {
            AggregationValue.Min => new DisplayItem<AggregationValue>(AggregationValue.Min, ResourceStrings.AddEditColumn_Min),
            AggregationValue.Max => new DisplayItem<AggregationValue>(AggregationValue.Max, ResourceStrings.AddEditColumn_Max),
            AggregationValue.Mean => new DisplayItem<AggregationValue>(AggregationValue.Mean, ResourceStrings.AddEditColumn_Mean),
            AggregationValue.Sum => new DisplayItem<AggregationValue>(AggregationValue.Sum, ResourceStrings.AddEditColumn_Sum),
            AggregationValue.Variance => new DisplayItem<AggregationValue>(AggregationValue.Variance, ResourceStrings.AddEditColumn_Variance),
            AggregationValue.SD => new DisplayItem<AggregationValue>(AggregationValue.SD, ResourceStrings.AddEditColumn_SD),
            _ => null
        };
    }

    public static DisplayItem<ColumnType>[] GetColumnTypes()
    {
        // Each tuple becomes an item through DisplayItem's implicit conversion, and the array
        // order is the order the options are listed in.
        return new DisplayItem<ColumnType>[]
        {
            (ColumnType.ObjectCount, ResourceStrings.AddEditColumn_CountType),
            (ColumnType.ObjectFeature, ResourceStrings.AddEditColumn_FeatureType),
            (ColumnType.Calculation, ResourceStrings.AddEditColumn_CalculationType),
            (ColumnType.Metadata, ResourceStrings.AddEditColumn_MetadataType)
        };
    }

    public static DisplayItem<string>[] GetMetadataOptions()
    {
        // The values are plain string keys such as "PlateId", each paired with a localized label
        // for display.
        return new DisplayItem<string>[]
        {
            ("PlateId", ResourceStrings.ConfigureAggregation_MetadataOption_PlateID),
            ("FileName", ResourceStrings.ConfigureAggregation_MetadataOption_FileName),
            ("ImageSetName", ResourceStrings.ConfigureAggregation_MetadataOption_ImageSetName),
            ("StagePosition", ResourceStrings.ConfigureAggregation_MetadataOption_StagePosition),
            ("ImageType", ResourceStrings.ConfigureAggregation_MetadataOption_ImageType)
        };
    }

    public static DisplayItem<AggregationValue>[] GetAggregationOptions()
    {
        return new DisplayItem<AggregationValue>[]
        {
            (AggregationValue.Min, ResourceStrings.AddEditColumn_Min),
            (AggregationValue.Max, ResourceStrings.AddEditColumn_Max),
            (AggregationValue.Mean, ResourceStrings.AddEditColumn_Mean),
            (AggregationValue.Sum, ResourceStrings.AddEditColumn_Sum),
            (AggregationValue.Variance, ResourceStrings.AddEditColumn_Variance),
            (AggregationValue.SD, ResourceStrings.AddEditColumn_SD)
        };
    }

    public static DisplayItem<CalculationFormula>[] GetCalculationFormulas()
    {
        return new DisplayItem<CalculationFormula>[]
        {
            (CalculationFormula.Ratio, ResourceStrings.AddEditColumn_Ratio),
            (CalculationFormula.Product, ResourceStrings.AddEditColumn_Product)
        };
    }
}
