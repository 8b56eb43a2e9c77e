/*
 * Provides a button strip for dialogs that paints an optional top border and lays out its children
 * with its own layout engine. The panel hands both layout and preferred-size queries to that
 * engine. The engine places left-anchored children from the left edge and all others from the
 * right edge. A designer class adds a designer action list.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.Drawing;
using System.Security.Permissions;
using System.ComponentModel;

namespace BrowserControls
{
	[Designer(typeof(DialogButtonPanelDesigner))]
	[ToolboxBitmap(typeof(System.Windows.Forms.FlowLayoutPanel))]
	public class DialogButtonPanel : Panel
	{
		public enum DialogButtonPanelBorderStyle
		{
			None,
			Single,
			Double,
			// The names the dialogs use: a line along the top edge, and the panel's default.
			Top = Single,
			Default = Double,
		}

		/// <summary>
		/// A single engine instance per panel; the LayoutEngine override returns it so WinForms
		/// uses it for layout.
		/// </summary>
		private DialogButtonPanelLayoutEngine layoutEngine = new DialogButtonPanelLayoutEngine();
		private DialogButtonPanelBorderStyle borderStyle = DialogButtonPanelBorderStyle.Double;

		public DialogButtonPanel()
		{
			BackColor = SystemColors.Control;
			AutoSize = true;
			Dock = DockStyle.Bottom;
		}

		[DefaultValue(DialogButtonPanelBorderStyle.Double), Browsable(true), Category("Appearance")]
		public DialogButtonPanelBorderStyle BorderStyle
		{
			get { return borderStyle; }
			set 
			{
				borderStyle = value;
				Invalidate();
			}
		}
		
		/// <summary>
		/// Clamps the preferred size in the layout engine, so an empty panel still measures 75x25.
		/// </summary>
		protected override Size DefaultMinimumSize
		{
			get
			{				
                return new Size(75, 25);
			}
		}

		protected override Padding DefaultPadding
		{
			get
			{
				// With a 75x23 button that has margin 3, the engine gives a height of 23 + max(20,
				// 6) = 43.
				return new Padding(23, 10, 23, 10);
			}
		}

		[DefaultValue(true)]
		public override bool AutoSize
		{
			get
			{
				return base.AutoSize;
			}
			set
			{
				base.AutoSize = value;
			}
		}

		[DefaultValue(DockStyle.Bottom)]
		public override DockStyle Dock
		{
			get
			{
				return base.Dock;
			}
			set
			{
				base.Dock = value;
			}
		}

		[DefaultValue(typeof(Color), "Control")]
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		}

		public override LayoutEngine LayoutEngine
		{
			get
			{
				return layoutEngine;
			}
		}

		public override Size GetPreferredSize (Size proposedSize)
		{
			return layoutEngine.GetPreferredSize(this, proposedSize);
		}
		
		private int adjustColorComponent(int i, int diff)
		{
			// Clamps to the valid channel range 0 to 255; a channel of 240 gives 255 with +35 and
			// 205 with -35.
			return Math.Min(255, Math.Max(0, i + diff));
		}

		private Color adjustColor(Color c, int diff)
		{
			return Color.FromArgb(c.A, adjustColorComponent(c.R, diff), adjustColorComponent(c.G, diff), adjustColorComponent(c.B, diff));
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			
			Brush brush = new SolidBrush(BackColor);
			e.Graphics.FillRectangle(brush, e.ClipRectangle);
			brush.Dispose();

			Pen lightPen = new Pen(adjustColor(BackColor, 35));
			Pen darkPen = new Pen(adjustColor(BackColor, -35));

			// Single draws one dark line at the top; Double adds a light line below it for a
			// bevelled look; None draws no border.
			switch (BorderStyle) {
			case DialogButtonPanelBorderStyle.Single:
				e.Graphics.DrawLine(darkPen, e.ClipRectangle.Left, 0, e.ClipRectangle.Width, 0);
				break;
			case DialogButtonPanelBorderStyle.Double:
				e.Graphics.DrawLine(darkPen, e.ClipRectangle.Left, 0, e.ClipRectangle.Width, 0);
				e.Graphics.DrawLine(lightPen, e.ClipRectangle.Left, 1, e.ClipRectangle.Width, 1);
				break;
			}

			lightPen.Dispose();
			darkPen.Dispose();
		}
	}


	internal class DialogButtonPanelLayoutEngine : LayoutEngine
	{
		/// <summary>
		/// Sums every child's width and horizontal margins, then adds the panel's horizontal
		/// padding. Height is the tallest child plus the larger of padding and margin. For example,
		/// one 75-wide button with margin 3 and padding 23/23 gives 6 + 75 + 46 = 127. The result
		/// is then clamped to the minimum and maximum sizes when they are set.
		/// </summary>
		public Size GetPreferredSize (object container, Size proposedSize)
		{
 			Control control = container as Control;

 			int width = 0;
 			int height = 0;

			foreach (Control child in control.Controls) {

				Size preferredSize = (child.AutoSize) ? child.GetPreferredSize(Size.Empty) : child.Size;
			
				width += child.Margin.Horizontal + preferredSize.Width;
				height = Math.Max(height, preferredSize.Height + Math.Max(control.Padding.Vertical, child.Margin.Vertical));
			}

			width += control.Padding.Horizontal;

			if (!control.MinimumSize.IsEmpty) {
				width = Math.Max(width, control.MinimumSize.Width);
				height = Math.Max(height, control.MinimumSize.Height );
			}
			
			if(!control.MaximumSize.IsEmpty) {
				width = Math.Min(width, control.MaximumSize.Width);
				height = Math.Min(height, control.MaximumSize.Height);
			}
			
			return new Size(width, height);
		}

		public override bool Layout (object container, LayoutEventArgs layoutEventArgs)
		{
			Control control = container as Control;

			int left = control.ClientRectangle.Left;
			int right = control.ClientRectangle.Right;
			// Each side's spacing is the larger of the previous neighbour's margin, or the padding
			// for the first child, and this child's margin. Adjacent margins therefore collapse
			// instead of adding up.
			int leftMargin = control.Padding.Left;
			int rightMargin = control.Padding.Right;

			foreach (Control child in control.Controls) {
			
				if(!child.Visible)
					continue;

				Rectangle bounds = new Rectangle();

				bool anchorLeft = (child.Anchor & AnchorStyles.Left) == AnchorStyles.Left;

				bounds.Size = (child.AutoSize) ? child.GetPreferredSize(Size.Empty) : child.Size;


				if(anchorLeft) {
					bounds.X = left + Math.Max(child.Margin.Left, leftMargin);
					left = bounds.Right;
					leftMargin = child.Margin.Right;
				}
				else {
					// Right-side children are placed leftward from the current right edge. With a
					// right edge of 502, padding 23 and a 75-wide button, X is 404, and the next
					// button starts from 404.
					bounds.X = right - Math.Max(child.Margin.Right, rightMargin) - bounds.Width;
					right = bounds.X;
					rightMargin = child.Margin.Left;
				}

				bool DockTop = (child.Anchor & AnchorStyles.Top) == AnchorStyles.Top;
				bool DockBottom = (child.Anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom;

				// Top plus bottom anchoring stretches the child between padding/margins; a single
				// anchor pins it; with neither, it is centred vertically.
				if(DockTop && DockBottom) {
					bounds.Y = Math.Max(control.Padding.Top, child.Margin.Top);
					bounds.Height = control.Height - bounds.Y - Math.Max(control.Padding.Bottom, child.Margin.Bottom);
				}
				else if(DockTop) {
					bounds.Y = Math.Max(control.Padding.Top, child.Margin.Top);
				}
				else if(DockBottom) {

					bounds.Y = control.Height - bounds.Height - Math.Max(control.Padding.Bottom, child.Margin.Bottom);
				}
				else {			
					bounds.Y = (control.Height - bounds.Height) / 2;
				}
			
				child.Bounds = bounds;			
			}

			// The return value tells the parent whether to lay out again, which matters only when
			// the panel sizes itself.
			return control.AutoSize;
		}
	}

	[PermissionSet(SecurityAction.Demand, Name="FullTrust")]
	public class DialogButtonPanelDesigner : System.Windows.Forms.Design.ParentControlDesigner
	{
		private System.ComponentModel.Design.DesignerActionListCollection actionLists;

		public override System.ComponentModel.Design.DesignerActionListCollection ActionLists
		{
			get
			{
				// The action list is created on first request and reused afterwards.
				if (actionLists == null) {
					actionLists = new System.ComponentModel.Design.DesignerActionListCollection();
					actionLists.Add ( 
						new DialogButtonPanelActionList (Component) );
				}
				return actionLists;
			}
		}
	} 
}
