/*
 * Defines an arrow overlay that differs from ArrowGraphics only by setting Category to its own
 * localized category constant.
 */
namespace Zenlelio.Micro.Graphics
{
    using Zenlelio.Micro.Reflection;

    [GraphicElement("OpenArrowGraphics", "Overlay")]
    public class OpenArrowGraphics : ArrowGraphics
    {

        #region Fields

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "OpenArrowGraphics";

        #endregion

        #region Constructors and Destructors

        public OpenArrowGraphics()
        {
            Category = TheCategory;
        }

        #endregion
    }
}
