/*
 * Builds an Excel download of a report from a template workbook. A stored procedure returns a
 * string holding the template path, the body query and the report name, separated by "*#*". The
 * body query's rows go into a table over the template's DATA sheet, under headers taken from a
 * column-structure procedure in display order. An optional merged header row comes from column
 * settings. The workbook is returned in a FunctionResponse. DataGridHeadersChooser turns a
 * report's option parameters into a layout code, and getParameteDisplayName turns a filter name
 * into its printed label.
 */
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ImsPosLibraryCore.Models;
using ClosedXML.Excel;
using System.Linq;
using ImsPosLibraryCore.Helper;
using System;
using System.Threading.Tasks;
using ImsPosLibraryCore.DBConnection;
using ReportLibrary.Interface;

namespace ReportLibrary
{
    public partial class ReportProcessLibrary : IReportLibraryService
    {       
        /// <summary>
        /// Returns a layout code chosen from the report's option parameters. The two-flag reports
        /// give "00" to "11", the ledger reports and Trial Balance give the raw option value, and
        /// any other report name gives "default". An exception from a Get call is swallowed, so
        /// reportType keeps whatever it held when the call threw.
        /// </summary>
        private string DataGridHeadersChooser(DynamicParameters Parameters,string ReportName)
        {
            string reportType = "default";
            try
            {
                switch (ReportName)
                {
                    case "Account Ledger":
                        reportType = Parameters.Get<string>("@OPT_SHOWSUMMARY_REPORT");
                        break;
                    case "Party Ledger":
                        reportType = Parameters.Get<string>("@OPT_SHOWSUMMARY_REPORT");
                        break;
                    case "Debtors Report":
                        string optTreeDebtorsReport = Parameters.Get<string>("@OPT_TREE");
                        // The ageing flag is read as a long and turned into text so it can be
                        // compared with "0" and "1" like the tree option. For example, OPT_TREE
                        // "1" with ageing 0 gives "10". A value other than 0 or 1 matches no
                        // branch and leaves "default".
                        string agereportvar = Parameters.Get<long>("@CHK_SHOWAGEINGREPORT").ToString();
                        if (optTreeDebtorsReport == "0" && agereportvar == "0")
                        {
                            reportType = "00";
                        }
                        else if (optTreeDebtorsReport == "0" && agereportvar == "1")
                        {
                            reportType = "01";
                        }
                        else if (optTreeDebtorsReport == "1" && agereportvar == "0")
                        {
                            reportType = "10";
                        }
                        else if (optTreeDebtorsReport == "1" && agereportvar == "1")
                        {
                            reportType = "11";
                        }
                        break;
                    case "Creditors Report":
                        string opttree = Parameters.Get<string>("@OPT_TREE");
                        string ageing = Parameters.Get<long>("@CHK_SHOWAGEINGREPORT").ToString();
                        if (opttree == "0" && ageing == "0")
                        {
                            reportType = "00";
                        }
                        else if (opttree == "0" && ageing == "1")
                        {
                            reportType = "01";
                        }
                        else if (opttree == "1" && ageing == "0")
                        {
                            reportType = "10";
                        }
                        else if (opttree == "1" && ageing == "1")
                        {
                            reportType = "11";
                        }
                        break;
                    case "Balance Sheet":
                        string summaryReport=Parameters.Get<string>("@OPT_SHOWSUMMARY_REPORT");
                        string verticalReport= Parameters.Get<string>("@OPT_ISVERTICAL_REPORT");
                        // Only the vertical flag affects the code here. Summary "1" with vertical
                        // "0" still gives "00", and summary "1" with vertical "1" gives "01".
                        if (summaryReport == "0" && verticalReport == "0")
                        {
                            reportType = "00";
                        }
                        else if (summaryReport == "0" && verticalReport == "1")
                        {
                            reportType = "01";
                        }
                        else if (summaryReport == "1" && verticalReport == "0")
                        {
                            reportType = "00";
                        }
                        else if (summaryReport == "1" && verticalReport == "1")
                        {
                            reportType = "01";
                        }
                        break;
                    case "Trial Balance":
                        // The option value is returned as it is, so whatever the caller put in
                        // @OPT_LEDGERWISE becomes the layout code.
                        reportType = Parameters.Get<string>("@OPT_LEDGERWISE");
                        break;
                    case "Profit & Loss Report":
                        string SummaryReportPL = Parameters.Get<string>("@OPT_SHOWSUMMARY_REPORT");
                        string VerticalReportPL = Parameters.Get<string>("@OPT_ISVERTICAL_REPORT");
                        // As with the Balance Sheet, only the vertical flag decides between "00"
                        // and "01".
                        if (SummaryReportPL == "0" && VerticalReportPL == "0")
                        {
                            reportType = "00";
                        }
                        else if (SummaryReportPL == "0" && VerticalReportPL == "1")
                        {
                            reportType = "01";
                        }
                        else if (SummaryReportPL == "1" && VerticalReportPL == "0")
                        {
                            reportType = "00";
                        }
                        else if (SummaryReportPL == "1" && VerticalReportPL == "1")
                        {
                            reportType = "01";
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
            // This is reached after a swallowed exception too. A null read from a parameter (for
            // example an unset @OPT_SHOWSUMMARY_REPORT) returns the fallback string here rather
            // than null.
            if (reportType != null)
                return reportType;
            else
                return "defaullt";
        }
        /// <summary>
        /// One connection serves every query. On success the result is error "0" with the workbook
        /// in result. Both "nothing found" paths return error "1" but still status "ok", so callers
        /// must check error as well as status.
        /// </summary>
        public async Task<FunctionResponse> downloadAllReportInExcelFormat(ConnectingUser conUser, ERPServer.DataAccess.reportCheck param)
        {
            // The connection string is picked by the user's database name.
            string connectionString = sqlDbConnection.GetConnectionString(conUser.databasename);

            using (var connection = new SqlConnection(connectionString))
            {
                // Dapper passes the reportCheck's public properties as the procedure's parameters.
                // The result is a dynamic row, or null when the procedure returns no row.
                var data = await connection.QueryFirstOrDefaultAsync(
                    "sproc_Report_Download_GetAllReport",
                    param,
                    commandType: CommandType.StoredProcedure
                );

                if (data != null)
                {
                    // ReportPath must have at least three "*#*"-separated parts. For example,
                    // "a*#*b*#*c" gives path a, query b and name c. With fewer parts, the index
                    // lookups below throw IndexOutOfRangeException.
                    var splitValue = data.ReportPath
                        .Split(new[] { "*#*" }, StringSplitOptions.None);

                    string filePath = splitValue[0];
                    string bodyQuery = splitValue[1];
                    string reportName = splitValue[2];

                    // load excel
                    using XLWorkbook workbook = new XLWorkbook(filePath);
                    // The template needs a DATA sheet with content, because its used range becomes
                    // the table further down.
                    var worksheet = workbook.Worksheet("DATA");

                    if (worksheet == null)
                    {
                        worksheet = workbook.Worksheets.Add("DATA");
                    }

                    // The body query runs with the same param object, and only the first result
                    // table is used below.
                    DataSet mDataSet = await connection.ExecuteDataSetQueryAsync(
                        bodyQuery,
                        param
                    );

                    // An empty result returns before the column queries run, so those queries only
                    // run when there is data to write.
                    if (mDataSet.Tables[0].Rows.Count == 0)
                    {
                        return new FunctionResponse
                        {
                            error = "1",
                            status = "ok",
                            result = "No records found to generate report"
                        };
                    }

                    // COLUMNSETTING is SQL text supplied by the caller and run as it is. Each row
                    // it returns becomes one merge-header entry, in the order the query gives.
                    var columnSettings = await connection.QueryAsync<ERPServer.DataAccess.ColumnSetting>(param.COLUMNSETTING);

                    // The structure rows give each column's name, caption, width, type and
                    // displayorder. The sort below converts displayorder with Convert.ToInt16, so
                    // a non-numeric value throws FormatException and a value over 32767 throws
                    // OverflowException.
                    var structure = await connection.QueryAsync<ERPServer.DataAccess.ColumnStructure>(
                        "sproc_Report_Download_GetColumnStructure",
                        param,
                        commandType: CommandType.StoredProcedure
                    );

                    // Columns are written in display order.
                    List<ERPServer.DataAccess.ColumnStructure> reportFormats = structure
                        .OrderBy(opt => Convert.ToInt16(opt.displayorder))
                        .Select(opt => new ERPServer.DataAccess.ColumnStructure()
                        {
                            columnname = opt.columnname,
                            displayname = opt.displayname,
                            width = opt.width,
                            columnType = opt.columnType
                        }).ToList();

                    // The first row of the sheet's used range becomes the table's header row, and
                    // the table spans every used column of the template.
                    IXLTable table = worksheet.RangeUsed().AsTable();

                    // header formatting
                    for (int j = 0; j < reportFormats.Count; j++)
                    {
                        // Headers are placed by position: column j+1 gets the j-th display name,
                        // overwriting any header text in the template.
                        table.HeadersRow().Cell(j + 1).Value = reportFormats[j].displayname;
                        table.HeadersRow().Cell(j + 1).Style.Font.SetBold();
                        table.HeadersRow().Cell(j + 1).Style.Fill.BackgroundColor = XLColor.Tan;
                        table.HeadersRow().Cell(j + 1).Style.Border.RightBorder = XLBorderStyleValues.Thin;
                        table.HeadersRow().Cell(j + 1).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                        table.HeadersRow().Cell(j + 1).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                        table.HeadersRow().Cell(j + 1).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    }

                    // A merged header row is added only when the settings query returned at least
                    // one row.
                    if (columnSettings?.Count() > 0)
                    {
                        // Passing row 1 makes the merge headers go on sheet row 2, with borders
                        // reaching row 3. The count is given so that all those columns get the
                        // header fill.
                        addMultipleHeaderToExcelReport(workbook, reportName, 1, columnSettings.ToList(), columnSettings?.Count() ?? 0);
                    }

                    table.ShowRowStripes = false;
                    workbook.Style.Font.FontName = "Lotus";

                    // load data rows
                    DataRow[] splitted = mDataSet.Tables[0].Select("REPORTGROUP3 <> 'False'");

                    // Table row 1 is the header row, so the data starts at row 2.
                    int i = 2;

                    // The Select filter drops rows whose REPORTGROUP3 is 'False'. The result table
                    // must have a REPORTGROUP3 column, or Select throws.
                    foreach (DataRow row in splitted)
                    {
                        for (int j = 0; j < reportFormats.Count; j++)
                        {
                            // Every structure columnname must be a column of the result table, or
                            // the indexer throws ArgumentException.
                            table.Row(i).Cell(j + 1).Value = row[reportFormats[j].columnname];

                            table.Row(i).Cell(j + 1).Style.Border.RightBorder = XLBorderStyleValues.Thin;
                            table.Row(i).Cell(j + 1).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                            table.Row(i).Cell(j + 1).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                            table.Row(i).Cell(j + 1).Style.Border.BottomBorder = XLBorderStyleValues.Thin;

                            // Only the exact type "alignleft" aligns left. Every other type, null
                            // included, is centred.
                            if (reportFormats[j].columnType == "alignleft")
                                table.Row(i).Cell(j + 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                            else
                                table.Row(i).Cell(j + 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                        }
                        // When the loop ends, i is one past the last written row. For example, 3
                        // data rows leave i at 5.
                        i++;
                    }

                    worksheet.Rows().AdjustToContents();
                    worksheet.Columns().AdjustToContents();

                    // Covers sheet rows 1 to i in columns B to E, which is the written area plus
                    // one row.
                    if (worksheet.Range(1, 2, i, 5).GetDataValidation() != null)
                        worksheet.Range(1, 2, i, 5).GetDataValidation().Clear();

                    // reorder
                    var names = structure
                        .OrderBy(opt => Convert.ToInt16(opt.displayorder))
                        .Select(opt => opt.columnname)
                        .ToArray();

                    SetColumnsOrder(table.AsNativeDataTable(), names);

                    // result holds whatever getWorkBookToByte returns. The example caller reads it
                    // as Base64 text.
                    return new FunctionResponse()
                    {
                        result = getWorkBookToByte(workbook),
                        error = "0",
                        status = "ok",
                        message = "Report result"
                    };
                }
                else
                {
                    // A null row from the first procedure gives the same reply as an empty result
                    // table.
                    return new FunctionResponse
                    {
                        error = "1",
                        status = "ok",
                        result = "No records found to generate report"
                    };
                }
            }
        }
        /// <summary>
        /// Moves each named column to position 0, 1, 2 and so on in turn. The named columns end up
        /// first in array order, and the rest keep their relative order after them. For example,
        /// columns [A,B,C] with names [C,A] become [C,A,B] then stay [C,A,B]. A name that is not in
        /// the table makes Columns[name] null and throws. The table is changed in place and
        /// returned.
        /// </summary>
        public static System.Data.DataTable SetColumnsOrder(System.Data.DataTable table, string[] columnNames)
        {
            int columnIndex = 0; 
            foreach (var columnName in columnNames)
            {
                table.Columns[columnName].SetOrdinal(columnIndex);
                columnIndex++;
            }
            return table;
        }
        /// <summary>
        /// Writes merge headers on sheet row row+1, one setting per column, left to right. i is the
        /// current column, and c is where the current run of equal MergeHeader values began.
        /// Consecutive equal values are merged from c to i, while a value that repeats after a
        /// different one starts a new run. For example, [Sales, Sales, Tax] writes Sales in column
        /// 1, merges columns 1 to 2, then writes Tax in column 3. Any exception is rethrown as a
        /// plain Exception carrying only its message.
        /// </summary>
        public IXLWorkbook addMultipleHeaderToExcelReport(XLWorkbook wb, String reportname, int row, List<ERPServer.DataAccess.ColumnSetting> columnSetting, int columnNumber)
        {
            try
            {
                var worksheet = wb.Worksheet("DATA");
                var i = 1;
                var c = 1;
                string mergevalue = String.Empty;
                var mergerowheader = row + 1;
                foreach (ERPServer.DataAccess.ColumnSetting k in columnSetting)
                {
                    if (i > 1)
                    {
                        if (mergevalue == k.MergeHeader)
                        {
                            // The range runs from the start of the run to the current column, so
                            // each equal neighbour widens the merge by one cell.
                            worksheet.Range(worksheet.Cell(mergerowheader, c), worksheet.Cell(mergerowheader, i)).Merge();
                            worksheet.Range(worksheet.Cell(mergerowheader, c), worksheet.Cell(mergerowheader, i)).Style.Border.RightBorder = XLBorderStyleValues.Thin;
                            worksheet.Range(worksheet.Cell(mergerowheader, c), worksheet.Cell(mergerowheader, i)).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                            worksheet.Range(worksheet.Cell(mergerowheader, c), worksheet.Cell(mergerowheader, i)).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                            worksheet.Range(worksheet.Cell(mergerowheader, c), worksheet.Cell(mergerowheader, i)).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                            // These corners span rows mergerowheader+1 and mergerowheader, so the
                            // borders cover both header rows of the run.
                            worksheet.Range(worksheet.Cell(mergerowheader + 1, c), worksheet.Cell(mergerowheader, i)).Style.Border.RightBorder = XLBorderStyleValues.Thin;
                            worksheet.Range(worksheet.Cell(mergerowheader + 1, c), worksheet.Cell(mergerowheader, i)).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                            worksheet.Range(worksheet.Cell(mergerowheader + 1, c), worksheet.Cell(mergerowheader, i)).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                            worksheet.Range(worksheet.Cell(mergerowheader + 1, c), worksheet.Cell(mergerowheader, i)).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                        }
                        else
                        {
                            // A new value starts a new run at this column. It is only written
                            // here, and it gets merged and bordered only when the next setting
                            // repeats it.
                            c = i;
                            mergevalue = k.MergeHeader;
                            worksheet.Cell(mergerowheader, i).Value = k.MergeHeader;
                        }

                    }
                    else
                    {
                        // For the first setting, c and i are both 1, so the merge and borders
                        // cover a single column.
                        mergevalue = k.MergeHeader;
                        worksheet.Cell(mergerowheader, i).Value = k.MergeHeader;
                        worksheet.Range(worksheet.Cell(mergerowheader, c), worksheet.Cell(mergerowheader, i)).Merge();
                        worksheet.Range(worksheet.Cell(mergerowheader, c), worksheet.Cell(mergerowheader, i)).Style.Border.RightBorder = XLBorderStyleValues.Thin;
                        worksheet.Range(worksheet.Cell(mergerowheader, c), worksheet.Cell(mergerowheader, i)).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                        worksheet.Range(worksheet.Cell(mergerowheader, c), worksheet.Cell(mergerowheader, i)).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                        worksheet.Range(worksheet.Cell(mergerowheader, c), worksheet.Cell(mergerowheader, i)).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                        worksheet.Range(worksheet.Cell(mergerowheader + 1, c), worksheet.Cell(mergerowheader, i)).Style.Border.RightBorder = XLBorderStyleValues.Thin;
                        worksheet.Range(worksheet.Cell(mergerowheader + 1, c), worksheet.Cell(mergerowheader, i)).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                        worksheet.Range(worksheet.Cell(mergerowheader + 1, c), worksheet.Cell(mergerowheader, i)).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                        worksheet.Range(worksheet.Cell(mergerowheader + 1, c), worksheet.Cell(mergerowheader, i)).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    }
                    i++;
                }
                // columnNumber bounds the styling, and at the only call it equals the number of
                // settings.
                worksheet.Row(mergerowheader).Cells(1, columnNumber).Style.Font.SetBold();
                worksheet.Row(mergerowheader).Cells(1, columnNumber).Style.Fill.BackgroundColor = XLColor.Tan;
                worksheet.Row(mergerowheader + 1).Cells(1, columnNumber).Style.Fill.BackgroundColor = XLColor.Tan;
                worksheet.Rows().AdjustToContents();
                worksheet.Columns().AdjustToContents();
                return wb;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns status "ok" with the label only when parameterName is a key and value is neither
        /// "" nor "%". Keys are case-sensitive, so "DATE", "DATE1" and "date" are separate entries.
        /// Labels are returned exactly as stored, including their padding and "nolabel". The
        /// dictionary is rebuilt on every call.
        /// </summary>
        public FunctionResponse getParameteDisplayName(string parameterName, dynamic value) {
            try
            {
                Dictionary<string, dynamic> dictonary = new Dictionary<string, dynamic>();
                dictonary.Add("DATE1", "Criteria");
                dictonary.Add("DATE", "@As On Dated ");
                dictonary.Add("date", "Criteria");
                dictonary.Add("DIVISIONNAME","  @Division ");
                dictonary.Add("WAREHOUSENAME", "  @Warehouse ");
                dictonary.Add("RATEGROUPDISPLAYNAME", " @RateGroup ");
                dictonary.Add("RATETYPEDISPLAYNAME", " @RateType ");
                dictonary.Add("ITEMGROUPNAME", "  @Item Group ");
                dictonary.Add("CATEGORYNAME", "  @Category ");
                dictonary.Add("ITEMTYPENAME", "  @Item Type ");
                dictonary.Add("SUPPLIERDISPLAYNAME", "  @Supplier ");
                dictonary.Add("ITEMNAME", "  @Item ");
                dictonary.Add("CUSTOMERDISPLAYNAME", "  @Customer  ");
                dictonary.Add("REPORTOPTIONDISPLAYNAME", "nolabel");
                dictonary.Add("SHOWITEMDETAILDISPLAY", "nolabel");
                dictonary.Add("INCLUDERETURNDISPLAYNAME", "nolabel");
                dictonary.Add("SUMMARYREPORTDISPLAYNAME", "nolabel");
                dictonary.Add("USERDISPLAYNAME", "nolabel");
                dictonary.Add("TERMINALDISPLAYNAME", "nolabel");
                dictonary.Add("TIME1DISPLAY", " @From " );
                dictonary.Add("TIME2DISPLAY", " @To ");
                dictonary.Add("FROMWAREHOUSENAME", " @F/W ");
                dictonary.Add("TOWAREHOUSENAME", " @T/W ");
                dictonary.Add("SALESMANDISPLAYNAME", "@Salesman Name");
                if (dictonary.ContainsKey(parameterName))
                {
                    // value is dynamic, so a non-string value such as an int has no == with a
                    // string. That throws at run time and ends in the catch below.
                    if (value == "" || value == "%")
                    {
                        // An empty or "%" filter gives status "error" with an empty result, so no
                        // label is shown for it.
                        return new FunctionResponse() { status = "error", result = "" };
                    }
                    else { 
                    return new FunctionResponse() { status = "ok", result = dictonary[parameterName] };
                    }

                }
                else
                {
                    // An unknown name is reported with a message in result rather than by
                    // throwing.
                    return new FunctionResponse() { status = "error", result = "Please add parameter on Dictonary" };
                }
            }catch(Exception ex)
            {
                // The status here is "erro", which differs from the "error" of the other failure
                // paths.
                return new FunctionResponse() { status = "erro", result = ex.Message };

            }
        }
    }
}
