// Stand-in for SqlSugar's Updateable (not served here): the set columns written to the rows that the
// conditions match.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SqlSugar
{
    public class UpdateableProvider<T>
    {
        private readonly SqlSugarClient _client;
        private readonly List<IConditionalModel> _where = new List<IConditionalModel>();
        private readonly Dictionary<string, object> _columns = new Dictionary<string, object>();
        private string _tableName;

        public UpdateableProvider(SqlSugarClient client)
        {
            _client = client;
        }

        public UpdateableProvider<T> AS(string tableName)
        {
            _tableName = tableName;
            return this;
        }

        public UpdateableProvider<T> Where(List<IConditionalModel> conditionalModels)
        {
            _where.AddRange(conditionalModels);
            return this;
        }

        public UpdateableProvider<T> SetColumns(string columnName, object value)
        {
            _columns[columnName] = value;
            return this;
        }

        public async Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default)
        {
            using var connection = _client.Open();
            using var command = connection.CreateCommand();
            string set = string.Join(", ", _columns.Select(c => $"{SqlSugarClient.Quote(c.Key)} = {SqlSugarClient.AddParameter(command, c.Value)}"));
            command.CommandText = $"UPDATE {SqlSugarClient.Quote(_tableName)} SET {set}{SqlSugarClient.Where(command, _where)}";
            return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
