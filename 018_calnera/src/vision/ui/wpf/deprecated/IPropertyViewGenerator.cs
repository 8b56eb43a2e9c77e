/*
 * Declares a single method that builds a PropertyView from a given PropertyModelBase.
 */
using calnera.analysis.ui.wpf;

namespace calnera.vision.ui.wpf.deprecated
{
    public interface IPropertyViewGenerator
    {
        PropertyView GenerateView(PropertyModelBase property);
    }
}
