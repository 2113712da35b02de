/*
 * Finds a report's stored procedure in REPORTMASTER, runs it with parameters built from a JSON
 * string plus a fixed set of output parameters, and returns either its first or its second result
 * set inside a FunctionResponse. getReportData and GetReportDataSummary both fill the caller's
 * DynamicParameters through addReportParameters before the call, so that same RD object holds the
 * procedure's output values afterwards. The methods that query open and dispose their own
 * connection. Procedure failures become "error" responses carrying the message, while
 * getReportSource and getReportColumn let exceptions reach the caller.
 */
using ReportLibrary.Interface;
using System.Data;
using System.Data.SqlClient;
using ImsPosLibraryCore.Models;
using Dapper;
using Newtonsoft.Json;
using ClosedXML.Excel;

namespace ReportLibrary
{
    public partial class ReportProcessLibrary : IReportLibraryService
    {
        /// <summary>
        /// The stored procedure that produces the report, from REPORTMASTER, in Data; "Not Found"
        /// when the report has none.
        /// </summary>
        private async Task<FunctionResponse> getReportSource(string connString, string repname, string cmbname, int cmbId, string requestedby)
        {
            using (SqlConnection connection = new SqlConnection(connString))
            {
                // Yields null both when no row matches repname and when PROCNAME is null.
                string source = await connection.QueryFirstOrDefaultAsync<string>("SELECT PROCNAME FROM REPORTMASTER WHERE REPORTNAME=@repname", new { repname });
                // A missing procedure still gives status "ok", so callers must compare Data with
                // "Not Found" before running it.
                return new FunctionResponse { status = "ok", Data = source ?? "Not Found" };
            }
        }

        /// <summary>
        /// Runs the report's procedure and answers its first result set, the detailed rows.
        /// </summary>
        private async Task<FunctionResponse> getReportData(string connString, string source, string Rparam, string priceType, string calculationtype, DynamicParameters RD)
        {
            try
            {
                // Parameters are added before the connection opens, so a malformed Rparam fails
                // here and is turned into an error response by the catch below.
                addReportParameters(RD, Rparam, priceType, calculationtype);
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    // QueryAsync reads only the procedure's first result set, and any later sets
                    // are ignored.
                    List<dynamic> rows = (await connection.QueryAsync(source, RD, commandType: CommandType.StoredProcedure)).ToList();
                    return new FunctionResponse { status = "ok", result = rows };
                }
            }
            catch (Exception e)
            {
                return new FunctionResponse { status = "error", result = e.Message };
            }
        }

        /// <summary>
        /// Runs the report's procedure and answers its second result set, the grouped rows.
        /// </summary>
        private async Task<FunctionResponse> GetReportDataSummary(string connString, string source, string Rparam, string priceType, string calculationtype, DynamicParameters RD)
        {
            try
            {
                addReportParameters(RD, Rparam, priceType, calculationtype);
                using (SqlConnection connection = new SqlConnection(connString))
                using (SqlMapper.GridReader grid = await connection.QueryMultipleAsync(source, RD, commandType: CommandType.StoredProcedure))
                {
                    // Discards the first result set so the next read returns the grouped rows; a
                    // procedure with a single result set makes the second read throw, which
                    // becomes an error response.
                    await grid.ReadAsync();
                    List<dynamic> rows = (await grid.ReadAsync()).ToList();
                    return new FunctionResponse { status = "ok", result = rows };
                }
            }
            catch (Exception e)
            {
                return new FunctionResponse { status = "error", result = e.Message };
            }
        }

        /// <summary>
        /// Rparam's JSON entries become input parameters (JSON integers as long), then priceType,
        /// calculationtype and the report header values that the procedure sets as OUTPUT.
        /// </summary>
        private static void addReportParameters(DynamicParameters RD, string Rparam, string priceType, string calculationtype)
        {
            if (!string.IsNullOrEmpty(Rparam))
            {
                // Rparam must be a JSON object, since an array or a plain value throws here; for
                // example {"BRANCH":3} adds @BRANCH with the long value 3.
                foreach (KeyValuePair<string, object> p in JsonConvert.DeserializeObject<Dictionary<string, object>>(Rparam))
                {
                    RD.Add("@" + p.Key, p.Value);
                }
            }
            // These two are always sent, even when null or empty.
            RD.Add("@priceType", priceType);
            RD.Add("@calculationtype", calculationtype);
            foreach (string name in new[] { "P_COMPANYCODEPK", "P_BRANCHCODEPK", "P_ACCOUNTINGYEARPK", "P_LASTVOUCHERNO" })
            {
                // SQL Server rejects parameters that a procedure does not declare, so every report
                // procedure must declare all of these outputs.
                RD.Add("@" + name, null, DbType.Int32, ParameterDirection.Output);
            }
            foreach (string name in new[] { "P_FYBEGIN", "P_FYEND", "P_REPORTTITLE", "P_FROMDATE", "P_TODATE", "P_POWERDBY", "P_STATUS", "P_UserName", "P_P_CODE", "P_P_NAME", "P_GROUPNAME", "P_CATEGORYNAME", "P_BINLOCATION", "PROJECT" })
            {
                // Size 4000 sets the buffer length for each returned string.
                RD.Add("@" + name, null, DbType.String, ParameterDirection.Output, 4000);
            }
        }

        /// <summary>
        /// Hands the report's REPORTMASTER row to getReportHeader, which builds the layouts.
        /// </summary>
        private async Task<FunctionResponse> getReportColumn(string connString, string repname, IEnumerable<dynamic> reportDataList, DynamicParameters RD)
        {
            using (SqlConnection connection = new SqlConnection(connString))
            {
                // Matches on REPORTNAME, and a missing row leaves reportmaster null, which is
                // passed on unchanged.
                dynamic reportmaster = await connection.QueryFirstOrDefaultAsync("SELECT * FROM REPORTMASTER WHERE REPORTNAME=@repname", new { repname });
                return getReportHeader(connString, reportDataList, repname, RD, reportmaster);
            }
        }

        /// <summary>
        /// The saved workbook as base64 text.
        /// </summary>
        private string getWorkBookToByte(XLWorkbook workbook)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The whole workbook is written into memory before encoding, so its size bounds
                // memory use.
                workbook.SaveAs(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
