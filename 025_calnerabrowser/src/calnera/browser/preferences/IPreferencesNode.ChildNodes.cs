using System.Collections.Generic;

namespace calnera.browser.preferences
{
    public partial interface IPreferencesNode
    {
        /// <summary>The child nodes of that name, in the order they were added.</summary>
        IEnumerable<IPreferencesNode> GetChildren(string name);

        /// <summary>Adds a new child node of that name beside those of the same name.</summary>
        IPreferencesNode AddChild(string name);

        /// <summary>Removes every child node with its values; the node's own values stay.</summary>
        void RemoveAllChildren();
    }
}
