/*
 * Represents a 3D polyline as an ordered list of Point3D values, loaded from the first geometry of
 * a Line3DObject or starting empty. set_points replaces the whole list and sets the edited flag.
 * Afterwards, UpdateObjectCore sends the complete point list in an EditLine3DCommand, or
 * CreateSpecificObject uses the list to create a new line. The Python wrapper accepts Point3D
 * objects or 3-tuples and turns each point into an X/Y/Z dictionary before the remote call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaTec.Scripting;
using calnera.objectstore.commands;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.browser.commands;
using Point3D = TeltaTec.Scripting.Point3D;

namespace calnera.objectstore.scripting.calnera_objects
{
    [ScriptingType("calnera_objects.Polyline", BaseType = "calnera_objects.StorageObject")]
    [ScriptingDoc("This type represents a 3D Polyline object. A polyline consists of several Point3D objects.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    [ScriptingImport("typing")]
    class PyPolyline : PyStorageObject
    {
        /// <summary>
        /// Points in line order, with duplicates kept; the order is passed unchanged to the create
        /// and edit commands.
        /// </summary>
        private List<Point3D> m_points = new List<Point3D>();

        /// <summary>
        /// A polyline is a leaf object and cannot have children.
        /// </summary>
        public override bool ChildrenAllowed => false;

        public PyPolyline() : base() { }

        public PyPolyline(Line3DObject polyline) : base(polyline)
        {
            // A polyline loaded without its geometries cannot be read, so loading fails with an
            // ArgumentException instead of giving an empty line.
            if (polyline.Geometries == null)
            {
                throw new ArgumentException("No geometries loaded for Polyline with id: " + m_id
                                            + ". Please make sure to always load polylines with geometries.\n");
            }

            // Only the first geometry is read, and it is cast to Line3DGeometry to get its points.
            foreach (var point in ((Line3DGeometry)polyline.Geometries.FirstOrDefault()).Line)
            {
                m_points.Add(new TeltaTec.Scripting.Point3D()
                {
                    X = point.X,
                    Y = point.Y,
                    Z = point.Z
                });
            }
        }


        [ScriptingName("get_points")]
        [ScriptingDoc("Returns an array of Point3D objects that represent this polyline.\r\n\r\n:return: A Point3D list")]
        public Point3D[] GetPoints()
        {
            // Returns a new array each time, so changing it does not change the polyline.
            return m_points.ToArray();
        }

        [ScriptingName("set_points")]
        [ScriptingDoc("Sets the array of Point3D objects representing this polyline.\r\n\r\n" +
               ":param points: list[Union[calnera_core.Point3D, tuple]]; An array of Point3D objects or an array of tuples (x, y, z).")]
        [ScriptingCustomCode("def set_points(self, points:[Union[calnera_core.Point3D, tuple]]) -> None:",
"""	
	points_f = []
	for point in points:
		if isinstance(point, tuple):
			if len(point) == 3:
				(x, y, z) = point
				point = calnera_core.Point3D(x, y, z)
				
			else:
				raise RuntimeError("point must be a Point3D or tuple of three elements!")
		elif isinstance(point, calnera_core.Point3D):
			pass
		else:
			raise RuntimeError("Invalid input type!")
		points_f.append(point)

	CallRemote.call_on_object(self.instance_id, self.TYPENAME, "set_points", [
			list(map(lambda lambda_param: {"X": lambda_param.x, "Y": lambda_param.y, "Z": lambda_param.z}, points_f))],
                                    check_return_type=None)


""")]
        public void SetPoints(Point3D[] points_f)
        {
            // The whole list is replaced, not merged; passing an empty array gives a polyline with
            // no points.
            m_points = points_f.ToList();
            m_isEdited = true;
        }

        public override string ToString()
        {
            return "Polyline:{" + m_points + "}";
        }

        [ScriptingIgnore]
        public override bool Equals(object obj)
        {
            var item = obj as PyPolyline;

            if (item == null)
                return false;

            // Equality is by the id of the underlying stored object, not by the points, so two
            // wrappers of the same stored line are equal even if their point lists differ.
            return (item.m_object.Id == m_object.Id);
        }

        [ScriptingIgnore]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [ScriptingIgnore]
        protected override AbstractCreateObjectCommand CreateSpecificObject(browser.Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            List<geometry.Point3D> points = new List<geometry.Point3D>();
            foreach (var p in m_points)
            {
                points.Add(new geometry.Point3D(p.X, p.Y, p.Z));
            }
            // Each point is converted to the object-store point type; the time point comes from
            // m_bounds.T1.
            return new CreateLine3DCommand(document, points, m_bounds.T1) { Name = m_name };
        }

        [ScriptingIgnore]
        protected override List<Command> UpdateObjectCore(browser.Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            List<Command> commands = new List<Command>();

            // An edit command is only produced after set_points, and it carries every point, not
            // only the changed ones.
            if (m_isEdited)
            {
                // setter was called, might cause updates
                var newPoints = m_points.Select(p => new geometry.Point3D(p.X, p.Y, p.Z)).ToList();
                EditLine3DCommand editCmd = new EditLine3DCommand(document, m_object.Id, newPoints);

                commands.Add(editCmd);
            }

            return commands;
        }
    }
}
