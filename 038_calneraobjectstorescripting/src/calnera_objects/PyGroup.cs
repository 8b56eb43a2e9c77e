/*
 * Wraps a group in the object store for scripts and is the only one of these storage types that
 * allows children. Building a new group issues a create command carrying the child ids and the
 * name. Updating an existing group compares the script-side child list with the stored group's
 * children and returns commands to add the missing ids and remove the extra ones. ToString lists
 * the children inline.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_objects;

/// <summary>
/// Original group type for calnera object store
/// </summary>
[ScriptingType("calnera_objects.Group", BaseType = "calnera_objects.StorageObject")]
[ScriptingDoc(
@"This type represents a group object."
)]
[ScriptingTypeScope(TeltaTec.Scripting.ScriptingTypeScope.FullAPI)]
[ScriptingTypeScope(TeltaTec.Scripting.ScriptingTypeScope.OperationAPI)]
internal class PyGroup : PyStorageObject
{
    /// <inheritdoc/>
    public override bool ChildrenAllowed => true;

    /// <summary>
    /// Default ctor
    /// </summary>
    public PyGroup()
    {
    }

    /// <summary>
    /// ctor for existing group
    /// </summary>
    public PyGroup(GroupObject group) : base(group)
    {
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // For example, an id of 7 with children a and b gives "Group[7]:{a, b}", and no children
        // gives "Group[7]:{}".
        string result = "Group[" + m_id.ToString() + "]:{";
        foreach(var child in m_children)
        {
            result += child.ToString() + ", ";
        }
        if (m_children.Count > 0)
        {
            // Drops the trailing ", " left after the last child.
            result = result.Remove(result.Length - 2);
        }
        result += "}";

        return result;
    }

    /// <inheritdoc/>
    [ScriptingIgnore]
    protected override List<Command> UpdateObjectCore(Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
    {
        var group = (GroupObject)m_object;
        var result = new List<Command>();
        // Script-side children are converted to long ids so they can be compared with the ids of
        // the stored group's children.
        var ids = m_children.Select(p => (long)p);
        var oids = group.Children.Select(p => p.Id);
        // For example, script children {1, 2, 3} and stored {2, 4} give add [1, 3] and remove [4].
        var addids = ids.Where(i => !oids.Contains(i)).ToArray();
        var removeids = oids.Where(i => !ids.Contains(i)).ToArray();
        // Both commands are always returned, add before remove, even when their id arrays are
        // empty.
        var add = new AddChildrenCommand(document, m_object.Id, addids);
        result.Add(add);
        var remove = new RemoveChildrenCommand(document, m_object.Id, removeids);
        result.Add(remove);

        return result;
    }

    /// <inheritdoc/>
    [ScriptingIgnore]
    protected override AbstractCreateObjectCommand CreateSpecificObject(Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
    {
        // The new group receives the current child ids and takes the script-side name.
        var command = new CreateGroupCommand(document, scopeId, GetChildrenIds());
        command.GroupName = m_name;

        return command;
    }
}
