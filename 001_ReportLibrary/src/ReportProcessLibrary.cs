/*
 * Builds a report for a client: the report's query source is looked up, detailed rows and
 * optionally grouped rows are fetched, and the column layouts and header values are gathered into
 * one FunctionResponse. GetReportsDynamically hands one DynamicParameters instance to every data
 * call and then reads the P_ values from it, so that object carries state between those calls and
 * the response. getReportHeader takes the column names from the first data row and lays stored
 * column formatting from REPORTCOLUMNFORMAT over them. It yields three lists: master, detailed and
 * grouped. Failures come back as status "error" with a message rather than as thrown exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using ImsPosLibraryCore.Models;
using Dapper;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ReportLibrary.Interface;
using Newtonsoft.Json;
using ClosedXML.Excel;

namespace ReportLibrary
{
    public partial class ReportProcessLibrary: IReportLibraryService
    {
        /// <summary>
        /// The argument is not kept; each request takes its connection string from the
        /// ConnectingUser it is given.
        /// </summary>
        public ReportProcessLibrary(String connectionString)
        {
        }

        /// <summary>
        /// Returns status "ok" with columntitle (master, detailed and grouped column lists), source
        /// (row lists keyed "detailed" and, for the grouped action, "grouped") and the header
        /// values read from RD. Otherwise it returns status "error" with a message or a nested
        /// result.
        /// </summary>
        public async Task<FunctionResponse> GetReportsDynamically(ConnectingUser conUser, reportCheck R)
        {
            string connectionString = conUser.Conn;



            FunctionResponse response = new FunctionResponse();
            try
            {
                // Keys are "detailed" and "grouped". The values are copies of the row lists that
                // the data calls return.
                Dictionary<string, dynamic> reportDataDictionary = new Dictionary<string, dynamic>();

                //Get query
                var source = await this.getReportSource(connectionString, R.repname, R.cmbname, R.cmbId, R.requestedby);

                // "Not Found" is the marker for a missing report definition. Any other Data value
                // is passed to the data calls as the report source.
                if (source.Data != "Not Found")
                {
                    // This one parameter set goes to every call below, and its values are read
                    // back for the response. It must therefore stay the same instance across all
                    // of them.
                    DynamicParameters RD = new DynamicParameters();


                    // Only "detailed" and "grouped" are handled. Any other action name adds no
                    // rows to the dictionary.
                    if (R.actionname == "detailed")
                    {
                        var detailedData = await this.getReportData(connectionString, source.Data, R.Rparam, R.priceType, R.calculationtype, RD);

                        if (detailedData.status == "ok")
                        {
                            // The cast expects the data call to put a List<dynamic> in result. If
                            // it does not, an invalid cast lands in the catch below.
                            reportDataDictionary.Add("detailed", ((List<dynamic>)detailedData.result).ToList());
                        }
                        else
                        {
                            // No early return follows, so execution goes on to the column lookup
                            // with no "detailed" entry in the dictionary.
                            response.status = "error";
                            response.result = new
                            {
                                status = detailedData.status,
                                result = "Error on getting detailed report data.Error Details: " + detailedData.result
                            };
                        }

                    }
                    else if (R.actionname == "grouped")
                    {
                        // The detailed and summary queries run one after the other with the same
                        // source, filter parameters and RD. The summary is fetched even if the
                        // detailed fetch fails.
                        var detailedData = await this.getReportData(connectionString, source.Data, R.Rparam, R.priceType, R.calculationtype, RD);
                        var groupedData = await this.GetReportDataSummary(connectionString, source.Data, R.Rparam, R.priceType, R.calculationtype, RD);

                        if (detailedData.status == "ok")
                        {
                            reportDataDictionary.Add("detailed", ((List<dynamic>)detailedData.result).ToList());
                        }
                        else
                        {
                            response.status = "error";
                            response.result = new
                            {
                                status = detailedData.status,
                                result = "Error on getting detailed report data.Error Details: " + detailedData.result
                            };
                        }

                        // Both fetches run before either result is checked. A grouped error is
                        // answered at once, so the column lookup below cannot overwrite it.
                        if (groupedData.status == "ok")
                        {
                            reportDataDictionary.Add("grouped", ((List<dynamic>)groupedData.result).ToList());
                        }
                        else
                        {
                            response.status = "error";
                            response.result = new
                            {
                                status = groupedData.status,
                                result = "Error on getting grouped report data.Error Details: " + groupedData.result
                            };
                            return response;
                        }
                    }

                    // The lookup needs a "detailed" entry. With an unknown action name or a failed
                    // detailed fetch, the indexer throws, and the catch replaces the response with
                    // its generic message.
                    var result = await this.getReportColumn(connectionString, R.repname, reportDataDictionary["detailed"], RD);
                    // result, result2 and result3 of the column call are read as the master,
                    // detailed and grouped column lists.
                    if (result.status == "ok")
                    {

                        Dictionary<string, dynamic> reportColumn = new Dictionary<string, dynamic>();
                        reportColumn.Add("master", (List<ReportFormat>)result.result);
                        reportColumn.Add("detailed", (List<ReportFormat>)result.result2);
                        reportColumn.Add("grouped", (List<ReportFormat>)result.result3);

                        // Each RD.Get reads a named value from the shared parameter set. The
                        // response therefore depends on those names being present in RD after the
                        // calls above.
                        response.status = "ok";
                        response.result = new
                        {
                            columntitle = reportColumn,
                            source = reportDataDictionary,
                            P_COMPANYCODEPK = RD.Get<int>("@P_COMPANYCODEPK"),
                            P_BRANCHCODEPK = RD.Get<int>("@P_BRANCHCODEPK"),
                            P_ACCOUNTINGYEARPK = RD.Get<int>("@P_ACCOUNTINGYEARPK"),
                            P_FYBEGIN = RD.Get<string>("@P_FYBEGIN"),
                            P_FYEND = RD.Get<string>("@P_FYEND"),
                            P_REPORTTITLE = RD.Get<string>("@P_REPORTTITLE"),
                            P_FROMDATE = RD.Get<string>("@P_FROMDATE"),
                            P_TODATE = RD.Get<string>("@P_TODATE"),
                            P_POWERDBY = RD.Get<string>("@P_POWERDBY"),
                            P_LASTVOUCHERNO = RD.Get<int>("@P_LASTVOUCHERNO"),
                            P_STATUS = RD.Get<string>("@P_STATUS"),
                            P_UserName = RD.Get<string>("@P_UserName"),
                            P_P_CODE = RD.Get<string>("@P_P_CODE"),
                            P_P_NAME = RD.Get<string>("@P_P_NAME"),
                            P_GROUPNAME = RD.Get<string>("@P_GROUPNAME"),
                            P_CATEGORYNAME = RD.Get<string>("@P_CATEGORYNAME"),
                            P_BINLOCATION = RD.Get<string>("@P_BINLOCATION"),
                            PROJECT = RD.Get<string>("@PROJECT")
                        };

                    }
                    else
                    {
                        // The failed column response is nested whole under result, alongside the
                        // same header values as the success path.
                        response.status = "error";
                        response.result = new
                        {
                            result,

                            P_COMPANYCODEPK = RD.Get<int>("@P_COMPANYCODEPK"),
                            P_BRANCHCODEPK = RD.Get<int>("@P_BRANCHCODEPK"),
                            P_ACCOUNTINGYEARPK = RD.Get<int>("@P_ACCOUNTINGYEARPK"),
                            P_FYBEGIN = RD.Get<string>("@P_FYBEGIN"),
                            P_FYEND = RD.Get<string>("@P_FYEND"),
                            P_REPORTTITLE = RD.Get<string>("@P_REPORTTITLE"),
                            P_FROMDATE = RD.Get<string>("@P_FROMDATE"),
                            P_TODATE = RD.Get<string>("@P_TODATE"),
                            P_POWERDBY = RD.Get<string>("@P_POWERDBY"),
                            P_LASTVOUCHERNO = RD.Get<int>("@P_LASTVOUCHERNO"),
                            P_STATUS = RD.Get<string>("@P_STATUS"),
                            P_UserName = RD.Get<string>("@P_UserName"),
                            P_P_CODE = RD.Get<string>("@P_P_CODE"),
                            P_P_NAME = RD.Get<string>("@P_P_NAME"),
                            P_GROUPNAME = RD.Get<string>("@P_GROUPNAME"),
                            P_CATEGORYNAME = RD.Get<string>("@P_CATEGORYNAME"),
                            P_BINLOCATION = RD.Get<string>("@P_BINLOCATION"),
                            PROJECT = RD.Get<string>("@PROJECT")

                        };
                    }
                }
                else
                {
                    // No data or column calls are made when the source lookup reports no query.
                    response.status = "error";
                    response.result = "Query Not Found";
                }
            }
            catch (Exception e)
            {
                // This catches failures from the source lookup, the data calls, the casts and the
                // dictionary lookup alike, and reports each under the same source-and-location
                // message.
                response.status = "error";
                response.result = "Error on getting report source and location." + Environment.NewLine + "Error Details: " + e.Message;
            }

            return response;
        }
        /// <summary>
        /// Builds the master, detailed and grouped column lists from the rows' first item and the
        /// stored format for repname. reportmaster must expose HASDYNAMICCOLUMNS and
        /// DYNAMICCOLUMNSLEVEL. If rows are null or empty, no query runs and three empty lists come
        /// back with status "ok".
        /// </summary>
        private FunctionResponse getReportHeader(string connString, IEnumerable<dynamic> reportDataList, string repname, DynamicParameters RD, dynamic reportmaster)
        {
            try
            {
                List<ReportFormat> reportColumn = new List<ReportFormat>();
                List<ReportFormat> reportColumnDetailed = new List<ReportFormat>();
                List<ReportFormat> reportColumnGrouped = new List<ReportFormat>();
                List<ReportFormat> reportColumnConfiguration = new List<ReportFormat>();

                // Count() enumerates the sequence once just to test for emptiness, before
                // FirstOrDefault reads it again.
                if (reportDataList != null && reportDataList.Count() > 0)
                {

                    var firstItem = reportDataList.FirstOrDefault();

                    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
                    jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                    jsonSerializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;

                    // Column names come from the first row only. Round-tripping it through JSON
                    // turns the dynamic row into a key list in column order. NullValueHandling
                    // Ignore skips null members of objects only; a dictionary keeps its null
                    // entries, so a column whose value is null in that first row keeps its key.
                    var firstItemJson = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(JsonConvert.SerializeObject(firstItem), jsonSerializerSettings);

                    // i is the zero-based index of the key, compared as i + 1 with the one-based
                    // dynamic column level.
                    int i = 0;



                    foreach (var val in firstItemJson.Keys)
                    {
                        // When dynamic columns are on, columns from the level onward are left out
                        // of master but still go to detailed. Example: level 3 with keys A, B, C,
                        // D gives i + 1 values of 1, 2, 3, 4, so master gets A and B and detailed
                        // gets all four.
                        if (!(reportmaster.HASDYNAMICCOLUMNS == 1

                            &&

                            reportmaster.DYNAMICCOLUMNSLEVEL != 0

                            &&

                            (i + 1) >= reportmaster.DYNAMICCOLUMNSLEVEL))
                        {



                            // Header and mapping both start as the raw key. The stored format may
                            // replace the header later.
                            reportColumn.Add(new ReportFormat
                            {

                                ColHeader = val,
                                MappingName = val
                            });
                        }


                        reportColumnDetailed.Add(new ReportFormat
                        {

                            ColHeader = val,
                            MappingName = val
                        });

                        i++;
                    }

                    // The format lookup opens its own connection. It runs only when there is at
                    // least one row.
                    using (SqlConnection myConnection = new SqlConnection(connString))
                    {

                        // A stored row with a null HeaderOption counts as 'default', so such rows
                        // match only when the chooser returns 'default'.
                        string str = "SELECT RepName,ColHeader,ColPosition,Size,Visible,MappingName,StringFormat,Alignment,HeaderOption,ColGroup FROM REPORTCOLUMNFORMAT WHERE REPNAME=@RepName AND ISNULL(HeaderOption,'default')=@HeaderOption";

                        // The positional arguments after the parameters are: no transaction,
                        // buffered results, default timeout and default command type.
                        reportColumnConfiguration = myConnection.Query<ReportFormat>(str, new { RepName = repname, HeaderOption = DataGridHeadersChooser(RD, repname) }, null, true, null, null).ToList();
                        // Detailed columns without a stored position are numbered from here, which
                        // places them after any configured position below 999.
                        int addPosition = 999;
                        if (reportColumnConfiguration.Any())
                        {
                            // Each stored format row is matched by MappingName against every
                            // column. If two stored rows share a mapping name, the later one's
                            // values win.
                            foreach (ReportFormat rf in reportColumnConfiguration)
                            {
                                foreach (ReportFormat r in reportColumn)
                                {
                                    // Master columns take all layout fields, including ColGroup
                                    // and HeaderOption. Columns with no stored row keep their
                                    // defaults.
                                    if (r.MappingName == rf.MappingName)
                                    {
                                        r.ColHeader = rf.ColHeader;
                                        r.ColPosition = rf.ColPosition;
                                        r.Size = rf.Size;
                                        r.Visible = rf.Visible;
                                        r.Alignment = rf.Alignment;
                                        r.StringFormat = rf.StringFormat;
                                        r.ColGroup = rf.ColGroup;
                                        r.HeaderOption = rf.HeaderOption;

                                        // For these aging and balance reports, the headers of the
                                        // age buckets D1 to D5 are rebuilt from the day limits
                                        // held in RD. This replaces the stored header that was
                                        // just copied.
                                        if (repname == "Debtors Report" || repname == "Debtors Report_1" || repname == "Creditors Report" || repname == "Creditors Report_1" || repname == "Debtors Aging Report" || repname == "Debtors Aging Report_1" || repname == "Creditors Aging Report" || repname == "Creditors Aging Report_1")
                                        {
                                            if (r.MappingName == "D1")
                                            {
                                                // With @D1 at "30", this yields "<30DAYS".
                                                r.ColHeader = "<" + RD.Get<string>("@D1") + "DAYS";
                                            }
                                            else if (r.MappingName == "D2")
                                            {
                                                // With @D1 at "30" and @D2 at "60", this yields ">=
                                                // 30& < 60DAYS". The string values are joined as
                                                // they are, with no numeric check.
                                                r.ColHeader = ">= " + RD.Get<string>("@D1") + "& < " + RD.Get<string>("@D2") + "DAYS";
                                            }
                                            else if (r.MappingName == "D3")
                                            {
                                                r.ColHeader = ">= " + RD.Get<string>("@D2") + "& < " + RD.Get<string>("@D3") + "DAYS";
                                            }
                                            else if (r.MappingName == "D4")
                                            {
                                                r.ColHeader = ">= " + RD.Get<string>("@D3") + "& < " + RD.Get<string>("@D4") + "DAYS";
                                            }
                                            else if (r.MappingName == "D5")
                                            {
                                                // The last bucket uses only the @D4 limit.
                                                r.ColHeader = "> =" + RD.Get<string>("@D4") + "DAYS";
                                            }
                                        }

                                    }

                                }

                                // Detailed columns take only position, size, visibility, alignment
                                // and format. ColGroup and HeaderOption stay unset here.
                                foreach (ReportFormat r in reportColumnDetailed)
                                {
                                    if (r.MappingName == rf.MappingName)
                                    {
                                        r.ColHeader = rf.ColHeader;
                                        r.ColPosition = rf.ColPosition;
                                        r.Size = rf.Size;
                                        r.Visible = rf.Visible;
                                        r.Alignment = rf.Alignment;
                                        r.StringFormat = rf.StringFormat;
                                    }

                                }


                            }

                            // Any detailed column still at position 0 gets the next number from
                            // 999, size 100 and HeaderOption "dynamic". Example: two such columns
                            // get 999 and 1000, in key order. A stored position of 0 is renumbered
                            // the same way.
                            foreach (ReportFormat r in reportColumnDetailed)
                            {
                                if (r.ColPosition == 0)
                                {
                                    r.ColPosition = (short)addPosition;
                                    r.Size = 100;
                                    r.HeaderOption = "dynamic";
                                    addPosition++;
                                }

                            }
                            // Grouped is taken before hidden columns are removed, so it keeps
                            // columns whose Visible is 0. It holds the same ReportFormat objects
                            // as master.
                            reportColumnGrouped = reportColumn.OrderBy(x => x.ColPosition).ToList();
                            // Hiding happens only in the configured branch. Master columns with
                            // Visible 0 are dropped.
                            reportColumn.RemoveAll(x => x.Visible == 0);
                            reportColumn = reportColumn.OrderBy(x => x.ColPosition).ToList();

                            // OrderBy is stable, so detailed columns with equal positions keep
                            // their key order.
                            reportColumnDetailed = reportColumnDetailed.OrderBy(x => x.ColPosition).ToList();



                        }
                        else
                        {
                            // With no configuration, master columns keep position 0 and their
                            // default visibility, and grouped is master. Only the detailed columns
                            // are numbered 1..n and made visible.
                            foreach (ReportFormat r in reportColumn)
                            {
                                // The visibility of master columns is left as the ReportFormat
                                // default.
                                r.Size = 100;

                            }
                            reportColumnGrouped = reportColumn.ToList();
                            int i1 = 1;
                            foreach (ReportFormat r in reportColumnDetailed)
                            {
                                r.ColPosition = (short)i1;
                                r.Size = 100;
                                r.Visible = 1;
                                i1++;
                            }

                        }
                    }
                }
                // result carries master, result2 detailed and result3 grouped. The caller reads
                // them in that order.
                return new FunctionResponse
                {
                    status = "ok",
                    result = reportColumn,
                    result2 = reportColumnDetailed,
                    result3 = reportColumnGrouped
                };
            }
            catch (Exception e)
            {
                // Only result is filled on failure. result2 and result3 are left unset.
                return new FunctionResponse
                {
                    status = "error",
                    result = "Error on getting report column." + "Error Details: " + e.Message
                };
            }
        }
    }
}
