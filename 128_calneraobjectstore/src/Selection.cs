/*
 * Mutable description of which stored objects to select: explicit ids, tag ids or tag names with a
 * matching mode, scope, bounds, object types, parents and the object parts to load. Several values
 * can only be changed through their Set methods, and Clone gives the copy its own bounds while
 * sharing the arrays.
 */
using calnera.objectstore.geometry;
using calnera.objectstore.internals;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore
{
    public class Selection
    {

        public static readonly int AllTagsLimit = 100;

        public long[] Ids { get; set; }
        public long[] TagIds { get; private set; }
        public string[] TagNames { get; private set; }

        public TagSelectionMode TagMode { get; set; }
        public ScopeID? ScopeId { get; private set; }
        public SelectionBounds Bounds { get; private set; }
        public int[] ObjectTypes { get; set; }

        public ObjectParts Parts { get; set; }
        public long[] ParentIds { get; set; }
        public bool RequireChildren { get; set; }

        public void SetId(long id)
        {
            Ids = new long[] { id };
        }

        /// <summary>
        /// Keeps the caller's array itself, so later changes to that array also change this
        /// selection.
        /// </summary>
        public void SetIdRange(long[] range)
        {
            Ids = range;
        }

        /// <summary>
        /// Copies the sequence into a new array, enumerating it once here.
        /// </summary>
        public void SetIdRange(IEnumerable<long> range)
        {
            Ids = range.ToArray();
        }

        /// <summary>
        /// SetTagIds and SetTags each clear the other list, so through these methods tags are
        /// selected either by id or by name, never both.
        /// </summary>
        public void SetTagIds(long[] tagIds)
        {
            this.TagIds = tagIds;
            this.TagNames = null;
        }

        public void SetTags(string[] tagsNames)
        {
            this.TagIds = null;
            this.TagNames = tagsNames;
        }

        public void SetScope(ScopeID scopeId)
        {
            this.ScopeId = scopeId;
        }

        public void SetBounds(SelectionBounds bounds)
        {
            Bounds = bounds;
        }

        public void SetParts(ObjectParts parts)
        {
            this.Parts = parts;
        }


        /// <summary>
        /// The arrays are shared with the clone, so changing an element of one selection's array
        /// shows in the other; Bounds alone is rebuilt as a new SelectionBounds.
        /// </summary>
        public Selection Clone()
        {
            Selection selection = new Selection()
            {
                TagIds = TagIds,
                TagNames = TagNames,
                Ids = Ids,
                Parts = Parts,
                ScopeId = ScopeId,                
                ParentIds = ParentIds,
                ObjectTypes = ObjectTypes,
                TagMode = TagMode
            };

            if (Bounds != null)
                selection.SetBounds(new SelectionBounds()
                {
                    X1 = Bounds.X1,
                    X2 = Bounds.X2,
                    Y1 = Bounds.Y1,
                    Y2 = Bounds.Y2,
                    Z1 = Bounds.Z1,
                    Z2 = Bounds.Z2,
                    T1 = Bounds.T1,
                    T2 = Bounds.T2
                });

            return selection;
        }

    }
}
