/*
 * Starts the application through LowCodeHost on a temporary SQLite file whose name holds a fresh
 * Guid, and exposes the repository and DbContext from its service provider. xUnit builds one
 * instance for the "LowCode" collection, calling InitializeAsync before its first test and
 * DisposeAsync after its last, which shuts the application down and deletes the file.
 * NewTableAsync saves a table definition with fields and rules, then builds it; Row, Where and
 * Condition are static builders the tests import.
 */
using IxvoLio.Abp.LowCode;
using IxvoLio.Abp.LowCode.Entities;
using IxvoLio.Abp.LowCode.EntityFrameworkCore;
using IxvoLio.Abp.LowCode.Enums;
using IxvoLio.Abp.LowCode.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Xunit;

namespace IxvoLio.Abp.LowCode.Tests
{
    /// <summary>
    /// The application as the example starts it, on a SQLite file of its own.
    /// </summary>
    public class LowCodeFixture : IAsyncLifetime
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), $"lowcode-tests-{Guid.NewGuid():N}.db");

        public IAbpApplicationWithInternalServiceProvider Application { get; private set; }

        /// <summary>
        /// Each access resolves the service again from the application's provider; the fixture
        /// caches neither value.
        /// </summary>
        public IDataModelRepository Repository => Application.ServiceProvider.GetRequiredService<IDataModelRepository>();

        public LowCodeDbContext DbContext => Application.ServiceProvider.GetRequiredService<LowCodeDbContext>();

        public async Task InitializeAsync()
        {
            // With pooling off, Microsoft.Data.Sqlite closes each connection fully, so no pooled
            // handle keeps the file open when DisposeAsync deletes it.
            Application = await LowCodeHost.StartAsync($"Data Source={_file};Pooling=false");
        }

        public async Task DisposeAsync()
        {
            await Application.ShutdownAsync();
            Application.Dispose();
            File.Delete(_file);
        }

        /// <summary>
        /// A built table: Name (required), Amount, Qty, Total (= amount * qty), Paid, Due, and Note
        /// (needed when paid).
        /// </summary>
        public async Task<Guid> NewTableAsync()
        {
            // A Code built from a new Guid gives each call its own physical table.
            var table = new Table { Id = Guid.NewGuid(), Code = "T" + Guid.NewGuid().ToString("N") };
            table.Fields.Add(NewField("Name", FieldType.String, new DataRule { DataRuleType = DataRuleType.Required, Expression = "true", ErrorTips = "Name is required" }));
            table.Fields.Add(NewField("Amount", FieldType.Number));
            table.Fields.Add(NewField("Qty", FieldType.Number));
            // The expression refers to fields in mixed case, ${amount} and ${Qty}; the update
            // test's Total of 6 depends on both resolving.
            table.Fields.Add(NewField("Total", FieldType.Number, new DataRule { DataRuleType = DataRuleType.Calculate, Expression = "${amount} * ${Qty}" }));
            table.Fields.Add(NewField("Paid", FieldType.Boolean));
            table.Fields.Add(NewField("Due", FieldType.Date));
            table.Fields.Add(NewField("Note", FieldType.Text, new DataRule { DataRuleType = DataRuleType.Validate, Expression = "${paid}" }));
            DbContext.Tables.Add(table);
            await DbContext.SaveChangesAsync();
            // The definition is saved first because the build receives only the table's id.
            await Repository.BuildTableAsync(table.Id);
            return table.Id;
        }

        public static Field NewField(string code, FieldType fieldType, params DataRule[] dataRules)
        {
            // FieldType is stored as its int value.
            return new Field { Id = Guid.NewGuid(), Code = code, Name = code, FieldType = (int)fieldType, Published = true, DataRules = dataRules.ToList() };
        }

        public static Dictionary<string, object> Row(string name, object amount, bool paid = false)
        {
            // Qty is always 1 and Total always 0; the update test expects the Calculate rule to
            // replace the given Total.
            return new Dictionary<string, object> { ["Name"] = name, ["Amount"] = amount, ["Qty"] = 1, ["Total"] = 0, ["Paid"] = paid };
        }

        public static Filter Where(params QueryField[] fields)
        {
            // All fields go into a single QueryGroup; tests add further groups to Query or nest
            // them under Groups.
            return new Filter { Query = new List<QueryGroup> { new QueryGroup { Fields = fields.ToList() } } };
        }

        public static QueryField Condition(string name, Operation operation, string value, Conjunction conjunction = Conjunction.And)
        {
            return new QueryField { Name = name, Operation = operation, Value = value, Conjunction = conjunction };
        }
    }

    /// <summary>
    /// This binds the "LowCode" name to LowCodeFixture, so every class marked with that collection
    /// shares one instance.
    /// </summary>
    [CollectionDefinition("LowCode")]
    public class LowCodeCollection : ICollectionFixture<LowCodeFixture>
    {
    }
}
