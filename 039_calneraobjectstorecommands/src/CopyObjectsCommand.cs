/*
 * Copies the objects held in m_instanceIds by running CloneObjectHelper, which is given the
 * translation and this command, and keeps the ids the helper created and the sources it ignored.
 * Ignored sources are dropped from the instance ids. Undo and redo do not copy again; they set or
 * clear the deleted flag of the created objects and raise removed or added notifications.
 * TargetRange holds the frame and plane ranges; the description says copy when both ranges are
 * empty and clone otherwise.
 */
using calnera.browser;
using calnera.objectstore.commands;
using calnera.objectstore.commands.convert;
using calnera.objectstore.features;
using System.Linq;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// cloned objects (-> image data) if translation section is set.
    /// </summary>
    public class CopyObjectsCommand : AbstractMultiObjectCommand
    {
        /// <summary>
        /// Filled by execute; while it is null, undo and redo return true without doing anything.
        /// </summary>
        private long[] m_createdIds;
        private long[] m_ignoredIds;

        private TargetRange m_frames;
        private TargetRange m_planes;

        private readonly ObjectTranslation m_translation;
        private int m_copyCountingHint;

        public CopyObjectsCommand(Document document, ObjectTranslation translation)
            : base(document)
        {
            m_translation = translation;
            CreateGroups = false;
        }

        override public string getDescription()
        {
            // Both ranges at 0..0 means a plain copy; e.g. FrameRange {From = 0, To = 3} with two
            // ids gives "Clone objects".
            if (m_frames.IsEmpty && m_planes.IsEmpty)
                return m_instanceIds.Length <= 1 ? "Copy object" : "Copy objects";

            return m_instanceIds.Length <= 1 ? "Clone object" : "Clone objects";
        }

        public string FilterTag { get; set; }

        public TargetRange FrameRange
        {
            get { return m_frames; }
            set { m_frames = value; }
        }
        public TargetRange PlaneRange
        {
            get { return m_planes; }
            set { m_planes = value; }
        }

        /// only used when copying down hierarchies
        public bool CreateGroups { get; set; }

        public long[] CreatedObjectIds { get { return m_createdIds; } }

        public long[] IgnoredObjectIds { get { return m_ignoredIds; } }

        private string m_copySuffix = " - copy";
        /// <summary>
        /// String that is used to enumerate the successively created objects. E.g. " - copy047"
        /// </summary>
        public string CopySuffix { get=>m_copySuffix; set => m_copySuffix = value; }

        public int CopyCountingHint { get=>m_copyCountingHint; set => m_copyCountingHint = value; }

        public override bool execute()
        {
            var helper = new CloneObjectHelper(m_document, m_translation, this);

            // Results are read back right after Run, so the created and ignored ids always come
            // from this run.
            helper.Run(m_instanceIds, GetFactory());

            m_createdIds = helper.GetCreatedObjects();
            m_ignoredIds = helper.GetIgnoredObjects();

            // remove ignored objects
            if (m_ignoredIds.Length > 0)
                m_instanceIds = m_instanceIds.Except(m_ignoredIds).ToArray();

            // needed for undo/redo
            RaiseObjectsAdded(m_createdIds);
            return true;
        }

        public override bool undo()
        {
            if (m_createdIds == null || m_createdIds.Length == 0)
                return true; // nothing to do

            // delete objects
            using (IObjectStoreCommands commands = GetObjectStoreCommands())
            {
                // The copies are flagged as deleted rather than created again, so redo can clear
                // the flag and bring back the same ids.
                commands.SetDeletedObjects(true, m_createdIds);
            }

            RaiseObjectsRemoved(m_createdIds);
            return true;
        }

        public override bool redo()
        {
            if (m_createdIds == null || m_createdIds.Length == 0)
                return true; // nothing to do
            
            using (IObjectStoreCommands commands = GetObjectStoreCommands())
            {
                // Clearing the flag restores the ids from execute, so CreatedObjectIds stays the
                // same across undo and redo.
                commands.SetDeletedObjects(false, m_createdIds);
                // restore created objects
            }

            RaiseObjectsAdded(m_createdIds);
            return true;
        }
    }

    /// <summary>
    /// A frame or plane span given by From and To, with 0..0 (Empty) meaning no range.
    /// </summary>
    public struct TargetRange
    {
        public static TargetRange Empty
        {
            get { return new TargetRange { From = 0, To = 0 }; }
        }

        public int From;
        public int To;

        public int Size
        {
            get
            {

                // Example: From 2, To 5 gives 3 + 1 = 4. From equal to To, or To below From, gives
                // 0.
                var differnce = To - From;
                if (differnce <= 0)
                {
                    return 0;
                }
                else
                {
                    return differnce + 1;
                }

            }
        }

        /// <summary>
        /// Only 0..0 counts as empty; {From = 3, To = 3} is not empty even though its Size is 0.
        /// </summary>
        public bool IsEmpty
        {
            get { return (From == 0 && To == 0); }
        }
    }
}
