using System.Collections.Generic;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// A change to an item's place found by a calculation and applied after the layout is restored:
	/// without a state the item moves down by the offset; TopOfPage and TopOfPageOutOfFlow place it
	/// at the offset below the page top, MoveToTopOfNextPage at the top of the next page (see
	/// RenderingItemContainer's stacking).
	/// </summary>
	internal class Adjustment
	{
		RenderingItemBase item;
		float offset;
		Measurement.State state;

		internal Adjustment(RenderingItemBase item, float offset)
			: this(item, offset, Measurement.State.Unknown)
		{ }

		internal Adjustment(RenderingItemBase item, Measurement.State state)
			: this(item, 0, state)
		{ }

		internal Adjustment(RenderingItemBase item, float offset, Measurement.State state)
		{
			this.item = item;
			this.offset = offset;
			this.state = state;
		}

		internal void Apply()
		{
			if (Measurement.State.Unknown == state)
			{
				item.MoveDown(offset);
				item.Measurements.DeltaY += offset;
			}
			else
			{
				item.Measurements.VerticalState = state;
				item.Measurements.VerticalStateOffset = offset;
			}
		}
	}

	internal class Adjustments : List<Adjustment>
	{
		internal Adjustments()
		{ }

		internal Adjustments(Adjustment adjustment)
		{
			Add(adjustment);
		}

		internal void Add(RenderingItemBase item, float offset, Measurement.State state)
		{
			Add(new Adjustment(item, offset, state));
		}

		internal void Add(RenderingItemBase item, Measurement.State state)
		{
			Add(new Adjustment(item, state));
		}
	}
}
