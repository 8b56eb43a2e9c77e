/*
 * Records each warning and error reported through IErrorHandler on the batch item given to the
 * constructor, and answers every error with that error's own DefaultSolution, without asking
 * anyone.
 */
namespace calnera.analysisui.multiRunPanel
{
    using calnera.ImageAbstraction;

    internal class MultiRunErrorHandler : IErrorHandler
    {
        private readonly MultiRunnerBatchItem m_item;

        public MultiRunErrorHandler(MultiRunnerBatchItem item)
        {
            m_item = item;
        }

        void IErrorHandler.HandleWarning(string warning)
        {
            m_item.Warnings.Add(warning);
        }

        ErrorSolution IErrorHandler.HandleError(ErrorDescription error)
        {
            m_item.Errors.Add(error);
            return error.DefaultSolution;
        }
    }
}
