/*
 * View model for choosing where an unpacked .zpipeline goes. Setting SourceFolder or
 * RecentFolders, or a TargetFolder that is not yet listed, rebuilds the Folders list offered to
 * the user. Each target change that is not suspended reruns validation, which sets HasError,
 * HasWarning and ValidationMessage. SameFolder copies the source into the target, and a target
 * that differs from the source clears SameFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf
{
  internal class ZPipelineImportViewModel : PropertyChangedModel
  {
    /// <summary>
    /// Above zero while OnTargetFolderChanged adjusts SameFolder; TargetFolder changes made during
    /// that time skip OnTargetFolderChanged.
    /// </summary>
    private int m_suspendUpdate;
    private bool m_sameFolder;
    private List<string> m_folders = new List<string>();
    private string m_pipelineName;
    private string m_sourceFolder;
    private string[] m_recentFolders;
    private string m_targetFolder;
    private bool m_hasWarning;
    private bool m_hasError;
    private string m_validationMessage;

    private string m_headerMessage = "A .zpipeline contains additional files and must be unpacked prior to import.";

    public ZPipelineImportViewModel()
    {
      m_pipelineName = "Pipeline";
      // Runs with no target set, so the model starts with the "Specify a target folder!" error and
      // IsValid false.
      Validate();
    }

    public string HeaderMessage => m_headerMessage;

    public string PipelineName
    {
      get
      {
        return m_pipelineName;
      }
      set
      {
        m_pipelineName = value;
        OnPropertyChanged(nameof(PipelineName));
      }
    }

    public string SourceFolder
    {
      get
      {
        return m_sourceFolder;
      }
      set
      {
        if (m_sourceFolder != value)
        {
          m_sourceFolder = value;
          OnPropertyChanged(nameof(SourceFolder));
          OnPropertyChanged(nameof(HasSourceFolder));

          UpdateFolders();
        }
      }
    }

    public bool SameFolder
    {
      get
      {
        return m_sameFolder;
      }
      set
      {
        m_sameFolder = value;
        OnPropertyChanged(nameof(SameFolder));

        // Copying the source goes through the TargetFolder setter, which validates; because the
        // target then equals the source, SameFolder stays true. Clearing the flag leaves the
        // target as it is.
        if (m_sameFolder)
          TargetFolder = SourceFolder;
      }
    }

    public string[] RecentFolders
    {
      get
      {
        return m_recentFolders;
      }
      set
      {
        m_recentFolders = value;
        OnPropertyChanged(nameof(RecentFolders));
        UpdateFolders();
      }
    }

    public List<string> Folders
    {
      get
      {
        return m_folders;
      }
      private set
      {
        m_folders = value;
        OnPropertyChanged(nameof(Folders));
      }
    }

    public string TargetFolder
    {
      get
      {
        return m_targetFolder;
      }
      set
      {
        if (m_targetFolder != value)
        {
          m_targetFolder = value;
          OnPropertyChanged(nameof(TargetFolder));

          // Folders is rebuilt only when the new target is missing from it, so a typed or browsed
          // path appears in the list.
          if (value != null && !m_folders.Contains(value))
            UpdateFolders();

          if (m_suspendUpdate == 0)
            OnTargetFolderChanged();
        }
      }
    }

    public string ValidationMessage => m_validationMessage;
    public bool HasWarning => m_hasWarning;
    public bool HasError => m_hasError;
    public bool IsValid => !HasError;
    public bool HasSourceFolder => SourceFolder != null;

    private void OnTargetFolderChanged()
    {
      m_suspendUpdate++;
      if (TargetFolder != SourceFolder)
      {
        SameFolder = false;
      }
      m_suspendUpdate--;

      Validate();
    }

    /// <summary>
    /// Builds a new list: the recent folders in order, then the source and the target, each put in
    /// front when not already present. For example, recent [A, B], source C and target D give [D,
    /// C, A, B]; if C equals A, it is not added again.
    /// </summary>
    private void UpdateFolders()
    {
      List<string> folders = new List<string>();
      if (m_recentFolders != null)
      {
        folders.AddRange(m_recentFolders);
      }
      if (m_sourceFolder != null && !folders.Contains(m_sourceFolder))
      {
        folders.Insert(0, m_sourceFolder);
      }
      if (m_targetFolder != null && !folders.Contains(m_targetFolder))
      {
        folders.Insert(0, m_targetFolder);
      }
      Folders = folders;
    }

    private void Validate()
    {
      List<string> errors = new List<string>();
      List<string> warnings = new List<string>();
      ValidateTargetFolder(errors, warnings);

      // Errors outrank warnings, and only the first message of the winning kind is kept.
      if (errors.Count > 0)
        SetValidationResult(true, false, errors.First());
      else if (warnings.Count > 0)
        SetValidationResult(false, true, warnings.First());
      else
        SetValidationResult(false, false, null);
    }

    private void SetValidationResult(bool error, bool warning, string message)
    {
      var errorChanged = m_hasError != error;
      var warningChanged = m_hasWarning != warning;
      var messageChanged = m_validationMessage != message;

      m_hasError = error;
      m_hasWarning = warning;
      m_validationMessage = message;

      if (errorChanged)
      {
        // IsValid is the negation of HasError, so it changes along with it.
        OnPropertyChanged(nameof(HasError));
        OnPropertyChanged(nameof(IsValid));
      }

      if (warningChanged)
        OnPropertyChanged(nameof(HasWarning));

      if (messageChanged)
        OnPropertyChanged(nameof(ValidationMessage));
    }

    private void ValidateTargetFolder(List<string> errors, List<string> warnings)
    {
      if (string.IsNullOrWhiteSpace(m_targetFolder))
      {
        errors.Add("Specify a target folder!");
        return;
      }

      // The target's parent must exist: for D:\Work\Pipeline, a missing D:\Work is an error. A
      // root such as C:\ has no parent, so GetDirectoryName returns null, Directory.Exists(null)
      // is false, and it counts as missing.
      if (!Directory.Exists(Path.GetDirectoryName(m_targetFolder)))
        errors.Add("The specified folder does not exist.");

      // An existing target is only a warning, and Validate shows it only when no error was added.
      if (Directory.Exists(m_targetFolder))
        warnings.Add("Target folder already exists. Files in this folder will be overwritten.");
    }
  }
}
