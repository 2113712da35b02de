/*
 * Public enum of four PDF writer modes, numbered from Compact to Verbose.
 */
namespace Telerik.Reporting.ImageRendering.Pdf.IO
{
	public enum PdfWriterMode
	{
		Compact = 0,
		Standard = 1,
		Indented = 2,
		Verbose = 3,
	}
}
