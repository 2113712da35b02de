/*
 * Empty parameter holder passed to Decode; neither decoder here reads it.
 */
namespace Telerik.Reporting.ImageRendering.Pdf.Filters
{
    internal class FilterParms
    {
    }
}
