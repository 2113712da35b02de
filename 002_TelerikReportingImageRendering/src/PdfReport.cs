/*
 * PDF rendering extension built on ImageRendererBase with a CompositionPdf. Like ImageReport, it
 * runs a layout-only pass, resets the composition, builds a new item tree and then draws.
 */
using System.Collections;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using Telerik.Reporting.Processing;
using Telerik.Reporting.ImageRendering;
using Telerik.Reporting.Interfaces.Attributes;
using Telerik.Reporting.Drawing;

namespace Telerik.Reporting.ImageRendering
{
    [ExtensionLocalizedDescriptionAttribute("Description")]
    [ExtensionNameAttribute("PDF")]
    public class PdfReport : ImageRendererBase
    {
        protected override bool RenderReport(Processing.Report report, Hashtable deviceInfo,
            CreateStream createStreamCallback, EvaluateHeaderFooterExpressions evalHeaderFooterCallback)
        {
            CompositionPdf composition = new CompositionPdf(report, deviceInfo, createStreamCallback);

			bool preprocessPages = true;
			if(preprocessPages)
			{
				// Layout pass without streamed graphics; the drawing pass needs a new tree because
				// this one ends marked done.
				composition.GraphicsStreamed = false;
				ProcessPages(composition, RenderingItemFactory.CreateItem(report, null, composition), createStreamCallback, evalHeaderFooterCallback, 0, 0, false);
				composition.Reset();
				composition.GraphicsStreamed = true;
			}

            // startPage 0 turns off the page-range check, so every page is laid out and drawn.
            ProcessPages( composition, RenderingItemFactory.CreateItem(report, null, composition),
                createStreamCallback, evalHeaderFooterCallback, 0, 0, true);
			
            composition.End();

            return true;
        }
    }
}
