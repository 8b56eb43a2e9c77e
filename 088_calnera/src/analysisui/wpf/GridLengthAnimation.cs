/*
 * Animates a GridLength, such as a grid row height, by interpolating linearly between From and To
 * as the clock's progress goes from 0 to 1. The result always takes To's unit type, and the
 * default origin and destination values passed in are ignored.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace calnera.analysisui.wpf
{
  public class GridLengthAnimation : AnimationTimeline
  {
    public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From",
      typeof( GridLength ),
      typeof( GridLengthAnimation ) );

    public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To",
      typeof( GridLength ),
      typeof( GridLengthAnimation ) );

    public GridLength From
    {
      get => (GridLength)GetValue( FromProperty );
      set => SetValue( FromProperty, value );
    }

    public GridLength To
    {
      get => (GridLength)GetValue( ToProperty );
      set => SetValue( ToProperty, value );
    }

    public override object GetCurrentValue( object defaultOriginValue,
                                            object defaultDestinationValue,
                                            AnimationClock animationClock )
    {
      GridLength result = To;
      double val = To.Value, from = From.Value;

      // Both branches give the same linear value: From 200 and To 0 at progress 0.25 yield 0.75 ×
      // 200 + 0 = 150.
      if ( from > val )
      {
        return new GridLength( ( ( 1 - animationClock.CurrentProgress.Value ) * ( from - val ) ) + val,
          result.GridUnitType );
      }
      else
      {
        return new GridLength( ( animationClock.CurrentProgress.Value * ( val - from ) ) + from,
          result.GridUnitType );
      }
    }

    public override System.Type TargetPropertyType { get => typeof( GridLength ); }

    /// <summary>
    /// Freezable requires this factory to create copies of the animation.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
      return new GridLengthAnimation();
    }
  }
}
