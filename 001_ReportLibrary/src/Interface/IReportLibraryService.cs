/*
 * Declares two asynchronous report operations, each taking a ConnectingUser and a reportCheck and
 * returning a FunctionResponse.
 */
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ReportLibrary.Interface
{
    public interface IReportLibraryService
    {
        Task<FunctionResponse> GetReportsDynamically(ConnectingUser conUser, reportCheck R);
        Task<FunctionResponse> downloadAllReportInExcelFormat(ConnectingUser conUser, reportCheck param);
    }
}
