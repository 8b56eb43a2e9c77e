namespace calnera.browser
{
    public abstract partial class UIContributionValidator
    {
        /// <summary>The kinds of data an action works on.</summary>
        [System.Flags]
        public enum DataTypeFlags
        {
            None = 0,
            /// <summary>An image set (scope) of a document.</summary>
            Scope = 1
        }

        /// <summary>The states the data must be in for an action.</summary>
        [System.Flags]
        public enum StateFlags
        {
            None = 0,
            /// <summary>The data is there (loaded and shown).</summary>
            DataAvailable = 1
        }
    }
}
