namespace calnera.analysisoperations.measureFrame
{
    using System.Collections.Generic;
    using System.Reflection;
    using calnera.analysis.core;
    using calnera.objectstore.geometry;

    /// <summary>
    /// Defines the CreateMeasureFramesSettings record, used to configure the behavior of measure frame creation operations.
    /// Includes options for frame creation parameters, frame color, and geometry definitions such as polygons, rectangles and circles.
    /// </summary>
    /// <remarks>
    /// This record contains properties that control whether per-frame or plane-wise frame creation is performed,
    /// whether scope-relative (physical) frames should be handled, whether frames should be maximized or centered,
    /// whether a frame should be created for the entire image, and which color and geometric primitives to use for frames.
    /// The defaults are: PerformPlanewise = true, MaximizeFrames = false, CenterFrames = false, CreateFrameForWholeImage = false, FrameColor = 0 and empty frame lists.
    /// </remarks>
    [Obfuscation]
    public record CreateMeasureFramesSettings
    {
        private readonly bool m_PerformPlanewise;
        private readonly bool m_HasScopeRelativeFrames;
        private readonly bool m_MaximizeFrames;
        private readonly bool m_CenterFrames;
        private readonly bool m_CreateFrameForWholeImage;
        private readonly int m_FrameColor;
        /// <summary>
        /// Rectangles share the Polygon type with free polygons, so only the list they sit in tells
        /// them apart.
        /// </summary>
        private readonly IList<Polygon> m_Polygons;
        private readonly IList<Polygon> m_Rectangles;
        /// <summary>
        /// Circles are held as Bounds2D, so each entry is the box the circle fits in rather than a
        /// centre and radius.
        /// </summary>
        private readonly IList<Bounds2D> m_Circles;

        /// <summary>
        /// Only the plane-wise flag and the three frame lists are set here; every other flag stays
        /// false and FrameColor stays 0, which is what the record-level defaults describe.
        /// </summary>
        public CreateMeasureFramesSettings()
        {
            m_PerformPlanewise = true;
            // The lists start empty rather than null so a settings object built with no
            // initializer can be enumerated at once; an init accessor can still replace them with
            // null.
            m_Polygons = new List<Polygon>();
            m_Rectangles = new List<Polygon>();
            m_Circles = new List<Bounds2D>();
        }

        #region Properties

        /// <summary>
        /// Indicates whether measure frames should be created plane-wise.
        /// </summary>
        /// <remarks>
        /// Default is <see langword="true"/>. If <c>false</c>, measure frames are created per frame.
        /// </remarks>
        public bool PerformPlanewise
        {
            get => m_PerformPlanewise;
            // Init-only, so a changed value needs a new record, for instance through a with
            // expression, rather than a mutation of this one.
            init => m_PerformPlanewise = value;
        }

        /// <summary>
        /// Indicates whether frames are scope-relative, in which case they need to be transformed into absolute coordinates.
        /// </summary>
        /// <remarks>
        /// Default is <see langword="false"/>.
        /// </remarks>
        public bool HasScopeRelativeFrames
        {
            get => m_HasScopeRelativeFrames;
            init => m_HasScopeRelativeFrames = value;
        }


        /// <summary>
        /// Indicates whether only the intersection with the image area should be rendered. 
        /// When set to <see langword="true"/>, no significant spatial deviation from the original geometry may occur: 
        /// elements are scaled (not "squeezed") so that the portion within the image boundaries falls as close as possible to the image bounding box while preserving the aspect ratio.
        /// </summary>
        /// <remarks>
        /// Default is <see langword="false"/>.
        /// </remarks>
        public bool MaximizeFrames
        {
            get => m_MaximizeFrames;
            init => m_MaximizeFrames = value;
        }

        /// <summary>
        /// Indicates whether the frames should be positioned in the center of the image, preserving their size.
        /// </summary>
        /// <remarks>
        /// Default is <see langword="false"/>.
        /// </remarks>
        public bool CenterFrames
        {
            get => m_CenterFrames;
            init => m_CenterFrames = value;
        }

        /// <summary>
        /// Indicates whether a frame should be created for the whole image bounds.
        /// </summary>
        /// <remarks>
        /// Default is <see langword="false"/>.
        /// </remarks>
        public bool CreateFrameForWholeImage
        {
            get => m_CreateFrameForWholeImage;
            init => m_CreateFrameForWholeImage = value;
        }

        /// <summary>
        /// The color of the frame that will be created.
        /// </summary>
        /// <remarks>
        /// Default is 0.
        /// </remarks>
        public int FrameColor
        {
            get => m_FrameColor;
            init => m_FrameColor = value;
        }

        /// <summary>
        /// Polygonal frames to be placed over frames on the image.
        /// </summary>
        /// <remarks>
        /// Each of them that fits the image bounds will create a measure frame on the output document.
        /// </remarks>
        public IList<Polygon> Polygons
        {
            get => m_Polygons;
            // The init accessor stores the caller's list itself, so adding to that list afterwards
            // also changes these settings.
            init => m_Polygons = value;
        }

        /// <summary>
        /// Rectangle frames to be placed over frames on the image.
        /// </summary>
        /// <remarks>
        /// Each of them that fits the image bounds will create a measure frame on the output document.
        /// </remarks>
        public IList<Polygon> Rectangles
        {
            get => m_Rectangles;
            init => m_Rectangles = value;
        }

        /// <summary>
        /// Circle frames to be placed over frames on the image.
        /// </summary>
        /// <remarks>
        /// Each of them that fits the image bounds will create a measure frame on the output document.
        /// </remarks>
        public IList<Bounds2D> Circles
        {
            get => m_Circles;
            init => m_Circles = value;
        }

        #endregion
    }
}
