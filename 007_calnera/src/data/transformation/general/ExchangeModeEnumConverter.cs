/*
 * Supplies the descriptive enum converter for ExchangeMode values.
 */
namespace calnera.data.transformation.general
{
    public class ExchangeModeEnumConverter : calnera.browser.DescriptionEnumConverter
    {
        public ExchangeModeEnumConverter() : base(typeof(ExchangeMode))
        { }
    }
}
