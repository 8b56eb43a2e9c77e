using System;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.browser.preferences
{
    /// <summary>
    /// The preferences of one module, kept under its id.
    /// </summary>
    public partial interface IPreferences
    {
        IPreferencesNode getRootNode();

        /// <summary>The node at the given path ("a/b") below the root node; created when absent.</summary>
        IPreferencesNode getPreferencesNode(string path);
    }

    /// <summary>
    /// A node of stored values. A get returns the default when the key is absent or its stored
    /// text does not parse; a set stores at once and raises <see cref="Changed"/>.
    /// </summary>
    public partial interface IPreferencesNode
    {
        event EventHandler<PreferencesNodeChangedEventArgs> Changed;

        string getString(string key, string defaultValue);

        /// <summary>The stored text of the key, or null when absent.</summary>
        string getString(string key);
        void setString(string key, string value);

        bool getBoolean(string key, bool defaultValue);
        void setBoolean(string key, bool value);

        int getInt32(string key, int defaultValue);
        void setInt32(string key, int value);

        long getInt64(string key, long defaultValue);
        void setInt64(string key, long value);

        float getFloat(string key, float defaultValue);
        void setFloat(string key, float value);

        double getDouble(string key, double defaultValue);
        void setDouble(string key, double value);

        string[] getStringArray(string key, string[] defaultValue);
        void setStringArray(string key, string[] value);

        Rectangle getRectangle(string key, Rectangle defaultValue);
        void setRectangle(string key, Rectangle value);

        /// <summary>Reads a value stored by <see cref="setEncryptedString"/>.</summary>
        string getDecryptedString(string key, string defaultValue);

        /// <summary>Reads a value stored by <see cref="setEncryptedString"/>; null when absent.</summary>
        string getDecryptedString(string key);

        /// <summary>Stores the value encrypted for the current user.</summary>
        void setEncryptedString(string key, string value);

        void removeValue(string key);

        IList<string> getAllKeys();

        /// <summary>The child node at the given path ("a/b"); created when absent.</summary>
        IPreferencesNode getPreferencesNode(string path);

        /// <summary>The first child node of the given name; added when there is none.</summary>
        IPreferencesNode GetFirstChild(string name);

        /// <summary>Removes a child node of this node with all its values and children.</summary>
        void RemoveChild(IPreferencesNode child);
    }

    public class PreferencesNodeChangedEventArgs : EventArgs
    {
        public PreferencesNodeChangedEventArgs(string key)
        {
            Key = key;
        }

        /// <summary>The key whose value was set or removed.</summary>
        public string Key { get; }
    }

    public interface IPreferencesService
    {
        /// <summary>The preferences of the module with the given id.</summary>
        IPreferences getPreferences(string id);

        /// <summary>The root node of the module with the given id.</summary>
        IPreferencesNode getPreferencesRootNode(string id);

        /// <summary>The preferences of the browser itself.</summary>
        IPreferences getBrowserPreferences();
    }
}
