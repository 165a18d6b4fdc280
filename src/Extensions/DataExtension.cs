using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IxvoLio.Abp.LowCode.Extensions
{
    public static class DataExtension
    {
        /// <summary>
        /// The rows that a query returns, as dictionaries.
        /// </summary>
        public static List<IDictionary<string, object>> ToListDictionary(this IEnumerable<object> rows)
        {
            return rows.Cast<IDictionary<string, object>>().ToList();
        }

        /// <summary>
        /// The rows as a DataTable of that name, one column per key, null as DBNull.
        /// </summary>
        public static DataTable ToDataTable(this IEnumerable<IDictionary<string, object>> rows, string tableName)
        {
            var dataTable = new DataTable(tableName);
            foreach (var row in rows)
            {
                foreach (var key in row.Keys.Where(k => !dataTable.Columns.Contains(k)))
                {
                    dataTable.Columns.Add(key, typeof(object));
                }
                var dataRow = dataTable.NewRow();
                foreach (var item in row)
                {
                    dataRow[item.Key] = item.Value ?? DBNull.Value;
                }
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }
    }
}
