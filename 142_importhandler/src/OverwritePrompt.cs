#region Using directives

using System;
using System.IO;
using importexportcore.util;
using System.Windows.Forms;

#endregion

namespace importhandler
{
  class OverwritePrompt
  {
    public static bool Prompt(IWin32Window window, ImportProblem importProblem)
    {
      // skip when scenario is capable of handling multiple files in on import definition
      if (importProblem.AsObjects)
        return true;

      // do not prompt to overwrite if we are going to write blocks / files
      if (importProblem.TargetFile.WriteMode != calnera.browser.importexport.WriteModes.File)
      {
        return true;
      }

      string targetFilename = importProblem.TargetFile.Filename;
      bool targetFileExists = false;
      string targetFileName = string.Empty;
      try
      {
        targetFileName = Path.GetFileName(targetFilename);
        targetFileExists = File.Exists(targetFilename);
      }
      catch (Exception)
      {
        // do not fear to overwrite
      }

      // If the path check threw, targetFileExists stays false and the import proceeds without
      // asking.
      if (targetFileExists)
      {
        const string title = "Confirm Import";
        string message = "{0} already exists." + Environment.NewLine + "Do you want to replace it?";
        message = string.Format(message, targetFileName);
        // Anything but Yes, including closing the box, cancels the import.
        if (MessageBox.Show(window, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
          return false;
        }
      }
      return true; //explicit mention that all checks passed and we want to continue
    }
  }
}
