/*
 * Code-behind for the home screen, whose grid splits a pipeline row and a samples row. Expanding
 * or collapsing the samples expander animates the samples row with GridLengthAnimation. The
 * samples row's share of the height is kept in m_ratio, so a collapse followed by an expand
 * restores the earlier split. Double-clicks and link commands forward to pipeline actions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using calnera.analysisui.actions;


namespace calnera.analysisui.wpf
{
  public partial class HomeScreen : UserControl
  {
    /// <summary>
    /// This is the samples row's share of the combined height; 0.5 applies when expanding before
    /// any collapse.
    /// </summary>
    private double m_ratio = 0.5;

    public HomeScreen()
    {
      InitializeComponent();
      Loaded += ( _s, _e ) =>
        {
          m_samplesExp.Expanded += OnSamples_Expanded;
          m_samplesExp.Collapsed += OnSamples_Collapsed;
          if ( !m_samplesExp.IsExpanded )
          {
            m_samplesList.Visibility = Visibility.Hidden;
            m_splitter.IsEnabled = false;
            sampleRow.Height = new GridLength( 0, GridUnitType.Pixel );
          }
        };
    }

    private void OnSamples_Collapsed( object sender, RoutedEventArgs e )
    {
      var totalHeight = pipelineRow.ActualHeight + sampleRow.ActualHeight;

      // For example, pipeline 300 px and samples 100 px give a ratio of 0.25; a zero total stores
      // 0 instead of dividing by zero.
      m_ratio = totalHeight == 0 ? 0 : sampleRow.ActualHeight / totalHeight;

      m_samplesList.Visibility = Visibility.Hidden;
      m_splitter.IsEnabled = false;
      var animation = new GridLengthAnimation
      {
        From = new GridLength( sampleRow.ActualHeight, GridUnitType.Pixel ),
        To = new GridLength( 0, GridUnitType.Pixel ),
        FillBehavior = FillBehavior.Stop,
        Duration = new Duration( TimeSpan.FromSeconds( 0.1 ) ),
      };

      // A star height of at least 1 lets the pipeline row take the space the samples row gives up.
      if ( pipelineRow.Height.Value < 1 )
        pipelineRow.Height = new GridLength( 1, GridUnitType.Star );
      // FillBehavior.Stop drops the animated value at the end, so the base height must be set to 0
      // here or the row would return to its old size.
      animation.Completed += ( _s, _e ) => { sampleRow.Height = new GridLength( 0, GridUnitType.Pixel ); };
      sampleRow.BeginAnimation( RowDefinition.HeightProperty, animation );
    }

    private void OnSamples_Expanded( object sender, RoutedEventArgs e )
    {
      var totalHeight = pipelineRow.ActualHeight + sampleRow.ActualHeight;
      var r2Target = totalHeight * m_ratio;
      var r1Target = totalHeight - r2Target;
      var animation = new GridLengthAnimation
      {
        From = new GridLength( 0, GridUnitType.Pixel ),
        To = new GridLength( r2Target, GridUnitType.Pixel ),
        FillBehavior = FillBehavior.Stop,
        Duration = new Duration( TimeSpan.FromSeconds( 0.1 ) ),
      };

      // With a 400 px total and a ratio of 0.25, the rows become 300* and 100*, keeping a 3:1
      // split on resize. The list and splitter return only after the animation ends.
      animation.Completed += ( _s, _e ) =>
      {
        pipelineRow.Height =
          new GridLength( r1Target, GridUnitType.Star );
        sampleRow.Height = new GridLength( r2Target, GridUnitType.Star );
        m_samplesList.Visibility = Visibility.Visible;
        m_splitter.IsEnabled = true;
      };

      sampleRow.BeginAnimation( RowDefinition.HeightProperty, animation );
    }

    private void OnListBoxItem_MouseDoubleClick( object sender, MouseButtonEventArgs e )
    {
      if ( e.ChangedButton == MouseButton.Left )
      {
        var el = ( e.Source as FrameworkElement )?.DataContext;
        var item = el as PipelineItem;

        if ( item != null ) item.Site.EditPipeline.Execute( item );

        var sampleItem = el as SamplePipelineItem;

        if ( sampleItem != null )
          sampleItem.OpenCommand.Execute( sampleItem );
      }
    }

    private void OpenLink_Executed( object sender, ExecutedRoutedEventArgs e )
    {
      var url = e.Parameter as string;

      if ( url != null ) PipelineActions.OpenInstructions( url );
    }
  }
}
