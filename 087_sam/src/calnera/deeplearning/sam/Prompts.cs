/*
 * Defines the prompt types that turn a rectangle or a set of points into the flat coordinate and
 * label arrays the SAM decoder takes, plus a container tying an embedding tensor to its image
 * plane and source area. SamEmbeddings picks a uniform scale that fits the area's longer side into
 * SamUtil.ImageSize and recomputes ScaledArea whenever a scale changes. SamGpuSupport carries the
 * GPU choice and queries CUDA devices on demand.
 */
using System;
using System.Drawing;
using System.Linq;

namespace calnera.deeplearning.sam
{
    public class SamRectanglePrompt : ISamPrompt
    {
        public SamRectanglePrompt(Rectangle rect)
        {
            Rect = rect;
        }

        public Rectangle Rect { get; }

        /// <summary>
        /// Returns two corner points: coordinates are left, top, right, bottom, and labels 2 and 3
        /// mark them as box corners rather than clicks; Right and Bottom are X+Width and Y+Height.
        /// </summary>
        public int GetData(out float[] pointCoords, out float[] pointLabels)
        {
            pointCoords = new float[] { Rect.Left, Rect.Top, Rect.Right, Rect.Bottom };
            pointLabels = new float[] { 2, 3 };

            return 2;
        }
    }

    public class SamPointPrompt : ISamPrompt
    {
        /// <summary>
        /// At least one inside point is required; the optional outside point adds one background
        /// point.
        /// </summary>
        public SamPointPrompt(Point[] insidePoints,  Point? outsidePoint = null)
        {
            if (insidePoints == null || insidePoints.Length == 0) { throw new System.ArgumentException("insidePoints"); }

            InsidePoints = insidePoints;
            OutsidePoint = outsidePoint;
        }

        public Point[] InsidePoints { get; }

        public Point? OutsidePoint { get; }

        /// <summary>
        /// Lays points out as x,y pairs with label 1 for each inside point and label 0 for the
        /// outside point, placed last. For inside (10,20) and (30,40) plus outside (5,5), count is
        /// 3, coords are [10,20,30,40,5,5] and labels [1,1,0].
        /// </summary>
        public int GetData(out float[] pointCoords, out float[] pointLabels)
        {
            var count = InsidePoints.Length;
            if (OutsidePoint.HasValue) { count++; }

            pointCoords = new float[count * 2];
            pointLabels = new float[count];

            for (int i = 0; i < InsidePoints.Length; i++)
            {
                pointCoords[i * 2] = InsidePoints[i].X;
                pointCoords[i * 2 + 1] = InsidePoints[i].Y;
                pointLabels[i] = 1;
            }

            if (OutsidePoint.HasValue)
            {
                pointCoords[pointCoords.Length - 2] = OutsidePoint.Value.X;
                pointCoords[pointCoords.Length - 1] = OutsidePoint.Value.Y;
                pointLabels[pointLabels.Length - 1] = 0;
            }

            return count;
        }
    }

    public class SamEmbeddings
    {
        /// <summary>
        /// An m_scaleY of 0 means no separate vertical scale; ScaleY then falls back to m_scaleX.
        /// </summary>
        double m_scaleX = 1;
        double m_scaleY;
        System.Drawing.Rectangle m_scaledArea;

        public Microsoft.ML.OnnxRuntime.Tensors.Tensor<float> Tensor;

        public SamEmbeddings(int plane, Rectangle area)
        {
            Plane = plane;
            Area = area;

            // Takes the smaller ratio so the whole area fits: an area 2000 wide and 1000 tall
            // gives ImageSize/2000 for both axes. Setting Scale runs Update, which is why Area is
            // assigned first.
            double scaleWidth = (double)SamUtil.ImageSize / area.Width;
            double scaleHeight = (double)SamUtil.ImageSize / area.Height;
            var scale = Math.Min(scaleWidth, scaleHeight);

            Scale = scale;
        }

        public bool IsEmpty => Tensor == null || Tensor.Length == 0;

        public int Plane { get; internal set; }

        public Rectangle Area { get; internal set; }

        public int AreaOffsetX => Area.X;

        public int AreaOffsetY => Area.Y;

        public Point AreaOffset => Area.Location;

        public double ScaleX
        {
            get => m_scaleX;
            set
            {
                m_scaleX = value;
                Update();
            }
        }

        public double ScaleY
        {
            get => m_scaleY == 0 ? m_scaleX : m_scaleY;
            set
            {
                m_scaleY = value;
                Update();
            }
        }

        public double Scale
        {
            get => m_scaleX;
            set
            {
                m_scaleX = value;
                m_scaleY = 0;
                Update();
            }
        }

        public Rectangle ScaledArea => m_scaledArea;

        public int ScaledOffsetX => ScaledArea.X;
        public int ScaledOffsetY => ScaledArea.Y;

        public Point ScaledOffset => ScaledArea.Location;

        /// <summary>
        /// Scales the origin with floor and the size with ceiling: Area (101, 50, 2000, 1000) at
        /// scale 0.5 gives (50, 25, 1000, 500). An empty Area yields an empty ScaledArea.
        /// </summary>
        private void Update()
        {
            if (Area.IsEmpty)
            {
                m_scaledArea = Rectangle.Empty;
                return;
            }

            int scaledX = (int)Math.Floor(ScaleX * Area.X);
            int scaledY = (int)Math.Floor(ScaleY * Area.Y);
            int scaledWidth = (int)Math.Ceiling(ScaleX * Area.Width);
            int scaledHeight = (int)Math.Ceiling(ScaleY * Area.Height);

            m_scaledArea = new Rectangle(scaledX, scaledY, scaledWidth, scaledHeight);
        }
    }

    public class SamGpuSupport
    {
        private Microsoft.Extensions.Logging.ILogger m_logger = Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

        public static SamGpuSupport None = new SamGpuSupport(false);
        public static SamGpuSupport Default = new SamGpuSupport(true);

        public SamGpuSupport(bool enabled, Guid? gpuDeviceUuid = null)
        {
            Enabled = enabled;
            DeviceUuid = gpuDeviceUuid;
        }

        public bool Enabled { get; }
        public Guid? DeviceUuid { get; }

        /// <summary>
        /// Zero when GPU support is off; otherwise the global memory of the first CUDA device
        /// meeting the required compute capabilities, restricted to DeviceUuid when one is set.
        /// </summary>
        public long DeviceMemory
        {
            get
            {
                if (!Enabled)
                {
                    return 0;
                }

                return cudaManagement.CudaSupport.EnumerateDevices(cudaManagement.CudaSupport.RequiredONNXComputeCapabilities, m_logger)
                                                 .Where(x => !DeviceUuid.HasValue || x.Uuid.Equals(DeviceUuid))
                                                 .FirstOrDefault().GlobalMemory;
            }
        }

        /// <summary>
        /// Null when GPU support is off; otherwise the id the CUDA helper resolves from DeviceUuid
        /// and the required compute capabilities.
        /// </summary>
        public int? DeviceId
        {
            get
            {
                if (!Enabled)
                {
                    return null;
                }

                return cudaManagement.CudaSupport.GetFirstOrDefaultCudaDeviceId(DeviceUuid, cudaManagement.CudaSupport.RequiredONNXComputeCapabilities, m_logger);
            }
        }
    }
}
