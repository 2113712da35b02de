/*
 * Each test asks ReportProcessLibrary.downloadAllReportInExcelFormat for a report of the shared
 * library database as a base64 workbook. It opens the "DATA" sheet with ClosedXML and reads the
 * fixed rows: merged headers in row 2, column headers in row 3 and data from row 4. The last test
 * calls addMultipleHeaderToExcelReport directly on an empty workbook to check how runs of equal
 * headers merge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using ReportLibrary;
using Xunit;

namespace Reporting.Tests
{
    [Collection("library")]
    public class ExcelDownloadTests
    {
        /// <summary>
        /// Sent as COLUMNSETTING; its MergeHeader rows, in POSITION order, give the merged header
        /// row of the sheet.
        /// </summary>
        const string MergeHeaders = "SELECT MERGEHEADER AS MergeHeader FROM DOWNLOADMERGEHEADER WHERE REPORTNAME = 'Sales Report' ORDER BY POSITION";
        readonly LibraryDatabase database;

        public ExcelDownloadTests(LibraryDatabase database)
        {
            this.database = database;
        }

        /// <summary>
        /// The division travels in cmbname; "%" in the first test and "North" both give data, while
        /// "Nowhere" gives none.
        /// </summary>
        Task<FunctionResponse> Download(string repname, string division, string columnSetting)
        {
            reportCheck request = new reportCheck { repname = repname, cmbname = division, COLUMNSETTING = columnSetting };
            return new ReportProcessLibrary(null).downloadAllReportInExcelFormat(database.User(), request);
        }

        /// <summary>
        /// Reads cells 1 to 3 of a row as text, so an empty cell reads as "".
        /// </summary>
        static string[] Row(IXLWorksheet sheet, int row)
        {
            return Enumerable.Range(1, 3).Select(c => sheet.Cell(row, c).GetString()).ToArray();
        }

        [Fact]
        public async Task DownloadFillsTheTemplateWithHeadersAndRows()
        {
            FunctionResponse response = await Download("Sales Report", "%", MergeHeaders);

            Assert.Equal(("ok", "0"), (response.status, response.error));
            // The workbook arrives as a base64 string in result.
            IXLWorksheet sheet = new XLWorkbook(new MemoryStream(Convert.FromBase64String((string)response.result))).Worksheet("DATA");
            // "Sales" spans more than one column, so B2 is part of a merged range and C2 reads
            // empty.
            Assert.Equal(new[] { "Goods", "Sales", "" }, Row(sheet, 2));
            Assert.True(sheet.Cell(2, 2).IsMerged());
            Assert.Equal(new[] { "Item", "Quantity", "Amount" }, Row(sheet, 3));
            // Rows whose REPORTGROUP3 is 'False' stay out.
            Assert.Equal(new[] { "Green tea", "12", "96" }, Row(sheet, 4));
            // Only three rows pass the REPORTGROUP3 filter, so row 7 is already empty.
            Assert.Equal(new[] { "Coffee beans", "Rice crackers", "" }, new[] { sheet.Cell(5, 1).GetString(), sheet.Cell(6, 1).GetString(), sheet.Cell(7, 1).GetString() });
        }

        [Fact]
        public async Task WithoutMergedHeadersTheRowsFollowTheHeaders()
        {
            FunctionResponse response = await Download("Sales Report", "North", "SELECT MERGEHEADER AS MergeHeader FROM DOWNLOADMERGEHEADER WHERE 1 = 0");

            IXLWorksheet sheet = new XLWorkbook(new MemoryStream(Convert.FromBase64String((string)response.result))).Worksheet("DATA");
            // With no merge headers, row 2 stays empty and the headers and data keep rows 3 and 4.
            Assert.Equal(new[] { "", "", "" }, Row(sheet, 2));
            Assert.Equal(new[] { "Item", "Quantity", "Amount" }, Row(sheet, 3));
            Assert.Equal(new[] { "Green tea", "12", "96" }, Row(sheet, 4));
        }

        [Theory]
        [InlineData("No Such Report", "%")]
        [InlineData("Sales Report", "Nowhere")]
        public async Task NoReportOrNoRowsAnswersNoRecords(string repname, string division)
        {
            FunctionResponse response = await Download(repname, division, MergeHeaders);

            // A missing report and a report without rows both answer status "ok" with error "1"
            // and the same message.
            Assert.Equal(("ok", "1", "No records found to generate report"), (response.status, response.error, (string)response.result));
        }

        [Fact]
        public void EqualNeighbouringMergeHeadersAreMerged()
        {
            XLWorkbook workbook = new XLWorkbook();
            workbook.Worksheets.Add("DATA");
            List<ColumnSetting> settings = new[] { "A", "B", "B", "C", "C" }.Select(h => new ColumnSetting { MergeHeader = h }).ToList();

            // Headers A, B, B, C, C: each run of equal neighbours merges across row 2 and keeps
            // its text in its first cell, while the lone A stays unmerged.
            IXLWorksheet sheet = new ReportProcessLibrary(null).addMultipleHeaderToExcelReport(workbook, "Report", 1, settings, 5).Worksheet("DATA");

            string[] merged = sheet.MergedRanges.Select(r => r.RangeAddress.ToString()).ToArray();
            Assert.Contains("B2:C2", merged);
            Assert.Contains("D2:E2", merged);
            Assert.Equal(new[] { "A", "B", "", "C", "" }, Enumerable.Range(1, 5).Select(c => sheet.Cell(2, c).GetString()));
        }
    }
}
