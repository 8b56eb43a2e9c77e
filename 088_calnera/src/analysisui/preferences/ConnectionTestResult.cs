using calnera.analysis.core;
using calnera.analysisui.app;
using calnera.analysisui.tab;
using calnera.analysisui.viewpanel;
using calnera.AnalysisCore.core;
using calnera.AnalysisCore.Internal;
using calnera.AnalysisCore.Support;
using calnera.browser;
using calnera.objectstore;
using calnera.shared;
using calnera.shared.aimodels;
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
