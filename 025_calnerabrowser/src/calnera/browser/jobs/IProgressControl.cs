namespace calnera.browser
{
    /// <summary>
    /// A control that shows a percentage of work done; UIProgressProvider drives it.
    /// </summary>
    public interface IProgressControl
    {
        int PercentComplete { get; set; }

        bool IsDisposed { get; }

        void Hide();

        void Clear();
    }

    /// <summary>
    /// A control that shows the name of the running task.
    /// </summary>
    public interface ITextControl
    {
        string Text { get; set; }
    }
}
