using System.Data;
using Dapper;
using ClosedXML.Excel;

namespace ImsPosLibraryCore.Helper
{
    public static class DataSetExtensions
    {
        /// <summary>
        /// Runs the query with Dapper and loads its first result set into a DataSet as "Table".
        /// </summary>
        public static async Task<DataSet> ExecuteDataSetQueryAsync(this IDbConnection connection, string sql, object param = null)
        {
            DataSet dataSet = new DataSet();
            using (IDataReader reader = await connection.ExecuteReaderAsync(sql, param))
            {
                dataSet.Load(reader, LoadOption.OverwriteChanges, "Table");
            }
            return dataSet;
        }

        /// <summary>
        /// The data validation rule that covers part of the range, or null when there is none.
        /// </summary>
        public static IXLDataValidation GetDataValidation(this IXLRange range)
        {
            return range.Worksheet.DataValidations.FirstOrDefault(dv => dv.Ranges.Any(r => r.Intersects(range)));
        }
    }
}
