namespace calnera.objectstoreui.wpf.dialogs
{
    /// <summary>
    /// The names the style actions and dialog give the tag modes of <see cref="ObjectStyleTagModel"/>:
    /// every object, the objects of an existing tag, or the selection under a new tag (whose preview
    /// goes by the selected object ids).
    /// </summary>
    internal static class TagMode
    {
        public const int Global = ObjectStyleTagModel.Mode_All;
        public const int Existing = ObjectStyleTagModel.Mode_Tag;
        public const int Selection = ObjectStyleTagModel.Mode_Selection;
        public const int Advanced = ObjectStyleTagModel.Mode_Selection;
    }

    /// <summary>
    /// The same modes as the style model names them when it titles a rule.
    /// </summary>
    internal static class TagAssignmentMode
    {
        public const int None = ObjectStyleTagModel.Mode_All;
        public const int ExistingTag = ObjectStyleTagModel.Mode_Tag;
        public const int NewTag = ObjectStyleTagModel.Mode_Selection;
    }
}
