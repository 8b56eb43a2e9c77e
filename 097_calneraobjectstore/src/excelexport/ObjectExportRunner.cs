/*
 * Writes an export file directly through a StructuredWriter instead of through a data source. Run
 * creates one loader over the object ids and, depending on the report type, writes an objects
 * page, a summary page or both, each opening with a header row. Summary rows come from statistics
 * the loader gathers while object rows are fetched. The summary page therefore follows the objects
 * page, and SummaryOnly first fetches every object without writing it. Cell conversion follows the
 * same type and unit rules as the data page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


using ExcelExport;
using ExcelExport.Exporter;
using calnera.units;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.ImageAbstraction;
// using ExcelExport.Base; (a namespace no part of the tree declares; nothing of it is used)
using System.Xml;



namespace calnera.objectstore.excelexport
{
    public class ObjectExportRunner
    {
        /// <summary>
        /// Holds only the features whose descriptor resolved, one column each, in this order.
        /// </summary>
        private readonly ExportFeature[] m_exportFeatures;
        private readonly ReportTypes m_reportType;
        private readonly long[] m_objectIds;
        private ExportFormatTypes m_format;
        private string m_filename;
        /// <summary>
        /// Created by Run and shared by the object and summary writers, so both see the same
        /// statistics.
        /// </summary>
        private ObjectExportFeatureLoader m_featureLoader;
        private CultureInfo m_culture;


        /// <summary>
        /// The culture stays invariant until SetOutput sets one.
        /// </summary>
        public ObjectExportRunner(long[] objectIds, IEnumerable<ExportFeature> exportFeatures, ReportTypes reportType)
        {
            m_exportFeatures = ExportFeature.Resolve(exportFeatures);
            m_reportType = reportType;
            m_objectIds = objectIds;
            m_culture = CultureInfo.InvariantCulture;
        }


        /// <summary>
        /// Run reads the file name and format stored here.
        /// </summary>
        public void SetOutput(ExportFormatTypes format, string filename)
        {
            SetOutput(format, filename, CultureInfo.InvariantCulture);
        }

        public void SetOutput(ExportFormatTypes format, string filename, CultureInfo culture)
        {
            m_filename = filename;
            m_format = format;
            m_culture = culture ?? CultureInfo.InvariantCulture;
        }


        public void Run(IFeatureContext featureContext, IProgressMonitor monitor)
        {
            m_featureLoader = new ObjectExportFeatureLoader(featureContext, m_objectIds, m_exportFeatures);

            var settings = new StructuredWriterSettings()
            { 
                PagesAsFiles = true,
                Culture = m_culture,
            };

            // The writer is created for each run with the chosen format and culture. The document
            // is opened before any page and closed after all pages, even when the monitor was
            // canceled.
            var writer = StructuredWriter.Create(m_filename, m_format, settings);
            writer.StartDocument();
            // A report type other than these three writes a document with no pages.
            switch (m_reportType)
            {
                case ReportTypes.Simple:
                    writer.StartPage("Objects");
                    this.WriteHeader(writer);
                    this.WriteObjects(writer, monitor);
                    writer.EndPage();
                    break;
                case ReportTypes.SimpleWithSummary:
                    writer.StartPage("Objects");
                    this.WriteHeader(writer);
                    this.WriteObjects(writer, monitor);
                    writer.EndPage();

                    // The statistics here come from the WriteObjects pass just above. After a
                    // cancel, they cover only the objects fetched before it.
                    writer.StartPage("Summary");
                    this.WriteHeader(writer);
                    this.WriteSummary(writer);
                    writer.EndPage();
                    break;
                case ReportTypes.SummaryOnly:
                    writer.StartPage("Summary");
                    this.WriteHeader(writer);
                    // Fetches every object only to fill the statistics, since no objects page does
                    // that in this report type.
                    this.CalculateSummary(monitor);
                    this.WriteSummary(writer);
                    writer.EndPage();
                    break;
            }
            monitor.Task = "Finishing";
            writer.EndDocument();
        }


        /// <summary>
        /// Writes one header cell per export column, all in the header style.
        /// </summary>
        private void WriteHeader(StructuredWriter writer)
        {
            writer.StartRow();
            foreach (var exportFeature in m_exportFeatures)
            {
                writer.StartCell(CellStyle.HeaderRowLeft);
                var text = this.GetColumnHeader(exportFeature);
                writer.WriteValue(text);
                writer.EndCell();
            }
            writer.EndRow();
        }


        /// <summary>
        /// Reports one unit of progress per object and checks for cancellation before each row.
        /// </summary>
        private void WriteObjects(StructuredWriter writer, IProgressMonitor monitor)
        {
            monitor.BeginTask("Exporting objects", m_objectIds.Length);
            for (int i = 0; i < m_objectIds.Length; i++)
            {
                if (monitor.IsCanceled) return;

                // One object per row
                writer.StartRow();
                var data = m_featureLoader.Fetch(i);
                for (int col = 0; col < m_exportFeatures.Length; col++)
                {
                    var exportFeature = m_exportFeatures[col];
                    // Empty strings and NaN floats produce no cell at all. The column index passed
                    // with each written cell identifies its column.
                    var columnType = this.GetColumnDataType(exportFeature);

                    switch (columnType)
                    {
                        case ExportDataTypes.String:
                            var str = GetStringValue(exportFeature, data.Values[col]);
                            if (string.IsNullOrEmpty(str))
                                break;
                            writer.StartCell(CellStyle.NormalText, col);
                            writer.WriteValue(str);
                            writer.EndCell();
                            break;
                        case ExportDataTypes.Float:
                            var val = this.GetFloatValue(exportFeature, data.Values[col], data.IsSummaryCount);
                            if (double.IsNaN(val))
                                break;

                            // Infinite values are written as text through XmlConvert, giving INF
                            // or -INF, in the normal text style instead of as numbers.
                            if (double.IsInfinity(val) == true)
                            {
                                // error value - infinity
                                writer.StartCell(CellStyle.NormalText, col);
                                writer.WriteValue(XmlConvert.ToString(val));
                                writer.EndCell();
                                break;

                            }
                            writer.StartCell(CellStyle.NormalNumber, col);
                            writer.WriteValue(val);
                            writer.EndCell();
                            break;
                        case ExportDataTypes.Int:
                            // Int columns always write a cell, falling back to 0 when no value is
                            // read.
                            var int64Value = this.GetIntValue(exportFeature, data.Values[col]);
                            writer.StartCell(CellStyle.NormalNumber, col);
                            writer.WriteValue(int64Value);
                            writer.EndCell();
                            break;

                    }
                }
                writer.EndRow(m_exportFeatures.Length);
                monitor.Worked();
            }
            monitor.Done();
        }


        /// <summary>
        /// Runs the same fetch loop as WriteObjects without writing anything. The rows are
        /// discarded; only the statistics gathered along the way matter.
        /// </summary>
        private void CalculateSummary(IProgressMonitor monitor)
        {
            monitor.BeginTask("Calculating summary", m_objectIds.Length);
            for (int i = 0; i < m_objectIds.Length; i++)
            {
                if (monitor.IsCanceled) return;
                m_featureLoader.Fetch(i);
                monitor.Worked();
            }
            monitor.Done();
        }


        private void WriteSummary(StructuredWriter writer)
        {
            // Writes six rows, in the order Min, Max, Sum, Mean, Count and SD.
            var rowCount = m_featureLoader.SummaryCount;
            for (int i = 0; i < rowCount; i++)
            {
                writer.StartRow();
                var row = m_featureLoader.GetSummaryRow(i);
                for (int col = 0; col < m_exportFeatures.Length; col++)
                {
                    var exportFeature = m_exportFeatures[col];
                    var columnType = GetColumnDataType(exportFeature);

                    // NaN marks the absence of a numeric value. Numeric and string results are
                    // written only when present, so cells with neither stay unwritten.
                    double numericValue = double.NaN;
                    string strValue = null;

                    var value = row.Values[col];

                    switch (columnType)
                    {
                        case ExportDataTypes.Float:
                            numericValue = this.GetFloatValue(exportFeature, value, row.IsSummaryCount);
                            break;
                        case ExportDataTypes.Int:
                            // Integer columns are read as raw doubles with no unit division. A
                            // mean of 2.5 therefore stays fractional instead of being rounded.
                            numericValue = this.GetFloatValueRaw(exportFeature, value);
                            break;
                        case ExportDataTypes.String:
                            strValue = this.GetStringValue(exportFeature, value);
                            break;
                    }

                    // Infinite results are dropped here, whereas the objects page writes them as
                    // text.
                    if(!double.IsNaN(numericValue) && !double.IsInfinity(numericValue))
                    {

                        writer.StartCell(CellStyle.NormalNumber, col);
                        writer.WriteValue(numericValue);
                        writer.EndCell();
                    }
                    if (strValue != null)
                    {
                        writer.StartCell(CellStyle.NormalText, col);
                        writer.WriteValue(strValue);
                        writer.EndCell();
                    }
                }
                writer.EndRow(m_exportFeatures.Length);
            }
        }


        /// <summary>
        /// Uses the same text rules as the data page header: an optional value-name prefix and the
        /// unit symbol in brackets.
        /// </summary>
        private string GetColumnHeader(ExportFeature exportFeature)
        {
            var descriptor = exportFeature.Descriptor;
            if(descriptor == null)
            {
                return string.Empty;
            }

            string text = descriptor.Name;
            if(descriptor.ValueCount > 1 && exportFeature.Value >= 0)
            {
                if (exportFeature.Value < descriptor.ValueCount)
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


        /// <summary>
        /// Double maps to Float, integers and Boolean map to Int, and anything else, or a missing
        /// descriptor, maps to String.
        /// </summary>
        private ExportDataTypes GetColumnDataType(ExportFeature exportFeature)
        {
            var descriptor = exportFeature.Descriptor;
            if(descriptor == null)
            {
                return ExportDataTypes.String;
            }

            var valueType = descriptor.GetValueType(exportFeature.Value);
            switch(valueType)
            {
                case ValueDataType.Double:
                    return ExportDataTypes.Float;
                case ValueDataType.Integer32:
                case ValueDataType.Integer64:
                case ValueDataType.Boolean:
                    return ExportDataTypes.Int;
            }
            return ExportDataTypes.String;
        }


        private string GetStringValue(ExportFeature exportFeature, IFeature value)
        {
            return value.GetStringValue(exportFeature.Value, string.Empty, true);
        }


        private long GetIntValue(ExportFeature exportFeature, IFeature value)
        {
            return value.GetInt64Value(exportFeature.Value, 0L);
        }


        /// <summary>
        /// Applies no unit conversion, with NaN as the fallback when no double can be read.
        /// </summary>
        private double GetFloatValueRaw(ExportFeature exportFeature, IFeature value)
        {
            return value.GetDoubleValue(exportFeature.Value, double.NaN);
        }


        /// <summary>
        /// Reads the value at the feature's index, where -1 means index 0, and divides by the unit
        /// factor unless this is the Count summary row. For example, 2500 with a factor of 1000
        /// gives 2.5. A null value or an index past ValueCount gives NaN, which callers treat as no
        /// cell.
        /// </summary>
        private double GetFloatValue(ExportFeature exportFeature, IFeature value, bool isSummaryCount)
        {
            if(value == null)
            {
                return double.NaN;
            }

            var descriptor = exportFeature.Descriptor;
            var index = exportFeature.Value == -1 ? 0 : exportFeature.Value;
            if(index < descriptor.ValueCount)
            {
                double val = value.GetDoubleValue(index);
                if(isSummaryCount)
                {
                    // Summary count is never in recalculated units
                    return val;
                }

                if(exportFeature.Unit != null)
                {
                    val /= exportFeature.Unit.Factor;
                }
                return val;
            }

            return double.NaN;
        }
    }
}
