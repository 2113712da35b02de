using Telerik.Reporting.Processing;
using Telerik.Reporting.Drawing;


namespace Telerik.Reporting.ImageRendering
{
	internal class SubReport : ContainerItem
	{
		public SubReport(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition) : base(source, parent, composition)
		{
			// Offsets the first child by the container's left and top padding once, at creation.
			if (Items.Count > 0)
			{
				RenderingItemBase renderingItemBase = items[0];
				renderingItemBase.MoveRight(Measurements.PadLeft);
				renderingItemBase.MoveDown(Measurements.PadTop);
			}
		}
	}
}
