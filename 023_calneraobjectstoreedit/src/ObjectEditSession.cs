/*
 * Tracks one editing session over the objects of a document. Edit supports are loaded once per
 * object id and cached, and actions enter through Execute into an undo/redo list with a cursor.
 * Every applied, undone or redone action adds the objects it reports to a pending set, which
 * SaveChanges turns into one browser command. After a successful save the pending set, the history
 * and the cache are all cleared. Open must run before SaveChanges, which builds its command from
 * the document and storage type set there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.image;
using calnera.objectstore.edit.intern;
using Microsoft.Extensions.DependencyInjection;
using SharpDX;
using calnera.ImageAbstraction;

namespace calnera.objectstore.edit
{
    public class ObjectEditSession : INotifyPropertyChanged
    {
        /// <summary>
        /// Actions in the order they were applied; m_index is the last applied one (-1 when none
        /// is) and entries after it form the redo tail. Example: with [A, B, C] and m_index 1, Undo
        /// reverts B and Redo would re-apply C.
        /// </summary>
        List<IObjectEditAction> m_history = new List<IObjectEditAction>();
        int m_index = -1;

        /// <summary>
        /// Supports keyed by object id; cleared after a successful save, so the next request builds
        /// a fresh support.
        /// </summary>
        Dictionary<long, IObjectEditSupport> m_loadedObjects = new Dictionary<long, IObjectEditSupport>();
        /// <summary>
        /// Objects reported by any applied, undone or redone action since the last successful save;
        /// undoing back to the start does not remove them.
        /// </summary>
        HashSet<IObjectEditSupport> m_modifiedObjects = new HashSet<IObjectEditSupport>(new ObjectEditSupportEqualityComparer());

        /// <summary>
        /// When set, actions are applied but not recorded, so they can't be undone.
        /// </summary>
        bool m_historyDisabled = false;
        /// <summary>
        /// Nesting depth of BeginCompoundAction; only the outermost call creates m_compoundAction,
        /// which is non-null while the depth is above zero.
        /// </summary>
        int m_compoundActionLevel = 0;
        CompoundObjectEditAction m_compoundAction;

        public Document Document {
            get;
            private set;
        }

        public DocumentStorageType StorageType {
            get;
            private set;
        }

        public IImage5D Scope {
            get;
            private set;
        }

        public string[] Tags {
            get;
            private set;
        }

        public PixelSize PixelSize {
            get;
            private set;
        }

        /// <summary>
        /// The setter notifies only on an actual change; CanRedo and CanStore behave the same way.
        /// </summary>
        private bool m_canUndo;
        public bool CanUndo {
            get => m_canUndo;
            set {
                if (m_canUndo != value) {
                    m_canUndo = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool m_canRedo;
        public bool CanRedo {
            get => m_canRedo;
            set {
                if (m_canRedo != value) {
                    m_canRedo = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool m_canStore;
        public bool CanStore {
            get => m_canStore;
            set {
                if (m_canStore != value) {
                    m_canStore = value;
                    OnPropertyChanged();
                }
            }
        }

        private readonly string m_sessionName;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObjectEditSession(string sessionName) {
            m_sessionName = sessionName;
        }

        /// <summary>
        /// Null tags become an empty array; image must not be null because its PixelSize is read.
        /// </summary>
        public virtual void Open(Document document, DocumentStorageType storageType, IImage5D image, string[] tags) {
            Document = document;
            StorageType = storageType;
            Scope = image;
            Tags = tags ?? new string[] { };
            PixelSize = image.PixelSize;
        }

        /// <summary>
        /// Drops recorded actions but keeps the pending set, so changes made so far can still be
        /// saved.
        /// </summary>
        public void DisableHistory() {
            m_historyDisabled = true;
            m_history.Clear();
            m_index = -1;
            UpdateUIState();
        }

        /// <summary>
        /// Returns the cached support, or resolves a new T, initializes it with this session and
        /// the id, and caches it. If T is not registered, GetService returns null; that null is
        /// returned and not cached. A cached support of another type throws instead of being
        /// replaced.
        /// </summary>
        protected T GetObjectEditSupport<T>(long objectId) where T : class, IObjectEditSupport {
            IObjectEditSupport editSupport;
            if (m_loadedObjects.TryGetValue(objectId, out editSupport)) {
                // objectId already loaded
                if (editSupport is T t) {
                    return t;
                } else {
                    throw new Exception("Invalid edit suppor type");
                }
            } else {
                // Need to load object
                var loadedEditSupport = ObjectServiceProvider.Instance.GetService<T>();
                if (loadedEditSupport is IObjectEditSupport oes) {
                    oes.Initialize(this, objectId);
                }

                if (loadedEditSupport != null) {
                    m_loadedObjects[objectId] = loadedEditSupport;
                }

                return loadedEditSupport;
            }
        }

        protected IEnumerable<T> GetLoadedObjectEditSupports<T>() where T : class, IObjectEditSupport {
            return m_loadedObjects.Values.OfType<T>();
        }

        public int GetLoadedObjectEditSupportCount() {
            return m_loadedObjects.Count;
        }

        internal void BeginCompoundAction() {
            if (m_compoundActionLevel == 0) {
                m_compoundAction = new CompoundObjectEditAction();
            }
            m_compoundActionLevel++;
        }

        /// <summary>
        /// Must pair with BeginCompoundAction. At the outermost level, a non-empty compound action
        /// replaces the redo tail as one entry without being applied again, because Execute already
        /// applied its parts. An empty compound action changes neither the history nor the UI
        /// state.
        /// </summary>
        internal void EndCompoundAction() {
            m_compoundActionLevel--;
            if (m_compoundActionLevel == 0) {
                if (!m_compoundAction.IsEmpty) {
                    if (!m_historyDisabled) {
                        m_history.RemoveRange(m_index + 1, m_history.Count - (m_index + 1));
                        m_history.Add(m_compoundAction);
                        m_index++;
                    }
                    UpdateUIState();
                }
                m_compoundAction = null;
            }
        }

        /// <summary>
        /// Returns null when nothing is left to redo. Execute also uses this to apply an action it
        /// has just appended.
        /// </summary>
        public ObjectEditStateChange Redo() {
            if (m_index >= m_history.Count - 1) {
                return null;
            }
            var stateChange = m_history[m_index + 1].Redo();
            foreach (var mo in stateChange.ModifiedObjects) {
                m_modifiedObjects.Add(mo);
            }
            m_index++;
            UpdateUIState();

            return stateChange;
        }
        /// <summary>
        /// Reverts the action at the cursor, or returns null at the start of history; the objects
        /// it touched still join the pending set.
        /// </summary>
        public ObjectEditStateChange Undo() {
            if (m_index < 0) {
                return null;
            }
            var stateChange = m_history[m_index].Undo();
            foreach (var mo in stateChange.ModifiedObjects) {
                m_modifiedObjects.Add(mo);
            }
            m_index--;
            UpdateUIState();
            return stateChange;
        }

        /// <summary>
        /// With nothing pending, returns true and empty arrays without running a command. On
        /// failure it returns false and empty arrays, and the session keeps its state.
        /// </summary>
        public bool SaveChanges(out long[] removedObjectIds, out long[] modifiedObjectIds, out long[] createdObjectIds) {
            if (!m_modifiedObjects.Any()) {
                removedObjectIds = modifiedObjectIds = createdObjectIds = new long[] { };
                return true;
            }

            // Names of loaded objects that are not pending; the set is handed to every pending
            // object's GetStoreCommands.
            var usedNames = new HashSet<string>();
            foreach (var eo in m_loadedObjects.Values) {
                if (!m_modifiedObjects.Contains(eo)) {
                    usedNames.Add(eo.ObjectName);
                }
            }

            var cmd = new ObjectEditSessionCommand(Document, StorageType, m_sessionName);
            // ToArray forces the store commands to be built now, before m_modifiedObjects can be
            // cleared below.
            cmd.ObjectEditCommands = m_modifiedObjects.SelectMany(obj => obj.GetStoreCommands(usedNames)).ToArray();

            // Session state is reset only when the command ran, so after a failed command the
            // history and the pending changes stay and can be saved again.
            if (Browser.ExecuteCommand(cmd)) {
                // Changes will be saved, history can't be undone
                m_history.Clear();
                m_index = -1;
                // Allow objects to be re-edited by loading from DB
                m_loadedObjects.Clear();
                // Changes are saved, nothing to store
                m_modifiedObjects.Clear();

                // Subclass hook, run after the state reset and before the flags are recomputed.
                OnChangesSaved();
                UpdateUIState();

                removedObjectIds = cmd.RemovedObjectIds;
                modifiedObjectIds = cmd.ModifiedObjectIds;
                createdObjectIds = cmd.CreatedObjectIds;
                return true;
            } else {
                removedObjectIds = modifiedObjectIds = createdObjectIds = new long[] { };
                return false;
            }
        }

        /// <summary>
        /// Inside a compound action, the action is applied now and only collected. With history
        /// disabled it is applied and forgotten. Otherwise the redo tail is cut and the action
        /// appended, and Redo applies it and advances the cursor. Example: [A, B, C] with m_index 0
        /// becomes [A, D] with m_index 1.
        /// </summary>
        internal void Execute(IObjectEditAction action) {
            if (m_compoundAction != null) {
                var stateChange = action.Redo();
                foreach (var mo in stateChange.ModifiedObjects) {
                    m_modifiedObjects.Add(mo);
                }
                m_compoundAction.AddAction(action);
            } else {
                if (m_historyDisabled) {
                    var stateChange = action.Redo();
                    foreach (var mo in stateChange.ModifiedObjects) {
                        m_modifiedObjects.Add(mo);
                    }
                    UpdateUIState();
                } else {
                    m_history.RemoveRange(m_index + 1, m_history.Count - (m_index + 1));
                    m_history.Add(action);
                    Redo();
                }
            }
        }

        internal IObjectStoreCommands CreateObjectStoreCommands() {
            // Need to execute all commands independent of the browser command queue,
            // create a new store and get commands from that
            return calnera.objectstore.commands.DocumentObjectStore.GetStore(Document, StorageType).CreateCommands();
        }

        protected virtual void OnChangesSaved() {

        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called after every change to the cursor, history or pending set. Example: [A, B] with
        /// m_index 0 makes both CanUndo and CanRedo true.
        /// </summary>
        private void UpdateUIState() {
            CanUndo = m_index >= 0;
            CanRedo = m_index < m_history.Count - 1;

            // Storing needs at least one applied action (or disabled history) as well as pending
            // changes, so undoing back to the start disables it.
            CanStore = (m_index >= 0 || m_historyDisabled) && m_modifiedObjects.Any();
        }
    }
}
