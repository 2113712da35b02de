/*
 * Turns a shape's line, Bézier and ellipse segments into one GraphicsPath and has the canvas
 * stroke it with a pen and fill it with a brush built from the style. The static Render creates
 * and disposes that pen and brush around a single draw, so an instance holds them only for that
 * call.
 */
using System.Drawing;
using Telerik.Reporting.Drawing;
using Telerik.Reporting.Drawing.Shapes;
using Telerik.Reporting.ImageRendering.Pdf.IO;
using Telerik.Reporting.ImageRendering.Pdf;
using System.Drawing.Drawing2D;


namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// Renders Report.ShapeBase objects using the given canvas.
	/// </summary>
	internal class ShapeRenderer
	{
		/// <summary>
		/// Pen and brush belong to the caller and are not disposed here.
		/// </summary>
		Pen pen;
		Brush brush;

		public static void Render(CompositionBase composition, ShapeBase shape, Style style)
		{
			// Line shapes use a centred pen; other shapes use an inset pen so the stroke stays
			// inside their bounds.
			using (System.Drawing.Pen pen = ShapeRenderer.CreatePen(composition, style, !(shape is LineShape)))
			using (System.Drawing.Brush brush = ShapeRenderer.CreateBrush(style))
			{
				ShapeRenderer renderer = new ShapeRenderer(pen, brush);
				renderer.Draw(composition.Canvas, shape);
			}
		}

		public ShapeRenderer(Pen pen, Brush brush)
		{
			this.pen = pen;
			this.brush = brush;
		}

		public void Draw(CanvasBase canvas, ShapeBase shape, Rectangle bounds)
		{
			// Temporarily swaps in the given bounds for this draw and puts the old ones back
			// afterwards.
			RectangleF oldBounds = shape.Bounds;
			shape.Bounds = bounds;
			Draw(canvas, shape);
			shape.Bounds = oldBounds;
		}

		public void Draw(CanvasBase canvas, ShapeBase shape)
		{
			using (GraphicsPath path = CreateGraphicsPath(shape))
			{
				canvas.DrawPath(this.pen, this.brush, path);
			}
		}

		static Pen CreatePen(CompositionBase composition, Style style, bool useInsetPen)
		{
			// Line width is converted to millimetres to match the page units.
			Pen pen = new Pen(style.Color, composition.UnitConverter.ToMillimeters(style.LineWidth));
			// Any line style other than Dashed or Dotted is drawn solid.
			switch (style.LineStyle)
			{
				case LineStyle.Dashed:
					pen.DashStyle = DashStyle.Dash;
					break;
				case LineStyle.Dotted:
					pen.DashStyle = DashStyle.Dot;
					break;
				default:
					pen.DashStyle = DashStyle.Solid;
					break;
			}
			
			if (useInsetPen)
			{
				pen.Alignment = PenAlignment.Inset;
			}
			
			return pen;
		}

		static Brush CreateBrush(Style style)
		{
			// The background colour fills the closed areas of the path.
			return new SolidBrush(style.BackgroundColor);
		}

		/// <summary>
		/// Segments are appended in enumeration order; kinds other than the three handled ones add
		/// nothing. Draw disposes the returned path.
		/// </summary>
		GraphicsPath CreateGraphicsPath(ShapeBase shape)
		{
			GraphicsPath resultPath = new GraphicsPath();
			foreach (IShapeSegment segment in shape)
			{
				if (segment is LineSegment)
				{
					AddLine(resultPath, (LineSegment)segment);
				}
				else if (segment is BezierSegment)
				{
					AddBezier(resultPath, (BezierSegment)segment);
				}
				else if (segment is Telerik.Reporting.Drawing.Shapes.Ellipse)
				{
					AddEllipse(resultPath, (Telerik.Reporting.Drawing.Shapes.Ellipse)segment);
				}
			}

			return resultPath;
		}
		

		void AddLine(GraphicsPath path, LineSegment segment)
		{
			path.AddLine(segment.StartPoint, segment.EndPoint);
		}

		void AddBezier(GraphicsPath path, BezierSegment segment)
		{
            path.AddBezier(segment.StartPoint, segment.ControlPoint1, segment.ControlPoint2, segment.EndPoint);
		}
		
		void AddEllipse(GraphicsPath path, Telerik.Reporting.Drawing.Shapes.Ellipse segment)
		{
			path.AddEllipse(segment.Rectangle);
		}
		
	}
}
