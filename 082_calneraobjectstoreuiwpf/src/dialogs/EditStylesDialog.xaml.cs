/*
 * Dialog for editing a list of style rules held in a StyleDialogModel DataContext. OK runs the
 * apply button's command if it can execute and then closes; Cancel only closes. New style shows a
 * nested rule dialog that offers only the tags no item uses yet, then appends a style for the
 * chosen tag and makes it the current item. The help commands open fixed context-help topics.
 */
using BrowserControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.wpf.dialogs
{
  /// <summary>
  /// Interaction logic for EditStylesDialog.xaml
  /// </summary>
  public partial class EditStylesDialog : VisionWindow
  {
    private const double MinWidth_LeftColum = 150;
    private const double MinWidth_RightColumn = 405;
    private const double MinWidth_Window = 650;

    public EditStylesDialog()
    {
      this.InitializeComponent();

      MinWidth = MinWidth_Window;
      MinHeight = 400;

      SupressWmHelp = true;

      m_leftColum.MinWidth = MinWidth_LeftColum;
    }

    private void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Caps the left column so the right column keeps at least 405. For example, a 700-wide grid
      // caps the left column at 295, and a grid narrower than 405 caps it at 0.
      m_leftColum.MaxWidth = Math.Max(0, e.NewSize.Width - MinWidth_RightColumn);
    }

    private void Button_OkClick(object sender, RoutedEventArgs e)
    {
      if (m_apply.Command != null && m_apply.Command.CanExecute(m_apply.CommandParameter))
      {
        m_apply.Command.Execute(m_apply.CommandParameter);
      }
      this.Close();
    }

    private void Button_CancelClick(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      ContextHelpProvider.ShowHelp(5006);
    }

    private void NewStyle_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      var model = DataContext as StyleDialogModel;

      // Removes every tag that some item already uses as its effective tag name, so the new rule
      // cannot duplicate one.
      var availableTags = model.Site.AvailableTags.Except(model.Items.Select(x => x.TagModel.EffectiveTagName)).ToList();

      var createTagModel = new CreateStyleRuleModel()
      {
        Tags = availableTags,
        SelectedTag = availableTags.FirstOrDefault(),
      };

      var dlg = new CreateStyleRuleDialog()
      {
        DataContext = createTagModel,
        Owner = this
      };

      if (dlg.ShowDialog() == true && createTagModel.SelectedTag != null)
      {
        var newStyle = ObjectStyleModelFactory.CreateTagStyle(model.Site, createTagModel.SelectedTag);

        model.Items.Add(newStyle);

        model.CurrentItem = newStyle;
      }
    }

    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
      ContextHelpProvider.ShowHelp(5008);
    }
  }

  class CreateStyleRuleModel
  {
    public List<string> Tags { get; set; }
    public string SelectedTag { get; set; }
  }
}
