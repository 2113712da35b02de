/*
 * Lays out and draws a text box with a canvas font built from its style. When multiline and
 * allowed to grow or shrink, it measures the text at client width and resizes height to fit before
 * base measurement and keep-together run. Single-line boxes show line breaks as U+FFFD characters.
 */
using System;
using System.Text;



using Telerik.Reporting.Processing;
using System.Drawing;
using Telerik.Reporting.Drawing;

namespace Telerik.Reporting.ImageRendering
{
    internal class TextBox : RenderingItem
    {
        /// <summary>
        /// Stands in for each line break in single-line text so the break is visible but does not
        /// wrap.
        /// </summary>
        private const char ReplacementChar = '\xFFFD';
		private CanvasBase.Font font;

		private Telerik.Reporting.Processing.TextBox SourceTextBox
		{
			get { return this.source as Telerik.Reporting.Processing.TextBox; }
		}

		internal TextBox(Telerik.Reporting.Processing.ReportItemBase source, RenderingItemBase parent, CompositionBase composition) : 
			base(source, parent, composition)
		{
            this.font = this.composition.Canvas.CreateFont(this.SourceTextBox.Style);
			// Word wrap applies only to multiline boxes; single-line boxes never wrap.
			this.font.WordWrap = SourceTextBox.Multiline ? SourceTextBox.TextWrap : false;
		}

		protected override void CalculateItemMeasurement(CompositionBase.Orientation orientation)
		{
			if (!this.source.Visible)
			{
				this.AdjustHiddenItem(orientation);
				return;
			}
			if (CompositionBase.Orientation.Vertical == orientation)
			{
				if (this.SourceTextBox.Multiline)
				{
					if (this.SourceTextBox.CanGrow || this.SourceTextBox.CanShrink)
					{
						// Measures at client width with unbounded height; example: padding 1 and 1
						// with text 12 tall gives 14, so a box of height 10 (difference 4) grows
						// when CanGrow.
						SizeF fSize = this.composition.Canvas.MeasureString(this.GetText(), this.font, new SizeF(this.Measurements.ClientWidth, float.MaxValue));
                        float bottom = this.Measurements.PadTop + fSize.Height + this.Measurements.PadBottom;

						float difference = bottom - this.Measurements.Height;
						// Differences within 0.009 are ignored so rounding does not trigger a
						// resize.
						if (this.SourceTextBox.CanShrink && difference < -0.009f || this.SourceTextBox.CanGrow && 0.009f < difference)
						{
							this.Measurements.AdjustHeightTo(bottom);
						}
					}
				}
			}

			base.CalculateItemMeasurement(orientation);
			base.KeepTogether(orientation);
		}

		protected override void Render(Measurement parentClipBorder)
		{
			base.Render(parentClipBorder);
			composition.Canvas.DrawStringOnPage(GetText(), font, Measurements.ClientRectangle);
		}

		string GetText()
		{
			// Multiline text is drawn unchanged.
			if (SourceTextBox.Multiline)
				return SourceTextBox.Text;

        	StringBuilder sb = new StringBuilder(SourceTextBox.Text);
        	// Environment.NewLine is replaced first so a CRLF pair becomes one replacement
        	// character, not two.
        	sb.Replace(System.Environment.NewLine, new String(ReplacementChar, 1));
        	sb.Replace('\n', ReplacementChar);
        	sb.Replace('\r', ReplacementChar);
			return sb.ToString();
		}
    }
}
