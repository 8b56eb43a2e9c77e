using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
    /// <summary>
    /// A filter descriptor whose id, name, category, description, region counts and pixel type
    /// support are set by the derived descriptor.
    /// </summary>
    public abstract class FilterDescriptorBase : IFilterDescriptor
    {
        private readonly PixelTypeSupport m_support = new PixelTypeSupport();

        protected FilterDescriptorBase()
        {
            NumSources = 1;
            NumOutputs = 1;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        public string Description { get; set; }

        public uint NumSources { get; set; }

        public uint NumOutputs { get; set; }

        public virtual bool IsUserFilter
        {
            get { return true; }
        }

        protected void SetSupportLevel(PixelType pixelType, PixelTypeSupportLevel level)
        {
            m_support[pixelType] = level;
        }

        public string getId()
        {
            return Id;
        }

        public string getName()
        {
            return Name;
        }

        public string getDescription()
        {
            return Description;
        }

        public string getCategory()
        {
            return Category;
        }

        public uint getNumSources()
        {
            return NumSources;
        }

        public uint getNumOutputs()
        {
            return NumOutputs;
        }

        public PixelTypeSupport getPixelTypeSupport()
        {
            return m_support;
        }

        public abstract Filter createFilter();
    }
}
