using System;
using Zenlelio.PA.App.UI.ViewModels.Properties;

namespace Zenlelio.PA.App.UI.ViewModels.Properties
{
    /// <summary>
    /// Specify how the item or its content is used.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// No action taken on collection/lambda expression
        /// </summary>
        None = 0,

        /// <summary>
        /// The collection content is being read
        /// </summary>
        Read = 1,

        /// <summary>
        /// Collection content modification
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// Modification of the content or the collection itself
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }
}
