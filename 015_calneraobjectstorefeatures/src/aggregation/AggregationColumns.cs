/*
 * Defines the numeric column kinds of an aggregation table. Feature columns name a tag, a feature
 * and an aggregation method, and count columns are a variant of them. Calculation columns combine
 * two other columns by name through a formula.
 */
using calnera.objectstore.aggregation;
using calnera.units;
using calnera.units.dimensions;

namespace calnera.objectstore.features.aggregation
{
    public class AggregationFeatureColumn : AggregationDataColumn
    {
        /// <summary>
        /// Feature
        /// </summary>
        public required AggregationFeature Feature { get; init; }
        /// <summary>
        /// Method
        /// </summary>
        public required AggregationValue Method { get; init; }
        /// <summary>
        /// Tag Name
        /// </summary>
        public required string TagName { get; init; }
        /// <summary>
        /// MeasureInfo of the feature (before calculating the columns values)
        /// </summary>
        public required MeasureInfo FeatureMeasureInfo { get; init; }
        public override bool IsNumeric => true;
    }
    /// <summary>
    /// Marked only by its type: AggregationData.ToTable gives columns of this type a long column
    /// type.
    /// </summary>
    public class AggregationCountColumn : AggregationFeatureColumn
    {
    }
    public class AggregationCalculationColumn : AggregationDataColumn
    {
        public required CalculationFormula Formula { get; init; }
        /// <summary>
        /// ColumnA and ColumnB are matched to other columns by Name when the provider resolves and
        /// computes calculations; a name that never resolves leaves this column uncomputed.
        /// </summary>
        public required string ColumnA { get; init; }
        public required string ColumnB { get; init; }
        public override bool IsNumeric => true;
    }
}
