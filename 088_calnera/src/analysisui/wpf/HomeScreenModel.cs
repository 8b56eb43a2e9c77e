/*
 * Base view model for the home screen that only derived classes can construct; they fill Pipelines
 * and SamplePipelines through the protected setters. The optional site supplies the new and remove
 * pipeline commands, and without a site both stay null. The guide and sample flags start from
 * HomeScreenPreferences, and each change is written back there, so the choice outlives this model.
 * Changes are announced through OnPropertyChanged for binding.
 */
using System.Collections.Generic;
using System.Windows.Input;
using calnera.analysisui.preferences;
using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf
{
  internal class HomeScreenModel : PropertyChangedModel
  {
    IHomeScreenSite m_site;

    List<PipelineItem> m_pipelines;
    List<SamplePipelineItem> m_samplePipelines;

    /// <summary>
    /// Read once, when the instance is created; preference changes made elsewhere afterwards are
    /// not picked up.
    /// </summary>
    bool m_showGuides = HomeScreenPreferences.ShowGuides;
    bool m_showSamples = HomeScreenPreferences.ShowSamples;
    bool m_isEnabled = true;

    protected HomeScreenModel(IHomeScreenSite site = null)
    {
      m_site = site;

      if (m_site != null)
      {
        NewPipelineCommand = m_site.NewPipeline;
        RemovePipelineCommand = m_site.RemovePipeline;
      }
    }

    public ICommand NewPipelineCommand { get; }
    public ICommand RemovePipelineCommand { get; }

    public List<PipelineItem> Pipelines
    {
      get
      {
        return m_pipelines;
      }
      protected set
      {
        m_pipelines = value;
        OnPropertyChanged(nameof(Pipelines));
      }
    }

    public List<SamplePipelineItem> SamplePipelines
    {
      get
      {
        return m_samplePipelines;
      }
      protected set
      {
        m_samplePipelines = value;
        OnPropertyChanged(nameof(SamplePipelines));
      }
    }

    public List<LinkItemModel> Guides { get; set; }

    public bool IsEnabled
    {
      get => m_isEnabled;
      set
      {
        if (m_isEnabled != value)
        {
          m_isEnabled = value;
          OnPropertyChanged(nameof(IsEnabled));
        }
      }
    }

    public IHomeScreenSite Site => m_site;

    /// <summary>
    /// False both when no list has been set (null) and when the list is empty.
    /// </summary>
    public bool HasPipelines => m_pipelines != null && m_pipelines.Count > 0;

    public bool ShowGuides
    {
      get
      {
        return m_showGuides;
      }
      set
      {
        // The equality check keeps an unchanged value from rewriting the preference or raising a
        // notification.
        if(m_showGuides != value)
        {
          m_showGuides = value;
          HomeScreenPreferences.ShowGuides = value;
          OnPropertyChanged(nameof(ShowGuides));
        }
      }
    }

    public bool ShowSamples
    {
      get
      {
        return m_showSamples;
      }
      set
      {
        if (m_showSamples != value)
        {
          m_showSamples = value;
          HomeScreenPreferences.ShowSamples = value;
          OnPropertyChanged(nameof(ShowSamples));
        }
      }
    }
  }
}
