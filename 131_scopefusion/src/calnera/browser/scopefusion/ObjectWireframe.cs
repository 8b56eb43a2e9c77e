using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

using System.Windows.Forms;


namespace calnera.browser.scopefusion
{
  /// <summary>
  /// Helper class to hold 2d canvas info
  /// </summary>
  class Canvas
  {
    /// <summary>
    /// The graphics object
    /// </summary>
    public Graphics Graphics;

    /// <summary>
    /// width
    /// </summary>
    public int Width;

    /// <summary>
    /// height
    /// </summary>
    public int Height;
  }
  /// <summary>
  /// Helps with creating primitives
  /// </summary>
  public class GeometryProvider
  {
    /// <summary>
    /// Provides a point
    /// </summary>
    static public Renderable ProvidePoint(Point3D pos)
    {
      // Creates a single vertex with one point index.
      return ProvidePoint(pos.X, pos.Y, pos.Z);
    }

    static public Renderable ProvidePoint(double x, double y, double z)
    {

      Renderable r = new Renderable()
      {
        Vertices =
            {
                     new Point3D(x,y,z),
            },
      };

      var indexes = new List<int>();
      indexes.Add(0);

      {
        r.IndexSets.Add(new IndexSet()
        {
          Indices = indexes,
          Type = GeometryTpe.Point
        });
      }

      return r;
    }

    /// <summary>
    /// Provides a cube
    /// </summary>
    /// <param name="size">the edge length</param>
    /// <param name="centered">if this cube is centered</param>
    /// <returns>the cube as renderable</returns>
    static public Renderable ProvideCube(float size, bool centered)
    {
      // Vertices 0-3 form the z=a face and 4-7 the z=b face. With size 2 the cube spans -1..1 when
      // centered and 0..2 when not.
      Renderable r = new Renderable();

      //calculate the size
      double a = centered ? (-size / 2) : 0;
      double b = centered ? (size / 2) : (size);

      //create the vertexes
      r.Vertices.Add(new Point3D(a, a, a));
      r.Vertices.Add(new Point3D(b, a, a));
      r.Vertices.Add(new Point3D(b, b, a));
      r.Vertices.Add(new Point3D(a, b, a));
      r.Vertices.Add(new Point3D(b, a, b));
      r.Vertices.Add(new Point3D(b, b, b));
      r.Vertices.Add(new Point3D(a, a, b));
      r.Vertices.Add(new Point3D(a, b, b));

      //create the indices
      //create a wire frame
      {
        // 24 indices make the 12 edges, read as pairs: (0,1), (1,2), and so on.
        var indexes = new List<int>();
        indexes.Add(0);
        indexes.Add(1);
        indexes.Add(1);
        indexes.Add(2);
        indexes.Add(2);
        indexes.Add(3);
        indexes.Add(3);
        indexes.Add(0);
        indexes.Add(1);
        indexes.Add(4);
        indexes.Add(4);
        indexes.Add(5);
        indexes.Add(5);
        indexes.Add(2);
        indexes.Add(5);
        indexes.Add(7);
        indexes.Add(4);
        indexes.Add(6);
        indexes.Add(7);
        indexes.Add(6);
        indexes.Add(6);
        indexes.Add(0);
        indexes.Add(7);
        indexes.Add(3);

        r.IndexSets.Add(new IndexSet()
        {
          Indices = indexes,
          Type = GeometryTpe.Line
        });
      }

      //create the quads
      {
        // Six faces of four indices each, drawn as filled polygons in order, so later faces cover
        // earlier ones.
        var indexes = new List<int>();
        indexes.Add(0);
        indexes.Add(1);
        indexes.Add(2);
        indexes.Add(3);

        indexes.Add(1);
        indexes.Add(4);
        indexes.Add(5);
        indexes.Add(2);

        indexes.Add(4);
        indexes.Add(6);
        indexes.Add(7);
        indexes.Add(5);

        indexes.Add(0);
        indexes.Add(6);
        indexes.Add(7);
        indexes.Add(3);

        indexes.Add(0);
        indexes.Add(1);
        indexes.Add(4);
        indexes.Add(6);

        indexes.Add(3);
        indexes.Add(2);
        indexes.Add(5);
        indexes.Add(7);

        r.IndexSets.Add(new IndexSet()
        {
          Indices = indexes,
          Type = GeometryTpe.Quad
        });
      }

      return r;
    }

    internal static Renderable ProvideLine(Point3D point1, Point3D point2)
    {
      Renderable r = new Renderable()
      {
        Vertices =
            {
                     point1,
                     point2
            },
      };
      var indexes = new List<int>();
      indexes.Add(0);
      indexes.Add(1);
      r.IndexSets.Add(new IndexSet()
      {
        Indices = indexes,
        Type = GeometryTpe.Line
      });

      return r;
    }
  }

  /// <summary>
  /// Holds the renderables drawn together as one overlay.
  /// </summary>
  public class Overlay
  {
    public List<Renderable> Renderables { get; private set; }

    public Overlay()
    {
      Renderables = new List<Renderable>();

    }
  }

  /// <summary>
  /// Indices point into Renderable.Vertices and are read in groups set by Type: 1 for points, 2 for
  /// lines, 4 for quads.
  /// </summary>
  public class IndexSet
  {
    public GeometryTpe Type { get; set; }
    public List<int> Indices { get; set; }
  }
  /// <summary>
  /// A renderable object
  /// </summary>
  public class Renderable
  {
    private Pen m_wireframePen;
    private Brush m_solidBrush;

    /// <summary>
    /// Gets the vertices
    /// </summary>
    public List<Point3D> Vertices { get; private set; }

    /// <summary>
    /// Position of the object
    /// </summary>
    public Point3D Position { get; set; }

    /// <summary>
    /// Scaling of the object
    /// </summary>
    public Vector3D Scaling { get; set; }

    /// <summary>
    /// The point width
    /// </summary>
    public int PointWidth { get; set; }

    /// <summary>
    /// Gets the index sets
    /// </summary>
    public List<IndexSet> IndexSets { get; private set; }

    /// <summary>
    /// Sets the wireframe color
    /// </summary>
    public Color WireframeColor
    {
      set
      {
        // Every set makes a new 2-pixel pen. Until then the default is the shared Pens.White.
        m_wireframePen = new Pen(value, 2);
      }
    }

    /// <summary>
    /// Sets the solid color
    /// </summary>
    public Color SolidColor
    {
      set
      {
        this.m_solidBrush = new SolidBrush(value);
      }
    }

    public Matrix3D Transform { get; set; }

    /// <summary>
    /// Creates an renderable
    /// </summary>
    public Renderable()
    {
      //init the lists
      Vertices = new List<Point3D>();
      IndexSets = new List<IndexSet>();

      //init the scaling, transform and the solid and wireframe colors
      Scaling = new Vector3D(1, 1, 1);
      Transform = Matrix3D.Identity;
      m_wireframePen = Pens.White;
      m_solidBrush = Brushes.White;
    }

    /// <summary>
    /// Renders this object
    /// </summary>
    internal void Render(Canvas canvas, Matrix3D view, Matrix3D projection)
    {
      //create the matrix
      Matrix3D translation = Matrix3D.Identity;
      // Position defaults to the origin, so an unset position adds no translation.
      translation.Translate((Vector3D)Position);

      Matrix3D scale = Matrix3D.Identity;
      scale.Scale(Scaling);

      Matrix3D rot = Transform;

      // WPF Matrix3D works on row vectors, so the product built here is scale * rot * translation
      // * view * projection. Each vertex is scaled first, then rotated, moved, viewed and
      // projected. Changing the order changes the result.
      Matrix3D m = Matrix3D.Identity;

      //apply view and projection
      m = projection * m;
      m = view * m;

      m = translation * m;
      m = rot * m;
      m = scale * m;

      //transform the vertices
      List<Point3D> tverts = new List<Point3D>();
      foreach (Point3D p in this.Vertices)
      {
        // The results are treated as normalized coordinates, where -1..1 covers the canvas.
        Point3D np = m.Transform(p);
        tverts.Add(np);
      }

      //loop all the index sets
      foreach (IndexSet set in this.IndexSets)
      {
        //render all the sets
        switch (set.Type)
        {

          // Any other geometry type is ignored.
          case GeometryTpe.Line:
            renderLines(canvas, tverts, set.Indices);
            break;
          case GeometryTpe.Quad:
            renderQuads(canvas, tverts, set.Indices);
            break;
          case GeometryTpe.Point:
            renderPoints(canvas, tverts, set.Indices);
            break;
        }
      }
    }

    /// <summary>
    /// Renders the quads
    /// </summary>
    private void renderQuads(Canvas canvas, List<Point3D> vertices, List<int> indices)
    {
      //how many indices to we have
      if (indices.Count < 4)
        return;

      //make sure we have a multiple of four
      while (indices.Count % 4 != 0)
      {
        indices.RemoveAt(indices.Count - 1);
      }

      for (int i = 0; i < indices.Count; i += 4)
      {
        //convert the corners to 2D points
        Point3D a3 = vertices[indices[i + 0]];
        Point3D b3 = vertices[indices[i + 1]];
        Point3D c3 = vertices[indices[i + 2]];
        Point3D d3 = vertices[indices[i + 3]];

        PointF a = new PointF((float)a3.X, (float)a3.Y * -1); // y-invert for .NET
        PointF b = new PointF((float)b3.X, (float)b3.Y * -1);
        PointF c = new PointF((float)c3.X, (float)c3.Y * -1);
        PointF d = new PointF((float)d3.X, (float)d3.Y * -1);

        // Maps normalized coordinates to pixels. On an 800x600 canvas, x=0.5 gives 400+200=600,
        // and y=0.5, which becomes -0.5 after inversion, gives 300-150=150.
        int cw2 = canvas.Width / 2;
        int ch2 = canvas.Height / 2;

        Point[] p = new Point[]
                {
                    new Point((int)(cw2 + a.X * cw2), (int)(ch2 + a.Y * ch2)), 
                    new Point((int)(cw2 + b.X * cw2), (int)(ch2 + b.Y * ch2)), 
                    new Point((int)(cw2 + c.X * cw2), (int)(ch2 + c.Y * ch2)), 
                    new Point((int)(cw2 + d.X * cw2), (int)(ch2 + d.Y * ch2))
                         
                };

        //Fill the quad
        canvas.Graphics.FillPolygon(this.m_solidBrush, p);
      }
    }

    /// <summary>
    /// Renders the points
    /// </summary>
    private void renderPoints(Canvas canvas, List<Point3D> vertices, List<int> indices)
    {
      //how many indices to we have
      if (indices.Count < 1)
        return;

      for (int i = 0; i < indices.Count; i++)
      {
        Point3D a3 = vertices[indices[i + 0]];

        PointF a = new PointF((float)a3.X, (float)a3.Y * -1); // y-invert for .NET

        int cw2 = canvas.Width / 2;
        int ch2 = canvas.Height / 2;
        Point p = new Point((int)(cw2 + a.X * cw2), (int)(ch2 + a.Y * ch2));


        //Draw the point
        canvas.Graphics.FillRectangle(this.m_solidBrush, new Rectangle(p.X - PointWidth / 2, p.Y - PointWidth / 2, PointWidth, PointWidth));
      }
    }

    /// <summary>
    /// Renders the lines
    /// </summary>
    private void renderLines(Canvas canvas, List<Point3D> vertices, List<int> indices)
    {
      //how many indices to we have
      if (indices.Count < 2)
        return;

      //make sure we have an even count
      if (indices.Count % 2 != 0)
      {
        indices.RemoveAt(indices.Count - 1);
      }

      for (int i = 0; i < indices.Count; i += 2)
      {
        //convert a and b to 2D point
        Point3D a3 = vertices[indices[i + 0]];
        Point3D b3 = vertices[indices[i + 1]];
        PointF a = new PointF((float)a3.X, (float)a3.Y * -1); // y-invert for .NET
        PointF b = new PointF((float)b3.X, (float)b3.Y * -1);

        // Same mapping from normalized coordinates to pixels as for quads.
        int cw2 = canvas.Width / 2;
        int ch2 = canvas.Height / 2;
        Point p1 = new Point((int)(cw2 + a.X * cw2), (int)(ch2 + a.Y * ch2));
        Point p2 = new Point((int)(cw2 + b.X * cw2), (int)(ch2 + b.Y * ch2));

        //Draw the line
        canvas.Graphics.DrawLine(m_wireframePen, p1, p2);
      }
    }
  }
}
