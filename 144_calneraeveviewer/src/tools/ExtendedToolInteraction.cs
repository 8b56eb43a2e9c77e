/*
 * Gives tools a base interactor that passes keyboard, mouse and wheel events to an
 * ExtendedTransformationInteractor. That interactor is created only when the constructor gets a
 * profile. Without one, every call hits a null-conditional and does nothing, so subclasses can
 * override the virtual handlers and decide whether to call the base for navigation.
 * InteractionProfile sets which mouse buttons rotate, zoom, pan or fly, and whether selection and
 * alternative mode are allowed. Its static members give the preset for each tool kind.
 */
using System.Drawing;
using System.Windows.Forms;

using calnera.browser;
using calnera.eve;
using calnera.eveviewer;
using calnera.eveviewer.tools;

namespace calnera.eveviewer.tools
{
    internal class ExtendedToolInteractor : ToolInteractorBase, Interactor
    {
        /// <summary>
        /// A null profile means the tool gets no built-in navigation.
        /// </summary>
        protected ExtendedToolInteractor(EveViewerModel viewerModel, Tool tool, InteractionProfile? initTransformationInteractorProfile) : base(viewerModel, tool)
        {
            if (initTransformationInteractorProfile.HasValue)
            {
                // The true argument marks the interactor as secondary. Its UpdateCursor then
                // resets the tool's override cursor only on mouse up.
                m_transformationInteractor = new ExtendedTransformationInteractor(viewerModel, true)
                {
                    CurrentButtonMapping = initTransformationInteractorProfile.Value
                };
            }
            // Called after the transformation interactor is assigned, so the override below also
            // hands the tool to it.
            SetParent(tool);
        }

        /// <summary>
        /// Can only be set during construction or in an object initializer. It stays null when no
        /// profile was given.
        /// </summary>
        protected ExtendedTransformationInteractor m_transformationInteractor { get; init; }

        /// <summary>
        /// Keeps the tool and its navigation interactor bound to the same parent when the tool is
        /// moved.
        /// </summary>
        public override void SetParent(Tool tool)
        {
            base.SetParent(tool);
            m_transformationInteractor?.SetParent(tool);
        }

        public void UpdateCursor(bool forceUpdate = false)
        {
            m_transformationInteractor?.UpdateCursor(forceUpdate);
        }

        public virtual void handleKeyDown(Keys key)
        {
            m_transformationInteractor?.handleKeyDown(key);
        }

        public virtual void handleKeyUp(Keys key)
        {
            m_transformationInteractor?.handleKeyUp(key);
        }

        public virtual void handleMouseDown(Point location, MouseButtons button)
        {
            m_transformationInteractor?.handleMouseDown(location, button);
        }

        public virtual void handleMouseUp(Point location, MouseButtons button)
        {
            m_transformationInteractor?.handleMouseUp(location, button);
        }

        public virtual void handleMouseMove(Point newLoc)
        {
            m_transformationInteractor?.handleMouseMove(newLoc);
        }

        /// <summary>
        /// Double clicks are not passed to navigation, so subclasses get them alone.
        /// </summary>
        public virtual void handleMouseDoubleClick(Point location, MouseButtons button)
        {
        }

        public virtual void handleMouseWheel(float delta, Point location)
        {
            m_transformationInteractor?.handleMouseWheel(delta, location);
        }

        public virtual void disengage(bool rerender)
        {
            m_transformationInteractor?.disengage(rerender);
        }
    }

    /// <summary>
    /// Each button property is a flag set that can hold several buttons.
    /// ExtendedTransformationInteractor tests them in the order rotation, panning, zoom,
    /// flythrough, so when a button appears in two sets, the earlier one wins.
    /// </summary>
    public struct InteractionProfile
    {
        public MouseButtons FlythroughButtons { get; set; }
        public MouseButtons RotationButtons { get; set; }
        public MouseButtons ZoomButtons { get; set; }
        public MouseButtons PanningButtons { get; set; }
        public bool AllowSelection { get; set; }
        public bool AllowAlternativeMode { get; set; }

        /// <summary>
        /// Each preset is a static property that builds a new struct on every read. Changing a
        /// returned copy does not change the preset.
        /// </summary>
        public static InteractionProfile Rotation => new InteractionProfile()
        {
            RotationButtons = MouseButtons.Left | MouseButtons.Right,
            ZoomButtons = MouseButtons.None,
            PanningButtons = MouseButtons.Middle,
            FlythroughButtons = MouseButtons.None,
            AllowSelection = false,
            AllowAlternativeMode = true
        };
        /// <summary>
        /// Left drag zooms and right drag rotates, so both remain available in the zoom tool.
        /// </summary>
        public static InteractionProfile Zoom => new InteractionProfile()
        {
            ZoomButtons = MouseButtons.Left,
            RotationButtons = MouseButtons.Right,
            PanningButtons = MouseButtons.Middle,
            FlythroughButtons = MouseButtons.None,
            AllowSelection = false,
            AllowAlternativeMode = true
        };
        /// <summary>
        /// Left and middle both pan. Middle is already the pan button in every preset.
        /// </summary>
        public static InteractionProfile Panning => new InteractionProfile()
        {
            PanningButtons = MouseButtons.Left | MouseButtons.Middle,
            RotationButtons = MouseButtons.Right,
            ZoomButtons = MouseButtons.None,
            FlythroughButtons = MouseButtons.None,
            AllowSelection = false,
            AllowAlternativeMode = true
        };
        /// <summary>
        /// Left is in no navigation set, so it stays free for picking, and AllowSelection is true.
        /// </summary>
        public static InteractionProfile Selection => new InteractionProfile()
        {
            ZoomButtons = MouseButtons.None,
            RotationButtons = MouseButtons.Right,
            PanningButtons = MouseButtons.Middle,
            FlythroughButtons = MouseButtons.None,
            AllowSelection = true,
            AllowAlternativeMode = true
        };
        /// <summary>
        /// Same button layout as Selection but with selection turned off, which leaves the left
        /// button to the tool itself.
        /// </summary>
        public static InteractionProfile Tool => new InteractionProfile()
        {
            ZoomButtons = MouseButtons.None,
            RotationButtons = MouseButtons.Right,
            PanningButtons = MouseButtons.Middle,
            FlythroughButtons = MouseButtons.None,
            AllowSelection = false,
            AllowAlternativeMode = true
        };
        /// <summary>
        /// The only preset with flythrough buttons. Left drag steers the first-person camera, and
        /// the keys go to the FPS interactor while that press lasts.
        /// </summary>
        public static InteractionProfile Flythrough => new InteractionProfile()
        {
            ZoomButtons = MouseButtons.None,
            RotationButtons = MouseButtons.Right,
            PanningButtons = MouseButtons.Middle,
            FlythroughButtons = MouseButtons.Left,
            AllowSelection = false,
            AllowAlternativeMode = true
        };
    }
}
