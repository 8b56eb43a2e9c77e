namespace Zenlelio.PA.App.UI.ViewModels.Properties
{
    /// <summary>
    /// Specifies condition types.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// The numeric values are fixed explicitly.
        /// </summary>
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }
}
