using System.Collections.Generic;
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
    /// <summary>How well a filter handles a pixel type.</summary>
    public enum PixelTypeSupportLevel
    {
        Unsupported = 0,
        KNOWN_AND_TESTED = 1,
    }

    /// <summary>The support level of a filter for each gray pixel type.</summary>
    public class PixelTypeSupport
    {
        public PixelTypeSupportLevel Int8 { get; set; }

        public PixelTypeSupportLevel Int16 { get; set; }

        public PixelTypeSupportLevel Int32 { get; set; }

        public PixelTypeSupportLevel Float32 { get; set; }

        /// <summary>The level for a pixel type; types that are no gray type are unsupported (and not set).</summary>
        public PixelTypeSupportLevel this[PixelType pixelType]
        {
            get
            {
                switch (pixelType)
                {
                    case PixelType.UInt8: return Int8;
                    case PixelType.UInt16: return Int16;
                    case PixelType.UInt32: return Int32;
                    case PixelType.Float32: return Float32;
                    default: return PixelTypeSupportLevel.Unsupported;
                }
            }
            set
            {
                switch (pixelType)
                {
                    case PixelType.UInt8: Int8 = value; break;
                    case PixelType.UInt16: Int16 = value; break;
                    case PixelType.UInt32: Int32 = value; break;
                    case PixelType.Float32: Float32 = value; break;
                }
            }
        }
    }

    /// <summary>Describes one filter of the registry and creates instances of it.</summary>
    public interface IFilterDescriptor
    {
        string getId();

        string getName();

        string getDescription();

        /// <summary>The category the filter is listed under; may be null.</summary>
        string getCategory();

        uint getNumSources();

        uint getNumOutputs();

        PixelTypeSupport getPixelTypeSupport();

        /// <summary>Whether the filter is offered to the user (listed in the filter gallery).</summary>
        bool IsUserFilter { get; }

        Filter createFilter();
    }

    /// <summary>A filter descriptor whose filters take settings as properties.</summary>
    public interface IFilterPropertyExtension
    {
        Property[] createProperties();

        Filter createFilter(Property[] properties);
    }

    /// <summary>The filters the plug-ins contribute.</summary>
    public interface IFilterRegistry
    {
        /// <summary>The filters that support the pixel type.</summary>
        ICollection<IFilterDescriptor> getAllFilter(PixelType pixelType);

        /// <summary>The filter with the id; null if none has it.</summary>
        IFilterDescriptor getFilter(string id);

        ICollection<string> getFilterCategories();

        ICollection<IFilterDescriptor> getFilterForCategory(string category);
    }
}
