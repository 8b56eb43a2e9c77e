using System;

namespace calnera.browser
{
    public partial class Document
    {
        /// <summary>The analysis attached to the document (its user data) was set or removed.</summary>
        public event EventHandler<AnalysisChangedEventArgs> AnalysisChanged;

        public void RaiseAnalysisChanged()
        {
            AnalysisChanged?.Invoke(this, new AnalysisChangedEventArgs());
        }
    }

    public class AnalysisChangedEventArgs : EventArgs
    {
    }
}
