using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace BrowserControls
{
    /// <summary>
    /// Image button with a second image set that is shown while the button is toggled.
    /// </summary>
    [ToolboxBitmapAttribute(typeof(Button))]
    [ToolboxItem(true), ToolboxItemFilter("BrowserControls")]
    [Description("Image Toggle Button.")]
    public class ImageToggleButton : ImageButton
    {
        #region fields

        private ToggleButtonState m_toggleState = ToggleButtonState.Normal;
        private ImageSet m_secondaryImageSet = new ImageSet();
        private bool m_autoToggle = true;

        #endregion fields

        #region events

        public event EventHandler ToggleStateChanged;
        public event EventHandler AutoToggleChanged;

        /// <summary>
        /// The active set is switched before handlers run, so a handler sees the new look already
        /// chosen.
        /// </summary>
        protected virtual void OnToggleStateChanged(EventArgs e)
        {
            if (this.m_toggleState == ToggleButtonState.Normal)
            {
                this.ActiveImageSet = this.PrimaryImageSet;
            }
            else
            {
                this.ActiveImageSet = this.m_secondaryImageSet;
            }

            if (this.ToggleStateChanged != null)
            {
                this.ToggleStateChanged(this, e);
            }
        }

        protected virtual void OnAutoToggleChanged(EventArgs e)
        {
            if (this.AutoToggleChanged != null)
            {
                this.AutoToggleChanged(this, e);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            if (this.m_autoToggle)
            {
                // Toggles before base.OnClick, so Click handlers see the new state.
                this.ToggleState = this.m_toggleState == ToggleButtonState.Toggled ? ToggleButtonState.Normal : ToggleButtonState.Toggled;
            }

            base.OnClick(e);
        }

        #endregion events

        #region properties

        [DefaultValue(ToggleButtonState.Normal)]
        [Category("ImageButton")]
        public ToggleButtonState ToggleState
        {
            get
            {
                return m_toggleState;
            }
            set
            {
                if (this.m_toggleState != value)
                {
                    m_toggleState = value;
                    OnToggleStateChanged(EventArgs.Empty);
                    // The event fires before Invalidate, and only on a real change.
                    this.Invalidate();
                }
            }
        }

        [DefaultValue(true)]
        [Category("ImageButton")]
        public bool AutoToggle
        {
            get
            {
                return this.m_autoToggle;
            }
            set
            {
                if (this.m_autoToggle != value)
                {
                    m_autoToggle = value;
                    OnAutoToggleChanged(EventArgs.Empty);
                }
            }
        }

        #region secondary image properties

        [DefaultValue(null)]
        [Category("ImageButton")]
        public Image ImageNormal2
        {
            get
            {
                return this.m_secondaryImageSet.Normal;
            }
            set
            {
                // Same ownership rule as the primary images: when OwnsImages is true, a replaced
                // image is disposed.
                if (this.OwnsImages && m_secondaryImageSet.Normal != null)
                {
                    m_secondaryImageSet.Normal.Dispose();
                }

                m_secondaryImageSet.Normal = value;
                this.Invalidate();
            }
        }

        [DefaultValue(null)]
        [Category("ImageButton")]
        public Image ImageHot2
        {
            get
            {
                return m_secondaryImageSet.Hot;
            }
            set
            {
                if (this.OwnsImages && m_secondaryImageSet.Hot != null)
                {
                    m_secondaryImageSet.Hot.Dispose();
                }

                m_secondaryImageSet.Hot = value;
                this.Invalidate();
            }
        }

        [DefaultValue(null)]
        [Category("ImageButton")]
        public Image ImagePushed2
        {
            get
            {
                return this.m_secondaryImageSet.Pushed;
            }
            set
            {
                if (this.OwnsImages && m_secondaryImageSet.Pushed != null)
                {
                    m_secondaryImageSet.Pushed.Dispose();
                }

                m_secondaryImageSet.Pushed = value;
                this.Invalidate();
            }
        }

        [DefaultValue(null)]
        [Category("ImageButton")]
        public Image ImageDisabled2
        {
            get
            {
                return this.m_secondaryImageSet.Disabled;
            }
            set
            {
                if (this.OwnsImages && m_secondaryImageSet.Disabled != null)
                {
                    m_secondaryImageSet.Disabled.Dispose();
                }

                m_secondaryImageSet.Disabled = value;
                this.Invalidate();
            }
        }

        #endregion secondary image properites

        #endregion properties

        #region methods

        protected override void Dispose(bool disposing)
        {
            // The base disposes the primary set, and this disposes the secondary set. An image
            // shared by both sets is disposed twice.
            base.Dispose(disposing);

            if (this.OwnsImages && disposing)
            {
                if (this.m_secondaryImageSet.Normal != null)
                {
                    this.m_secondaryImageSet.Normal.Dispose();
                }

                if (this.m_secondaryImageSet.Hot != null)
                {
                    this.m_secondaryImageSet.Hot.Dispose();
                }

                if (this.m_secondaryImageSet.Disabled != null)
                {
                    this.m_secondaryImageSet.Disabled.Dispose();
                }

                if (this.m_secondaryImageSet.Pushed != null)
                {
                    this.m_secondaryImageSet.Pushed.Dispose();
                }
            }
        }

        /// <summary>
        /// Supplies accessibility that reports the toggle as Checked.
        /// </summary>
        protected override AccessibleObject CreateAccessibilityInstance()
        {
            return new ImageToggleButtonAccessibleObject(this);
        }

        #endregion methods

        public class ImageToggleButtonAccessibleObject : Control.ControlAccessibleObject
        {
            public ImageToggleButtonAccessibleObject(Control ownerControl)
                : base(ownerControl)
            {
            }

            public new ImageToggleButton Owner
            {
                get { return (ImageToggleButton)base.Owner; }
            }

            /// <summary>
            /// No child elements, so accessibility tools treat the button as a single element.
            /// </summary>
            public override int GetChildCount()
            {
                return 0;
            }

            public override AccessibleObject GetChild(int index)
            {
                return null;
            }

            public override AccessibleStates State
            {
                get
                {
                    // Only the Checked state is reported. Focus, disabled and other states are not
                    // combined in.
                    if (this.Owner.ToggleState == ToggleButtonState.Toggled)
                    {
                        return AccessibleStates.Checked;
                    }
                    else
                    {
                        return AccessibleStates.Default;
                    }
                }
            }

            public override void DoDefaultAction()
            {
                // Goes through the click path, so the default accessibility action also toggles
                // when AutoToggle is on.
                this.Owner.InvokeOnClick(this.Owner, EventArgs.Empty);
            }
        }
    }
}
