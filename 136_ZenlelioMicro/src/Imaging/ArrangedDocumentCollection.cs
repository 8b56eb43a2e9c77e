using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.SharedPatterns;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Holds image documents placed at Row/Column cells of a RowCount by ColumnCount grid, with
    /// relative ColumnWidth and RowHeight values. Positions are not checked against the grid size,
    /// and lookups by position return the first match.
    /// </summary>
    public class ArrangedDocumentCollection : BindableObject, IXPersistable, INotifyWeakCollectionChanged, INotifyCollectionChanged
    {
        #region Events

        /// <summary>
        /// Occurs when the active ArrangedDocument was changed.
        /// </summary>
        public event EventHandler ActiveArrangedDocumentChanged;

        /// <summary>
        /// Occurs when the arrangement changed
        /// </summary>
        public event EventHandler ArrangementSizeChanged;

        /// <summary>
        /// Occurs when document is about to be saved.
        /// </summary>
        public event EventHandler SavingStarted;

        /// <summary>
        /// Occurs when the collectoin is modified.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Occurs when the collectoin is modified.
        /// </summary>
        /// <inheritdoc/>
        public event NotifyCollectionChangedEventHandler WeakCollectionChanged
        {
            add { weakCollectionChangedSource.Add(value); }
            remove { weakCollectionChangedSource.Remove(value); }
        }

        #endregion

        #region Private Fields

        private ArrangedDocument activeItem;

        private WeakCollectionChangedSource weakCollectionChangedSource = new WeakCollectionChangedSource();

        private WeakObservableCollection<ArrangedDocument> documentCollection = new WeakObservableCollection<ArrangedDocument>();
        private int columnCount = 2;
        private int rowCount = 1;

        /// <summary>
        /// Relative sizes. The defaults match the initial one-row, two-column grid. Changing the
        /// counts does not resize these arrays.
        /// </summary>
        private double[] columnWidth = new double[] { 1.0, 1.0 };
        private double[] rowHeight = new double[] { 1.0 };

        #endregion

        #region Constructor

        public ArrangedDocumentCollection()
        {
            // Every CollectionChanged is forwarded to the weak subscribers, so raising
            // CollectionChanged alone reaches both kinds of listener.
            CollectionChanged += (s, e) => { weakCollectionChangedSource.Raise(s, e); };
        }

        #endregion

        #region Public

        /// <summary>
        /// Gets a reference to the ArrangedDocument that should be addressed for toolbar actions.
        /// </summary>
        public ArrangedDocument ActiveArrangedDocument
        {
            get { return activeItem; }
            set
            {
                // Reassigning the same item raises nothing and leaves the modified state
                // untouched.
                if (Object.ReferenceEquals(activeItem, value))
                {
                    return;
                }

                // Null clears the active item. Any other value must already be in Items.
                if ((value != null) && (!documentCollection.Contains(value)))
                {
                    throw new IndexOutOfRangeException("The specified item does not exist in the collection!");
                }

                activeItem = value;

                OnPropertyChanged("ActiveArrangedDocument");
                SetModified();
                ActiveArrangedDocumentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Rearrange replaces this instance and empties the old one, so read the property again
        /// rather than caching it.
        /// </summary>
        public WeakObservableCollection<ArrangedDocument> Items
        {
            get { return documentCollection; }
        }

        /// <summary>
        /// Gets/sets the number of columns in the document field.
        /// </summary>
        public int ColumnCount
        {
            get { return columnCount; }
            set
            {
                if (columnCount != value)
                {
                    columnCount = value;
                    OnPropertyChanged("ColumnCount");
                    SetModified();
                    ArrangementSizeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets/sets the number of rows in the document field.
        /// </summary>
        public int RowCount
        {
            get { return rowCount; }
            set
            {
                if (rowCount != value)
                {
                    rowCount = value;
                    OnPropertyChanged("RowCount");
                    SetModified();
                    ArrangementSizeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Replacing the array raises PropertyChanged but does not mark the collection modified.
        /// Changing elements in place raises nothing.
        /// </summary>
        public double[] ColumnWidth
        {
            get { return columnWidth; }
            set
            {
                columnWidth = value;
                OnPropertyChanged("ColumnWidth");
            }
        }
        public double[] RowHeight
        {
            get { return rowHeight; }
            set
            {
                rowHeight = value;
                OnPropertyChanged("RowHeight");
            }
        }

        /// <summary>
        /// Gets the image at the specific row and column position from an ObservableCollection.
        /// </summary>
        /// <param name="arrangedDocumentCollection">ObservableCollection with ArrangedDocument items. Specifies the collection to search in.</param>
        /// <param name="row">The row where the ArrangedDocument is located.</param>
        /// <param name="column">The column where the ArrangedDocument is located.</param>
        public static ArrangedDocument GetItemAtPosition(ObservableCollection<ArrangedDocument> arrangedDocumentCollection, int row, int column)
        {
            if (arrangedDocumentCollection == null)
            {
                throw new ArgumentNullException(nameof(arrangedDocumentCollection));
            }

            foreach (ArrangedDocument item in arrangedDocumentCollection)
            {
                if ((item.Row == row) && (item.Column == column))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the number of rows and columns in the Multi-Image.
        /// </summary>
        /// <param name="rowCount">Number of rows. Specifies the number of rows that the current Multi-Image should have.</param>
        /// <param name="columnCount">Number of columns. Specifies the number of columns that the current Multi-Image should have.</param>
        public void SetRowAndColumnCount(int rowCount, int columnCount)
        {
            bool setModified = false;

            if (this.rowCount != rowCount)
            {
                this.rowCount = rowCount;
                OnPropertyChanged("RowCount");
                setModified = true;
            }

            if (this.columnCount != columnCount)
            {
                this.columnCount = columnCount;
                OnPropertyChanged("ColumnCount");
                setModified = true;
            }

            if (setModified)
            {
                SetModified();
                ArrangementSizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Appends without checking the item's position or whether it is already present. Callers
        /// that need a free cell go through Add.
        /// </summary>
        public void AddItem(ArrangedDocument arrangedDocument, bool setActive = true)
        {
            documentCollection.Add(arrangedDocument);
            if (arrangedDocument.Document != null)
            {
                // Detaching first keeps the close handler attached only once, even when the same
                // document is added again.
                arrangedDocument.Document.WeakClosed -= OnDocumentClosed;
                arrangedDocument.Document.WeakClosed += OnDocumentClosed;
            }

            // Activation happens before CollectionChanged, so collection listeners already see the
            // new item as active.
            if (setActive)
            {
                ActiveArrangedDocument = arrangedDocument;
            }

            SetModified();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new[] {arrangedDocument}));
        }

        /// <summary>
        /// Adding a new ArrangedImageDocument at a dynamically evaluated position within the Multi-Image.
        /// </summary>
        /// <param name="document">ImageDocument object. Should be appended to the current Multi-Image.</param>
        /// <param name="allowRearrangement">Defines whether the resulting multi-image collection may be rearranged to achieve the optimal aspect layout. The optimal aspect layout may differ for example for the dias show.</param>
        public void Add(ImageDocument document, bool allowRearrangement)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            int row = 0;
            int column = 0;

            // The reset happens on an empty collection, or when both counts are below one.
            if ((documentCollection.Count == 0) || ((rowCount < 1) && (columnCount < 1)))
            {
                RowCount = 1;
                ColumnCount = 2;
                Add(document, row, column);
                return;
            }

            for (int y = 0; y < rowCount; y++)
            {
                for (int x = 0; x < columnCount; x++)
                {
                    if (GetItemAtPosition(documentCollection, y, x) == null)
                    {
                        row = y;
                        column = x;
                        Add(document, row, column);
                        return;
                    }
                }
            }

            if (columnCount < 4)
            {
                if ((rowCount == 1) && (columnCount == 3))
                {
                    // The new row's index is the old row count, captured before the count grows.
                    row = rowCount;
                    RowCount += 1;
                    // For the fourth image of a full 1×3 grid, the grid is reshaped to 2×2 and the
                    // image placed at (1,1), a cell unused in the old layout. Rearrange then moves
                    // the existing three to (0,0), (0,1), (1,0).
                    if (allowRearrangement)
                    {
                        ColumnCount = 2;
                        RowCount = 2;
                        row = 1;
                        column = 1;
                    }
                }
                else
                {
                    // The new column is filled from row 0. Its lower cells stay empty until the
                    // row-major search reaches them.
                    column = columnCount;
                    ColumnCount += 1;
                }
            }
            else
            {
                row = rowCount;
                RowCount += 1;
            }

            Add(document, row, column);

            if (allowRearrangement)
            {
                // Compacts all items row-major into the current grid, closing gaps left by the
                // growth steps above.
                Rearrange(columnCount, rowCount);
            }
        }

        /// <summary>
        /// Adding a new ArrangedImageDocument at a dynamically evaluated position within the Multi-Image.
        /// </summary>
        /// <param name="document">ImageDocument object. Should be appended to the current Multi-Image.</param>
        public void Add(ImageDocument document)
        {
            Add(document, true);
        }

        /// <summary>
        /// Adding a new ArrangedImageDocument at a specific position within the Multi-Image.
        /// </summary>
        /// <param name="document">ImageDocument object. Should be appended to the current Multi-Image.</param>
        /// <param name="row">Row of potition within the Multi-Image. Specifies the row the image should be inserted to.</param>
        /// <param name="column">Column position within the Multi-Image. Specifies the column the image should be inserted to.</param>
        public void Add(ImageDocument document, int row, int column)
        {
            Add(document, row, column, false);
        }

        /// <summary>
        /// Adding a new ArrangedImageDocument at a specific position within the Multi-Image.
        /// </summary>
        /// <param name="document">ImageDocument object. Should be appended to the current Multi-Image.</param>
        /// <param name="row">Row of potition within the Multi-Image. Specifies the row the image should be inserted to.</param>
        /// <param name="column">Column position within the Multi-Image. Specifies the column the image should be inserted to.</param>
        /// <param name="updateArrangementSize">If set to <c>true</c>, the arrangement size will be adopted according to the specified row and column.</param>
        public void Add(ImageDocument document, int row, int column, bool updateArrangementSize)
        {
            // Without updateArrangementSize, a position outside the grid is stored as given and
            // the counts stay unchanged.
            if (row < 0)
            {
                throw new IndexOutOfRangeException("Row index must be positive!");
            }

            if (column < 0)
            {
                throw new IndexOutOfRangeException("Column index must be positive!");
            }

            if (updateArrangementSize)
            {
                if (row >= rowCount)
                {
                    RowCount = row + 1;
                }

                if (column >= columnCount)
                {
                    ColumnCount = column + 1;
                }
            }

            // Any item already at the cell is removed first, raising its Remove notification and
            // possibly moving the active item.
            Remove(row, column);
            ArrangedDocument arrangedDocument = new ArrangedDocument(document, row, column, true);
            // Uses AddItem's default, so the new image always becomes active.
            AddItem(arrangedDocument);
        }

        public bool Remove(ArrangedDocument arrangedDocument)
        {
            bool success = documentCollection.Remove(arrangedDocument);
            // Runs after removal, so IndexOf no longer finds the item and MoveCurrentToPrevious
            // wraps to the last remaining one. With three left, index -1 steps to -2 and wraps to
            // 2. With none left, the active item becomes null.
            if (success && Object.ReferenceEquals(activeItem, arrangedDocument))
            {
                MoveCurrentToPrevious();
            }

            SetModified();
            if (success)
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] {arrangedDocument}));
            }

            return success;
        }

        public bool Remove(int row, int column)
        {
            // Removes only the first item found at the cell. Returns false when the cell is empty.
            var arrangedDocument = documentCollection?.FirstOrDefault(item => item.Row == row && item.Column == column);
            if (arrangedDocument == null)
            {
                return false;
            }

            return Remove(arrangedDocument);
        }

        /// <summary>
        /// Removes all documents from this collection.
        /// </summary>
        public void Clear()
        {
            ActiveArrangedDocument = null;
            documentCollection.Clear();
            SetModified();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Adjusts the original rearrangement and num of columns and rows to the desired ones
        /// </summary>
        /// <param name="columnCount">The num of columns</param>
        /// <param name="rowCount">The num of rows</param>
        /// <returns>true if the rearrangement of docs was done successfully</returns>
        public bool Rearrange(int columnCount, int rowCount)
        {
            // Zeroing the counts makes the setters at the end see a change. PropertyChanged and
            // ArrangementSizeChanged are then raised for any non-zero target, even an unchanged
            // size.
            this.rowCount = 0;
            this.columnCount = 0;
            bool rearrangeSuccess = true;
            if (documentCollection.Count > rowCount * columnCount)
            {
                rearrangeSuccess = false;
            }

            int oldRowCount = 0;
            int oldColumnCount = 0;

            // Scan bounds come from occupied positions rather than the counts, so items outside
            // the old grid are still moved.
            foreach (ArrangedDocument document in documentCollection)
            {
                if (document.Row + 1 > oldRowCount)
                {
                    oldRowCount = document.Row + 1;
                }
                if (document.Column + 1 > oldColumnCount)
                {
                    oldColumnCount = document.Column + 1;
                }
            }

            WeakObservableCollection<ArrangedDocument> newDocumentCollection = new WeakObservableCollection<ArrangedDocument>();
            int row = 0;
            int column = 0;
            ArrangedDocument newActiveItem = null;

            for (int i = 0; i < oldRowCount; i++)
            {
                for (int j = 0; j < oldColumnCount; j++)
                {
                    ArrangedDocument item = GetItemAtPosition(documentCollection, i, j);
                    if (item != null)
                    {
                        // Items are replaced by shallow copies. A null copy is skipped without
                        // using a cell.
                        ArrangedDocument newDocument = item.CreateShallowCopy();
                        if (newDocument != null)
                        {
                            newDocument.Row = row;
                            newDocument.Column = column;
                            newDocumentCollection.Add(newDocument);

                            // The active item is mapped to its copy so activation survives the
                            // swap.
                            if (ReferenceEquals(item, activeItem))
                            {
                                newActiveItem = newDocument;
                            }

                            if (column == columnCount - 1)
                            {
                                column = 0;
                                if (row >= rowCount - 1)
                                {
                                    break;
                                }
                                row++;
                            }
                            else
                            {
                                column++;
                            }
                        }
                    }
                }
            }

            // No CollectionChanged is raised for the swap. The Items PropertyChanged below is the
            // only notice.
            documentCollection.Clear();
            documentCollection = newDocumentCollection;
            OnPropertyChanged("Items");

            if (newActiveItem != null)
            {
                ActiveArrangedDocument = newActiveItem;
            }

            RowCount = rowCount;
            ColumnCount = columnCount;

            return rearrangeSuccess;
        }

        /// <summary>
        /// Closes the specified ArrangedImageDocument and removes it from the ArrangedImageDocumentCollection.
        /// </summary>
        /// <param name="arrangedDocument">ArrangedImageDocument object. Specifies the ArrangedImageDocument that should be closed.</param>
        public void CloseItem(ArrangedDocument arrangedDocument)
        {
            if (arrangedDocument == null)
            {
                throw new ArgumentNullException(nameof(arrangedDocument));
            }

            Remove(arrangedDocument);
        }

        /// <summary>
        /// Closes all images in the current Multi-Image. After this the corresponding Multi-Image becomes empty.
        /// </summary>
        public void CloseAll()
        {
            // Lets close all documents - even if not all of them were closed (should not happen anyway)

            for (int i = documentCollection.Count - 1; i >= 0; i--)
            {
                // Walks backwards so each removal shifts only entries already visited.
                ArrangedDocument arrangedDocument = documentCollection[i];

                if (arrangedDocument != null)
                {
                    Remove(arrangedDocument);
                }
            }

            // Removing the active item keeps reassigning it. Clearing it here ensures none is left
            // after the loop.
            ActiveArrangedDocument = null;
            documentCollection.Clear();
        }

        /// <summary>
        /// sets the current document to the next document of the document collection.
        /// </summary>
        public void MoveCurrentToNext()
        {
            // With no active item the search starts at index 0 and steps forward, so of three
            // items index 1 is chosen. An empty collection leaves the active item unchanged.
            int index = 0;
            if (activeItem != null)
            {
                index = documentCollection.IndexOf(activeItem);
            }

            if (++index >= documentCollection.Count)
            {
                index = 0;
            }

            if (documentCollection.Count > 0)
            {
                ActiveArrangedDocument = documentCollection[index];
            }
        }

        /// <summary>
        /// sets the current document to the previous document of the document collection.
        /// </summary>
        public void MoveCurrentToPrevious()
        {
            int index = 0;
            // With no active item, or one not in Items, stepping back gives a negative index that
            // wraps to the last item.
            if (activeItem != null)
            {
                index = documentCollection.IndexOf(activeItem);
            }

            if (documentCollection.Count < 1)
            {
                ActiveArrangedDocument = null;
                return;
            }

            if (--index < 0)
            {
                index = documentCollection.Count - 1;
            }

            if (documentCollection.Count > 0)
            {
                ActiveArrangedDocument = documentCollection[index];
            }
        }

        #endregion

        #region IXPersistable

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Raised before anything is written, so handlers can bring state up to date for this
            // save.
            SavingStarted?.Invoke(this, EventArgs.Empty);

            st.SetAttributeValue("RowCount", RowCount);
            st.SetAttributeValue("ColumnCount", ColumnCount);
            // The active item is stored by cell, not by list index, and is looked up by cell when
            // loading.
            if (ActiveArrangedDocument != null)
            {
                st.SetAttributeValue("ActiveDocumentRow", ActiveArrangedDocument.Row);
                st.SetAttributeValue("ActiveDocumentColumn", ActiveArrangedDocument.Column);
            }

            string rowHeightString = GetInvariantStringFromDoubleArray(this.rowHeight);
            st.SetElementValue("RowHeightList", rowHeightString);
            string columnWidthString = GetInvariantStringFromDoubleArray(this.columnWidth);
            st.SetElementValue("ColumnWidthList", columnWidthString);

            var documentsStorage = st.OpenElement("Documents");
            documentsStorage.RemoveNodes();          // don't append more nodes. Use current state.

            foreach (ArrangedDocument arrangedDocument in Items)
            {
                documentsStorage.SaveAddElementData("ArrangedDocument", arrangedDocument);
            }
        }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Missing attributes keep the current counts.
            RowCount = st.GetAttributeValue("RowCount", rowCount);
            ColumnCount = st.GetAttributeValue("ColumnCount", columnCount);

            int activeDocumentRow = st.GetAttributeValue("ActiveDocumentRow", 0);
            int activeDocumentColumn = st.GetAttributeValue("ActiveDocumentColumn", 0);

            ActiveArrangedDocument = GetItemAtPosition(Items, activeDocumentRow, activeDocumentColumn);
            string rowHeightString = st.GetElementValue("RowHeightList", string.Empty);
            // A missing or empty list keeps the current sizes.
            if (!string.IsNullOrEmpty(rowHeightString))
            {
                rowHeight = GetDoubleArrayFromInvariantString(rowHeightString);
            }

            string columnWidthString = st.GetElementValue("ColumnWidthList", string.Empty);
            if (!string.IsNullOrEmpty(columnWidthString))
            {
                columnWidth = GetDoubleArrayFromInvariantString(columnWidthString);
            }

            IXStorage documentsStorage = st.OpenElement("Documents");

            IXStorage[] documentList = documentsStorage.GetElements("ArrangedDocument");

            foreach (IXStorage item in documentList)
            {
                // Elements with neither attributes nor children carry no document and are skipped.
                if (item.HasElements || item.HasAttributes)
                {
                    ArrangedDocument arrangedDocument = new ArrangedDocument();
                    item.LoadElementData(arrangedDocument);
                    // AddItem activates each loaded document in turn, so the last one in the file
                    // ends up active.
                    AddItem(arrangedDocument);
                }
            }
        }

        /// <summary>
        /// Values are joined by single spaces with none trailing, the format the loader splits. An
        /// empty array gives an empty string, which loading ignores.
        /// </summary>
        private static string GetInvariantStringFromDoubleArray(double[] sizeArray)
        {
            string doubleString = string.Empty;
            for (int i = 0; i < sizeArray.Length; i++)
            {
                string invariantStringFromDouble = PropertyConverter.GetInvariantStringFromDouble(sizeArray[i]);
                doubleString += invariantStringFromDouble;
                if (i != sizeArray.Length - 1)
                {
                    doubleString += " ";
                }
            }

            return doubleString;
        }

        private static double[] GetDoubleArrayFromInvariantString(string sizeString)
        {
            double[] doubleArray = null;
            // One value per space-separated token. Each token goes to the converter with 1.0 as
            // the second argument.
            string[] stringList = sizeString.Split(' ');
            if (stringList != null)
            {
                int stringlistSize = stringList.Length;
                doubleArray = new double[stringlistSize];
                for (int i = 0; i < stringlistSize; i++)
                {
                    doubleArray[i] = PropertyConverter.GetDoubleFromInvariantString(stringList[i], 1.0);
                }
            }

            return doubleArray;
        }

        #endregion IXPersistable

        /// <summary>
        /// One document may occupy several cells, and all are removed. ToList takes a snapshot
        /// because Remove changes Items during the loop.
        /// </summary>
        private void OnDocumentClosed(object sender, DocumentCloseEventArgs e)
        {
            var doc = sender as DocumentBase;
            var documents = Items.Where(i => i.Document == doc).ToList();
            foreach (var document in documents)
            {
                Remove(document);
            }
        }
    }
}
