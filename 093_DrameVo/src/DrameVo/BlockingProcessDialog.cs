/*
 * Holds an update back while any running process has its main module at the target executable path
 * beside this program. WaitForVision4DProcess rescans the process list in a loop and asks the user
 * to retry or cancel after each match. It returns true once no match remains and false on cancel;
 * both update dialogs call it from OnShown before starting their work.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DrameVo
{
  static class BlockingProcessDialog
  {
    public static bool WaitForVision4DProcess(IWin32Window parent)
    {
      if (HasBlockingProcesses())
      {
        // Waits 800 ms once, so the user is asked only if a match is still found after the pause.
        Thread.Sleep(800);
      }

      /*
       * Showing a MessageBox until application is closed or user canceled it.
       */
      while (HasBlockingProcesses())
      {
        if (QueryRetry(parent))
          continue;
        else
          return false;
      }
      return true;
    }

    private static bool QueryRetry(IWin32Window parent)
    {
      string message = String.Format("The application '{0}' is still running. The application must be closed before installing any update.", Vision4dAppInfo.ExeName);
      string header = "DrameVo";

      return (MessageBox.Show(parent,
        message,
        header,
        MessageBoxButtons.RetryCancel,
        MessageBoxIcon.Question,
        MessageBoxDefaultButton.Button1) == DialogResult.Retry);
    }

    private static bool HasBlockingProcesses()
    {
      string pathVision4d = Path.Combine(Application.StartupPath, Vision4dAppInfo.ExeName).ToLower();

      Process[] processlist = Process.GetProcesses();
      foreach (Process process in processlist)
      {
        try
        {
          if (process.MainModule.FileName.ToLower().Equals(pathVision4d))
          {
            // Vision4D is running
            return true;
          }
        }
        catch (Exception)
        {
          // do nothing, some background processes might not be queryable
        }
      }

      return false;
    }
  }
}
