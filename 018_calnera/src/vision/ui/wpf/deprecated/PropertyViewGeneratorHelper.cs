/*
 * Reuses existing property views when a property list is rebuilt. ToDictionary indexes the current
 * views by property Id. CreatePropertyViews takes a matching old view out of that dictionary or
 * asks the generator for a new one, and flags which views are new.
 */
using calnera.analysis.ui.wpf;
using System.Collections.Generic;
using System.Linq;

namespace calnera.vision.ui.wpf.deprecated;

public class PropertyViewToLayout
{
    public PropertyView View;

    public bool IsNewView;
}

public static class PropertyViewGeneratorHelper
{
    /// <summary>
    /// A null array gives an empty dictionary; two views with the same Id make ToDictionary throw.
    /// </summary>
    public static Dictionary<string, PropertyView> ToDictionary(PropertyView[] views)
    {
        return views == null ? [] : views.ToDictionary(view => view.Property.Id);
    }

    /// <summary>
    /// Each element must be a PropertyModelBase or the cast throws. Reused views are removed from
    /// oldPropertyViews, so afterwards the caller's dictionary holds only unmatched views.
    /// </summary>
    public static PropertyViewToLayout[] CreatePropertyViews(IReadOnlyList<object> newProperties, IPropertyViewGenerator viewGenerator, Dictionary<string, PropertyView> oldPropertyViews)
    {
        var newNodes = new PropertyViewToLayout[newProperties.Count];
        var i = 0;
        foreach (var prop in newProperties)
        {
            var view = GetPropertyView(oldPropertyViews, (PropertyModelBase)prop);
            bool isNewView = view == null;
            if (isNewView)
            {
                view = viewGenerator.GenerateView((PropertyModelBase)prop);
            }
            newNodes[i++] = new PropertyViewToLayout
            {
                View = view,
                IsNewView = isNewView
            };
        }
        return newNodes;
    }

    /// <summary>
    /// Reuses a view only when the Id matches and the runtime type is unchanged, then rebinds it to
    /// the new model. Because the view is removed, a second property with the same Id gets a new
    /// view.
    /// </summary>
    private static PropertyView GetPropertyView(Dictionary<string, PropertyView> oldPropertyViews, PropertyModelBase property)
    {
        if (!oldPropertyViews.TryGetValue(property.Id, out var view))
        {
            return null;
        }
        if (view.Property.GetType() != property.GetType())
        {
            return null;
        }
        oldPropertyViews.Remove(property.Id);
        view.Property = property;
        return view;
    }
}
