/*
 * Disposable drawing surface working with System.Drawing integer points and colors. Pens, brushes,
 * fonts and paths are opaque objects made by the Create methods through out parameters and
 * released by the matching Destroy methods through ref parameters. Drawing calls take these
 * objects, or a plain Color for one-off lines, paths and polygon fills. Point arrays are always
 * passed with an explicit count, and Flush and Clear act on the whole surface.
 */
using global::System;
using global::System.Drawing;

namespace Zenlelio.Micro.Graphics
{
	internal interface IPolylinePainter : IDisposable
	{
		void DestroyBrush(ref object brush);

		void DestroyFont(ref object font);

		void DestroyPath(ref object path);

		void DestroyPen(ref object pen);

		void CreateFont(string familyName, float emSize, GraphicsUnit unit, out object font);

		void CreatePath(out object path);

		void CreatePen(Color color, float width, out object pen);

		void CreateSolidBrush(Color color, out object brush);

		/// <summary>
		/// Polygons are added to a path object, which is then drawn or filled with DrawPath or
		/// FillPath.
		/// </summary>
		void AddPolygon(object path, Point[] points, int pointsCount);

		void DrawArc(object pen, int x, int y, int width, int height, float startAngle, float endAngle);

		void DrawEllipse(object pen, int x, int y, int width, int height);

		void DrawLine(Point p1, Point p2, object pen);

		void DrawPath(object path, object pen);

		void DrawPath(object path, Color color);

		void DrawPolygon(object pen, Point[] points, int pointsCount);

		void DrawPolyline(object pen, Point[] points, int pointsCount);

		void DrawRectangle(object pen, int x, int y, int width, int height);

		void DrawLines(Color color, Point[] points, int pointsCount);

		void DrawString(string s, object font, object brush, PointF p);

		void FillRectangle(object brush, int x, int y, int width, int height);

		void FillPolygon(Color color, Point[] points, int pointsCount);

		void FillPolygon(object brush, Point[] points, int pointsCount);

		void FillEllipse(object brush, int x, int y, int width, int height);

		void FillPath(object path, object brush);

		void FillPath(object path, Color color);

		void Clear(Color color);

		void Flush();
	}
}
