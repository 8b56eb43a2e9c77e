namespace calnera.browser.preferences
{
    /// <summary>
    /// Saved state of a part (such as a viewer) kept in a preferences node.
    /// </summary>
    public interface IMemento
    {
        IPreferencesNode RootNode { get; }
    }

    /// <summary>
    /// A part that writes its state into a memento and takes it back from one.
    /// </summary>
    public interface IMementoAware
    {
        void SaveState(IMemento memento);

        void RestoreState(IMemento memento);
    }
}
