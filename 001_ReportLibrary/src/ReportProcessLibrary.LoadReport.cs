/*
 * Loads a named report: it reads the report's master row, parameter-detail rows and context-menu
 * rows from the master database, maps the caller's filters onto parameters of the stored procedure
 * named in the master row, then runs that procedure. The procedure returns two result sets, the
 * data rows and a total, plus two string outputs naming the report and describing its criteria.
 * getReportHeader then builds the header and menu parts against the user's own connection, and its
 * error response ends the load. Failures come back as a FunctionResponse with status "error"
 * instead of being thrown.
 */
using ImsPosLibraryCore.Helper;
using ImsPosLibraryCore.Models;
using ReportLibrary.Models;
using ReportLibrary.Interface;
using Dapper;
using Newtonsoft.Json;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Data;
using System.Data.SqlClient;
using Color = DocumentFormat.OpenXml.Spreadsheet.Color;

namespace ReportLibrary
{
    
    public partial class ReportProcessLibrary : IReportLibraryService
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Blocker Code Smell", "S2068:Credentials should not be hard-coded", Justification = "<Pending>")]

        public async Task<FunctionResponse> loadReport(ConnectingUser conUser, LoadReportRequest ReportCheck)
        {
            try
            {                
               // Report metadata and the procedure both use the master connection; the using block
               // closes it on every return path.
               using(IDbConnection db = new SqlConnection(conUser.MasterDBConnectionString))
               {
                    db.Open();
                    string getReportMaster = "SELECT * FROM REPORTMASTER WHERE reportname_path = @reportname";
                    // No row matching reportname_path yields null, checked next; the row is
                    // dynamic, so PROCNAME is read by column name.
                    dynamic reportmaster = db.QueryFirstOrDefault(getReportMaster,new {reportname = ReportCheck.reportname});
                    if(reportmaster == null)
                    {
                        return new FunctionResponse(){
                            status="error",
                            result="Cannot Find Reportmaster.Please contact Administrator.."
                        };
                    }
                    string proc_name = reportmaster.PROCNAME;
                    string getreportdetails = "SELECT * FROM REPORTDETAILS WHERE reportname_path= @reportname";
                    // Each detail row links a filter property (PROPNAME) to a procedure parameter
                    // (PARAMNAME); the list is also returned as reportdetails_sub.
                    var reportdetail = new List<ReportDetail>(db.Query<ReportDetail>(getreportdetails,new {reportname = ReportCheck.reportname},buffered:true));
                    string getreportcontextmenu = "SELECT * FROM reportcontextmenu WHERE REPORTNAME=@reportname";
                    var reportcontext = db.Query<ReportContextMenu>(getreportcontextmenu,new {reportname = ReportCheck.reportname},buffered:true).ToList();
                    var parameters = new DynamicParameters();
                    // The procedure fills these two outputs, with or without filters; they are read
                    // back only after both result sets have been read, because Dapper populates
                    // output values once the grid reader is consumed.
                    parameters.Add("@REPORTNAME",null,DbType.String,ParameterDirection.Output,5215585,null,null);
                    parameters.Add("@REPCRITERIA",null,DbType.String,ParameterDirection.Output,5215585,null,null);
               
                    if(ReportCheck.reportparam != null)
                    {
                        // The JSON round trip turns the typed reportparam into a name-to-value
                        // dictionary keyed by serialized property names. Keys without a matching
                        // PROPNAME are dropped, and with duplicate PROPNAME rows the first one
                        // wins.
                        var criteria= JsonConvert.DeserializeObject<Dictionary<string,object>>(JsonConvert.SerializeObject(ReportCheck.reportparam));
                        try{
                            foreach (var key in criteria.Keys){
                                if(reportdetail.FirstOrDefault(x=>x.PROPNAME==key) != null)
                                {
                                    parameters.Add(reportdetail.FirstOrDefault(x=>x.PROPNAME==key).PARAMNAME,criteria[key]);
                                }
                            }
                            // Any exception here, such as a missing profile or ORG_TYPE value,
                            // lands in the catch below with its own message.
                            if(conUser.userProfile.CompanyInfo.ORG_TYPE.ToUpper()=="CENTRAL")
                            {
                                if(ReportCheck.reportname =="kpi-sales-report" || 
                                ReportCheck.reportname=="ssmwise-salesreport" || ReportCheck.reportname=="sku-report" ||
                                ReportCheck.reportname =="eco-brand-sku-report" || ReportCheck.reportname == "skuWise-billcut-report" || ReportCheck.reportname == "billed-notBilled-report")
                                {
                                    // A null hierarchy name or ID is sent as "%". These two
                                    // parameters are added only when reportparam is not null.
                                    parameters.Add("@TYPE",conUser.userProfile.SalesHierarchyName ?? "%");
                                    parameters.Add("@ID",conUser.userProfile.SalesHierarchyID ?? "%");
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            return new FunctionResponse(){
                                status="error",
                                result="Error On Adding Report parameters. Error Details :"+ex.Message
                            };
                        }
                    }
                    // A null reportparam asks for no time window.
                    if(ReportCheck.reportname == "Sales Collection ReportNONDMS" || ReportCheck.reportname == "Sales Collection ReportNONDMS_1" || ReportCheck.reportname == "Sales Collection ReportNONDMS_2" || ReportCheck.reportname == "Sales Collection ReportNONDMS_3" || ReportCheck.reportname == "Sales Collection ReportNONDMS_4")
                    {
                        if(ReportCheck.reportparam?.TIMWISEREPORT == 1)
                        {
                            // Both times are joined to the same fixed day so that only time of day
                            // differs, and because day and month in the literal are equal, culture
                            // order does not change the result. An unparseable TIME1 or TIME2
                            // throws to the outer catch.
                            DateTime fromtime =  Convert.ToDateTime("01-01-2000 " + ReportCheck.reportparam.TIME1);
                            DateTime totime =  Convert.ToDateTime("01-01-2000 " + ReportCheck.reportparam.TIME2);
                            parameters.Add("FROM_TIMESTAMP",fromtime);
                            parameters.Add("TO_TIMESTAMP",totime);
                        }
                    }
                    
                    // commandTimeout is in seconds, so the procedure may run up to 3000 seconds.
                    var reportresult = db.QueryMultiple(proc_name,parameters,commandTimeout: 3000,commandType: CommandType.StoredProcedure);
                    IEnumerable<dynamic> maindata = reportresult.Read(buffered:true);
                    // The procedure must return at least two result sets; otherwise this Read
                    // throws and the outer catch reports it.
                    IEnumerable<dynamic> totalCount = reportresult.Read(buffered: true);
                 

                    string reportName = parameters.Get<string>("@REPORTNAME");
                    string repoCriteria = parameters.Get<string>("@REPCRITERIA");
                    // A successful run with no data rows is still returned as an error.
                    if(maindata.Count()==0)
                    {
                        return new FunctionResponse()
                        {
                            status="error",
                            result="Data Not found with given filters"
                        };
                    }

                    // This call uses the user's connection string, not the master one, and gets
                    // the data rows, the output report name, the parameter bag and the master row.
                    FunctionResponse reportHeader =getReportHeader(conUser.userConnectionString,maindata,reportName,parameters,reportmaster);

                    if(reportHeader.status=="error"){
                        return reportHeader;
                    }
                   
                    // reportHeader.result, result2 and result3 become reportdetails_main,
                    // repotherader and contextmenu; the metadata rows and both procedure outputs
                    // are passed through unchanged.
                    return new FunctionResponse()
                    {
                        status="ok",
                        result=new{
                            reportdetails_main=reportHeader.result,
                            data=maindata,
                            reportdetails_sub=reportdetail,
                            repotherader=reportHeader.result2,
                            total=totalCount,
                            reportmaster=reportmaster,
                            contextmenu_sub=reportcontext,
                            contextmenu=reportHeader.result3,
                            reportname=reportName,
                            repocriteria = repoCriteria
                        }
                    };
               }
            }catch(Exception ex)
            {
                // Connection, query and procedure failures not caught above end here, with the
                // exception message appended.
                return new FunctionResponse()
                {
                    status="error",
                    result="Error On Loading Report.Error Details:"+ex.Message
                };
            }
        }
    }
}
