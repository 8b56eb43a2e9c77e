/*
 * Collects errors and warnings raised while settings are serialized, grouped by the component
 * being processed, and carries the format version in use. CurrentComponent must be set before
 * reporting, because each message is filed under that key. The ISettingsErrorHandler view flattens
 * all groups into one list. The static constants name known format versions, with Latest as the
 * newest. SettingsErrorHandler is a simpler handler that keeps flat lists without grouping.
 */
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.core
{
    public class SerializationContext : ISettingsErrorHandler
    {
        private readonly IErrorHandler m_errorHandler;
        private Version m_version;
        private readonly Dictionary<string, List<string>> m_errors = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, List<string>> m_warnings = new Dictionary<string, List<string>>();
        private string? m_currentComponent;

        /// <summary>
        /// Version(0, 0) marks an undefined version; System.Version treats missing parts as lower,
        /// so 2.11 sorts before 2.11.1 and before 2.11.0.
        /// </summary>
        public static readonly Version Version_Undefined = new Version(0, 0);
        public static readonly Version Version2_10 = new Version(2, 10); // CalneraVision 2.10.0
        public static readonly Version Version2_11 = new Version(2, 11); // CalneraVision 2.11.0
        public static readonly Version Version2_11_1 = new Version(2, 11, 1); // CalneraVision 2.11.1
        public static readonly Version Version2_12_5 = new Version(2, 12, 5); // CalneraVision 2.12.5
        public static readonly Version Version3_0 = new Version(3, 0); // ViMiA 3.0
        public static readonly Version Version3_1 = new Version(3, 1); // ViMiA 3.1
        public static readonly Version Version3_2 = new Version(3, 2); // ViMiA 3.2
        public static readonly Version Version3_4 = new Version(3, 4); // ViMiA 3.4
        public static readonly Version Version3_5 = new Version(3, 5); // ViMiA 3.5
        public static readonly Version Version3_6 = new Version(3, 6); // ViMiA 3.6
        public static readonly Version Version4_0 = new Version(4, 0); // ViMiA 4.0
        public static readonly Version Version4_2 = new Version(4, 2); // ViMiA 4.2
        public static readonly Version Version4_3 = new Version(4, 3); // ViMiA 4.3
        public static readonly Version Version4_4 = new Version(4, 4); // ViMiA 4.4
        public static readonly Version Version4_5 = new Version(4, 5); // ViMiA 4.5
        public static readonly Version Version4_6 = new Version(4, 6); // ViMiA 4.6
        /// <summary>
        /// Latest is an alias, not a computed maximum, so it must be moved along whenever a newer
        /// constant is added.
        /// </summary>
        public static readonly Version Latest = Version4_6;

        public SerializationContext(Version version, IErrorHandler errorHandler)
        {
            if (version == null)
                throw new ArgumentNullException("version");
            if (errorHandler == null)
                throw new ArgumentNullException("errorHandler");

            m_version = version!;
            m_errorHandler = errorHandler;
        }

        public IErrorHandler ErrorHandler { get { return m_errorHandler; } }

        public Version Version
        {
            get { return m_version; }
            // The setter does not repeat the constructor's null check.
            set
            {
                m_version = value;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers can read or change the grouped messages
        /// directly.
        /// </summary>
        public Dictionary<string, List<string>> Errors
        {
            get { return m_errors; }
        }

        public Dictionary<string, List<string>> Warnings
        {
            get { return m_warnings; }
        }

        public string? CurrentComponent
        {
            get { return m_currentComponent; }
            set { m_currentComponent = value; }
        }

        IReadOnlyCollection<string> ISettingsErrorHandler.Errors
        {
            get
            {
                // Builds a new flat list on each access, and the per-component grouping is lost in
                // this view.
                return m_errors.Values.SelectMany(x => x).ToList();
            }
        }

        IReadOnlyCollection<string> ISettingsErrorHandler.Warnings { 
            get
            {
                return m_warnings.Values.SelectMany(x => x).ToList();
            }
        }

        public void Error(string message)
        {
            InternalAdd(m_errors, message);
        }

        public void Error(string format, params object[] args)
        {
            // string.Format throws FormatException when the format and the arguments do not match.
            InternalAdd(m_errors, string.Format(format, args));
        }

        public void Warning(string message)
        {
            InternalAdd(m_warnings, message);
        }

        public void Warning(string format, params object[] args)
        {
            InternalAdd(m_warnings, string.Format(format, args));
        }

        private void InternalAdd(Dictionary<string, List<string>> container, string message)
        {
            // Messages reported while no component is set, and empty messages, are silently
            // discarded.
            if (string.IsNullOrEmpty(m_currentComponent) || string.IsNullOrEmpty(message))
                return;
            if (!container.TryGetValue(m_currentComponent!, out var messages))
            {
                messages = new List<string>();
                // The first message for a component creates its list, and a later message for the
                // same component appends to that list.
                container[m_currentComponent!] = messages;
            }
            messages.Add(message);
        }
    }

    public class SettingsErrorHandler : ISettingsErrorHandler
    {
        /// <summary>
        /// Returns the underlying lists as read-only views without copying, so messages added later
        /// appear in a collection retrieved earlier.
        /// </summary>
        public IReadOnlyCollection<string> Errors { get { return m_errors; } }

        public IReadOnlyCollection<string> Warnings { get { return m_warnings; } }

        private List<string> m_errors = new List<string>();
        private List<string> m_warnings = new List<string>();

        public void Error(string message)
        {
            m_errors.Add(message);
        }

        public void Warning(string warning)
        {
            m_warnings.Add(warning);
        }
    }
}
