/*
 * Plain data shapes for the audit trail view: a view model with a title, a list of items and an
 * export command, where each item carries its own list of plain properties and its own list of
 * changed properties with old and new values.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Input;

namespace metadataviewer.dialogs
{
    internal class AuditTrailProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }


    internal class AuditTrailCangedProperty
    {
        public string Name { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }

    internal class AuditTrailViewItem
    { 
        public string Title { get; set; }
        public string Timestamp { get; set; }
        public string User { get; set; }

        /// <summary>
        /// True once at least one changed property is listed; the list is created together with the
        /// item, so this getter never meets a null list.
        /// </summary>
        public bool HasChangedProperties
        {
            get { return ChangedProperties.Count > 0; }
        }

        public List<AuditTrailProperty> Properties { get; } = new List<AuditTrailProperty>();

        public List<AuditTrailCangedProperty> ChangedProperties { get; } = new List<AuditTrailCangedProperty>();
    }

    internal class AuditTrailViewModel
    {
        public string Title { get; set; } = "Audit Trail";
        public IList<AuditTrailViewItem> Items { get; set; }

        public ICommand ExportCommand { get; set; }
    }
}
