/*
 * Loads export rows for a list of object ids and builds the summary rows. Fetch maps a row index
 * either to an object or to one of six summary rows. An object's feature values are loaded through
 * FeatureLoader and fed into per-column statistics. Summary rows are computed from those
 * statistics once, on the first request, so every object row must be fetched before any summary
 * row is read.
 */
using System;
using System.Linq;



using calnera.units;
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.objectstore.excelexport
{
    internal partial class ObjectExportFeatureLoader : ExportFeatureLoader
    {

        private ExportFeature[] m_features;
        private long[] m_objectIds;

        private IFeatureDescriptor<IFeature>[] m_featureDescriptors;
        /// <summary>
        /// For each export column, holds the index into the loaded descriptor values, or -1 when
        /// the column has nothing to load.
        /// </summary>
        private int[] m_columnLookup;

        /// <summary>
        /// One statistics accumulator per export column; null entries collect nothing.
        /// </summary>
        private FeatureStatistics[] m_statistics;
        /// <summary>
        /// Built lazily by GetSummaryRow and then cached, so later changes to the statistics do not
        /// reach it.
        /// </summary>
        private ExportRow[] m_summaryRows;



        /// <summary>
        /// Gets the number of objects processed by this loader.
        /// </summary>
        public int ObjectCount
        {
            get { return m_objectIds.Length; }
        }


        /// <summary>
        /// Gets the number of summary rows for this loader.
        /// </summary>
        /// <remarks>
        /// Summary are: Min, Max, Sum, Mean, Count, SD
        /// </remarks>
        public int SummaryCount
        {
            get
            {
                return 6;
            }
        }


        /// <summary>
        /// Fetches a row (either an object or a summary)
        /// </summary>
        /// <param name="row">The row index (0 == first element, SummaryCount + ObjectCount == last summary, -1 == invalid)</param>
        /// <returns>An <see cref="ExportRow"/> instance, may be null.</returns>
        public ExportRow Fetch(int row)
        {
            // Rows run objects first, then summaries. With 10 objects, row 3 is object 3 and row
            // 12 is summary 2 (Sum). Row 16 lies past the last summary and returns null, as does
            // any negative row.
            if (row < 0)
                return null;

            if (row < this.ObjectCount)
            {
                // Object
                return this.CreateObjectRow(row);
            }

            var summaryRow = row - this.ObjectCount;
            if (summaryRow < this.SummaryCount)
            {
                return this.GetSummaryRow(summaryRow);
            }

            return (null); // Invalid
        }


        private ExportRow CreateObjectRow(int row)
        {
            var objectId = m_objectIds[row];
            var exportRow = new ExportRow() { Row = row };
            // An object id of 0 yields a row with its index set but Values left null, and no
            // statistics are updated.
            if (objectId != 0)
            {
                var lookup = m_columnLookup;
                var descriptors = m_featureDescriptors;
                var features = m_features;
                var statistics = m_statistics;
                // Loads all descriptors for the object in one call, observing the base class
                // token.
                var featureValues = FeatureLoader.Load(FeatureContext, objectId, descriptors, Token);

                exportRow.Values = new IFeature[m_features.Length];
                for (int i = 0; i < features.Length; i++)
                {
                    var desc = lookup[i];
                    // Columns whose lookup is -1 get a null value, which the statistics still
                    // receive.
                    var val = desc != -1 ? featureValues[desc] : null;

                    exportRow.Values[i] = val;
                    
                    // Update statistics
                    statistics[i]?.AddValue(val);
                }
            }
            return exportRow;
        }


        /// <summary>
        /// The first call fixes the summary to the objects fetched so far. Row 4, Count, is flagged
        /// IsSummaryCount, so readers skip unit conversion for it.
        /// </summary>
        public ExportRow GetSummaryRow(int summaryRowIndex)
        {
            if (m_summaryRows == null)
            {
                var startIndex = this.ObjectCount;
                var columnCount = m_features.Length;
                m_summaryRows = new ExportRow[]
                {
                    new ExportRow() { Row = startIndex + 0, Values = new IFeature[columnCount] },
                    new ExportRow() { Row = startIndex + 1, Values = new IFeature[columnCount] },
                    new ExportRow() { Row = startIndex + 2, Values = new IFeature[columnCount] },
                    new ExportRow() { Row = startIndex + 3, Values = new IFeature[columnCount] },
                    new ExportRow() { Row = startIndex + 4, Values = new IFeature[columnCount], IsSummaryCount = true },
                    new ExportRow() { Row = startIndex + 5, Values = new IFeature[columnCount] },
                };

                for(int i = 0; i < m_features.Length; i++)
                {
                    // The name column gets the row labels instead of statistics.
                    if(m_features[i].Id == "calnera.analysis.features.name")
                    {
                        m_summaryRows[0].Values[i] = new NameFeature() { Name = "Min" };
                        m_summaryRows[1].Values[i] = new NameFeature() { Name = "Max" };
                        m_summaryRows[2].Values[i] = new NameFeature() { Name = "Sum" };
                        m_summaryRows[3].Values[i] = new NameFeature() { Name = "Mean" };
                        m_summaryRows[4].Values[i] = new NameFeature() { Name = "Count" };
                        m_summaryRows[5].Values[i] = new NameFeature() { Name = "SD" };
                    }
                    else
                    {
                        var stats = m_statistics[i];
                        if (stats != null)
                        {
                            var valueType = stats.Descriptor.GetValueType(stats.ValueIndex);
                            // Only numeric columns get statistics. Booleans, strings and other
                            // types leave their summary cells null.
                            switch (valueType)
                            {
                                case ValueDataType.Double:
                                case ValueDataType.Integer32:
                                case ValueDataType.Integer64:
                                    m_summaryRows[0].Values[i] = new SummaryValue(stats.Min);
                                    m_summaryRows[1].Values[i] = new SummaryValue(stats.Max);
                                    m_summaryRows[2].Values[i] = new SummaryValue(stats.Sum);
                                    m_summaryRows[3].Values[i] = new SummaryValue(stats.Mean);
                                    m_summaryRows[4].Values[i] = new SummaryValue(stats.Count);
                                    m_summaryRows[5].Values[i] = new SummaryValue(stats.SD);
                                    break;
                            }
                        }
                    }
                }
            }

            return m_summaryRows[summaryRowIndex];
        }
    }
}
