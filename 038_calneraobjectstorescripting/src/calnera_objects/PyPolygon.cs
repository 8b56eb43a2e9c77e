/*
 * Holds a polygon's outer contour and its holes as editable lists of 2D integer points, copied
 * from a PolygonGeometry or starting empty. Getters return array copies of these lists, and
 * setters replace them and set the edited flag. CreatePolygon builds a new Polygon from the lists
 * only when something was edited, and otherwise returns the geometry's own Polygon. Unlike the
 * other wrapper types here, this class declares no scripting base type and has no storage-object
 * lifecycle.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TeltaTec.Scripting;
using calnera.objectstore.commands;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.browser.commands;

namespace calnera.objectstore.scripting.calnera_objects
{
    [ScriptingType("calnera_objects.Polygon")]
    [ScriptingDoc("This type represents a polygon in calnera Pro. A polygon consists of one contour and 0 to n holes.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    class PyPolygon
    {
        /// <summary>
        /// Source geometry; it supplies the id and, while nothing was edited, the polygon that
        /// CreatePolygon returns.
        /// </summary>
        private PolygonGeometry m_polygon;

        /// <summary>
        /// Set by either setter; it decides whether CreatePolygon rebuilds from the lists.
        /// </summary>
        private bool m_isEdited;

        private List<Point> m_contour;

        /// <summary>
        /// Each inner list is one hole; the list is empty when the geometry has no holes.
        /// </summary>
        private List<List<Point>> m_holes;

        public PyPolygon()
        {
            m_polygon = new PolygonGeometry(new Polygon(),0);
            m_contour = new List<Point>();
            m_holes = new List<List<Point>>();
        }

        public PyPolygon(PolygonGeometry polygon)
        {
            m_polygon = polygon;
            m_contour = new List<System.Drawing.Point>();
            m_holes = new List<List<System.Drawing.Point>>();

            // Points are converted from the geometry's point type to System.Drawing.Point, with
            // each X/Y value copied as it is.
            foreach (var point in polygon.Polygon.Contour)
            {
                m_contour.Add(new System.Drawing.Point(point.X,point.Y));
            }

            // A null hole collection is treated as no holes, so m_holes stays an empty list.
            if (polygon.Polygon.Holes != null)
            {
                foreach (var hole in polygon.Polygon.Holes)
                {
                    List<System.Drawing.Point> tempHole = new List<Point>();
                    m_holes.Add(tempHole);
                    foreach (var point in hole)
                    {
                        tempHole.Add(new Point(point.X, point.Y));
                    }
                }
            }
        }

        [ScriptingName("get_id")]
        [ScriptingDoc("Gets the id of this polygon.\r\n\r\n" +
                      ":return: The polygon's id")]
        public long GetId()
        {
            return m_polygon.Id;
        }

        [ScriptingName("get_contour")]
        [ScriptingDoc("Gets the contour of this polygon, which is an array of Points.\r\n\r\n:return: A Point2D array describing the polygon's contour")]
        public Point[] GetContour()
        {
            // Returns a new array, so changes the caller makes to it do not reach the stored
            // contour until set_contour is called.
            return m_contour.ToArray();
        }

        [ScriptingName("set_contour")]
        [ScriptingDoc("Sets the contour for this polygon.\r\n\r\n" +
                      ":param contour: A Point2D array describing the new contour for the polygon.")]
        public void SetContour(System.Drawing.Point[] contour)
        {
            // The array is copied into a new list, so later changes to the caller's array have no
            // effect here.
            m_contour = contour.ToList();
            m_isEdited = true;
        }

        [ScriptingName("get_holes")]
        [ScriptingDoc("Gets the holes of this polygon, which is an array of array of points.\r\n\r\n" +
                      ":return: An array of Point2D-arrays")]
        public Point[][] GetHoles()
        {
            if (m_holes == null)
            {
                return new Point[0][];
            }
            // Each hole is copied into its own array; for a polygon with two holes of 4 and 6
            // points, the result has two arrays of length 4 and 6.
            Point[][] holes = new Point[m_holes.Count][];
            for (var i = 0; i < m_holes.Count; i++)
            {
                holes[i] = m_holes[i].ToArray();
            }
            return holes;
        }

        [ScriptingName("set_holes")]
        [ScriptingDoc("Sets the holes for this polygon.\r\n\r\n" +
                      ":param holes: An array of Point2D-arrays that represent the holes in the polygon.")]
        public void SetHoles(System.Drawing.Point[][] holes)
        {
            // The old holes are removed before the new ones are read, so the holes argument must
            // not be null.
            m_holes.Clear();
            foreach (var hole in holes)
            {
                m_holes.Add(hole.ToList());
            }
            m_isEdited = true;
        }

        public override string ToString()
        {
            return "Polygon:{" + m_contour + "}";
        }

        [ScriptingIgnore]
        public Polygon CreatePolygon()
        {
            Polygon createdPolygon = new Polygon();
            // When edited, both contour and holes are rebuilt from the lists, so a part that was
            // never set still carries over the values loaded from the geometry.
            if (m_isEdited) //if edited then create polygon from contour/holes
            {
                createdPolygon.Contour = new List<Point2D>();
                createdPolygon.Holes = new List<List<Point2D>>();
                foreach (var point in m_contour)
                {
                    createdPolygon.Contour.Add(new Point2D(point.X, point.Y));
                }

                foreach (var hole in m_holes)
                {
                    var tempHole = new List<Point2D>();
                    createdPolygon.Holes.Add(tempHole);
                    foreach (var point in hole)
                    {
                        tempHole.Add(new Point2D(point.X, point.Y));
                    }
                }
            }
            else
            {
                createdPolygon = m_polygon.Polygon;
            }

            return createdPolygon;
        }

        [ScriptingIgnore]
        public List<Command> UpdateGeometry(browser.Document document)
        {
            List<Command> commands = new List<Command>();
            return commands;
        }

        [ScriptingIgnore]
        public override bool Equals(object obj)
        {
            var item = obj as PyPolygon;

            if (item == null)
                return false;

            return (item.m_contour == m_contour) && (item.m_holes == m_holes); 
        }

        [ScriptingIgnore]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
