/*
 * Wraps the tile-descriptor save in an undoable command. redo, which execute also calls, runs a
 * SaveTileDescriptorsJob and keeps the metadata ids it wrote, and undo hands those ids to a
 * RemoveMetadataJob. That id list links the two steps: canUndo and the audit trail entry both read
 * it, and undo clears it, so each redo can be undone once.
 */
using System;
using System.Collections.Generic;

using calnera.ImageAbstraction;
using static calnera.Browser;
using imagecore.metadata;
using calnera.browser.commands;
using calnera.browser.jobs;

namespace calnera.browser
{
  class SaveTileDescriptorsCommand : UndoableCommand
  {
    public SaveTileDescriptorsCommand(Document document, IImage5D scope, TileSortHandler sortHandler, bool updateExisting)
      : base(document, ChangeType.AddMetadata)
    {
      this.m_document = document;
      this.m_scope = scope;
      this.m_modifiedMetadataIdList = null;
      this.m_sortHandler = sortHandler;
      this.m_updateExisting = updateExisting;
    }

    public override bool execute()
    {
      return this.redo();
    }

    public override string getDescription()
    {
      return "Save TileSorter tile descriptors to metadata.";
    }

    public override bool canExecute()
    {
      // Refuses to run without a document that allows metadata changes, a scope, a sort handler
      // and at least one tile on the current plane.
      if (null == this.m_document)
        return false;

      if (!this.m_document.ImageContainer.IsModificationAllowed(Modifications.Metadata))
        return false;

      if (null == this.m_scope)
        return false;

      TileSortHandler sortHandler = this.m_sortHandler;
      if (null == sortHandler)
        return false;

      if (0 == sortHandler.CurrentPlaneTileCount)
        return false;

      return true;
    }

    public override bool canUndo()
    {
      return (null != this.m_modifiedMetadataIdList && this.m_modifiedMetadataIdList.Count > 0);
    }

    public override bool undo()
    {
      List<long> idList = this.m_modifiedMetadataIdList;
      // A null list means nothing was recorded and reports failure; an empty list means there is
      // nothing to remove and reports success.
      if (null == idList)
        return false;

      if (idList.Count < 1)
        return true;

      var job = new RemoveMetadataJob(this.m_document, this.m_modifiedMetadataIdList);
      // The job is scheduled to start at once and is waited on, so its result is final when read
      // below.
      JobManager.schedule(job, JobSchedulingFlags.StartImmediately | JobSchedulingFlags.ExecuteWait);

      bool success = (JobResult.Finished == job.Result);
      if (success)
        this.m_document.fireMetadataChanged(MetadataEntry.INVALID_ID, MetadataEventArgs.ChangeType.TagsChanged);

      // The list is cleared even when removal failed, so canUndo turns false and a second undo
      // returns false.
      this.m_modifiedMetadataIdList = null;

      return success;
    }

    public override bool redo()
    {
      var job = new SaveTileDescriptorsJob(this.m_sortHandler, this.m_updateExisting);
      JobManager.schedule(job, JobSchedulingFlags.StartImmediately | JobSchedulingFlags.ExecuteWait);

      bool success = (JobResult.Finished == job.Result);
      // Ids are kept even when the job did not finish, so entries written before a failure can
      // still be undone. With updateExisting, the list also holds entries that existed before and
      // were updated in place, and undo removes those too.
      this.m_modifiedMetadataIdList = job.ModifiedMetadataIdList;
      if (success)
        this.m_document.fireMetadataChanged(MetadataEntry.INVALID_ID, MetadataEventArgs.ChangeType.Added);

      return success;
    }

    protected override imagecore.interop.AuditTrailEntry CreateAuditTrailEntry()
    {
      // Counts the ids recorded by the last redo, or 0 after undo cleared them; for example, 12
      // written entries give "written: '12' tile descriptors".
      int metadataCount = (null == this.m_modifiedMetadataIdList ? 0 : this.m_modifiedMetadataIdList.Count);
      String message = String.Format("written: '{0}' tile descriptors", metadataCount);

      imagecore.interop.AuditTrailEntry entry = new imagecore.interop.AuditTrailEntry();
      entry.AddProperty("Metadata", message);
      return entry;
    }

    private Document m_document;
    private IImage5D m_scope;
    private List<long> m_modifiedMetadataIdList;
    private TileSortHandler m_sortHandler;
    private bool m_updateExisting;
  }
}
