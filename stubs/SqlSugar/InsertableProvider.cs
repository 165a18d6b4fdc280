// Stand-in for SqlSugar's Insertable (not served here): rows given as dictionaries, inserted in one
// transaction.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SqlSugar
{
    public class InsertableProvider<T>
    {
        private readonly SqlSugarClient _client;
        private readonly List<T> _rows;
        private string _tableName;

        public InsertableProvider(SqlSugarClient client, List<T> rows)
        {
            _client = client;
            _rows = rows;
        }

        public InsertableProvider<T> AS(string tableName)
        {
            _tableName = tableName;
            return this;
        }

        public async Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default)
        {
            using var connection = _client.Open();
            using var transaction = connection.BeginTransaction();
            int count = 0;
            // Rows must be dictionaries in this stub; SqlSugar's Insertable also takes entity
            // objects.
            foreach (IDictionary<string, object> row in _rows.Cast<IDictionary<string, object>>())
            {
                using var command = connection.CreateCommand();
                string values = string.Join(", ", row.Values.Select(v => SqlSugarClient.AddParameter(command, v)));
                command.CommandText = $"INSERT INTO {SqlSugarClient.Quote(_tableName)} ({string.Join(", ", row.Keys.Select(SqlSugarClient.Quote))}) VALUES ({values})";
                count += await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            transaction.Commit();
            return count;
        }
    }
}
