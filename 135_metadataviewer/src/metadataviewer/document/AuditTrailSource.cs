/*
 * Feeds the audit trail view lazily. For a non-null document, CreateViewModel wraps an
 * AuditTrailSource in a VirtualList, so an entry becomes a view item only when CreateObject is
 * asked for its index. The entry ids are fetched once in the constructor, so Count and the indexes
 * stay fixed for the source's lifetime. The export command hands the same document to
 * AuditTrailExport.Export.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using imagecore.interop;
using metadataviewer.dialogs;
using Vision.Wpf.Controls;

namespace metadataviewer.document
{
    internal class AuditTrailSource : IVirtualListSource<AuditTrailViewItem>
    {
        private readonly Document m_document;
        private readonly AuditTrailEntryHandler m_handler;
        private readonly List<long> m_ids;

        /// <summary>
        /// A null document gets no handler and an empty id list, so Count is zero. CreateViewModel
        /// does not pass null here.
        /// </summary>
        private AuditTrailSource(Document document)
        {
            m_document = document;
            if (document == null)
            {
                m_handler = null;
                m_ids = new List<long>();
                return;
            }

            m_handler = new AuditTrailEntryHandler((document.ImageContainer as SisImageContainer).ImageStack);
            m_ids = m_handler.getEntryIds();
        }

        public static AuditTrailViewModel CreateViewModel(Document document)
        {
            var model = new AuditTrailViewModel();
            // Without a document the model gets an empty plain list and neither a title nor an
            // export command.
            if (document == null)
            {
                model.Items = new List<AuditTrailViewItem>();
            }
            else
            {
                var source = new AuditTrailSource(document);

                model.Title = "Audit Trail - " + document.getFileName();
                model.Items = new VirtualList<AuditTrailViewItem>(source);
                model.ExportCommand = new RelayCommand(source.OnExportAuditTrail_Execute);
            }

            return model;
        }

        #region IVirtualListSource

        int IVirtualListSource<AuditTrailViewItem>.Count => m_ids.Count;

        AuditTrailViewItem IVirtualListSource<AuditTrailViewItem>.CreateObject(int index)
        {
            // index is a position in m_ids, not an entry id. An empty operation shows as
            // "unknown", and the time uses the current culture, unlike the export's RFC 1123 form.
            AuditTrailEntry entry = m_handler.getEntryById(m_ids[index]);
            var viewItem = new AuditTrailViewItem
            {
                Title = string.IsNullOrEmpty(entry.Operation) ? "unknown" : entry.Operation,
                Timestamp = entry.Time.ToString(),
                User = entry.User,
            };

            viewItem.Properties.AddRange(entry.Properties.Select(x => new AuditTrailProperty() { Name = x.Key, Value = x.Value }));
            viewItem.ChangedProperties.AddRange(entry.ChangedValues.Select(x => new AuditTrailCangedProperty() { Name = x.Name, NewValue = x.NewValue, OldValue = x.OldValue }));
            return viewItem;
        }

        #endregion IVirtualListSource

        private void OnExportAuditTrail_Execute(object commandParameter)
        {
            AuditTrailExport.Export(m_document);
        }
    }
}
