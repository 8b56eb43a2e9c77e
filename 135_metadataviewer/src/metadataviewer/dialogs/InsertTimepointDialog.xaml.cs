/*
 * Provides a dialog for choosing where to insert items and how many, backed by InsertItemModel,
 * which keeps Position and Count between 1 and their maxima. InsertPlanesDialog reuses the same
 * window with plane-specific wording. The Insert command is enabled only while both text boxes are
 * free of validation errors.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using metadataviewer.model;

namespace metadataviewer.dialogs
{
  class InsertItemModel : PropertyChangedSource
  {
    public int Position
    {
      get { return m_position; }
      set
      {
        // Values are clamped before they are compared, so with MaxPosition 10, setting 15 stores
        // 10 and setting 0 or -3 stores 1.
        var pos = CheckPosition(value);
        if (m_position != pos)
        {
          m_position = pos;
          OnPropertyChanged(nameof(Position));
        }
      }
    }

    public int Count
    {
      get { return m_count; }
      set
      {
        var count = CheckCount(value);
        if (m_count != count)
        {
          m_count = count;
          OnPropertyChanged(nameof(Count));
        }
      }
    }

    public int MaxCount
    {
      get => m_maxCount;
      set
      {
        if (m_maxCount != value)
        {
          m_maxCount = value;
          OnPropertyChanged(nameof(MaxCount));
          // Lowering the maximum re-clamps the current value through the property, so a Count that
          // is now too large is reduced and the change is announced.
          Count = CheckCount(m_count);
        }
      }
    }

    public int MaxPosition
    {
      get => m_maxPosition;
      set
      {
        if (m_maxPosition != value)
        {
          m_maxPosition = value;
          OnPropertyChanged(nameof(MaxPosition));
          Position = CheckPosition(m_position);
        }
      }
    }

    //Maximum for the two integer values given
    private int m_maxPosition = int.MaxValue;
    private int m_maxCount = int.MaxValue;
    //Value which will be shown in the textbox
    private int m_position = 1;
    private int m_count = 1;

    private int CheckPosition(int value)
    {
      // The lower bound wins: if the maximum is below 1 the result is still 1.
      return System.Math.Max(1, System.Math.Min(value, m_maxPosition));
    }

    private int CheckCount(int value)
    {
      return System.Math.Max(1, System.Math.Min(value, m_maxCount));
    }
  }

  class PlaneDescriptor
  {
    public int Z { get; set; }

    public override string ToString()
    {
      // Z counts from zero and the label counts from one, so Z 0 shows as Plane 1.
      return $"Plane {Z+1}";
    }
  }

  class InsertPlanesDialog : InsertTimepointDialog
  {
    public InsertPlanesDialog()
    {
      Title = "Insert Planes";
      SetMainInstruction("Specify location and number of planes to insert");
      SetLabelPosition("Insert before Plane:");
      SetLabelCount("Planes to create:");
    }
  }

  /// <summary>
  /// Interaction logic for InsertTimepointDialog.xaml
  /// </summary>
  public partial class InsertTimepointDialog : Window
  {
    public InsertTimepointDialog()
    {
      InitializeComponent();
    }

    private void Insert_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      DialogResult = true;
      Close();
    }
    private void Insert_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Enabled only when both boxes exist and neither reports a binding validation error.
      e.CanExecute =
        m_textPosition != null && m_textCount != null &&
        !Validation.GetHasError(m_textPosition) && !Validation.GetHasError(m_textCount);
    }

    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
       // The DataContext must be an InsertItemModel; the link moves the position to its maximum,
       // which is clamped like any other value.
       var model = (InsertItemModel)DataContext;
      model.Position = model.MaxPosition;

    }

    protected void SetMainInstruction(string text)
    {
      m_header.Text = text;
    }
    protected void SetLabelPosition(string text)
    {
      m_labelPosition.Text = text;
    }

    protected void SetLabelCount(string text)
    {
      m_labelCount.Text = text;
    }
  }

}
