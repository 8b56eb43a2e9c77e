// using calnera.berti.ImageAbstraction; // a namespace this code base lacks; nothing of it is used
// using calnera.berti.ImageAbstraction.Progress; // a namespace this code base lacks; nothing of it is used
using System.Linq;
using System.Text;
using calnera.browser.filter;
using calnera.browser;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Region; // a namespace this code base lacks; nothing of it is used
// using calnera.ImageAbstraction.DataType; // a namespace this code base lacks; nothing of it is used

namespace calnera.itkbridge.filters
{
    /// <summary>
    /// Black top-hat parameters; both radii must lie in 1..128 and UseBox is not checked.
    /// </summary>
    partial class BlackTopHatTransformFilter : core.AbstractImageFilter
    {

        public BlackTopHatTransformFilter()
            : base()
        {
        }

        public override bool validateParameters(StringBuilder errors)
        {
            bool valid = true;

            if (this.RadiusX <= 0 || this.RadiusX > 128)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("BlackTopHatTransformFilter_RadiusX_Error"));
            }
            if (this.RadiusY <= 0 || this.RadiusY > 128)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("BlackTopHatTransformFilter_RadiusY_Error"));
            }

            return valid;
        }


        #region UseBox property
        private bool m_UseBox;
        public bool UseBox
        {
            get { return m_UseBox; }
            set { m_UseBox = value; }
        }

        #endregion


        #region RadiusX property
        private int m_radiusX;
        public int RadiusX
        {
            get { return m_radiusX; }
            set { m_radiusX = value; }
        }

        #endregion


        #region RadiusY property
        private int m_radiusY;
        public int RadiusY
        {
            get { return m_radiusY; }
            set { m_radiusY = value; }
        }

        #endregion
    }
}
