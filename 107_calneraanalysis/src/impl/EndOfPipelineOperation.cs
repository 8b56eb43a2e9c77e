using System.Xml;
using calnera.ImageAbstraction;
using calnera.analysis.core;
using calnera.analysis.design;

namespace calnera.analysis.impl
{
    /// <summary>
    /// This operation does nothing and simply serves as a marker for the end of the pipeline configuration.
    /// </summary>
    [Operation("calnera.analysis.endOfPipeline", Name = "End Of Pipeline", HelpId = 1020,
        IsUserOperation = false, AllowMultiple = false, IsRequired = true,
        CategoryId = "operation.category.other", IsCategorySingleton = true)]
    class EndOfPipelineOperation : Operation // do not make this operational
    {
        public EndOfPipelineOperation(OperationDescriptor desciptor)
            : base(desciptor)
        {
        }

        public override OperationResult Run(calnera.ImageAbstraction.IProgressMonitor monitor)
        {
            // Run and Configure always succeed and do nothing.
            return OperationResult.Ok();
        }

        public override OperationResult Configure()
        {
            return OperationResult.Ok();
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
        }

        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            //nothing here
        }

    }
}
