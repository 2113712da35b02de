namespace ERPServer.DataAccess
{
    /// <summary>
    /// A report request. Dapper hands the whole object to the download procedures, one parameter
    /// a property. Rparam holds the report's parameters as a JSON object.
    /// </summary>
    public class reportCheck
    {
        public string repname { get; set; }
        public string cmbname { get; set; }
        public int cmbId { get; set; }
        public string requestedby { get; set; }
        public string actionname { get; set; }
        public string Rparam { get; set; }
        public string priceType { get; set; }
        public string calculationtype { get; set; }
        public string COLUMNSETTING { get; set; }
    }

    public class ColumnSetting
    {
        public string MergeHeader { get; set; }
    }

    public class ColumnStructure
    {
        public string columnname { get; set; }
        public string displayname { get; set; }
        public int width { get; set; }
        public string columnType { get; set; }
        public int displayorder { get; set; }
    }
}
