/*
 * Specializes the edit session for neuron and trace edit supports and keeps a
 * TraceLocationProvider built from the session. The provider is replaced on Open and again after
 * each successful save, when the support cache has just been cleared.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using calnera.objectstore.edit.intern;
using calnera.objectstore.edit.trace;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace calnera.objectstore.edit
{
    public class TraceEditSession : ObjectEditSession
    {
        public TraceEditSession(string sessionName) : base(sessionName) {
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is the same.
        /// </summary>
        TraceLocationProvider m_locationProvider;
        public TraceLocationProvider LocationProvider {
            get => m_locationProvider;
            private set {
                m_locationProvider = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The base Open runs first, so the provider is built after Document, Scope and the other
        /// properties are set.
        /// </summary>
        public override void Open(Document document, DocumentStorageType storageType, IImage5D image, string[] tags = null) {
            base.Open(document, storageType, image, tags);
            LocationProvider = new TraceLocationProvider(this);
        }

        public NeuronEditSupport GetNeuronEditSupport(long id) {
            return GetObjectEditSupport<NeuronEditSupport>(id);
        }

        public IEnumerable<NeuronEditSupport> GetLoadedNeuronEditSupports() {
            return GetLoadedObjectEditSupports<NeuronEditSupport>();
        }

        public TraceEditSupport GetTraceEditSupport(long id) {
            return GetObjectEditSupport<TraceEditSupport>(id);
        }

        public IEnumerable<TraceEditSupport> GetLoadedTraceEditSupports() {
            return GetLoadedObjectEditSupports<TraceEditSupport>();
        }

        protected override void OnChangesSaved() {
            LocationProvider = new TraceLocationProvider(this);
        }
    }
}
