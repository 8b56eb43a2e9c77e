/*
 * Wraps a VoxelStorage so Python operation scripts can query its bounds, channel count, pixel type
 * code and pixel size, and can read or write voxel data one z plane at a time. The Python code
 * attached to the attributes turns a (start, size) tuple into a Bounds3D, prepares or checks a
 * buffer, and forwards the call through CallRemote. The C# methods fill or drain a flat byte
 * buffer plane by plane. The constructor offsets are added to every coordinate those two methods
 * use, shifting script coordinates into storage coordinates. An interface for Python scripting
 * operations is declared alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using calnera.analysis.core;
using calnera.analysis.runner;

using TeltaTec.Scripting;
using calnera.ImageAbstraction;
using System.Drawing;
using ObjectStore;
using ObjectStore.Scripting;
using TeltaTec.CS;
using Newtonsoft.Json.Linq;
using calnera.core;
using Bounds4D = TeltaTec.Scripting.Bounds4D;
using PixelTypeInfo = calnera.ImageAbstraction.IPixelTypeInformation;

namespace calnera.analysis.operations.python
{
    [ScriptingType("calnera_operation.VoxelStorage")]
    [ScriptingDoc("This class represents a voxel storage. It can be an operation's input or output. It encapsulates a voxel storage object in order to read and write image data.")]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    [ScriptingImport("typing")]
    [ScriptingImport("numpy")]
    [ScriptingImport("array")]
    [ScriptingImport("math")]
    public class PyVoxelStorage : IPyStorage

    {
        /// <summary>
        /// Wrapped storage; every property value and every read or write goes through it.
        /// </summary>
        readonly VoxelStorage storage;
        /// <summary>
        /// Offsets are added to x, y, z and t before the storage is addressed: with xOffset 10, a
        /// region starting at x1 0 reads storage column 10. The bounds and complete_bounds
        /// properties return storage bounds without applying them.
        /// </summary>
        readonly int xOffset;
        readonly int yOffset;
        readonly int zOffset;
        readonly int tOffset;
        /// <summary>
        /// Offsets default to zero, in which case coordinates pass through unchanged.
        /// </summary>
        public PyVoxelStorage(VoxelStorage storage, int xOffset = 0, int yOffset = 0, int zOffset = 0, int tOffset = 0)
        {
            this.storage = storage;
            this.xOffset = xOffset;
            this.yOffset = yOffset;
            this.zOffset = zOffset;
            this.tOffset = tOffset;
        }

        /// <summary>
        /// Returns a Bounds4D object representing the bounds provided by the Input ROI operation.
        /// </summary>
        /// <returns>The 4D bounding box for this voxel storage</returns>
        public Bounds4D bounds
        {
            [ScriptingDoc("Returns a Bounds4D object representing the bounds provided by the Input ROI operation.\r\n\r\n:return: The 4D bounding box for this voxel storage")]
            get
            {
                // Copies all eight coordinates of the storage's cropped bounds into the scripting
                // Bounds4D type field by field.
                var cb = storage.Extent.CroppedBounds;
                return new Bounds4D { X1 = cb.X1, X2 = cb.X2, Y1 = cb.Y1, Y2 = cb.Y2, Z1 = cb.Z1, Z2 = cb.Z2, T1 = cb.T1, T2 = cb.T2 };
            }
        }

        public Bounds4D complete_bounds
        {
            [ScriptingHiddenAPI]
            get
            {
                // Same copy as bounds, but from the complete rather than the cropped bounds.
                var cb = storage.Extent.CompleteBounds;
                return new Bounds4D { X1 = cb.X1, X2 = cb.X2, Y1 = cb.Y1, Y2 = cb.Y2, Z1 = cb.Z1, Z2 = cb.Z2, T1 = cb.T1, T2 = cb.T2 };
            }
        }

        public int channel_count
        {
            [ScriptingDoc("Returns an integer value representing the number of channels.\r\n\r\n:return: The number of channels ")]
            get
            {
                // The channel count is the length of the channel id array that read_imagedata and
                // write_imagedata index with their channel argument.
                return storage.Extent.Channels.Length;
            }
        }

        public string pixel_type
        {
            [ScriptingDoc("Returns a string representing the pixel type of the data. It is a python-recognizable string.\r\n\r\n:return: The pixel type")]
            get
            {
                // Maps the storage pixel type to a Python array-module type code: 'B' unsigned
                // 8-bit, 'H' unsigned 16-bit, 'I' unsigned 32-bit, 'f' 32-bit float. Numpy also
                // accepts these codes as dtype strings.
                switch (storage.Extent.PixelType)
                {
                    case PixelType.Uint8:
                        return 'B'.ToString();
                    case PixelType.Uint16:
                        return 'H'.ToString();
                    case PixelType.Uint32:
                        return 'I'.ToString();
                    case PixelType.Float32:
                        return 'f'.ToString();
                    default:
                        // Any other pixel type has no code here and raises ArgumentException.
                        throw new ArgumentException("Unsupported PixelType.");
                }

            }
        }

        public calnera.ImageAbstraction.PixelSize pixel_size
        {
            [ScriptingDoc("Returns the pixel size of the data.\r\n\r\n:return: A tuple representing the pixel sizes in x, y, and z directions")]
            get
            {
                // Returned as stored, with no offset or unit change.
                return storage.Extent.PixelSize;
            }
        }

        /// <summary>
        /// In the Python wrapper, a tuple region is expanded with inclusive ends. For example,
        /// start (10, 20, 3) with size (100, 50) gives x2 109, y2 69 and z2 = z1 = 3. Only x, y and
        /// z are sent, so the t of a Bounds4D is dropped. With no buffer, a numpy array of shape
        /// (z, y, x) is allocated, or (y, x) when z1 equals z2, which matches the plane-after-plane
        /// byte layout filled here.
        /// </summary>
        [ScriptingDoc("Reads the image data. It returns a typed two or three-dimensional array of the intensity data for a given region, channel, and time point.\r\n\r\n:param region: Bounds describing the region to read the image data from. For a 2D region, set z1 and z2 to the plane of interest. You can also provide a tuple of (start, size) as region. Start is the starting point of a bounds and must be 3D (x, y, z). Size can be a tuple of (size_x, size_y, size_z) or a tuple of (size_x and size_y). In case of the latter, size_z is considered to be 1. If a Bounds4D is provided, the t dimension is ignored.\r\n:type region: Union[calnera_core.Bounds3D, calnera_core.Bounds4D, tuple]\r\n:param channel: Channel (0-based index)\r\n:type channel: int\r\n:param timepoint: Time point (0-based index)\r\n:type timepoint: int\r\n:param buffer: Buffer to be filled with intensity data. If None is given the function will return a numpy array. Defaults to None.\r\n:type buffer: Union[array.array, numpy.array, bytearray, None]\r\n:return: A typed array filled with input intensity data\r\n:rtype: Union[array.array, ndarray, bytearray]")]
        [ScriptingCustomCode("def read_imagedata(self, region: typing.Union[calnera_core.Bounds3D, calnera_core.Bounds4D, tuple], channel: int, timepoint: int, buffer = None) -> typing.Union[None, 'array', 'ndarray']:", @"            
    #it MUst moveto the class init
    supported_types = ['array', 'ndarray', 'bytearray']

    pixeltype = self.get_pixel_type()
    
    if isinstance(region, tuple) and len(region) == 2:
        (start, size) = region
        region = calnera_core.Bounds3D()
        
        if len(start) == 3:
            (region.x1, region.y1, region.z1) = start
        else:
            raise Exception('start coordinates of input region must have three elements (x, y, z)')
        if len(size) == 2:
            (region.x2, region.y2) = (start[0] + size[0] -1, start[1]+size[1]-1)
            region.z2 = region.z1
        elif len(size) == 3 and size[2] > 0:
            (region.x2, region.y2, region.z2) = (start[0] + size[0] -1, start[1]+size[1]-1, start[2]+size[2]-1)
        else:
            raise Exception('size of input region can only have two or three elements, (x, y) or (x, y, z > 0). In case of two elements z is considered to be 1.')
    elif isinstance(region, calnera_core.Bounds3D) or isinstance(region, calnera_core.Bounds4D):
        pass
    else:
        raise Exception('Invalid type for argument region. It can only be a Bounds3D or a tuple of two tuples (start, size)!')
                
        
    if buffer is None:
        size = (region.z2 - region.z1 + 1, region.y2 - region.y1 + 1, region.x2 - region.x1 + 1)
        if (region.z1 == region.z2):
            size = (region.y2 - region.y1 + 1, region.x2 - region.x1 + 1)
        buffer = numpy.empty(size, pixeltype)

    else:
        buffer_type = type(buffer).__name__
        if buffer_type not in supported_types:
            raise Exception(""unsupported buffer type"")

    CallRemote.call_on_object(self.instance_id, self.TYPENAME, ""read_imagedata"",
                                [{""X1"":region.x1, ""Y1"":region.y1,""Z1"":region.z1,""X2"":region.x2,""Y2"":region.y2,""Z2"":region.z2}, channel, timepoint], check_return_type = None,
                                raw_output_data_destination = buffer)

    return buffer
")]
        public void read_imagedata(ScriptingRawOutputData buffer, Bounds3D input_region, int channel, int timepoint)
        {
            // Rectangle covering the requested plane area, shifted by the x and y offsets and
            // sized by the region's SizeX and SizeY.
            Rectangle rect = new Rectangle(input_region.X1 + xOffset, input_region.Y1 + yOffset, input_region.SizeX, input_region.SizeY);
            PixelTypeInfo pixelInfo = storage.GetPixelType().Info();
            // Despite its name, this is the byte count of one whole plane. For example, 100 by 50
            // Uint16 pixels give 100 * 50 * 2 = 10000 bytes.
            int pixelSize = rect.Width * rect.Height * pixelInfo.SizeInBytes;
            // Planes are stored back to back: three planes of 10000 bytes need 30000 bytes, with
            // plane k starting at byte 10000 * k.
            buffer.Data = new byte[pixelSize * input_region.SizeZ];
            // An out-of-range channel index throws IndexOutOfRangeException here, before anything
            // is read.
            var channelId = storage.Extent.Channels[channel];
            // One plane-sized typed array is reused for every z plane, so only one such array is
            // allocated per call.
            Array temp = pixelInfo.CreateArray(rect.Width * rect.Height);
            for (int k = 0; k < input_region.SizeZ; k++)
            {
                // Reads plane k of the region at storage depth Z1 + k + zOffset and time timepoint
                // + tOffset.
                storage.ReadChannel(rect,
                                    temp,
                                    0,
                                    timepoint + tOffset,
                                    k + input_region.Z1 + zOffset,
                                    channelId);
                // Copies the plane's raw bytes into its slot in the output buffer.
                Buffer.BlockCopy(temp, 0, buffer.Data, pixelSize * k, pixelSize);
            }
        }

        /// <summary>
        /// In the Python wrapper, the region tuple is expanded exactly as in read_imagedata. The
        /// buffer is never allocated here and must be an array, ndarray or bytearray, otherwise
        /// RuntimeError is raised before the remote call.
        /// </summary>
        [ScriptingDoc("Writes image data back into the output storage\r\n\r\n:param buffer: An array with intensity data. It can be an efficient array(array.array), a numpy array or a bytearray.\r\n:type buffer: Union[array.array, numpy.array, bytearray]\r\n:param region: Bounding box describing the region of interest to write. For a 2D region, set z1 and z2 to the plane of interest. You can also provide a tuple of (start, size) as region. Start is the starting point of a bounds and must be 3D (x, y, z). Size can be a tuple of (size_x, size_y, size_z) or a tuple of (size_x and size_y). In case of the latter, size_z is considered to be 1. If a Bounds4D is provided, the t dimension is ignored.\r\n:type region: Union[calnera_core.Bounds3D, calnera_core.Bounds4D, tuple]\r\n:param channel: int; Channel (0-based index)\r\n:type channel: int\r\n:param timepoint: int; Time point (0-based index)\r\n:type timepoint: int")]
        [ScriptingCustomCode("def write_imagedata(self, buffer, region: typing.Union[calnera_core.Bounds3D, calnera_core.Bounds4D, tuple], channel: int, timepoint: int) -> None:", @"            
    #it MUst moveto the class init
    supported_types = ['array', 'ndarray', 'bytearray']
    
    if isinstance(region, tuple) and len(region) == 2:
        (start, size) = region
        region = calnera_core.Bounds3D()
        if len(start) == 3:
            (region.x1, region.y1, region.z1) = start
        else:
            raise Exception('start coordinates of input region must have three elements (x, y, z)')
        if len(size) == 2:
            (region.x2, region.y2) = (start[0] + size[0] -1, start[1]+size[1]-1)
            region.z2 = region.z1
        elif len(size) == 3:
            (region.x2, region.y2, region.z2) = (start[0] + size[0] -1, start[1]+size[1]-1, start[2]+size[2]-1)
        else:
            raise Exception('size of input region can only have two or three elements, (x, y) or (x, y, z), in case of two elements z is considered to be 1.')
    elif isinstance(region, calnera_core.Bounds3D) or isinstance(region, calnera_core.Bounds4D):
        pass
    else:
        raise Exception(""Invalid region type!"")

    buffer_type = type(buffer).__name__
    if(buffer_type not in supported_types):
        raise RuntimeError('Invalid type for argument region. It can only be a Bounds3D or a tuple of two tuples (start, size)!')

    CallRemote.call_on_object(self.instance_id, self.TYPENAME, ""write_imagedata"",
                                [{""X1"":region.x1, ""Y1"":region.y1,""Z1"":region.z1,""X2"":region.x2,""Y2"":region.y2,""Z2"":region.z2}, channel, timepoint], check_return_type = None,
                                raw_data=buffer)

")]
        public void write_imagedata(ScriptingRawInputData buffer, Bounds3D input_bounds, int channel, int timepoint)
        {
            // Same rectangle and plane byte count as in read_imagedata, so the buffer layout is
            // the same: SizeZ planes back to back.
            Rectangle rect = new Rectangle(input_bounds.X1 + xOffset, input_bounds.Y1 + yOffset, input_bounds.SizeX, input_bounds.SizeY);
            PixelTypeInfo pixelInfo = storage.GetPixelType().Info();
            int pixelSize = rect.Width * rect.Height * pixelInfo.SizeInBytes;

            // Data is a nullable segment, and null means the script sent no bytes at all.
            if (buffer.Data == null)
            {
                throw new ArgumentNullException(nameof(buffer), "Input buffer is null, there is nothing to write into the output storage.");
            }
            // The buffer must hold at least one full plane per z slice. For example, 3 planes of
            // 100 by 50 Uint16 need 30000 bytes. Longer buffers are accepted, and their extra
            // bytes are ignored.
            if (buffer.Data.Value.Count < (pixelSize * input_bounds.SizeZ))
            {
                throw new Exception("Array type/size mistmach. Input buffer doesn't match size/type of the output storage.");
            }
            // Typed staging array for one plane, reused on every iteration.
            Array temp = pixelInfo.CreateArray(rect.Width * rect.Height);
            int index = 0; //no Channel offset
            var channelId = storage.Extent.Channels[channel];
            for (int k = 0; k < input_bounds.SizeZ; k++)
            {
                // Reads plane k from the segment, starting at the segment's own Offset into its
                // backing array.
                Buffer.BlockCopy(buffer.Data.Value.Array, buffer.Data.Value.Offset + pixelSize * k, temp, 0, pixelSize);
                // Writes the staged plane at depth Z1 + zOffset + k and time timepoint + tOffset
                // for the selected channel id.
                storage.WriteChannelData(temp,
                                            index,
                                            rect,
                                            timepoint + tOffset,
                                            input_bounds.Z1 + zOffset + k,
                                            channelId);
            }
        }

        /// <summary>
        /// The extent of the voxel storage (<see cref="Extent"/>)
        /// </summary>
        public Extent Extent
        {
            // Gives C# callers the wrapped extent; the ScriptingIgnore attribute is applied to it.
            [ScriptingIgnore]
            get { return storage.Extent; }
        }

        /// <summary>
        /// The voxel storage (<see cref="VoxelStorage"/>)
        /// </summary>
        public VoxelStorage Storage
        {
            // Gives C# callers the wrapped storage itself; the ScriptingIgnore attribute is
            // applied to it as well.
            [ScriptingIgnore]
            get { return storage; }
        }
    }
}
namespace calnera.analysis.operations.python
{
    /// <summary>
    /// Contract for an operation driven by a Python script; both members have setters, so the path
    /// and parameters can be assigned after the object is created.
    /// </summary>
    public interface IPythonScriptingOperation
    {
        /// <summary>
        /// Python script file path
        /// </summary>
        string ScriptFilePath { get; set; }
        /// <summary>
        /// The optional parameter definitions for the python scripting operation
        /// </summary>
        List<ParameterDefinition> Parameters { get; set; }
    }
}
