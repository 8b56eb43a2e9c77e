/*
 * Named, ordered grouping of operations with an open flag, a colour and a description. Groupings
 * sort by Order, then by Name using culture-sensitive comparison, so two groupings with Order 1
 * sort alphabetically; ToString shows Name.
 */
using System;
using System.Reflection;
using System.Windows.Media;

namespace calnera.analysisui.wpf;

[Obfuscation]
public class OperationGrouping : IComparable<OperationGrouping>
{
    public OperationGrouping(string id)
    {
        Id = id;
    }

    public string Id { get; }
    public int Order { get; set; }
    public string Name { get; set; }
    public bool IsOpen { get; set; } = true;
    public Brush Brush { get; set; }
    public string Description { get; set; }

    public int CompareTo(OperationGrouping other)
    {
        var result = Order.CompareTo(other.Order);

        if (result == 0)
        {
            result = string.Compare(Name, other.Name);
        }
        return result;
    }

    public override string ToString()
    {
        return Name;
    }
}
