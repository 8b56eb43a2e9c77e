/*
 * Builds AggregationData from per-region statistics: it lays out the column set, derives each
 * column's measure, then computes the cells of every group and item. The constructor puts the Well
 * and Field metadata columns first and assigns feature measures from the aggregation method. It
 * then orders calculation columns so each follows its inputs, and numbers all columns by position.
 * GetData turns regions into items, sorts and groups them, then fills feature values through the
 * calculator, calculation values from those, and metadata text from a metadata provider, in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.aggregation;
using calnera.units;
using calnera.units.dimensions;

namespace calnera.objectstore.features.aggregation
{
    public class AggregationDataProvider
    {
        /// <summary>
        /// Column and row-type names that match the strings AggregationData.ToTable writes.
        /// </summary>
        public const string ColumnName_RowType = "RowType";
        public const string ColumnName_RowData = "RowData";
        public const string ColumnName_Well = "Well";
        public const string ColumnName_Field = "Field";
        public const string RowType_Well = "Well";
        public const string RowType_Field = "Field";

        private readonly AggregationCalculator m_calculator;
        /// <summary>
        /// All columns in index order; the same array is handed to every AggregationData as its
        /// Columns.
        /// </summary>
        private readonly AggregationDataColumn[] m_columns;
        private readonly List<AggregationFeatureColumn> m_featureColumns;
        private readonly List<AggregationMetadataColumn> m_metadataColumns;
        /// <summary>
        /// Maps column Name to Index for resolving calculation inputs; it is built with
        /// ToDictionary, so duplicate names make the constructor throw.
        /// </summary>
        private readonly Dictionary<string, int> m_columnIndex;
        /// <summary>
        /// Calculation columns in an order where each one comes after the columns it reads.
        /// </summary>
        private readonly Queue<AggregationCalculationColumn> m_calculationColumns;

        public AggregationDataProvider(
                IEnumerable<AggregationDataColumn> columns,
                IEnumerable<AggregationStatistics> statistics)
        {
            m_calculator = new AggregationCalculator(statistics);

            // The two metadata columns are prepended, so they get indices 0 and 1 and the caller's
            // columns follow in their given order.
            var ownRowMetadataColumns = new List<AggregationDataColumn>
            {
                new AggregationMetadataColumn()
                {
                    Name = "Well",
                    MetadataKey = "Well"
                },
                new AggregationMetadataColumn()
                {
                    Name = "Field",
                    MetadataKey = "Field"
                }
            };

            ownRowMetadataColumns.AddRange(columns);
            m_columns = ownRowMetadataColumns.ToArray();

            // categorize
            m_metadataColumns = m_columns.OfType<AggregationMetadataColumn>().ToList();
            m_featureColumns = m_columns.OfType<AggregationFeatureColumn>().ToList();

            foreach (AggregationFeatureColumn column in m_featureColumns)
            {
                // Must run before ResolveCalculationColumns, which reads these measures; Variance
                // gets the product of the feature's dimensions with themselves, while Count and
                // unknown methods are unitless.
                column.MeasureInfo = column.Method switch
                {
                    AggregationValue.Count => KnownMeasureInfos.Unitless,
                    AggregationValue.Max => column.FeatureMeasureInfo,
                    AggregationValue.Mean => column.FeatureMeasureInfo,
                    AggregationValue.Min => column.FeatureMeasureInfo,
                    AggregationValue.Sum => column.FeatureMeasureInfo,
                    AggregationValue.SD => column.FeatureMeasureInfo,
                    AggregationValue.Variance => DynamicMeasureInfo.Create(Dimensions.Product(column.FeatureMeasureInfo.Dimensions, column.FeatureMeasureInfo.Dimensions)),
                    _ => KnownMeasureInfos.Unitless
                };
            }
            // Calculation columns whose inputs never resolve are left out of the queue and are
            // never computed, though they keep their place in m_columns.
            m_calculationColumns = ResolveCalculationColumns(m_featureColumns, m_columns.OfType<AggregationCalculationColumn>());

            // Give each column an index, order: (meta..value..)calculation...
            for (var i = 0; i < m_columns.Length; i++)
            {
                // Index follows array position, not calculation order, which matches the DataTable
                // ordinals used by ToTable.
                m_columns[i].Index = i;
            }

            // create column lookup
            m_columnIndex = m_columns.ToDictionary(c => c.Name, c => c.Index);
        }

        public AggregationData GetData(
            IAggregationMetadataProvider? metadataProvider = null,
            IComparer<AggregationDataItem>? comparer = null)
        {
            // Groups by the region's Well data and names items by its Field data, using empty
            // strings for missing values.
            return GetData(r => new AggregationDataItem
            {
                GroupName = r.GetData("Well") ?? string.Empty,
                ItemName = r.GetData("Field") ?? string.Empty,
                Region = r,
            }, metadataProvider, comparer);
        }

        public AggregationData GetDataWithGrouping(
            Func<AggregationRegion, (string, string)> grouping,
            IAggregationMetadataProvider? metadataProvider = null,
            IComparer<AggregationDataItem>? comparer = null)
        {
            // The caller's function returns the group name and then the item name for each region.
            return GetData(r =>
            {
                (string group, string item) = grouping(r);
                return new AggregationDataItem
                {
                    GroupName = group,
                    ItemName = item,
                    Region = r,
                };
            }, metadataProvider, comparer);
        }

        public AggregationData GetData(
            Func<AggregationRegion, AggregationDataItem> createItems,
            IAggregationMetadataProvider? metadataProvider = null,
            IComparer<AggregationDataItem>? comparer = null)
        {
            // Defaults apply when no metadata provider or comparer is given.
            metadataProvider ??= new DefaultMetadataProvider();
            comparer ??= AggregationDataItemComparer.Instance;

            return new AggregationData
            {
                Columns = m_columns,
                Groups = CreateGroups(createItems, metadataProvider, comparer)
            };
        }

        private List<AggregationDataGroup> CreateGroups(
            Func<AggregationRegion, AggregationDataItem> createItems,
            IAggregationMetadataProvider metadataProvider,
            IComparer<AggregationDataItem> comparer)
        {
            // Sorting happens before GroupBy, which keeps both the order in which each group first
            // appears and the sorted order of items within it.
            var groups = m_calculator.Regions
                .Select(createItems)
                .Order(comparer)
                .GroupBy(r => r.GroupName)
                .Select(g => new AggregationDataGroup()
                {
                    GroupName = g.Key,
                    Items = g.ToList()
                })
                .ToList();

            foreach (var group in groups)
            {
                // 1. Fill the value columns
                foreach (var column in m_featureColumns)
                {
                    // Feature values must be in place first, since the calculation step reads them
                    // from the group and its items by column index.
                    m_calculator.Run(group, column.TagName, column.Feature, column.Method, column.Index);
                }

                // Convenient access
                var groupAndItems = new List<AggregationDataRow>(1 + group.Items.Count)
                {
                    group
                };

                foreach (var r in group.Items)
                {
                    groupAndItems.Add(r);
                }

                // 2. Fill the calculation columns
                foreach (var calculationColumn in m_calculationColumns)
                {
                    // access
                    int calculationColumnIndex = calculationColumn.Index;
                    // These lookups can't fail for queued columns, because resolution only
                    // accepted inputs named by feature columns or earlier calculation columns.
                    int valueAIndex = m_columnIndex[calculationColumn.ColumnA];
                    int valueBIndex = m_columnIndex[calculationColumn.ColumnB];

                    foreach (AggregationDataRow values in groupAndItems)
                    {
                        double? valueA = values.GetValue(valueAIndex);
                        double? valueB = values.GetValue(valueBIndex);

                        // Computed for the group row as well as for each item, each from that
                        // row's own values.
                        double? result = GetFormulaValue(calculationColumn.Formula, valueA, valueB);

                        // assignment
                        values.SetValue(calculationColumnIndex, result);
                    }
                }

                // 3. Fill the metadata columns
                foreach (var metadataColumn in m_metadataColumns)
                {
                    // Includes the built-in Well and Field columns, whose text also comes from the
                    // metadata provider.
                    int tableColumnIndex = metadataColumn.Index;
                    string metadataKey = metadataColumn.MetadataKey;

                    // Metadata on group/well level
                    string? groupValue = metadataProvider.GetGroupMetadata(group, metadataKey);
                    // Group rows get group-level metadata and items get region-level metadata,
                    // both stored as text cells.
                    group.SetText(tableColumnIndex, groupValue);

                    // Metadata on row/field level
                    foreach (var item in group.Items)
                    {
                        string? value = metadataProvider.GetRegionMetadata(item, metadataKey);
                        item.SetText(tableColumnIndex, value);
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Repeatedly scans the pending formulas from the end and accepts any whose two inputs
        /// already have a measure, until a pass accepts none. E.g. with features A and B, and C =
        /// A/B and D = C*A listed in that order: pass 1 sees D first and skips it because C is
        /// unknown, then accepts C; pass 2 accepts D, giving the queue C, D.
        /// </summary>
        private static Queue<AggregationCalculationColumn> ResolveCalculationColumns(List<AggregationFeatureColumn> featureColumns, IEnumerable<AggregationCalculationColumn> calculationColumns)
        {
            var result = new Queue<AggregationCalculationColumn>();

            // lists to work with
            var formulas = calculationColumns.ToList();
            // Only feature columns seed the lookup, so metadata columns can't be formula inputs;
            // duplicate feature names make ToDictionary throw.
            var usedMeasureInfos = featureColumns.ToDictionary(c => c.Name, c => c.MeasureInfo);

            // As long as items in remaining work
            while (formulas.Count > 0)
            {
                // Track changes
                int countBefore = formulas.Count;
                for (int i = formulas.Count - 1; i >= 0; i--)
                {
                    AggregationCalculationColumn column = formulas[i];

                    // Try to find valid columns, runn from behind -> last in, first out
                    if (usedMeasureInfos.TryGetValue(column.ColumnA, out MeasureInfo? measureInfoA) &&
                        usedMeasureInfos.TryGetValue(column.ColumnB, out MeasureInfo? measureInfoB))
                    {
                        // Ratio and Product derive dimensions from both inputs; any other formula
                        // is treated as unitless.
                        column.MeasureInfo = column.Formula switch
                        {
                            CalculationFormula.Ratio => DynamicMeasureInfo.Create(Dimensions.Ratio(measureInfoA.Dimensions, measureInfoB.Dimensions)),
                            CalculationFormula.Product => DynamicMeasureInfo.Create(Dimensions.Product(measureInfoA.Dimensions, measureInfoB.Dimensions)),
                            _ => KnownMeasureInfos.Unitless
                        };

                        formulas.RemoveAt(i);
                        // Adding the result lets later formulas use this column as input;
                        // Dictionary.Add throws if its name equals an existing feature or
                        // calculation name.
                        usedMeasureInfos.Add(column.Name, column.MeasureInfo);

                        // prepare for calculation
                        result.Enqueue(column);
                    }
                }

                // No changes, abort
                if (formulas.Count == countBefore)
                {
                    // A pass without progress means the remaining formulas reference unknown or
                    // mutually dependent columns, so they are dropped.
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when either input is missing. Ratio gives NaN for a zero divisor, so 6 and
        /// 3 give 2 but 6 and 0 give NaN. An unknown formula gives null.
        /// </summary>
        private double? GetFormulaValue(CalculationFormula method, double? valueA, double? valueB)
        {
            if (valueA == null || valueB == null)
            {
                return null;
            }

            return method switch
            {
                CalculationFormula.Ratio => valueB != 0.0 ? valueA.Value / valueB.Value : double.NaN,
                CalculationFormula.Product => valueA.Value * valueB.Value,
                _ => null
            };
        }
    }
}
