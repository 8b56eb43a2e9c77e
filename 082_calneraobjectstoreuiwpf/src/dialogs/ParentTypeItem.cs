/*
 * Holds a nullable numeric Id and a display Name, both freely settable.
 */
namespace calnera.objectstoreui.wpf.dialogs;

public class ParentTypeItem
{
    public int? Id
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }
}
