/*
 * Code-behind for the upload dialog. On load it asks the bound view model to initialize the
 * dataset name. On the first size change under manual sizing it removes the height cap of the
 * image-set list. A double-click on an item toggles that image set. OK sets DialogResult to true
 * before closing, and help opens only for the expected view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Vision.Wpf.Controls;


namespace AITrainings {
  /// <summary>
  /// Interaction logic for UploadDLDataToCloudDialog.xaml
  /// </summary>
  public partial class UploadDLDataToCloudDialog : CalneraDialogWindow {
    /// <summary>
    /// Makes the list adjustment a one-time step, so later size changes leave MaxHeight alone.
    /// </summary>
    bool listBoxAdapted = false;

    public UploadDLDataToCloudDialog() {
      InitializeComponent();
      SizeChanged += UploadTrainingToCloudDialog_SizeChanged;
      Loaded += UploadTrainingToCloudDialog_Loaded;
    }

    private void UploadTrainingToCloudDialog_Loaded(object sender,RoutedEventArgs e) {
      var viewModel = DataContext as UploadDLDataToCloudViewModel;
      if(viewModel != null) {
        viewModel.InitializeDatasetName();
      }
    }

    // the dialog's height has to have a fixed size (e.g. 600 px)
    // so that the list box's max height will be adapted by its visible items
    private void UploadTrainingToCloudDialog_SizeChanged(object sender,SizeChangedEventArgs e) {
      // The search looks under rootContentControl for an element named imageSetList. If the list
      // is not found, the step is still marked as done and is not retried.
      if(!listBoxAdapted && SizeToContent == SizeToContent.Manual) {
        var imageSetListBox = FindElementByName<ListBox>(rootContentControl,"imageSetList");
        if(imageSetListBox != null) {
          imageSetListBox.MaxHeight = Double.MaxValue;
        }
        listBoxAdapted = true;
      }
    }

    /// <summary>
    /// Depth-first search of the visual tree that returns the first element, in pre-order, whose
    /// type is T and whose Name equals the given name, or null if none matches. Each non-matching
    /// child is searched before its later siblings. Children that are not FrameworkElements are
    /// skipped together with their subtrees.
    /// </summary>
    private T? FindElementByName<T>(FrameworkElement element,string sChildName) where T : FrameworkElement {
      T? childElement = null;
      int nChildCount = VisualTreeHelper.GetChildrenCount(element);
      for(int i = 0;i < nChildCount;i++) {
        var child = VisualTreeHelper.GetChild(element,i);
        {
          if(child is FrameworkElement frameworkElement) {
            if(frameworkElement is T && frameworkElement.Name.Equals(sChildName)) {
              childElement = (T)frameworkElement;
              break;
            }
            childElement = FindElementByName<T>(frameworkElement,sChildName);
            if(childElement != null)
              break;
          }
        }
      }
      return childElement;
    }

    private void OnOK_Click(object sender,RoutedEventArgs e) {
      // DialogResult must be set for the viewer to run the action when the user clicks on OK
      DialogResult = true;
      Close();
    }

    private void ListBoxItem_MouseDoubleClick(object sender,MouseButtonEventArgs e) {
      // A double-click on any part of an item flips the selection of the image set it is bound to.
      // Elements with any other data context are ignored.
      var source = e.Source as FrameworkElement;
      if(source != null) {
        var imageSetItem = source.DataContext as UploadImageSetItem;
        if(imageSetItem != null) {
          imageSetItem.IsSelected = !imageSetItem.IsSelected;
        }
      }
    }

    private void CommandBinding_OpenHelp(object sender,ExecutedRoutedEventArgs e) {
      if(DataContext is UploadDLDataToCloudViewModel) {
        BrowserControls.ContextHelpProvider.ShowHelp(8034);
      }
    }
  }
}
