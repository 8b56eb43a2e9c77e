/*
 * Step numbers 0 to 8 follow the order in which IProcessor declares its lifecycle methods.
 * RunBlock stands for ProcessBlock, and these values are the step argument of RequiredWorkAmount.
 */
namespace calnera.analysis.imageProcessing.processing
{
    public static class ProcessorSteps
    {
        public const int Init = 0;
        public const int Prepare = 1;
        public const int PrepareFrame = 2;
        public const int PrepareBlocks = 3;
        public const int RunBlock = 4;
        public const int FinishBlocks = 5;
        public const int FinishFrame = 6;
        public const int Finish = 7;
        public const int Release = 8;
    }
}
