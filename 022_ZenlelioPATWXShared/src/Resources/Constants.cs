/*
 * Shared constants: a temp folder name, a property name, a fixed data directory and an upload
 * timeout.
 */
namespace Zenlelio.PA.TWX.Shared.Resources
{
    public class Constants
    {
        public const string TempDirFolder = "ZenlelioLogs";

        public class PropertyTokens
        {
            public const string ThingIdentifierProperty = "ThingIdentifier";
        }

        public const string BasePredictiveServiceProgramDataDirectory = @"C:\ProgramData\Zenlelio\Predictive Service Agent";
        /// <summary>
        /// In milliseconds: 1800 s × 1000 = 1,800,000 ms, which is 30 minutes.
        /// </summary>
        public const int FileUploadTimeout = 1800 * 1000;
    }
}
