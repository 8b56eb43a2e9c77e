/*
 * Draws a tilted rectangle with an intensity profile plotted along a baseline that runs across its
 * middle, and keeps an embedded ProfileGraphics in step with the rectangle. Geometry changes
 * trigger a recompute of the baseline and maximum profile height from two of the rectangle's
 * reference lines, while stroke and profile thickness changes are pushed into the profile object.
 * Viewport, channel and handle updates are forwarded to the profile object, and some of them mark
 * this element modified. Rendering draws the rectangle first, then the baseline and profile
 * curves, with thicknesses divided by the current zoom scale.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Reflection;
using LineGeometry = System.Windows.Media.LineGeometry;
using Pen = System.Windows.Media.Pen;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The rectangle profile graphic element type registration.
    /// </summary>
    [GraphicElement(RectangleProfileGraphicsName, OverlayCategory, "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayRectangle")]
    public class RectangleProfileGraphics : TiltRectangleGraphics, IHasChannels, IRenderViewportDependent
    {
        /// <summary>
        /// THE CATEGORY
        /// </summary>
        [LocalizationKeyConstant(GroupKey = GraphicElement.GraphicElementGroup)]
        private const string TheCategory = RectangleProfileGraphicsName;

        /// <summary>
        /// The profile graphics
        /// </summary>
        private ProfileGraphics profileGraphics = new ProfileGraphics();

        /// <summary>
        /// Gates profile drawing in RenderCore and RenderProfileGraphics; it is compared before
        /// assignment so visual change notifications fire only on a real change.
        /// </summary>
        private bool showProfile = true;

        /// <summary>
        /// The profile stroke thickness
        /// </summary>
        private double profileStrokeThickness = 1d;

        /// <summary>
        /// Last zoom scale seen while rendering; it is written at the start of each profile render
        /// and divides screen-sized values into image units.
        /// </summary>
        private double currentScale = 1d;

        /// <summary>
        /// Initializes a new instance of the <see cref="RectangleProfileGraphics" /> class.
        /// </summary>
        public RectangleProfileGraphics()
        {
            // Declares lines with begin and end points plus a measurement, so the element is
            // offered line and measure features.
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
                                                   GraphicElementMetadata.GraphicElementFeatures.HasLineBegin |
                                                   GraphicElementMetadata.GraphicElementFeatures.HasLineEnd |
                                                   GraphicElementMetadata.GraphicElementFeatures.HasMeasure));
            Category = TheCategory;
            CreateLocalizedName();
            IsMeasurementVisible = true;
            ProfileGraphics.MaxHeight = Math.Sqrt(Math.Pow(ReferenceLines[3].X1 - ReferenceLines[3].X2, 2d) +
                                                       Math.Pow(ReferenceLines[3].Y1 - ReferenceLines[3].Y2, 2d)) / 2d;
            ProfileGraphics.Stroke = Stroke;
            ProfileGraphics.ShowIndicator = false;
            ProfileGraphics.ProfileStrokeThickness = ProfileStrokeThickness;
            ProfileGraphics.Baseline.StrokeZoomWithImage = false;
        }

        /// <summary>
        /// Gets the profiles.
        /// </summary>
        /// <value>The profiles.</value>
        public double[][] Profiles
        {
            // Exposes the profile data held by the embedded profile object; nothing here computes
            // or caches it.
            get { return profileGraphics.Profiles; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the profile is shown.
        /// </summary>
        public bool ShowProfile
        {
            get { return showProfile; }
            set
            {
                if (showProfile != value)
                {
                    showProfile = value;
                    OnVisualPropertyChanged("ShowProfile");
                }
            }
        }

        /// <summary>
        /// Gets or sets the pixel distance.
        /// </summary>
        /// <value>The pixel distance.</value>
        public int PixelDistance
        {
            get { return profileGraphics.PixelDistance; }
            set { profileGraphics.PixelDistance = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is profile valid].
        /// </summary>
        /// <value><c>true</c> if [is profile valid]; otherwise, <c>false</c>.</value>
        public bool IsProfileValid
        {
            get { return profileGraphics.IsProfileValid; }
            set { profileGraphics.IsProfileValid = value; }
        }

        /// <summary>
        /// Gets the profile graphics.
        /// </summary>
        /// <value>The profile graphics.</value>
        public ProfileGraphics ProfileGraphics
        {
            get { return profileGraphics; }
        }

        /// <summary>
        /// Changes raise a visual property change, which OnPropertyChanged relays into the profile
        /// object's own thickness.
        /// </summary>
        public double ProfileStrokeThickness
        {
            get { return profileStrokeThickness; }
            set
            {
                if (profileStrokeThickness != value)
                {
                    profileStrokeThickness = value;
                    OnVisualPropertyChanged("ProfileStrokeThickness");
                }
            }
        }

        /// <summary>
        /// Forwards the viewport to the profile object and marks this element modified only when
        /// that call reports a change.
        /// </summary>
        public bool SetRenderViewport(object ownerViewModel, Rect renderViewport)
        {
            var ret = profileGraphics.SetRenderViewport(ownerViewModel, renderViewport);
            if (ret)
            {
                SetModified();
            }

            return ret;
        }

        public void ForgetOwnerViewModel(object ownerViewModel)
        {
            profileGraphics.ForgetOwnerViewModel(ownerViewModel);
        }

        /// <summary>
        /// Explicit interface implementation: channel changes go to the profile object first, then
        /// the element is marked modified unconditionally.
        /// </summary>
        void IHasChannels.OnChannelsPropertyChanged(ChannelSettingCollection channels)
        {
            ((IHasChannels)profileGraphics).OnChannelsPropertyChanged(channels);
            SetModified();
        }

        protected override string GetIconNameCore()
        {
            return "OverlayProfile";
        }

        /// <summary>
        /// Renders the element with the given context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">The context for the rendering settings.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            base.RenderCore(drawingContext, renderContext);
            // The profile is drawn only when enabled and handles are visible; the rectangle itself
            // is always drawn by the base class.
            if (showProfile && HandleVisibility == Visibility.Visible)
            {
                RenderProfileGraphics(drawingContext, renderContext);
            }
        }

        /// <summary>
        /// Updates the handles core.
        /// </summary>
        /// <param name="renderContext">The render context.</param>
        protected override void UpdateHandlesCore(RenderContext renderContext)
        {
            // Profile handles are refreshed before the base rectangle handles.
            if (profileGraphics != null)
            {
                profileGraphics.UpdateHandles(renderContext);
            }

            base.UpdateHandlesCore(renderContext);
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            switch (e.PropertyName)
            {
                case "Geometry":
                    // The baseline and maximum height derive from the reference lines, so they
                    // must be recomputed whenever the geometry changes.
                    ResetProfileGraphicsBaseline();
                    break;
                case "Stroke":
                    ProfileGraphics.Stroke = Stroke;
                    // A single profile brush is treated as following the stroke; with several
                    // brushes, such as one per channel, they are left as they are.
                    if (ProfileGraphics.ProfileBrushes != null && ProfileGraphics.ProfileBrushes.Count == 1)
                    {
                        ProfileGraphics.ProfileBrushes[0] = Stroke;
                    }

                    break;
                case "ProfileStrokeThickness":
                    ProfileGraphics.ProfileStrokeThickness = ProfileStrokeThickness;
                    break;
            }
        }

        /// <summary>
        /// Copies the geometry from the core.
        /// </summary>
        /// <param name="sourceElement">The source element.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            // Returns early for any other element type, so not even the base rectangle geometry is
            // copied from a non-profile source.
            var other = sourceElement as RectangleProfileGraphics;
            if (other == null)
            {
                return;
            }

            // Base geometry is copied before the profile state so the profile object receives its
            // settings after the rectangle is in place.
            base.CopyGeometryFromCore(sourceElement);
            IsProfileValid = other.IsProfileValid;
            PixelDistance = other.PixelDistance;
            ShowProfile = other.ShowProfile;
            ProfileGraphics.CopyGeometryFrom(other.ProfileGraphics);
        }

        /// <summary>
        /// Get the render points from the existing geometry.
        /// </summary>
        protected override IList<Point> GetRenderPoints()
        {
            // We will render lines offset 0.5 pixels from the pixel boundaries. This should result in a crisp, one pixel
            // wide line.
            var pt1 = new Point(Math.Floor(ProfileGraphics.Baseline.X1) + 0.5, Math.Floor(ProfileGraphics.Baseline.Y1) + 0.5);
            // Flooring and adding 0.5 snaps to a pixel centre, for example an X of 10.7 becomes
            // 10.5.
            var pt2 = new Point(Math.Floor(ProfileGraphics.Baseline.X2) + 0.5, Math.Floor(ProfileGraphics.Baseline.Y2) + 0.5);
            if (NeedsRotateTransform)
            {
                var transform = GetRotateTransform(false);
                // When rotated, the unsnapped baseline points are transformed first and then
                // snapped, so the rounding applies in rotated space.
                pt1 = transform.Transform(new Point(ProfileGraphics.Baseline.X1, ProfileGraphics.Baseline.Y1));
                pt2 = transform.Transform(new Point(ProfileGraphics.Baseline.X2, ProfileGraphics.Baseline.Y2));
                pt1.X = Math.Floor(pt1.X) + 0.5;
                pt1.Y = Math.Floor(pt1.Y) + 0.5;
                pt2.X = Math.Floor(pt2.X) + 0.5;
                pt2.Y = Math.Floor(pt2.Y) + 0.5;
            }

            return new List<Point>
                   {
                       pt1,
                       pt2
                   };
        }

        /// <summary>
        /// Gets the default bounds pen.
        /// </summary>
        protected override Pen GetBoundsPenCore(double scale)
        {
            // Default of 1 applies when the stroke zooms with the image and has a positive
            // thickness, so the outline scales with the image.
            double thickness = 1;
            if (StrokeZoomWithImage)
            {
                if (StrokeThickness <= 0)
                {
                    thickness = HairlineThickness / scale;
                }
            }
            else
            {
                if (StrokeThickness > 0)
                {
                    // Dividing by scale keeps the outline one screen pixel wide: at scale 2 the
                    // pen is 0.5 image units thick.
                    thickness = 1 / scale;
                }
                else
                {
                    thickness = HairlineThickness / scale;
                }
            }

            // A non-solid stroke has no single colour, so the dashed bounds fall back to white.
            var triggerBrush = Stroke as SolidColorBrush;
            var brushColor = triggerBrush == null ? Colors.White : triggerBrush.Color;
            var pen = new Pen(CreateDashedBrush(brushColor, thickness), thickness);
            pen.LineJoin = PenLineJoin.Round;
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Render the ProfileGraphics
        /// </summary>
        private void RenderProfileGraphics(DrawingContext drawingContext, RenderContext renderContext)
        {
            currentScale = renderContext.Scale;
            // The baseline is skipped when both endpoints coincide, since a zero-length line has
            // nothing to draw.
            if (ProfileGraphics.Baseline.X1 != ProfileGraphics.Baseline.X2 ||
                ProfileGraphics.Baseline.Y1 != ProfileGraphics.Baseline.Y2)
            {
                ProfileGraphics.Baseline.StrokeThickness = this.StrokeThickness;
                ProfileGraphics.Baseline.Render(drawingContext, renderContext);
            }

            if (ShowProfile && ProfileGraphics.SelectedProfiles != null && HandleVisibility == Visibility.Visible)
            {
                // Profiles with fewer than three sample points are not drawn.
                if (ProfileGraphics.SamplePoints == null || ProfileGraphics.SamplePoints.Length < 3)
                {
                    return;
                }

                // The minimum height is a screen-sized value turned into image units; with
                // MinHeight 30 and scale 2 it becomes 15, and a MaxHeight of 20 wins, giving a
                // height of 20.
                var minHeight = ProfileGraphics.MinHeight / currentScale;
                ProfileGraphics.ProfileHeight = ProfileGraphics.MaxHeight > minHeight ? ProfileGraphics.MaxHeight : minHeight;
                // Divided by scale so the curve keeps a constant on-screen width at any zoom.
                var profileStrokeThickness = ProfileGraphics.ProfileStrokeThickness / currentScale;
                ProfileGraphics.DrawProfiles(drawingContext, profileStrokeThickness, renderContext, Rotation,
                    GetRotateTransform(false).Inverse);
                if (ProfileGraphics.ShowIndicator)
                {
                    // The indicator arrow also needs a non-degenerate baseline to take a direction
                    // from.
                    if (ProfileGraphics.Baseline.X1 != ProfileGraphics.Baseline.X2 ||
                        ProfileGraphics.Baseline.Y1 != ProfileGraphics.Baseline.Y2)
                    {
                        drawingContext.DrawGeometry(ProfileGraphics.Stroke,
                            GetLinePen(renderContext),
                            ProfileGraphics.GetIndicationArrowGeometry());
                    }
                }
            }
        }

        /// <summary>
        /// Resets the profile graphics baseline.
        /// </summary>
        private void ResetProfileGraphicsBaseline()
        {
            ProfileGraphics.MaxHeight = Math.Sqrt(Math.Pow(ReferenceLines[3].X1 - ReferenceLines[3].X2, 2d) +
                                                  Math.Pow(ReferenceLines[3].Y1 - ReferenceLines[3].Y2, 2d)) / 2d;
            ProfileGraphics.Baseline.X1 = (ReferenceLines[3].X1 + ReferenceLines[3].X2) / 2d;
            ProfileGraphics.Baseline.Y1 = (ReferenceLines[3].Y1 + ReferenceLines[3].Y2) / 2d;
            ProfileGraphics.Baseline.X2 = (ReferenceLines[1].X1 + ReferenceLines[1].X2) / 2d;
            ProfileGraphics.Baseline.Y2 = (ReferenceLines[1].Y1 + ReferenceLines[1].Y2) / 2d;
        }
    }
}
