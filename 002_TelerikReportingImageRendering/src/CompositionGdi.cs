using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Telerik.Reporting.Processing;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// Image output: each physical page is drawn on a bitmap at the asked resolution and sent as
	/// one stream in the asked format. Metafile formats (EMF, EMFPLUS) cannot be written by the
	/// GDI+ of this platform and are refused.
	/// </summary>
	internal class CompositionGdi : CompositionBase
	{
		ImageFormat imageFormat;
		string extension;
		string mimeType;
		Bitmap page;
		Graphics pageGraphics;

		internal CompositionGdi(Telerik.Reporting.Processing.Report report, Hashtable deviceInfo, CreateStream createStreamCallback)
			: base(report, deviceInfo, createStreamCallback)
		{
			FormatEncoding format;
			if (!Enum.TryParse(Context.OutputFormat, out format) || !Enum.IsDefined(typeof(FormatEncoding), format) || FormatEncoding.PDF == format)
			{
				throw new ArgumentException("Unknown image format: " + Context.OutputFormat);
			}
			switch (format)
			{
				case FormatEncoding.BMP:
					SetFormat(ImageFormat.Bmp, "bmp", "image/bmp");
					break;
				case FormatEncoding.GIF:
					SetFormat(ImageFormat.Gif, "gif", "image/gif");
					break;
				case FormatEncoding.JPEG:
					SetFormat(ImageFormat.Jpeg, "jpg", "image/jpeg");
					break;
				case FormatEncoding.PNG:
					SetFormat(ImageFormat.Png, "png", "image/png");
					break;
				case FormatEncoding.TIFF:
					SetFormat(ImageFormat.Tiff, "tif", "image/tiff");
					break;
				default:
					throw new NotSupportedException(format + " output needs a metafile encoder, which GDI+ lacks on this platform.");
			}
		}

		void SetFormat(ImageFormat imageFormat, string extension, string mimeType)
		{
			this.imageFormat = imageFormat;
			this.extension = extension;
			this.mimeType = mimeType;
		}

		protected override CanvasBase CreateCanvas()
		{
			return new CanvasGdi(this);
		}

		protected override void BeginPhysicalPage()
		{
			int width = (int)Math.Round(Context.PaperWidth * Context.DpiX / 25.4f);
			int height = (int)Math.Round(Context.PaperHeight * Context.DpiY / 25.4f);
			page = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			page.SetResolution(Context.DpiX, Context.DpiY);
			pageGraphics = Graphics.FromImage(page);
			pageGraphics.Clear(Color.White);
			((CanvasGdi)Canvas).PageGraphics = pageGraphics;
		}

		/// <summary>
		/// Streams are named after the report and the page number, e.g. Report_3.
		/// </summary>
		protected override void EndPhysicalPage(bool send)
		{
			((CanvasGdi)Canvas).PageGraphics = null;
			pageGraphics.Dispose();
			if (send)
			{
				Stream stream = CreateStreamCallback((Report.Name ?? "Report") + "_" + PageNumber, extension, null, mimeType);
				page.Save(stream, imageFormat);
				stream.Flush();
			}
			page.Dispose();
			page = null;
		}
	}
}
