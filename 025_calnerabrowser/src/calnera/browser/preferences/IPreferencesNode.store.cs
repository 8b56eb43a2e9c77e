using System.Collections.Generic;

namespace calnera.browser.preferences
{
    public partial interface IPreferencesNode
    {
        /// <summary>Removes every child node with its values; the node's own values stay.</summary>
        void RemoveAllChildren();
    }
}
