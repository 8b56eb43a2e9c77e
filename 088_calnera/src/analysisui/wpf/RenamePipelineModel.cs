using System.Collections.Generic;
using System.ComponentModel;
using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf
{
  /// <summary>
  /// The model of the rename / duplicate pipeline dialog: the dialog title, the pipeline's name and
  /// description, and the names of the document's other pipelines, which the new name must not repeat.
  /// </summary>
  public class RenamePipelineModel : PropertyChangedModel, IDataErrorInfo
  {
    private string m_title;
    private string m_name;
    private string m_description;

    public string Title
    {
      get => m_title;
      set => SetProperty( ref m_title, value );
    }

    public string Name
    {
      get => m_name;
      set
      {
        if ( SetProperty( ref m_name, value ) )
        {
          OnPropertyChanged( nameof( IsValid ) );
        }
      }
    }

    public string Description
    {
      get => m_description;
      set => SetProperty( ref m_description, value );
    }

    public IList<string> PipelineNames { get; set; } = new List<string>();

    string IDataErrorInfo.this[ string columnName ] =>
      columnName == nameof( Name ) ? ValidateName() : null;

    string IDataErrorInfo.Error => ValidateName();

    public bool IsValid => ValidateName() == null;

    private string ValidateName()
    {
      if ( string.IsNullOrWhiteSpace( m_name ) )
      {
        return "Pipeline name must not be empty";
      }

      // Names compare as PipelineNaming compares them when it makes a name unique.
      if ( PipelineNames != null && PipelineNames.Contains( m_name ) )
      {
        return "A pipeline with this name already exists";
      }

      return null;
    }
  }
}
