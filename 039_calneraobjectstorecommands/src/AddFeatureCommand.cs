using calnera.browser;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// Adds a feature to the database
    /// can be undone and re-added
    /// </summary>
    public class AddFeatureCommand : AbstractObjectStoreCommand
    {
        /// <summary>
        /// Must be set before execute; its Id is filled in by CreateStoredFeature.
        /// </summary>
        private DbFeature m_dbFeature;
        private int m_createdId;

        /// <summary>
        /// Constructor
        /// </summary>
        public AddFeatureCommand(Document document) : base(document)
        {
        }

        public DbFeature DbFeature
        {
            get { return m_dbFeature; }
            set { m_dbFeature = value; }
        }

        /// <summary>
        /// Adds the feature to the database.
        /// If a feature with the same identifier already exists nothing is done.
        /// </summary>
        /// <returns>true if the feature is added, false otherwise</returns>
        public override bool execute()
        {
            // execute is used to create or re-create a feature
            using (var commands = GetObjectStoreCommands())
            {
                // check if feature already exists and return if so
                if(commands.GetStoredFeature(m_dbFeature.Identifier) != null)
                    return false;

                commands.CreateStoredFeature(m_dbFeature);
                // Stays 0 until a create succeeds, and undo refuses to act while it is 0 or below.
                m_createdId = m_dbFeature.Id;
            }

            return true;
        }

        public override bool undo()
        {
            if (m_createdId <= 0)
                return false;

            using (var commands = GetObjectStoreCommands())
            {
                commands.RemoveStoredFeature(m_dbFeature.Identifier);
                // Resetting both ids to -1 makes a second undo a no-op and lets redo create the
                // feature again with a fresh id.
                m_dbFeature.Id = -1;
                m_createdId = -1;
            }
            return true;
        }

        public override bool redo()
        {
            return execute();
        }

        public override string getDescription()
        {
            return "Add Feature";
        }
    }
}
