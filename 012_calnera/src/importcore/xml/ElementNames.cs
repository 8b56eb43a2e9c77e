/*
 * Gathers the element name strings of the import/export definition XML as constants. They run from
 * the root definition through image locators, mapping groups, mappings and regions to operators,
 * scopes, options and time stamps. As XML names they are matched case-sensitively.
 */
namespace importcore.xml
{
    static class ElementNames
    {
        public const string ImportExportDefinition = "ImportExportDefinition";
        public const string InputImageLocator = "InputImageLocator";
        public const string OutputImageLocator = "OutputImageLocator";
        public const string PixelMappingGroup = "PixelMappingGroup";
        public const string PixelMapping = "PixelMapping";
        public const string InputRegion = "InputRegion";
        public const string OutputRegion = "OutputRegion";

        public const string Operator = "Operator";
        public const string OperatorParameter = "OperatorParameter";

        public const string Scope = "Scope";
        public const string MediaHandlerParameter = "MediaHandlerParameter";
        public const string PostCommand = "PostCommand";
        public const string Option = "Option";

        public const string TimeStamps = "TimeStamps";
        public const string TimeStamp = "TimeStamp";
    }
}
