/*
 * Numeric TrueType platform identifiers and Windows encoding identifiers as stored in font tables.
 */
namespace Telerik.Reporting.ImageRendering.Pdf.Fonts.TrueType
{
	enum WinEncodingId : int
	{
		Symbol = 0,
		Unicode = 1,
	}

	enum PlatformId : int
	{
		Apple = 0,
		Mac = 1,
		Iso = 2,
		Win = 3,
	}

}
