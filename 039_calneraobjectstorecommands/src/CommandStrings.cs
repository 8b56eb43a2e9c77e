/*
 * Collects the fixed, human-readable text for each object edit operation as a const string, so
 * every caller shares one spelling of a given label. Most operations come in pairs, one label for
 * a single object and one for several, such as AddAnchorPoint and AddAnchorPoints. The class holds
 * no state and no logic.
 */
using System.Linq;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly; being const, each
    /// value is fixed at compile time and copied into the code that uses it.
    /// </summary>
    static class CommandStrings
    {
        /// <summary>
        /// Singular and plural labels are separate constants, so the caller chooses the text by how
        /// many objects the operation touches.
        /// </summary>
        public const string AddAnchorPoint = "Add object anchor point";
        public const string AddAnchorPoints = "Add object anchor points";
        /// <summary>
        /// The "(s)" in the text lets one label serve for one tag or several, so this operation has
        /// no separate plural constant.
        /// </summary>
        public const string AddObjectTag = "Add object tag(s)";
        public const string SetObjectStyle = "Set object style";
        public const string RemoveObjectStyle = "Remove object style";
        public const string AddChildren = "Add children to an object";
        public const string AddObjectsToCompartment = "Add objects to a compartment";
        public const string ChangeBackgroundColor = "Change object background color";
        public const string ChangeForegroundColor = "Change object foreground color";
        public const string ChangeFrame = "Change object frame";
        public const string ChangePlane = "Change object plane";
        public const string ChangeProjection = "Change object projection";
        public const string ClosePolyline = "Close polyline object";
        public const string OpenPolyline = "Open polyline object";
        public const string CreateGroup = "Create group";
        public const string CreateMarker = "New marker object";
        public const string CreateLine3D = "New 3D polyline object";
        public const string CreateRegion = "New region object";
        public const string CreateObjects = "New objects";
        public const string CreatePolyline = "New polyline object";
        public const string CreateRectangle = "New rectangle object";
        public const string CreateText = "New text object";
        public const string CreateVolume = "New spherical segment";
        public const string CreateSurface = "New surface object";
        public const string CreateTrack = "New track object";
        public const string DeleteObject = "Delete object";
        public const string DeleteTrack = "Delete track";
        public const string DeleteSegment = "Delete Segment";
        public const string DeleteMarker = "Delete Marker";
        public const string DeleteObjects = "Delete objects";
        /// <summary>
        /// Same text as MoveObject, and MoveAnnotations matches MoveObjects, so the label text
        /// alone cannot tell these pairs apart.
        /// </summary>
        public const string MoveAnnotation = "Move object";
        public const string MoveAnnotations = "Move objects";
        public const string ChangeMarkerRadius = "Change marker object radius";
        public const string ChangeMarkerType = "Change marker object type";
        public const string ChangeText = "Change object text";
        public const string ChangeTags = "Change object tags";
        public const string ResizeAnnotation = "Resize object";
        public const string RenameObject = "Rename object";
        public const string RenameObjects = "Rename objects";
        public const string RenameTag = "Rename tag";
        public const string RemoveChildren = "Remove children from an object";
        public const string RemoveObjectTag = "Remove object tag(s)";
        public const string CreateEllipse = "New ellipse object";
        public const string ShowAnnotation = "Show object";
        public const string ShowAnnotations = "Show object";
        public const string HideAnnotation = "Hide object";
        public const string HideAnnotations = "Hide objects";
        public const string CreateSegment = "New segment";
        public const string CreateMultipleSegments = "New segments";
        /// <summary>
        /// The Edit labels name the kind of item edited, not a count, so each has only a singular
        /// form.
        /// </summary>
        public const string EditTrace = "Edit trace";
        public const string EditLine3D = "Edit polyline";
        public const string EditSegment = "Edit segment";
        public const string EditTrackSection = "Edit track section";
        public const string EditMarker = "Edit marker";
        /// <summary>
        /// Copy and Clone each keep their plural label ahead of the singular one.
        /// </summary>
        public const string CopyObjects = "Copy objects";
        public const string CopyObject = "Copy object";
        public const string CloneObjects = "Clone objects";
        public const string CloneObject = "Clone object";
        public const string MoveObject = "Move object";
        public const string MoveObjects = "Move objects";
        /// <summary>
        /// The text says "Update mesh" while the member is named ExchangeMesh, so a search for a
        /// shown label must use the text.
        /// </summary>
        public const string ExchangeMesh = "Update mesh";
        public const string UpdateSurface = "Update surface";
    }
}
