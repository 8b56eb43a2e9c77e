/*
 * Holds the state of an overlay preview: an on/off flag, an opacity and a list of class options
 * with the selected one. The option list always starts with an "All classes" entry that has no
 * class behind it, followed by one entry per trainer class. UpdatePreviewClasses rebuilds that
 * list from the trainer classes and keeps the previous selection by name. UpdatePreviewMode forces
 * the preview off when the viewer cannot show it.
 */
using calnera.browser.util;
using DeepLearningTrainer.data;
using System.Collections.Generic;
using System.Linq;
using Vision.Wpf.Controls;

namespace DeepLearningTrainer
{
  internal class PreviewViewModel : PropertyChangedModel
  {
    #region Private Fields

    private bool m_isPreviewOn = false;
    private float m_previewOpacity = 0.5f;
    /// <summary>
    /// The initial list holds only "All classes" with a null class, and every rebuild reuses this
    /// same first element.
    /// </summary>
    private ICollection<PreviewClassViewModel> m_previewClasses = new List<PreviewClassViewModel>() { new PreviewClassViewModel("All classes", null) };
    private PreviewClassViewModel m_selectedPreviewItem = null;

    #endregion Private Fields

    #region Public Constructors

    public PreviewViewModel()
    {
    }

    #endregion Public Constructors

    #region Public Properties
    public bool IsPreviewOn
    {
      get => m_isPreviewOn;
      set
      {
        if (m_isPreviewOn != value)
        {
          m_isPreviewOn = value;
          OnPropertyChanged(nameof(IsPreviewOn));
        }
      }
    }

    public ICollection<PreviewClassViewModel> PreviewClasses
    {
      get => m_previewClasses;
      // The setter has no equality check, so every rebuild raises a change notification for the
      // new list.
      private set
      {
        m_previewClasses = value;
        OnPropertyChanged(nameof(PreviewClasses));
      }
    }
    public PreviewClassViewModel SelectedPreviewClass
    {
      get => m_selectedPreviewItem;
      set
      {
        if (m_selectedPreviewItem != value)
        {
          m_selectedPreviewItem = value;
          OnPropertyChanged(nameof(SelectedPreviewClass));
        }
      }
    }

    public float PreviewOpacity
    {
      get => m_previewOpacity;
      set
      {
        if (m_previewOpacity != value)
        {
          m_previewOpacity = value;
          OnPropertyChanged(nameof(PreviewOpacity));
        }
      }
    }
    #endregion Public Properties

    #region Internal Methods

    /// <summary>
    /// This only ever switches the preview off; passing true leaves IsPreviewOn unchanged.
    /// </summary>
    internal void UpdatePreviewMode(bool isViewerPreviewAware)
    {
      if (!isViewerPreviewAware)
      {
        IsPreviewOn = false;
      }
    }

    internal void UpdatePreviewClasses(ReversibleObservableCollection<TrainerClassViewModel> classes)
    {
      // The selection is remembered by name rather than by reference, because the rebuild below
      // creates new option objects.
      string selectedOption = SelectedPreviewClass?.Name;

      List<PreviewClassViewModel> options = new() { PreviewClasses.First() };
      // The classes are added back to front, so classes [A, B, C] give options [All classes, C, B,
      // A].
      foreach (var cls in classes.Reverse())
      {
        options.Add(new PreviewClassViewModel(cls.Name, cls));
      }
      PreviewClasses = options;
      // If nothing was selected, or the old name no longer exists, the selection falls back to
      // "All classes". If two classes share a name, the first one in the reversed order wins.
      SelectedPreviewClass = options.FirstOrDefault(i => i.Name == selectedOption) ?? options.First();
    }

    #endregion Internal Methods
  }
}
