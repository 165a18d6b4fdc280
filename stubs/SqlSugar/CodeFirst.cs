// Stand-in for SqlSugar's DynamicBuilder and CodeFirst (not served here): a table described by its
// columns, created on SQLite or given the columns that it lacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlSugar
{
    public class SugarTable
    {
        public bool IsDisabledDelete { get; set; }
    }

    public class SugarColumn
    {
        public bool IsNullable { get; set; }
        public bool IsPrimaryKey { get; set; }
        public int Length { get; set; }
        public string DefaultValue { get; set; }
        public int DecimalDigits { get; set; }
        public string ColumnDataType { get; set; }
    }

    public class DynamicBuilder
    {
        public string TableName { get; private set; }

        public List<(string Name, Type Type, SugarColumn Column)> Properties { get; } = new List<(string, Type, SugarColumn)>();

        /// <summary>
        /// The SugarTable argument is ignored, so IsDisabledDelete has no effect here. This stub
        /// never drops a column, whatever the flag says.
        /// </summary>
        public DynamicBuilder CreateClass(string tableName, SugarTable table)
        {
            TableName = tableName;
            return this;
        }

        public DynamicBuilder CreateProperty(string name, Type type, SugarColumn column)
        {
            Properties.Add((name, type, column));
            return this;
        }

        // No type is emitted: the builder itself describes the table.
        public DynamicBuilder BuilderType() => this;
    }

    public class CodeFirstProvider
    {
        /// <summary>
        /// Only these four non-string types map to a column type. Any other type throws
        /// KeyNotFoundException in Declare, while SqlSugar maps many more.
        /// </summary>
        private static readonly Dictionary<Type, string> ColumnTypes = new Dictionary<Type, string>
        {
            { typeof(decimal), "decimal" },
            { typeof(bool), "boolean" },
            { typeof(DateTime), "datetime" },
            { typeof(int), "int" },
        };

        private readonly SqlSugarClient _client;

        public CodeFirstProvider(SqlSugarClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Creates the table when it is missing, else adds the columns that it lacks. Nothing is dropped.
        /// </summary>
        public void InitTables(DynamicBuilder table)
        {
            using var connection = _client.Open();
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var pragma = connection.CreateCommand())
            {
                pragma.CommandText = "SELECT name FROM pragma_table_info(@table)";
                pragma.Parameters.AddWithValue("@table", table.TableName);
                using var reader = pragma.ExecuteReader();
                while (reader.Read()) existing.Add(reader.GetString(0));
            }

            string tableName = SqlSugarClient.Quote(table.TableName);
            var columns = table.Properties.Where(p => !existing.Contains(p.Name)).Select(Declare).ToList();
            if (columns.Count == 0) return;
            using var command = connection.CreateCommand();
            command.CommandText = existing.Count == 0
                ? $"CREATE TABLE {tableName} ({string.Join(", ", columns)})"
                : string.Concat(columns.Select(c => $"ALTER TABLE {tableName} ADD COLUMN {c};"));
            command.ExecuteNonQuery();
        }

        private static string Declare((string Name, Type Type, SugarColumn Column) property)
        {
            var column = property.Column;
            // Of several large-text types, SQLite takes text.
            string type = property.Type != typeof(string) ? ColumnTypes[property.Type]
                : column.ColumnDataType?.Split(',').Contains("text") == true ? "text" : $"varchar({column.Length})";
            string sql = $"{SqlSugarClient.Quote(property.Name)} {type}";
            if (column.IsPrimaryKey) sql += " NOT NULL PRIMARY KEY";
            else if (!column.IsNullable) sql += " NOT NULL";
            if (column.DefaultValue != null) sql += $" DEFAULT '{column.DefaultValue.Replace("'", "''")}'";
            return sql;
        }
    }
}
