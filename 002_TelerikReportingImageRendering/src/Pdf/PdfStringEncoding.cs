using System;

namespace Telerik.Reporting.ImageRendering.Pdf
{
	/// <summary>
	/// Marked as flags, but the values are plain ordinals; Unicode (6) equals PDFDocEncoding |
	/// MacRomanEncoding (2|4), so bitwise tests mix values.
	/// </summary>
	[Flags]
	public enum PdfStringEncoding
	{
		RawEncoding = 0,
		StandardEncoding = 1, 
		PDFDocEncoding = 2, 
		Unicode = 6, 
		WinAnsiEncoding = 3, 
		MacRomanEncoding = 4, 
		MacExpertEncoding = 5, 



	}
}
