/*
 * Holds an item's layout box together with padding, accumulated size changes in DeltaX and DeltaY,
 * status flags and vertical paging state. Right, Bottom, client size and ClientRectangle are
 * computed from the box and padding on each read. HorizontalPosition and VerticalPosition classify
 * the box against the composition's current page edges, and Group and PageBreak base their paging
 * decisions on this. AdjustWidthTo and AdjustHeightTo change a size and record the difference in
 * the matching delta.
 */
using System;
using System.Drawing;

namespace Telerik.Reporting.ImageRendering
{	
	/// <summary>
	/// Summary description for Measurement.
	/// </summary>
	class Measurement : IComparable<Measurement>
	{
		
		#region private members

		float left = 0.0f;
		float top = 0.0f;
		float width = 0.0f;
		float height = 0.0f;
		float deltaX = 0.0f;
		float deltaY = 0.0f;
		float padTop = 0.0f;
		float padBottom = 0.0f;
		float padLeft = 0.0f;
		float padRight = 0.0f;
		/// <summary>
		/// Packed Done, Visible and HasForcedPageBreak bits, read and written through GetStatus and
		/// SetStatus.
		/// </summary>
		StatusFlags statusFlags = 0;
		State verticalState;
		float verticalStateOffset;

		#endregion
		
		#region public properties

		internal float Left
		{
			get
			{
				return left;
			}
			set
			{
				left = value;
			}
		}
		
		internal float Right
		{
            get
            {
                return left + width;
            }
		}
		
		internal float Top
		{
			get
			{
				return top;
			}
			set
			{
				top = value;
			}
		}
		
		internal float Bottom
		{
			get
			{
				return top + height;
			}
		}
		
		internal float Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		internal float Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		internal RectangleF Bounds
		{
			get
			{
				return new RectangleF(left, top, width, height);
			}
			set
			{
				left = value.Left;
				top = value.Top;
				width = value.Width;
				height = value.Height;
			}
		}
        
		internal float DeltaX
		{
			get
			{
				return deltaX;
			}
			set
			{
				deltaX = value;
			}
		}

		internal float DeltaY
		{
			get
			{
				return deltaY;
			}
			set
			{
				deltaY = value;
			}
		}	

        internal float PadTop
        {
            get
            {
                return padTop;
            }
            set
            {
                padTop = value;
            }
        }

        internal float PadBottom
        {
            get
            {
                return padBottom;
            }
            set
            {
                padBottom = value;
            }
        }
        
        internal float PadLeft
        {
            get
            {
                return padLeft;
            }
            set
            {
                padLeft = value;
            }
        }

        internal float PadRight
        {
            get
            {
                return padRight;
            }
            set
            {
                padRight = value;
            }
        }

        /// <summary>
        /// Example: width 50, padLeft 2 and padRight 3 give a client width of 45. Nothing clamps
        /// the result, so padding larger than the box yields a negative value.
        /// </summary>
        internal float ClientWidth
        {
            get
            {
                return width - padLeft - padRight;
            }
        }

        internal float ClientHeight
        {
            get
            {
                return height - padTop - padBottom;
            }
        }

        internal RectangleF ClientRectangle
		{
			get
			{
				return new RectangleF( left + padLeft, top + padTop, this.ClientWidth, this.ClientHeight); 
			}
		}

		internal bool Done
		{
			get
			{
				return GetStatus( StatusFlags.Done);
			}
			set
			{
				SetStatus( StatusFlags.Done, value);
			}
		}

		internal bool Visible
		{
			get
			{
				return GetStatus( StatusFlags.Visible);
			}
			set
			{
				SetStatus( StatusFlags.Visible, value);
			}
		}
		
		internal bool HasForcedPageBreak
		{
			get
			{
				return GetStatus(StatusFlags.HasForcedPageBreak);
			}
			set
			{
				SetStatus(StatusFlags.HasForcedPageBreak, value);
			}
		}
		
		/// <summary>
		/// Exposes the flag bits as a plain uint so ItemState can save and restore them as one
		/// value.
		/// </summary>
		internal uint InternalState
		{
			get
			{
				return (uint)this.statusFlags;
			}
			set
			{
				this.statusFlags = (StatusFlags)value;
			}
		}

		internal State VerticalState
		{
			get
			{
				return this.verticalState;
			}
			set
			{
				this.verticalState = value;
			}
		}

		public float VerticalStateOffset
		{
			get
			{
				return verticalStateOffset;
			}
			set
			{
				verticalStateOffset = value;
			}
		}

		#endregion
		
		#region public methods
		
		/// <summary>
		/// Orders measurements by left edge only, so equal lefts compare equal whatever their other
		/// values.
		/// </summary>
		public int CompareTo(Measurement measurement)
		{
			return left.CompareTo(measurement.left);
		}

		/// <summary>
		/// Example: changing width from 40 to 55 adds 15 to deltaX; shrinking subtracts.
		/// </summary>
		internal void AdjustWidthTo(float width)
		{
			deltaX += width - this.width;
			this.width = width;
		}
		
		internal void AdjustHeightTo(float height)
		{
			this.DeltaY += height - this.height;
			this.height = height;
		}
		
		/// <summary>
		/// Places the box against the current page's left and right edges. There is no horizontal
		/// Starts or Ends, so crossing either edge gives Across. With edges 0 and 200: 210–250 is
		/// AtRight, 150–190 is InPage, 150–230 is Across.
		/// </summary>
		internal Placement HorizontalPosition(CompositionBase composition)
		{
			float thisLeft = this.left;
			float thisRight = this.Right;
			if (thisLeft >= composition.CurrentRight)
			{
				return Placement.AtRight;
			}
			else if (thisRight < composition.CurrentLeft)
			{
				return Placement.AtLeft;
			}
			else if (thisRight == composition.CurrentLeft)
			{
				// A zero-width item touching the left edge counts as on the page; a wider one
				// ending there is AtLeft.
				if (width != 0)
				{
					return Placement.AtLeft;
				}
				return Placement.InPage;
			}
			else if (composition.CurrentLeft <= thisLeft && thisRight <= composition.CurrentRight)
			{
				return Placement.InPage;
			}
			return Placement.Across;
		}

		/// <summary>
		/// Checks run in order and the first match wins. With page edges 0 and 270: 260–290 is
		/// Starts, -10–20 is Ends, -10–300 is Across, 280–300 is Below.
		/// </summary>
		internal Placement VerticalPosition(CompositionBase composition)
		{
			float thisTop = this.top;
			float thisBottom = this.Bottom;
			if (thisBottom < composition.CurrentTop)
			{
				return Placement.Above;
			}
			else if (thisBottom == composition.CurrentTop)
			{
				// The same touching rule applies vertically: a zero-height item at the top edge is
				// InPage, a taller one is Above.
				if (height != 0)
				{
					return Placement.Above;
				}
				return Placement.InPage;
			}
			else if (thisTop >= composition.CurrentBottom)
			{
				return Placement.Below;
			}
			else if (composition.CurrentTop <= thisTop && thisBottom <= composition.CurrentBottom)
			{
				return Placement.InPage;
			}
			else if (thisBottom <= composition.CurrentBottom)
			{
				return Placement.Ends;
			}
			else if (composition.CurrentTop <= thisTop)
			{
				return Placement.Starts;
			}
			return Placement.Across;
		}
		
		#endregion

		#region auxiliary types
		
		internal enum Placement
		{
			Unknown,
            Above,
            InPage,
            Below,
			Starts,
            Across,
			Ends,
			AtLeft,
			AtRight
		}
		
		internal enum State
		{
			Unknown,
			Normal,
			TopOfPage,
			MoveToTopOfNextPage,
			OutOfFlow,
			TopOfPageOutOfFlow
		}
		
		/// <summary>
		/// Bit flags combined in statusFlags; the default 0 means none is set.
		/// </summary>
		[Flags()]
		enum StatusFlags
		{
			Done					= 0x0001,
			Visible					= 0x0002,
			HasForcedPageBreak		= 0x0004,
		}
		
		#endregion
		
		#region private methods
		
		bool GetStatus(StatusFlags flags)
		{
			return 0 != (statusFlags & flags);
		}
		
		/// <summary>
		/// Sets or clears the given bits and leaves the others unchanged.
		/// </summary>
		void SetStatus(StatusFlags flags, bool value)
		{
			if (value)
			{
				statusFlags |= flags;
			}
			else
			{
				statusFlags &= ~flags;
			}
		}

		#endregion
	}
}
