using calnera.browser;

namespace calnera.objecttrackeditor.dialog {
    /// <summary>
    /// Receives object and document change notifications.
    /// </summary>
    internal interface IObjectEventReceiver {
        /// <summary>
        /// Called with the view model that raised the document change.
        /// </summary>
        void OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args);

        void OnObjectChanged(object sender, ObjectEventArgs eventArgs);

        /// <summary>
        /// Carries the selection change without a sender.
        /// </summary>
        void OnObjectSelected(SelectionEventArgs eventArgs);
    }
}
