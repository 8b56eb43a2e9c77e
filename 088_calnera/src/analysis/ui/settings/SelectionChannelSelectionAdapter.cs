/*
 * Lists the channels of the image that a document and scope select, merged with the channel
 * indices that the current selection operation references. SetOperation moves the subscriptions to
 * the new experiment and operation, then takes the document and scope from the experiment.
 * SetDocumentAndScope moves the document subscriptions and refills the control. A refill is
 * triggered by a source scope change, a channel structure change, a channel rename, or an
 * operation change that references a channel not yet listed. Items whose index lies outside the
 * image's channel count are marked Invalid.
 */
using calnera.analysis.core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using br = calnera.browser;
using co = calnera.analysis.core;
using im = calnera.ImageAbstraction;

namespace calnera.analysis.ui.settings
{
    public class SelectionChannelSelectionAdapter
         : ChannelSelectionAdapter
    {
        private string m_scopeId;
        private br.Document m_document;
        protected Experiment m_experiment;
        protected calnera.analysis.impl.SelectionOperation m_operation;

        public SelectionChannelSelectionAdapter(ChannelSelectionControl control)
            : base(control)
        {
        }

        public void SetOperation(Experiment experiment, calnera.analysis.impl.SelectionOperation operation)
        {
            // Handlers are detached from the old objects first, so they no longer call into this
            // adapter after it is switched.
            if (m_experiment != null)
                m_experiment.SourceScopeChanged -= OnExperimentChanged;

            if (m_operation != null)
                m_operation.PropertyChanged -= OnOperationChanged;

            m_experiment = experiment;
            m_operation = operation;

            if (m_experiment != null)
                m_experiment.SourceScopeChanged += OnExperimentChanged;

            if (m_operation != null) { m_operation.PropertyChanged += OnOperationChanged; }

            // Calling the handler directly applies the experiment's document and scope at once; a
            // null experiment clears both.
            OnExperimentChanged(m_experiment, EventArgs.Empty);
        }

        public void SetDocumentAndScope(br.Document document, string scopeId)
        {
            // The same document and scope return early without a refill.
            if (m_document == document && m_scopeId == scopeId)
                return;

            // Subscriptions move only when the document reference changes; a scope change alone
            // keeps them.
            if (m_document != document)
            {
                if (m_document != null)
                {
                    m_document.StructureChanged -= OnDocumentStructureChanged;
                    m_document.ChannelNameChanged -= OnChannelNameChanged;
                }

                m_document = document;

                if (m_document != null)
                {
                    m_document.StructureChanged += OnDocumentStructureChanged;
                    m_document.ChannelNameChanged += OnChannelNameChanged;
                }
            }

            m_scopeId = scopeId;

            UpdateModel();
        }

        internal override IEnumerable<ChannelItem> GetAllItems()
        {
            // A missing document or image gives an empty list.
            im.IImage5D image = m_document?.ImageContainer.GetImage(m_scopeId);
            if (image == null)
                return Enumerable.Empty<ChannelItem>();

            IEnumerable<int> availableChannels = Enumerable.Range(0, image.Bounds.SizeC);

            int[] channels = m_operation?.Channels;
            // For example, an image with 3 channels and operation Channels {1, 4} gives {0, 1, 2,
            // 4}, because Union removes the duplicate 1; item 4 is then marked Invalid.
            int[] allChannels =
                channels != null && channels.Any() ?
                availableChannels.Union(channels).OrderBy(ch => ch).ToArray() :
                availableChannels.ToArray();

            // resolve channel names by applying the complete channel definition of the operation outputs
            return  // set 'invalid' flag for channel items that are not in the image bounds
                ChannelIdentifierBuilder.FromImageSet(m_operation?.GetPrimaryOutputPort(),
                image, allChannels).Select(chId => new ChannelItem(chId) { Invalid = !availableChannels.Contains(chId.ChannelIndex) });
        }

        internal override im.ChannelSettings GetChannelSettings(co.ChannelIdentifier channel)
        {
            try
            {
                // A null document gives null; a missing image throws here, is caught, and also
                // gives null.
                return m_document?.ImageContainer.GetImage(m_scopeId).GetChannelSettings(channel.ChannelIndex);
            }
            catch
            {
                return null;
            }
        }

        private void OnExperimentChanged(object sender, EventArgs e)
        {
            if (m_experiment == null)
            {
                SetDocumentAndScope(null, null);
                return;
            }

            SetDocumentAndScope(m_experiment.SourceDocument, m_experiment.SourceScopeId);
        }

        private void OnOperationChanged(object sender, PropertyChangedEventArgs e)
        {
            // A refill happens only when the operation references an index the control does not
            // show, for example 5 when the control lists 0 to 2; removing a channel from the
            // operation does not refill.
            var allChannels = m_channelSelectionControl.GetAllChannels().Select(ch => ch.Channel.ChannelIndex).ToArray();
            if (m_operation?.Channels?.Any(ch => !allChannels.Contains(ch)) ?? false)
                UpdateModel();
        }

        private void OnDocumentStructureChanged(object sender, br.DocumentStructureChangedEventArgs args)
        {
            // Structure changes that do not involve channels are ignored.
            if (args.IsChannelChange)
                UpdateModel();
        }

        private void OnChannelNameChanged(object sender, br.ChannelNameEventArgs args)
        {
            // Every rename refills the whole list, so the names are rebuilt.
            UpdateModel();
        }
    }
}
