/*
 * Each entry point starts a TdsServer inside a using block, builds one request, and calls one
 * ReportProcessLibrary method with a user whose every connection string is the configured one. It
 * then prints or saves the reply and returns 0 for success or 1 otherwise, which suits a process
 * exit code.
 */
using System.Configuration;
using System.Data.SqlClient;
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json;
using ReportLibrary;
using ReportLibrary.Models;
using SqlServerStandIn;

namespace ReportingExample
{
    /// <summary>
    /// Plays the ERP server: starts the SQL Server stand-in with the schema and example data on the
    /// address that App.config gives the library, then calls the library and prints its answer.
    /// </summary>
    static class LibraryExample
    {
        /// <summary>
        /// Read when the class is first used. A missing App.config entry makes the indexer return
        /// null and fails the type's initialisation.
        /// </summary>
        static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["ReportLibrary.Properties.Settings.AdventureWorks"].ConnectionString;

        static TdsServer StartServer()
        {
            // The DataSource must have the form "host,port". For example, "localhost,14330" gives
            // 14330, and a value without a comma throws IndexOutOfRangeException.
            int port = int.Parse(new SqlConnectionStringBuilder(ConnectionString).DataSource.Split(',')[1]);
            return TdsServer.Start(port, "001_ReportLibrary/sql/schema.sql", "example/data/example.sql");
        }

        static ConnectingUser User()
        {
            return new ConnectingUser
            {
                Conn = ConnectionString,
                databasename = "ERP",
                MasterDBConnectionString = ConnectionString,
                userConnectionString = ConnectionString,
                userProfile = new UserProfile { CompanyInfo = new CompanyInfo { ORG_TYPE = "BRANCH" } }
            };
        }

        public static async Task<int> Report(string action)
        {
            // Disposing the server at the end of the block stops it after the call, whether the
            // call succeeds or fails.
            using (StartServer())
            {
                reportCheck request = new reportCheck
                {
                    repname = "Sales Report",
                    actionname = action,
                    Rparam = "{\"FROMDATE\":\"2024-01-01\",\"TODATE\":\"2024-01-31\",\"DIVISION\":\"%\"}",
                    priceType = "MRP",
                    calculationtype = "NET"
                };
                FunctionResponse response = await new ReportProcessLibrary(null).GetReportsDynamically(User(), request);
                Console.WriteLine(JsonConvert.SerializeObject(response, Formatting.Indented));
                return response.status == "ok" ? 0 : 1;
            }
        }

        public static async Task<int> Excel(string path)
        {
            using (StartServer())
            {
                reportCheck request = new reportCheck
                {
                    repname = "Sales Report",
                    cmbname = "%",
                    COLUMNSETTING = "SELECT MERGEHEADER AS MergeHeader FROM DOWNLOADMERGEHEADER WHERE REPORTNAME = 'Sales Report' ORDER BY POSITION"
                };
                FunctionResponse response = await new ReportProcessLibrary(null).downloadAllReportInExcelFormat(User(), request);
                // Both checks are needed, because the "no records" replies carry status "ok" with
                // error "1".
                if (response.status != "ok" || response.error != "0")
                {
                    Console.WriteLine(JsonConvert.SerializeObject(response, Formatting.Indented));
                    return 1;
                }
                // The result is taken as Base64 text and decoded into the .xlsx bytes.
                File.WriteAllBytes(path, Convert.FromBase64String((string)response.result));
                Console.WriteLine("wrote " + path);
                return 0;
            }
        }

        public static async Task<int> Load()
        {
            using (StartServer())
            {
                LoadReportRequest request = new LoadReportRequest
                {
                    reportname = "sales-report",
                    reportparam = new ReportParam { DATE1 = "2024-01-01", DATE2 = "2024-01-31", DIVISIONNAME = "North" }
                };
                FunctionResponse response = await new ReportProcessLibrary(null).loadReport(User(), request);
                Console.WriteLine(JsonConvert.SerializeObject(response, Formatting.Indented));
                return response.status == "ok" ? 0 : 1;
            }
        }
    }
}
