/*
 * Immutable pair of a glyph number and a width, both set only by the constructor.
 */
namespace Telerik.Reporting.ImageRendering.Pdf.Fonts.TrueType
{
	internal struct GlyphInfo
	{
        private int glyph;
        private int width;

		public GlyphInfo(int glyph, int width)
		{
			this.glyph = glyph;
            this.width = width;
		}

		public int Glyph
		{
			get
			{
                return this.glyph;
			}
		}

		public int Width
		{
			get
			{
                return this.width;
			}
		}
	}
}
