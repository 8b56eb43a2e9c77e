/*
 * Duplicates tagged objects. For each ClassDuplicationInfo, the object ids are grouped by scope,
 * and each group is copied in place with a CopyObjectsCommand whose FilterTag is the new tag; a
 * RemoveTagCommand then strips the old tag from the copies. Both commands are kept in
 * copyCommandList as copy-then-remove pairs, and redo and undo replay that list instead of
 * rebuilding it. Undo is allowed only after execute has run.
 */
using System.Collections.Generic;
// using AnalysisClassifier; // a namespace this code base lacks; nothing of it is used
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.commands;
using calnera.browser.commands;


namespace calnera.browser.MachineLearningPalette.model
{
    /// <summary>
    /// Describes one class to duplicate: the ids of its source objects, the tag given to the copies
    /// and the tag removed from them.
    /// </summary>
    internal record ClassDuplicationInfo(string NewTag, string OldTag, List<long> ObjectIds);

    /// <summary>
    /// Redo replays the copy and tag-removal commands recorded during execute in the same order;
    /// undo replays them in reverse order.
    /// </summary>
    class DuplicateClassObjectsCommand : AbstractObjectCommand
    {
        private List<UndoableCommand> m_undoableCommands;
        private List<long> m_objectsToDelete;
        private List<ClassDuplicationInfo> m_classDuplicationInfos;

        private bool m_hasExecuted;

        public DuplicateClassObjectsCommand(Document document) : base(document)
        {
            m_undoableCommands = new List<UndoableCommand>();
            m_classDuplicationInfos = new List<ClassDuplicationInfo>();
            m_objectsToDelete = new List<long>();
            copyCommandList = new List<Command>();
            m_hasExecuted = false;
        }

        public List<ClassDuplicationInfo> ClassDuplicationInfos
        { 
            get { return m_classDuplicationInfos; }
            set { m_classDuplicationInfos = value; }
        }

        public void AddUndoableCommand(UndoableCommand cmd)
        {
            m_undoableCommands.Add(cmd);
        }

        public override bool execute()
        {
            bool done = true;
            // All deltas are zero, so copies keep the originals' location, plane and frame.
            ObjectTranslation objTrans = new ObjectTranslation();
            objTrans.LocationDelta = new System.Drawing.Size(0, 0);
            objTrans.PlaneDelta = 0;
            objTrans.FrameDelta = 0;
            
            m_objectsToDelete.Clear();

            // After the first group that fails, && skips AddCommandsForCopy for every later group
            // and class.
            foreach (ClassDuplicationInfo classInfo in m_classDuplicationInfos)
            {
                var objectsPerImageSet = GroupByImageSet(m_document, classInfo.ObjectIds);
                foreach(List<long> idsForImageSet in objectsPerImageSet.Values)
                    done = done && AddCommandsForCopy(objTrans, classInfo, idsForImageSet);
            }

            // Set even when done is false, so undo still reverses whatever commands were recorded.
            m_hasExecuted = true;
            return done;
        }

        private List<Command> copyCommandList;

        public override bool redo()
        {
            bool done = true;
            foreach (Command cmd in copyCommandList) 
            {
                // Each command must report canExecute before its redo; after the first failure the
                // remaining commands are skipped.
                done = done && cmd.canExecute();
                if(done)
                    done = done && cmd.redo();
            }

            return done;
        }

        public override bool undo()
        {
            if (!m_hasExecuted)
                return false;

            bool done = true;
            // Commands are undone in reverse order, so each tag removal is undone before its copies
            // are deleted.
            foreach (Command cmd in copyCommandList.ToArray().Reverse())
            {
                done = done && cmd.canUndo();
                if (done)
                    done = done && cmd.undo();
            }

            return done;
        }

        public override bool canUndo()
        {
            return m_hasExecuted;
        }

        public override string getDescription()
        {
            return "Machine Learning Duplicate Command";
        }

        
        private bool AddCommandsForCopy(ObjectTranslation trans, ClassDuplicationInfo classInfo, List<long> idsForImageSet)
        {
            CopyObjectsCommand copyObjectsCmd = new CopyObjectsCommand(m_document, trans);
            copyObjectsCmd.SetObjectIds(idsForImageSet);
            copyObjectsCmd.CreateGroups = false;
            copyObjectsCmd.FilterTag = classInfo.NewTag;
            copyObjectsCmd.PutIntoHistory = false;
            bool done = copyObjectsCmd.execute();
            
            // Ids of the copies just made; the tag removal below acts on these, not on the
            // originals.
            m_objectsToDelete.AddRange(copyObjectsCmd.CreatedObjectIds);

            RemoveTagCommand removeTagCmd = new RemoveTagCommand(m_document);
            removeTagCmd.SetObjectIds(copyObjectsCmd.CreatedObjectIds);
            removeTagCmd.SetTagName(classInfo.OldTag);
            removeTagCmd.PutIntoHistory = false;
            // Runs only if the copy succeeded.
            done = done && removeTagCmd.execute();

            // Both commands are recorded even when one failed, which keeps the copy-then-remove
            // pairing that redo and undo replay.
            copyCommandList.Add(copyObjectsCmd);
            copyCommandList.Add(removeTagCmd);
            return done;
        }

        /// <summary>
        /// Opens a store and asks it for each id's scope; ids without a scope are dropped. Within
        /// each scope, ids keep their input order: ids 1, 2, 3 with scopes A, B, A give A: [1, 3],
        /// B: [2]. An empty list gives an empty dictionary.
        /// </summary>
        public static Dictionary<ScopeID, List<long>> GroupByImageSet(Document document, List<long> ids)
        {
            var dict = new Dictionary<ScopeID, List<long>>();
            // The store and its command object are disposed when grouping ends.
            using (var store = document.GetObjectStoreFactory(false).CreateStore())
            using (var storeCommands = store.CreateCommands())
            {
                foreach (var id in ids)
                {
                    var scopeId = storeCommands.GetScope(id);

                    if (scopeId == null)
                        continue;
                  
                    if (dict.TryGetValue(scopeId.Value, out var listValue))
                        listValue.Add(id);
                    else
                        dict.Add(scopeId.Value, new List<long> { id });

                }
            }
            return dict;
        }
    }
}
