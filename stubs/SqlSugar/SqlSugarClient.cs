// Stand-in for SqlSugar's client (not served here): a SQLite database through Microsoft.Data.Sqlite,
// with the statements built here and every value passed as a parameter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    public interface ISqlSugarClient
    {
        CodeFirstProvider CodeFirst { get; }

        DynamicBuilder DynamicBuilder();

        InsertableProvider<T> Insertable<T>(T insertObj);

        InsertableProvider<T> Insertable<T>(List<T> insertObjs);

        UpdateableProvider<T> Updateable<T>();

        QueryableProvider<T> Queryable<T>();
    }

    public class SqlSugarClient : ISqlSugarClient
    {
        private readonly string _connectionString;

        public SqlSugarClient(string connectionString)
        {
            _connectionString = connectionString;
            CodeFirst = new CodeFirstProvider(this);
        }

        public CodeFirstProvider CodeFirst { get; }

        public DynamicBuilder DynamicBuilder() => new DynamicBuilder();

        public InsertableProvider<T> Insertable<T>(T insertObj) => new InsertableProvider<T>(this, new List<T> { insertObj });

        public InsertableProvider<T> Insertable<T>(List<T> insertObjs) => new InsertableProvider<T>(this, insertObjs);

        public UpdateableProvider<T> Updateable<T>() => new UpdateableProvider<T>(this);

        public QueryableProvider<T> Queryable<T>() => new QueryableProvider<T>(this);

        internal SqliteConnection Open()
        {
            var connection = new SqliteConnection(_connectionString);
            connection.Open();
            return connection;
        }

        internal static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        internal static string AddParameter(SqliteCommand command, object value)
        {
            string name = "@p" + command.Parameters.Count;
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return name;
        }

        /// <summary>
        /// " WHERE ..." for the models, all joined by AND, or "" without any.
        /// </summary>
        internal static string Where(SqliteCommand command, List<IConditionalModel> models)
        {
            return models.Count == 0 ? "" : " WHERE " + string.Join(" AND ", models.Select(m => Condition(command, m)));
        }

        private static string Condition(SqliteCommand command, IConditionalModel model)
        {
            if (model is ConditionalTree tree)
            {
                // Each entry joins everything before it, so a trailing AND applies to the whole list.
                string sql = "";
                foreach (var (whereType, child) in tree.ConditionalList)
                {
                    string part = Condition(command, child);
                    sql = sql.Length == 0 ? part : $"({sql}) {(whereType == WhereType.Or ? "OR" : "AND")} {part}";
                }
                return "(" + sql + ")";
            }

            var condition = (ConditionalModel)model;
            string column = Quote(condition.FieldName);
            switch (condition.ConditionalType)
            {
                case ConditionalType.Like:
                case ConditionalType.NoLike:
                    string not = condition.ConditionalType == ConditionalType.NoLike ? "NOT " : "";
                    return $"{column} {not}LIKE '%' || {AddParameter(command, condition.FieldValue)} || '%'";
                case ConditionalType.In:
                case ConditionalType.NotIn:
                    var names = condition.FieldValue.Split(',').Select(v => AddParameter(command, ToValue(v.Trim(), condition.CSharpTypeName)));
                    return $"{column} {(condition.ConditionalType == ConditionalType.NotIn ? "NOT IN" : "IN")} ({string.Join(", ", names)})";
            }

            object value = ToValue(condition.FieldValue, condition.CSharpTypeName);
            // A condition type without a case here becomes = (or IS for a null value), whereas
            // SqlSugar gives types such as LikeLeft, LikeRight and IsNullOrEmpty their own SQL.
            string op = condition.ConditionalType switch
            {
                ConditionalType.NoEqual => value == null ? "IS NOT" : "<>",
                ConditionalType.IsNot => "IS NOT",
                ConditionalType.LessThan => "<",
                ConditionalType.GreaterThan => ">",
                ConditionalType.LessThanOrEqual => "<=",
                ConditionalType.GreaterThanOrEqual => ">=",
                _ => value == null ? "IS" : "=",
            };
            return $"{column} {op} {AddParameter(command, value)}";
        }

        private static object ToValue(string value, string typeName)
        {
            if (value == null || typeName == null) return value;
            return Convert.ChangeType(value, Type.GetType("System." + typeName, true), CultureInfo.InvariantCulture);
        }
    }
}
