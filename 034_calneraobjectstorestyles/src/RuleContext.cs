/*
 * Carries the state that style rules share during one evaluation: the document, the rule list,
 * optional style keys, an object store and its command set opened lazily, and a keyed cache of
 * extra data. Store and Commands open on first read, so a context that never touches storage never
 * opens one. Commands depends on Store and is null whenever Store is null. LoadParts fills only
 * those parts of a storage object that are still unset, querying Commands for each. Dispose
 * releases the commands, then the store, then every disposable cached value, after which GetOrAdd
 * can no longer be used.
 */
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.styles.intern;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace calnera.objectstore.styles {
    public class RuleContext : IDisposable {

        /// <summary>
        /// Created on first access from the factory that the storage provider returns for this
        /// document and analysis flag; if no factory is returned the property stays null and is
        /// tried again on the next read.
        /// </summary>
        public IObjectStore Store {
            get {
                if (m_store == null) {
                    var factory = FeatureRegistry.Instance.StorageProvider.GetObjectStoreFactory(Document, UseAnalysis);
                    m_store = factory?.CreateStore();
                }
                return m_store;
            }
        }

        /// <summary>
        /// Built once from Store and null while Store is null, in which case the Load methods that
        /// need it return without loading anything.
        /// </summary>
        public IObjectStoreCommands Commands { 
            get {
                if (m_commands == null) {
                    m_commands = Store?.CreateCommands();
                }
                return m_commands;
            }
        }

        private IObjectStore m_store;
        private IObjectStoreCommands m_commands;
        /// <summary>
        /// Holds the values added through GetOrAdd; Dispose sets it to null.
        /// </summary>
        private ConcurrentDictionary<object, object> m_attachedData;

        public IDocument Document { get; }
        public bool UseAnalysis { get; }
        public string[] StyleKeys { get; }
        public IEngineRule[] Rules { get; }

        internal ObjectStyleMap StyleCache { get; }

        public RuleContext(IDocument document, bool useAnalysis, IEngineRule[] rules, string[] styleKeys = null) : this(document, useAnalysis, rules, styleKeys, null) { }
        /// <summary>
        /// The style keys and the style cache may be null; a null StyleKeys makes UpdateStyle merge
        /// every key.
        /// </summary>
        internal RuleContext(IDocument document, bool useAnalysis, IEngineRule[] rules, string[] styleKeys, ObjectStyleMap styleCache) {
            Document = document;
            UseAnalysis = useAnalysis;
            Rules = rules;
            StyleCache = styleCache;
            StyleKeys = styleKeys;
            m_attachedData =  new ConcurrentDictionary<object, object>();
        }

        /// <summary>
        /// The commands are disposed before the store that created them; each field is then nulled,
        /// so a second Dispose call skips it.
        /// </summary>
        public void Dispose() {
            if (m_commands != null) {
                m_commands.Dispose();
                m_commands = null;
            }
            if (m_store != null) {
                m_store.Dispose();
                m_store = null;
            }
            if (m_attachedData != null) {
                // Only values that implement IDisposable are disposed; all others are just dropped
                // along with the dictionary.
                foreach(var x in m_attachedData.Values) {
                    (x as IDisposable)?.Dispose();
                }
                m_attachedData = null;
            }
        }

        /// <summary>
        /// Each flag in objectParts selects one loader, and the loaders leave parts that are
        /// already set alone, so calling this again for the same object does not reload them.
        /// </summary>
        public void LoadParts(StorageObject obj, ObjectParts objectParts) {
            if (objectParts.HasPart(ObjectParts.Bounds)) {
                LoadBounds(obj);
            }
            if (objectParts.HasPart(ObjectParts.Children)) {
                LoadChildren(obj);
            }
            if (objectParts.HasPart(ObjectParts.Color)) {
                LoadColor(obj);
            }
            if (objectParts.HasPart(ObjectParts.Geometry)) {
                LoadGeometry(obj);
            }
            if (objectParts.HasPart(ObjectParts.Name)) {
                LoadName(obj);
            }
            if (objectParts.HasPart(ObjectParts.Scope)) {
                LoadScope(obj);
            }
            if (objectParts.HasPart(ObjectParts.Tags)) {
                LoadTags(obj);
            }
            if (objectParts.HasPart(ObjectParts.Track)) {
                LoadTrackLayout(obj);
            }
        }

        /// <summary>
        /// For internal use to improve performance, by collect data in advance.
        /// The objects have to be disposed at the end. <see href="Dispose"/>
        /// </summary>
        public TValue GetOrAdd<TValue>(object key, Func<TValue> valueFactory) where TValue : class
        {
            // A value already stored under the key is returned as it is, and if its type differs
            // from TValue the as-cast yields null; when two threads add the same key at once, the
            // factory may run without its result being kept.
            return m_attachedData.GetOrAdd(key, _ => valueFactory()) as TValue;
        }

        // private methods

        private void LoadBounds(StorageObject obj) {
            if (obj.Bounds != null)
                return;
        }

        private void LoadChildren(StorageObject obj) {
            // Only ParentObject instances have children; they are loaded once, through a selection
            // with this object's id as the parent id, and converted to storage objects.
            var parentObj = obj as ParentObject;
            if (parentObj != null) {
                if (parentObj.Children != null) {
                    return;
                }
                var selection = new Selection { ParentIds = new long[] { parentObj.Id } };
                parentObj.Children =
                    ObjectStoreHelper.LoadObjects(Store, selection)
                        .Select(info => info.ToStorageObject())
                        .ToArray();
            }
        }

        private void LoadColor(StorageObject obj) {
            // A color of 0 counts as not loaded, so an object whose stored color is 0 is queried
            // again on every call.
            if (obj.Color != 0 || Commands == null) {
                return;
            }
            obj.Color = Commands.GetColor(obj.Id);
        }

        public void LoadGeometry(StorageObject obj) {
            if (obj.Geometries != null || Commands == null) {
                return;
            }
            obj.Geometries = Commands.GetGeometry(obj.Id).ToArray();
        }

        private void LoadName(StorageObject obj) {
            if (obj.Name != null) {
                return;
            }
        }

        private void LoadScope(StorageObject obj) {
            // A positive InternalScopeId counts as loaded; when GetScope returns null the object
            // is left unchanged.
            if (obj.InternalScopeId > 0 || Commands == null) {
                return;
            }
            var scopeId = Commands.GetScope(obj.Id);
            if (scopeId != null) {
                obj.ScopeID = scopeId.Value;
            }
        }

        public void LoadTags(StorageObject obj) {
            if (obj.Tags != null || Commands == null) {
                return;
            }
            obj.Tags = Commands.GetTags(obj.Id).ToArray();
        }

        private void LoadTrackLayout(StorageObject obj) {
            // Objects that are not TrackObject instances are skipped.
            var track = obj as TrackObject;
            if (track != null) {
                if (track.Layout != null || Commands == null) {
                    return;
                }
                track.Layout = Commands.GetTrackLayout(obj.Id);
            }
        }

        /// <summary>
        /// Without StyleKeys, everything in sourceStyle is merged and false is returned; with keys,
        /// only those keys are merged and the result of that merge is returned.
        /// </summary>
        public bool UpdateStyle(ObjectStyle targetStyle, ObjectStyle sourceStyle) {
            var styleKeys = StyleKeys;
            if (styleKeys == null) {
                targetStyle.MergeWith(sourceStyle);
                return false;
            }
            return targetStyle.MergeWith(sourceStyle, styleKeys);
        }
    }
}
