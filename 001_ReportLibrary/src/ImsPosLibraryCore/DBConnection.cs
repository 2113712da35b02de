using System.Data.SqlClient;

namespace ImsPosLibraryCore.DBConnection
{
    public static class sqlDbConnection
    {
        /// <summary>
        /// The server and login come from the library's connection-string setting; the catalog is
        /// the given database.
        /// </summary>
        public static string GetConnectionString(string databasename)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ReportLibrary.Properties.Settings.Default.AdventureWorks);
            builder.InitialCatalog = databasename;
            return builder.ConnectionString;
        }
    }
}
