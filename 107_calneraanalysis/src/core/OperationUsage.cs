using System;

namespace calnera.analysis.core
{
    /// <summary>
    /// Power-of-two values so usages combine; new members must use the next unused bit, 128.
    /// </summary>
    [Flags]
    public enum OperationUsage
    {
	    AllowMultiple = 1,
	    IsUserOperation = 2,
	    IsRequired = 4,
	    IsModifyingExtent = 8,
	    IsCategorySingleton = 16,
	    IsExperimentalOperation = 32,
	    IsDeprecated = 64,
	    /// <summary>The operation can run on the levels of a multi-resolution image.</summary>
	    HierarchicalImageProcessing = 128
    }
}
