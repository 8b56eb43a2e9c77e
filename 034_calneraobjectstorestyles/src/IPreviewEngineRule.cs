/*
 * Describes an engine rule that also carries a name, action id and icon for display.
 */
using System.Drawing;

namespace calnera.objectstore.styles
{
    public interface IPreviewEngineRule : IEngineRule
    {
        string Name { get; }

        string ActionId { get; }

        Image Icon { get; }
    }
}
