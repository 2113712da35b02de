/*
 * A container for a subreport that, on construction, shifts only its first child right and down by
 * the container's left and top padding.
 */
using Telerik.Reporting.Processing;
using Telerik.Reporting.Drawing;


namespace Telerik.Reporting.ImageRendering
{
	internal class SubReport : ContainerItem
	{
		public SubReport(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition) : base(source, parent, composition)
		{
			if (Items.Count > 0)
			{
				RenderingItemBase firstItem = items[0];
				firstItem.MoveRight(Measurements.PadLeft);
				firstItem.MoveDown(Measurements.PadTop);
			}
		}
	}
}
