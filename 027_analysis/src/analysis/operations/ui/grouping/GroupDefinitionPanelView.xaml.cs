/*
 * Code-behind for the panel view; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace analysis.operations.ui.grouping;

/// <summary>
/// Interaktionslogik für GroupDefinitionPanelView.xaml
/// </summary>
public partial class GroupDefinitionPanelView : UserControl
{
  public GroupDefinitionPanelView()
  {
    InitializeComponent();
  }
}
