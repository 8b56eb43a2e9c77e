/*
 * Presents one frame's sparse matrix of lengths as an export page, with subjects as columns,
 * references as rows and every cell a float in the default length unit.
 */
using calnera.objectstore.math;
using ExcelExport;

using calnera.units;

#nullable enable

namespace calnera.analysisoperations.distance.details;

class CompactDistanceDataPage : IDataPage
{
    ISparseMatrix<string, string, Length> m_matrix;
    int m_frame;

    /// <summary>
    /// GetFloatValue divides each Length Value by this factor to express it in the default length
    /// unit.
    /// </summary>
    double m_defaultUnitFactor = KnownMeasureInfos.Length.DefaultUnit.Factor;

    public CompactDistanceDataPage(int frame, ISparseMatrix<string, string, Length> matrix)
    {
        m_frame = frame;

        m_matrix = matrix ?? throw new ArgumentNullException(nameof(matrix));
    }

    /// <summary>
    /// Frames are zero-based; the page title counts them from 1.
    /// </summary>
    public string PageName => $"Time point {m_frame + 1}";

    public string? Comment => null;

    public int ColumnCount => m_matrix.SubjectCount;

    public int RowCount => m_matrix.ReferenceCount;

    public bool HasColumnHeaders => true;

    public bool HasRowHeaders => true;

    /// <summary>
    /// Out-of-range indices yield an empty header instead of throwing.
    /// </summary>
    public object GetColumnHeader(int column)
    {
        if (0 <= column && column < ColumnCount)
        {
            return m_matrix.GetSubject(column);
        }
        else
        {
            return string.Empty;
        }
    }

    public object GetRowHeader(int row)
    {
        if (0 <= row && row < RowCount)
        {
            return m_matrix.GetReference(row);
        }
        else
        {
            return string.Empty;
        }
    }

    public ExportDataTypes GetColumnDataType(int column)
    {
        return ExportDataTypes.Float;
    }

    public string GetStringValue(int column, int row)
    {
        return string.Empty;
    }

    public long GetIntValue(int column, int row)
    {
        return 0;
    }

    public double? GetFloatValue(int column, int row)
    {
        // The matrix is indexed row first; absent pairs return null so the cell stays empty.
        if (m_matrix.TryGetValue(row, column, out var length))
        {
            return length.Value / m_defaultUnitFactor;
        }
        return null;
    }
}
