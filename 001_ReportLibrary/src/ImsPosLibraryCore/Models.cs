namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The answer of every library call: status "ok" or "error", the payload in result (result2
    /// and result3 for the second and third layouts), and the report source in Data.
    /// </summary>
    public class FunctionResponse
    {
        public string status { get; set; }
        public dynamic result { get; set; }
        public dynamic result2 { get; set; }
        public dynamic result3 { get; set; }
        public string error { get; set; }
        public string message { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// The user the ERP server connects for: its own database and the master database.
    /// </summary>
    public class ConnectingUser
    {
        public string Conn { get; set; }
        public string databasename { get; set; }
        public string MasterDBConnectionString { get; set; }
        public string userConnectionString { get; set; }
        public UserProfile userProfile { get; set; }
    }

    public class UserProfile
    {
        public CompanyInfo CompanyInfo { get; set; }
        public string SalesHierarchyName { get; set; }
        public string SalesHierarchyID { get; set; }
    }

    public class CompanyInfo
    {
        public string ORG_TYPE { get; set; }
    }

    /// <summary>
    /// One column of a report layout, as REPORTCOLUMNFORMAT stores it.
    /// </summary>
    public class ReportFormat
    {
        public string RepName { get; set; }
        public string ColHeader { get; set; }
        public short ColPosition { get; set; }
        public int Size { get; set; }
        public int Visible { get; set; }
        public string MappingName { get; set; }
        public string StringFormat { get; set; }
        public string Alignment { get; set; }
        public string HeaderOption { get; set; }
        public string ColGroup { get; set; }
    }
}
