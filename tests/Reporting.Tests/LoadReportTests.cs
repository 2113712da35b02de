/*
 * Runs loadReport end to end against the shared database. Each call builds a request, runs it as a
 * user of the chosen organisation type, and turns the response into JSON so assertions can read
 * fields by name. The tests cover a full result, the error answers, org-type scoping of the
 * criteria, and the sales-collection time window.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ReportLibrary;
using ReportLibrary.Models;
using Xunit;

namespace Reporting.Tests
{
    [Collection("library")]
    public class LoadReportTests
    {
        readonly LibraryDatabase database;

        public LoadReportTests(LibraryDatabase database)
        {
            this.database = database;
        }

        async Task<JObject> Load(string reportname, ReportParam filters, string orgType = "BRANCH")
        {
            LoadReportRequest request = new LoadReportRequest { reportname = reportname, reportparam = filters };
            // A new library is built for every call, so no state carries over between loads.
            // FromObject exposes the response's properties as JSON keys such as "status" and
            // "result".
            return JObject.FromObject(await new ReportProcessLibrary(null).loadReport(database.User(orgType), request));
        }

        [Fact]
        public async Task LoadAnswersRowsTotalsLayoutsAndCriteria()
        {
            JObject response = await Load("sales-report", new ReportParam { DATE1 = "2024-01-01", DATE2 = "2024-01-31", DIVISIONNAME = "North" });

            Assert.Equal("ok", (string)response["status"]);
            JToken result = response["result"];
            Assert.Equal(new[] { "Green tea", "Coffee beans" }, result["data"].Select(r => (string)r["ITEMNAME"]));
            // Tuples let a pair of values pass or fail as one assertion.
            Assert.Equal(("Beverages", 17), ((string)result["total"][0]["ITEMGROUP"], (int)result["total"][0]["QTY"]));
            // The criteria string has five pipe-separated slots. For a branch user only DATE1
            // fills one, and DATE2 and DIVISIONNAME leave no trace.
            Assert.Equal(("Sales Report", "2024-01-01||||"), ((string)result["reportname"], (string)result["repocriteria"]));
            Assert.Equal(new[] { "ITEMNAME", "AMOUNT", "QTY" }, result["reportdetails_main"].Select(c => (string)c["MappingName"]));
            Assert.Equal(5, result["repotherader"].Count());
            Assert.Equal(3, result["reportdetails_sub"].Count());
            Assert.Equal("Item ledger", (string)result["contextmenu_sub"][0]["MENUNAME"]);
            Assert.Equal("sproc_Sales", (string)result["reportmaster"]["PROCNAME"]);

            // No filters: the procedure runs on its defaults, and its report name still comes back.
            JObject unfiltered = await Load("sales-report", null);
            // Without the division filter the procedure returns four rows, against two when
            // filtered by "North".
            Assert.Equal(("ok", 4, "Sales Report"), ((string)unfiltered["status"], unfiltered["result"]["data"].Count(), (string)unfiltered["result"]["reportname"]));
        }

        [Fact]
        public async Task UnknownReportOrNoRowsIsAnError()
        {
            JObject unknown = await Load("no-such-report", new ReportParam());
            // Failures come back as an error status with a message in result; they are not thrown.
            Assert.Equal(("error", "Cannot Find Reportmaster.Please contact Administrator.."), ((string)unknown["status"], (string)unknown["result"]));

            // Dates with no matching rows give an error rather than an empty data list.
            JObject empty = await Load("sales-report", new ReportParam { DATE1 = "2030-01-01", DATE2 = "2030-12-31", DIVISIONNAME = "North" });
            Assert.Equal(("error", "Data Not found with given filters"), ((string)empty["status"], (string)empty["result"]));
        }

        /// <summary>
        /// With the same DATE1, a CENTRAL user gets the user's SalesHierarchyName and "%" in slots
        /// two and three, while a BRANCH user leaves them empty.
        /// </summary>
        [Theory]
        [InlineData("CENTRAL", "2024-01-01|REGION|%||")]
        [InlineData("BRANCH", "2024-01-01||||")]
        public async Task CentralOrganisationsAreScopedBySalesHierarchy(string orgType, string criteria)
        {
            JObject response = await Load("kpi-sales-report", new ReportParam { DATE1 = "2024-01-01" }, orgType);

            Assert.Equal(criteria, (string)response["result"]["repocriteria"]);
        }

        [Fact]
        public async Task SalesCollectionTimeWindowBecomesTimestamps()
        {
            // With TIMWISEREPORT set to 1, the two times land in criteria slots 3 and 4, counted
            // from zero. Contains is used because the date part around each time isn't pinned
            // down.
            JObject response = await Load("Sales Collection ReportNONDMS", new ReportParam { DATE1 = "2024-01-01", TIMWISEREPORT = 1, TIME1 = "08:30", TIME2 = "17:45" });
            string[] criteria = ((string)response["result"]["repocriteria"]).Split('|');
            Assert.Contains("08:30", criteria[3]);
            Assert.Contains("17:45", criteria[4]);

            // An unparsable time surfaces as an error status carrying the failure's details, not
            // as an exception.
            JObject badTime = await Load("Sales Collection ReportNONDMS", new ReportParam { TIMWISEREPORT = 1, TIME1 = "late", TIME2 = "17:45" });
            Assert.Equal("error", (string)badTime["status"]);
            Assert.StartsWith("Error On Loading Report.Error Details:", (string)badTime["result"]);
        }
    }
}
