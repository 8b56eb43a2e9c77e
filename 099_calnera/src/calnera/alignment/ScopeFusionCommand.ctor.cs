using calnera.browser;

namespace calnera.alignment
{
    public partial class ScopeFusionCommand
    {
        /// <summary>
        /// Fuses the descriptor's moving image set onto its base image set. The fused image set
        /// goes into the descriptor's target document; only one that is the source document can
        /// be undone.
        /// </summary>
        public ScopeFusionCommand(Document document, RegistrationDescriptor descriptor)
            : base(document)
        {
            m_registrationDescriptor = descriptor;
            m_newDocumentMode = descriptor.TargetDocument != null && descriptor.TargetDocument != document;
            m_redoRevision = uint.MaxValue;
        }
    }
}
