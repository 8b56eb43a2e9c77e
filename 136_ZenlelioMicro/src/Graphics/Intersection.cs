/*
 * Pairs a point with the InterLine crossing there; InterLine keeps lists of these to link segments
 * at shared points and walk between them.
 */
using System.Windows;

namespace Zenlelio.Micro.Graphics;

public class Intersection
{
  private Point intersectionPoint;
  private InterLine intersectionLine;

  public Intersection(InterLine line, Point point)
  {
    intersectionLine = line;
    intersectionPoint = point;
  }

  public InterLine IntersectionLine
  {
    get { return intersectionLine; }
    set { intersectionLine = value; }
  }

  public Point IntersectionPoint
  {
    get { return intersectionPoint; }
    set { intersectionPoint = value; }
  }
}
