/*
 * Appends a row to a DataTable, assigning the given values to columns by position, first value to
 * column 0.
 */
using System.Data;

namespace HUDPClient.Extensions
{
    public static class DataTableExtensions
    {
        public static void AddRow(this DataTable table, params object[] rowValues)
        {
            var row = table.NewRow();
            for (var i = 0; i < rowValues.Length; i++)
                row[i] = rowValues[i];
            table.Rows.Add(row);
        }
    }
}
