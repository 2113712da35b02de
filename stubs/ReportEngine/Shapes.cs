// Stand-in for the report engine host: shape kinds of the Shape item. A shape gives the segments of
// its outline for the Bounds it is drawn in, in the unit of those bounds.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Telerik.Reporting.Drawing.Shapes
{
	public interface IShapeSegment { }

	public class LineSegment : IShapeSegment
	{
		readonly PointF startPoint;
		readonly PointF endPoint;

		public LineSegment(PointF startPoint, PointF endPoint)
		{
			this.startPoint = startPoint;
			this.endPoint = endPoint;
		}

		public PointF StartPoint { get { return this.startPoint; } }
		public PointF EndPoint { get { return this.endPoint; } }
	}

	public class BezierSegment : IShapeSegment
	{
		readonly PointF[] points;

		public BezierSegment(PointF startPoint, PointF controlPoint1, PointF controlPoint2, PointF endPoint)
		{
			this.points = new PointF[] { startPoint, controlPoint1, controlPoint2, endPoint };
		}

		public PointF StartPoint { get { return this.points[0]; } }
		public PointF ControlPoint1 { get { return this.points[1]; } }
		public PointF ControlPoint2 { get { return this.points[2]; } }
		public PointF EndPoint { get { return this.points[3]; } }
	}

	public class Ellipse : IShapeSegment
	{
		readonly RectangleF rectangle;

		public Ellipse(RectangleF rectangle) { this.rectangle = rectangle; }

		public RectangleF Rectangle { get { return this.rectangle; } }
	}

	public abstract class ShapeBase : IEnumerable<IShapeSegment>
	{
		RectangleF bounds;

		public RectangleF Bounds { get { return this.bounds; } set { this.bounds = value; } }

		protected abstract IEnumerable<IShapeSegment> CreateSegments(RectangleF bounds);

		public IEnumerator<IShapeSegment> GetEnumerator() { return CreateSegments(this.bounds).GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public enum LineDirection { Horizontal, Vertical, Slant, Backslant }

	/// <summary>
	/// A line across the bounds: through the middle, or corner to corner (Slant rises to the right).
	/// </summary>
	public class LineShape : ShapeBase
	{
		LineDirection direction;

		public LineShape() { }

		public LineShape(LineDirection direction) { this.direction = direction; }

		public LineDirection Direction { get { return this.direction; } set { this.direction = value; } }

		protected override IEnumerable<IShapeSegment> CreateSegments(RectangleF b)
		{
			float midX = b.Left + b.Width / 2, midY = b.Top + b.Height / 2;
			switch (this.direction)
			{
				case LineDirection.Vertical:
					yield return new LineSegment(new PointF(midX, b.Top), new PointF(midX, b.Bottom));
					break;
				case LineDirection.Slant:
					yield return new LineSegment(new PointF(b.Left, b.Bottom), new PointF(b.Right, b.Top));
					break;
				case LineDirection.Backslant:
					yield return new LineSegment(new PointF(b.Left, b.Top), new PointF(b.Right, b.Bottom));
					break;
				default:
					yield return new LineSegment(new PointF(b.Left, midY), new PointF(b.Right, midY));
					break;
			}
		}
	}

	public class EllipseShape : ShapeBase
	{
		protected override IEnumerable<IShapeSegment> CreateSegments(RectangleF b)
		{
			yield return new Ellipse(b);
		}
	}

	/// <summary>
	/// A rectangle with rounded corners of the given radius, in the unit of the bounds; each
	/// corner is a quarter circle drawn as one Bezier curve.
	/// </summary>
	public class RoundRectShape : ShapeBase
	{
		float radius;

		public float Radius { get { return this.radius; } set { this.radius = value; } }

		protected override IEnumerable<IShapeSegment> CreateSegments(RectangleF b)
		{
			float r = System.Math.Min(this.radius, System.Math.Min(b.Width, b.Height) / 2);
			float k = r * 0.5523f;
			yield return new LineSegment(new PointF(b.Left + r, b.Top), new PointF(b.Right - r, b.Top));
			yield return new BezierSegment(new PointF(b.Right - r, b.Top), new PointF(b.Right - r + k, b.Top), new PointF(b.Right, b.Top + r - k), new PointF(b.Right, b.Top + r));
			yield return new LineSegment(new PointF(b.Right, b.Top + r), new PointF(b.Right, b.Bottom - r));
			yield return new BezierSegment(new PointF(b.Right, b.Bottom - r), new PointF(b.Right, b.Bottom - r + k), new PointF(b.Right - r + k, b.Bottom), new PointF(b.Right - r, b.Bottom));
			yield return new LineSegment(new PointF(b.Right - r, b.Bottom), new PointF(b.Left + r, b.Bottom));
			yield return new BezierSegment(new PointF(b.Left + r, b.Bottom), new PointF(b.Left + r - k, b.Bottom), new PointF(b.Left, b.Bottom - r + k), new PointF(b.Left, b.Bottom - r));
			yield return new LineSegment(new PointF(b.Left, b.Bottom - r), new PointF(b.Left, b.Top + r));
			yield return new BezierSegment(new PointF(b.Left, b.Top + r), new PointF(b.Left, b.Top + r - k), new PointF(b.Left + r - k, b.Top), new PointF(b.Left + r, b.Top));
		}
	}
}
