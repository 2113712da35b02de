using System;

namespace Telerik.Reporting.ImageRendering
{	
	/// <summary>
	/// Summary description for PageBreak.
	/// </summary>
	class PageBreak : DummyRenderingItem
	{
		/// <summary>
		/// A page break is finished once the page has moved wholly past it.
		/// </summary>
		internal override bool Done
		{
			get
			{
                if (!Measurements.Done)
                {
                    if (Measurement.Placement.Above == Measurements.VerticalPosition(this.composition))
                    {
                        this.Measurements.Done = true;
                    }
				}
                return Measurements.Done;
			}
		}
		
		public PageBreak(RenderingItemBase parent, CompositionBase composition)
            : base(parent, composition)
        { }

		/// <summary>
		/// A break overlapping this page that is not already at its top is moved to the page
		/// bottom, forcing everything after it onto the next page.
		/// </summary>
		protected override void CalculateItemMeasurement( CompositionBase.Orientation orientation)
		{
			if( CompositionBase.Orientation.Vertical == orientation &&
				Measurements.Top < composition.CurrentBottom &&
				Measurements.Bottom > composition.CurrentTop)
			{
				/// Though nothing will be rendered here,
				/// a page break was encountered,
				/// pages, containing this item always on top,
				/// should be rendered
				Measurements.HasForcedPageBreak = true;

				if (Math.Abs(composition.CurrentTop - Measurements.Top) > .01f)
				{
					float distanceToMove = composition.CurrentBottom - Measurements.Top;   // top should be on the page bottom

					this.MoveDown(distanceToMove);
					Measurements.DeltaY += distanceToMove;
				}
			}

			base.CalculateItemMeasurement(orientation);
		}
		
		internal override void RenderToPage(Measurement parentClipBorder)
		{
        }
	}
}
