using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.features.aggregation;
using Vision.Wpf.Controls;

namespace calnera.analysisui.aggregation
{
    /// <summary>
    /// Editor of the column selected in the aggregation configuration: the column itself and the
    /// column types it can take. New columns start as feature columns.
    /// </summary>
    public class AddEditColumnViewModel : PropertyChangedModel, IDisposable
    {
        public AddEditColumnViewModel(ConfigAggregateViewModel parent, ColumnViewModel column)
        {
            Parent = parent;
            Column = column;
            ColumnTypes = DisplayItemHelper.GetColumnTypes();
        }

        public ConfigAggregateViewModel Parent { get; }

        public ColumnViewModel Column { get; private set; }

        public DisplayItem<ColumnType>[] ColumnTypes { get; }

        /// <summary>A new column of the configuration, not yet in its list.</summary>
        public static ColumnViewModel CreateNew(ConfigAggregateViewModel parent)
        {
            return new ColumnViewModel(parent, DisplayItemHelper.GetRequiredDisplayItem(ColumnType.ObjectFeature));
        }

        /// <summary>
        /// The columns a calculation column may use: every other column that does not itself use
        /// the column (no cycles).
        /// </summary>
        public static IReadOnlyList<ColumnViewModel> GetColumnOptions(IEnumerable<ColumnViewModel> existingColumns, ColumnViewModel column)
        {
            return existingColumns.Where(c => c != column && !c.DependsOn(column)).ToList();
        }

        public void Dispose()
        {
            Column = null;
        }
    }
}
