/*
 * Exposes segments and their per-plane region masks to the scripting layer, with attributes that
 * name each member and supply the Python wrapper code. PySegment keeps a RegionMask3D that is
 * loaded from the segment's geometries on construction and then edited in memory by add_polygon
 * and remove_polygon, which rasterize a polygon and union it into one plane or subtract it from
 * that plane. Reads go through get_region_mask, which wraps one plane's mask in PyRegionMask. Its
 * scanline methods return flat X1,X2 integer pairs, and the Python wrappers regroup them into
 * tuples. Edits reach the document only through UpdateObjectCore or CreateSpecificObject, which
 * turn every plane of the mask into a RegionMaskGeometry inside a single segment command.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Drawing;

using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore.commands;
using calnera.objectstore;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.scripting;

using TeltaTec.Scripting;

// using Histogram = calnera.objectstore.geometry.Histogram; (not in this code base; nothing of it is used here)

namespace calnera.objectstore.scripting.calnera_objects
{

    /// <summary>
    /// Read-only script view of one 2D region mask, where each row is a list of horizontal runs
    /// given by their start and end x.
    /// </summary>
    [ScriptingType("calnera_objects.RegionMask")]
    [ScriptingDoc("This type represents a region mask. A region mask contains the scanlines of a storage object.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    [ScriptingImport("calnera_core")]
    [ScriptingImport("typing")]
    [ScriptingImport("numpy")]
    class PyRegionMask
    {
        /// <summary>
        /// The wrapped mask, exactly as passed to the constructor and never replaced afterwards.
        /// </summary>
        private RegionMask m_regionMask;

        public PyRegionMask(RegionMask mask)
        {
            m_regionMask = mask;
        }

        /// <summary>
        /// Builds the rectangle from X1/Y1 and SizeX/SizeY, so a mask spanning x 3..7 gives X=3 and
        /// Width=SizeX.
        /// </summary>
        public Rectangle Bounds
        { [ScriptingName("get_bounds")][ScriptingDoc("Gets the 2D bounds of this region mask.\r\n\r\n:return: Bounds of the region mask")] get { return new Rectangle(m_regionMask.Bounds.X1, m_regionMask.Bounds.Y1, m_regionMask.Bounds.SizeX, m_regionMask.Bounds.SizeY); } }

        /// <summary>
        /// The returned rows are indexed from Bounds.Y1, so Python index 0 is the mask's top row
        /// and not absolute y 0. The wrapper pairs elements 2k and 2k+1 of each row into one tuple.
        /// </summary>
        [ScriptingName("get_scanlines")]
        [ScriptingDoc("Gets the scanlines of the region mask as a list.\r\n\r\n:return: An array of array of tuples containing the starting and ending position of each scanline item.\r\n:rtype: list[list[tuple]]")]
        [ScriptingCustomCode("def get_scanlines(self) -> [[tuple]]:", @"            
    scanlines = []
    result = CallRemote.call_on_object(self.instance_id, self.TYPENAME, ""get_scanlines"",
                                [], check_return_type = None)
       
    for i in range(len(result)):
        scanline = []
        scanlinesAtY = result[i]
        for j in range(0, len(scanlinesAtY), 2):
            scanline.append((scanlinesAtY[j], scanlinesAtY[j + 1]))
        scanlines.append(scanline)

    return scanlines
        ")]
        public int[][] get_scanlines()
        {
            // One row for every y in the bounds. A row with no runs becomes an empty array rather
            // than null.
            var list = new int[m_regionMask.Bounds.SizeY][];

            for (int y = 0; y < m_regionMask.Bounds.SizeY; y++)
            {
                var scanLine = new List<int>();
                // Converts the row index back to an absolute y, because GetScanLineAt is addressed
                // in mask coordinates.
                var masks = m_regionMask.GetScanLineAt(y + m_regionMask.Bounds.Y1).Items;
                foreach (var mask in masks)
                {
                    // Runs are flattened as X1 then X2, so a row with runs (2,4) and (9,9) becomes
                    // [2,4,9,9].
                    scanLine.Add(mask.X1);
                    scanLine.Add(mask.X2);                    
                }                
                list[y] = scanLine.ToArray();
            }
            return list.ToArray();
        }

        /// <summary>
        /// Unlike get_scanlines, y is passed through unchanged, so callers give an absolute y.
        /// get_mask relies on this when it loops over bounds.y values.
        /// </summary>
        [ScriptingName("get_scanline")]
        [ScriptingDoc("Gets the scanline for a specific column in this region mask.\r\n\r\n:param y: The y coordinate of interest\r\n:type y: int\r\n:return: An array of tuples representing the requested scanline.\r\n:rtype: list[tuple]")]
        [ScriptingCustomCode("def get_scanline(self, y:int) -> [tuple]:", @"            
    scanline = []
    result = CallRemote.call_on_object(self.instance_id, self.TYPENAME, ""get_scanline"",
                                [y], check_return_type = None)

            
    for i in range(0, len(result), 2):
        scanline.append((result[i], result[i + 1]))

    return scanline
        ")]
        public int[] get_scanline(int y)
        {
            var items = m_regionMask.GetScanLineAt(y).Items;
            // Capacity is two ints per run, matching the X1/X2 pairs appended below.
            var scanline = new List<int>(items.Length * 2);
            foreach (var item in items)
            {
                scanline.Add(item.X1);
                scanline.Add(item.X2);
            }
            return scanline.ToArray();
        }
    }

    /// <summary>
    /// Script wrapper for a segment. Its geometry lives in m_regionMask until one of the
    /// command-building overrides writes it back.
    /// </summary>
    [ScriptingType("calnera_objects.Segment", BaseType = "calnera_objects.StorageObject")]
    [ScriptingDoc("This type represents a segment object. A segment consists of 1 to n polygons. A polygon is the 2 dimensional representation of a segment on a certain plane, although a segment can have several polygons on one plane.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    [ScriptingImport("numpy")]
    [ScriptingImport("array")]
    internal class PySegment : PyStorageObject
    {
        /// <summary>
        /// Per-plane masks keyed by plane index. This is the only geometry state that add, remove
        /// and the command builders read or change.
        /// </summary>
        private RegionMask3D m_regionMask;

        public override bool ChildrenAllowed
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A segment created from scripts starts with no underlying object and an empty mask.
        /// </summary>
        public PySegment() : this(null) { }

        public PySegment(SegmentObject segment) : base(segment)
        {
            // Without geometries there is nothing to load, so an empty 3D mask is used. Later
            // edits therefore never meet a null mask.
            if (segment?.Geometries != null)
            {
                m_regionMask = segment.GetRegionMask();
            }
            else
            {
                m_regionMask = new RegionMask3D();
            }
        }

        [ScriptingName("add_polygon")]
        [ScriptingDoc("Adds a polygon to the segment on a plane.\r\n\r\n:param polygon: Polygon to be added\r\n:param plane: Plane (0-based index)")]
        public void AddPolygon(PyPolygon polygon, int plane)
        {
            // The polygon is rasterized to a 2D mask first, because planes store masks and not
            // polygon objects.
            var mask = new PolygonRegionMaskBuilder().GetRegionMask(polygon.CreatePolygon());
            RegionMaskOperations3D.Union(m_regionMask, mask, plane);
        }

        [ScriptingName("remove_polygon")]
        [ScriptingDoc("Removes a polygon from this segment.\r\n\r\n:param polygon: Polygon to be removed\r\n:param plane: Plane (0-based index)")]
        public void RemovePolygon(PyPolygon polygon, int plane)
        {
            // A plane with no mask is left alone, so removing from an unused plane is a silent
            // no-op.
            if (m_regionMask.Contains(plane))
            {
                var mask = new PolygonRegionMaskBuilder().GetRegionMask(polygon.CreatePolygon());
                // Subtracts the rasterized polygon from the plane's current mask and stores the
                // result back under the same plane.
                m_regionMask.Set(RegionMaskOperations.Difference(m_regionMask.GetRegionMask(plane), mask), plane, false);
            }
        }

        [ScriptingName("get_polygons")]
        [ScriptingDoc("Gets all polygons of this segment for a given plane.\r\n\r\n:param plane: Plane (0-based index)")]
        public PyPolygon[] GetPolygons(int plane)
        {
            // Polygons are traced from the stored mask, not taken from the PyPolygon objects given
            // to add_polygon. The default token means this call cannot be cancelled.
            Polygon[] polygons = RegionMaskToPolygonBuilder.GetPolygons(m_regionMask.GetRegionMask(plane), false, default(CancellationToken));
            List<PyPolygon> list = new List<PyPolygon>();
            foreach (var polygon in polygons)
            {
                // Each traced polygon is tagged with the plane it came from.
                var p = new PolygonGeometry(polygon, plane);
                list.Add(new PyPolygon(p));
            }
            return list.ToArray();
        }

        [ScriptingName("get_all_planes")]
        [ScriptingDoc("Gets all planes in which this segment has polygons.\r\n\r\n:return: List of all planes (0-based index) containing the segement's polygons.")]
        public int[] GetAllPlanes()
        {
            // Lists only planes that have an entry in the mask collection, in that collection's
            // order.
            return m_regionMask.RegionMasks.Select(kvp => kvp.Key).ToArray();
        }

        public override string ToString()
        {
            string s = "Segment[" + m_id.ToString() + "]:{";

            // With mask planes 2 to 4 and id 5 this yields "Segment[5]:{Z1=2, Z2=4}". An empty
            // mask yields "Segment[5]:{}".
            if (m_regionMask.SizeZ > 0)
            {
                int z1 = m_regionMask.Z1;
                int z2 = m_regionMask.Z2;
                s += "Z1=" + z1.ToString() + ", Z2=" + z2.ToString();
            }

            s += "}";

            return s;
        }


        [ScriptingName("get_region_mask")]
        [ScriptingDoc("Gets the region mask of this object for a plane.\r\n\r\n:param plane: Plane (0-based index)\r\n:return: Region mask of the object for the given plane")]
        public PyRegionMask GetRegionMask(int plane)
        {
            // The wrapper shares the plane's RegionMask object returned here.
            RegionMask rM = m_regionMask.GetRegionMask(plane);
            return new PyRegionMask(rM);
        }

        /// <summary>
        /// The C# body is empty, and all work happens in the Python wrapper. It accepts array.array
        /// or a numpy array shaped (height, width) and fills pixels covered by the plane's runs
        /// with value, clipping each run to the bounds. With bounds.x=10 and width=5, a run (8,12)
        /// is clipped to 10..12 and written to columns 0..2. A run lying fully outside gives start
        /// &gt; end, so nothing is written. For array.array the filled copy is written back into
        /// the buffer.
        /// </summary>
        [ScriptingName("get_mask")]
        [ScriptingDoc("Gets the 2D mask of an object for a plane and fills the given buffer with it.\r\n\r\n:param buffer: The 2D buffer of type array.array or numpy array to be filled with the mask data (binary or labeled). The buffer has to have the correct type and size.\r\n:type buffer: Union['array','ndarray']\r\n:param plane: Plane (0-based index)\r\n:type plane: int\r\n:param bounds: Bounds of the given array.\r\n:type bounds: calnera_core.Bounds2D\r\n:param value: Value with which to fill the the mask. Defaults to 1.\r\n:type value: int")]
        [ScriptingCustomCode("def get_mask(self, buffer: typing.Union['array','ndarray'], plane: int, bounds: calnera_core.Bounds2D, value = 1) -> None:", @"    
    #it MUst moveto the class init
    supported_types = ['array', 'ndarray']

    buffer_type = type(buffer).__name__
    if (buffer_type not in supported_types):
        raise RuntimeError('unsupported arraytype')
        
    if buffer_type == 'array':
        pixel_type = buffer.typecode
        output = numpy.array(buffer)
        if output.size != bounds.height * bounds.width:
            raise RuntimeError('Buffer and bounds 2D must be compatible.')
        output = output.reshape(bounds.height, bounds.width)
    
    else:
        output = buffer
        if output.shape != (bounds.height, bounds.width):
            raise RuntimeError('Buffer must have the same size as the given bounds 2D.')

    regionMask = self.get_region_mask(plane)
    x1 = bounds.x
    y1 = bounds.y
    y2 = bounds.y + bounds.height - 1
    x2 = bounds.x + bounds.width - 1

    for y in range(y1, y2 + 1, 1):
        scanline = regionMask.get_scanline(y)
        for item in scanline:
            start = max(item[0], x1)
            end = min(item[1], x2)
            for x in range(start, end + 1, 1):
                output[y-y1][x-x1] = value
    
    if(buffer_type == 'array'):
        buffer[:] = array.array(pixel_type, output.flatten())[:]

        ")]
        public void get_mask(object buffer, int plane, Rectangle bounds, int value = 1)
        {
        }

        /// <summary>
        /// Sends the current in-memory mask to an existing segment as one edit command.
        /// </summary>
        [ScriptingIgnore]
        protected override List<Command> UpdateObjectCore(Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            List<Command> commands = new List<Command>();
            List<Geometry> geometries = new List<Geometry>();
            // One RegionMaskGeometry per stored plane, so every plane, including any emptied by
            // remove_polygon, is included.
            foreach (var kvp in m_regionMask.RegionMasks)
            {
                geometries.Add(new RegionMaskGeometry(kvp.Value, kvp.Key));
            }

            commands.Add(new EditSegmentCommand(document, m_id, geometries));

            return commands;
        }

        /// <summary>
        /// Builds the create command from the same per-plane geometries as an update.
        /// </summary>
        [ScriptingIgnore]
        protected override AbstractCreateObjectCommand CreateSpecificObject(Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            List<Geometry> list = new List<Geometry>();
            foreach (var kvp in m_regionMask.RegionMasks)
            {
                list.Add(new RegionMaskGeometry(kvp.Value, kvp.Key));
            }

            // The new segment is placed at m_bounds.T1 and given the script-side name.
            return new CreateSegmentCommand(document, list, m_bounds.T1)
            {
                Name = m_name
            };
        }
    }
}
