/*
 * Declares a generic source that reports an item count and builds the item for a given index.
 */
using System.Windows;
using System.Windows.Controls;

namespace metadataviewer.dialogs
{
   internal  interface IVirtualListSource<T>
   {
        int Count { get; }

        T CreateObject(int index);
    }
}
