using calnera.browser;
using calnera.browser.commands;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// Result passed from the async worker: the original ids and the new ids.
    /// </summary>
    class ExchangeObjectsData
    {
        public long[] ModifiedObjectIds;
        public long[] CreatedObjectIds;
    }
    /// <summary>
    /// Generic command to delete, create or replace objects
    /// based on the currently selected objects.
    /// This command is used for conversions like split, split xyt, crop and all modifications
    /// using scripts (pixel classification).
    /// </summary>
    public class AsyncExchangeObjectsCommand : AbstractObjectCommand, IAsynchronousCommand
    {
        private string m_description;
        private long[] m_createdObjectIds;
        DeleteObjectsCommand m_deleteOriginalCommand = null;
        DeleteObjectsCommand m_deleteCreatedCommand = null;
        /// <summary>
        /// Constructor
        /// </summary>
        public AsyncExchangeObjectsCommand(Document document, string description) : base(document)
		{
			m_description = description;
		}

		/// <summary>
		/// settable to delete the originals
		/// </summary>
		public bool RemoveOriginals { get; set; }

        /// <summary>
        /// Created objects
        /// </summary>
        public long[] CreatedIds { get { return m_createdObjectIds; } }

        /// <summary>
        /// Nothing to do. 
        /// </summary>
        public override bool execute()
		{
			// The objects are swapped by the async task; NotifyFinished later records the result.
			return true;
		}

		/// <summary>
		/// Undo: Delete created and restore originals.
		/// </summary>
		public override bool undo()
		{
            // Undo and redo both fail until NotifyFinished has created the inner delete commands.
            if (RemoveOriginals && m_deleteOriginalCommand == null) return false;

            if ((m_deleteCreatedCommand == null)) return false;
            
            // Order matters: originals are restored first, then the created objects are deleted,
            // and redo does the reverse.
            if (RemoveOriginals && m_deleteOriginalCommand.ObjectIds.Length != 0 && !m_deleteOriginalCommand.undo()) return false;
            // Redo on the delete command removes the created objects again; undo on it restores
            // them.
            if (m_createdObjectIds.Length != 0 && !m_deleteCreatedCommand.redo()) return false;
   
			return true;
		}    

		/// <summary>
		/// Redo: Restore created and delete originals.
		/// </summary>
		public override bool redo()
		{
            if (RemoveOriginals && m_deleteOriginalCommand == null) return false;
           
            if ((m_deleteCreatedCommand == null)) return false;

            if (m_createdObjectIds.Length != 0 && !m_deleteCreatedCommand.undo()) return false;
            if (RemoveOriginals && m_deleteOriginalCommand.ObjectIds.Length != 0 && !m_deleteOriginalCommand.redo()) return false;
   
            return true;
		}

		public override string getDescription()
		{
			return m_description;
		}

        internal void NotifyFinished(ExchangeObjectsData exchange)
        {
            NotifyFinished(exchange.ModifiedObjectIds, exchange.CreatedObjectIds);
        }

        public void NotifyFinished(long[] originalIds, long[] createdObjectIds)
        {
            if(RemoveOriginals)
            {
                m_deleteOriginalCommand = new DeleteObjectsCommand(m_document);
                m_deleteOriginalCommand.SetObjectIds(originalIds);
                m_deleteOriginalCommand.UseAnalysisStore = this.UseAnalysisStore;
                // Kept out of history because it is replayed only through this command.
                m_deleteOriginalCommand.PutIntoHistory = false;
                if(m_deleteOriginalCommand.canExecute())
                    m_deleteOriginalCommand.execute();
            }

            m_createdObjectIds = createdObjectIds;
            // Never executed here, because the created objects already exist; it only serves undo
            // and redo.
            m_deleteCreatedCommand = new DeleteObjectsCommand(m_document);
            m_deleteCreatedCommand.SetObjectIds(m_createdObjectIds);
            m_deleteCreatedCommand.UseAnalysisStore = this.UseAnalysisStore;

        }
    }
}
