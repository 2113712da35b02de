/*
 * Numbered enums naming output image and PDF encodings and the two renderer kinds.
 */
namespace Telerik.Reporting.ImageRendering
{
	internal enum FormatEncoding
	{
		BMP = 0,
		EMF = 1,
		EMFPLUS = 2,
		GIF = 3,
		JPEG = 4,
		PNG = 5,
		TIFF = 6,
		PDF = 7,
	}

	internal enum RendererFormat
	{
		IMAGE = 0,
		PDF = 1,
	}
}
