/*
 * Creates a group object in the scope given to the constructor, with one child per given id. Each
 * child carries only its id. When AddChildTags is set, the tags of all children are merged, each
 * tag id once, and copied onto the group. The name is GroupName as given, or "Group" followed by
 * the base suffix.
 */
using calnera.browser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.commands
{
    public class CreateGroupCommand : AbstractCreateObjectCommand
    {
        private readonly long[] m_children;

        public CreateGroupCommand(Document document, ScopeID scopeId, long[] children)
            : base(document)
        {
            m_children = children;
            SetScope(scopeId);
        }

        public string GroupName { get; set; }

        public bool AddChildTags { get; set; }

        public override string getDescription()
        {
            return "Create group";
        }

        protected override StorageObject CreateObject(IObjectStoreCommands commands)
        {
            // Each child is built as a SegmentObject holding only the id, whatever the real type
            // of that object is.
            var obj = new GroupObject
            {
                Children = m_children.Select(id => new SegmentObject { Id = id }).ToList<StorageObject>()
            };

            if (AddChildTags)
            {
                // The set is ordered by tag id, so a tag shared by two children is kept once and
                // the group's tag list comes out in ascending id order.
                var tags = new SortedSet<ObjectTag>(new ObjectTagComparer());

                foreach (var childId in m_children)
                {
                    tags.UnionWith(commands.GetTags(childId));
                }

                obj.Tags = tags.ToList();
            }
            return obj;
        }

        protected override void ApplyNameSuffix(StorageObject model, string nameSuffix)
        {
            // With no GroupName, "Group" gets the base suffix; an explicit GroupName is used as
            // written, with no suffix.
            if (string.IsNullOrEmpty(GroupName))
            {
                model.Name = "Group";
                base.ApplyNameSuffix(model, nameSuffix);
            }
            else
            {
                model.Name = GroupName;
            }
        }

        private class ObjectTagComparer : IComparer<ObjectTag>
        {

            public int Compare(ObjectTag x, ObjectTag y)
            {
                // A null tag sorts before any non-null tag, and two nulls compare equal.
                if (x == null)
                    if (y == null)
                        return 0;
                    else
                        return -1;
                else if (y == null)
                    return 1;
                else
                    return x.Id.CompareTo(y.Id);
            }
        }
    }

}
