/*
 * Switches the inherited slider to range mode and puts a text box on each side of it, keeping the
 * slider and both boxes in step in both directions. Dragging the slider rewrites both boxes
 * through the RangeChanging handler. Numbers typed into either box flow back into LeftValue or
 * RightValue through the overridden HandleTextChanged. A completed range change raises Validating
 * so the owner can set a new status.
 */
using System;
using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  public class SliderRangeDialogPart : SliderDialogPart
  {
    public SliderRangeDialogPart()
      : base()
    {
      // Add a range slider to the base class (which is a regular slider)
      Slider.Type = SliderControl.SliderType.Range;
      Slider.RangeChanging += HandleSliderRangeChanging;
      Slider.RangeChanged += HandleSliderRangeChanged;

      // Add a 2px of padding on the right.
      Slider.Padding = new Padding( 0, 0, 2, 0 );

      // Add a second read-only textbox
      m_text2 = new TextBox();
      m_text2.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      InitTextBox( m_text2 );
      // Fills both boxes from the slider's starting values, since no range event has fired yet.
      HandleSliderRangeChanging( Slider, new RangeEventArgs( true, true ) );
    }

    /// <summary>
    /// Three center columns hold the left text box, the slider and the right text box, and fill
    /// index 1 makes the slider the stretching column.
    /// </summary>
    public override StatusDialogLayoutInfo LayoutInfo
    {
      get
      {
        StatusDialogLayoutInfo info = base.LayoutInfo;

        // Override layout info from base classes
        info.CenterColumns = 3;
        info.CenterFillColumn = 1;
        return info;
      }
    }

    protected override void OnEnabledChanged( bool value )
    {
      base.OnEnabledChanged( value );
      m_text2.Enabled = value;
    }

    public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo)
    {
      AddStatusLabel( parent, row );
      AddFillControl( parent, Label, layoutInfo.StartLeft, row, layoutInfo.StartCenter );
      int column = AddControl( parent, TextBox, layoutInfo.StartCenter, row );
      // Spans from after the first text box up to one column before the right block, leaving the
      // last center column for TextBox2. For example, LeftColumns 1 and CenterColumns 3 put
      // TextBox at column 2, the slider at 3 and TextBox2 at 4.
      column = AddFillControl( parent, Slider, column, row, layoutInfo.StartRight - 1 );
      column = AddControl( parent, TextBox2, column, row );
    }

    public TextBox TextBox2 { get { return m_text2; } }

    public void SetSliderRange( int minimum, int maximum, int leftValue, int rightValue )
    {
      Slider.Minimum = minimum;
      Slider.Maximum = maximum;
      Slider.LeftValue = leftValue;
      Slider.RightValue = rightValue;
      // The boxes show the values that were passed in, not whatever the slider ends up holding.
      TextBox.Text = leftValue.ToString();
      TextBox2.Text = rightValue.ToString();
    }

    protected override void HandleTextChanged(object sender, EventArgs e)
    {
      int value;
      // Text that does not parse leaves the slider untouched.
      if( !TryParse( sender as TextBox, out value ) )
        return;

      // We need the if (..) guards here to avoid an infinite recursion involving
      // both HandleTextChanged and HandleSliderRangeChanging.
      if( sender == TextBox && Slider.LeftValue != value )
      {
        Slider.LeftValue = value;
        // After the left handle moves, the other box is rewritten to show the slider's current
        // right value.
        TextBox2.Text = Slider.RightValue.ToString();
      }
      if( sender == TextBox2 && Slider.RightValue != value )
      {
        Slider.RightValue = value;
        TextBox.Text = Slider.LeftValue.ToString();
      }
    }

    private void HandleSliderRangeChanged( object sender, RangeEventArgs e )
    {
      // Validation is tied to RangeChanged, while RangeChanging only refreshes the text boxes.
      RaiseValidating( sender, e );
    }

    private void HandleSliderRangeChanging(object sender, RangeEventArgs e)
    {
      TextBox.Text = Slider.LeftValue.ToString();
      // ResetBackColor clears any custom back color, so a box showing a slider value is drawn in
      // its default color.
      TextBox.ResetBackColor();
      TextBox2.Text = Slider.RightValue.ToString();
      TextBox2.ResetBackColor();
    }

    private TextBox m_text2;
  }
}
