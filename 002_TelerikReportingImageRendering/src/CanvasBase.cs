using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using Telerik.Reporting.Drawing;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// Drawing surface of an output. The ...OnPage members take layout rectangles (report
	/// coordinates, mm), map them with composition.RectangleToPhysicalPage and call the output's
	/// members with page rectangles in millimetres from the paper's top left corner. An output
	/// implements MeasureString (answers mm), DrawString, DrawImage, FillRectangle, DrawLine and
	/// SetClip in page millimetres, and DrawPath in its own page unit: Shape hands over paths already
	/// mapped to the page, in millimetres for images and in points for PDF; pen widths are in
	/// millimetres (see ShapeRenderer).
	/// </summary>
	internal abstract class CanvasBase
	{
		/// <summary>
		/// A text style: the font (size in points), colour, alignment and wrapping.
		/// </summary>
		internal class Font
		{
			string name;
			float size;
			FontStyle style;
			Color color;
			HorizontalAlign textAlign;
			VerticalAlign verticalAlign;
			bool wordWrap = true;

			internal string Name
			{
				get { return name; }
				set { name = value; }
			}

			internal float Size
			{
				get { return size; }
				set { size = value; }
			}

			internal FontStyle Style
			{
				get { return style; }
				set { style = value; }
			}

			internal Color Color
			{
				get { return color; }
				set { color = value; }
			}

			internal HorizontalAlign TextAlign
			{
				get { return textAlign; }
				set { textAlign = value; }
			}

			internal VerticalAlign VerticalAlign
			{
				get { return verticalAlign; }
				set { verticalAlign = value; }
			}

			internal bool WordWrap
			{
				get { return wordWrap; }
				set { wordWrap = value; }
			}
		}

		protected readonly CompositionBase composition;

		protected CanvasBase(CompositionBase composition)
		{
			this.composition = composition;
		}

		internal virtual Font CreateFont(Style style)
		{
			Font font = new Font();
			font.Name = style.Font.Name;
			font.Size = (float)style.Font.Size.ToMillimeters() * 72f / 25.4f;
			font.Style = (style.Font.Bold ? FontStyle.Bold : 0) | (style.Font.Italic ? FontStyle.Italic : 0) | (style.Font.Underline ? FontStyle.Underline : 0);
			font.Color = style.Color;
			font.TextAlign = style.TextAlign;
			font.VerticalAlign = style.VerticalAlign;
			return font;
		}

		/// <summary>
		/// Size of the text laid out in the area (mm), wrapped at its width when the font wraps.
		/// </summary>
		internal abstract SizeF MeasureString(string text, Font font, SizeF layoutArea);

		internal void DrawStringOnPage(string text, Font font, RectangleF layoutRectangle)
		{
			if (!string.IsNullOrEmpty(text))
			{
				DrawString(text, font, composition.RectangleToPhysicalPage(layoutRectangle));
			}
		}

		/// <summary>
		/// Places the image in the rectangle by the sizing mode: Stretch fills it, ScaleProportional
		/// fits it keeping the aspect and centres it, Center centres it at its own size, and Normal
		/// and AutoSize put it at its own size in the top left corner; it is clipped to the rectangle.
		/// </summary>
		internal void DrawImageOnPage(Image image, RectangleF layoutRectangle, ImageSizeMode sizing)
		{
			RectangleF target = composition.RectangleToPhysicalPage(layoutRectangle);
			SizeF size = new SizeF(image.Width * 25.4f / image.HorizontalResolution, image.Height * 25.4f / image.VerticalResolution);
			RectangleF destination;
			switch (sizing)
			{
				case ImageSizeMode.Stretch:
					destination = target;
					break;
				case ImageSizeMode.ScaleProportional:
					float scale = Math.Min(target.Width / size.Width, target.Height / size.Height);
					destination = Centered(target, new SizeF(size.Width * scale, size.Height * scale));
					break;
				case ImageSizeMode.Center:
					destination = Centered(target, size);
					break;
				default:
					destination = new RectangleF(target.Location, size);
					break;
			}
			DrawImage(image, destination, target);
		}

		internal void FillRectangleOnPage(Color color, RectangleF layoutRectangle)
		{
			FillRectangle(color, composition.RectangleToPhysicalPage(layoutRectangle));
		}

		/// <summary>
		/// A line between two layout points; width in mm.
		/// </summary>
		internal void DrawLineOnPage(Color color, float width, BorderType style, PointF from, PointF to)
		{
			RectangleF line = composition.RectangleToPhysicalPage(RectangleF.FromLTRB(from.X, from.Y, to.X, to.Y));
			DrawLine(color, width, style, line.Location, new PointF(line.Right, line.Bottom));
		}

		internal abstract void DrawPath(Pen pen, Brush brush, GraphicsPath path);

		/// <summary>
		/// Limits all drawing that follows to the page rectangle.
		/// </summary>
		internal abstract void SetClip(RectangleF pageRectangle);

		protected abstract void DrawString(string text, Font font, RectangleF pageRectangle);

		/// <summary>
		/// Draws the image into destination, clipped to clip.
		/// </summary>
		protected abstract void DrawImage(Image image, RectangleF destination, RectangleF clip);

		protected abstract void FillRectangle(Color color, RectangleF pageRectangle);

		protected abstract void DrawLine(Color color, float width, BorderType style, PointF from, PointF to);

		static RectangleF Centered(RectangleF target, SizeF size)
		{
			return new RectangleF(target.Left + (target.Width - size.Width) / 2, target.Top + (target.Height - size.Height) / 2, size.Width, size.Height);
		}
	}
}
