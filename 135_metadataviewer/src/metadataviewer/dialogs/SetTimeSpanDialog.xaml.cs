/*
 * Edits a TimeSpan in five text boxes for days, hours, minutes, seconds and milliseconds, either
 * as a time point interval or, with asOffset, as one time point's offset. Setting
 * TimepointInterval writes its parts into the boxes, and editing any box rebuilds the interval
 * from all five. A counter suppresses that rebuild while the code itself writes the boxes. Typed
 * and pasted input may hold only digits and control characters.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace metadataviewer.dialogs
{
  /// <summary>
  /// Interaction logic for SetTimeSpanDialog.xaml
  /// </summary>
  internal partial class SetTimeSpanDialog : Window
  {
    public SetTimeSpanDialog(bool asOffset)
    {
      InitializeComponent();
      // Without asOffset the texts defined in the XAML stay as they are.
      if (asOffset)
      {
        m_header.Text = "Set Time point Offset";
        m_headerMessage.Text = "Specify the offset for a single time point.";
        m_label.Text = "Offset";
        m_info.Text = "This will also shift all other time points accordingly.";
      }
    }

    public System.TimeSpan TimepointInterval
    {
      get => m_timepointInterval;
      set
      {
        if (m_timepointInterval != value)
        {
          m_timepointInterval = value;
          OnValueChanged();
        }
      }
    }

    private void OnValueChanged()
    {
      // Writing the boxes fires their TextChanged handlers; the counter makes Adjust return early
      // so the interval is not rebuilt from partly updated boxes.
      ++m_suspendUpdate;
      m_days.Text = m_timepointInterval.Days.ToString();
      m_hours.Text = m_timepointInterval.Hours.ToString();
      m_min.Text = m_timepointInterval.Minutes.ToString();
      m_sec.Text = m_timepointInterval.Seconds.ToString();
      m_milliSec.Text = m_timepointInterval.Milliseconds.ToString();
      --m_suspendUpdate;
    }

    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Rejected text is marked handled and never reaches the box, so signs, decimal points and
      // letters cannot be typed.
      e.Handled = !IsValidInput(e.Text);
    }

    private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
    {
      // Pastes carrying no string data are cancelled too, and pasted strings must pass the same
      // digit check.
      if (e.DataObject.GetDataPresent(typeof(string)))
      {
        if (!IsValidInput((string)e.DataObject.GetData(typeof(string))))
        {
          e.CancelCommand();
          return;
        }
      }
      else
      {
        e.CancelCommand();
        return;
      }
    }

    private void TextboxDay_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Each box change rebuilds the interval from the values shown in all boxes, e.g. hours 2
      // changed to 5 adds 3 hours and leaves the rest.
      Adjust(m_days, x => System.TimeSpan.FromDays(x - m_timepointInterval.Days));
    }

    private void TextboxHours_TextChanged(object sender, TextChangedEventArgs e)
    {
      Adjust(m_hours, x => System.TimeSpan.FromHours(x - m_timepointInterval.Hours));
    }

    private void TextboxMin_TextChanged(object sender, TextChangedEventArgs e)
    {
      Adjust(m_min, x => System.TimeSpan.FromMinutes(x - m_timepointInterval.Minutes));
    }

    private void TextboxSec_TextChanged(object sender, TextChangedEventArgs e)
    {
      Adjust(m_sec, x => System.TimeSpan.FromSeconds(x - m_timepointInterval.Seconds));
    }

    private void TextboxMilliSec_TextChanged(object sender, TextChangedEventArgs e)
    {
      Adjust(m_milliSec, x => System.TimeSpan.FromMilliseconds(x - m_timepointInterval.Milliseconds));
    }

    private void Adjust(TextBox textbox, Func<int, System.TimeSpan> diff)
    {
      if (m_suspendUpdate > 0)
      {
        return;
      }

      // A box that does not parse, such as an empty one, keeps the current part, and the TimeSpan
      // constructor carries overflow, so 90 minutes with 0 hours gives 1 hour 30 minutes. The
      // result goes to the field, not the property, so the boxes are not rewritten while the user
      // types.
      if (int.TryParse(textbox.Text, out var value))
      {
        m_timepointInterval = new System.TimeSpan(
          ValueOf(m_days, m_timepointInterval.Days),
          ValueOf(m_hours, m_timepointInterval.Hours),
          ValueOf(m_min, m_timepointInterval.Minutes),
          ValueOf(m_sec, m_timepointInterval.Seconds),
          ValueOf(m_milliSec, m_timepointInterval.Milliseconds));
      }
    }

    private static int ValueOf(TextBox box, int current)
    {
      return int.TryParse(box.Text, out var v) ? v : current;
    }
    private static bool IsValidInput(string text)
    {
      // An empty string passes, since All is true when there are no characters.
      return text.All(c => char.IsDigit(c) || char.IsControl(c));
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      Close();
    }

    /// <summary>
    /// Starts at zero, so setting TimepointInterval to zero is no change and the boxes keep the
    /// text from the XAML.
    /// </summary>
    System.TimeSpan m_timepointInterval = new System.TimeSpan();

    private int m_suspendUpdate = 0;
  }
}
