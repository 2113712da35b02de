using ReportLibrary.Interface;

namespace ReportLibrary
{
    public partial class ReportProcessLibrary : IReportLibraryService
    {
    }
}
