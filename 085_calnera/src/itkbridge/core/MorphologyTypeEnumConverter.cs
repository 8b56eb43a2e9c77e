/*
 * Enum converter bound to MorphologyType through the DescriptionEnumConverter base.
 */
using calnera.browser;

namespace calnera.itkbridge.core
{
    public class MorphologyTypeEnumConverter : DescriptionEnumConverter
    {
        public MorphologyTypeEnumConverter()
        : base(typeof(MorphologyType))
        {
        }
    }
}
