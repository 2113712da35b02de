/*
 * Checks how getParameteDisplayName turns a parameter name and value into a display label. It
 * needs no database, so the class stays outside the shared collection.
 */
using ImsPosLibraryCore.Models;
using ReportLibrary;
using Xunit;

namespace Reporting.Tests
{
    public class ParameterLabelTests
    {
        [Fact]
        public void LabelsNoLabelAndCriteria()
        {
            ReportProcessLibrary library = new ReportProcessLibrary(null);
            FunctionResponse warehouse = library.getParameteDisplayName("WAREHOUSENAME", "Main store");
            // The label is compared exactly, including its surrounding spaces and the @ prefix.
            Assert.Equal(("ok", "  @Warehouse "), (warehouse.status, (string)warehouse.result));
            Assert.Equal("nolabel", (string)library.getParameteDisplayName("USERDISPLAYNAME", "admin").result);
            Assert.Equal("Criteria", (string)library.getParameteDisplayName("DATE1", "01-01-2024").result);
        }

        /// <summary>
        /// An empty value or "%" gives an error with an empty message. A name missing from the
        /// dictionary gives the dictionary message instead.
        /// </summary>
        [Theory]
        [InlineData("WAREHOUSENAME", "", "")]
        [InlineData("WAREHOUSENAME", "%", "")]
        [InlineData("SHELFNAME", "A1", "Please add parameter on Dictonary")]
        public void EmptyAnyOrUnknownParameterIsAnError(string name, string value, string message)
        {
            FunctionResponse response = new ReportProcessLibrary(null).getParameteDisplayName(name, value);
            Assert.Equal(("error", message), (response.status, (string)response.result));
        }
    }
}
