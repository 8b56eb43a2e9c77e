/*
 * A pair of indices First and Last, where the pair (-1, -1) serves as the Invalid marker.
 */
namespace calnera.analysis.core
{
    public struct PipelineInsertRange
    {
        public static readonly PipelineInsertRange Invalid = new PipelineInsertRange(-1, -1);

        public readonly int First;
        public readonly int Last;

        public PipelineInsertRange(
            int first,
            int last
            )
        {
            this.First = first;
            this.Last = last;
        }

        /// <summary>
        /// Either index equal to -1 makes the range invalid; other negative values still count as
        /// valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (this.First == -1)
                    return false;
                if (this.Last == -1)
                    return false;
                return true;
            }
        }
    }
}
