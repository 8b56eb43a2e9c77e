/*
 * Builds a triangle mesh for a tube around a polyline whose points carry their radius in W.
 * PreProcess first adds rounding points at sharp corners. ProvideTubeStrip then walks the points,
 * takes each point's direction from DirectionAtPoint and a cross-section normal from FindNormal,
 * and carries the previous normal forward so the rings stay aligned. VerticesForPosition turns
 * each normal into a ring of vertices, and consecutive rings are joined by triangles. The input
 * needs at least two points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SharpDX;

namespace calnera.eve.meshing;

public static class TubeStrip
{
  public static MesherResult ProvideTubeStrip(List<Vector4> points, Vector3 radiusScale, int segments = 10)
  {
    var result = new MesherResult();

    var linkedVertices = new List<Vertex>();
    var linkedFaces = new List<Face>();
    var currentVertexIndices = new List<int>();

    //extend points for rounding
    points = PreProcess(points);

    Vector3 normal, direction;
    var zeroVector = Vector3.Zero;
    for (int p = 0; p < points.Count; p++)
    {
      var previousVertexIndices = new List<int>(currentVertexIndices);
      currentVertexIndices.Clear();

      direction = DirectionAtPoint(points, p);
      normal = FindNormal(points, p, zeroVector);
      // Keep the unscaled normal for the next FindNormal call, because the radiusScale division
      // below only shapes this ring.
      zeroVector = normal;
      normal /= radiusScale;
      normal.Normalize();

      foreach (var vertex in VerticesForPosition(points[p], direction, normal, radiusScale, segments))
      {
        linkedVertices.Add(vertex);
        currentVertexIndices.Add(linkedVertices.Count - 1);
      }

      if (previousVertexIndices.Count > 0)
      {
        // Each step adds two triangles between ring positions index and index+1. With segments =
        // 10 this loop adds 18 faces, and the two lines after it close the seam, for 20 faces in
        // all.
        for (int index = 0; index < previousVertexIndices.Count - 1; index++)
        {
          linkedFaces.Add(new Face(previousVertexIndices[index], currentVertexIndices[index], previousVertexIndices[index + 1]));
          linkedFaces.Add(new Face(currentVertexIndices[index], currentVertexIndices[index + 1], previousVertexIndices[index + 1]));
        }
        linkedFaces.Add(new Face(previousVertexIndices.Last(), currentVertexIndices.Last(), previousVertexIndices.First()));
        linkedFaces.Add(new Face(currentVertexIndices.Last(), currentVertexIndices.First(), previousVertexIndices.First()));
      }
    }

    result.Vertices = linkedVertices.ToArray();
    result.Faces = linkedFaces.ToArray();

    return result;
  }

  /// <summary>
  /// Copies the list and, at each interior point where the path turns by 90 degrees or more,
  /// inserts four points. ab4 and af4 lie one radius (W) back along the incoming and forward along
  /// the outgoing direction, and a2 and a3 are Catmull-Rom midpoints, so the tube bends round the
  /// corner. Each inserted point takes the corner's radius.
  /// </summary>
  private static List<Vector4> PreProcess(List<Vector4> points)
  {
    var _points = new List<Vector4>(points);

    Vector3 formerDir, nextDir;

    Vector3 lastDir = (Vector3)(points[1] - points[0]);
    lastDir.Normalize();

    for (int i = 1; i < points.Count - 1; i++)
    {
      formerDir = lastDir;
      lastDir = (Vector3)(points[i + 1] - points[i]);
      lastDir.Normalize();

      if (formerDir != Vector3.Zero && Math.Acos(Vector3.Dot(lastDir, formerDir)) >= Math.PI / 2)
      {
        Vector3 ab4 = (Vector3)(points[i]) - (formerDir * points[i].W);
        Vector3 af4 = (Vector3)(points[i]) + (lastDir * points[i].W);

        Vector3 a2 = Vector3.CatmullRom((Vector3)points[i - 1], ab4, (Vector3)points[i], af4, 0.5f);
        Vector3 a3 = Vector3.CatmullRom(ab4, (Vector3)points[i], af4, (Vector3)points[i + 1], 0.5f);

        // Positions are looked up by value in the growing copy, so ab4 and then a2 land before the
        // corner, and a3 and then af4 land before the next original point.
        _points.Insert(_points.IndexOf(points[i]), new Vector4(ab4, points[i].W));
        _points.Insert(_points.IndexOf(points[i]), new Vector4(a2, points[i].W));

        _points.Insert(_points.IndexOf(points[i + 1]), new Vector4(a3, points[i].W));
        _points.Insert(_points.IndexOf(points[i + 1]), new Vector4(af4, points[i].W));
      }
    }

    return _points;
  }

  private static Vertex[] VerticesForPosition(Vector4 position, Vector3 direction, Vector3 normal, Vector3 radiusScale, int segments)
  {
    var vector = new List<Vertex>();
    var scaledRadius = radiusScale * position.W;

    for (int i = 0; i < segments; i++)
    {
      var p = (Vector3)position + (normal * scaledRadius);
      vector.Add(new Vertex(p, normal / radiusScale));
      // Steps by -360/segments degrees converted to radians, for example -36 degrees for 10
      // segments, so the ring goes round exactly once.
      normal = normal.Rotated(-360f / segments * 3.1415927f / 180f, direction);
    }

    return vector.ToArray();
  }

  private static Vector3 FindNormal(List<Vector4> points, int index, Vector3 previousNormal)
  {
    Vector3 rNormal;

    if (index == 0)
    {
      rNormal = DirectionAtPoint(points, index).SomeNormal();
    }
    else
    {
      // If the direction matches the previous point's direction, the previous normal is reused
      // unchanged.
      if (Math.Abs(1 - Vector3.Dot(DirectionAtPoint(points, index - 1), DirectionAtPoint(points, index))) < 0.001f)
      {
        rNormal = previousNormal;
        return rNormal;
      }

      var direction = DirectionAtPoint(points, index);
      Vector3 axis = Vector3.Cross(direction, previousNormal);
      // The angle is 90 degrees minus the current angle between direction and previousNormal,
      // which turns the old normal about their cross product until it is perpendicular to the new
      // direction.
      var angle = Math.PI / 2 - (Math.Acos(Vector3.Dot(direction, previousNormal)));

      rNormal = previousNormal;
      rNormal = rNormal.Rotated((float)angle, axis);

      rNormal.Normalize();
    }
    return rNormal;
  }

  /// <summary>
  /// Uses a one-sided difference at the two ends and, in between, a central difference that skips
  /// the point itself.
  /// </summary>
  private static Vector3 DirectionAtPoint(List<Vector4> points, int index)
  {
    Vector3 direction;

    if (index == 0)
      direction = (Vector3)points[1] - (Vector3)points[0];
    else if (index == points.Count - 1)
      direction = (Vector3)points[index] - (Vector3)points[index - 1];
    else
      direction = (Vector3)points[index + 1] - (Vector3)points[index - 1];

    direction.Normalize();

    return direction;
  }
}
