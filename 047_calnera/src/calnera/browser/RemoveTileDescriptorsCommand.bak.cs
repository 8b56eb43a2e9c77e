/*
 * Command that removes a scope's TileSorter tile descriptors by scheduling a RemoveMetadataJob in
 * its query mode. When the job's result reads success, it fires a metadata-deleted event with an
 * invalid entry id. It can run only when a document and a scope are set and modifications to all
 * images are allowed. It cannot be undone.
 */
using System;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using imagecore.metadata;

namespace calnera.browser
{
  class RemoveTileDescriptorsCommand : Command
  {
    public RemoveTileDescriptorsCommand(Document document, IImage5D scope, bool tileSorterOwnedOnly)
    {
      m_document = document;
      m_scope = scope;
      m_tileSorterOwnedOnly = tileSorterOwnedOnly;

      this.ExecutionContext = m_document;
      this.ChangeType = ChangeType.removed;
    }

    public override bool execute()
    {
      RemoveMetadataJob job = new RemoveMetadataJob(m_document, m_scope, m_tileSorterOwnedOnly);
      Browser.JobManager.schedule(job, JobSchedulingFlags.userActionRequired);

      // Success is read from job.Result straight after schedule returns.
      bool success = job.Result == JobResult.success;
      if (success)
        m_document.fireMetadataChanged(MetadataEntry.INVALID_ID, MetadataEventArgs.ChangeType.deleted);

      return success;
    }

    public override string getDescription()
    {
      return "Remove TileSorter tile descriptors from metadata.";
    }

    public override bool canExecute()
    {
      var document = m_document;
      if (document == null)
        return false;
      if (!document.ImageContainer.IsModificationAllowed(Modifications.AllImages))
        return false;
      return m_scope != null;
    }

    public override bool canUndo()
    {
        return false;
    }

    public sealed override void Dispose()
    {
      GC.SuppressFinalize(this);
    }

    private Document m_document;
    private IImage5D m_scope;
    private bool m_tileSorterOwnedOnly;
  }
}
