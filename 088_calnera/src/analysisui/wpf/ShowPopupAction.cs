/*
 * Shows an operation picker in a WinForms popup. A WPF OperationSelection is hosted in an
 * ElementHost, and the popup opens at the top-left of the given bounds. Adding an item resolves
 * its descriptor and hands it to the caller's callback. The static close time is shared by every
 * popup this class opens.
 */
using System;
using System.Drawing;
using System.Windows.Forms.Integration;
using static calnera.analysis.AnalysisCore;
using calnera.analysis.core;
using PopupControl;

namespace calnera.analysisui.wpf
{
  class ShowPopupAction
  {
    static DateTime? m_lastClosed;
    /// <summary>
    /// Null until the first popup closes, then true for 0.2 seconds: a popup closed at t reads true
    /// at t+0.15 s and false at t+0.25 s.
    /// </summary>
    public static bool RecentlyClosed
    {
      get
      {
        if (m_lastClosed.HasValue)
        {
          var elapsed = DateTime.Now - m_lastClosed;
          var d = TimeSpan.FromSeconds(0.2);
          if (elapsed < d)
            return true;
        }
        return false;
      }
    }

    public static void Run(Rectangle bounds, Action<OperationDescriptor> addOperationAction, OperationCategory activeCategory, string[] usedSingleInstanceOps)
    {
      var elementHost = new ElementHost();
      var model = OperationSelectionViewModel.Create(activeCategory, usedSingleInstanceOps);
      var operationSelection = new OperationSelection(model);
      elementHost.Child = operationSelection;

      elementHost.Width = 300;
      elementHost.Height = bounds.Height;
      elementHost.HelpRequested += (s, e) => e.Handled = true;

      var popup = new Popup(elementHost);
      popup.ShowingAnimation = PopupAnimations.None;
      popup.FocusOnOpen = true;
      popup.Resizable = false;

      // The selection model saves its state while the popup is closing.
      popup.Closing += (s, e) =>
       operationSelection.Model.SaveState();

      popup.Closed += (object s, System.Windows.Forms.ToolStripDropDownClosedEventArgs e)
        => m_lastClosed = DateTime.Now;

      operationSelection.CloseAction = popup.Close;

      operationSelection.AddAction = (item) =>
      {
        var adapter = AnalysisExtensionRegistry.GetOperationDescriptor(item.Id);
        addOperationAction(adapter);

        // A descriptor that does not allow multiple instances is disabled in the list right after
        // it is added, so it cannot be added twice from this popup.
        if (!adapter.AllowMultiple)
          model.DisableItem(item.Id);
      };
      popup.Show(bounds.Location);
    }
  }
}
