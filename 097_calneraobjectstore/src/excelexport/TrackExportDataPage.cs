/*
 * Presents one exported feature of a set of tracks as a worksheet page. Each track is a row,
 * columns 0 and 1 hold the track id and name, and one further column is added per frame from the
 * loader's first frame to its last. Cells are filled on demand: a row's feature instances are
 * fetched from TrackFeatureLoader and cached until a different row is requested. Each frame column
 * is matched by binary search to the track object that starts at that frame. Values are read at
 * the value index chosen by the ExportFeature, and floats are scaled by its unit.
 */
using ExcelExport;
using calnera.objectstore.features;
using System.Collections.Generic;
using calnera.objectstore.features.export;
using calnera.units;
using calnera.ImageAbstraction;

namespace calnera.objectstore.excelexport
{
    [System.Flags]
    enum ObjectExportDataPageFlags
    {
        None = 0,
        IncludeSummary = 1 << 0
    }

    
    internal class TrackExportDataPage : IDataPage
    {
        string m_pageName;
        TrackFeatureLoader m_source;
        ExportFeature m_exportFeature;
        IFeatureDescriptor<IFeature> m_featureDescriptor;

        /// <summary>
        /// Id and Name take columns 0 and 1, and frame columns start right after them.
        /// </summary>
        const int m_fixedColumns = 2;
        ExportDataTypes m_valueType;
        TrackExportRow m_currentRow;
        /// <summary>
        /// Set through UseFrameTime. While it is null, headers show numbered time points instead of
        /// seconds.
        /// </summary>
        Dictionary<int, System.TimeSpan> m_frameTimes;

        public TrackExportDataPage(TrackFeatureLoader source, ExportFeature exportFeature)
        {
            m_source = source;
            m_exportFeature = exportFeature;
            m_featureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(m_exportFeature.Id);

            ValueDataType valueType = m_featureDescriptor.GetValueType(m_exportFeature.Value);
            // Doubles become Float columns and 16-, 32- and 64-bit integers become Integer
            // columns; any other value type is exported as String.
            m_valueType = valueType switch
            {
                ValueDataType.Double => ExportDataTypes.Float,
                ValueDataType.Int32 or ValueDataType.Int64 or ValueDataType.Int16 => ExportDataTypes.Integer,
                _ => ExportDataTypes.String,
            };
            m_currentRow = null;

            string unit = string.Empty;
            if (m_exportFeature.Unit != null && !string.IsNullOrEmpty(m_exportFeature.Unit.Symbol))
            {
                unit = "(" + m_exportFeature.Unit.Symbol + ")";
            }
            
            // Example: name Speed with unit symbol m/s gives Speed(m s) once slashes become
            // spaces. For a descriptor with several values, the chosen value's name leads, as in
            // X(um),Position.
            m_pageName = m_featureDescriptor.Name + unit;
            if (m_featureDescriptor.ValueCount > 1)
            {
                m_pageName = m_featureDescriptor.GetValueName(exportFeature.Value) + unit + "," + m_featureDescriptor.Name;
            }
            m_pageName = m_pageName.Replace('/', ' ');
        }

        public string PageName => m_pageName;

        public virtual string Comment { get; set; }

        public int RowCount => m_source.RowCount;

        /// <summary>
        /// The loader always reports at least one frame column, even with no tracks, so this is
        /// never below 3.
        /// </summary>
        public int ColumnCount => m_source.ColumnCount + m_fixedColumns;

        public bool HasColumnHeaders => true;

        public bool HasRowHeaders => false;

        public virtual object GetColumnHeader(int column)
        {
            if (column < 0 || column >= ColumnCount) return string.Empty;
            if (column == 0) return "Id";
            if (column == 1) return "Name";

            // Example with FirstFrame 5: column 2 is frame 5 and column 3 is frame 6. Column 3 is
            // headed Time Point 7, or with the stored time of frame 6 in seconds.
            if (m_frameTimes != null)
            {
                int frame = GetSisFrame(column);
                return m_frameTimes[frame].TotalSeconds;
            }
            else
            {
                return string.Format("Time Point {0}", GetSisFrame(column) + 1);
            }
        }

        public virtual object GetRowHeader(int row)
        {
            return string.Empty;
        }
                
        public virtual ExportDataTypes GetColumnDataType(int column)
        {

            if (column == 0) return ExportDataTypes.Integer;
            if (column == 1) return ExportDataTypes.String;

            return m_valueType;
        }

        public virtual string GetStringValue(int column, int row)
        {
            // Column 1 holds the track name. Every other column goes through the frame lookup, so
            // the Id column and frames with no object give an empty string.
            if (column == 1)
            {
                FetchRow(row);
                if (m_currentRow == null) return "";
                return m_currentRow.TrackInfo.Name;
            }
            var feature = DoGetValue(column, row);
            if (feature == null) return string.Empty;
            return feature.GetStringValue(m_exportFeature.Value);
        }

        public virtual long GetIntValue(int column, int row)
        {
            if (column == 0)
            {
                FetchRow(row);
                if (m_currentRow == null) return 0;
                return m_currentRow.TrackInfo.Id;
            }
            var feature = DoGetValue(column, row);
            if (feature == null) return 0;
            // A value index at or beyond the descriptor's value count gives 0 without reading, and
            // a missing integer value also gives 0.
            if (m_exportFeature.Value < m_featureDescriptor.ValueCount)
            {
                return feature.GetInt64Value(m_exportFeature.Value) ?? 0;
            }
            return 0;
        }

        /// <summary>
        /// Returns null for the fixed columns, for frames with no object and for out-of-range value
        /// indices. Example: a stored 0.000005 with unit factor 0.000001 is returned as 5.
        /// </summary>
        public virtual double? GetFloatValue(int column, int row)
        {
            var feature = DoGetValue(column, row);
            if (feature == null) return null;

            int value = m_exportFeature.Value;
            if (value < m_featureDescriptor.ValueCount)
            {
                var result = feature.GetDoubleValue(value);
                if (m_exportFeature.Unit != null)
                {
                    result /= m_exportFeature.Unit.Factor;
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Only one row is cached. Reading a page row by row builds each row's feature instances
        /// once, but returning to an earlier row fetches it again.
        /// </summary>
        private void FetchRow(int row)
        {
            if (m_currentRow != null && m_currentRow.Row == row) return;
            m_currentRow = m_source.Fetch(m_featureDescriptor, row);
        }
        /// <summary>
        /// Converts a column index to a frame number: column minus 2 plus FirstFrame.
        /// </summary>
        int GetSisFrame(int column)
        {
            return column - m_fixedColumns + m_source.FirstFrame;
        }

        /// <summary>
        /// Looks for the track object whose start frame T1 equals the column's frame. BinarySearch
        /// relies on Objects being sorted by T1, which LoadTracks does. Values is in the same order
        /// because Fetch builds it from the same list.
        /// </summary>
        IFeature DoGetValue(int column, int row)
        {
            if (column < m_fixedColumns) return null;
            FetchRow(row);
            if (m_currentRow == null) return null;

            ObjectInfo search = new ObjectInfo();
            search.T1 = GetSisFrame(column);
            int index = m_currentRow.TrackInfo.Objects.BinarySearch(search);
            if (index < 0)
            {
                return null;
            }
            return m_currentRow.Values[index];
        }

        /// <summary>
        /// Called by TrackExportDataSource.GetPage only when an image was attached.
        /// </summary>
        internal void UseFrameTime(Dictionary<int, System.TimeSpan> frameTimes)
        {
            m_frameTimes = frameTimes;
        }
    }
}
