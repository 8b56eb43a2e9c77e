/*
 * Backs a virtual list of import scope entries with the caller's list, which it edits in place. It
 * can remove entries, sort them by a column, or move selected entries to the top, up, down or
 * bottom. Each edit changes m_source, calls ClearItemCache, and then either resets ItemCount or
 * sends a change notification for the whole model or for an index range. Rows are built on demand
 * from the entry at the requested index, in the column order FileInfoSorter uses.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using BrowserControls;
using calnera.browser.importexport;
using importexportcore.util;
using System.IO;
using calnera.MediaHandler;

namespace importhandler.dialogs
{

    internal class FileInfoModel : VirtualListViewModel
    {
        private readonly List<ImportScopeInfo> m_source;

        public FileInfoModel(VirtualListView parent, List<ImportScopeInfo> source) : base(parent)
        {
            m_source = source;
            ItemCount = m_source.Count;
        }

        public void RemoveItems(int[] range)
        {
            // The indices must be sorted ascending. Removing from the end keeps earlier indices
            // valid: for [1,3], index 3 goes first, whereas removing 1 first would shift the old
            // index 3 to 2.
            for (int i = range.Length - 1; i >= 0; i--)
                m_source.RemoveAt(range[i]);
            ClearItemCache();
            ItemCount = m_source.Count;
        }

        public override void ApplySort(int columnIndex, SortOrder sortOrder)
        {
            bool sort = sortOrder != SortOrder.None;
            // Columns 0 to 8 are the ones FileInfoSorter knows. Any other column, or
            // SortOrder.None, is still recorded below but leaves the list order as it is.
            bool moreColumn = columnIndex >= 0 && columnIndex <= 8;
            if (sort && moreColumn)
            {
                FileInfoSorter sorter = new FileInfoSorter(columnIndex, sortOrder);
                m_source.Sort(sorter);
                ClearItemCache();
            }
            SortColumn = columnIndex;
            SortOrder = sortOrder;
        }

        public bool MoveTop(int[] indexArray)
        {
            bool result = (indexArray.Length != 0);
            if (result)
            {
                ImportScopeInfo[] temp = new ImportScopeInfo[indexArray.Length];
                // Walking back to front keeps the lower indices valid while items are removed.
                // Filling temp by i keeps the selection's original relative order: for [2,5], temp
                // holds item 2, then item 5.
                for (int i = indexArray.Length - 1; i >= 0; i--)
                {
                    int copyIndex = indexArray[i];
                    temp[i] = m_source[copyIndex];
                    m_source.RemoveAt(copyIndex);
                }
                m_source.InsertRange(0, temp);
                ClearItemCache();
                NotifyModelChanged();
            }
            return result;
        }

        public bool MoveUp(int[] indexArray)
        {
            bool result = (indexArray.Length != 0);
            if (result)
            {
                // If the first selected index is already 0, the block cannot rise, so nothing
                // moves and false is returned.
                result = (indexArray[0] != 0);
                if (result)
                {
                    // Ascending order makes a contiguous selection move as a block. For [2,3],
                    // item 2 swaps into slot 1 and the old item 1 goes to 2; then item 3 swaps
                    // into 2, pushing the old item 1 on to 3.
                    foreach (int i in indexArray)
                    {
                        ImportScopeInfo temp = m_source[i];
                        m_source[i] = m_source[i - 1];
                        m_source[i - 1] = temp;
                    }
                    ClearItemCache();
                    // The range runs from the slot just above the first selection to the last
                    // selected index, covering every slot the swaps touched.
                    int from = indexArray[0] - 1;
                    int to = indexArray[indexArray.Length - 1];
                    NotifyItemsChanged(from, to);
                }
            }
            return result;
        }

        public bool MoveDown(int[] indexArray)
        {
            bool result = (indexArray.Length != 0);
            if (result)
            {
                // If the last selected entry is already at the bottom, nothing moves and false is
                // returned.
                result = (indexArray[indexArray.Length - 1] != ItemCount - 1);
                if (result)
                {
                    // Back to front, each item swaps with the one below before its upper neighbour
                    // moves, so a contiguous block shifts down by one while keeping its order.
                    for (int i = indexArray.Length - 1; i >= 0; i--)
                    {
                        int copyIndex = indexArray[i];
                        ImportScopeInfo temp = m_source[copyIndex];
                        m_source[copyIndex] = m_source[copyIndex + 1];
                        m_source[copyIndex + 1] = temp;
                    }
                    ClearItemCache();
                    int from = indexArray[0];
                    int to = indexArray[indexArray.Length - 1] + 1;
                    NotifyItemsChanged(from, to);
                }
            }
            return result;
        }

        public bool MoveBottom(int[] indexArray)
        {
            bool result = (indexArray.Length != 0);
            if (result)
            {
                ImportScopeInfo[] temp = new ImportScopeInfo[indexArray.Length];
                for (int i = indexArray.Length - 1; i >= 0; i--)
                {
                    int copyIndex = indexArray[i];
                    temp[i] = m_source[copyIndex];
                    m_source.RemoveAt(copyIndex);
                }
                // The selection is appended in its original relative order, the mirror of MoveTop.
                m_source.AddRange(temp);
                ClearItemCache();
                NotifyModelChanged();
            }
            return result;
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs args)
        {
            ImportScopeInfo item = m_source[args.ItemIndex];
            args.Item = new ListViewItem();
            string directory;
            string filename;
            // If a path method throws, the row shows no directory and the full stored name as the
            // file name.
            try
            {
                directory = Path.GetDirectoryName(item.Filename);
                filename = Path.GetFileName(item.Filename);
            }
            catch
            {
                directory = string.Empty;
                filename = item.Filename ?? string.Empty;
            }
            string planes = $"{item.planes}";
            string frames = $"{item.frames}";
            // For an ambiguous structure, plane and frame counts above 1 get an asterisk, so 4
            // planes shows as "4*". Counts of 0 or 1 are left unmarked.
            if (item.ambiguousStructure)
            {
                if (item.planes > 1)
                    planes += "*";
                if (item.frames > 1)
                    frames += "*";
            }
            args.Item.Text = directory;
            args.Item.SubItems.Add(filename);
            // Non-multiscope entries still get an empty cell, so the later columns stay in their
            // positions.
            if (item.multiscope)
            {
                if (string.IsNullOrEmpty(item.Name))
                    args.Item.SubItems.Add($"{item.scope}");
                else
                    args.Item.SubItems.Add($"{item.scope}: {item.Name}");
            }
            else
                args.Item.SubItems.Add(string.Empty);
            args.Item.SubItems.Add(planes);
            args.Item.SubItems.Add(frames);
            args.Item.SubItems.Add($"{item.channels}");
            args.Item.SubItems.Add($"{item.width}");
            args.Item.SubItems.Add($"{item.height}");
            args.Item.SubItems.Add(PixelTypeConverter.GetPixelTypeName(item.pixelType));
        }
    }
}
