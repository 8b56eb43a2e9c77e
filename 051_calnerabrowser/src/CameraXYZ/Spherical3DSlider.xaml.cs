/*
 * Provides a WPF rotation gizmo with three rings in a Viewport3D, one per axis. The user drags a
 * ring to turn a cube and its axis markers, or double-clicks it to type a relative angle into a
 * popup. On load, each ring's 3D boundary points are projected to 2D. This gives the ring's screen
 * bounds and, for X and Y, a table from a rounded pixel coordinate to an angle along the ring.
 * During a drag, mouse down records the start point, each move turns the pointer offset into an
 * angle relative to that start and raises RotationChanged, and mouse up commits the step into the
 * base quaternion and raises RotationEnded. When UpdateExternally is true, the host drives the
 * cube and camera through SetCubeRotation, SetCubePosition and SetCameraOrientation instead.
 */
using System.CodeDom.Compiler;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using calnera.browser.CameraPanel;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
namespace calnera.browser.CameraXYZ
{
    /// <summary>
    /// Interaktionslogik für Spherical3DSlider.xaml
    /// </summary>
    public partial class Spherical3DSlider : UserControl
    {
        #region Events
        /// <summary>
        /// Raised on every drag move and once per applied popup value, with a RotationEventArgs
        /// built from the drag's angles.
        /// </summary>
        public event EventHandler RotationChanged;
        /// <summary>
        /// Raised on mouse down on a ring and before an applied popup value, so a listener sees
        /// started, changed and ended in that order.
        /// </summary>
        public event EventHandler RotationStarted;
        /// <summary>
        /// Raised on mouse up after the drag step has been committed to m_cubeRotation, and after
        /// an applied popup value.
        /// </summary>
        public event EventHandler RotationEnded;
        #endregion

        #region Dependency properties
        /// <summary>
        /// When true, drags only raise events and leave the cube alone, and only then do
        /// SetCubeRotation and SetCameraOrientation take effect; defaults to false.
        /// </summary>
        public static readonly DependencyProperty UpdateExternallyProperty = DependencyProperty.Register("UpdateExternally", typeof(bool), typeof(Spherical3DSlider), new PropertyMetadata(false));
        #endregion

        #region Member variables

        /// <summary>
        /// Shared by all three rings, so only one ring drag is tracked at a time; set on mouse down
        /// and cleared on mouse up.
        /// </summary>
        bool m_dragStarted = false;
        /// <summary>
        /// Mouse position at mouse down, in viewport3D coordinates; every rotation angle in a drag
        /// is measured from this point.
        /// </summary>
        Point m_dragStartPosition;
        /// <summary>
        /// Cursor shown while dragging; it is the same Hand cursor shown on hover.
        /// </summary>
        System.Windows.Input.Cursor m_grabHand;

        // RotationAngle
        double m_totalXRotation = 0;
        /// <summary>
        /// Each m_total*Rotation holds the ring arc's displayed angle at the end of the last drag
        /// on that axis, so the next drag adds on to it.
        /// </summary>
        double m_totalYRotation = 0;
        double m_totalZRotation = 0;
        /// <summary>
        /// Each m_drag*Rotation holds the angle from the previous move event of the current drag,
        /// so the per-move increment can be derived; it is reset to 0 on mouse up.
        /// </summary>
        double m_dragXRotation = 0;
        double m_dragYRotation = 0;
        double m_dragZRotation = 0;

        /// <summary>
        /// Screen-space bounds of each ring's projected boundary points, built by union from
        /// Rect.Empty in Control_Loaded; their centers and half sizes scale the mouse offsets.
        /// </summary>
        Rect m_boundaryX;
        Rect m_boundaryY;
        Rect m_boundaryZ;

        /// <summary>
        /// Maps a rounded screen Y (X ring) or screen X (Y ring) to the angle of the ring point
        /// found there; filled by the Init*2DPickBuffer methods.
        /// </summary>
        Dictionary<int, double> m_xAxis2DPickBuffer;
        Dictionary<int, double> m_yAxis2DPickBuffer;
        Dictionary<int, double> m_zAxis2dPickBuffer;

        /// <summary>
        /// m_cubeRotation is the committed base orientation. m_lastRotationInput is the rotation of
        /// the drag in progress, rebuilt on each move and not accumulated. m_currentRotation is
        /// their product, last input times base.
        /// </summary>
        Quaternion m_cubeRotation = Quaternion.Identity;
        Quaternion m_currentRotation = Quaternion.Identity;
        Quaternion m_lastRotationInput = Quaternion.Identity;
        #endregion
        #region Properties
        /// <summary>
        /// Returns the last previewed orientation; it is only updated by UpdateCubeRotation, so it
        /// does not follow SetCubeRotation.
        /// </summary>
        public Quaternion Rotation => m_currentRotation;
        public bool UpdateExternally
        {
            get { return (bool)GetValue(UpdateExternallyProperty); }
            set { SetValue(UpdateExternallyProperty, value); }
        }
        #endregion
        public Spherical3DSlider()
        {
            // The named ring, popup and brush elements used below exist only after
            // InitializeComponent has run.
            InitializeComponent();

            m_grabHand = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Builds the boundaries and pick tables from the ring geometry as laid out in viewport3D.
        /// Each Loaded event recreates them from scratch. Any exception is logged and leaves the
        /// tables partly filled.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rect.Empty is the identity for Union, so the bounds end up exactly enclosing the
                // projected points.
                m_boundaryX = Rect.Empty;
                m_boundaryY = Rect.Empty;
                m_boundaryZ = Rect.Empty;

                m_xAxis2DPickBuffer = new Dictionary<int, double>();
                m_yAxis2DPickBuffer = new Dictionary<int, double>();
                m_zAxis2dPickBuffer = new Dictionary<int, double>();
                InitXAxis2DPickBuffer(XAxisCircle, XAxisCircle.BoundaryPoints, ref m_boundaryX, m_xAxis2DPickBuffer);
                InitYAxis2DPickBuffer(YAxisCircle, YAxisCircle.BoundaryPoints, ref m_boundaryY, m_yAxis2DPickBuffer);
                InitZAxis2DPickBuffer(ZAxisCircle, ZAxisCircle.BoundaryPoints, ref m_boundaryZ, m_zAxis2dPickBuffer);

            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(Spherical3DSlider)).Error(ex);
            }
        }


        #region X-Axis Circle
        private void XAxisCircle_MouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// A double click opens the X popup for typed input and returns before any drag state is
        /// set up. Otherwise it starts a drag.
        /// </summary>
        private void XAxisCircle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                XPopup.IsOpen = true;
                XRelativeTextBox.Focus();
                return;
            }
            // Pins the cube to the committed base and clears this ring's fading overlay before the
            // new drag draws its own.
            StopCubeAnimation();
            StopXOverlayAnimation();
            m_dragStarted = true;
            Cursor = m_grabHand;
            RotationStarted?.Invoke(this, new EventArgs()); // go Into measuring Mode
            // All later angle computations for this drag are relative to this point, so it must be
            // stored before the first move.
            m_dragStartPosition = e.GetPosition(viewport3D);
            DrawXAngleToCanvas(m_dragStartPosition, 0);
            AngleChange.Visibility = Visibility.Visible;
            StartXOpacityAnimation();
            // Capturing keeps MouseMove and MouseUp coming to this ring while the pointer leaves
            // it; without it the drag could never end if released outside.
            XAxisCircle.CaptureMouse();
        }

        /// <summary>
        /// While dragging, the X-axis angle goes to the cube preview, the RotationChanged
        /// listeners, the overlay arc, the label and the ring's own rotation.
        /// </summary>
        private void XAxisCircle_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_dragStarted)
            {
                // NaN arises when the start point lies outside the ring's height, because the
                // start offset is not clamped before Acos; such moves are ignored.
                double rotationAngle = ComputeXAxisRotation(e.GetPosition(viewport3D));
                if (double.IsNaN(rotationAngle) || double.IsInfinity(rotationAngle))
                    return;

                // Per-event increment: for example, angles of 10 then 14 on consecutive moves give
                // a drag rotation of 4.
                double dragRotation = rotationAngle - m_dragXRotation;

                // rotationAngle is the total since mouse down, so the preview quaternion replaces
                // the previous one rather than stacking on it.
                if (!UpdateExternally)
                {
                    UpdateCubeRotation(new Vector3D(1, 0, 0), rotationAngle);
                }

                // Passes the ring's overall angle, the angle since mouse down and the increment
                // since the last move.
                RotationChanged?.Invoke(this, new RotationEventArgs(m_totalXRotation + rotationAngle, rotationAngle, dragRotation, RotationEventArgs.RotationAxisType.X));

                int currentY = (int)Math.Round(e.GetPosition(viewport3D).Y);
                // The pick table only covers the rows between the ring's top and bottom, so the
                // overlay is only updated inside that band.
                if (currentY >= m_boundaryX.Top && currentY <= m_boundaryX.Bottom)
                {
                    // The overlay arc spans the ring angles stored for the start row and the
                    // current row.
                    double startAngle = m_xAxis2DPickBuffer[(int)Math.Round(m_dragStartPosition.Y)];
                    double angleChange = m_xAxis2DPickBuffer[currentY] - startAngle;

                    XAxisCircleOverlay.StartAngle = startAngle;
                    XAxisCircleOverlay.AngleChange = angleChange;

                    // The label goes halfway between the start and current rows and shows the
                    // negated angle.
                    DrawXAngleToCanvas(new Point(0, (e.GetPosition(viewport3D).Y + m_dragStartPosition.Y) / 2), -rotationAngle);
                }               

                // Stored so the next move's increment is measured from here.
                m_dragXRotation = rotationAngle;
                Arc1Rotation.Angle = m_totalXRotation + rotationAngle;
            }
            else
            {
                Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Ends an X drag: it folds the displayed arc angle into the running total and commits the
        /// previewed rotation into the base quaternion.
        /// </summary>
        private void XAxisCircle_MouseUp(object sender, MouseButtonEventArgs e)
        {            
            m_dragStarted = false;
            m_totalXRotation = Arc1Rotation.Angle;
            m_dragXRotation = 0;
            // Commits the last drag step into the base cube rotation. The step is then cleared so
            // a click with no mouse move commits nothing.
            m_cubeRotation = m_lastRotationInput * m_cubeRotation;
            m_lastRotationInput = Quaternion.Identity;
            RotationEnded?.Invoke(this, new EventArgs()); // go into rest mode    
            Cursor = Cursors.Arrow;
            Mouse.Capture(null);
            AngleChange.Visibility = Visibility.Collapsed;

            // Restores the other rings' opacity and lets the gold arc shrink and fade out.
            StopXOpacityAnimation();
            StartXOverlayAnimation();
        }

        private void XAxisCircle_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }
        #endregion
        #region Y-Axis Circle
        private void YAxisCircle_MouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Same flow as the X ring, but the angle depends on the horizontal pointer offset and uses
        /// the Y table.
        /// </summary>
        private void YAxisCircle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                YPopup.IsOpen = true;
                YRelativeTextBox.Focus();
                return;
            }
            StopCubeAnimation();
            StopYOverlayAnimation();
            m_dragStarted = true;
            Cursor = m_grabHand;
            RotationStarted?.Invoke(this, new EventArgs()); // go Into measuring Mode
            m_dragStartPosition = e.GetPosition(viewport3D);
            DrawYAngleToCanvas(e.GetPosition(viewport3D), 0);
            AngleChange.Visibility = Visibility.Visible;
            StartYOpacityAnimation();
            YAxisCircle.CaptureMouse();
            
        }

        /// <summary>
        /// Mirrors XAxisCircle_MouseMove using screen X, m_boundaryY's width and the Y pick table.
        /// </summary>
        private void YAxisCircle_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_dragStarted)
            {
                // NaN comes from a start point outside the ring's width, because the start offset
                // is not clamped; the move is then skipped.
                double rotationAngle = ComputeYAxisRotation(e.GetPosition(viewport3D));
                if (double.IsNaN(rotationAngle) || double.IsInfinity(rotationAngle))
                    return;

                double dragRotation = rotationAngle - m_dragYRotation;

                if (!UpdateExternally)
                {
                    UpdateCubeRotation(new Vector3D(0, 1, 0), rotationAngle);
                }

                RotationChanged?.Invoke(this, new RotationEventArgs(m_totalYRotation + rotationAngle, rotationAngle, dragRotation, RotationEventArgs.RotationAxisType.Y));

                int currentX = (int)Math.Round(e.GetPosition(viewport3D).X);        // for Overlaying of GOLD
                // The Y pick table only covers columns between the ring's left and right edges.
                if (currentX >= m_boundaryY.Left && currentX <= m_boundaryY.Right)
                {
                    double startAngle = m_yAxis2DPickBuffer[(int)Math.Round(m_dragStartPosition.X)];
                    double angleChange = m_yAxis2DPickBuffer[currentX] - startAngle;

                    // The Y overlay gets the negated table angles, unlike the X overlay.
                    YAxisCircleOverlay.StartAngle = -startAngle;
                    YAxisCircleOverlay.AngleChange = -angleChange;

                    // The label sits halfway between the start and current columns, above the
                    // ring, and shows the angle unchanged.
                    DrawYAngleToCanvas(new Point((e.GetPosition(viewport3D).X + m_dragStartPosition.X) / 2,0), rotationAngle);
                }

                m_dragYRotation = rotationAngle;
                Arc2Rotation.Angle = m_totalYRotation + rotationAngle;
            }
            else
            {
                Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Ends a Y drag with the same commit order as the X ring: total angle, reset increment,
        /// then fold the last input into the base.
        /// </summary>
        private void YAxisCircle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            m_dragStarted = false;
            m_totalYRotation = Arc2Rotation.Angle;
            m_dragYRotation = 0;
            m_cubeRotation = m_lastRotationInput * m_cubeRotation;
            m_lastRotationInput = Quaternion.Identity;
            RotationEnded?.Invoke(this, new EventArgs()); // go into rest mode  
            Cursor = Cursors.Arrow;
            Mouse.Capture(null);
            StopYOpacityAnimation();
            StartYOverlayAnimation();
            AngleChange.Visibility = Visibility.Collapsed;
        }

        private void YAxisCircle_MouseLeave(object sender, MouseEventArgs e)
        {
            
            Cursor = Cursors.Arrow;
        }
        #endregion
        #region Z-Axis Circle
        private void ZAxisCircle_MouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Same entry flow as the other rings; the Z angle is later measured around the ring's
        /// screen center instead of along one screen axis.
        /// </summary>
        private void ZAxisCircle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                ZPopup.IsOpen = true;
                ZRelativeTextBox.Focus();
                return;
            }
            StopCubeAnimation();
            StopZOverlayAnimation();
            m_dragStarted = true;
            Cursor = m_grabHand;
            RotationStarted?.Invoke(this, new EventArgs()); // go Into measuring Mode
            m_dragStartPosition = e.GetPosition(viewport3D);
            DrawZAngleToCanvas(m_dragStartPosition, 0);
            AngleChange.Visibility = Visibility.Visible;
            StartZOpacityAnimation();
            ZAxisCircle.CaptureMouse();
        }

        /// <summary>
        /// Z drags measure the signed angle swept around the ring's center. The angle is negated
        /// everywhere it leaves this handler, so the preview, the event, the overlay and the arc
        /// agree.
        /// </summary>
        private void ZAxisCircle_MouseMove(object sender, MouseEventArgs e)
        {
            if(m_dragStarted)
            {
                double rotationAngle = ComputeZAxisRotation(e.GetPosition(viewport3D));
                if (double.IsNaN(rotationAngle) || double.IsInfinity(rotationAngle))
                    return;

                // Increment since the previous move, before the negation applied below.
                double dragRotation = rotationAngle - m_dragZRotation;

                // from x axis
                Point middle = new Point(m_boundaryZ.Left + (m_boundaryZ.Width / 2), m_boundaryZ.Top + (m_boundaryZ.Height / 2));
                double cX = m_dragStartPosition.X - middle.X;
                double cY = m_dragStartPosition.Y - middle.Y;
                Vector center = new Vector(cX, cY);
                Vector xAxis = new Vector(1, 0);

                double xC = Vector.AngleBetween(center, xAxis);

                if (!UpdateExternally)
                {
                    // Negated because Vector.AngleBetween works in screen coordinates, where Y
                    // grows downward.
                    UpdateCubeRotation(new Vector3D(0, 0, 1), -rotationAngle);
                }

                RotationChanged?.Invoke(this, new RotationEventArgs(m_totalZRotation - rotationAngle, -rotationAngle, -dragRotation, RotationEventArgs.RotationAxisType.Z, xC));
                ZAxisCircleOverlay.StartAngle = xC;
                ZAxisCircleOverlay.AngleChange = -rotationAngle;
                m_dragZRotation = rotationAngle;
                Arc3Rotation.Angle = m_totalZRotation - rotationAngle;

                // The label follows the bisector of the start and current directions.
                DrawZAngleToCanvas(e.GetPosition(viewport3D), rotationAngle);
            }
            else
            {
                Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Ends a Z drag; m_totalZRotation takes the arc angle, which already includes the
        /// negation.
        /// </summary>
        private void ZAxisCircle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            m_dragStarted = false;
            m_totalZRotation = Arc3Rotation.Angle;
            m_dragZRotation = 0;
            Cursor = Cursors.Arrow;
            m_cubeRotation = m_lastRotationInput * m_cubeRotation;
            m_lastRotationInput = Quaternion.Identity;
            RotationEnded?.Invoke(this, new EventArgs()); // go into rest mode  
            Mouse.Capture(null);
            StartZOverlayAnimation();
            AngleChange.Visibility = Visibility.Collapsed;
            StopZOpacityAnimation();
        }

        private void ZAxisCircle_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }
        #endregion
        #region Buttons
        /// <summary>
        /// Dispatches by button name to the axis whose popup was used. The popup closes first, so
        /// text that fails to parse closes it without raising events.
        /// </summary>
        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
                return;


            switch ((sender as Button).Name)
            {
                case "ZApplyBtn":
                    ZPopup.IsOpen = false;
                    double zValue;
                    // Parsed with the current culture's number format; the cube itself is not
                    // changed here, only the events are raised.
                    if (!double.TryParse(ZRelativeTextBox.Text, out zValue))
                        return;

                    RotationStarted?.Invoke(this, EventArgs.Empty);
                    // The typed value fills all three angle slots, since a typed angle is a total,
                    // relative and incremental change at once.
                    RotationChanged?.Invoke(this, new RotationEventArgs(zValue, zValue, zValue, RotationEventArgs.RotationAxisType.Z));
                    RotationEnded?.Invoke(this, EventArgs.Empty);

                    break;
                case "XApplyBtn":
                    XPopup.IsOpen = false;
                    double xValue;
                    if (!double.TryParse(XRelativeTextBox.Text, out xValue))
                        return;

                    RotationStarted?.Invoke(this, EventArgs.Empty);
                    RotationChanged?.Invoke(this, new RotationEventArgs(xValue, xValue, xValue, RotationEventArgs.RotationAxisType.X));
                    RotationEnded?.Invoke(this, EventArgs.Empty);
                    break;
                case "YApplyBtn":
                    YPopup.IsOpen = false;
                    double yValue;
                    if (!double.TryParse(YRelativeTextBox.Text, out yValue))
                        return;

                    RotationStarted?.Invoke(this, EventArgs.Empty);
                    RotationChanged?.Invoke(this, new RotationEventArgs(yValue, yValue, yValue, RotationEventArgs.RotationAxisType.Y));
                    RotationEnded?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Closes all three popups regardless of which one was open.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            XPopup.IsOpen = false;
            YPopup.IsOpen = false;
            ZPopup.IsOpen = false;


        }
        #endregion
        #region Animation Handling
        /// <summary>
        /// During an X drag, fades the Y and Z rings' front brushes out over 0.3 s so only the X
        /// ring stands out.
        /// </summary>
        private void StartXOpacityAnimation()
        {
            var opacityAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(0.3)
            };

            YFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
            ZFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
        }

        /// <summary>
        /// Brings the Y and Z front brushes back to full opacity over 0.2 s; starting a new
        /// animation hands over from the current value of the fade.
        /// </summary>
        private void StopXOpacityAnimation()
        {
            var opacityAnimation = new DoubleAnimation
            {
                To = 1,
                Duration = TimeSpan.FromSeconds(0.2)
            };

            YFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
            ZFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
        }

        /// <summary>
        /// During a Y drag, fades the X and Z front brushes out over 0.3 s.
        /// </summary>
        private void StartYOpacityAnimation()
        {
            var opacityAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(0.3)
            };

            XFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
            ZFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
        }

        /// <summary>
        /// Restores the X and Z front brushes to full opacity over 0.2 s.
        /// </summary>
        private void StopYOpacityAnimation()
        {
            var opacityAnimation = new DoubleAnimation
            {
                To = 1,
                Duration = TimeSpan.FromSeconds(0.2)
            };

            XFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
            ZFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
        }

        /// <summary>
        /// During a Z drag, fades the X and Y front brushes out over 0.3 s.
        /// </summary>
        private void StartZOpacityAnimation()
        {
            var opacityAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(0.3)
            };

            XFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
            YFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
        }

        /// <summary>
        /// Restores the X and Y front brushes to full opacity over 0.2 s.
        /// </summary>
        private void StopZOpacityAnimation()
        {
            var opacityAnimation = new DoubleAnimation
            {
                To = 1,
                Duration = TimeSpan.FromSeconds(0.2)
            };

            XFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
            YFrontDiffuseBrush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
        }

        /// <summary>
        /// Moves the arc's start to its far end and flips its sign, so it covers the same span but
        /// is anchored at the current drag position. For example, start 30 and change 40 become
        /// start 70 and change -40, which then shrinks toward 70.
        /// </summary>
        private void StartXOverlayAnimation()
        {
            XAxisCircleOverlay.StartAngle += XAxisCircleOverlay.AngleChange;
            XAxisCircleOverlay.AngleChange *= -1;

            // Despite the name, this animation drives the arc's AngleChange to 0, not an opacity.
            var opacityAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(0.3)
            };

            // Alpha 0 in both targets fades the overlay brushes to fully transparent while they
            // shrink.
            var goldColorAnimation = new ColorAnimation
            {
                To = Color.FromArgb(0, 255, 215, 0),
                Duration = TimeSpan.FromSeconds(0.3)
            };

            var transparentColorAnimation = new ColorAnimation
            {
                To = Color.FromArgb(0, 0, 0, 0),
                Duration = TimeSpan.FromSeconds(0.3)
            };

            XAxisCircleOverlay.BeginAnimation(CircleOverlay.AngleChangeProperty, opacityAnimation);
            XOverlayFrontDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, goldColorAnimation);
            XOverlayFrontSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, transparentColorAnimation);
            XOverlayBackDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, goldColorAnimation);
            XOverlayBackSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, transparentColorAnimation);
        }

        /// <summary>
        /// Clears a fading overlay so a new drag starts from an empty arc. Passing null to
        /// BeginAnimation removes the animation, so the local values set below take effect again.
        /// </summary>
        private void StopXOverlayAnimation()
        {
            XAxisCircleOverlay.freeze();

            XAxisCircleOverlay.BeginAnimation(CircleOverlay.AngleChangeProperty, null);
            XOverlayFrontDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
            XOverlayFrontSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
            XOverlayBackDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
            XOverlayBackSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);

            XAxisCircleOverlay.AngleChange = 0;
            XAxisCircleOverlay.StartAngle = 0;

            XAxisCircleOverlay.unfreeze();
        }

        /// <summary>
        /// Same handover as StartXOverlayAnimation for the Y arc: re-anchor at the end, then shrink
        /// and fade over 0.3 s.
        /// </summary>
        private void StartYOverlayAnimation()
        {
            YAxisCircleOverlay.StartAngle += YAxisCircleOverlay.AngleChange;
            YAxisCircleOverlay.AngleChange *= -1;

            var opacityAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(0.3)
            };

            var goldColorAnimation = new ColorAnimation
            {
                To = Color.FromArgb(0, 255, 215, 0),
                Duration = TimeSpan.FromSeconds(0.3)
            };

            var transparentColorAnimation = new ColorAnimation
            {
                To = Color.FromArgb(0, 0, 0, 0),
                Duration = TimeSpan.FromSeconds(0.3)
            };

            YAxisCircleOverlay.BeginAnimation(CircleOverlay.AngleChangeProperty, opacityAnimation);
            YOverlayFrontDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, goldColorAnimation);
            YOverlayFrontSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, transparentColorAnimation);
            YOverlayBackDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, goldColorAnimation);
            YOverlayBackSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, transparentColorAnimation);
        }

        /// <summary>
        /// Removes the Y overlay's animations and zeroes its arc before a new Y drag.
        /// </summary>
        private void StopYOverlayAnimation()
        {
            YAxisCircleOverlay.freeze();

            YAxisCircleOverlay.BeginAnimation(CircleOverlay.AngleChangeProperty, null);
            YOverlayFrontDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
            YOverlayFrontSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
            YOverlayBackDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
            YOverlayBackSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);

            YAxisCircleOverlay.AngleChange = 0;
            YAxisCircleOverlay.StartAngle = 0;

            YAxisCircleOverlay.unfreeze();
        }

        /// <summary>
        /// Same handover for the Z arc, whose start is xC and whose change is the negated sweep.
        /// </summary>
        private void StartZOverlayAnimation()
        {
            ZAxisCircleOverlay.StartAngle += ZAxisCircleOverlay.AngleChange;
            ZAxisCircleOverlay.AngleChange *= -1;

            var opacityAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(0.3)
            };

            var goldColorAnimation = new ColorAnimation
            {
                To = Color.FromArgb(0, 255, 215, 0),
                Duration = TimeSpan.FromSeconds(0.3)
            };

            var transparentColorAnimation = new ColorAnimation
            {
                To = Color.FromArgb(0, 0, 0, 0),
                Duration = TimeSpan.FromSeconds(0.3)
            };

            ZAxisCircleOverlay.BeginAnimation(CircleOverlay.AngleChangeProperty, opacityAnimation);
            ZOverlayFrontDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, goldColorAnimation);
            ZOverlayFrontSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, transparentColorAnimation);
            ZOverlayBackDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, goldColorAnimation);
            ZOverlayBackSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, transparentColorAnimation);
        }

        /// <summary>
        /// Removes the Z overlay's animations and zeroes its arc before a new Z drag.
        /// </summary>
        private void StopZOverlayAnimation()
        {
            ZAxisCircleOverlay.freeze();

            ZAxisCircleOverlay.BeginAnimation(CircleOverlay.AngleChangeProperty, null);
            ZOverlayFrontDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
            ZOverlayFrontSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
            ZOverlayBackDiffuseBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
            ZOverlayBackSpecularBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);

            ZAxisCircleOverlay.AngleChange = 0;
            ZAxisCircleOverlay.StartAngle = 0;

            ZAxisCircleOverlay.unfreeze();
        }
        #endregion
        #region 3D Rotation Handling
        /// <summary>
        /// Treats the vertical offset from the ring's center, scaled by its half height, as a
        /// cosine. The return value is the difference of the arccosines in degrees, current minus
        /// start. For example, with height 200 and center Y 100, a start at Y 100 gives 90°, a move
        /// to Y 0 gives 0°, and the result is -90.
        /// </summary>
        private double ComputeXAxisRotation(Point currentMousePosition)
        {
            Point middle = new Point(m_boundaryX.Left + (m_boundaryX.Width / 2), m_boundaryX.Top + (m_boundaryX.Height / 2));
            // Only the current value is clamped; a start outside [-1, 1] makes Acos return NaN,
            // which the callers skip.
            double sY = -(m_dragStartPosition.Y - middle.Y) / (m_boundaryX.Height / 2);
            double cY = -(currentMousePosition.Y - middle.Y) / (m_boundaryX.Height / 2);

            // clamp value in case currentMousePosition is out of boundary
            cY = cY > 1 ? 1 : cY;
            cY = cY < -1 ? -1 : cY;

            double cA = Math.Acos(cY) * 180.0 / Math.PI;
            double sA = Math.Acos(sY) * 180.0 / Math.PI;
            return cA - sA;
        }

        /// <summary>
        /// The horizontal counterpart of ComputeXAxisRotation, using the X offset scaled by half
        /// the ring's width. For example, with width 200 and center X 100, moving from X 100 to X
        /// 200 gives acos(-1) - acos(0) = 180 - 90 = 90.
        /// </summary>
        private double ComputeYAxisRotation(Point currentMousePosition)
        {
            Point middle = new Point(m_boundaryY.Left + (m_boundaryY.Width / 2), m_boundaryY.Top + (m_boundaryY.Height / 2));
            double sX = -(m_dragStartPosition.X - middle.X) / (m_boundaryY.Width / 2);
            double cX = -(currentMousePosition.X - middle.X) / (m_boundaryY.Width / 2);

            // clamp value in case currentMousePosition is out of boundary
            cX = cX > 1 ? 1 : cX;
            cX = cX < -1 ? -1 : cX;

            double cA = Math.Acos(cX) * 180.0 / Math.PI;
            double sA = Math.Acos(sX) * 180.0 / Math.PI;
            return cA - sA;
        }

        /// <summary>
        /// Returns the signed angle in degrees, within ±180, from the start offset to the current
        /// offset around the ring's center, as computed by Vector.AngleBetween.
        /// </summary>
        private double ComputeZAxisRotation(Point currentMousePosition)
        {
            Point middle = new Point(m_boundaryZ.Left + (m_boundaryZ.Width / 2), m_boundaryZ.Top + (m_boundaryZ.Height / 2));
            double sX = m_dragStartPosition.X - middle.X;
            double sY = m_dragStartPosition.Y - middle.Y;
            Vector v_Start = new Vector(sX, sY);

            double cX = currentMousePosition.X - middle.X;
            double cY = currentMousePosition.Y - middle.Y;
            Vector v_Current = new Vector(cX, cY);

            return Vector.AngleBetween(v_Start, v_Current);
        }

        /// <summary>
        /// Builds the drag rotation from an axis and an angle in degrees and applies it after the
        /// committed base; the result is previewed without animation.
        /// </summary>
        private void UpdateCubeRotation(Vector3D axis, double angle)
        {
            m_lastRotationInput = new Quaternion(axis, angle);
            m_currentRotation = m_lastRotationInput * m_cubeRotation;
            UpdateCubeVisual(m_currentRotation);
        }
        #endregion
        #region CalmeraAngleToCanvas

        /// <summary>
        /// Places the shared angle label 50 px left of the X ring at the given row and shows the
        /// angle rounded to whole degrees.
        /// </summary>
        private void DrawXAngleToCanvas(Point position, double angle)
        {
            AngleChangeText.Text = Math.Round(angle).ToString() + "°";

            Canvas.SetLeft(AngleChange, m_boundaryX.Left - 50);
            Canvas.SetTop(AngleChange, position.Y);
        }

        /// <summary>
        /// Places the shared angle label 50 px above the Y ring at the given column.
        /// </summary>
        private void DrawYAngleToCanvas(Point position, double angle)
        {
            AngleChangeText.Text = Math.Round(angle).ToString() + "°";

            Canvas.SetLeft(AngleChange, position.X);
            Canvas.SetTop(AngleChange, m_boundaryY.Top - 50);
        }

        /// <summary>
        /// Positions the label outside the Z ring along the bisector of the start and current
        /// directions from the center. The bisector is found by adding the two unit vectors and
        /// normalizing the sum.
        /// </summary>
        private void DrawZAngleToCanvas(Point currentMousePosition, double angle)
        {
            Point middle = new Point(
                        m_boundaryZ.Left + (m_boundaryZ.Width / 2) + 0,
                        m_boundaryZ.Top + (m_boundaryZ.Height / 2) + 0
                    );
            double sX = m_dragStartPosition.X - middle.X;
            double sY = m_dragStartPosition.Y - middle.Y;
            Vector v_Start = new Vector(sX, sY);
            v_Start.Normalize();

            double cX = currentMousePosition.X - middle.X;
            double cY = currentMousePosition.Y - middle.Y;
            Vector v_Current = new Vector(cX, cY);
            v_Current.Normalize();

            Vector vC = v_Start + v_Current;
            vC.Normalize();

            // The +20 shift moves the point the label is placed from off the ring's exact center.
            Point origin = new Point(middle.X + 20, middle.Y + 20); // + is used to move place back to pole
            // X is taken from a radius of half the width plus 30 and Y from half the height plus
            // 20, so the label orbits slightly outside the ring.
            Point leftOrigin = origin + vC * (m_boundaryZ.Width / 2 + 30);
            Point topOrigin = origin + vC * (m_boundaryZ.Height / 2 + 20);

            double outsideValueX = leftOrigin.X;
            double outsideValueY = topOrigin.Y;

            AngleChangeText.Text = Math.Round(angle).ToString() + "°";

            // Subtracting half the label's rendered size centers it on the computed point;
            // ActualWidth is 0 until the label has been laid out once.
            Canvas.SetLeft(AngleChange, outsideValueX - AngleChange.ActualWidth / 2);
            Canvas.SetTop(AngleChange, outsideValueY - AngleChange.ActualHeight / 2);
        }

        #endregion
        #region 2D Pick

        /// <summary>
        /// Projects each ring point into viewport3D and keys it by its rounded screen Y. The value
        /// is the point's angle from (0, -1, 0) in degrees. For points that round to the same row,
        /// the first one wins. The bounds grow to include every projected point, and the rows with
        /// no point are then filled in.
        /// </summary>
        private void InitXAxis2DPickBuffer(Visual3D visual, Point3DCollection points, ref Rect boundary2D, Dictionary<int, double> dictionary1DToAngle)
        {
            var transform = visual.TransformToAncestor(viewport3D);

            // TransformToAncestor can return null when the ring is not connected to viewport3D;
            // the table then stays empty.
            if (transform != null && points != null)
            {
                foreach (var point in points)
                {
                    var p2D = transform.Transform(point);
                    int root = (int)Math.Round(p2D.Y);

                    if (!dictionary1DToAngle.ContainsKey(root))
                        dictionary1DToAngle.Add(root, Vector3D.AngleBetween((Vector3D)point, new Vector3D(0, -1, 0)));

                    boundary2D.Union(p2D);
                }

                // The top and bottom rows round the minimum and maximum projected Y, so both are
                // keys already; FillMissingKeys depends on the start row having a value.
                var start = (int)Math.Round(boundary2D.Top);
                var end = (int)Math.Round(boundary2D.Bottom);
                FillMissingKeys(start, end, dictionary1DToAngle);
            }
        }

        /// <summary>
        /// Marking the event handled stops this MouseUp from bubbling further, so handlers
        /// registered for unhandled events only do not react to clicks inside the popup.
        /// </summary>
        private void ZPopup_MouseUp(object sender, MouseButtonEventArgs e)
        {

            e.Handled = true;
        }


        private void XPopup_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void YPopup_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Fills every absent integer key between start and end by stepping from the previous key
        /// toward the next present one. Example: 10→30 and 13→60 give 11→40, since 30 - (30-60)/3 =
        /// 40, and then 12→50, since 40 - (40-60)/2 = 50.
        /// </summary>
        private void FillMissingKeys(int start, int end, Dictionary<int, double> dictionary1DToAngle)
        {
            int currentStart = start;
            for (int i = start; i <= end; i++)
            {
                if (!dictionary1DToAngle.ContainsKey(i))
                {
                    double keySteps = Math.Abs(i - FindNextValidKey(i, dictionary1DToAngle));
                    // currentStart is always the previous integer here, because it is set to i
                    // after each step, whether or not i was added.
                    double angleRange = dictionary1DToAngle[currentStart] - dictionary1DToAngle[FindNextValidKey(i, dictionary1DToAngle)];

                    double resultAngle = dictionary1DToAngle[currentStart] - (angleRange / (keySteps + 1));

                    dictionary1DToAngle.Add(i, resultAngle);
                }

                currentStart = i;
            }
        }

        /// <summary>
        /// Scans upward one integer at a time up to the largest key, returning the first key
        /// present, or 0 when none is found. Keys.Max() is evaluated again on each loop test.
        /// </summary>
        private int FindNextValidKey(int from, Dictionary<int, double> dictionary1DToAngle)
        {
            for (int i = from + 1; i <= dictionary1DToAngle.Keys.Max(); i++)
            {
                if (dictionary1DToAngle.ContainsKey(i))
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// Same as InitXAxis2DPickBuffer, but the table is keyed by the rounded screen X and the
        /// angle is measured from (1, 0, 0). The fill covers the columns from left to right.
        /// </summary>
        private void InitYAxis2DPickBuffer(Visual3D visual, Point3DCollection points, ref Rect boundary2D, Dictionary<int, double> dictionary1DToAngle)
        {
            var transform = visual.TransformToAncestor(viewport3D);

            if (transform != null && points != null)
            {
                foreach (var point in points)
                {
                    var p2D = transform.Transform(point);
                    int root = (int)Math.Round(p2D.X);

                    if (!dictionary1DToAngle.ContainsKey(root))
                        dictionary1DToAngle.Add(root, Vector3D.AngleBetween((Vector3D)point, new Vector3D(1, 0, 0)));

                    boundary2D.Union(p2D);
                }

                var start = (int)Math.Round(boundary2D.Left);
                var end = (int)Math.Round(boundary2D.Right);
                FillMissingKeys(start, end, dictionary1DToAngle);
            }

        }

        /// <summary>
        /// Projects the Z ring's points to get its screen bounds, whose center all Z angle and
        /// label math uses. The table is keyed by screen X and measured from (1, 0, 0), with no gap
        /// filling.
        /// </summary>
        private void InitZAxis2DPickBuffer(Visual3D visual, Point3DCollection points, ref Rect boundary2D, Dictionary<int, double> dictionary1DToAngle)
        {
            var transform = visual.TransformToAncestor(viewport3D);

            if (transform != null && points != null)
            {
                foreach (var point in points)
                {
                    var p2D = transform.Transform(point);
                    int root = (int)Math.Round(p2D.X);

                    if (!dictionary1DToAngle.ContainsKey(root))
                        dictionary1DToAngle.Add(root, Vector3D.AngleBetween((Vector3D)point, new Vector3D(1, 0, 0)));

                    boundary2D.Union(p2D);
                }
            }
        }
        #endregion

        #region Cube Handling
        /// <summary>
        /// Applies one orientation to the cube and all axis markers together so they stay aligned.
        /// Without animate, running animations are cleared first, since an active animation would
        /// override the local value. With animate, each moves there over 0.2 s.
        /// </summary>
        private void UpdateCubeVisual(Quaternion q, bool animate = false)
        {
            if (!animate)
            {
                StopCubeAnimation();
                CubeRotation.Quaternion = q;
                Axis1.Quaternion = q;
                Axis2.Quaternion = q;
                Axis3.Quaternion = q;
                AxisOrigin.Quaternion = q;
                return;
            }

            // A single animation object is shared by all five rotations, so they move in step.
            var animation = new QuaternionAnimation
            {
                To = q,
                Duration = TimeSpan.FromSeconds(0.2),
            };
            CubeRotation.BeginAnimation(QuaternionRotation3D.QuaternionProperty, animation);
            Axis1.BeginAnimation(QuaternionRotation3D.QuaternionProperty, animation);
            Axis2.BeginAnimation(QuaternionRotation3D.QuaternionProperty, animation);
            Axis3.BeginAnimation(QuaternionRotation3D.QuaternionProperty, animation);
            AxisOrigin.BeginAnimation(QuaternionRotation3D.QuaternionProperty, animation);
        }

        /// <summary>
        /// Removes all five rotation animations and snaps the visuals back to the committed base
        /// m_cubeRotation, dropping any uncommitted preview.
        /// </summary>
        private void StopCubeAnimation()
        {
            CubeRotation.BeginAnimation(QuaternionRotation3D.QuaternionProperty, null);
            Axis1.BeginAnimation(QuaternionRotation3D.QuaternionProperty, null);
            Axis2.BeginAnimation(QuaternionRotation3D.QuaternionProperty, null);
            Axis3.BeginAnimation(QuaternionRotation3D.QuaternionProperty, null);
            AxisOrigin.BeginAnimation(QuaternionRotation3D.QuaternionProperty, null);

            CubeRotation.Quaternion = m_cubeRotation;
            Axis1.Quaternion = m_cubeRotation;
            Axis2.Quaternion = m_cubeRotation;
            Axis3.Quaternion = m_cubeRotation;
            AxisOrigin.Quaternion = m_cubeRotation;
        }

        /// <summary>
        /// Returns the cube's effective quaternion, which during an animation is the value at that
        /// moment, not the target.
        /// </summary>
        internal Quaternion GetCubeRotation()
        {
            return CubeRotation.Quaternion;
        }

        /// <summary>
        /// Accepted only while UpdateExternally is true and HasNaNOrInfinityValue reports false. It
        /// replaces the committed base, so later ring drags start from q.
        /// </summary>
        internal void SetCubeRotation(Quaternion q, bool animate = false)
        {
            if (UpdateExternally && !q.HasNaNOrInfinityValue())
            {
                m_cubeRotation = q;
                UpdateCubeVisual(q, animate);
            }            
        }

        /// <summary>
        /// Moves the cube and all axis markers by the same offset, either at once or over 0.2 s.
        /// </summary>
        internal void SetCubePosition(Vector3D v, bool animate = false)
        {
            if (!animate)
            {
                TranslateVisual(Axis1Translation, v);
                TranslateVisual(Axis2Translation, v);
                TranslateVisual(Axis3Translation, v);
                TranslateVisual(AxisOriginTranslation, v);
                TranslateVisual(CubeTranslation, v);
            }
            else
            {
                TranslateVisualAnimation(Axis1Translation, v);
                TranslateVisualAnimation(Axis2Translation, v);
                TranslateVisualAnimation(Axis3Translation, v);
                TranslateVisualAnimation(AxisOriginTranslation, v);
                TranslateVisualAnimation(CubeTranslation, v);
            }
        }

        private DoubleAnimation CreateDoubleAnimation(double to, float seconds)
        {
            return new DoubleAnimation
            {
                To = to,
                Duration = TimeSpan.FromSeconds(seconds)
            };
        }

        /// <summary>
        /// Animates the three offsets separately to the target vector over 0.2 s.
        /// </summary>
        private void TranslateVisualAnimation(TranslateTransform3D transform, Vector3D v)
        {
            var xTranslationAnimation = CreateDoubleAnimation(v.X, 0.2f);
            var yTranslationAnimation = CreateDoubleAnimation(v.Y, 0.2f);
            var zTranslationAnimation = CreateDoubleAnimation(v.Z, 0.2f);

            transform.BeginAnimation(TranslateTransform3D.OffsetXProperty, xTranslationAnimation);
            transform.BeginAnimation(TranslateTransform3D.OffsetYProperty, yTranslationAnimation);
            transform.BeginAnimation(TranslateTransform3D.OffsetZProperty, zTranslationAnimation);
        }

        /// <summary>
        /// Sets the offsets as local values; any animation still held on them takes precedence over
        /// these values.
        /// </summary>
        private void TranslateVisual(TranslateTransform3D transform, Vector3D v)
        {
            transform.OffsetX = v.X;
            transform.OffsetY = v.Y;
            transform.OffsetZ = v.Z;
        }

        #endregion
        #region Camera Handling
        /// <summary>
        /// Applies only while UpdateExternally is true and the quaternion passes the
        /// HasNaNOrInfinityValue check. It copies the quaternion's axis and its angle in degrees
        /// into Camera.
        /// </summary>
        internal void SetCameraOrientation(Quaternion quaternion)
        {
            if (UpdateExternally && !quaternion.HasNaNOrInfinityValue())
            {
                this.Camera.Axis = quaternion.Axis;
                this.Camera.Angle = quaternion.Angle;
            }
        }

        #endregion
    }
}
