/*
 * One reversible edit step, where Redo and Undo each report which edit objects they changed.
 */
namespace calnera.objectstore.edit.intern
{
    internal interface IObjectEditAction
    {
        ObjectEditStateChange Redo();

        ObjectEditStateChange Undo();
    }
}
