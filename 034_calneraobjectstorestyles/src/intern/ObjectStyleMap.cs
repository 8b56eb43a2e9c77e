/*
 * A dictionary of styles keyed by object id; its store methods write under the collection's
 * SyncRoot lock and then raise StylesStored with the ids they touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.styles.intern {
    class ObjectStyleMap : Dictionary<long, ObjectStyle>, IObjectStyleMap {
        public event EventHandler<ObjectStyleEventArgs> StylesStored;

        public object SyncRoot => ((System.Collections.ICollection)this).SyncRoot;

        public void StoreObjectStyle(long id, ObjectStyle style) {
            lock (SyncRoot) {
                this[id] = style;
            }
            // Raised outside the lock, once per call, even when the new style equals the old one.
            StylesStored?.Invoke(this, new ObjectStyleEventArgs(new[] { id }));
        }

        public void StoreObjectStyles(IObjectStyleMap styles) {
            // An empty source raises no event.
            if (styles.Count == 0) {
                return;
            }
            lock (SyncRoot) {
                foreach (var kv in styles) {
                    this[kv.Key] = kv.Value;
                }
            }
            StylesStored?.Invoke(this, new ObjectStyleEventArgs(styles.Keys.ToArray()));
        }
    }
}
