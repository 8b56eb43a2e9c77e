using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;

namespace calnera.browser.preferences
{
    /// <summary>
    /// Keeps all preferences in one XML settings file (by default under the user's application
    /// data). Each module's id is a top node; the file is written after every change.
    /// </summary>
    public partial class FilePreferencesService : IPreferencesService
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(FilePreferencesService));

        /// <summary>Id of the browser's own preferences.</summary>
        public const string BrowserPreferencesId = "calnera.browser";

        private readonly object m_sync = new object();
        private readonly string m_filePath;
        private readonly XDocument m_document;

        /// <summary>The settings file of the current user.</summary>
        public static string DefaultFilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "calnera", "preferences.xml");

        public FilePreferencesService(string filePath)
        {
            m_filePath = filePath;
            m_document = Load(filePath);
        }

        public string FilePath => m_filePath;

        private static XDocument Load(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    return XDocument.Load(filePath);
                }
                catch (Exception ex)
                {
                    // A damaged file gives empty preferences; it is replaced on the next change.
                    Log.Error("Could not read preferences from " + filePath, ex);
                }
            }
            return new XDocument(new XElement("preferences"));
        }

        public IPreferences getPreferences(string id)
        {
            return new Preferences(new Node(this, Child(m_document.Root, id)));
        }

        public IPreferencesNode getPreferencesRootNode(string id)
        {
            return getPreferences(id).getRootNode();
        }

        public IPreferences getBrowserPreferences()
        {
            return getPreferences(BrowserPreferencesId);
        }

        private XElement Child(XElement parent, string path)
        {
            lock (m_sync)
            {
                XElement current = parent;
                foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    XElement next = current.Elements("node").FirstOrDefault(e => (string)e.Attribute("name") == name);
                    if (next == null)
                    {
                        next = new XElement("node", new XAttribute("name", name));
                        current.Add(next);
                    }
                    current = next;
                }
                return current;
            }
        }

        private void Save()
        {
            string directory = Path.GetDirectoryName(m_filePath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            string temp = m_filePath + ".tmp";
            m_document.Save(temp);
            if (File.Exists(m_filePath))
                File.Delete(m_filePath);
            File.Move(temp, m_filePath);
        }

        // Nodes of one path share their listeners, so a change made through one node object is
        // heard by all that were handed out for it.
        private readonly Dictionary<XElement, EventHandler<PreferencesNodeChangedEventArgs>> m_listeners =
            new Dictionary<XElement, EventHandler<PreferencesNodeChangedEventArgs>>();

        private partial class Preferences : IPreferences
        {
            private readonly Node m_root;

            public Preferences(Node root)
            {
                m_root = root;
            }

            public IPreferencesNode getRootNode() => m_root;

            public IPreferencesNode getPreferencesNode(string path) => m_root.getPreferencesNode(path);
        }

        private partial class Node : IPreferencesNode
        {
            private readonly FilePreferencesService m_service;
            private readonly XElement m_element;

            public Node(FilePreferencesService service, XElement element)
            {
                m_service = service;
                m_element = element;
            }

            public event EventHandler<PreferencesNodeChangedEventArgs> Changed
            {
                add
                {
                    lock (m_service.m_sync)
                    {
                        m_service.m_listeners.TryGetValue(m_element, out var handlers);
                        m_service.m_listeners[m_element] = handlers + value;
                    }
                }
                remove
                {
                    lock (m_service.m_sync)
                    {
                        if (m_service.m_listeners.TryGetValue(m_element, out var handlers))
                            m_service.m_listeners[m_element] = handlers - value;
                    }
                }
            }

            private string Get(string key)
            {
                lock (m_service.m_sync)
                {
                    return (string)m_element.Elements("entry").FirstOrDefault(e => (string)e.Attribute("key") == key)?.Attribute("value");
                }
            }

            private void Set(string key, string value)
            {
                EventHandler<PreferencesNodeChangedEventArgs> handlers;
                lock (m_service.m_sync)
                {
                    XElement entry = m_element.Elements("entry").FirstOrDefault(e => (string)e.Attribute("key") == key);
                    if (value == null)
                    {
                        entry?.Remove();
                    }
                    else if (entry == null)
                    {
                        m_element.Add(new XElement("entry", new XAttribute("key", key), new XAttribute("value", value)));
                    }
                    else
                    {
                        entry.SetAttributeValue("value", value);
                    }
                    m_service.Save();
                    m_service.m_listeners.TryGetValue(m_element, out handlers);
                }
                handlers?.Invoke(this, new PreferencesNodeChangedEventArgs(key));
            }

            private T Get<T>(string key, T defaultValue, Func<string, T> parse)
            {
                string text = Get(key);
                if (text == null)
                    return defaultValue;
                try
                {
                    return parse(text);
                }
                catch (FormatException)
                {
                    return defaultValue;
                }
                catch (OverflowException)
                {
                    return defaultValue;
                }
            }

            private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

            public string getString(string key, string defaultValue) => Get(key) ?? defaultValue;
            public string getString(string key) => Get(key);
            public void setString(string key, string value) => Set(key, value);

            public bool getBoolean(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
            public void setBoolean(string key, bool value) => Set(key, value.ToString(Inv));

            public int getInt32(string key, int defaultValue) => Get(key, defaultValue, s => int.Parse(s, Inv));
            public void setInt32(string key, int value) => Set(key, value.ToString(Inv));

            public long getInt64(string key, long defaultValue) => Get(key, defaultValue, s => long.Parse(s, Inv));
            public void setInt64(string key, long value) => Set(key, value.ToString(Inv));

            public float getFloat(string key, float defaultValue) => Get(key, defaultValue, s => float.Parse(s, Inv));
            public void setFloat(string key, float value) => Set(key, value.ToString("R", Inv));

            public double getDouble(string key, double defaultValue) => Get(key, defaultValue, s => double.Parse(s, Inv));
            public void setDouble(string key, double value) => Set(key, value.ToString("R", Inv));

            public string[] getStringArray(string key, string[] defaultValue)
            {
                lock (m_service.m_sync)
                {
                    XElement entry = m_element.Elements("array").FirstOrDefault(e => (string)e.Attribute("key") == key);
                    return entry == null ? defaultValue : entry.Elements("item").Select(e => e.Value).ToArray();
                }
            }

            public void setStringArray(string key, string[] value)
            {
                EventHandler<PreferencesNodeChangedEventArgs> handlers;
                lock (m_service.m_sync)
                {
                    m_element.Elements("array").Where(e => (string)e.Attribute("key") == key).Remove();
                    if (value != null)
                        m_element.Add(new XElement("array", new XAttribute("key", key), value.Select(v => new XElement("item", v))));
                    m_service.Save();
                    m_service.m_listeners.TryGetValue(m_element, out handlers);
                }
                handlers?.Invoke(this, new PreferencesNodeChangedEventArgs(key));
            }

            public Rectangle getRectangle(string key, Rectangle defaultValue)
            {
                return Get(key, defaultValue, s =>
                {
                    string[] parts = s.Split(',');
                    if (parts.Length != 4)
                        throw new FormatException();
                    return new Rectangle(int.Parse(parts[0], Inv), int.Parse(parts[1], Inv), int.Parse(parts[2], Inv), int.Parse(parts[3], Inv));
                });
            }

            public void setRectangle(string key, Rectangle value)
            {
                Set(key, string.Join(",", new[] { value.X, value.Y, value.Width, value.Height }.Select(v => v.ToString(Inv))));
            }

            public string getDecryptedString(string key, string defaultValue)
            {
                string text = Get(key);
                return text == null ? defaultValue : Protection.DecryptString(text) ?? defaultValue;
            }

            public string getDecryptedString(string key) => getDecryptedString(key, null);

            public void setEncryptedString(string key, string value)
            {
                Set(key, Protection.EncryptString(value));
            }

            public void removeValue(string key) => Set(key, null);

            public IList<string> getAllKeys()
            {
                lock (m_service.m_sync)
                {
                    return m_element.Elements("entry").Select(e => (string)e.Attribute("key")).ToList();
                }
            }

            public IPreferencesNode getPreferencesNode(string path)
            {
                return new Node(m_service, m_service.Child(m_element, path));
            }

            public IPreferencesNode GetFirstChild(string name)
            {
                return GetChildren(name).FirstOrDefault() ?? AddChild(name);
            }

            public void RemoveChild(IPreferencesNode child)
            {
                if (!(child is Node node) || node.m_service != m_service)
                    throw new ArgumentException("Not a node of these preferences.", nameof(child));
                lock (m_service.m_sync)
                {
                    if (node.m_element.Parent != m_element)
                        throw new ArgumentException("Not a child of this node.", nameof(child));
                    node.m_element.Remove();
                    foreach (XElement removed in node.m_element.DescendantsAndSelf())
                        m_service.m_listeners.Remove(removed);
                    m_service.Save();
                }
            }
        }
    }
}
