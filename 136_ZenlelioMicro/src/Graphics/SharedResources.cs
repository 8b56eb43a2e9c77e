using System.Windows.Media;

namespace Zenlelio.Micro.Graphics;

/// <summary>
/// Some shared resources like brushes and pens
/// </summary>
public static class SharedResources
{
  #region Static Ctor

  /// <summary>
  /// Every shared brush, pen and dash style is frozen, which makes them read-only and usable across
  /// threads. Callers must clone them before changing anything.
  /// </summary>
  static SharedResources()
  {
    handleBrush = new RadialGradientBrush(Colors.White, Colors.LightGray);
    handlePen = new Pen(Brushes.Black, 1.0);
    borderPen = new Pen(Brushes.Blue, 1.0);
    handleBrush.Freeze();
    handlePen.Freeze();
    borderPen.Freeze();

    solid.Freeze();
    dash.Freeze();
    dot.Freeze();
    dashDot.Freeze();
    dashDotDot.Freeze();
  }

  #endregion

  #region Public Properties

  /// <summary>
  /// Gets the default handle brush.
  /// </summary>
  /// <value>The handle brush.</value>
  public static Brush HandleBrush
  {
    get
    {
      return handleBrush;
    }
  }

  /// <summary>
  /// Gets the default handle pen.
  /// </summary>
  /// <value>The handle pen.</value>
  public static Pen HandlePen
  {
    get
    {
      return handlePen;
    }
  }

  /// <summary>
  /// Gets the default border pen.
  /// </summary>
  /// <value>The border pen.</value>
  public static Pen BorderPen
  {
    get
    {
      return borderPen;
    }
  }

  /// <summary>
  /// Returns the same frozen instances each time. Unknown styles return null.
  /// </summary>
  public static DashStyle GetDashStyle(LineDrawStyle style)
  {
    switch (style)
    {
      case LineDrawStyle.Solid:
        return solid;
      case LineDrawStyle.Dash:
        return dash;
      case LineDrawStyle.Dot:
        return dot;
      case LineDrawStyle.DashDot:
        return dashDot;
      case LineDrawStyle.DashDotDot:
        return dashDotDot;
      default:
        return null;
    }
  }

  #endregion

  #region Private Fields

  private static Brush handleBrush;
  private static Pen handlePen;
  private static Pen borderPen;

  /// <summary>
  /// Dash lengths are multiples of the pen thickness. A zero-length dash draws a dot only with a
  /// round or square cap.
  /// </summary>
  static DashStyle solid = new DashStyle(new[] { 1.0, 0.0 }, 0);
  static DashStyle dash = new DashStyle(new double[] { 2, 2 }, 0);
  static DashStyle dot = new DashStyle(new double[] { 0, 2 }, 0);
  static DashStyle dashDot = new DashStyle(new double[] { 2, 2, 0, 2 }, 0);
  static DashStyle dashDotDot = new DashStyle(new double[] { 2, 2, 0, 2, 0, 2 }, 0);

  #endregion
}
