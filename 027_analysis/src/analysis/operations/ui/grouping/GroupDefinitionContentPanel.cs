/*
 * Builds and lays out an editable list of group rows from a list of grouping definitions, each row
 * holding a start field, a name box and an end field. Init rebuilds all child controls and tags
 * each one with its row index and role. The layout engine reads those tags to place the controls
 * and to mark which ones get connector lines, and OnPaint draws those lines. Edits become
 * GroupChanged events carrying the row index, and IsValid tracks whether every unit field holds a
 * valid value, raising IsValidChanged when that flips.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using calnera.analysisoperations.grouping;
using calnera.analysisui.settings;
using calnera.shareui.controls;
using calnera.units;
using BrowserControls;

namespace analysis.operations.ui.grouping
{
  public class GroupDefinitionContentPanel : Panel
  {
    /// <summary>
    /// Used by Init to send a message to this panel's own handle, once with wParam 0 before the
    /// rebuild and once with 1 after it.
    /// </summary>
    [DllImport( "user32.dll", EntryPoint = "SendMessage" )]
    private static extern IntPtr SendMessageInt (IntPtr hWnd,
                                                 int Msg,
                                                 int wParam,
                                                 int lParam);

    /// <summary>
    /// The default engine casts its container to this panel type, so it only works when attached to
    /// a GroupDefinitionContentPanel.
    /// </summary>
    private LayoutEngine m_layoutEngine = new LayoutEngine1();

    public GroupDefinitionContentPanel ()
    {
      Padding = new Padding( 3, 13, 3, 0 );
      Dock = DockStyle.Top;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      ResizeRedraw = true;
    }

    /// <summary>
    /// Swaps the engine that the LayoutEngine override hands to WinForms for later layout passes.
    /// </summary>
    public void SetLayoutEngine (LayoutEngine engine) { m_layoutEngine = engine; }

    public override LayoutEngine LayoutEngine
    {
      get { return m_layoutEngine; }
    }

    public event EventHandler<GroupChangedEventArgs> GroupChanged;

    public void Init (System.Collections.Generic.IList<FeatureGroupingDefinition> groupingDefinitions,
                      MeasureInfo measureInfo)
    {
      try
      {
        SuspendLayout();

        SendMessageInt( Handle,
                        0x000B,
                        0,
                        0 );
        // The children are copied to a list before Clear, because Clear only detaches them. They
        // are disposed afterwards so the removed controls release their resources.
        System.Collections.Generic.IEnumerable<IDisposable> toDispose = Controls.OfType<IDisposable>().ToList();

        Controls.Clear();
        foreach (IDisposable disposable in toDispose)
        {
          disposable.Dispose();
        }

        // A null list leaves the panel empty. The finally block still sends the closing message
        // and resumes layout.
        if (groupingDefinitions == null)
          return;

        for (int i = 0; i < groupingDefinitions.Count; i++)
        {
          FeatureGroupingDefinition groupingDefinition = groupingDefinitions[i];

          // The tag records the row index and role, which the handlers, the layout engine and
          // OnPaint all rely on. A NaN start falls back to 0, and a NaN end below falls back to 1,
          // in the given measure.
          var start = new SplitUnitField()
          {
            Tag = new TextBoxTag {Index = i, Definition = groupingDefinition, What = GroupDefinitionElement.Start},
            UnitValue =
              new UnitValue( double.IsNaN( groupingDefinition.Start )
                               ? 0
                               : groupingDefinition.Start,
                             measureInfo )
          };

          start.UnitValuePropertyChanged += HandleUnitValueChanged;


          string name = groupingDefinition.GroupName;
          var groupName = new AutoSubmitTextBox()
          {
            Tag = new TextBoxTag {Index = i, Definition = groupingDefinition, What = GroupDefinitionElement.Name},
            Text = name,
          };
          groupName.TextSubmitted += HandleGroupNameChanged;

          var end = new SplitUnitField()
          {
            Tag = new TextBoxTag {Index = i, Definition = groupingDefinition, What = GroupDefinitionElement.End},
            UnitValue =
              new UnitValue( double.IsNaN( groupingDefinition.End )
                               ? 1
                               : groupingDefinition.End,
                             measureInfo )
          };

          end.UnitValuePropertyChanged += HandleUnitValueChanged;

          Controls.Add( start );
          Controls.Add( groupName );
          Controls.Add( end );
        }

        // Set once after the rebuild, so IsValidChanged fires only if validity differs from
        // before.
        IsValid = Controls.OfType<SplitUnitField>().All( f => f.UnitValue.IsValid );

        Invalidate();
      }
      finally
      {
        // Placed in finally so the closing message and ResumeLayout run even if building a row
        // throws.
        SendMessageInt( Handle,
                        0x000B,
                        1,
                        0 );
        ResumeLayout( true );
      }
    }

    public event EventHandler<EventArgs> IsValidChanged;

    public bool IsValid
    {
      get { return m_isValid; }
      set
      {
        // This guard limits IsValidChanged to real transitions.
        if (value == m_isValid)
          return;

        m_isValid = value;

        if (IsValidChanged != null)
          IsValidChanged( this,
                          EventArgs.Empty );
      }
    }

    private void HandleGroupNameChanged (object sender, EventArgs e)
    {
      var box = (TextBox)sender;

      var tag = (TextBoxTag)box.Tag;

      // The event is raised for any text, including blank text. A blank name is only flagged by
      // its background colour and does not affect IsValid.
      if (GroupChanged != null)
        GroupChanged( this, GroupChangedEventArgs.CreateGroupChange( tag.Index, box.Text ) );

      if (string.IsNullOrWhiteSpace( box.Text ))
        box.BackColor = InfoPanel.ErrorBorderColor;
      else
        box.ResetBackColor();
    }

    private void HandleUnitValueChanged (object sender, PropertyChangedEventArgs e)
    {
      var unit = (SplitUnitField)sender;

      // An invalid value marks the panel invalid and raises no GroupChanged, so listeners only
      // ever receive valid numbers.
      if (!unit.UnitValue.IsValid)
      {
        IsValid = false;
        return;
      }

      var tag = (TextBoxTag)unit.Tag;

      switch (tag.What)
      {
        case GroupDefinitionElement.Start:
          if (GroupChanged != null)
            GroupChanged( this, GroupChangedEventArgs.CreateStartChange( tag.Index, unit.UnitValue.NumericBaseValue ) );
          break;
        case GroupDefinitionElement.End:
          if (GroupChanged != null)
            GroupChanged( this, GroupChangedEventArgs.CreateEndChange( tag.Index, unit.UnitValue.NumericBaseValue ) );
          break;
      }

      // Validate everything
      foreach (SplitUnitField unitField in Controls.OfType<SplitUnitField>())
      {
        // The panel becomes valid again only when no field is invalid, hidden end fields included.
        // Fixing one field while another is still bad keeps IsValid false.
        if (!unitField.UnitValue.IsValid)
        {
          IsValid = false;
          return;
        }
      }

      IsValid = true;
    }

    public override Size GetPreferredSize (Size proposedSize)
    {
      // The height is the lowest child Bottom plus the bottom padding, and the width is taken as
      // proposed. With no children, the proposed size comes back unchanged.
      if (Controls.Count == 0)
        return proposedSize;
      else
      {
        return new Size( proposedSize.Width,
                         Controls.Cast<Control>().Max( c => c.Bottom ) + Padding.Bottom );
      }
    }

    protected override void OnPaint (PaintEventArgs e)
    {
      base.OnPaint( e );

      // Selects the visible tagged controls with ToConnect set, which the layout engine sets on
      // every start field and on the last end field, and sorts them top to bottom.
      IOrderedEnumerable<Control> connecteds = Controls.Cast<Control>()
                                                       .Where( c => c.Visible &&
                                                                    c.Tag is TextBoxTag &&
                                                                    ((TextBoxTag)c.Tag)
                                                                    .ToConnect )
                                                       .OrderBy( c => c.Top );

      // Skip(1).Zip pairs each control with the one above it. For example, [A,B,C] gives (A,B) and
      // (B,C).
      foreach (var pair in connecteds.Skip( 1 )
                                     .Zip( connecteds,
                                           (Second,
                                            First) => new {First, Second} ))
      {
        // Draws a left bracket. It starts 3 px left of the upper control near its bottom, goes out
        // to 4 px left of the smaller edge, runs down, and comes back in near the lower control's
        // top.
        int firstEdge = pair.First.Left - 3;
        int itemBottom = pair.First.Bottom - 3 - 1;

        int secondEdge = pair.Second.Left - 3;
        int itemTop = pair.Second.Top + 3;
        int leftMost = Math.Min( firstEdge,
                                 secondEdge ) - 4;

        e.Graphics.DrawLines( Pens.DarkGray,
                              new[]
                              {
                                new Point( firstEdge,
                                           itemBottom ),
                                new Point( leftMost,
                                           itemBottom ),
                                new Point( leftMost,
                                           itemTop ),
                                new Point( secondEdge,
                                           itemTop )
                              } );
      }
    }

    private bool m_isValid;
  }

  /// <summary>
  /// Places controls by their TextBoxTag. Start fields stack in the right column at one row pitch,
  /// and each name box sits in the left column, offset down by half a pitch. Only the last row's
  /// end field is shown, below its start field.
  /// </summary>
  internal class LayoutEngine1 : LayoutEngine
  {
    public override bool Layout (object container,
                                 LayoutEventArgs layoutEventArgs)
    {
      var panel = (GroupDefinitionContentPanel)container;

      // The height before layout, compared at the end to report whether the parent must lay out
      // again.
      int height = panel.Height;

      var toLayout = panel.Controls.OfType<Control>()
                          .Where( c => (c.Tag != null) && (c.Tag is TextBoxTag) );

      if (!toLayout.Any())
      {
        // With no tagged controls, the panel shrinks to its vertical padding.
        panel.Height = panel.Padding.Vertical;
        return height != panel.Height;
      }

      // retrieve last index
      int maxIndex = toLayout.Max( c => ((TextBoxTag)c.Tag).Index );


      int width = panel.Width - panel.Padding.Horizontal;
      int nameColumnLeft = panel.Padding.Left;
      // The name column gets 60% of the inner width minus 7 px, and the fields take what remains
      // to the right of a 15 px gap. For example, with width 300 and padding 3/3: inner width 294,
      // nameWidth 169, controlsLeft 187, controlsWidth 110.
      int nameWidth = (int)(0.6 * width - 7);

      int controlsLeft = nameColumnLeft + nameWidth + 15;
      int controlsWidth = panel.Width - panel.Padding.Right - controlsLeft;
      // The row pitch is the first control's height plus 12 px; with 21 px fields that is 33.
      int space = toLayout.First().Height + 12;

      foreach (Control c in toLayout)
      {
        var tag = (TextBoxTag)c.Tag;
        switch (tag.What)
        {
          case GroupDefinitionElement.Start:
            c.Width = controlsWidth;
            // Row i's start field sits at Padding.Top + i*space. For example, row 2 gives 13 +
            // 2*33 = 79.
            c.Location = new Point( controlsLeft,
                                    panel.Padding.Top + + tag.Index * space );
            tag.ToConnect = true;
            break;
          case GroupDefinitionElement.End:
            // Only the last row's end field is shown and connected. The earlier ones stay in
            // Controls, hidden, and still count in validation.
            tag.ToConnect = tag.Index == maxIndex;
            c.Visible = tag.Index == maxIndex;
            c.Width = controlsWidth;
            // Placed one field height plus 12 below its row's start field. For example, row 2
            // gives 13 + 21 + 12 + 66 = 112.
            c.Location = new Point( controlsLeft,
                                    panel.Padding.Top + + c.Height + 12 + tag.Index * space );
            break;
          case GroupDefinitionElement.Name:
            c.Width = nameWidth;
            // Offset by half the pitch plus 1. For example, row 2 with 21 px controls gives 13 +
            // 66 + 16 + 1 = 96.
            c.Location = new Point( nameColumnLeft,
                                    panel.Padding.Top + + tag.Index * space + (12 + c.Height) / 2 + 1 );
            break;
        }
      }

      // Tells WinForms whether the parent should lay out again. It compares a height derived from
      // maxIndex and space with the height read at the start.
      return (maxIndex * space - 12 + panel.Padding.Vertical) != height;
    }
  }
}
