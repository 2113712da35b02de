using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

using PdfSharp.Drawing;
using Telerik.Reporting.Drawing;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// PDF canvas: takes page millimetres and draws in points. Text is measured by a GDI+ canvas,
	/// so the layout is the one of the image output, and is drawn in the lines that GDI+ breaks it
	/// into, at the line spacing that GDI+ measures.
	/// </summary>
	internal class CanvasPdf : CanvasBase
	{
		CanvasGdi measureCanvas;
		XGraphics pageGraphics;
		XGraphicsState clipState;

		internal CanvasPdf(CompositionBase composition)
			: base(composition)
		{
			measureCanvas = new CanvasGdi(composition);
		}

		/// <summary>
		/// The graphics of the open page, or null between pages.
		/// </summary>
		internal XGraphics PageGraphics
		{
			get { return pageGraphics; }
			set
			{
				pageGraphics = value;
				clipState = null;
			}
		}

		internal override SizeF MeasureString(string text, Font font, SizeF layoutArea)
		{
			return measureCanvas.MeasureString(text, font, layoutArea);
		}

		/// <summary>
		/// Like GDI+ here, the lines that fit into the box are drawn, at least the first, and the
		/// text is clipped at the sides only, so a line taller than its box shows whole.
		/// </summary>
		protected override void DrawString(string text, Font font, RectangleF pageRectangle)
		{
			List<string> lines = SplitLines(text, font, pageRectangle.Width);
			// The style flags have the same values in both enumerations.
			XFont pdfFont = new XFont(font.Name, font.Size, (XFontStyleEx)font.Style);
			// Lines are spaced as GDI+ measures one line, the glyphs centred in that space.
			double lineHeight = composition.UnitConverter.MillimetersToPoints(measureCanvas.MeasureString("X", font, new SizeF(100000f, 100000f)).Height);
			XRect box = ToPoints(pageRectangle);
			int count = Math.Min(lines.Count, Math.Max(1, (int)((box.Height + 0.01) / lineHeight)));
			double y = box.Y + (lineHeight - pdfFont.GetHeight()) / 2;
			if (VerticalAlign.Middle == font.VerticalAlign)
				y += (box.Height - count * lineHeight) / 2;
			else if (VerticalAlign.Bottom == font.VerticalAlign)
				y += box.Height - count * lineHeight;

			XBrush brush = new XSolidBrush(ToColor(font.Color));
			XGraphicsState state = pageGraphics.Save();
			double top = Math.Min(box.Top, y);
			pageGraphics.IntersectClip(new XRect(box.X, top, box.Width, Math.Max(box.Bottom, y + count * lineHeight) - top));
			for (int i = 0; i < count; i++, y += lineHeight)
			{
				double x = box.X;
				if (HorizontalAlign.Center == font.TextAlign || HorizontalAlign.Right == font.TextAlign)
				{
					double free = box.Width - pageGraphics.MeasureString(lines[i], pdfFont).Width;
					x += HorizontalAlign.Center == font.TextAlign ? free / 2 : free;
				}
				if (0 < lines[i].Length)
					pageGraphics.DrawString(lines[i], pdfFont, brush, x, y, XStringFormats.TopLeft);
			}
			pageGraphics.Restore(state);
		}

		/// <summary>
		/// Cuts the text where GDI+ ends its lines: each line is what GDI+ fits into one line of
		/// the width; a line break starting the rest is an empty line. Without word wrap only line
		/// breaks end lines.
		/// </summary>
		List<string> SplitLines(string text, Font font, float width)
		{
			Graphics lineGraphics = measureCanvas.MeasureGraphics;
			System.Drawing.Font gdiFont = measureCanvas.GetFont(font);
			SizeF lineArea = new SizeF(font.WordWrap ? width : 100000f, gdiFont.GetHeight(lineGraphics));
			List<string> lines = new List<string>();
			int start = 0;
			while (start < text.Length)
			{
				int length;
				if ('\n' == text[start] || '\r' == text[start])
				{
					lines.Add("");
					length = string.CompareOrdinal(text, start, "\r\n", 0, 2) == 0 ? 2 : 1;
				}
				else
				{
					int lineCount;
					lineGraphics.MeasureString(text.Substring(start), gdiFont, lineArea, StringFormat.GenericDefault, out length, out lineCount);
					length = Math.Max(1, length);
					lines.Add(text.Substring(start, length).TrimEnd());
				}
				start += length;
			}
			return lines;
		}

		protected override void DrawImage(Image image, RectangleF destination, RectangleF clip)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Png);
				stream.Position = 0;
				using (XImage pdfImage = XImage.FromStream(stream))
				{
					XGraphicsState state = pageGraphics.Save();
					pageGraphics.IntersectClip(ToPoints(clip));
					pageGraphics.DrawImage(pdfImage, ToPoints(destination));
					pageGraphics.Restore(state);
				}
			}
		}

		protected override void FillRectangle(Color color, RectangleF pageRectangle)
		{
			if (0 < color.A)
				pageGraphics.DrawRectangle(new XSolidBrush(ToColor(color)), ToPoints(pageRectangle));
		}

		protected override void DrawLine(Color color, float width, BorderType style, PointF from, PointF to)
		{
			XPen pen = CreatePen(color, width, BorderType.Dashed == style ? DashStyle.Dash : BorderType.Dotted == style ? DashStyle.Dot : DashStyle.Solid);
			pageGraphics.DrawLine(pen, ToPoints(from), ToPoints(to));
		}

		/// <summary>
		/// The path comes in points (see Shape); the pen width in millimetres.
		/// </summary>
		internal override void DrawPath(Pen pen, Brush brush, GraphicsPath path)
		{
			XGraphicsPath pdfPath = new XGraphicsPath();
			PointF[] points = path.PathPoints;
			byte[] types = path.PathTypes;
			for (int i = 0; i < points.Length; i++)
			{
				PathPointType type = (PathPointType)types[i] & PathPointType.PathTypeMask;
				if (PathPointType.Start == type)
				{
					pdfPath.StartFigure();
				}
				else if (PathPointType.Bezier == type)
				{
					pdfPath.AddBezier(ToXPoint(points[i - 1]), ToXPoint(points[i]), ToXPoint(points[i + 1]), ToXPoint(points[i + 2]));
					i += 2;
				}
				else
				{
					pdfPath.AddLine(ToXPoint(points[i - 1]), ToXPoint(points[i]));
				}
				if (0 != (types[i] & (byte)PathPointType.CloseSubpath))
					pdfPath.CloseFigure();
			}

			SolidBrush solid = brush as SolidBrush;
			XPen pdfPen = CreatePen(pen.Color, pen.Width, pen.DashStyle);
			if (null != solid && 0 < solid.Color.A)
				pageGraphics.DrawPath(pdfPen, new XSolidBrush(ToColor(solid.Color)), pdfPath);
			else
				pageGraphics.DrawPath(pdfPen, pdfPath);
		}

		/// <summary>
		/// The clip of the page area is kept in a saved state, so that the next one replaces it.
		/// </summary>
		internal override void SetClip(RectangleF pageRectangle)
		{
			if (null != clipState)
				pageGraphics.Restore(clipState);
			clipState = pageGraphics.Save();
			pageGraphics.IntersectClip(ToPoints(pageRectangle));
		}

		XPen CreatePen(Color color, float width, DashStyle dashStyle)
		{
			XPen pen = new XPen(ToColor(color), composition.UnitConverter.MillimetersToPoints(width));
			pen.DashStyle = DashStyle.Dash == dashStyle ? XDashStyle.Dash : DashStyle.Dot == dashStyle ? XDashStyle.Dot : XDashStyle.Solid;
			return pen;
		}

		XRect ToPoints(RectangleF rectangle)
		{
			RectangleF points = composition.UnitConverter.MillimetersToPoints(rectangle);
			return new XRect(points.X, points.Y, points.Width, points.Height);
		}

		XPoint ToPoints(PointF point)
		{
			return new XPoint(composition.UnitConverter.MillimetersToPoints(point.X), composition.UnitConverter.MillimetersToPoints(point.Y));
		}

		static XPoint ToXPoint(PointF point)
		{
			return new XPoint(point.X, point.Y);
		}

		static XColor ToColor(Color color)
		{
			return XColor.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}
