using System.Collections;
using System.IO;

using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using Telerik.Reporting.Processing;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// PDF output: every physical page becomes a page of one document of the paper's size, which
	/// End sends as one stream (application/pdf) named after the report. The page range of the
	/// device info does not apply: the PDF holds all pages (see PdfReport).
	/// </summary>
	internal class CompositionPdf : CompositionBase
	{
		PdfDocument document;
		XGraphics pageGraphics;

		static CompositionPdf()
		{
			// The writer finds no fonts on this platform by itself; a resolver can be set only once.
			if (null == GlobalFontSettings.FontResolver)
				GlobalFontSettings.FontResolver = new PdfFontResolver();
		}

		internal CompositionPdf(Telerik.Reporting.Processing.Report report, Hashtable deviceInfo, CreateStream createStreamCallback)
			: base(report, deviceInfo, createStreamCallback)
		{
		}

		protected override CanvasBase CreateCanvas()
		{
			return new CanvasPdf(this);
		}

		protected override void BeginPhysicalPage()
		{
			pageGraphics = XGraphics.FromPdfPage(AddPage());
			((CanvasPdf)Canvas).PageGraphics = pageGraphics;
		}

		protected override void EndPhysicalPage(bool send)
		{
			((CanvasPdf)Canvas).PageGraphics = null;
			pageGraphics.Dispose();
			pageGraphics = null;
		}

		/// <summary>
		/// Sends the document; a report without pages gives one empty page.
		/// </summary>
		internal override void End()
		{
			if (null == document)
				AddPage();
			Stream stream = CreateStreamCallback(Report.Name ?? "Report", "pdf", null, "application/pdf");
			document.Save(stream, false);
			stream.Flush();
			document.Dispose();
			document = null;
		}

		PdfPage AddPage()
		{
			if (null == document)
				document = new PdfDocument();
			PdfPage page = document.AddPage();
			page.Width = XUnit.FromMillimeter(Context.PaperWidth);
			page.Height = XUnit.FromMillimeter(Context.PaperHeight);
			return page;
		}
	}
}
