/*
 * Warms up the SQLite object store by building a throwaway in-memory store, inserting and reading
 * back one object, then closing it without saving and disposing the factory.
 */
using System.Linq;

namespace calnera.objectstore.sqlite
{
    public static class ObjectStoreService
    {
        public static void PreloadService()
        {
            var factory = ObjectStoreFactory.FromMemory();
            using (IObjectStoreCommands objectStoreCommands = factory.CreateCommands())
            {
                objectStoreCommands.InsertObject(new SegmentObject());
                objectStoreCommands.GetObjects().ToList();
            }
            factory.Close(false);
            factory.Dispose();
        }
    }
}
