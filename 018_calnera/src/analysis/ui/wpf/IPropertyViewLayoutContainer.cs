using System.Collections.Generic;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Holds the layout information of the property views of an operation.
    /// </summary>
    public interface IPropertyViewLayoutContainer
    {
        event System.EventHandler ContainerChanged;

        Dictionary<string, LayoutInformation> PropertyViewLayoutInformation { get; set; }

        LayoutInformation GetLayoutInformation(string propertyId);

        void SetLayoutInformation(string propertyId, LayoutInformation information);
    }
}
