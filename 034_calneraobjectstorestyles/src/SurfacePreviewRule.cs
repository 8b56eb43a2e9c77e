/*
 * A preview rule that names a style showing objects as volumes in 3D, with an action id and an
 * icon.
 */
using System.Drawing;

namespace calnera.objectstore.styles {
    public class SurfacePreviewRule : BasicEngineRule, IPreviewEngineRule {
        public SurfacePreviewRule(string name) : base(new ObjectStyle { Visualization3D = ObjectVisualization.Volume }) {
            Name = name;
        }

        public string Name { get; set; }

        public string ActionId { get; set; }

        public Image Icon { get; set; }
    }
}
