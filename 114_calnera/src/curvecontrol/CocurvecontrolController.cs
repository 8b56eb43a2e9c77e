using System;
using System.Windows.Forms;

namespace calnera.curvecontrol
{
    public class CursorMouseEvent : MouseEventArgs, ICursorEvent
    {
        /// <summary>
        /// Coordinates are shifted by the canvas padding, so tools work relative to the content
        /// area.
        /// </summary>
        public CursorMouseEvent(Canvas canvas, MouseEventArgs args) :
            base(args.Button, args.Clicks, args.X - canvas.Padding.Left, args.Y - canvas.Padding.Top, args.Delta)
        {
        }
        /// <summary>
        /// The cursor that will be set if no tool has yet set one.
        /// </summary>
        public Cursor Cursor { get; set; }
    }

    public class CursorKeyEvent : KeyEventArgs, ICursorEvent
    {
        public CursorKeyEvent(KeyEventArgs args) : base(args.KeyData)
        {
        }

        /// <summary>
        /// The cursor that will be set if no tool has yet set one.
        /// </summary>
        public Cursor Cursor { get; set; }
    }

    /// <summary>
    /// Continuously is true for the shared Changing instance, which marks a change still in
    /// progress, and false for Changed, which marks a finished one.
    /// </summary>
    public class ModelChangedEventArgs : EventArgs
    {
        public ModelChangedEventArgs(bool continuously)
        {
            this.Continuously = continuously;
        }

        public bool Continuously
        {
            get;
            private set;
        }

        public static readonly ModelChangedEventArgs Changed = new ModelChangedEventArgs(false);
        public static readonly ModelChangedEventArgs Changing = new ModelChangedEventArgs(true);
    }
}
