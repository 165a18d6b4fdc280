// Stand-in for SqlSugar's Queryable (not served here): rows read as dictionaries, filtered, ordered,
// paged and aggregated on SQLite.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    public class QueryableProvider<T>
    {
        private readonly SqlSugarClient _client;
        private readonly List<IConditionalModel> _where = new List<IConditionalModel>();
        private List<OrderByModel> _orders = new List<OrderByModel>();
        private List<SelectModel> _select = new List<SelectModel>();
        private string _tableName;

        public QueryableProvider(SqlSugarClient client)
        {
            _client = client;
        }

        public QueryableProvider<T> AS(string tableName)
        {
            _tableName = tableName;
            return this;
        }

        public QueryableProvider<T> Where(List<IConditionalModel> conditionalModels)
        {
            _where.AddRange(conditionalModels);
            return this;
        }

        public QueryableProvider<T> OrderBy(List<OrderByModel> orders)
        {
            _orders = orders;
            return this;
        }

        public QueryableProvider<T> Select(List<SelectModel> fields)
        {
            _select = fields;
            return this;
        }

        public Task<List<T>> ToListAsync(CancellationToken cancellationToken = default) => ReadAsync(null, null, cancellationToken);

        /// <summary>
        /// One page of rows; pageIndex counts from 1.
        /// </summary>
        public Task<List<T>> ToPageListAsync(int pageIndex, int pageSize, CancellationToken cancellationToken = default)
        {
            return ReadAsync((pageIndex - 1) * pageSize, pageSize, cancellationToken);
        }

        public async Task<T> FirstAsync(CancellationToken cancellationToken = default)
        {
            return (await ReadAsync(0, 1, cancellationToken).ConfigureAwait(false)).FirstOrDefault();
        }

        public async Task<int> CountAsync(CancellationToken cancellationToken = default)
        {
            var row = await AggregateAsync("COUNT(*)", cancellationToken).ConfigureAwait(false);
            return System.Convert.ToInt32(row.Values.First());
        }

        public Task<TResult> AvgAsync<TResult>(string field) => AggregateAsync<TResult>("AVG", field, default);

        public Task<TResult> MinAsync<TResult>(string field) => AggregateAsync<TResult>("MIN", field, default);

        public Task<TResult> SumAsync<TResult>(string field) => AggregateAsync<TResult>("SUM", field, default);

        public Task<TResult> MaxAsync<TResult>(string field, CancellationToken cancellationToken = default) => AggregateAsync<TResult>("MAX", field, cancellationToken);

        // The result is a one-entry dictionary of the field and its aggregate.
        private async Task<TResult> AggregateAsync<TResult>(string function, string field, CancellationToken cancellationToken)
        {
            string column = SqlSugarClient.Quote(field);
            // SqlSugar's Max, Min, Sum and Avg with a field name give the aggregate value itself
            // as TResult; this stub casts the one-entry dictionary instead, so only a TResult the
            // dictionary already is, such as object, works.
            return (TResult)(object)await AggregateAsync($"{function}({column}) AS {column}", cancellationToken).ConfigureAwait(false);
        }

        private async Task<Dictionary<string, object>> AggregateAsync(string columns, CancellationToken cancellationToken)
        {
            using var connection = _client.Open();
            using var command = connection.CreateCommand();
            command.CommandText = $"SELECT {columns} FROM {SqlSugarClient.Quote(_tableName)}{SqlSugarClient.Where(command, _where)}";
            return (await ReadRowsAsync(command, cancellationToken).ConfigureAwait(false)).First();
        }

        private async Task<List<T>> ReadAsync(int? offset, int? limit, CancellationToken cancellationToken)
        {
            using var connection = _client.Open();
            using var command = connection.CreateCommand();
            string columns = _select.Count == 0 ? "*" : string.Join(", ", _select.Select(s => SqlSugarClient.Quote(s.FieldName)));
            string sql = $"SELECT {columns} FROM {SqlSugarClient.Quote(_tableName)}{SqlSugarClient.Where(command, _where)}";
            if (_orders.Count > 0) sql += " ORDER BY " + string.Join(", ", _orders.Select(o => $"{SqlSugarClient.Quote(o.FieldName)} {(o.OrderByType == OrderByType.Asc ? "ASC" : "DESC")}"));
            if (limit != null) sql += $" LIMIT {SqlSugarClient.AddParameter(command, limit)} OFFSET {SqlSugarClient.AddParameter(command, offset)}";
            command.CommandText = sql;
            // SqlSugar fills instances of T from each row; this stub casts the row dictionary, so
            // T must be a type that dictionary already is.
            return (await ReadRowsAsync(command, cancellationToken).ConfigureAwait(false)).Select(row => (T)(object)row).ToList();
        }

        private static async Task<List<Dictionary<string, object>>> ReadRowsAsync(SqliteCommand command, CancellationToken cancellationToken)
        {
            var rows = new List<Dictionary<string, object>>();
            using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                var row = new Dictionary<string, object>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Values come back in the type that the column was declared with.
                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetDataTypeName(i).ToLowerInvariant() switch
                    {
                        "decimal" => reader.GetDecimal(i),
                        "boolean" => reader.GetBoolean(i),
                        "datetime" => reader.GetDateTime(i),
                        "int" => reader.GetInt32(i),
                        _ => reader.GetValue(i),
                    };
                }
                rows.Add(row);
            }
            return rows;
        }
    }
}
