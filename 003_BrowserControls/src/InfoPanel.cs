/*
 * Paints a two-part information panel: a single-line header and a word-wrapped message, over a
 * solid or gradient background with a 3D border. Every property setter stores its value and calls
 * Invalidate, so all drawing happens in OnPaint. OnPaint first draws the background and border,
 * then measures the header, and getRects lays out the header, the message area and the padded
 * message text. When MessageStyle asks for one, paintMessageStyle draws a status icon in the
 * message area's left padding.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using BrowserControls.Dialogs;

namespace BrowserControls
{
   public class InfoPanel:System.Windows.Forms.Control
   {
      /// <summary>
      /// Public static fields shared by every instance; each pair gives a border colour and a fill
      /// colour for a warning or an error look.
      /// </summary>
      public static Color WarningBorderColor=Color.FromArgb(255,255,102);
      public static Color WarningColor=Color.FromArgb(255,255,242);

      public static Color ErrorBorderColor=Color.FromArgb(255,201,201);
      public static Color ErrorColor=Color.FromArgb(255,249,249);

      private InfoPanelBackStyle m_BackStyle;

      private Border3DStyle m_BorderStyle;
      private Border3DSide m_BorderSide;
      private LinearGradientMode m_GradientMode;
      private Color m_GradientStartColor;
      private Color m_GradientEndColor;

      private string m_HeaderText;
      private Font m_HeaderFont;
      private Color m_HeaderForeGround;
      private Point m_HeaderLocation;

      private string m_MessageText;
      private Font m_MessageFont;
      private Color m_MessageForeground;
      private Padding m_MessageMargin;
      private Padding m_MessagePadding;
      private InfoPanelMessageStyle m_MessageStyle;

      public InfoPanel()
      {
         this.m_BackStyle = InfoPanelBackStyle.Solid;
         this.m_GradientMode = LinearGradientMode.Horizontal;
         this.m_GradientStartColor = Color.DeepSkyBlue;
         this.m_GradientEndColor = Color.White;

         this.m_BorderStyle = Border3DStyle.Etched;
         this.m_BorderSide = Border3DSide.Bottom;

         this.m_HeaderText = "Peace at home, peace in the world!";
         this.m_HeaderForeGround = SystemColors.ControlText;
         this.m_MessageText = "The quick brown fox lazily jumped over the bridge.";
         this.m_MessageForeground = SystemColors.ControlText;

         // The header font and colour come from Separator's static members; this later assignment
         // replaces the ControlText colour set above.
         this.m_HeaderFont = Separator.SeparatorFont;
         this.m_HeaderForeGround = Separator.SeparatorColor;
         this.m_MessageFont = this.Font;
         this.m_MessageStyle = InfoPanelMessageStyle.Message;

         this.m_HeaderLocation = new Point(3, 5);
         this.m_MessageMargin = new Padding(0, 3,0, 0);
         // The 24-pixel left padding leaves room for the status icon, which paintMessageStyle
         // draws 5 pixels in from the message area's left edge.
         this.m_MessagePadding = new Padding(24, 3, 3, 3);

         this.BackColor = SystemColors.Window;
         // The layout depends on Width and Height, so a resize must repaint everything. UserPaint
         // with AllPaintingInWmPaint and DoubleBuffer paints everything in OnPaint into an
         // off-screen buffer, which avoids flicker.
         this.ResizeRedraw = true;
         this.SetStyle(ControlStyles.UserPaint, true);
         this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
         this.SetStyle(ControlStyles.DoubleBuffer, true);
      }

      protected override void OnPaint(PaintEventArgs pe)
      {
         base.OnPaint(pe);
         var r = this.ClientRectangle;
         // The header is clipped to one line with an ellipsis. The message wraps at word
         // boundaries and gets an ellipsis only when it overflows its rectangle.
         var imageStackFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
         var textDrawFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl;
         switch (this.BackStyle)
         {
            case InfoPanelBackStyle.Solid:
               // With a border on all four sides, the fill is inset by 2 pixels on each side so it
               // does not cover the border. With a single side, only the border line is drawn over
               // the existing background.
               if (this.BorderSide == (Border3DSide.All))
               {
                  ControlPaint.DrawBorder3D(pe.Graphics, r, this.BorderStyle, this.BorderSide);
                  r.Inflate(-2, -2);
                  using (SolidBrush sb = new SolidBrush(this.BackColor))
                     pe.Graphics.FillRectangle(sb, r);
               }
               else
               {
                  ControlPaint.DrawBorder3D(pe.Graphics, r, this.BorderStyle, this.BorderSide);
               }
               break;
            case InfoPanelBackStyle.Gradient:
               using (LinearGradientBrush lgBrush = new LinearGradientBrush(r, this.GradientStartColor,
                   this.GradientEndColor, this.GradientMode))
               {
                  if (this.BorderSide == (Border3DSide.All))
                  {
                     ControlPaint.DrawBorder3D(pe.Graphics, r, this.BorderStyle, this.BorderSide);
                     r.Inflate(-2, -2);
                     pe.Graphics.FillRectangle(lgBrush, r);
                  }
                  else
                  {
                     // The fill is drawn first and the border second, so the one-sided border
                     // stays visible on top of the gradient.
                     pe.Graphics.FillRectangle(lgBrush, r);
                     ControlPaint.DrawBorder3D(pe.Graphics, r, this.BorderStyle, this.BorderSide);
                  }
               }
               break;
            default:
               ControlPaint.DrawBorder3D(pe.Graphics, r, this.BorderStyle, this.BorderSide);
               break;
         }

         //Draw Header text
         Rectangle rectImage=new Rectangle(0,0,0,0);
         // The header is measured with the same flags used to draw it. getRects uses only the
         // measured height.
         SizeF szfHeader = TextRenderer.MeasureText(pe.Graphics, this.HeaderText, this.HeaderFont, this.ClientRectangle.Size,imageStackFlags);
         Rectangle rectHeaderText=new Rectangle(0,0,0,0);
         Rectangle rectMessage = new Rectangle(0, 0, 0, 0);
         Rectangle rectMessageText = new Rectangle(0, 0, 0, 0);
         // All four rectangles start out empty. getRects fills in only those that have text, so an
         // empty header leaves rectHeaderText at zero and the message starts at MessageMargin.Top.
         getRects(ref rectImage,ref rectHeaderText, ref rectMessage, ref rectMessageText,szfHeader); 

         if (this.Enabled)
         {
            // The status icon is drawn only when the message has non-whitespace text. It is drawn
            // before the texts so that they paint over it.
            if (this.MessageText.Trim().Length > 0)
               paintMessageStyle(pe.Graphics, rectMessage);
            TextRenderer.DrawText(pe.Graphics, this.m_HeaderText, this.m_HeaderFont, rectHeaderText, this.m_HeaderForeGround, imageStackFlags);
            TextRenderer.DrawText(pe.Graphics, this.m_MessageText, this.m_MessageFont, rectMessageText,this.m_MessageForeground, textDrawFlags);
         }
         else
         {
            // When the control is disabled, both texts are drawn in GrayText and no status icon is
            // drawn.
            TextRenderer.DrawText(pe.Graphics, this.m_HeaderText, this.m_HeaderFont, rectHeaderText, SystemColors.GrayText, imageStackFlags);
            TextRenderer.DrawText(pe.Graphics, this.m_MessageText, this.m_MessageFont, rectMessageText,SystemColors.GrayText, textDrawFlags);
         }

      }

      protected override void OnEnabledChanged(EventArgs e)
      {
         base.OnEnabledChanged(e);
         // A repaint switches between the normal text colours and GrayText.
         this.Invalidate();
      }

      /// <summary>
      /// This property is hidden from the Properties window and from designer serialization, so
      /// only code can set it. The same holds for the gradient, font, colour, header location,
      /// margin and padding properties below.
      /// </summary>
      [Category("Appearance"),
      Description("Gets or sets the back style of the control to determine whether a solid or gradient background will be drawn."),
      Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public InfoPanelBackStyle BackStyle
      {
         get
         {
            return this.m_BackStyle;
         }
         set
         {
            this.m_BackStyle = value;
            this.Invalidate();
         }
      }
      [Category("Appearance"),
      Description("Gets or sets a value that determines the type of gradient method to be used when the BackStyle property is Gradient."),
      Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public LinearGradientMode GradientMode
      {
         get
         {
            return this.m_GradientMode;
         }
         set
         {
            this.m_GradientMode = value;
            this.Invalidate();
         }
      }
      [Category("Appearance"),
      Description("Gets or sets a value that determines the starting color when BackStyle is Gradient."),
      Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public Color GradientStartColor
      {
         get
         {
            return this.m_GradientStartColor;
         }
         set
         {
            this.m_GradientStartColor = value;
            this.Invalidate();
         }
      }
      [Category("Appearance"),
      Description("Gets or sets a value that determines the ending color when BackStyle is Gradient."),
      Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public Color GradientEndColor
      {
         get
         {
            return this.m_GradientEndColor;
         }
         set
         {
            this.m_GradientEndColor = value;
            this.Invalidate();
         }
      }

      [Category("Appearance"),
      Description("Gets or sets the border style for the control.")]
      public Border3DStyle BorderStyle
      {
         get
         {
            return this.m_BorderStyle;
         }
         set
         {
            this.m_BorderStyle = value;
            this.Invalidate();
         }
      }
      /// <summary>
      /// Besides the border drawing, BorderSide changes the layout: All makes the fill inset by 2
      /// pixels, and All or Bottom makes getRects take 2 pixels off the message height.
      /// </summary>
      [Category("Appearance"),
      Description("Gets or sets a value that determines the side of the control a border will be drawn.")]
      public Border3DSide BorderSide
      {
         get
         {
            return this.m_BorderSide;
         }
         set
         {
            this.m_BorderSide = value;
            this.Invalidate();
         }
      }
      [Category("Appearance"),
      Description("Gets or sets the text that will be in the first line of the control.")]
      public string HeaderText
      {
         get
         {
            return this.m_HeaderText;
         }
         set
         {
            this.m_HeaderText = value;
            this.Invalidate();
         }
      }
      [Category("Appearance"),
      Description("Gets or sets the font of the text displayed in the first line."),
      Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public Font HeaderFont
      {
         get
         {
            return this.m_HeaderFont;
         }
         set
         {
            this.m_HeaderFont = value;
            this.Invalidate();
         }
      }

      [Category("Appearance"),
      Description("Gets or sets the foreground color of the text that will be in the first line of the control."),
      Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public Color HeaderForeground
      {
         get
         {
            return this.m_HeaderForeGround;
         }
         set
         {
            this.m_HeaderForeGround = value;
            this.Invalidate();
         }
      }
      /// <summary>
      /// The header rectangle starts at this point and extends to the right edge of the control.
      /// </summary>
      [Category("Appearance"),
      Description("Gets or sets the location for the header text"),
      Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public Point HeaderLocation
      {
         get
         {
            return this.m_HeaderLocation; 
         }
         set
         {
            this.m_HeaderLocation = value;
            this.Invalidate();
         }
      }
      [Category("Appearance"),
      Description("Gets or sets the text that will be in the second line of the control.")]
      public string MessageText
      {
         get
         {
            return this.m_MessageText;
         }
         set
         {
            this.m_MessageText = value;
            this.Invalidate();
         }
      }
      [Category("Appearance"),
      Description("Gets or sets the font of the text displayed in the second line."),
      Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public Font MessageFont
      {
         get
         {
            return this.m_MessageFont;
         }
         set
         {
            this.m_MessageFont = value;
            this.Invalidate();
         }
      }

      [Category("Appearance"),
      Description("Gets or sets the foreground color of the text that will be in the second line of the control."),
      Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public Color MessageForeground
      {
         get
         {
            return this.m_MessageForeground;
         }
         set
         {
            this.m_MessageForeground = value;
            this.Invalidate();
         }
      }
      /// <summary>
      /// The top margin is measured from the bottom of the header rectangle, not from the top of
      /// the control.
      /// </summary>
      [Category("Appearance"),
      Description("Gets or sets the outer space between this message section and the parent control's client area."),
      Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public Padding MessageMargin
      {
         get
         {
            return this.m_MessageMargin;
         }
         set
         {
            this.m_MessageMargin = value;
            this.Invalidate();
         }
      }
      /// <summary>
      /// The top padding also places the status icon vertically.
      /// </summary>
      [Category("Appearance"),
      Description("Gets or sets the inner space between the message section and the message text"),
      Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public Padding MessagePadding
      {
         get
         {
            return this.m_MessagePadding;
         }
         set
         {
            this.m_MessagePadding = value;
            this.Invalidate();
         }
      }
      /// <summary>
      /// Selects which status icon paintMessageStyle draws. None draws no icon.
      /// </summary>
      [Category("Appearance"),
         Description("Gets or sets the background style of text displayed in the second line.")]
      public InfoPanelMessageStyle MessageStyle
      {
         get
         {
            return this.m_MessageStyle;
         }
         set
         {
            this.m_MessageStyle = value;
            this.Invalidate();
         }
      }

      /// <summary>
      /// The icon goes 5 pixels in from the message area's left edge and one pixel above the padded
      /// text top, so it lines up with the first line of text. A style other than Error, Warning or
      /// Info draws nothing.
      /// </summary>
      private void paintMessageStyle(Graphics g, Rectangle rect)
      {
         if (this.m_MessageStyle == InfoPanelMessageStyle.None)
            return;
         if (this.m_MessageStyle == InfoPanelMessageStyle.Error)
         {
            g.DrawImage(Properties.InfoPanelResources.error_red, rect.Left + 5, rect.Top + this.m_MessagePadding.Top - 1);
         }
         else if (this.m_MessageStyle == InfoPanelMessageStyle.Warning)
         {
            g.DrawImage(Properties.InfoPanelResources.warning_yellow, rect.Left + 5, rect.Top + this.m_MessagePadding.Top - 1);
         }
         else if (this.m_MessageStyle == InfoPanelMessageStyle.Info)
         {
            g.DrawImage(Properties.InfoPanelResources.info, rect.Left + 5, rect.Top + this.m_MessagePadding.Top - 1);
         }
      }
      /// <summary>
      /// Worked example: with Width 200, Height 60, HeaderLocation (3,5) and a header 15 pixels
      /// high, the header is (3,5,197,15), with its bottom at 20. With margin (0,3,0,0) the message
      /// area is at Y=23 and is 200 wide and 60-23=37 high. A bottom border trims that to 35.
      /// Padding (24,3,3,3) then puts the text at X=24, Y=26, 173 wide and 29 high.
      /// </summary>
      private void getRects(ref Rectangle rectImage, ref Rectangle headerRect, ref Rectangle messageRect, ref Rectangle messageTextRect, SizeF headerSize)
      {
         bool hasHeaderText = this.HeaderText.Length > 0;
         bool hasMessageText = this.MessageText.Length> 0;
         if (hasHeaderText)
         {
            headerRect.X = this.HeaderLocation.X;
            headerRect.Y = this.HeaderLocation.Y;
            headerRect.Width = (this.Width - this.HeaderLocation.X);
            headerRect.Height = (int)headerSize.Height;
         }
         // When MessageText is empty, messageRect keeps its zero size apart from the border trim
         // below. The derived text rectangle is then empty or negative.
         if (hasMessageText)
         {
            messageRect.X = (this.MessageMargin.Left);
            messageRect.Y = (this.MessageMargin.Top + headerRect.Bottom);
            messageRect.Width = (this.Width - this.MessageMargin.Left - this.MessageMargin.Right);
            messageRect.Height = (this.Height - messageRect.Y - this.MessageMargin.Bottom);
         }

         if (this.BorderSide == (Border3DSide.All) || this.BorderSide == Border3DSide.Bottom)
            messageRect.Height -= 2;

         messageTextRect.X = messageRect.X + this.MessagePadding.Left;
         messageTextRect.Y = messageRect.Y + this.MessagePadding.Top;
         // Horizontal and Vertical are the sums of the left and right padding and of the top and
         // bottom padding.
         messageTextRect.Width = (messageRect.Width - this.MessagePadding.Horizontal);
         messageTextRect.Height = (messageRect.Height - this.MessagePadding.Vertical);

      }
      private void InitializeComponent()
      {
         this.SuspendLayout();
         // 
         // InfoPanel
         // 
         this.Name = "InfoPanel";
         this.ResumeLayout(false);

      }
      /// <summary>
      /// RectangleF is a value type, so this zeroes the copy passed in and returns it. The caller's
      /// variable changes only if it assigns the result.
      /// </summary>
      private System.Drawing.RectangleF initRect(RectangleF r)
      {
         r.X = 0;
         r.Y = 0;
         r.Width = 0;
         r.Height = 0;
         return r;
      }
   }
}
