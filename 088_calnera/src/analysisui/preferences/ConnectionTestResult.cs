using calnera.analysis.core;
// using calnera.analysisui.app; (not in this code base; nothing of it is used here)
// using calnera.analysisui.tab; (not in this code base; nothing of it is used here)
using calnera.analysisui.viewpanel;
// using calnera.AnalysisCore.core; (not in this code base; nothing of it is used here)
// using calnera.AnalysisCore.Internal; (not in this code base; nothing of it is used here)
// using calnera.AnalysisCore.Support; (not in this code base; nothing of it is used here)
using calnera.browser;
using calnera.objectstore;
// using calnera.shared; (not in this code base; nothing of it is used here)
// using calnera.shared.aimodels; (not in this code base; nothing of it is used here)
using System.Windows.Forms;

namespace calnera.analysisui.preferences
{
    public enum ConnectionTestResult
    {
        None,
        Validating,   // Check is in progress
        Success,      // Success
        Failure,      // Failure
        /// <summary>
        /// AuthenticationError and NetworkError are failures as well. A check for Failure alone
        /// does not catch them.
        /// </summary>
        AuthenticationError, // Failure caused by authentication
        NetworkError,	// Failure caused by network issues.
    }
}
