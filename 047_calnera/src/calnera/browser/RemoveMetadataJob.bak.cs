/*
 * Background job that deletes metadata entries from a document's metadata store in one of two
 * modes. The first constructor removes a fixed list of entry ids. The second queries all
 * "TileDescriptor" entries of one scope, optionally only those tagged "TileSorter", and removes
 * them. Store errors are logged and the job still reports success. Failure is returned only when
 * neither mode can run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser.jobs;
using imagecore.metadata;
using Microsoft.Extensions.Logging;

namespace calnera.browser
{
  class RemoveMetadataJob : DocumentJob
  {
    /// <summary>
    /// A null id list becomes an empty array, so a job built this way always takes the id branch in
    /// run.
    /// </summary>
    public RemoveMetadataJob(Document document, List<long> metadataIdsToRemove)
      : base(document)
    {
      Name = "Removing tile descriptors";
      // The job's scheduling rule is tied to this document.
      Rule = new DocumentSchedulingRule(document);
      m_document = document;
      m_scope = null;
      m_tileSorterOwnedOnly = false;

      m_metadataIdsToRemove = metadataIdsToRemove != null ? metadataIdsToRemove.ToArray() : new long[0];
    }

    /// <summary>
    /// m_metadataIdsToRemove stays null here, which is what sends run to the query branch.
    /// </summary>
    public RemoveMetadataJob(Document document, IImage5D scope, bool tileSorterOwnedOnly)
      : base(document)
    {
      Name = "Removing tile descriptors";
      Rule = new DocumentSchedulingRule(document);
      m_document = document;
      m_scope = scope;
      m_tileSorterOwnedOnly = tileSorterOwnedOnly;
      m_metadataIdsToRemove = null;
    }

    public override JobResult run(IProgressMonitor progressMonitor)
    {
      // The store is disposed when run returns, on every path.
      using (IMetadataStore metadataStore = m_document.CreateMetadataStore())
      {
        if (m_metadataIdsToRemove != null)
        {
          progressMonitor.BeginTask("Removing tile descriptors...", 1.0);
          try
          {
            metadataStore.RemoveMetadata(m_metadataIdsToRemove);
          }
          catch (Exception ex)
          {
            string errorMessage = "Unable to remove a tile descriptor.";
            Microsoft.Extensions.Logging.Log4NetCompatibility.Error(typeof(RemoveMetadataJob), errorMessage, ex);
          }
          progressMonitor.Done();

          return JobResult.success;
        }
        else if (m_document != null && m_scope != null)
        {
          progressMonitor.BeginTask("Removing tile descriptors...", 1.0);
          MetadataQuery mq = new MetadataQuery();
          mq.Parts = default(MetadataEntryParts);
          mq.Name = "TileDescriptor";
          mq.ScopeId = m_scope.Id;
          // Without the tag filter, every TileDescriptor entry of the scope matches, whoever wrote
          // it.
          if (m_tileSorterOwnedOnly)
          {
            mq.Tag = "TileSorter";
          }
          try
          {
            MetadataEntry[] tileDescriptorMetadata = metadataStore.Query(mq, -1);
            metadataStore.RemoveMetadata(tileDescriptorMetadata);
          }
          catch (Exception ex)
          {
            string errorMessage = "Unable to remove a tile descriptor.";
            Microsoft.Extensions.Logging.Log4NetCompatibility.Error(typeof(RemoveMetadataJob), errorMessage, ex);
          }
          progressMonitor.Done();
          return JobResult.success;
        }
      }

      return JobResult.failure;
    }

    private long[] m_metadataIdsToRemove;
    private Document m_document;
    private IImage5D m_scope;
    private bool m_tileSorterOwnedOnly;
  }
}
