using System;
using System.Collections;
using System.Collections.Generic;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// An item with children. Each calculation saves the state first; when the item's own
	/// measurement answers adjustments, the state has been restored and the adjustments applied,
	/// and the children are calculated again. Children of a report or group are stacked: each one
	/// moves by as much as the one above it changed. Children of other containers are placed
	/// freely: one moves by the change of the items straight above it.
	/// </summary>
	internal abstract class RenderingItemContainer : RenderingItemBase, IEnumerable<RenderingItemBase>
	{
		const float Tolerance = .01f;
		// Limits the calculate-adjust-recalculate rounds of one item.
		const int MaxRounds = 8;

		protected RenderingItemCollection items;
		// Children's tops and bottoms relative to this item when its calculation began.
		float[] startTops;
		float[] startBottoms;

		protected RenderingItemContainer(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
			: base(source, parent, composition)
		{
			items = RenderingItemCollection.Create(source, this, composition);
		}

		internal RenderingItemCollection Items
		{
			get { return items; }
		}

		bool Stacked
		{
			get { return null == source || this is Report; }
		}

		public IEnumerator<RenderingItemBase> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// A group (the container without a source) is built with its children placed from its
		/// top; here they get report coordinates. Its first and last detail are noted too.
		/// </summary>
		internal override void Initialize()
		{
			base.Initialize();
			Group group = this as Group;
			if (null != group)
			{
				foreach (RenderingItemBase item in items)
				{
					item.MoveDown(Measurements.Top);
					if (item != group.Header && item != group.Footer && !(item is PageBreak))
					{
						if (null == group.FirstDetail)
							group.FirstDetail = item;
						group.LastDetail = item;
					}
				}
			}
		}

		internal override void MoveDown(float distance)
		{
			base.MoveDown(distance);
			foreach (RenderingItemBase item in items)
				item.MoveDown(distance);
		}

		internal override void MoveRight(float distance)
		{
			base.MoveRight(distance);
			foreach (RenderingItemBase item in items)
				item.MoveRight(distance);
		}

		internal override ItemState SaveState()
		{
			ItemState state = new ContainerItemState();
			state.Save(this);
			return state;
		}

		/// <summary>
		/// A first child left out of flow on the previous page (a repeated group header) goes back
		/// above the child after it.
		/// </summary>
		internal override void NewVerticalPage()
		{
			base.NewVerticalPage();
			foreach (RenderingItemBase item in items)
				item.NewVerticalPage();
			if (items.Count > 1 && IsOutOfFlow(items[0]) && !IsOutOfFlow(items[1]))
			{
				items[0].Measurements.VerticalState = Measurement.State.Normal;
				items[0].Measurements.VerticalStateOffset = 0;
				items[0].MoveDownTo(items[1].Measurements.Top - items[0].Measurements.Height);
			}
		}

		internal override void NewHorizontalPage()
		{
			base.NewHorizontalPage();
			foreach (RenderingItemBase item in items)
				item.NewHorizontalPage();
		}

		internal override void RestartContent()
		{
			base.RestartContent();
			foreach (RenderingItemBase item in items)
				item.RestartContent();
		}

		internal override void CalculatePage(CompositionBase.Orientation orientation, out float childMaximumDistance, out float distanceToPrevious)
		{
			ItemState savedState = SaveState();
			startTops = new float[items.Count];
			startBottoms = new float[items.Count];
			for (int i = 0; i < items.Count; i++)
			{
				startTops[i] = items[i].Measurements.Top - Measurements.Top;
				startBottoms[i] = items[i].Measurements.Bottom - Measurements.Top;
			}

			Adjustments adjustments = null;
			childMaximumDistance = 0;
			for (int round = 0; round < MaxRounds; round++)
			{
				childMaximumDistance = 0;
				if (null == source || source.Visible)
				{
					if (CompositionBase.Orientation.Horizontal == orientation)
						CalculateItems(orientation);
					else if (Stacked)
						CalculateStackedItems();
					else
						CalculateFreeItems();
					childMaximumDistance = ChildrenExtent(orientation);
				}
				adjustments = CalculateItemMeasurement(orientation, childMaximumDistance, savedState, adjustments);
				if (null == adjustments)
					break;
			}
			distanceToPrevious = DistanceToParent(orientation);
		}

		/// <summary>
		/// Called after the children are calculated; answers null when done, or the adjustments
		/// (from RestoreAndAdjust) to calculate the children again with. By default the width
		/// grows to hold the children.
		/// </summary>
		protected virtual Adjustments CalculateItemMeasurement(CompositionBase.Orientation orientation, float childrenMaximumDistance, ItemState savedState, Adjustments adjustments)
		{
			if (CompositionBase.Orientation.Horizontal == orientation)
			{
				Measurements.AdjustWidthTo(Math.Max(Measurements.Width, childrenMaximumDistance));
			}
			return null;
		}

		/// <summary>
		/// Puts the saved layout back and applies the adjustments; the answer asks the caller to
		/// calculate again.
		/// </summary>
		protected Adjustments RestoreAndAdjust(ItemState savedState, Adjustments adjustments, CompositionBase.Orientation orientation)
		{
			savedState.Restore(this);
			foreach (Adjustment adjustment in adjustments)
				adjustment.Apply();
			return adjustments;
		}

		protected override void RenderItems()
		{
			foreach (RenderingItemBase item in items)
				item.RenderToPage(Measurements);
		}

		void CalculateItems(CompositionBase.Orientation orientation)
		{
			float extent, distance;
			foreach (RenderingItemBase item in items)
			{
				if (!item.Done)
					item.CalculatePage(orientation, out extent, out distance);
			}
		}

		/// <summary>
		/// Each child in flow moves by the change of the one before it, or to its placement for
		/// this page (under repeated headers, at the top of the next page) but never above the one
		/// before it; out-of-flow children (repeated headers and footers) keep their place on the
		/// page and do not move the others.
		/// </summary>
		void CalculateStackedItems()
		{
			float extent, distance;
			float shift = 0;
			float previousBottom = float.MinValue;
			for (int i = 0; i < items.Count; i++)
			{
				RenderingItemBase item = items[i];
				Measurement m = item.Measurements;
				if (IsOutOfFlow(item))
				{
					if (Measurement.State.TopOfPageOutOfFlow == m.VerticalState)
						item.MoveDownTo(composition.CurrentTop + m.VerticalStateOffset);
				}
				else if (Measurement.State.TopOfPage == m.VerticalState)
				{
					item.MoveDownTo(Math.Max(composition.CurrentTop + m.VerticalStateOffset, previousBottom));
				}
				else if (Measurement.State.MoveToTopOfNextPage == m.VerticalState)
				{
					item.MoveDownTo(Math.Max(composition.CurrentBottom, previousBottom));
				}
				else
				{
					item.MoveDownTo(Measurements.Top + startTops[i] + shift);
				}

				if (!item.Done)
					item.CalculatePage(CompositionBase.Orientation.Vertical, out extent, out distance);

				if (!IsOutOfFlow(item))
				{
					shift = m.Bottom - (Measurements.Top + startBottoms[i]);
					previousBottom = m.Bottom;
				}
			}
		}

		/// <summary>
		/// A child moves by the largest change among the children straight above it (those ending
		/// above its top with no other child between).
		/// </summary>
		void CalculateFreeItems()
		{
			float extent, distance;
			int count = items.Count;
			int[] order = new int[count];
			for (int i = 0; i < count; i++)
				order[i] = i;
			Array.Sort(order, (a, b) => a == b ? 0 : startTops[a] != startTops[b] ? startTops[a].CompareTo(startTops[b]) : a.CompareTo(b));

			float[] change = new float[count];
			for (int n = 0; n < count; n++)
			{
				int i = order[n];
				float shift = 0;
				bool found = false;
				for (int k = 0; k < n; k++)
				{
					int above = order[k];
					if (startBottoms[above] > startTops[i] + Tolerance || IsBetween(order, n, above, i))
						continue;
					shift = found ? Math.Max(shift, change[above]) : change[above];
					found = true;
				}

				RenderingItemBase item = items[i];
				item.MoveDownTo(Measurements.Top + startTops[i] + shift);
				if (!item.Done)
					item.CalculatePage(CompositionBase.Orientation.Vertical, out extent, out distance);
				change[i] = item.Measurements.Bottom - (Measurements.Top + startBottoms[i]);
			}
		}

		bool IsBetween(int[] order, int count, int above, int below)
		{
			for (int k = 0; k < count; k++)
			{
				int other = order[k];
				if (other != above && startBottoms[above] <= startTops[other] + Tolerance && startBottoms[other] <= startTops[below] + Tolerance)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Distance from this item's top (left) to the farthest child bottom (right).
		/// </summary>
		float ChildrenExtent(CompositionBase.Orientation orientation)
		{
			float extent = 0;
			foreach (RenderingItemBase item in items)
			{
				if (CompositionBase.Orientation.Vertical == orientation)
					extent = Math.Max(extent, item.Measurements.Bottom - Measurements.Top);
				else
					extent = Math.Max(extent, item.Measurements.Right - Measurements.Left);
			}
			return extent;
		}

		protected float StartExtent()
		{
			float extent = 0;
			if (null != startBottoms)
			{
				foreach (float bottom in startBottoms)
					extent = Math.Max(extent, bottom);
			}
			return extent;
		}

		static bool IsOutOfFlow(RenderingItemBase item)
		{
			Measurement.State state = item.Measurements.VerticalState;
			return Measurement.State.OutOfFlow == state || Measurement.State.TopOfPageOutOfFlow == state;
		}
	}

	/// <summary>
	/// A container placed in its parent (section, panel, subreport): it grows or shrinks by as
	/// much as its children's extent changed, and always holds them. One that would run past the
	/// page bottom but fits on a page is laid out again at the top of the next page.
	/// </summary>
	internal abstract class ContainerItem : RenderingItemContainer
	{
		protected ContainerItem(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
			: base(source, parent, composition)
		{ }

		protected override Adjustments CalculateItemMeasurement(CompositionBase.Orientation orientation, float childrenMaximumDistance, ItemState savedState, Adjustments adjustments)
		{
			if (!source.Visible)
			{
				AdjustHiddenItem(orientation);
			}
			else if (CompositionBase.Orientation.Vertical == orientation)
			{
				float change = 0 < Items.Count ? childrenMaximumDistance - StartExtent() : 0;
				Measurements.AdjustHeightTo(Math.Max(Measurements.Height + change, childrenMaximumDistance));
				float distance = KeepTogetherDistance(orientation);
				if (0 < distance)
				{
					return RestoreAndAdjust(savedState, new Adjustments(new Adjustment(this, distance)), orientation);
				}
			}
			else
			{
				base.CalculateItemMeasurement(orientation, childrenMaximumDistance, savedState, adjustments);
			}
			return null;
		}
	}

	/// <summary>
	/// A band of the report.
	/// </summary>
	internal class RenderingSection : ContainerItem
	{
		internal RenderingSection(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
			: base(source, parent, composition)
		{ }
	}

	/// <summary>
	/// A band of the report body, which may start or end with a page break.
	/// </summary>
	internal class ReportSection : RenderingSection
	{
		internal ReportSection(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
			: base(source, parent, composition)
		{ }

		Telerik.Reporting.PageBreak PageBreak
		{
			get { return ((Telerik.Reporting.Processing.ReportSection)source).PageBreak; }
		}

		internal override bool ShouldPageBreakAtStart
		{
			get { return Telerik.Reporting.PageBreak.Before == PageBreak || Telerik.Reporting.PageBreak.BeforeAndAfter == PageBreak; }
		}

		internal override bool ShouldPageBreakAtEnd
		{
			get { return Telerik.Reporting.PageBreak.After == PageBreak || Telerik.Reporting.PageBreak.BeforeAndAfter == PageBreak; }
		}
	}
}
