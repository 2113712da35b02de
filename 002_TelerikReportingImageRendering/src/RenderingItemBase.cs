using System.Drawing;

using Telerik.Reporting.Drawing;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// Base of the rendering items: an item's place in the layout (millimetres, report coordinates)
	/// and its steps. For each vertical page the composition gives the page band, the items are
	/// calculated (grown, shrunk, hidden, moved to the next page), then drawn; an item is Done once
	/// the page band has moved wholly past it.
	/// </summary>
	internal abstract class RenderingItemBase
	{
		protected Telerik.Reporting.Processing.ReportItemBase source;
		protected RenderingItemBase parent;
		protected CompositionBase composition;
		Measurement measurements = new Measurement();

		/// <summary>
		/// Takes the source's bounds: the left edge is made absolute here, the top is relative to
		/// the parent until the parent's collection or a later move places it.
		/// </summary>
		protected RenderingItemBase(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
		{
			this.source = source;
			this.parent = parent;
			this.composition = composition;
			measurements.Left = null == parent ? 0 : parent.Measurements.Left;
			measurements.Visible = null == source || source.Visible;
			if (null != source)
			{
				UnitConverter converter = composition.UnitConverter;
				measurements.Left += converter.ToMillimeters(source.Location.X);
				measurements.Top = converter.ToMillimeters(source.Location.Y);
				measurements.Width = converter.ToMillimeters(source.Size.Width);
				measurements.Height = converter.ToMillimeters(source.Size.Height);
				measurements.PadLeft = converter.ToMillimeters(source.Style.Padding.Left);
				measurements.PadTop = converter.ToMillimeters(source.Style.Padding.Top);
				measurements.PadRight = converter.ToMillimeters(source.Style.Padding.Right);
				measurements.PadBottom = converter.ToMillimeters(source.Style.Padding.Bottom);
			}
		}

		#region properties

		internal Measurement Measurements
		{
			get { return measurements; }
		}

		internal Telerik.Reporting.Processing.ReportItemBase Source
		{
			get { return source; }
		}

		internal RenderingItemBase Parent
		{
			get { return parent; }
		}

		/// <summary>
		/// Set once the current page band lies wholly below the item.
		/// </summary>
		internal virtual bool Done
		{
			get
			{
				if (!measurements.Done && Measurement.Placement.Above == measurements.VerticalPosition(composition))
				{
					measurements.Done = true;
				}
				return measurements.Done;
			}
		}

		internal virtual bool ShouldPageBreakAtStart
		{
			get { return false; }
		}

		internal virtual bool ShouldPageBreakAtEnd
		{
			get { return false; }
		}

		#endregion

		#region layout

		internal virtual void Initialize()
		{
		}

		internal virtual void MoveDown(float distance)
		{
			measurements.Top += distance;
		}

		internal void MoveDownTo(float top)
		{
			MoveDown(top - measurements.Top);
		}

		internal virtual void MoveRight(float distance)
		{
			measurements.Left += distance;
		}

		internal void MoveRightTo(float left)
		{
			MoveRight(left - measurements.Left);
		}

		internal virtual ItemState SaveState()
		{
			ItemState state = new ItemState();
			state.Save(this);
			return state;
		}

		/// <summary>
		/// Clears what the previous page's calculation left: the size change and a placement that
		/// held for that page only. Out-of-flow placements are put back by the parent.
		/// </summary>
		internal virtual void NewVerticalPage()
		{
			measurements.DeltaY = 0;
			if (Measurement.State.TopOfPage == measurements.VerticalState || Measurement.State.MoveToTopOfNextPage == measurements.VerticalState)
			{
				measurements.VerticalState = Measurement.State.Normal;
				measurements.VerticalStateOffset = 0;
			}
		}

		internal virtual void NewHorizontalPage()
		{
			measurements.DeltaX = 0;
		}

		/// <summary>
		/// Makes a section drawn on every page (page header, footer) start again.
		/// </summary>
		internal virtual void RestartContent()
		{
			measurements.Done = false;
			measurements.DeltaY = 0;
		}

		/// <summary>
		/// Calculates the item for the current page. childMaximumDistance is the extent of the item
		/// (of its children for a container) and distanceToPrevious its offset from the parent's
		/// edge, both along the orientation.
		/// </summary>
		internal virtual void CalculatePage(CompositionBase.Orientation orientation, out float childMaximumDistance, out float distanceToPrevious)
		{
			CalculateItemMeasurement(orientation);
			childMaximumDistance = CompositionBase.Orientation.Vertical == orientation ? measurements.Height : measurements.Width;
			distanceToPrevious = DistanceToParent(orientation);
		}

		protected float DistanceToParent(CompositionBase.Orientation orientation)
		{
			if (CompositionBase.Orientation.Vertical == orientation)
			{
				return measurements.Top - (null == parent ? 0 : parent.Measurements.Top);
			}
			return measurements.Left - (null == parent ? 0 : parent.Measurements.Left);
		}

		protected virtual void CalculateItemMeasurement(CompositionBase.Orientation orientation)
		{
			if (null != source && !source.Visible)
			{
				AdjustHiddenItem(orientation);
			}
		}

		/// <summary>
		/// A hidden item takes no room: its size along the orientation becomes 0.
		/// </summary>
		protected void AdjustHiddenItem(CompositionBase.Orientation orientation)
		{
			if (CompositionBase.Orientation.Vertical == orientation)
			{
				measurements.AdjustHeightTo(0);
			}
			else
			{
				measurements.AdjustWidthTo(0);
			}
			measurements.Visible = false;
		}

		/// <summary>
		/// An item of the body that starts on this page below its top and runs past its bottom moves
		/// to the top of the next page when it fits on one page. Returns the distance moved.
		/// </summary>
		internal virtual float KeepTogether(CompositionBase.Orientation orientation)
		{
			float distance = KeepTogetherDistance(orientation);
			if (0 < distance)
			{
				MoveDown(distance);
				measurements.DeltaY += distance;
			}
			return distance;
		}

		protected float KeepTogetherDistance(CompositionBase.Orientation orientation)
		{
			if (CompositionBase.Orientation.Vertical == orientation &&
				CompositionBase.PageArea.Body == composition.CurrentPageArea &&
				measurements.Visible &&
				Measurement.Placement.Starts == measurements.VerticalPosition(composition) &&
				measurements.Top - composition.CurrentTop > .01f &&
				measurements.Height <= composition.CurrentBottom - composition.CurrentTop)
			{
				return composition.CurrentBottom - measurements.Top;
			}
			return 0;
		}

		#endregion

		#region rendering

		internal virtual void RenderToPage(Measurement parentClipBorder)
		{
			if (ShouldRenderToPage(parentClipBorder) && BeginRender(parentClipBorder))
			{
				RenderBackground(parentClipBorder);
				Render(parentClipBorder);
				RenderItems();
				EndRender(parentClipBorder);
			}
		}

		/// <summary>
		/// A visible item that reaches into the current page.
		/// </summary>
		protected virtual bool ShouldRenderToPage(Measurement parentClipBorder)
		{
			if (!measurements.Visible)
				return false;
			Measurement.Placement vertical = measurements.VerticalPosition(composition);
			Measurement.Placement horizontal = measurements.HorizontalPosition(composition);
			return Measurement.Placement.Above != vertical && Measurement.Placement.Below != vertical &&
				Measurement.Placement.AtLeft != horizontal && Measurement.Placement.AtRight != horizontal;
		}

		protected virtual bool BeginRender(Measurement parentClipBorder)
		{
			return true;
		}

		protected virtual void RenderBackground(Measurement parentClipBorder)
		{
			if (null != source && 0 < source.Style.BackgroundColor.A)
			{
				composition.Canvas.FillRectangleOnPage(source.Style.BackgroundColor, measurements.Bounds);
			}
			DrawBorder(parentClipBorder);
		}

		protected virtual void Render(Measurement parentClipBorder)
		{
		}

		protected virtual void RenderItems()
		{
		}

		protected virtual void EndRender(Measurement parentClipBorder)
		{
		}

		/// <summary>
		/// Draws each side whose border style is not None, centred on the item's edge.
		/// </summary>
		internal void DrawBorder(Measurement parentClipBorder)
		{
			if (null == source)
				return;
			Style style = source.Style;
			RectangleF r = measurements.Bounds;
			DrawSide(style.BorderStyle.Top, style.BorderColor.Top, style.BorderWidth.Top, r.Left, r.Top, r.Right, r.Top);
			DrawSide(style.BorderStyle.Bottom, style.BorderColor.Bottom, style.BorderWidth.Bottom, r.Left, r.Bottom, r.Right, r.Bottom);
			DrawSide(style.BorderStyle.Left, style.BorderColor.Left, style.BorderWidth.Left, r.Left, r.Top, r.Left, r.Bottom);
			DrawSide(style.BorderStyle.Right, style.BorderColor.Right, style.BorderWidth.Right, r.Right, r.Top, r.Right, r.Bottom);
		}

		void DrawSide(BorderType type, Color color, Unit width, float x1, float y1, float x2, float y2)
		{
			if (BorderType.None != type)
			{
				composition.Canvas.DrawLineOnPage(color, composition.UnitConverter.ToMillimeters(width), type, new PointF(x1, y1), new PointF(x2, y2));
			}
		}

		#endregion
	}

	/// <summary>
	/// An item without children.
	/// </summary>
	internal class RenderingItem : RenderingItemBase
	{
		internal RenderingItem(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
			: base(source, parent, composition)
		{ }
	}

	/// <summary>
	/// Draws the chart's picture, made at the output's resolution, over the client area.
	/// </summary>
	internal class Chart : RenderingItem
	{
		internal Chart(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
			: base(source, parent, composition)
		{ }

		protected override void Render(Measurement parentClipBorder)
		{
			base.Render(parentClipBorder);
			RectangleF client = Measurements.ClientRectangle;
			if (client.Width > 0 && client.Height > 0)
			{
				using (Image image = ((Telerik.Reporting.Processing.Chart)source).GetImage(client.Width, client.Height, composition.Context.DpiX))
				{
					composition.Canvas.DrawImageOnPage(image, client, ImageSizeMode.Stretch);
				}
			}
		}
	}
}
