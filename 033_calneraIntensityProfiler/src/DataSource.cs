/*
 * Presents collected intensity profiles to the Excel export as a data source with exactly one
 * page. The page lays out one block of rows per geometry: an optional distance row, then one
 * intensity row per channel. Each column is one sample along the profile. Rows are mapped back to
 * entries of the source's series list, read in channel-major order (index = channel × geometries +
 * geometry). Samples missing from a shorter series come back as 0.
 */
using ExcelExport;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.IntensityProfiler
{
	class IntensityProfilerDataSource : IDataSource
	{
		ProfileExcelExport m_source;

		public IntensityProfilerDataSource(ProfileExcelExport source)
		{
			// A null series list is rejected here because every page member indexes into it; the
			// counts and display flags are read only later by the page.
			if (source.series == null)
				throw new ArgumentNullException("source");

			m_source = source;
		}

        public int PageCount => 1;

        public virtual IDataPage GetPage(int index)
		{
			// Each call builds a new page over the same source object, so the page reflects the
			// source's state at the time it is read.
			return new IntensityProfilerExportDataPage(m_source);
		}

		public virtual void Initialize(IProgressMonitor monitor)
		{
        }

		#region IDispose Methods
		public void Dispose()
		{ }
        #endregion
    }
    class IntensityProfilerExportDataPage : IDataPage
    {
        string m_pageName;
        ProfileExcelExport m_source;
        ExportDataTypes m_valueType;
        public IntensityProfilerExportDataPage(ProfileExcelExport source)
        {
            m_source = source;
            m_valueType = source.floatValues ? ExportDataTypes.Float : ExportDataTypes.Integer;
            m_pageName = "IntensityProfiles";
        }

        #region IDataPage Members

        public string PageName
        {
            get { return m_pageName; }
        }

        public virtual string Comment
        {
            get;
            set;
        }

        public int RowCount
        {
            // Rows per geometry are yDisplayed × channels + xDisplayed, with each flag counting as
            // 0 or 1. For example, 2 geometries with 3 channels and both flags set give 2 × (3 +
            // 1) = 8 rows.
            get { return m_source.numberOfGeometries*(Convert.ToInt32(m_source.yDisplayed) * m_source.numberOfChannels + Convert.ToInt32(m_source.xDisplayed)); }
        }

        public int ColumnCount
        {
            // Column count comes from the longest series; shorter ones are padded by
            // GetFloatValue.
            get { return m_source.series.Max(s => Math.Max(s.xValue.Count, s.yValue.Count)); }
        }

        public bool HasColumnHeaders
        {
            get { return true; }
        }

        public bool HasRowHeaders
        {
            get { return true; }
        }

        public virtual object GetColumnHeader(int column)
        {
            if (column < 0 || column >= ColumnCount)
                return String.Empty;
            return "Sample " + (column + 1);
        }

        /// <summary>
        /// The geometry is found with the same row split as RowCount. Its series name, cut just
        /// before the marker characters written by GetSeriesExcelExport, gives the object name. A
        /// distance row appends the unit symbol, and an intensity row appends the channel label of
        /// a matching series.
        /// </summary>
        public virtual object GetRowHeader(int row)
        {
            int distanceInt = Convert.ToInt32(m_source.xDisplayed);
            int intensityInt = Convert.ToInt32(m_source.yDisplayed);
            int geometry = row / (intensityInt * m_source.numberOfChannels + distanceInt);
            int end = m_source.series[geometry].name.IndexOfAny("[;;;]\0".ToArray());
            // end - 1 also drops the space that GetSeriesExcelExport places before the marker.
            string name = m_source.series[geometry].name.Substring(0, end-1);
            if (m_source.xDisplayed && row % (intensityInt * m_source.numberOfChannels + 1) == 0)
            {
                return name + " - Distances (in " + m_source.unitSymbol + ")";
            }
            else if (m_source.yDisplayed)
            {
                int sampleName = row / (m_source.numberOfChannels + Convert.ToInt32(m_source.xDisplayed));
                int numberOfSeriesPerGeometry = m_source.series.Count / m_source.numberOfChannels;
                int channel = row % (m_source.numberOfChannels + distanceInt);
                int start = m_source.series[(channel - distanceInt) * numberOfSeriesPerGeometry + sampleName].name.IndexOfAny("[;;;]\0".ToArray());
                // start + 7 skips the six marker characters and the space that follows them,
                // leaving only the channel label, e.g. "Channel1" or the channel's own name.
                return name+ " - " + m_source.series[(channel - distanceInt) * numberOfSeriesPerGeometry + sampleName].name.Substring( start+7);
            }
            return "";
        }

        public virtual ExportDataTypes GetColumnDataType(int column)
        {
            return ExportDataTypes.Float;
        }

        public virtual string GetStringValue(int column, int row)
        {
            return "";
        }

        public virtual long GetIntValue(int column, int row)
        {
            return 0;
        }

        /// <summary>
        /// row / rowsPerGeometry picks the geometry, and row % rowsPerGeometry gives the position
        /// inside its block. Example with 2 geometries, 2 channels and distances shown (3 rows
        /// each): row 4 gives geometry 1 and position 1, so the intensities are read from series[0
        /// × 2 + 1].
        /// </summary>
        public virtual double? GetFloatValue(int column, int row)//get the y and x data for the profiles as individual columns along with channel names
        {
            int distanceInt = Convert.ToInt32(m_source.xDisplayed);
            int intensityInt = Convert.ToInt32(m_source.yDisplayed);
            int geometry = row / (intensityInt * m_source.numberOfChannels + distanceInt);
            // Equals the number of geometries, because series are laid out channel-major.
            int numberOfSeriesPerGeometry = m_source.series.Count / m_source.numberOfChannels;
            int nextRow = row % (intensityInt * m_source.numberOfChannels + distanceInt);
            if (distanceInt == 1 && row % (intensityInt * m_source.numberOfChannels + distanceInt) == 0)//distance columns
            {
                // On a distance row the position is 0, so this reads series[geometry], the first
                // channel's series for that geometry.
                if (m_source.series[nextRow * numberOfSeriesPerGeometry + geometry ].xValue.Count() <= column)
                {
                    // Columns past the end of a shorter series are padded with 0.
                    return 0;
                }

                else
                {
                    return m_source.series[nextRow * numberOfSeriesPerGeometry + geometry].xValue[column];
                }
            }
            else if (intensityInt == 1)
            {
                //intensity columns
                if (m_source.series[(nextRow - distanceInt) * numberOfSeriesPerGeometry + geometry].yValue.Count() <= column)
                {
                    return 0;
                }
                else
                {
                    // The position minus the distance row gives the channel index within the
                    // geometry's block.
                    return m_source.series[(nextRow - distanceInt) * numberOfSeriesPerGeometry + geometry].yValue[column];
                }
            }

            return 0;
        }

        #endregion

    }
    class SeriesExcelExport
    {
        /*
         * one series of profile positions/intensity values, which has a name.
         */
        public String name;
        /// <summary>
        /// xValue[i] and yValue[i] are always added together, as the distance and intensity of
        /// sample i.
        /// </summary>
        public List<double> xValue;
        public List<double> yValue;
        public SeriesExcelExport()
        {
            name = "";
            xValue = new List<double>();
            yValue = new List<double>();
        }
    }
}
