/*
 * Base for filter descriptors: it sets the id, name and category, fixes one source and one output,
 * and marks 8- and 16-bit signed and unsigned pixel types as known and tested. The no-argument
 * createFilter gets the default properties from createProperties and passes them to the abstract
 * createFilter(Property[]).
 */
using calnera.browser.filter;
using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.itkbridge.core
{
    abstract class ImageFilterDescriptor : FilterDescriptorBase , IFilterPropertyExtension
    {
        public ImageFilterDescriptor(string id, string name, string category): base()
        {
            Id = id;
            Name = name;
            Category = category;
            NumOutputs = 1;
            NumSources = 1;

            SetSupportLevel(calnera.ImageAbstraction.PixelType.UInt8, PixelTypeSupportLevel.KNOWN_AND_TESTED);
            SetSupportLevel(calnera.ImageAbstraction.PixelType.Int8, PixelTypeSupportLevel.KNOWN_AND_TESTED);
            SetSupportLevel(calnera.ImageAbstraction.PixelType.UInt16, PixelTypeSupportLevel.KNOWN_AND_TESTED);
            SetSupportLevel(calnera.ImageAbstraction.PixelType.Int16, PixelTypeSupportLevel.KNOWN_AND_TESTED);
        }
        /// <summary>
        /// Returns null here, so a subclass that keeps this version gets null in its
        /// createFilter(Property[]).
        /// </summary>
        public virtual Property[] createProperties()
        {
            return null;
        }

        /// <summary>
        /// creates a default filter 
        /// </summary>
        /// <returns></returns>
        public override Filter createFilter()
        {
            Property[] tmp = createProperties();
            return createFilter(tmp);
        }

        public abstract Filter createFilter(Property[] properties);
    }
}
