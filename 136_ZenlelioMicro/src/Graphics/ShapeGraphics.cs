namespace Zenlelio.Micro.Graphics
{
    #region --------- using -----------

    using Zenlelio.Micro.SharedPatterns;
    using System;
    using System.Windows;
    using System.Windows.Media;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;
    

    using Geometry = System.Windows.Media.Geometry;

    #endregion

    /// <summary>Defines a shape element in for rendering physical device output in fast way.
    /// Used by context menu.
    /// </summary>
    public class ShapeGraphics : GraphicElement, INotifyShapesHit, IShapeHilite
    {
        /// <summary>
        /// Carries the shape hit by a hit test; a handler clears ContinueHitTest to stop the test
        /// from visiting further shapes.
        /// </summary>
        public class ShapeHitEventArgs : EventArgs
        {
            public ShapeHitEventArgs(IShapes shapesHit, IShape shapeHit, bool continueHitTest)
            {
                ShapeHit = shapeHit;
                ShapesHit = shapesHit;
                ContinueHitTest = continueHitTest;
            }


            public bool ShapeWasHit
            {
                get
                {
                    return (ShapeHit != null) || (ShapesHit != null);
                }
            }


            public IShape ShapeHit { get; private set; }


            public IShapes ShapesHit { get; private set; }


            public bool ContinueHitTest { get; set; }
        }

        // NOTE: Not thread safe, will not work with multiple ShapeGraphics up front.
        private static bool isRenderingOnViewportChangeEnabled = true;

        /// <summary>
        /// Upper cap, in pixels, for either side of the bitmap computed from the viewport.
        /// </summary>
        private const int MaxBitmapSize = 2048;

        /// <summary>Category for ShapeGraphics.</summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "ShapeGraphics";

        /// <summary>
        /// Owns the shape data, the highlight state and the region bitmap; Shapes, the highlight
        /// methods and hit tests all pass through to it.
        /// </summary>
        private RegionVisualWBM regionVisual = new RegionVisualWBM(96.0, 96.0);
        
        private Rect containerViewport = Rect.Empty;

        private int bitmapWidth = 800;

        private int bitmapHeight = 600;

        /// <summary>
        /// While set by SetBitmapSizeOverride, SetBitmapSize is ignored, including the call made on
        /// every render.
        /// </summary>
        private bool bitmapSizeLocked = false;

        public event EventHandler<ShapeHitEventArgs> ShapeHit;

        /// <summary>Defines the shape types that this graphic element, will register for should hit test calls.</summary>
        public ShapeType[] ShapeTypesToHitTest { get; set; } = new[] { ShapeType.CrackRegion };

        // Protected c'tor only for deriving of debug  purpose type within tests.
        protected ShapeGraphics(string category) : base(category)
        {
            // No features are set, so this element shows no line, text or measure options.
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.None));

            // Shapes Do NOT affect the document saving.
            // The Shapes are not of relevance for the document and just temp. for measuring/calculation purpose.
            DoesModificationAffectDocumentSaving = false;
        }

        public ShapeGraphics()
            : this("ShapeGraphics")
        {
        }

        /// <summary>
        /// Static and shared by every ShapeGraphics; turning it off stops re-rendering on viewport
        /// change for all instances.
        /// </summary>
        public static bool IsRenderingOnViewportChangeEnabled
        {
            get
            {
                return isRenderingOnViewportChangeEnabled;
            }
            set
            {
                isRenderingOnViewportChangeEnabled = value;
            }
        }

        /// <summary>Gets and sets a value indicating if multiple shapes can be selected on hit;
        /// Also this will check if the hilite mode is set to SingleClear for colored display of detected shapes
        /// </summary>
        public bool IsMultiSelectionEnabled { get; set; }

        /// <summary>Gets and sets the container viewport to be used by this <see cref="ShapeGraphics"/> instance.</summary>
        /// <remarks>The viewport is set along with RenderContext {@see RenderContext.Viewport}
        ///          The 'context' viewport takes priority over this.</remarks>.
        public Rect ContainerViewport
        {
            get 
            { 
                return this.containerViewport; 
            }
            set
            {
                if (this.containerViewport != value)
                {
                    this.containerViewport = value;
                    OnVisualPropertyChanged("ContainerViewport");
                }
            }
        }

        /// <summary>Gets or sets the ShapesData.</summary>
        public IShapesData Shapes
        {
            get
            {
                IShapesData data;
                this.regionVisual.GetShapesCollection(out data);
                return data;
            }
            set
            {
                this.regionVisual.SetShapesCollection(value);
                OnVisualPropertyChanged("Shapes");
            }
        }

        public int BitmapWidth
        {
            get
            {
                return this.bitmapWidth;
            }
        }

        public int BitmapHeight
        {
            get
            {
                return this.bitmapHeight;
            }
        }


        /// <summary>Sets the size of the size of the display bitmap.</summary>
        /// <remarks>The method will attempt to set the specified size, but it may be overriden if too large for internal caps;
        ///          Also callers should check the if the size has been set by using the Width/Height properties and can also
        ///          be overriden later.</remarks>
        /// <param name="w">Wanted width.</param>
        /// <param name="h">Wanted height.</param>
        /// <returns>true if the the size was allowed and set, false otherwise.</returns>
        /// <seealso cref="BitmapWidth"/>
        /// <seealso cref="BitmapHeight"/>
        public bool SetBitmapSize(int w, int h)
        {
            if (this.bitmapSizeLocked)
            {
                return false;
            }

            this.bitmapWidth = w;
            this.bitmapHeight = h;

            return true;
        }

        /// <summary>
        /// Sets the size and locks it until ClearBitmapSizeOverride, so renders cannot replace it
        /// with the viewport size.
        /// </summary>
        public void SetBitmapSizeOverride(int w, int h)
        {
            this.bitmapWidth = w;
            this.bitmapHeight = h;
            this.bitmapSizeLocked = true;
        }


        /// <summary>
        /// Unlocks the size only; the overridden values stay until the next render or SetBitmapSize
        /// call.
        /// </summary>
        public void ClearBitmapSizeOverride()
        {
            this.bitmapSizeLocked = false;
        }

        public void AddHilite(int shapesID, int shapeID, HiLiteMode hiliteMode)
        {
            this.AddHilite(shapesID, shapeID, hiliteMode, null);
        }

        public void AddHilite(int shapesID, int shapeID, HiLiteMode hiliteMode, object arguments)
        {
            ShapeIdentifier identifier = new ShapeIdentifier
            {
                ShapeId = shapeID,
                ShapesId = shapesID
            };

            this.regionVisual.AddHilite(identifier, hiliteMode, arguments);
        }


        public Tuple<HiLiteMode, object> GetHilite(int shapesId, int shapeId)
        {
            return this.regionVisual.GetHilite(new ShapeIdentifier
            {
                ShapeId = shapeId,
                ShapesId = shapesId
            });
        }


        public bool RemoveHilite(int shapesId, int shapeId)
        {
            return this.regionVisual.RemoveHilite(new ShapeIdentifier
            {
                ShapeId = shapeId,
                ShapesId = shapesId
            });
        }

        public void ClearHilite()
        {
            this.regionVisual.ClearHilite();
        }

        /// <summary>
        /// The hit test is skipped when nobody subscribes, since the callback would only return
        /// false.
        /// </summary>
        public void RegionHitTest(Point pt)
        {
            // Only call ONLY if some one register to our event
            if (this.ShapeHit != null)
            {
                this.regionVisual.RegionsHitTest(pt, ShapeTypesToHitTest, new Func<IShapes, IShape, bool>(this.ShapeHitCallback));
            }
        }

        /// <summary>
        /// Only the centre of the rectangle's bounding box is tested, not the whole area; any shape
        /// found counts as an intersection.
        /// </summary>
        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            bool isIntersected = false;
            var callback = new Func<IShapes, IShape, bool>((shapes, shape) =>
            {
                isIntersected = shape != null;
                // Returning false stops the hit test after the first shape reported.
                return false;
            });

            var rect4 = rect.BoundingBox;
            Point center = new Point(rect4.X + rect4.Width / 2, rect4.Y + rect4.Height / 2);

            this.regionVisual.RegionsHitTest(center, ShapeTypesToHitTest, callback);

            return isIntersected;
        }

        protected override double GetBoundsCenterXCore()
        {
            return 0;
        }

        protected override double GetBoundsCenterYCore()
        {
            return 0;
        }

        protected override GraphicElement CloneCore()
        {
            ShapeGraphics graphics = new ShapeGraphics();

            graphics.CloneCoreCommon(this);

            graphics.CopyGeometryFrom(this);
            // Goes through SetBitmapSize, so the clone's size lock starts cleared and the source
            // override is not carried over.
            graphics.SetBitmapSize(BitmapWidth, bitmapHeight);
            graphics.ContainerViewport = ContainerViewport;
            // The clone gets the collection returned by the source's getter, so both elements can
            // refer to the same shape data.
            graphics.Shapes = Shapes;
            
            return graphics;
        }

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();
            
            // A single handle with no geometry, showing only the arrow cursor.
            handles.Add(new Handle(this, 0, null, System.Windows.Input.Cursors.Arrow));

            return handles;
        }

        protected override GraphicElementText EnableAndReturnCustomTextCore(bool enable)
        {
            return null;
        }

        protected override void EnableIdTextCore(bool enable)
        {
        }

        /// <summary>Re-renders the vector display bitmap to update the shapes.</summary>
        protected override void SetModifiedCore()
        {
            this.regionVisual.ForceRedraw();
            base.SetModifiedCore();
        }

        protected override void RenderCore(DrawingContext drawingContext,
                                           RenderContext renderContext)
        {
            Rect viewport;
            // Picks the viewport from the render context, then from ContainerViewport; with
            // neither set nothing is drawn.
            if (!renderContext.Viewport.IsEmpty)
            {   // Contect viewport will take priority;
                viewport = renderContext.Viewport;
            }
            else if (!this.containerViewport.IsEmpty)
            {
                viewport = this.containerViewport;
            }
            else
            {
                return;
            }

            int w, h;
            object temp;
            System.Drawing.Size s;
            // Without a "RendertargetSize" Size in the property bag, the bitmap size comes from
            // the viewport times the scale, rounded and capped.
            if (renderContext.CustomDataPropertyBag == null || !renderContext.CustomDataPropertyBag.TryGetValue("RendertargetSize", out temp) || !(temp is System.Drawing.Size))
            {
                // TinyLayer rendering happening... set the bitmap size from viewport and RenderContext's scale
                w = (int)(viewport.Width * renderContext.Scale + 0.5);
                h = (int)(viewport.Height * renderContext.Scale + 0.5);
                EnforceLimitsForBitmapSize(ref w, ref h);
            }
            else
            {
                // ConZen rendering w/ the render target size available thru propertybag
                s = (System.Drawing.Size)temp;
                w = s.Width;
                h = s.Height;
            }

            // is the sampleimage smaller than our drawing canvas???
            var visualRect = viewport;
            // A positive container extent replaces the visual rect size while the viewport's
            // position is kept.
            if (renderContext.ContainerExtent.Width > 0 &&
               renderContext.ContainerExtent.Height > 0)
            {
                visualRect.Width = renderContext.ContainerExtent.Width;
                visualRect.Height = renderContext.ContainerExtent.Height;
            }

            //Validate w and h;
            if (w <= 0 || h <= 0)
            {
                return;
            }

            // set the bitmap size.
            this.SetBitmapSize(w, h);

            // Draw the shapes bitmap
            this.regionVisual.SetViewport(viewport);
            this.regionVisual.SetVisualRect(visualRect);
            this.regionVisual.SetBitmapSize((uint)BitmapWidth, (uint)BitmapHeight);
            this.regionVisual.RenderRegions(drawingContext, renderContext.PixelsPerDip);
        }

        protected override bool QueryNewRenderOnScaleChangeCore(double oldScale, double newScale, bool isControlSelected)
        {
            return true;
        }

        protected override bool QueryNewRenderOnViewportChangeCore(Rect oldViewport, Rect newViewport)
        {
            if (!IsRenderingOnViewportChangeEnabled)
            {
                return false;
            }

            // The localViewport is update via vm/converter property update from TinyZoomControl
            // We MUST keep the newViewport as we need it to size the bitmap and calculate hit tests.
            // We will get called by the sample viewer container, we only want the Context (see RenderCore).
            if (!newViewport.IsEmpty)
            {
                // Keeps the newest non-empty viewport for rendering and bitmap sizing whenever the
                // render context carries none.
                this.containerViewport = newViewport;
            }
            return true;
        }

        /// <summary>Ensure the specified width and height is less than {@link MaxBitmapSize}.</summary>
        /// <remarks>If the the width or height is greater than the cap in any axis, it is resized accordingly.</remarks>
        /// <param name="w">Width to check.</param>
        /// <param name="h">Height to check.</param>
        private static void EnforceLimitsForBitmapSize(ref int w, ref int h)
        {
            if (w > MaxBitmapSize || h > MaxBitmapSize)
            {
                // Scales both sides by the same ratio so the longer side becomes MaxBitmapSize;
                // 4096 x 1024 becomes 2048 x 512.
                double ratio = ((double)MaxBitmapSize) / Math.Max(w, h);
                w = (int)(ratio * w + 0.5);
                h = (int)(ratio * h + 0.5);
            }
        }

        private bool ShapeHitCallback(IShapes shapes, IShape shape)
        {
            // Check and do not call if we are not the add property 
            if (this.ShapeHit != null)
            {
                var eventArgs = new ShapeHitEventArgs(shapes, shape, true);
                this.ShapeHit(this, eventArgs);
                // The handler decides whether the hit test keeps going; it starts as true.
                return eventArgs.ContinueHitTest;
            }

            return false;
        }

        #region -- IShapeHilite

        void IShapeHilite.SetModified()
        {
            SetModified();
        }

        #endregion
    }
}
