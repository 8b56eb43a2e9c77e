/*
 * WPF view model that turns grouping definitions into one row model per group. It keeps each row's
 * chosen start and end unit symbols by position when Init runs again. Row change events are
 * forwarded through GroupChanged with this model as the sender, and validity and the summary
 * string come from the current rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using calnera.analysis.ui.wpf;
using calnera.analysisoperations.grouping;
using calnera.units;

namespace analysis.operations.ui.grouping;

public class GroupDefinitionPanelModel : PropertyModelBase
{
  public ObservableCollection<GroupDefinitionRowModel> Rows
  {
    get => m_rows;
    private set => SetProperty( ref m_rows, value );
  }

  public event EventHandler<GroupChangedEventArgs> GroupChanged;

  public void Init (IList<FeatureGroupingDefinition> groupingDefinitions, MeasureInfo measureInfo)
  {
    // Preserve unit symbols as start/end may share symbol ("Rating") and orderby will fail
    var existingStartSymbols = Rows.Select( r => r.SelectedStartUnitSymbol ).ToList();
    var existingEndSymbols = Rows.Select( r => r.SelectedEndUnitSymbol ).ToList();

    // Unsubscribe any existing rows
    foreach (var existing in Rows)
      existing.RowChanged -= OnRowChanged;

    // We don't need a group change event when n of groups is 0
    if (groupingDefinitions == null || groupingDefinitions.Count == 0)
    {
      // A fresh empty collection replaces the old one, so the symbols saved above are dropped.
      Rows = new ObservableCollection<GroupDefinitionRowModel>();
      return;
    }

    var rows = new List<GroupDefinitionRowModel>( groupingDefinitions!.Count );
    for (int i = 0; i < groupingDefinitions.Count; i++)
    {
      // Extract optional symbols
      string startSymbol = i < existingStartSymbols.Count ? existingStartSymbols[i] : null;
      // Symbols map by index. A row beyond the old count, such as row 3 when two rows existed,
      // gets null.
      string endSymbol = i < existingEndSymbols.Count ? existingEndSymbols[i] : null;

      // IsLast is true only for the final row.
      var rowModel = new GroupDefinitionRowModel( i,
                                                  groupingDefinitions[i],
                                                  measureInfo,
                                                  startSymbol,
                                                  endSymbol )
                     {IsLast = i == groupingDefinitions.Count - 1};
      rowModel.RowChanged += OnRowChanged;
      rows.Add( rowModel );
    }

    // The whole collection is replaced through the private setter and SetProperty, not edited item
    // by item.
    Rows = new ObservableCollection<GroupDefinitionRowModel>( rows );
  }

  /// <summary>
  /// This is true when there are no rows.
  /// </summary>
  public bool IsValid => Rows.All( r => r.IsValid );

  public override string ValueAsString
  {
    get => $"{m_rows.Count} group(s)";
    // The setter ignores its input.
    set { }
  }

  private void OnRowChanged (object sender, GroupChangedEventArgs e) =>
    GroupChanged?.Invoke( this, e );

  private ObservableCollection<GroupDefinitionRowModel> m_rows = new();
}
