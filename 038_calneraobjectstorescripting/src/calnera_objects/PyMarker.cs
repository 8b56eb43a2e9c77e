/*
 * Wraps a stored marker as a scripting object with an integer location and an optional fractional
 * sublocation. Location and sublocation are cached in fields when a marker is loaded; setters
 * change only these fields and set the edited flag. Later, UpdateObjectCore turns the cached state
 * into an EditMarkerCommand, or CreateSpecificObject turns it into a create command. The Python
 * wrappers check the shape of the input and pick the remote method; for example, set_location
 * sends calls with float coordinates to set_locationf.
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
    [ScriptingType("calnera_objects.Marker", BaseType = "calnera_objects.StorageObject")]
    [ScriptingDoc("This type represents a marker object.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    [ScriptingImport("calnera_core")]
    [ScriptingImport("typing")]
    class PyMarker : PyStorageObject
    {
        /// <summary>
        /// Integer location of the marker; for a loaded marker it starts as the X1/Y1/Z1 corner of
        /// the stored bounds.
        /// </summary>
        private Point3D m_location;
        /// <summary>
        /// Fractional offset per axis, kept within [-0.5, 0.5] by both sublocation setters; it is
        /// only meaningful while m_hasSubLocation is true.
        /// </summary>
        private Point3DF m_sublocation;
        /// <summary>
        /// Tells whether m_sublocation holds a value: get_sublocation returns null when false, and
        /// creation then uses the plain marker command instead of the precise one.
        /// </summary>
        private bool m_hasSubLocation;

        /// <summary>
        /// A marker is a leaf object and cannot have children.
        /// </summary>
        public override bool ChildrenAllowed => false;

        public PyMarker() : 
            base()
        {
            m_location = new Point3D();
            m_hasSubLocation = false;
            // A new marker starts at time point 0, which is the T1 that both the create and edit
            // commands pass on.
            m_bounds.T1 = 0;
        }

        public PyMarker(MarkerObject marker) : base(marker)
        {
            // The marker's position is read from the lower corner of its stored bounds.
            m_location = new Point3D
            {
                X = marker.Bounds.X1,
                Y = marker.Bounds.Y1,
                Z = marker.Bounds.Z1
            };

            ICollection<Geometry> geometries = marker.Geometries;
            // A sublocation is loaded only when the first geometry is a PointFGeometry; with no
            // geometries, or a different first geometry, the flag keeps its default of false.
            if (geometries != null && geometries.FirstOrDefault() is PointFGeometry pointFGeom)
            {
                m_hasSubLocation = true;
                m_sublocation = pointFGeom.Location;
            }
        }

        [ScriptingName("get_location")]
        [ScriptingDoc("Gets the location of the marker as a Point3D.\r\n\r\n:return: Point3D")]
        public Point3D GetLocation()
        {
            return m_location;
        }

        [ScriptingDoc("Sets the location of this marker.\r\n\r\n" +
               ":param location: Union[calnera_core.Point3D, tuple]; New location. Can be a Point3D or a tuple of three elements (x, y, z).")]
        [ScriptingCustomCode("def set_location(self, location:typing.Union[calnera_core.Point3D, tuple]) -> None:",
"""	
    if isinstance(location, tuple):
        if len(location) == 3:
            (x, y, z) = location
        else:
            raise RuntimeError("location must be a Point3D or tuple of three elements!")
    elif isinstance(location, calnera_core.Point3D):
        x = location.x
        y = location.y
        z = location.z
    else:
        raise RuntimeError("Invalid input type. location must be a Point3D or tuple of three elements")

    if isinstance(x, float) or isinstance(y, float) or isinstance(z, float):
        CallRemote.call_on_object(self.instance_id, self.TYPENAME, "set_locationf",
                                [{"X":x,"Y":y,"Z":z}], check_return_type = None)
    else:
        CallRemote.call_on_object(self.instance_id, self.TYPENAME, "set_location",
                                [{"X":x,"Y":y,"Z":z}], check_return_type = None)

""")]
        public void set_location(Point3D location)
        {
            // Only the integer location is replaced; an existing sublocation stays attached and is
            // still sent with the next edit or create command.
            m_location = location;
            // The edited flag makes UpdateObjectCore send m_location instead of the bounds corner.
            m_isEdited = true;
        }

        [ScriptingName("set_simple_location")]
        [ScriptingDoc("Sets the location of this marker.\r\n\r\n:param x: " +
               "The x coordinate of the location\r\n:param y: The y coordinate of the location" +
               "\r\n:param z: The z coordinate of the location")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use set_location instead!")]
        public void SetLocation(Int32 x, Int32 y, Int32 z)
        {
            // Replaces the whole location, so the new integer values take the place of the
            // bounds-derived coordinates.
            m_location = new Point3D() { X = x, Y = y, Z = z };
            m_isEdited = true;
        }

        [ScriptingName("set_x")]
        [ScriptingDoc("Sets the x coordinate of this marker's location.\r\n\r\n:param x: " +
               "The x coordinate of the location")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use set_location instead!")]
        public void SetX(Int32 x)
        {
            // Changes a single axis in place; the other two coordinates keep their current values.
            m_location.X = x;
            m_isEdited = true;
        }

        [ScriptingName("set_y")]
        [ScriptingDoc("Sets the y coordinate of this marker's location.\r\n\r\n:param y: " +
               "The y coordinate of the location")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use set_location instead!")]
        public void SetY(Int32 y)
        {
            m_location.Y = y;
            m_isEdited = true;
        }

        [ScriptingName("set_z")]
        [ScriptingDoc("Sets the z coordinate of this marker's location.\r\n\r\n:param z: " +
               "The z coordinate of the location")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use set_location instead!")]
        public void SetZ(Int32 z)
        {
            m_location.Z = z;
            m_isEdited = true;
        }

        [ScriptingDoc("Sets the location of this marker, with fractional precision.\r\n\r\n" +
                      ":param location: The new location\r\n" +
                      ":type location: calnera_core.Point3DF")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use set_location instead!")]
        [ScriptingCustomCode("def set_locationf(self, location:calnera_core.Point3DF) -> None:", 
"""	
    CODE_SNIPPET {name:'deprecate'}
    if isinstance(location, calnera_core.Point3DF):
        x = location.x
        y = location.y
        z = location.z
    else:
        raise RuntimeError("Invalid input type. ")

    CallRemote.call_on_object(self.instance_id, self.TYPENAME, "set_locationf",
                                [{"X":x,"Y":y,"Z":z}], check_return_type = None)

""")]
        public void set_locationf(Point3DF location)
        {
            // Splits the float location into integer and fractional parts, then stores each
            // through the integer setters.
            geometry.Point3D intLoc = default; Point3DF subLoc = default;
            PointFGeometry.SplitMarkerLocation(location.X, location.Y, location.Z, ref intLoc, ref subLoc);
            // The integer part is stored before the fractional range check in SetSubLocation, so a
            // fractional part outside [-0.5, 0.5] throws after the location has already changed.
            SetLocation(intLoc.X, intLoc.Y, intLoc.Z);
            SetSubLocation(subLoc.X, subLoc.Y, subLoc.Z);
        }

        [ScriptingDoc("Returns the sublocation of this marker as a Point3D. The sublocation is the decimal part of the location and is a fraction of a pixel.\r\n\r\n" +
                      ":return: A Point3D representing the sublocation of this marker\r\n:rtype: calnera_core.Point3D")]
        [ScriptingCustomCode("def get_sublocation(self) -> calnera_core.Point3D:",
"""	
    result = CallRemote.call_on_object(self.instance_id, self.TYPENAME, "get_sublocation",
                                [])
    if type(result) is list:
        return calnera_core.Point3D(result[0], result[1], result[2])
    elif result is None:
        return None
    else:
        raise RuntimeError("Invalid type.")
""")]
        public float[] get_sublocation()
        {
            // The result is an array of three floats in x, y, z order; the Python wrapper turns a
            // list into a Point3D and passes None through when no sublocation is set.
            if (m_hasSubLocation)
            {
                return new float[] { m_sublocation.X, m_sublocation.Y, m_sublocation.Z };
            }
            return null;
        }

        [ScriptingDoc("Sets the sublocation of this marker. The sublocation is the decimal part of the location and is a fraction of a pixel. It has to be within the range of [-0.5, 0.5].\r\n\r\n" +
                      ":param sublocation: New sublocation. It can be a Point3D object or a tuple of three elements (x, y, z).\r\n:type sublocation: Union[calnera_core.Point3D, tuple]")]
        [ScriptingCustomCode("def set_sublocation(self, sublocation:typing.Union[calnera_core.Point3D, tuple]) -> None:",
"""	
    if isinstance(sublocation, tuple):
        if len(sublocation) == 3:
            (x, y, z) = sublocation
        else:
            raise RuntimeError("sublocation must be a Point3D or tuple of three elements!")
    elif isinstance(sublocation, calnera_core.Point3D):
        x = sublocation.x
        y = sublocation.y
        z = sublocation.z
    else:
        raise RuntimeError("Invalid input type. sublocation must be a Point3D or tuple of three elements")

    CallRemote.call_on_object(self.instance_id, self.TYPENAME, "set_sublocation",
                                 [{"X":x,"Y":y,"Z":z}], check_return_type = None)

""")]
        public void set_sublocation(Point3DF location)
        {
            // The bounds are inclusive: 0.5 and -0.5 are accepted, 0.51 is rejected. All fields
            // are left unchanged when the check fails.
            if (Math.Abs(location.X) > 0.5 || Math.Abs(location.Y) > 0.5 || Math.Abs(location.Z) > 0.5)
            {
                throw new ArgumentOutOfRangeException(nameof(location), "The allowed range for each coordinate is [-0.5, 0.5].");
            }
            m_sublocation = location;
            m_hasSubLocation = true;
            m_isEdited = true;
        }

        [ScriptingName("set_simple_sublocation")]
        [ScriptingDoc("Sets the sublocation of this marker. The sublocation is the decimal part of the location. It has to be within the range of [-0.5, 0.5].\r\n\r\n" +
                      ":param x: The fractional part of the x coordinate of the location\r\n" +
                      ":param y: The fractional part of the y coordinate of the location\r\n" +
                      ":param z: The fractional part of the z coordinate of the location")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use set_sublocation instead!")]
        public void SetSubLocation(float x, float y, float z)
        {
            // The axes are checked in x, y, z order, and the exception names the first axis that
            // is out of range; nothing is stored unless all three pass.
            if (Math.Abs(x) > 0.5)
            {
                throw new ArgumentOutOfRangeException(nameof(x), "The allowed range is [-0.5, 0.5].");
            }
            if (Math.Abs(y) > 0.5)
            {
                throw new ArgumentOutOfRangeException(nameof(y), "The allowed range is [-0.5, 0.5].");
            }
            if (Math.Abs(z) > 0.5)
            {
                throw new ArgumentOutOfRangeException(nameof(z), "The allowed range is [-0.5, 0.5].");
            }
            m_sublocation = new Point3DF() { X = x, Y = y, Z = z };
            m_hasSubLocation = true;
            m_isEdited = true;
        }

        public override string ToString()
        {
            // Shows the id and the integer location only; the fractional values are never printed,
            // and a sublocation appears only as a suffix.
            string txt = "Marker[" + m_id + "]:{" + m_location.X + ", " + m_location.Y + ", " + m_location.Z + "}";
            if (!m_hasSubLocation)
            {
                return txt;
            }
            else
            {
                return txt + " plus fractional part";
            }
        }

        [ScriptingIgnore]
        protected override List<Command> UpdateObjectCore(browser.Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            List<Command> commands = new List<Command>();

            // Two corners are compared: the one recorded in the stored marker and the one in this
            // object's current bounds.
            MarkerObject marker = m_object as MarkerObject;
            Point3D markerLocation = new Point3D() { X = marker.Bounds.X1, Y = marker.Bounds.Y1, Z = marker.Bounds.Z1 };
            Point3D currentLocation = new Point3D() { X = m_bounds.X1, Y = m_bounds.Y1, Z = m_bounds.Z1 };

            // The command is also emitted when only the bounds or the time point differ. In that
            // case the command carries the moved bounds corner, unless a location was set.
            if (m_isEdited || !markerLocation.Equals(currentLocation) || m_bounds.T1 != marker.Bounds.T1)
            {
                // An explicit setter call takes priority over the bounds. For example, with the
                // stored marker at (5,5,1), bounds moved to (7,5,1) and no setter called, the
                // command carries (7,5,1).
                Point3D location = m_isEdited ? m_location : currentLocation;
                // update location in object store
                EditMarkerCommand editMarkerCmd = new EditMarkerCommand(document, m_id, new geometry.Point3D(location.X, location.Y, location.Z));
                // A sublocation is attached only if one was loaded or set; otherwise the command
                // has no fractional part.
                if (m_hasSubLocation)
                {
                    editMarkerCmd.SubLocation = m_sublocation;
                }

                editMarkerCmd.TimePoint = m_bounds.T1;       // to enable marker to be placed at multiple time points
                commands.Add(editMarkerCmd);
            }

            return commands;
        }

        [ScriptingIgnore]
        protected override AbstractCreateObjectCommand CreateSpecificObject(browser.Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            // Creation uses m_location and not the bounds corner, so a new marker is placed where
            // the location setters put it.
            geometry.Point3D location = new geometry.Point3D(m_location.X, m_location.Y, m_location.Z);
            if (m_hasSubLocation)
            {
                // When a sublocation is present, the precise command gets the fractional
                // components as separate values along with the integer location and time point.
                return new CreatePreciseMarkerCommand(document, location, m_sublocation.X, m_sublocation.Y,m_sublocation.Z, m_bounds.T1) { Name = m_name };
            }
            else
            {
                return new CreateMarkerCommand(document, location, m_bounds.T1) { Name = m_name };
            }
        }
    }
}
