namespace calnera.itkbridge.descriptors
{
    /// <summary>
    /// Describes the generic convolution filter. Its single property is a kernel.
    /// </summary>
    internal class ConvolutionFilterDescriptor : core.ImageFilterDescriptor
    {
        private const int KERNEL        = (int)0;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConvolutionFilterDescriptor()
		    : base("calnera.itkbridge.filters.ConvolutionFilter", "Convolution Filter", "Enhancement")
        {
            Description = "Convolute stuff!";
        }

        /// <summary>
        /// Creates an array of properties for the filter.
        /// Properties will be shown in the filter browser in the order defined here.
        /// </summary>
        /// <returns>List of properties for the filter</returns>
        public override browser.Property[] createProperties()
        {
            browser.Property[] properties = new browser.Property[1];

            // The default kernel is a normalized Gaussian built with parameters 1.0 and 1.0.
            // Normalize is set before CreateGaussian runs.
            core.ConvolutionKernel kernel = new core.ConvolutionKernel();
            kernel.Normalize = true;
            kernel.CreateGaussian(1.0, 1.0);
            // The kernel object is handed to the property, which stores this reference.
            properties[KERNEL] = new ConvolutionKernelProperty(KERNEL, "Kernel", kernel);
            properties[KERNEL].Description = ResourceStrings.GetString("ConvolutionFilter_Kernel_Description");
           
            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properies for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.ConvolutionFilter filter            = new filters.ConvolutionFilter();
            // The filter receives the property's kernel reference.
            filter.Kernel                               = (properties[KERNEL] as ConvolutionKernelProperty).ConvolutionKernelValue;

            return filter;
        }
    };
};
