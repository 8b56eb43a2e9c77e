/*
 * Holds the intensity statistics of one object in one channel as an immutable record, where the
 * attribute on each member gives its display label and its column index.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public partial record IntensitiesFeature
    {
        [UnitlessFeatureMember("Min", 0, ValueDataType.Double)]
        public double Min { get; init; }
        [UnitlessFeatureMember("Max", 1, ValueDataType.Double)]
        public double Max { get; init; }
        [UnitlessFeatureMember("Mean", 2, ValueDataType.Double)]
        public double Mean { get; init; }
        [UnitlessFeatureMember("Sum", 3, ValueDataType.Double)]
        public double Sum { get; init; }
        [UnitlessFeatureMember("SD", 4, ValueDataType.Double)]
        public double SD { get; init; }
        [UnitlessFeatureMember("SNR (Mean/SD)", 5, ValueDataType.Double)]
        public double SNR { get; init; }
        [UnitlessFeatureMember("Sum Squares", 7, ValueDataType.Double)]
        public double SumSquares { get; init; }
        /// <summary>
        /// Range is computed from Max and Min rather than stored, and its index 6 comes before
        /// SumSquares at 7 even though it is declared last.
        /// </summary>
        [UnitlessFeatureMember("Range", 6, ValueDataType.Double)]
        public double Range => Max - Min;
    }
}
