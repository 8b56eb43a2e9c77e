namespace importhandler
{
    /// <summary>What the import target editor shows: a new file, an image set of a file, or channels of an image set.</summary>
    public enum TargetFileScopeEditorMode
    {
        Uninitialized,
        FileMode,
        ScopeMode,
        ChannelMode
    }
}
