/*
 * Presents one loader's rows as a single export page, with one column per export feature. Object
 * rows come first, followed by the loader's summary rows when IncludeSummary is set. Each cell
 * accessor fetches its row through a one-row cache. It then reads the column's IFeature at the
 * export feature's value index, converting floats into the column unit.
 */
using System;

using ExcelExport;
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.objectstore.excelexport
{
    internal class ObjectExportDataPage : IDataPage
    {
        private readonly string m_pageName;
        private ObjectExportFeatureLoader m_featureLoader;
        private readonly ExportFeature[] m_exportFeatures;
        /// <summary>
        /// Holds the last fetched row, reused while successive cell reads ask for the same row
        /// index.
        /// </summary>
        private ExportRow m_currentRow;
        private readonly ObjectExportDataPageFlags m_flags;

        public ObjectExportDataPage(string pageName, ObjectExportFeatureLoader featureLoader, ExportFeature[] exportFeatures, ObjectExportDataPageFlags flags)
        {
            m_pageName = pageName;
            m_featureLoader = featureLoader;
            m_exportFeatures = exportFeatures;
            m_flags = flags;
            m_currentRow = null;
        }

        public virtual string PageName
        {
            get { return m_pageName; }
        }


        public virtual string Comment
        {
            get;
            set;
        }


        /// <summary>
        /// For example, 10 objects with the summary flag give 16 rows, where rows 10 to 15 are Min,
        /// Max, Sum, Mean, Count and SD.
        /// </summary>
        public virtual int RowCount
        {
            get {
                if(this.HasFlag(ObjectExportDataPageFlags.IncludeSummary))
                    return m_featureLoader.ObjectCount + m_featureLoader.SummaryCount; 

                // All objects without the summary
                return m_featureLoader.ObjectCount;
                }
        }


        public virtual int ColumnCount
        {
            get { return m_exportFeatures.Length; }
        }


        public virtual bool HasColumnHeaders
        {
            get { return true; }
        }


        public virtual bool HasRowHeaders
        {
            get { return false; }
        }


        /// <summary>
        /// Builds the descriptor name, prefixed by the value name when the feature has several
        /// values and Value is a valid index, then adds the unit symbol in brackets. For example,
        /// name Size, value 1 named Max and unit px give "Max, Size (px)". Out-of-range columns and
        /// unresolved descriptors give an empty header.
        /// </summary>
        public virtual object GetColumnHeader(int column)
        {
            if(column < 0 || column >= m_exportFeatures.Length)
            {
                return string.Empty;
            }

            var exportFeature = m_exportFeatures[column];
            var descriptor = exportFeature.Descriptor;
            if(descriptor == null)
            {
                return string.Empty;
            }

            string text = descriptor.Name;
            if(descriptor.ValueCount > 1 && exportFeature.Value >= 0)
            {

                if(exportFeature.Value < descriptor.ValueCount)
                {
                    text = descriptor.GetValueName(exportFeature.Value) + ", " + descriptor.Name;
                }
            }

            if(exportFeature.Unit != null && string.IsNullOrEmpty(exportFeature.Unit.Symbol) == false)
            {
                text = text + " (" + exportFeature.Unit.Symbol + ")";
            }

            return text;
        }


        public virtual object GetRowHeader(int row)
        {
            return string.Empty;
        }


        /// <summary>
        /// Double maps to Float. 32-bit and 64-bit integers and booleans map to Int. Any other
        /// type, or an unresolved descriptor, maps to String.
        /// </summary>
        public virtual ExportDataTypes GetColumnDataType(int column)
        {
            var exportFeature = m_exportFeatures[column];

            var descriptor = exportFeature.Descriptor;
            if(descriptor == null)
            {
                return ExportDataTypes.String;
            }

            var valueType = descriptor.GetValueType(exportFeature.Value);
            switch(valueType)
            {
                case objectstore.features.ValueDataType.Double:
                    return ExportDataTypes.Float;
                case objectstore.features.ValueDataType.Integer32:
                case objectstore.features.ValueDataType.Integer64:
                case objectstore.features.ValueDataType.Boolean:
                    return ExportDataTypes.Int;
            }
            return ExportDataTypes.String;
        }


        /// <summary>
        /// A row with no loaded value for this column yields an empty string instead of a value.
        /// </summary>
        public virtual string GetStringValue(int column, int row)
        {
            this.FetchRow(row);
            if(m_currentRow == null)
            {
                return string.Empty;
            }

            var exportFeature = m_exportFeatures[column];
            if(m_currentRow.Values[column] == null)
            {
                return string.Empty;
            }
            return m_currentRow.Values[column].GetStringValue(exportFeature.Value, string.Empty, true);
        }


        /// <summary>
        /// Missing rows or values read as 0.
        /// </summary>
        public virtual long GetIntValue(int column, int row)
        {
            this.FetchRow(row);
            if(m_currentRow == null)
            {
                return 0;
            }

            var exportFeature = m_exportFeatures[column];
            if(m_currentRow.Values[column] == null)
            {
                return 0;
            }
            return m_currentRow.Values[column].GetInt64Value(exportFeature.Value, 0L);
        }


        public virtual double? GetFloatValue(int column, int row)
        {
            if(column < 0 || column >= m_exportFeatures.Length)
            {
                return null;
            }

            this.FetchRow(row);
            if(m_currentRow == null)
            {
                return null;
            }

            var exportFeature = m_exportFeatures[column];
            var descriptor = exportFeature.Descriptor;
            var value = m_currentRow.Values[column];
            if (m_currentRow.Values[column] == null)
            {
                return null;
            }

            // A Value of -1 reads index 0. An index at or past ValueCount gives null.
            var index = exportFeature.Value == -1 ? 0 : exportFeature.Value;
            if (index < descriptor.ValueCount)
            {
                double val = value.GetDoubleValue(index);
                if (m_currentRow.IsSummaryCount)
                {
                    // Summary count is never in recalculated units
                    return val;
                }
                // Dividing by the factor converts to the column unit. For example, 5 with a factor
                // of 1000 gives 0.005.
                if(exportFeature.Unit != null)
                {
                    val /= exportFeature.Unit.Factor;
                }
                return val;
            }

            return null;
        }


        /// <summary>
        /// Each object-row fetch loads the object's features and adds them to the column
        /// statistics. This cache therefore also keeps repeated cell reads of one row from counting
        /// it again.
        /// </summary>
        private void FetchRow(int row)
        {
            if(m_currentRow == null || m_currentRow.Row != row)
            {
                m_currentRow = m_featureLoader.Fetch(row);
            }
        }



        /// <summary>
        /// True only when every bit of flag is set in m_flags.
        /// </summary>
        private bool HasFlag(ObjectExportDataPageFlags flag)
        {
            return ((m_flags & flag) == flag);
        }
    }
}
