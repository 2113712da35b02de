/*
 * Request and lookup shapes for loading a report. A LoadReportRequest names a report and carries
 * its ReportParam filters. ReportDetail rows map a property name to a parameter name for a report
 * path, and ReportContextMenu rows pair a report name with a menu name.
 */
namespace ReportLibrary.Models
{
    public class LoadReportRequest
    {
        public string reportname { get; set; }
        public ReportParam reportparam { get; set; }
    }

    /// <summary>
    /// The report's filters; each property whose name is a PROPNAME of REPORTDETAILS becomes a
    /// procedure parameter.
    /// </summary>
    public class ReportParam
    {
        public string DATE1 { get; set; }
        public string DATE2 { get; set; }
        public string DIVISIONNAME { get; set; }
        public string WAREHOUSENAME { get; set; }
        /// <summary>
        /// The only filter that is not a string, so when it is left unset it is 0 rather than null.
        /// </summary>
        public int TIMWISEREPORT { get; set; }
        public string TIME1 { get; set; }
        public string TIME2 { get; set; }
    }

    public class ReportDetail
    {
        public string REPORTNAME_PATH { get; set; }
        public string PROPNAME { get; set; }
        public string PARAMNAME { get; set; }
    }

    public class ReportContextMenu
    {
        public string REPORTNAME { get; set; }
        public string MENUNAME { get; set; }
    }
}
