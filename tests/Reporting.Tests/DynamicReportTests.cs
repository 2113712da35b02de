/*
 * Each test sends a reportCheck to ReportProcessLibrary.GetReportsDynamically through Report and
 * turns the answer into a JObject. It then checks the status, the "source" row sets, the P_ header
 * values and the "columntitle" layouts for master, grouped and detailed. Columns flattens a layout
 * to one field per column, so whole layouts compare as plain arrays. The expected rows, titles and
 * layouts hold only for the rows and settings in the shared library database.
 */
using System.Linq;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using Newtonsoft.Json.Linq;
using ReportLibrary;
using Xunit;

namespace Reporting.Tests
{
    /// <summary>
    /// xUnit hands LibraryDatabase to the constructor as the fixture of the "library" collection
    /// and runs the classes of that collection one after another, so they share its data.
    /// </summary>
    [Collection("library")]
    public class DynamicReportTests
    {
        readonly LibraryDatabase database;

        public DynamicReportTests(LibraryDatabase database)
        {
            this.database = database;
        }

        /// <summary>
        /// Every request fixes priceType MRP and calculationtype NET; by default it asks for the
        /// detailed action for division North. FromObject lets the tests read the answer by its
        /// JSON names whatever type the library returns.
        /// </summary>
        async Task<JObject> Report(string repname, string action = "detailed", string rparam = "{\"DIVISION\":\"North\"}")
        {
            reportCheck request = new reportCheck { repname = repname, actionname = action, Rparam = rparam, priceType = "MRP", calculationtype = "NET" };
            return JObject.FromObject(await new ReportProcessLibrary(null).GetReportsDynamically(database.User(), request));
        }

        /// <summary>
        /// Reads one field from each column entry in layout order, MappingName unless another field
        /// is named.
        /// </summary>
        static string[] Columns(JToken layout, string field = "MappingName")
        {
            return layout.Select(c => (string)c[field]).ToArray();
        }

        [Fact]
        public async Task DetailedReportAnswersLayoutsRowsAndHeaderValues()
        {
            JObject response = await Report("Sales Report");

            Assert.Equal("ok", (string)response["status"]);
            JToken result = response["result"];
            Assert.Equal(new[] { "Green tea", "Coffee beans", "Rice crackers" }, result["source"]["detailed"].Select(r => (string)r["ITEMNAME"]));
            // The title joins the request's price type and calculation type: MRP and NET give
            // "Sales MRP NET".
            Assert.Equal((104, 2, "Sales MRP NET", "2000-01-01"), ((int)result["P_LASTVOUCHERNO"], (int)result["P_BRANCHCODEPK"], (string)result["P_REPORTTITLE"], (string)result["P_FROMDATE"]));
            // A header value with no data comes back as JSON null, which casts to a null string.
            Assert.Null((string)result["P_FYEND"]);
            // Configured columns in position order, hidden ones dropped from master only.
            Assert.Equal(new[] { "ITEMNAME", "AMOUNT", "QTY" }, Columns(result["columntitle"]["master"]));
            Assert.Equal(new[] { "Item", "Amount", "Quantity" }, Columns(result["columntitle"]["master"], "ColHeader"));
            Assert.Equal("Goods", (string)result["columntitle"]["master"][0]["ColGroup"]);
            // The grouped layout keeps all five columns, including BILLDATE and ITEMGROUP, which
            // the master layout leaves out.
            Assert.Equal(new[] { "BILLDATE", "ITEMNAME", "ITEMGROUP", "AMOUNT", "QTY" }, Columns(result["columntitle"]["grouped"]));
            // The unconfigured BILLDATE is renumbered from 999 and placed last.
            JToken detailed = result["columntitle"]["detailed"];
            Assert.Equal(new[] { "ITEMNAME", "ITEMGROUP", "AMOUNT", "QTY", "BILLDATE" }, Columns(detailed));
            Assert.Equal((999, 100, "dynamic"), ((int)detailed[4]["ColPosition"], (int)detailed[4]["Size"], (string)detailed[4]["HeaderOption"]));
            // A configured column carries no HeaderOption; only the renumbered one is marked
            // "dynamic".
            Assert.Null((string)detailed[0]["HeaderOption"]);
        }

        [Fact]
        public async Task GroupedReportAddsTheSecondResultSet()
        {
            JToken source = (await Report("Sales Report", "grouped"))["result"]["source"];

            Assert.Equal(3, source["detailed"].Count());
            // The grouped set has one row per item group, with quantities 17 and 8 for the three
            // detailed rows.
            Assert.Equal(new[] { ("Beverages", 17), ("Snacks", 8) }, source["grouped"].Select(r => ((string)r["ITEMGROUP"], (int)r["QTY"])));

            // A procedure with no second result set: the grouped fetch fails and that is the answer.
            JObject noSummary = await Report("Debtors Report", "grouped", "{\"OPT_TREE\":\"0\",\"CHK_SHOWAGEINGREPORT\":1,\"D1\":\"30\",\"D2\":\"60\",\"D3\":\"90\",\"D4\":\"120\"}");
            // The outer answer and the nested one both carry status "error", and the message sits
            // one level down under result.result.
            Assert.Equal(("error", "error"), ((string)noSummary["status"], (string)noSummary["result"]["status"]));
            Assert.StartsWith("Error on getting grouped report data.", (string)noSummary["result"]["result"]);
        }

        [Fact]
        public async Task UnconfiguredLayoutNumbersDetailedColumnsOnly()
        {
            JToken columns = (await Report("Plain Report"))["result"]["columntitle"];

            // With no layout configured, master lists the columns in the procedure's order, each
            // with position 0, size 100 and Visible 0.
            Assert.Equal(new[] { "BILLDATE", "ITEMGROUP", "ITEMNAME", "QTY", "AMOUNT" }, Columns(columns["master"]));
            Assert.All(columns["master"], c => Assert.Equal((0, 100, 0), ((int)c["ColPosition"], (int)c["Size"], (int)c["Visible"])));
            // Detailed columns alone are numbered 1 to 5 and made visible; grouped stays the same
            // as master.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, columns["detailed"].Select(c => (int)c["ColPosition"]));
            Assert.All(columns["detailed"], c => Assert.Equal(1, (int)c["Visible"]));
            Assert.Equal(Columns(columns["master"]), Columns(columns["grouped"]));
        }

        [Fact]
        public async Task DynamicColumnsStayOutOfTheMasterLayout()
        {
            JToken columns = (await Report("Dynamic Report"))["result"]["columntitle"];

            // Only BILLDATE and ITEMGROUP reach master, although detailed holds all five columns.
            Assert.Equal(new[] { "BILLDATE", "ITEMGROUP" }, Columns(columns["master"]));
            Assert.Equal(5, columns["detailed"].Count());
        }

        [Fact]
        public async Task AgeingHeadersComeFromTheDayBands()
        {
            JToken master = (await Report("Debtors Report", rparam: "{\"OPT_TREE\":\"0\",\"CHK_SHOWAGEINGREPORT\":1,\"D1\":\"30\",\"D2\":\"60\",\"D3\":\"90\",\"D4\":\"120\"}"))["result"]["columntitle"]["master"];

            // The bands D1 to D4 give the headers: below D1 is "<30DAYS", each neighbouring pair
            // such as 30 and 60 gives ">= 30& < 60DAYS", and D4 = 120 gives "> =120DAYS".
            Assert.Equal(new[] { "Party", "<30DAYS", ">= 30& < 60DAYS", ">= 60& < 90DAYS", ">= 90& < 120DAYS", "> =120DAYS" }, Columns(master, "ColHeader"));
        }

        /// <summary>
        /// OPT_SHOWSUMMARY_REPORT and OPT_ISVERTICAL_REPORT choose which configured layout answers,
        /// seen by its first master header; an empty parameter object gives the "Any item" layout.
        /// </summary>
        [Theory]
        [InlineData("Account Ledger", "{\"OPT_SHOWSUMMARY_REPORT\":\"1\"}", "Summary item")]
        [InlineData("Account Ledger", "{}", "Any item")]
        [InlineData("Balance Sheet", "{\"OPT_SHOWSUMMARY_REPORT\":\"1\",\"OPT_ISVERTICAL_REPORT\":\"0\"}", "Horizontal item")]
        [InlineData("Balance Sheet", "{\"OPT_SHOWSUMMARY_REPORT\":\"0\",\"OPT_ISVERTICAL_REPORT\":\"1\"}", "Vertical item")]
        public async Task HeaderOptionChoosesTheConfiguredLayout(string repname, string rparam, string header)
        {
            Assert.Equal(header, (string)(await Report(repname, rparam: rparam))["result"]["columntitle"]["master"][0]["ColHeader"]);
        }

        [Fact]
        public async Task UnknownReportOrFailingProcedureIsAnError()
        {
            JObject unknown = await Report("No Such Report");
            // An unknown name answers with a plain string as result, not an object.
            Assert.Equal(("error", "Query Not Found"), ((string)unknown["status"], (string)unknown["result"]));

            // The failed fetch adds no "detailed" rows, so the layout lookup fails and the outer
            // error answer replaces the procedure's error.
            JObject broken = await Report("Broken Report");
            Assert.Equal("error", (string)broken["status"]);
            Assert.StartsWith("Error on getting report source and location.", (string)broken["result"]);

            // Ageing headers without their day bands: the layout fails, the header values stay.
            JObject noBands = await Report("Debtors Report", rparam: "{\"OPT_TREE\":\"0\",\"CHK_SHOWAGEINGREPORT\":1}");
            // The answer nests three deep: the outer result keeps header values such as
            // P_ACCOUNTINGYEARPK = 2024, and the layout error sits in result.result.result.
            Assert.Equal(("error", 2024), ((string)noBands["status"], (int)noBands["result"]["P_ACCOUNTINGYEARPK"]));
            Assert.StartsWith("Error on getting report column.", (string)noBands["result"]["result"]["result"]);
        }
    }
}
