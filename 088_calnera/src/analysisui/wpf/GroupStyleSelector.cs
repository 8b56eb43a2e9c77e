/*
 * Chooses a style for grouped list headers. A bottom-level group gets EmptySubCategoryStyle when
 * its Name is null and SubCategoryStyle otherwise. Higher-level groups and any non-group item get
 * CategoryStyle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace calnera.analysisui.wpf
{
  public class GroupStyleSelector : StyleSelector
  {
    public Style CategoryStyle { get; set; }

    public Style SubCategoryStyle { get; set; }

    public Style EmptySubCategoryStyle { get; set; }

    public override Style SelectStyle( object item, DependencyObject container )
    {
      var root = item as CollectionViewGroup;

      if ( ( root != null ) && root.IsBottomLevel )
      {
        if ( root.Name == null )
          return EmptySubCategoryStyle;
        else
          return SubCategoryStyle;
      }
      else
        return CategoryStyle;
    }
  }
}
