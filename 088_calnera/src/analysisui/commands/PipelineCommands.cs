using System.Collections.Generic;
using System.Linq;
using calnera.analysisui.documents;
using calnera.browser;
using calnera.browser.commands;

namespace calnera.analysisui.commands
{
    /// <summary>
    /// Stores the modified pipelines of a document in its metadata (new ones are created, stored
    /// ones updated) and records which pipeline is active. Undo puts back what was stored before.
    /// </summary>
    public class SaveAllPipelinesCommand : MetadataCommand
    {
        private readonly PipelineDescriptor[] m_pipelines;
        private readonly PipelineDescriptor m_active;

        // What the command changed, for undo: pipelines it created, the stored state of pipelines it
        // updated (by id), and the active pipeline id before.
        private readonly List<PipelineDescriptor> m_created = new List<PipelineDescriptor>();
        private readonly Dictionary<long, PipelineDescriptor> m_previous = new Dictionary<long, PipelineDescriptor>();
        private long m_previousActiveId = PipelineMetadata.INVALID_ID;
        private bool m_activeSet;

        public SaveAllPipelinesCommand(Document document, PipelineDescriptor[] pipelines, PipelineDescriptor active)
            : base(document)
        {
            m_pipelines = pipelines ?? new PipelineDescriptor[0];
            m_active = active;
        }

        public override string getDescription()
        {
            return m_pipelines.Length == 1 ? "Save Pipeline \"" + m_pipelines[0].Name + "\"" : "Save Pipelines";
        }

        public override bool execute()
        {
            m_created.Clear();
            m_previous.Clear();
            bool ok = true;

            foreach (PipelineDescriptor pipeline in m_pipelines)
            {
                if (pipeline.PipelineId == PipelineMetadata.INVALID_ID)
                {
                    // The command holds a copy; the document's own unsaved descriptor of the same
                    // name takes the new id too, so the list keeps it instead of adding another.
                    var original = DocumentPipelines.GetDocumentPipelines(Document)
                        .FirstOrDefault(x => x.PipelineId == PipelineMetadata.INVALID_ID && x.Name == pipeline.Name);
                    ok &= PipelineMetadata.Create(Document, pipeline);
                    if (pipeline.PipelineId != PipelineMetadata.INVALID_ID)
                    {
                        m_created.Add(pipeline);
                        original?.Saved(pipeline.PipelineId);
                    }
                }
                else
                {
                    // Update fills the old value with what was stored, or creates the entry again
                    // when it is gone.
                    var previous = pipeline.CreateCopy();
                    bool existed = PipelineMetadata.Load(Document, pipeline.PipelineId) != null;
                    ok &= PipelineMetadata.Update(Document, pipeline, previous);
                    if (existed)
                        m_previous[pipeline.PipelineId] = previous;
                    else
                        m_created.Add(pipeline);
                }
            }

            m_activeSet = false;
            if (m_active != null)
            {
                m_activeSet = PipelineMetadata.SetActivePipelineId(Document, m_active.PipelineId, out m_previousActiveId);
                ok &= m_activeSet;
            }

            DocumentPipelines.GetInstance(Document).Reset();
            return ok;
        }

        public override bool undo()
        {
            if (m_activeSet)
                PipelineMetadata.SetActivePipelineId(Document, m_previousActiveId, out _);

            foreach (PipelineDescriptor previous in m_previous.Values)
                PipelineMetadata.Update(Document, previous, null);

            foreach (PipelineDescriptor created in Enumerable.Reverse(m_created))
                PipelineMetadata.Delete(Document, created);

            DocumentPipelines.GetInstance(Document).Reset();
            return true;
        }
    }

    /// <summary>
    /// Removes a stored pipeline from the document's metadata; undo stores it again.
    /// </summary>
    public class DeletePipelineCommand : MetadataCommand
    {
        private readonly PipelineDescriptor m_descriptor;
        private PipelineDescriptor m_deleted;

        public DeletePipelineCommand(Document document, PipelineDescriptor descriptor)
            : base(document)
        {
            m_descriptor = descriptor;
        }

        public override string getDescription()
        {
            return "Delete Pipeline \"" + m_descriptor.Name + "\"";
        }

        public override bool canExecute()
        {
            return m_descriptor != null && m_descriptor.PipelineId != PipelineMetadata.INVALID_ID;
        }

        public override bool execute()
        {
            // What is stored is kept (not the in-memory descriptor, which may hold unsaved edits).
            m_deleted = PipelineMetadata.Load(Document, m_descriptor.PipelineId);
            if (m_deleted == null)
                return false;

            bool ok = PipelineMetadata.Delete(Document, m_descriptor);
            DocumentPipelines.GetInstance(Document).Reset();
            return ok;
        }

        public override bool undo()
        {
            if (m_deleted == null)
                return false;

            bool ok = PipelineMetadata.Create(Document, m_deleted);
            DocumentPipelines.GetInstance(Document).Reset();
            return ok;
        }
    }
}
