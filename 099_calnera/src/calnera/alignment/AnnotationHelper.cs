/*
 * Looks up annotation objects of a Document through its object store and returns their ids, names,
 * scope images and centre points. Each helper opens its own store or command session from
 * DocumentObjectStore and disposes it before returning. The queries are built by setting a scope,
 * an id or the object parts to load on a Selection. The results are read through
 * ObjectStoreHelper.LoadObjects.
 */
namespace calnera.alignment
{
    using calnera.browser;
    using calnera.geometry.transformation;
    using calnera.ImageAbstraction;
    using calnera.objectstore;
    using calnera.objectstore.features;
    using calnera.objectstore.commands;
    using System;
    using System.Collections.Generic;

    public class AnnotationHelper
    {

        /// <summary>
        /// Collects ids of the objects in the given scope, in the order the store enumerates them,
        /// and stops once count ids are held. The count check comes after the add, so count 0 still
        /// returns one id when the scope has any object. A negative count makes the List
        /// constructor throw.
        /// </summary>
        public static List<long> getFirstAnnotationsIdList(Document document, IImage5D scope, int count)
        {
            List<long> ids = new List<long>(count);
            Selection selection = new Selection();
            using (IObjectStore store = DocumentObjectStore.GetStore(document, false).CreateStore())
            {
                // The scope image is turned into a store ScopeID so that the selection can filter
                // on it.
                ScopeID scopeID = ScopeIDExtensions.GetScopeID(store, scope);
                selection.SetScope(scopeID);
                using (IEnumerator<ObjectInfo> objectEnumerator = ObjectStoreHelper.LoadObjects(store, selection).GetEnumerator())
                {
                    while (objectEnumerator.MoveNext())
                    {
                        ObjectInfo objectInfo = objectEnumerator.Current;
                        ids.Add(objectInfo.Id);
                        if (ids.Count >= count)
                            break;
                    }
                }
            }
            return ids;
        }
        /// <summary>
        /// Returns the stored object's Name, or null when no object has that id.
        /// </summary>
        public static String getAnnotationName(Document document, long id)
        {
            
            using (IObjectStoreCommands commands = DocumentObjectStore.GetStore(document, false).CreateCommands())
            {
                StorageObject info = commands.GetObject(id);
                if (info == null)
                    return null;
                return info.Name;
            }
        }
        /// <summary>
        /// Loads only the Scope part of the object with this id. It resolves that scope to an image
        /// in the document's image container. Only the first match is used; null means no object
        /// matched.
        /// </summary>
        public static IImage5D getAnnotationScope(Document document, long id)
        {
            IImage5D image = null;
            Selection selection = new Selection();
            selection.SetId(id);
            selection.SetParts(ObjectParts.Scope);
            using (IObjectStore store = DocumentObjectStore.GetStore(document, false).CreateStore())
            {
                using (IEnumerator<ObjectInfo> objectEnumerator = ObjectStoreHelper.LoadObjects(store, selection).GetEnumerator())
                {
                    if (objectEnumerator.MoveNext())
                    {
                        ObjectInfo objectInfo = objectEnumerator.Current;
                        ScopeID scopeID = new ScopeID(objectInfo.Scope);
                        image = ScopeIDExtensions.GetImage(store, document.ImageContainer, scopeID);
                        return image;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the centre of the object's bounding box scaled by its scope image's pixel size.
        /// If no object matches, the freshly constructed Point3D comes back unchanged.
        /// </summary>
        public static calnera.objectstore.math.Point3D getAnnotationCenterPointP(Document document, long id)
        {
            calnera.objectstore.math.Point3D centerP = new calnera.objectstore.math.Point3D();
            Selection selection = new Selection();
            selection.SetId(id);
            // load bounds+scope parts
            selection.SetParts(calnera.objectstore.ObjectParts.Bounds | calnera.objectstore.ObjectParts.Scope);
            using (IObjectStore store = DocumentObjectStore.GetStore(document, false).CreateStore())
            {
                using (IEnumerator<ObjectInfo> objectEnumerator = ObjectStoreHelper.LoadObjects(store, selection).GetEnumerator())
                {
                    // Every matching object overwrites centerP, so when several match, the last
                    // one enumerated wins.
                    while (objectEnumerator.MoveNext())
                    {
                        ObjectInfo objectInfo = objectEnumerator.Current;
                        ScopeID scopeID = new ScopeID(objectInfo.Scope);
                        IImage5D image = ScopeIDExtensions.GetImage(store, document.ImageContainer, scopeID);
                        calnera.objectstore.ObjectBounds box = objectInfo.Bounds;
                        // Midpoint of the box along each axis times the pixel size; for example X1
                        // 10 and X2 20 with pixel size 0.5 give 15 * 0.5 = 7.5.
                        centerP.X = (box.X1 + box.X2) / 2 * image.PixelSize.X;
                        centerP.Y = (box.Y1 + box.Y2) / 2 * image.PixelSize.Y;
                        centerP.Z = (box.Z1 + box.Z2) / 2 * image.PixelSize.Z;
                    }
                }
            }
            return centerP;
        }
    }
}
