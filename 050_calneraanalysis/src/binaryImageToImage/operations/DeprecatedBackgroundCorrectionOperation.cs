/*
 * Registers a deprecated variant of background correction. It reuses the base operation but turns
 * on legacy mode when constructed, and it adds a deprecation warning to the configuration result
 * while legacy mode stays on.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.runner;

namespace calnera.analysis.binaryImageToImage.operations
{
    [Operation(DeprecatedId, Name = "Background Correction", CategoryId = "operation.category.voxel", HelpId = 1076, IsDeprecatedOperation = true)]
    public class DeprecatedBackgroundCorrectionOperation : BackgroundCorrectionOperation, IDeprecatedOperation
    {
        public const string DeprecatedId = "calnera.analysis.voxel.BackgroundCorrectionDeprecated";

        public DeprecatedBackgroundCorrectionOperation(OperationDescriptor descriptor)
            : base(descriptor)
        {
            UseLegacyMode = true;
        }

        public bool IsUnsupported => false;

        public bool IsDeprecated => UseLegacyMode;

        public override OperationResult Configure()
        {
            var result = base.Configure();
            // The warning is added only to a successful result, so a failed configuration reports
            // just its own errors.
            if (result.IsOk && IsDeprecated)
            {
                result += OperationResult.Warning(DeprecatedWarning);
            }
            return result;
        }
    }
}
