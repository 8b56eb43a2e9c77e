/*
 * Represents a 4D region given only by its bounds over X, Y, Z and time. UpdateObjectCore copies
 * the current bounds into ObjectBounds and sends an EditRegionCommand only when they differ from
 * the stored object's bounds. CreateSpecificObject maps the bounds to a 2D rectangle plus separate
 * Z and T ranges.
 */
using System.Collections.Generic;
using TeltaTec.Scripting;
using calnera.objectstore.commands;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.browser.commands;

namespace calnera.objectstore.scripting.calnera_objects
{
    [ScriptingType("calnera_objects.Region", BaseType = "calnera_objects.StorageObject")]
    [ScriptingDoc("This type represents a region object. A region can span several time points and is therefore 4-dimensional.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    class PyRegion : PyStorageObject
    {
        /// <summary>
        /// A region is a leaf object and cannot have children.
        /// </summary>
        public override bool ChildrenAllowed => false;

        public PyRegion() : base() {
            // A new region starts with fresh bounds, which setters inherited from the base type
            // then fill in.
            m_bounds = new TeltaTec.Scripting.Bounds4D();
        }

        public PyRegion(RegionObject region) : base(region) { }

        public override string ToString()
        {
            return "Region[" + m_id + "]:{" + m_bounds.ToString() + "}";
        }

        [ScriptingIgnore]
        protected override List<Command> UpdateObjectCore(browser.Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            List<Command> commands = new List<Command>();

            ObjectBounds bounds = new ObjectBounds()
            {
                X1 = m_bounds.X1,
                X2 = m_bounds.X2,
                Y1 = m_bounds.Y1,
                Y2 = m_bounds.Y2,
                Z1 = m_bounds.Z1,
                Z2 = m_bounds.Z2,
                T1 = m_bounds.T1,
                T2 = m_bounds.T2
            };

            // Comparing the full bounds means a change on any axis or time limit produces exactly
            // one edit command; unchanged bounds produce none.
            if (!m_object.Bounds.Equals(bounds))
            {
                // update bounds in object store
                EditRegionCommand editRegion = new EditRegionCommand(document, m_object.Id, bounds);
                commands.Add(editRegion);
            }

            return commands;
        }

        [ScriptingIgnore]
        protected override AbstractCreateObjectCommand CreateSpecificObject(browser.Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            // The width and height are the differences between the coordinates; for example, X1=10
            // and X2=50 give a width of 40.
            System.Drawing.Rectangle crop = new System.Drawing.Rectangle(m_bounds.X1, m_bounds.Y1, m_bounds.X2 - m_bounds.X1, m_bounds.Y2 - m_bounds.Y1);

            return new CreateRegionCommand(document, crop, m_bounds.Z1, m_bounds.Z2, m_bounds.T1, m_bounds.T2) { Name = m_name };
        }
    }
}
