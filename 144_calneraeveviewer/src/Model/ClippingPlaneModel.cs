/*
 * Holds the settings of one clipping plane, chosen by its ClippingPlaneDimension, and passes each
 * change on to a ClippingService taken from the service provider. Each setter stores its value,
 * sends it through one of three service calls with null in the other slots, then raises a
 * property-changed notification. Reset puts in the defaults for the plane by going through the
 * same setters, between SuspendUpdate and ResumeUpdate. The Sync methods and SetTransform work the
 * other way: they write the fields and notify but never call a setter on the service.
 */
using calnera.browser.interop;
using calnera.eveviewer.viewer;
using System;
using System.Linq;

namespace calnera.eveviewer.Model
{
    public class ClippingPlaneModel : ModelBase
    {
        #region Local Data

        private bool    m_isEnabled           = false;
        private bool    m_isOutlineVisible    = false;

        private SliceRenderMode m_renderMode;
        private bool    m_isFrontClipped      = false;
        private bool    m_isBackClipped       = false;
        /// <summary>
        /// With no initializer these start false, and the render mode starts at its default value;
        /// they stay so until Reset or a setter assigns them.
        /// </summary>
        private bool    m_isClippingData;
        private bool    m_isClippingObjects;

        private float   m_position            = 0.0f;
        private float   m_yawAngle            = 0.0f;
        private float   m_pitchAngle          = 0.0f;

        private Color3  m_color;

        #endregion

        #region Ctors

        public ClippingPlaneModel(IServiceProvider serviceProvider, ClippingPlaneDimension plane) : base(serviceProvider)
        {
            Ident = plane;

            // Reset pushes the plane's defaults to the service. If no service is registered it
            // returns at once, and the fields keep their initial values.
            Reset();
        }

        /// <summary>
        /// Passing skipReset as true leaves every field at its initial value and makes no service
        /// call.
        /// </summary>
        internal ClippingPlaneModel(IServiceProvider serviceProvider, ClippingPlaneDimension plane, bool skipReset) : base(serviceProvider)
        {
            Ident = plane;

            if (!skipReset)
            {
                Reset();
            }
        }

        #endregion

        #region Properties and observers

        public ClippingPlaneDimension Ident { get; }

        public bool IsEnabled
        {
            get => m_isEnabled;
            set
            {
                m_isEnabled = value;

                // When no ClippingService is found, the value is still stored, but the setter
                // returns before NotifyPropertyChanged, so no listener hears of the change.
                var svc = GetService<Services.ClippingService>();
                if (svc == null)
                    return;
                // Only the enabled flag is given; the other visualization arguments are null.
                svc.SetClippingPlaneVisualization(Ident, m_isEnabled, null, null, null);

                NotifyPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsOutlineVisible
        {
            get => m_isOutlineVisible;
            set
            {
                m_isOutlineVisible = value;

                var svc = GetService<Services.ClippingService>();
                if (svc == null)
                    return;
                svc.SetClippingPlaneVisualization(Ident, null, m_isOutlineVisible, null, null);

                NotifyPropertyChanged(nameof(IsOutlineVisible));
            }
        }

        public SliceRenderMode RenderMode
        {
            get => m_renderMode;
            set
            {
                m_renderMode = value;

                var svc = GetService<Services.ClippingService>();
                if (svc == null)
                    return;
                svc.SetClippingPlaneVisualization(Ident, null, null, m_renderMode, null);

                NotifyPropertyChanged(nameof(RenderMode));
            }
        }

        public bool IsFrontClipped
        {
            get => m_isFrontClipped;
            set
            {
                m_isFrontClipped = value;

                var svc = GetService<Services.ClippingService>();
                if (svc == null)
                    return;
                svc.SetClippingPlaneClipping(Ident, m_isFrontClipped, null, null, null);

                NotifyPropertyChanged(nameof(IsFrontClipped));
            }
        }

        public bool IsBackClipped
        {
            get => m_isBackClipped;
            set
            {
                m_isBackClipped = value;

                var svc = GetService<Services.ClippingService>();
                if (svc == null)
                    return;
                svc.SetClippingPlaneClipping(Ident, null, m_isBackClipped, null, null);

                NotifyPropertyChanged(nameof(IsBackClipped));
            }
        }

        public bool IsClippingData
        {
            get => m_isClippingData;
            set
            {
                m_isClippingData = value;

                var svc = GetService<Services.ClippingService>();
                if (svc == null)
                    return;
                svc.SetClippingPlaneClipping(Ident, null, null, m_isClippingData, null);

                NotifyPropertyChanged(nameof(IsClippingData));
            }
        }
        
        public bool IsClippingObjects
        {
            get => m_isClippingObjects;
            set
            {
                // This setter alone compares first, so assigning the current value makes no
                // service call and raises no notification.
                if (m_isClippingObjects != value)
                {
                    m_isClippingObjects = value;
                    
                    var svc = GetService<Services.ClippingService>();
                    if (svc == null)
                        return;
                    svc.SetClippingPlaneClipping(Ident, null, null, null, m_isClippingObjects);

                    NotifyPropertyChanged(nameof(IsClippingObjects));
                }
            }
        }
        
        public float Position
        {
            get => m_position;
            set
            {
                // Clamps to the range -1 to 1. For example, 1.7 gives Max(1.7, -1) = 1.7, then
                // Min(1.7, 1) = 1, and -3 gives -1.
                m_position = Math.Min(Math.Max(value, -1), 1);

                var svc = GetService<Services.ClippingService>();
                if (svc == null)
                    return;
                svc.SetClippingPlaneTransformation(Ident, m_position, null, null);

                NotifyPropertyChanged(nameof(Position));
            }
        }

        public float Yaw
        {
            get => m_yawAngle;
            set
            {
                m_yawAngle = value;

                var svc = GetService<Services.ClippingService>();
                if (svc == null)
                    return;
                svc.SetClippingPlaneTransformation(Ident, null, m_yawAngle, null);

                NotifyPropertyChanged(nameof(Yaw));
            }
        }

        public float Pitch
        {
            get => m_pitchAngle;
            set
            {
                m_pitchAngle = value;

                var svc = GetService<Services.ClippingService>();
                if (svc == null)
                    return;
                svc.SetClippingPlaneTransformation(Ident, null, null, m_pitchAngle);

                NotifyPropertyChanged(nameof(Pitch));
            }
        }

        public Color3 Color 
        {
            get => m_color;
            set
            {
                m_color = value;

                var svc = GetService<Services.ClippingService>();
                if (svc == null)
                    return;
                // The model's Color3 is copied component by component into a SharpDX.Color3 for
                // the service.
                svc.SetClippingPlaneVisualization(Ident, null, null, null, new SharpDX.Color3(m_color.R, m_color.G, m_color.B));

                NotifyPropertyChanged(nameof(Color));
            }
        }

        #endregion
        
        #region Methods

        public override void BeginUpdate()
        {
            base.BeginUpdate();

            // The service is used without a null check here, so BeginUpdate needs a registered
            // ClippingService.
            var svc = GetService<Services.ClippingService>();
            svc.SuspendUpdate();
        }

        public override void EndUpdate()
        {
            base.EndUpdate();

            var svc = GetService<Services.ClippingService>();
            // Pairs with the SuspendUpdate in BeginUpdate, so calls to the two must match.
            svc.ResumeUpdate();
        }

        public override void Reset()
        {
            // Every default below goes through its public setter, so each one also calls the
            // service and raises its own notification.
            var svc = GetService<Services.ClippingService>();
            if (svc == null)
                return;
            svc.SuspendUpdate();
            
            IsEnabled = false; 
            IsOutlineVisible = true;
            RenderMode = SliceRenderMode.ColoredTransparent;

            // XY and YZ clip the back side and XZ clips the front side. Any other Ident leaves
            // both flags as they were.
            switch (Ident)
            {
                case ClippingPlaneDimension.XY: 
                    IsFrontClipped = false;
                    IsBackClipped  = true;
                    break;
                case ClippingPlaneDimension.YZ:
                    IsFrontClipped = false;
                    IsBackClipped = true;
                    break;
                case ClippingPlaneDimension.XZ:
                    IsFrontClipped = true;
                    IsBackClipped = false;
                    break;
            }
            
            IsClippingData    = true;
            IsClippingObjects = true;

            // Zero is the middle of the clamped range from -1 to 1.
            Position = 0;
            Yaw      = 0;
            Pitch    = 0;

            // Each of the three planes gets its own fixed color. Any other Ident keeps the current
            // color.
            switch (Ident)
            {
                case ClippingPlaneDimension.XY:
                    Color = new Color3(0.20784314f, 0.47058824f, 0.7921569f);
                    break;
                case ClippingPlaneDimension.XZ:
                    Color = new Color3(0.14117648f, 0.85882354f, 0.30588236f);
                    break;
                case ClippingPlaneDimension.YZ:
                    Color = new Color3(0.8392157f, 0.16078432f, 0.16078432f);
                    break;
            }

            // Resumes the updates suspended at the start. It is not reached if a setter above
            // throws.
            svc.ResumeUpdate();
        }

        /// <summary>
        /// Asks the service to turn a scene position into this plane's relative position. Nothing
        /// is stored, and a registered service is required.
        /// </summary>
        internal float FromAbsolutePosition(SharpDX.Vector3 position)
        {
            var svc = GetService<Services.ClippingService>();
            return svc.ConvertToRelativePosition(Ident, position);
        }

        internal void UpdatePositionValue()
        {
            var svc = GetService<Services.ClippingService>();
            if (svc == null)
                return;

            // Reads the service's current relative slice position for this plane.
            float pos = svc.GetRelativeSlicePosition(Ident);
            // A NaN result is ignored and the stored position is kept. Any other value goes
            // through the Position setter, which clamps it, sends it back to the service and
            // notifies.
            if (!float.IsNaN(pos))
            {
                Position = pos;
            }
        }

        /// <summary>
        /// Clamps the value the same way the Position setter does, but writes the field directly,
        /// so the service is not called and only the notification is raised.
        /// </summary>
        public void SyncUpdatedPosition(float newPosition)
        {
            m_position = Math.Min(Math.Max(newPosition, -1), 1);
            NotifyPropertyChanged(nameof(Position));
        }

        /// <summary>
        /// The angles are stored as they are, with no clamping, and the service is not called.
        /// </summary>
        public void SyncUpdatedAngles(float newYawAngle, float newPitchAngle)
        {
            m_yawAngle = newYawAngle;
            m_pitchAngle = newPitchAngle;
            NotifyPropertyChanged(nameof(Yaw));
            NotifyPropertyChanged(nameof(Pitch));
        }

        /// <summary>
        /// angle1 becomes yaw and angle2 becomes pitch. The position is converted by the service,
        /// so a registered service is required.
        /// </summary>
        internal void SetTransform(float angle1, float angle2, SharpDX.Vector3 position)
        {
            var settings = GetService<Services.ClippingService>();

            m_yawAngle = angle1;
            m_pitchAngle = angle2;
            // Unlike the Position setter and SyncUpdatedPosition, the converted value is stored
            // without clamping to the range -1 to 1.
            m_position = settings.ConvertToRelativePosition(Ident, position);

            NotifyPropertyChanged(nameof(Position));
            NotifyPropertyChanged(nameof(Yaw));
            NotifyPropertyChanged(nameof(Pitch));
        }

        #endregion
    }

    class ClippingPlanePositionConverter
    {
        public static SharpDX.Vector3 ConvertToAbsolute()
        {
            return new SharpDX.Vector3();
        }
    }
}
