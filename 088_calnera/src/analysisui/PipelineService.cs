/*
 * Stores at most one IExperimentAdapter per document, under UserDataKey in the document's user
 * data. The setter raises AnalysisChanged on every change it makes, and AnalysisStatusbarLabel
 * reacts to that event by reading the adapter back through GetExperimentAdapter.
 */
using calnera.analysis.ui;
using calnera.browser;

namespace calnera.analysisui
{
    public static class PipelineService
    {
        #region public fields

        public static readonly string UserDataKey = "analysis.ui.experiment";

        #endregion

        #region static public methods

        public static IExperimentAdapter GetExperimentAdapter(Document document)
        {
            if (document == null)
            {
                return null;
            }

            // UserDataGetData returns null if data doesn't exist
            object userData;
            document.UserData.GetData(UserDataKey, out userData);

            // A stored value that is not an IExperimentAdapter also yields null.
            return userData as IExperimentAdapter;
        }

        /// <summary>
        /// Sets the experiment adapter of the document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="experimentAdapter"></param>
        /// <returns>true, if data changed</returns>
        public static bool SetExperimentAdapter(calnera.browser.Document document, IExperimentAdapter experimentAdapter)
        {
            if (document == null)
            {
                return false;
            }

            // removes pipeline ('null') from document
            object userData = null;
            // Passing null removes a stored adapter. Passing a non-null adapter while one is
            // already stored returns false and keeps the old one.
            if (document.UserData.GetData(UserDataKey, out userData))
            {
                if (experimentAdapter == null)
                {
                    document.UserData.RemoveData(UserDataKey);
                    document.RaiseAnalysisChanged();
                    return true;
                }
            }

            // An adapter is stored only when none is present. Each change raises AnalysisChanged;
            // when nothing changes, no event is raised.
            if (userData == null && experimentAdapter != null)
            {
                document.UserData.SetData(UserDataKey, experimentAdapter);
                document.RaiseAnalysisChanged();
                return true;
            }

            return false;
        }

        #endregion
    }
}
