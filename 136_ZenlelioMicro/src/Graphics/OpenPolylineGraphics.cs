namespace Zenlelio.Micro.Graphics
{
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Represents line graphical element with custom end and begin endings
    /// </summary>
    [GraphicElement("OpenPolylineGraphics", "Overlay")]
    public class OpenPolylineGraphics : PolylineGraphics
    {
        #region Static Fields

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "OpenPolylineGraphics";

        #endregion

        #region Constructors and Destructors

        public OpenPolylineGraphics()
        {
            Category = TheCategory;
        }

        #endregion
    }
}
