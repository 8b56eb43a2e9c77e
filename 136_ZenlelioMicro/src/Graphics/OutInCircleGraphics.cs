/*
 * Defines a circle overlay element that behaves like its base circle graphic, except that its
 * constructor switches creation to the OutIn mode.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;


namespace Zenlelio.Micro.Graphics
{
    [GraphicElement("OutInCircleGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayOutInCircle", FeatureGroup.Region2d, FeatureGroup.Image)]
    public class OutInCircleGraphics : CircleGraphics
    {
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string CategoryString = "OutInCircleGraphics";

        public OutInCircleGraphics()
            : base("OutInCircleGraphics")
        {
            // This runs after the base constructor, so it replaces any creation mode the base
            // constructor assigned.
            this.CreationMode = Creation.OutIn;
        }
    }
}
