/*
 * Holds one statistics row with its plane and time point, and exposes a list of such rows as an
 * export page with twelve fixed columns. The first six columns are integers read through
 * GetIntValue, and the last six are floating-point values read through GetFloatValue.
 * GetStringValue picks between the two by column.
 */
using Colocalization.data;
using ExcelExport;
using System.Collections.Generic;

namespace Colocalization.filter;

internal class StatisticsResult
{
    public StatisticsResult(int z, int t, ColocStatistics values)
    {
        Z = z;
        T = t;
        Values = values;
    }

    public int Z;
    public int T;
    public ColocStatistics Values;

    public override string ToString()
    {
        // Gives a short summary of the six coefficients, without the counts, plane or time point.
        return string.Format(
            "Pearson:{0}, Overlap:{1}, k1:{2}, k2:{3}, m1:{4}, m2:{5}",
            Values.pearson, Values.overlap, Values.overlap_k1, Values.overlap_k2, Values.m1, Values.m2);
    }
}

internal class StatisticsResultDataPage : IDataPage
{
    /// <summary>
    /// The headers, the type array and the column switches below share one order, so adding or
    /// moving a column means changing all of them together.
    /// </summary>
    static readonly string[] s_headers = new string[] {
        "Plane", "Time Point", "Channel X", "Channel Y", "Mixed", "Total",
        "Pearson", "Overlap", "Overlap k1", "Overlap k2", "Colocalization m1", "Colocalization m2",
    };
    static readonly ExportDataTypes[] s_types = new ExportDataTypes[] {
        ExportDataTypes.Int, ExportDataTypes.Int, ExportDataTypes.Int, ExportDataTypes.Int, ExportDataTypes.Int, ExportDataTypes.Int,
        ExportDataTypes.Float, ExportDataTypes.Float, ExportDataTypes.Float, ExportDataTypes.Float, ExportDataTypes.Float, ExportDataTypes.Float,
    };

    public StatisticsResultDataPage(string pageName)
    {
        PageName = pageName;
        m_results = new List<StatisticsResult>();
    }

    public virtual string PageName { get; set; }

    public virtual string Comment { get; set; }

    public int RowCount => m_results.Count;

    public int ColumnCount => s_headers.Length;

    public bool HasColumnHeaders => true;

    public bool HasRowHeaders => false;

    public object GetColumnHeader(int column) => s_headers[column];

    public object? GetRowHeader(int row) => null;

    public ExportDataTypes GetColumnDataType(int column) => s_types[column];

    public string GetStringValue(int column, int row)
    {
        var info = m_results[row];
        // Columns 0 to 5 hold integer counts and use the integer path; the rest go through
        // GetFloatValue.
        if (column >= 0 && column <= 5)
            return GetIntValue(column, row).ToString();
        else
            return GetFloatValue(column, row).ToString()!;
    }

    public long GetIntValue(int column, int row)
    {
        var info = m_results[row];
        switch (column)
        {
            // Plane and time point are exported 1-based, so rows built with -1 for a summed axis
            // show 0.
            case 0: return info.Z + 1;
            case 1: return info.T + 1;
            case 2: return info.Values.countX;
            case 3: return info.Values.countY;
            case 4: return info.Values.countXY;
            case 5: return info.Values.count;
            // Float columns requested as integers give 0.
            default: return 0;
        }
    }

    public double? GetFloatValue(int column, int row)
    {
        var info = m_results[row];
        switch (column)
        {
            case 6: return info.Values.pearson;
            case 7: return info.Values.overlap;
            case 8: return info.Values.overlap_k1;
            case 9: return info.Values.overlap_k2;
            case 10: return info.Values.m1;
            case 11: return info.Values.m2;
            // Integer columns, and any index outside 6 to 11, give null here.
            default: return null;
        }
    }

    public List<StatisticsResult> Items => m_results;

    private List<StatisticsResult> m_results;
}
