/*
 * Draws a shape item: its border is drawn as the background. The shape's bounds are then set to
 * the client rectangle in physical page coordinates, converted from millimetres to points for PDF
 * output. It is drawn through ShapeRenderer with the item's style.
 */
using Telerik.Reporting.Drawing;
using Telerik.Reporting.Processing;

namespace Telerik.Reporting.ImageRendering
{
    internal class Shape : RenderingItem
    {
		public Shape(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
			: base(source, parent, composition) { }

		protected override void RenderBackground(Measurement parentClipBorder)
		{
			this.DrawBorder(parentClipBorder);
		}

		protected override void Render(Measurement parentClipBorder)
		{
			base.Render(parentClipBorder);
			System.Drawing.RectangleF bounds = this.Measurements.ClientRectangle;
			bounds = composition.RectangleToPhysicalPage(bounds);
			if (composition is CompositionPdf)
				bounds = composition.UnitConverter.MillimetersToPoints(bounds);
			((Telerik.Reporting.Processing.Shape)source).ShapeType.Bounds = bounds;
			ShapeRenderer.Render(composition, ((Telerik.Reporting.Processing.Shape)source).ShapeType, source.Style);
		}
    }
}
