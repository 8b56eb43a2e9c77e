/*
 * Carries one ContextChange value to handlers of a context-change event.
 */
using System;

namespace calnera.analysis.ui.preview
{
    public class ContextChangedEventArgs : System.EventArgs
    {
        public ContextChange Change;
    }
}
