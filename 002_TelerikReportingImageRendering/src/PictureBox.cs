/*
 * Image item that can size itself to its image and draws the image inside its padded client area.
 */
namespace Telerik.Reporting.ImageRendering
{	
	/// <summary>
	/// Summary description for PictureBox.
	/// </summary>
	class PictureBox : RenderingItem
	{
		Telerik.Reporting.Processing.PictureBox SourcePictureBox
		{
			get
			{
                return this.source as Telerik.Reporting.Processing.PictureBox;
			}
		}

        public PictureBox(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition)
            : base(source, parent, composition)
        { }

		protected override void CalculateItemMeasurement( CompositionBase.Orientation orientation)
		{
			// A hidden picture box takes the hidden-item path and skips sizing and keep-together.
			if (!source.Visible)
			{
				AdjustHiddenItem(orientation);
			}
			else 
			{
				System.Drawing.Image img = SourcePictureBox.ImageData;
				// For AutoSize with an image: pixels divided by DPI give inches, times 25.4 gives
				// millimetres, plus padding. Example: 300 px at 96 DPI gives 79.375; with 2 + 2
				// padding that becomes 83.375, and the growth is recorded in DeltaX.
				if( null != img && Telerik.Reporting.Drawing.ImageSizeMode.AutoSize == SourcePictureBox.Sizing)
				{
					if( orientation == CompositionBase.Orientation.Horizontal)
					{
						this.Measurements.AdjustWidthTo(Measurements.PadLeft + img.Width * 25.4f / img.HorizontalResolution  + Measurements.PadRight);
					}
					else
					{
						this.Measurements.AdjustHeightTo(Measurements.PadTop + img.Height * 25.4f / img.VerticalResolution + Measurements.PadBottom);
					}
				}

				base.CalculateItemMeasurement( orientation);
				base.KeepTogether(orientation);
			}
		}

		protected override void Render(Measurement parentClipBorder)
		{
            base.Render(parentClipBorder);

			System.Drawing.Image image = SourcePictureBox.ImageData;
			// Without image data only the base rendering is drawn.
			if (null != image)
			{
				composition.Canvas.DrawImageOnPage(image, Measurements.ClientRectangle, SourcePictureBox.Sizing);
			}
		}
	}
}
