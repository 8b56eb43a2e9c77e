namespace calnera.browser.actions
{
    /// <summary>
    /// A request to show a stored object in a viewer (the objects table's "Jump to Object"): it
    /// runs the jump action of the objects plug-in with this request as its user data.
    /// </summary>
    public class JumpToObject
    {
        /// <summary>The id of the action that performs the jump.</summary>
        public const string ActionId = "objectstoreui.actions.JumpToObject";

        public long ObjectId { get; set; }

        /// <summary>Whether the object becomes the view's selection.</summary>
        public bool SelectObject { get; set; }

        /// <summary>Whether the plane moves to the object's centre even when the current plane lies within it.</summary>
        public bool ForceCenterPlane { get; set; }

        public bool AutoZoom { get; set; } = true;

        public bool CenterInView { get; set; } = true;

        /// <summary>Runs the jump in the viewer and logs it with the source it was started from; false when it did not run.</summary>
        public static bool Run(ViewerContext viewerContext, JumpToObject jump, string source)
        {
            return calnera.BrowserUI.ActionManager.runActionWithLogging(ActionId, viewerContext, jump, source);
        }

        public static bool Run(ViewerContext viewerContext, long objectId, bool selectObject, string source)
        {
            return Run(viewerContext, new JumpToObject { ObjectId = objectId, SelectObject = selectObject }, source);
        }
    }
}
