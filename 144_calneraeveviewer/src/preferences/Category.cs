/*
 * Each category reads and writes typed values in one named child node under a fixed preferences
 * root. Every getter and setter takes its key from the calling member's name, so a property simply
 * calls the helper matching its type. Numeric values are clamped to a range both when read and
 * when written. Change notifications can be held back with a nesting counter; the resume that ends
 * the hold raises a single notification for all properties.
 */
using calnera.browser;
using calnera.browser.preferences;
using calnera.logging;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace calnera.eveviewer.preferences {
    internal abstract class Category : INotifyPropertyChanged {
        /// <summary>
        /// Set once in the constructor; every getter and setter reads and writes this node.
        /// </summary>
        private IPreferencesNode Node { get; set; }

        public Category(String name) {
            // The root id is fixed, so categories differ only by the child name passed in.
            var preferencesRootNode = Browser.PreferencesService.getPreferencesRootNode("calnera.vision4d.plugin.eveviewer");
            this.Node = preferencesRootNode.GetFirstChild(name);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each SuspendPropertyChanged call must be matched by one ResumePropertyChanged;
        /// notifications are held while this is above zero.
        /// </summary>
        private int m_suspendPropertyChanged;

        public void SuspendPropertyChanged() {
            Interlocked.Increment(ref this.m_suspendPropertyChanged);
        }

        public void ResumePropertyChanged() {
            // Only the resume that brings the count back to zero raises an event, and it passes a
            // null name, meaning all properties may have changed. For example, two suspends and
            // then two resumes raise one event, on the second resume.
            if (Interlocked.Decrement(ref this.m_suspendPropertyChanged) == 0 && this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }

        protected void NotifyPropertyChanged([CallerMemberName] String propertyName = null) {
            // Changes made while suspended are dropped, not queued; the event raised on resume
            // stands in for them.
            if (this.m_suspendPropertyChanged == 0 && this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The key defaults to the caller's name, so GetBool(true) inside UseIntensityForMip reads
        /// the key "UseIntensityForMip".
        /// </summary>
        protected Boolean GetBool(Boolean defaultValue, [CallerMemberName] String key = null) {
            return Node.getBoolean(key, defaultValue);
        }

        protected void SetBool(Boolean value, [CallerMemberName] String key = null) {
            Node.setBoolean(key, value);
        }

        protected Int64 GetInt64(Int64 defaultValue, Int64 minValue, Int64 maxValue, [CallerMemberName] String key = null) {
            Int64 value = Node.getInt64(key, defaultValue);
            // Clamps on read as well, so an out-of-range stored value still comes back in range:
            // stored 500 with range 0..100 returns 100.
            return Math.Max(Math.Min(value, maxValue), minValue);
        }

        protected void SetInt64(Int64 value, Int64 minValue, Int64 maxValue, [CallerMemberName] String key = null) {
            // Clamps before writing, so the stored value lies within the range given on this call.
            Int64 adjusted = Math.Max(Math.Min(value, maxValue), minValue);
            Node.setInt64(key, adjusted);
        }

        protected Int32 GetInt32(Int32 defaultValue, Int32 minValue, Int32 maxValue, [CallerMemberName] String key = null) {
            Int32 value = Node.getInt32(key, defaultValue);
            return Math.Max(Math.Min(value, maxValue), minValue);
        }

        protected void SetInt32(int value, int minValue, int maxValue, [CallerMemberName] String key = null) {
            int adjusted = Math.Max(Math.Min(value, maxValue), minValue);
            Node.setInt32(key, adjusted);
        }

        protected Double GetDouble(Double defaultValue, Double minValue, Double maxValue, [CallerMemberName] String key = null) {
            Double value = Node.getDouble(key, defaultValue);
            return Math.Max(Math.Min(value, maxValue), minValue);
        }

        protected void SetDouble(Double value, Double minValue, Double maxValue, [CallerMemberName] String key = null) {
            Double adjusted = Math.Max(Math.Min(value, maxValue), minValue);
            Node.setDouble(key, adjusted);
        }

        protected Single GetFloat(Single defaultValue, Single minValue, Single maxValue, [CallerMemberName] String key = null) {
            Single value = Node.getFloat(key, defaultValue);
            return Math.Max(Math.Min(value, maxValue), minValue);
        }

        protected void SetFloat(Single value, Single minValue, Single maxValue, [CallerMemberName] String key = null) {
            Single adjusted = Math.Max(Math.Min(value, maxValue), minValue);
            this.Node.setFloat(key, adjusted);
        }

        /// <summary>
        /// Unless the caller passes one, the default handed to the node is null.
        /// </summary>
        protected String GetString(String defaultValue = null, [CallerMemberName] String key = null) {
            return Node.getString(key, defaultValue);
        }

        protected void SetString(String value, [CallerMemberName] String key = null) {
            Node.setString(key, value);
        }
    }


    class DataPreferences : Category {
        /// <summary>
        /// Shared instance, created with the type. The public constructor can still make others,
        /// and they use the same node.
        /// </summary>
        public static DataPreferences Current { get; } = new DataPreferences();

        public DataPreferences() : base("data-settings") { }

        public bool UseIntensityForMip
        {
            // Reads true until a value has been stored.
            get { return this.GetBool(true); }
            set
            {
                // Stores before notifying, so listeners that read the property get the new value.
                this.SetBool(value);
                this.NotifyPropertyChanged();
            }
        }
    }
}
