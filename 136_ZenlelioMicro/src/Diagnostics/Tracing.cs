using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>How much a timing is worth logging.</summary>
    public enum TimingSeverity
    {
        Spam,
        Normal,
        Important,
    }

    /// <summary>
    /// Settings of the program read from the application configuration (appSettings) and the
    /// environment (the key with dots turned into underscores); a missing or unreadable value gives the default.
    /// </summary>
    public static class RuntimeConfiguration
    {
        public static T GetValue<T>(string key, T defaultValue)
        {
            string text = Environment.GetEnvironmentVariable(key.Replace('.', '_'));
            if (text == null)
            {
                try
                {
                    text = ConfigurationManager.AppSettings[key];
                }
                catch (ConfigurationErrorsException)
                {
                    text = null;
                }
            }

            return text == null ? defaultValue : XStorage.FromString(text, defaultValue);
        }
    }

    /// <summary>Which sections of the imaging code write their timings to the log.</summary>
    public static class TraceSettings
    {
        public static bool LoadPixelData { get; set; } = RuntimeConfiguration.GetValue("Trace.LoadPixelData", false);

        public static bool GetSubset { get; set; } = RuntimeConfiguration.GetValue("Trace.GetSubset", false);

        public static bool CopyPixels { get; set; } = RuntimeConfiguration.GetValue("Trace.CopyPixels", false);

        public static bool GraphicElementRendering { get; set; } = RuntimeConfiguration.GetValue("Trace.GraphicElementRendering", false);
    }

    /// <summary>
    /// Keeps weak references to the objects registered with it, so that diagnostics can list the
    /// ones still alive (for example the open images).
    /// </summary>
    public sealed class ObjectObserver
    {
        private readonly List<Entry> entries = new List<Entry>();

        public static ObjectObserver Instance { get; } = new ObjectObserver();

        /// <summary>True when images register themselves when they are created.</summary>
        public bool TrackImages { get; set; }

        public void Register(object instance)
        {
            lock (entries)
            {
                entries.RemoveAll(e => !e.Reference.IsAlive);
                entries.Add(new Entry(new WeakReference(instance), DateTime.Now));
            }
        }

        /// <summary>The entries whose objects are still alive.</summary>
        public IList<Entry> TakeSnapshot()
        {
            lock (entries)
            {
                return entries.Where(e => e.Reference.IsAlive).ToList();
            }
        }

        /// <summary>An observed object and when it was registered.</summary>
        public sealed class Entry
        {
            public Entry(WeakReference reference, DateTime registered)
            {
                Reference = reference;
                Registered = registered;
            }

            public WeakReference Reference { get; }

            public DateTime Registered { get; }
        }
    }

    /// <summary>Registers documents with the <see cref="ObjectObserver"/>.</summary>
    public static class DocumentObjectObserverHelper
    {
        public static void Register(object document)
        {
            ObjectObserver.Instance.Register(document);
        }
    }

    public sealed partial class TimingSection
    {
        public TimingSection(object owner, int id, string section)
            : this(owner, id, section, string.Empty)
        {
        }

        public TimingSection(object owner, TimingSeverity severity, string section)
            : this(owner, (int)severity, section, severity.ToString())
        {
        }

        /// <summary>Stops the measurement and logs it with the given text as the section.</summary>
        public void Stop(string text)
        {
            this.stoppedText = text;
            Dispose();
        }
    }
}
