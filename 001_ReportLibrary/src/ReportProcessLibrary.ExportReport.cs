/*
 * Builds an Excel workbook from a report's data, fetched through GetReportsDynamically, with
 * ClosedXML. The method picks the visible columns from the report headers and keeps only those
 * columns, in header order, in both the detail and total tables. It then writes a single DATA
 * sheet from top to bottom: a title, a merged block of company details, the parameter summary, a
 * header row, the detail rows and the total rows. Row positions are tracked in one running
 * rowIndex, so each section's placement depends on the ones written before it. The workbook, or an
 * exception message, is returned in a FunctionResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data;
using Newtonsoft.Json;
using System.Dynamic;
using System.Data.SqlClient;
using ERPServer.DataAccess;
using ClosedXML.Excel;
using ReportLibrary.Interface;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.Helper;

namespace ReportLibrary
{
    public partial class ReportProcessLibrary : IReportLibraryService
    {
        /// <summary>
        /// Returns status "ok" with the XLWorkbook as result; the caller must save or stream it.
        /// </summary>
        public async Task<FunctionResponse> _exportReport(UserConnectionString conUser, reportParam param)
        {
            try
            {
                var wb = new XLWorkbook();
                StringBuilder sbReportParam = new StringBuilder();

                // Everything below reads this dynamic result: headers, allHeaders, AllRep_Headers,
                // data, totalRowData, reportmasterDetail and Criteria.
                dynamic dynamicReport = (await GetReportsDynamically(conUser, param)).result;

                var dtHeaders = dynamicReport.headers;

                List<object> AllRep_Headers = new List<object>(dynamicReport.AllRep_Headers);

                if (dynamicReport.reportmasterDetail.HASDYNAMICCOLUMNS == 1)
                {
                    dtHeaders = dynamicReport.allHeaders;
                }
                else
                {
                    dtHeaders = dynamicReport.headers;
                }
                var dtTotalRowData = dynamicReport.totalRowData;

                List<object> lstData = new List<object>(dynamicReport.data);
                // A JSON round trip turns the list of dynamic rows into a DataTable, with one
                // column per property name.
                DataTable dtDynamicData = (DataTable)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(lstData), (typeof(DataTable)));

                var serializerSetting = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                List<object> totalRowsData = new List<object>(dynamicReport.totalRowData);
                // Each total row is treated as a string-keyed dictionary, and entries under the
                // empty key are removed from it.
                totalRowsData.ForEach(x => HelperStaticClass.RemoveAll<string, object>(x as IDictionary<string, object>, ""));

                // Null values are skipped when serializing, and any remaining "":null, text is cut
                // out before the JSON is parsed into the totals table.
                var totalRowJson = JsonConvert.SerializeObject(dtTotalRowData, serializerSetting).Replace("\"\":null,", "");
                DataTable dtTotalDatas = (DataTable)JsonConvert.DeserializeObject(totalRowJson, typeof(DataTable), serializerSetting);

                var ws = wb.Worksheets.Add("DATA");

                List<string[]> dHeaderMain = new List<string[]>();
                List<string[]> dHeaderNewMain = new List<string[]>();

                string[] dHeader;
                string[] dHeaderNew;
                string[] dHeaderGroup;

                if (dynamicReport.reportmasterDetail.HASDYNAMICCOLUMNS == 1)
                {
                    // Array size is the header count minus the hidden ones in AllRep_Headers;
                    // hidden headers are skipped in both passes below.
                    List<object> hiddenHeaders = AllRep_Headers.Where(x => ((dynamic)x).Visible == 0).ToList();

                    // Each of the three arrays gets one slot per header that will be written. i
                    // below indexes all three together, so each slot holds a caption, a mapping
                    // name and a group for the same column.
                    dHeader = new string[dtHeaders.Count - hiddenHeaders.Count];
                    dHeaderNew = new string[dtHeaders.Count - hiddenHeaders.Count];
                    dHeaderGroup = new string[dtHeaders.Count - hiddenHeaders.Count];
                }
                else
                {
                    dHeader = new string[dtHeaders.Count];
                    dHeaderNew = new string[dtHeaders.Count];
                    dHeaderGroup = new string[dtHeaders.Count];
                }

                int i = 0;

                if (dynamicReport.reportmasterDetail.HASDYNAMICCOLUMNS == 1)
                {
                    foreach (dynamic item in dynamicReport.headers)
                    {
                        if (item.Visible == 1)
                        {
                            dHeader[i] = item.ColHeader;
                            dHeaderNew[i] = item.MappingName;
                            dHeaderGroup[i] = item.ColGroup;
                            i++;
                        }
                    }
                    // Second pass adds the visible dynamic columns after the visible static ones,
                    // so static columns always come first in the sheet.
                    foreach (dynamic item in dtHeaders)
                    {
                        if ((item.MappingName.Contains("~") || item.HeaderOption == "dynamic") && item.Visible == 1)
                        {
                            dHeader[i] = item.ColHeader;
                            dHeaderNew[i] = item.MappingName;
                            dHeaderGroup[i] = item.ColGroup;
                            i++;
                        }
                    }
                }
                else
                {
                    foreach (dynamic dr in dtHeaders)
                    {
                        if (dr.Visible == 1)
                        {
                            dHeader[i] = dr.ColHeader;
                            dHeaderNew[i] = dr.MappingName;
                            dHeaderGroup[i] = dr.ColGroup;
                            i++;
                        }
                    }
                }

                // InsertData writes each array in this list as one sheet row, so the sheet gets a
                // single row of captions.
                dHeaderMain.Add(dHeader);
                dHeaderNewMain.Add(dHeaderGroup);

                List<DataColumn> colsList = new List<DataColumn>();

                foreach (DataColumn col in dtDynamicData.Columns)
                {
                    colsList.Add(col);
                }
                // The loop walks a copy of the columns because removing from Columns while
                // enumerating it would throw.
                foreach (System.Data.DataColumn col in colsList.ToList())
                {
                    if (!dHeaderNew.Contains(col.ToString()))
                    {
                        dtDynamicData.Columns.Remove(col.ToString());
                    }
                }


                // SetColumnsOrder is given the mapping names, so data columns line up under the
                // captions written from dHeader.
                dtDynamicData = SetColumnsOrder(dtDynamicData, dHeaderNew);

                // Missing total columns are added as empty strings so the totals line up with the
                // data columns. They are added only inside the row loop, so a totals table with no
                // rows gets no new columns.
                foreach (string cols in dHeaderNew)
                {
                    foreach (DataRow rows in dtTotalDatas.Rows)
                    {
                        if (!dtTotalDatas.Columns.Contains(cols))
                        {
                            dtTotalDatas.Columns.Add(cols, typeof(string));
                            rows[cols] = string.Empty;
                        }
                    }
                }

                List<DataColumn> colsList2 = new List<DataColumn>();

                foreach (DataColumn col in dtTotalDatas.Columns)
                {
                    colsList2.Add(col);
                }
                foreach (System.Data.DataColumn col in colsList2.ToList())
                {
                    if (!dHeaderNew.Contains(col.ToString()))
                    {
                        dtTotalDatas.Columns.Remove(col.ToString());
                    }
                }


                dtTotalDatas = SetColumnsOrder(dtTotalDatas, dHeaderNew);

                // Report parameters are read as a name-to-value dictionary. A parameter whose
                // display-name lookup has a status other than "ok" is left out of the summary
                // line.
                dynamic param_Datas = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(param.reportparam));
                foreach (var item in param_Datas.Keys)
                {
                    FunctionResponse displayName = getParameteDisplayName(item, param_Datas[item]);
                    if (displayName.status=="ok")
                    {
                        if (displayName.result == "nolabel")
                            sbReportParam.Append($" {param_Datas[item]} ");
                        else if (displayName.result == "Criteria")
                            sbReportParam.Append($"{dynamicReport.Criteria}");
                        else
                            sbReportParam.Append($"{displayName.result}: {param_Datas[item]} ");
                    }
                }

                int rowIndex = 1;
                int colIndex = 1;
                dynamic columns = param.columnSetting;
                // This count of columnSetting entries sets the width of every merge and tan fill,
                // independent of how many visible headers were found.
                int totalHeaderColumns = new List<object>(columns).ToList().Count();
                ws.Cell(rowIndex, colIndex).Value = param.REPORTDISPLAYNAME;
                ws.Cell(rowIndex, colIndex).Style.Font.Bold = true;
                ws.Cell(rowIndex, colIndex).Style.Font.FontSize = 14;
                ws.Cell(rowIndex, colIndex).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                ws.Cell(rowIndex, colIndex).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                ws.Range(ws.Cell(rowIndex, colIndex), ws.Cell(rowIndex, totalHeaderColumns)).Merge();
                // rowIndex becomes 4, the last row of the company block merged below.
                rowIndex = rowIndex + 3;

                ws.Cell(2, colIndex).RichText
                    .AddText($"CompanyName : {conUser.userProfile.CompanyInfo.NAME}")
                    .SetBold();
                ws.Cell(2, colIndex).RichText.AddText(Environment.NewLine);

                ws.Cell(2, colIndex).RichText
                    .AddText($"VATNO : {conUser.userProfile.CompanyInfo.VAT}")
                    .SetBold();
                
                ws.Cell(2, colIndex).RichText.AddText(Environment.NewLine);
                
                ws.Cell(2, colIndex).RichText
                    .AddText($"ADDRESS : {conUser.userProfile.CompanyInfo.ADDRESS}")
                    .SetBold();


                // The company block spans rows 2 to 4. Wrap text lets the three lines, split by
                // NewLine, show inside the merged cell.
                ws.Range(ws.Cell(2, colIndex), ws.Cell(rowIndex, totalHeaderColumns)).Merge();

                ws.Cell(2, colIndex).Style.Alignment.WrapText = true;

                ws.Cell(2, colIndex).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                ws.Cell(2, colIndex).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

                // The pre-increment puts the parameter summary on row 5.
                ws.Cell(++rowIndex, colIndex).Value = sbReportParam;
                ws.Range(ws.Cell(rowIndex, colIndex), ws.Cell(rowIndex, totalHeaderColumns)).Merge();
                ws.Row(rowIndex).Style.Font.Bold = true;
                // The helper gets row 5 and the column count. This method then skips row 6 and
                // writes the caption row on row 7.
                addMultipleHeaderToExcelReport(wb, param.reportname, rowIndex, param.columnSetting, totalHeaderColumns);
                rowIndex++;

                ws.Cell(++rowIndex, colIndex).InsertData(dHeaderMain);

                ws.Row(rowIndex).Cells(1, totalHeaderColumns).Style.Fill.BackgroundColor = XLColor.Tan;
                ws.Row(rowIndex).Style.Font.Bold = true;
               
                if (lstData != null)
                {
                    #region Adding Data to Excel Worksheet

                    // Detail rows start on row 8. With the pre-increment, rowIndex still points at
                    // the first detail row afterwards.
                    ws.Cell(++rowIndex, colIndex).InsertData(dtDynamicData);

                    // An FFLG column in the data marks rows to be drawn in bold.
                    if (dtDynamicData.Columns.Contains("FFLG"))
                    {
                        int nooftotcolumns = ws.ColumnsUsed().Count();
                        int totusedrows = ws.RowsUsed().Count();

                        // secondRow starts one row below the first used row, which is the title on
                        // row 1. So on pass j it is row j + 1, the same row as rownumber.
                        var firstRow = ws.FirstRowUsed().RowUsed();
                        var secondRow = firstRow.RowBelow();
                        for (int j = 1; j <= totusedrows; j++)
                        {
                            int rownumber = j + 1;
                            // A value of "B" in the last used column makes that whole row bold.
                            if (secondRow.Cell(nooftotcolumns).GetString() == "B")
                            {
                                ws.Row(rownumber).Style.Font.Bold = true;
                            }
                            secondRow = secondRow.RowBelow();
                        }
                        // The flag column is deleted after use so it does not appear in the sheet.
                        ws.LastColumnUsed().Delete();
                    }

                    ws.Columns().AdjustToContents();

                    #endregion

                }

                if (totalRowsData != null)
                {

                    // Totals go directly under the detail rows. For example, detail rows starting
                    // on row 8 with 10 rows of data fill rows 8 to 17, so totals start on row 18.
                    int sum = rowIndex + dtDynamicData.Rows.Count;
                    ws.Cell(sum, colIndex).InsertData(dtTotalDatas);

                    for (int j = 0; j < dtTotalDatas.Rows.Count; j++)
                    {
                        ws.Row(sum + j).Cells(1, totalHeaderColumns).Style.Fill.BackgroundColor = XLColor.Tan;
                        ws.Row(sum + j).Style.Font.Bold = true;
                    }

                    ws.Columns().AdjustToContents();

                }

                return new FunctionResponse()
                {
                    status = "ok",
                    result = wb
                };
            }
            catch (Exception ex)
            {
                // Any exception in the steps above is returned as status "error" with only its
                // message. The partly built workbook is not returned.
                return new FunctionResponse()
                {
                    status = "error",
                    result = ex.Message
                };
            }
        }
    }
}
