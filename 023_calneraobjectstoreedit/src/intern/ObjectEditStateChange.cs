/*
 * Result of an edit action's Redo or Undo, carrying the edit objects it modified in a public
 * array.
 */
namespace calnera.objectstore.edit.intern
{
    public class ObjectEditStateChange
    {
        public IObjectEditSupport[] ModifiedObjects;

        public ObjectEditStateChange(params IObjectEditSupport[] modifiedObjects)
        {
            ModifiedObjects = modifiedObjects;
        }
    }
}
