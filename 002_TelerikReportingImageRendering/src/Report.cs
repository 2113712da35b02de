/*
 * Lays out and renders a report as the root rendering container, or as a nested one when it has a
 * parent. The constructor builds rendering items for the page header and footer. During vertical
 * measurement of a top-level report with no prior adjustments, it finds group headers and footers
 * marked to repeat on every page. It then computes adjustments that push content below repeated
 * headers, reserve room for repeated footers, or move groups to the next page. It hands those
 * adjustments back through RestoreAndAdjust. At render time it brackets each page with the source
 * report's begin/end page calls and draws the page header and footer according to first, last and
 * single-page rules.
 */
using System;
using System.Collections.Generic;
using Telerik.Reporting.Processing;
using Telerik.Reporting.Drawing;

namespace Telerik.Reporting.ImageRendering
{
	internal class Report : RenderingItemContainer
	{
		private PageSection pageHeader;
		private PageSection pageFooter;
		/// <summary>
		/// Called in ProcessPageInfo with page number, page count and the source report before the
		/// page sections are drawn; when null that step is skipped.
		/// </summary>
		private EvaluateHeaderFooterExpressions evalHeaderFooterCallback;

        internal PageSection PageHeader
        {
            get { return this.pageHeader; }
        }

        internal PageSection PageFooter
        {
            get { return this.pageFooter; }
        }

        internal EvaluateHeaderFooterExpressions EvalHeaderFooterCallback
		{
			set { this.evalHeaderFooterCallback = value; }
		}

		/// <summary>
		/// A Report with a parent is nested, so it skips page headers and footers and the
		/// repeating-group pass.
		/// </summary>
		private bool IsSubReport
		{
			get { return (null != this.parent); }
		}

		internal Report(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
			: base(source, parent, composition)
		{
			// Starting at the origin with float.MaxValue size means the report never limits its
			// children; CalculateItemMeasurement later shrinks it to the children's extent.
			this.Measurements.Left = 0.0f;
			this.Measurements.Top = 0.0f;
			this.Measurements.Width = float.MaxValue;
			this.Measurements.Height = float.MaxValue;

			// The source must be a Processing.Report for these casts; either section may come back
			// null, which AddPageHeaderFooter checks before drawing.
			this.pageHeader = (PageSection)RenderingItemFactory.CreateItem(((Telerik.Reporting.Processing.Report)source).PageHeader, this, composition);
			this.pageFooter = (PageSection)RenderingItemFactory.CreateItem(((Telerik.Reporting.Processing.Report)source).PageFooter, this, composition);
		}

		internal override bool Done
		{
			get
			{
				// An empty report counts as done; otherwise every child must be done.
				for (int i = 0; i < items.Count; i++)
				{
					if (!items[i].Done)
					{
						return false;
					}
				}
				return true;
			}
		}

		internal override bool ShouldPageBreakAtStart
		{
			get { return false; }
		}

		internal override bool ShouldPageBreakAtEnd
		{
			get { return false; }
		}

		/// <summary>
		/// Returns null when no layout change is needed, or the result of RestoreAndAdjust when
		/// repeated group sections forced items to move.
		/// </summary>
		protected override Adjustments CalculateItemMeasurement(CompositionBase.Orientation orientation, float childrenMaximumDistance, ItemState savedState, Adjustments adjustments)
		{
			if (this.IsSubReport)
			{
				// A hidden nested report collapses through AdjustHiddenItem; a visible one only
				// fits itself to its children along the current orientation.
				if (!this.source.Visible)
				{
					this.AdjustHiddenItem(orientation);
					return null;
				}

				if (CompositionBase.Orientation.Vertical == orientation)
				{
					this.Measurements.AdjustHeightTo(childrenMaximumDistance);
				}
				else
				{
					this.Measurements.AdjustWidthTo(childrenMaximumDistance);
				}
				return null;
			}

			// A top-level report that already received adjustments returns without repeating the
			// group pass or resizing itself.
			if (null != adjustments)
			{
				return null;
			}

			if (CompositionBase.Orientation.Vertical == orientation)
			{
				// Determine whether there are repeating group headers or footers on the page
				if (HasRepeatingGroupHeaderFooterOnPage(this))
				{
					// There are repeating headers or footers on the page
					bool moveToNextPage;
					// Copied into a local because CalculateRepeatingGroups takes bottom by
					// reference and may lower it.
					float bottom = this.composition.CurrentBottom;
					Adjustments repeatingGroupsAdjustments = CalculateRepeatingGroups(this, this.composition.CurrentTop, ref bottom, out moveToNextPage);
					// Only a non-empty adjustment set restores the saved state; otherwise layout
					// falls through to the plain resize below.
					if (null != repeatingGroupsAdjustments && repeatingGroupsAdjustments.Count > 0)
					{
						return RestoreAndAdjust(savedState, repeatingGroupsAdjustments, orientation);
					}
				}
			}

			if (CompositionBase.Orientation.Vertical == orientation)
			{
				this.Measurements.AdjustHeightTo(childrenMaximumDistance);
			}
			else
			{
				this.Measurements.AdjustWidthTo(childrenMaximumDistance);
			}
			return null;
		}
		
		/// <summary>
		/// Depth-first search through nested Group children only; bottom is reset to the page
		/// bottom for each group because GetRepeatingHeaderFooterOnPage lowers it.
		/// </summary>
		private bool HasRepeatingGroupHeaderFooterOnPage(RenderingItemContainer parentItem)
		{
			float bottom = 0.0f;
			RenderingItemBase header, footer;
			foreach (RenderingItemBase child in parentItem)
			{
				if (child is Group)
				{
					bottom = this.composition.CurrentBottom;
					if (GetRepeatingHeaderFooterOnPage((Group)child, this.composition.CurrentTop, ref bottom, out header, out footer))
					{
						return true;
					}

					if (HasRepeatingGroupHeaderFooterOnPage((Group)child))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Walks one container's children within the current page; top is where the next child may
		/// begin (below repeated headers), bottom is the lowest usable position; moveToNextPage
		/// asks the caller to move the whole parent group.
		/// </summary>
		private Adjustments CalculateRepeatingGroups(RenderingItemContainer parentItem, float top, ref float bottom, out bool moveToNextPage)
		{
			moveToNextPage = false;
			Adjustments adjustments = new Adjustments();
			RenderingItemBase previousItem = null;
			int groupCount = 0;
			float newBottom = 0.0f;

			foreach (RenderingItemBase child in parentItem)
			{
				// Counts Group children seen so far, including those above the page; groupCount <
				// 2 inside a Group parent means the parent is asked to move instead of this child.
				if (child is Group) groupCount++;

				// Ignore children above the page
				if (child.Measurements.Bottom < this.composition.CurrentTop)
				{
					continue;
				}

				if (null != previousItem)
				{
					// Restacks each on-page child directly under the previous one, so shifts from
					// earlier adjustments ripple down.
					child.MoveDownTo(previousItem.Measurements.Bottom);
				}

				// Optimize: Break if the item is below the page
				if (child.Measurements.Top > bottom)
				{
					// Stops at the first child starting below bottom; later children are not
					// examined.
					break;
				}

				// Top items on the page are repeating items; move down all children that coincide with the page top
				if (Math.Abs(child.Measurements.Top - this.composition.CurrentTop) < 0.011f)
				{
					// Example: page top 20 and a 8-unit repeated header give top 28, so a child at
					// 20 moves to 28, records offset 8 as TopOfPage, and its parent groups grow by
					// 8; out-of-flow children stay put.
					if (Math.Abs(top - this.composition.CurrentTop) > 0.01f)
					{
						if (child.Measurements.VerticalState != Measurement.State.OutOfFlow && child.Measurements.VerticalState != Measurement.State.TopOfPageOutOfFlow)
						{
							adjustments.Add(child, top - this.composition.CurrentTop, Measurement.State.TopOfPage);
							this.PropagateHeight(child.Parent, top - child.Measurements.Top);
							child.MoveDownTo(top);
						}
					}
				}

				// Initialize bottom. It is adjusted below
				newBottom = bottom;

				if (child is Group)
				{
					Group childGroup = (Group)child;

					RenderingItemBase header = null;
					RenderingItemBase footer = null;

					// Recalculate header size for grouped items
					float groupTop = top;
					// Lowers newBottom by the group's repeating footer height, if it has one, and
					// reports which sections repeat here.
					this.GetRepeatingHeaderFooterOnPage(childGroup, top, ref newBottom, out header, out footer);

					// No room is left once the footer is reserved (e.g. top 250, newBottom 240),
					// so either the parent is told to move or this group is pushed to the next
					// page top with its ancestors grown by the distance.
					if (top - newBottom > 0.0f)
					{
						newBottom = top;
						if (parentItem is Group && groupCount < 2)
						{
							moveToNextPage = true;
						}
						else
						{
							adjustments.Add(childGroup, Measurement.State.MoveToTopOfNextPage);
							this.PropagateHeight(childGroup.Parent, this.composition.CurrentBottom - childGroup.Measurements.Top);
							childGroup.MoveDownTo(this.composition.CurrentBottom);
						}

						break;
					}

					if (null != header)
					{
						// groupTop is where the group's own content starts, below its repeated
						// header.
						groupTop += header.Measurements.Height;
					}

					bool childMoved;
					// Groups with subgroups recurse; leaf groups lay out their items directly;
					// both lower newBottom by reference.
					if (this.HasSubGroups(childGroup))
					{
						adjustments.AddRange(this.CalculateRepeatingGroups(childGroup, groupTop, ref newBottom, out childMoved));
					}
					else
					{
						adjustments.AddRange(this.CalculateLeafGroup(childGroup, groupTop, ref newBottom, out childMoved));
					}

					// Each of the child subgroups may want to cause movement of all groups to the next page; it is safe to check only while there are no items on the page
					if (childMoved)
					{
						newBottom = top;

						// Cleared so a group moved off the page gets no header or footer
						// adjustment.
						header = null;
						footer = null;

						if (parentItem is Group && groupCount < 2)
						{
							moveToNextPage = true;
						}
						else
						{
							adjustments.Add(childGroup, Measurement.State.MoveToTopOfNextPage);
							this.PropagateHeight(childGroup.Parent, this.composition.CurrentBottom - childGroup.Measurements.Top);
							childGroup.MoveDownTo(this.composition.CurrentBottom);
						}
						break;
					}

					if (null != header)
					{
						// The header is pinned out of flow at offset top minus page top, i.e.
						// above the group's shifted content.
						adjustments.Add(header, top - this.composition.CurrentTop, Measurement.State.TopOfPageOutOfFlow);
					}

					if (null != footer)
					{
						adjustments.Add(footer, newBottom - this.composition.CurrentTop, Measurement.State.TopOfPageOutOfFlow);
						// The footer sits at newBottom, which then moves past the footer's height,
						// so the value written back is the footer's lower edge.
						newBottom += footer.Measurements.Height;
					}
				}

				// The child item fits on the page; move on
				top = child.Measurements.Bottom;
				previousItem = child;
			}

			bottom = newBottom;
			return adjustments;
		}

		/// <summary>
		/// Lays out the items of a group without subgroups on the current page, restacking them
		/// under top and stopping at the first item that overflows bottom.
		/// </summary>
		private Adjustments CalculateLeafGroup(Group group, float top, ref float bottom, out bool moveGroupToNextPage)
		{
			moveGroupToNextPage = false;
			Adjustments adjustments = new Adjustments();
			RenderingItemBase previousItem = null;
			foreach (RenderingItemBase item in group)
			{
				// Ignore items above the page
				if (item.Measurements.Bottom < this.composition.CurrentTop)
				{
					continue;
				}

				if (null != previousItem)
				{
					item.MoveDownTo(previousItem.Measurements.Bottom);
				}

				// Items below the page: move everything or promote repeating footers
				if (item.Measurements.Bottom > bottom)
				{
					// On overflow, bottom becomes the last fitting item's bottom: a first item
					// asks to move the whole group, a repeating visible footer extends bottom by
					// its height to stay, and anything else moves to the next page.
					bottom = top;
					if (item == group.Items[0])
					{
						moveGroupToNextPage = true;
					}
					else if (item == group.Footer && group.Footer.OnEveryPage && group.Footer.Measurements.Visible && group.Footer.Measurements.Height > 0.0f)
					{
						bottom = bottom + item.Measurements.Height;
					}
					else
					{
						adjustments.Add(item, Measurement.State.MoveToTopOfNextPage);
						this.PropagateHeight(group, this.composition.CurrentBottom - item.Measurements.Top);
						item.MoveDownTo(this.composition.CurrentBottom);
					}
					break;
				}
				
				// Top items on the page are repeating items; move down all children that coincide with the page top
				if (previousItem == null)
				{
					if (Math.Abs(item.Measurements.Top - top) > 0.01f)
					{
						adjustments.Add(item, top - this.composition.CurrentTop, Measurement.State.TopOfPage);
						this.PropagateHeight(group, top - item.Measurements.Top);
						item.MoveDownTo(top);
					}
				}

				top = item.Measurements.Bottom;
				previousItem = item;
			}
			return adjustments;
		}

		/// <summary>
		/// Adds offset to the given item and each Group ancestor, stopping at the first non-Group
		/// such as the report itself.
		/// </summary>
		private void PropagateHeight(RenderingItemBase item, float offset)
		{
			while (item is Group)
			{
				item.Measurements.Height += offset;
				item = item.Parent;
			}
		}

		private bool HasSubGroups(RenderingItemContainer item)
		{
			foreach (RenderingItemBase child in item.Items)
			{
				if (child is Group)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A header repeats only if the group began above top; a footer repeats when the group's
		/// remaining height from max(page top, group top), added after the header, passes bottom.
		/// Example: top 20, header 10, group rows 0–300 and bottom 270 give 30+280 &gt; 270. Any
		/// repeating footer lowers bottom.
		/// </summary>
		private bool GetRepeatingHeaderFooterOnPage(Group group, float top, ref float bottom, out RenderingItemBase header, out RenderingItemBase footer)
		{
			header = footer = null;

			GroupSection rgHeader = group.Header;
			if (null != rgHeader && rgHeader.OnEveryPage && rgHeader.Measurements.Visible && rgHeader.Measurements.Height > 0.0f)
			{
				if (group.Measurements.Top < top)
				{
					// The top is already in Parent units (passed to this method)
					header = rgHeader;
					top += rgHeader.Measurements.Height;
				}
			}

			GroupSection rgFooter = group.Footer;
			if (null != rgFooter && rgFooter.OnEveryPage && rgFooter.Measurements.Visible && rgFooter.Measurements.Height > 0.0f)
			{
				float groupTop = Math.Max(this.composition.CurrentTop, group.Measurements.Top);
				if (top + (group.Measurements.Bottom - groupTop) > bottom)
				{
					footer = rgFooter;
				}
				bottom -= rgFooter.Measurements.Height;
			}

			return (null != header || null != footer);
		}

		/// <summary>
		/// Brackets the base rendering with BeginRenderPage and EndRenderPage on the source report
		/// for the current page number and count.
		/// </summary>
		internal override void RenderToPage(Measurement parentClipBorder)
		{
			Telerik.Reporting.Processing.Report report = (Telerik.Reporting.Processing.Report)this.source;
			report.BeginRenderPage(this.composition.PageNumber, this.composition.PageCount);

			base.RenderToPage(parentClipBorder);

			report.EndRenderPage(this.composition.PageNumber, this.composition.PageCount);
		}

		protected override bool ShouldRenderToPage(Measurement parentClipBorder)
		{
			// The report renders whatever clip rectangle it is given.
			return true;
		}

		protected override void RenderBackground(Measurement parentClipBorder)
		{
		}

		protected override void Render(Measurement parentClipBorder)
		{
			// Only the top-level report evaluates header/footer expressions and draws page
			// sections, evaluating first so the sections draw with current values.
			if (!this.IsSubReport)
			{
				this.ProcessPageInfo();
				this.AddPageHeaderFooter();
			}
		}

		private void AddPageHeaderFooter()
		{
			this.AddPageHeaderFooter(CompositionBase.PageArea.Header, this.pageHeader, (null != this.pageHeader && pageHeader.OnFirstPage), new RenderPageSection(this.RenderPageHeader));
			this.AddPageHeaderFooter(CompositionBase.PageArea.Footer, this.pageFooter, (null != this.pageFooter && pageFooter.OnFirstPage), new RenderPageSection(this.RenderPageFooter));
			// Restores the body area after both page sections may have switched it.
			this.composition.CurrentPageArea = CompositionBase.PageArea.Body;
		}

		private void AddPageHeaderFooter(
			CompositionBase.PageArea pageArea,
			PageSection section,
			bool renderOnSinglePage,
			RenderPageSection renderCallback)
		{
			bool renderPageSection = false;
			if (null != section)
			{
				// One page needs OnFirstPage; otherwise the first page needs OnFirstPage, the last
				// needs OnLastPage, and middle pages always render (e.g. page 1 of 3 without
				// OnFirstPage is skipped).
				if (1 == this.composition.PageCount)
				{
					if (renderOnSinglePage)
						renderPageSection = true;
				}
				else if ((1 != this.composition.PageNumber || section.OnFirstPage) && (this.composition.PageCount != this.composition.PageNumber || section.OnLastPage))
				{
					renderPageSection = true;
				}
			}
			
			if (renderPageSection)
			{
				// Set before the callback so the section draws into the header or footer area.
				this.composition.CurrentPageArea = pageArea;
				renderCallback(section);
			}
		}
        
        private void RenderPageHeader(PageSection section)
        {
            this.RenderPageHeaderFooter(section, this.composition.CurrentTop);
        }

        private void RenderPageFooter(PageSection section)
        {
            // Places the footer so its bottom edge meets the page's current bottom.
            this.RenderPageHeaderFooter(section, this.composition.CurrentBottom - this.pageFooter.Measurements.Height);
        }

        /// <summary>
        /// Restarts the section on a fresh vertical page at top and the page left, stretches it to
        /// page width, measures horizontally then vertically, and renders it clipped to its own
        /// bounds.
        /// </summary>
        private void RenderPageHeaderFooter(PageSection section, float top)
        {
            section.NewVerticalPage();
            section.MoveDownTo(top);

            section.MoveRightTo(this.composition.CurrentLeft);
            section.Measurements.Width = this.composition.Context.PageWidth;
            section.RestartContent();

            float distance, extent;
            section.CalculatePage(CompositionBase.Orientation.Horizontal, out extent, out distance);
            section.CalculatePage(CompositionBase.Orientation.Vertical, out extent, out distance);
			section.RenderToPage(section.Measurements);
		}

		private void ProcessPageInfo()
		{
			if (null != this.evalHeaderFooterCallback)
			{
				this.evalHeaderFooterCallback(this.composition.PageNumber, this.composition.PageCount, (Telerik.Reporting.Processing.Report)this.Source);
			}
		}

		delegate void RenderPageSection(PageSection section);
	}
}
