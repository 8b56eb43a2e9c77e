/*
 * Orders import scope entries by one column for List.Sort, using the column numbers FileInfoModel
 * passes when sorting. Columns 0 and 1 compare directory and file name text through
 * LogicalStringCompare.StrCmpLogicalW. Columns 2 to 8 compare numbers. Descending order is
 * produced by swapping the two arguments rather than by changing the result.
 */
namespace importhandler.dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using importexportcore.util;
    using calnera.MediaHandler;

    internal class FileInfoSorter : IComparer<ImportScopeInfo>
    {
        private int m_column;
        private SortOrder m_direction;

        public FileInfoSorter(int column, SortOrder direction)
        {
            this.m_column = column;
            this.m_direction = direction;
        }

        public virtual int Compare(ImportScopeInfo valueA, ImportScopeInfo valueB)
        {
            switch (this.m_column)
            {
                case 0:
                    return this.CompareString(valueA.Directory, valueB.Directory);

                case 1:
                    return this.CompareString(valueA.FilenameNoDirectory, valueB.FilenameNoDirectory);
                case 2:
                    // Entries that are not multiscope show an empty scope cell but still sort by
                    // their scope number here.
                    return this.CompareInt(valueA.scope, valueB.scope);
                case 3:
                    return this.CompareInt(valueA.planes, valueB.planes);
                case 4:
                    return this.CompareInt(valueA.frames, valueB.frames);
                case 5:
                    return this.CompareInt(valueA.channels, valueB.channels);
                case 6:
                    return this.CompareInt(valueA.width, valueB.width);
                case 7:
                    return this.CompareInt(valueA.height, valueB.height);
                case 8:
                    // Pixel types sort by their numeric value, not by the names GetPixelTypeName
                    // shows, so the displayed names may not appear alphabetical.
                    return this.CompareInt((int)valueA.pixelType, (int)valueB.pixelType);
            }
            // A column outside 0 to 8 makes every pair compare equal. FileInfoModel.ApplySort
            // never builds a sorter for such a column.
            return 0;
        }

        private int CompareString(string v1, string v2)
        {
            if (m_direction == SortOrder.Ascending)
                return LogicalStringCompare.StrCmpLogicalW(v1, v2);
            else
                return LogicalStringCompare.StrCmpLogicalW(v2, v1);
        }

        private int CompareInt(int v1, int v2)
        {
            if (m_direction == SortOrder.Ascending)
                return v1.CompareTo(v2);
            else
                return v2.CompareTo(v1);
        }

    }

}
