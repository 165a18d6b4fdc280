/*
 * Exercises the shared fixture's repository against a fresh table per test by inserting rows and
 * then either filtering them or reading them back. The operation theory seeds three rows and
 * compares the sorted NAME values that each filter returns. The other tests check that an empty
 * nested group is ignored, that inserts are rejected or computed by data rules, and that input
 * strings are parsed independently of the current culture.
 */
using System.Globalization;
using IxvoLio.Abp.LowCode.Enums;
using Volo.Abp;
using Xunit;
using static IxvoLio.Abp.LowCode.Tests.LowCodeFixture;

namespace IxvoLio.Abp.LowCode.Tests
{
    /// <summary>
    /// The rules under the repository: filter operations, data rules, conversion and groups.
    /// </summary>
    [Collection("LowCode")]
    public class RuleTests
    {
        /// <summary>
        /// Shared by every class in the "LowCode" collection, whose tests xUnit runs one after
        /// another rather than in parallel.
        /// </summary>
        private readonly LowCodeFixture _fixture;

        public RuleTests(LowCodeFixture fixture)
        {
            _fixture = fixture;
        }

        // ann: Amount 1, Note "x"; bob: Amount 5, no Note; cid: Amount 10, Note "y".
        private async Task<Guid> NewTableWithRowsAsync()
        {
            // A new table per call keeps rows inserted by other tests out of the results.
            var tableId = await _fixture.NewTableAsync();
            var ann = Row("ann", 1);
            ann["Note"] = "x";
            var cid = Row("cid", 10);
            cid["Note"] = "y";
            // Only bob has no Note, which is why IsNull selects bob alone and IsNotNull selects
            // the other two.
            await _fixture.Repository.InsertManyAsync(tableId, new[] { ann, Row("bob", 5), cid });
            return tableId;
        }

        [Theory]
        [InlineData(Operation.Equals, "Amount", "5", "bob")]
        [InlineData(Operation.NotEqual, "Amount", "5", "ann,cid")]
        [InlineData(Operation.LessThan, "Amount", "5", "ann")]
        [InlineData(Operation.GreaterThan, "Amount", "5", "cid")]
        [InlineData(Operation.LessThanOrEqual, "Amount", "5", "ann,bob")]
        [InlineData(Operation.GreaterThanOrEqual, "Amount", "5", "bob,cid")]
        [InlineData(Operation.Contains, "Name", "n", "ann")]
        [InlineData(Operation.NotContains, "Name", "n", "bob,cid")]
        [InlineData(Operation.In, "Amount", "1, 10", "ann,cid")]
        [InlineData(Operation.NotIn, "Name", "ann,cid", "bob")]
        [InlineData(Operation.IsNull, "Note", null, "bob")]
        [InlineData(Operation.IsNotNull, "Note", null, "ann,cid")]
        public async Task Operations_SelectTheirRows(Operation operation, string field, string value, string names)
        {
            var tableId = await NewTableWithRowsAsync();

            // Filters use the field names as given, but rows are read by upper-case keys. For
            // example, LessThanOrEqual 5 keeps amounts 1 and 5, giving "ann,bob", and the space in
            // "1, 10" must not stop the In match.
            var rows = await _fixture.Repository.GetListAsync(tableId, Where(Condition(field, operation, value)));
            Assert.Equal(names, string.Join(",", rows.Select(r => r["NAME"]).OrderBy(n => n)));
        }

        [Fact]
        public async Task EmptyGroups_AreDropped()
        {
            var tableId = await NewTableWithRowsAsync();
            var filter = Where();
            // Only bob is expected, so the empty child group must neither match nothing nor widen
            // the result to all rows.
            filter.Query.Add(new QueryGroup { Fields = { Condition("Name", Operation.Equals, "bob") }, Groups = { new QueryGroup() } });

            Assert.Equal("bob", (await _fixture.Repository.GetListAsync(tableId, filter)).Single()["NAME"]);
        }

        [Fact]
        public async Task DataRules_RejectOrCompute()
        {
            var tableId = await _fixture.NewTableAsync();

            // A name of only whitespace counts as missing.
            var required = await Assert.ThrowsAsync<UserFriendlyException>(() => _fixture.Repository.InsertAsync(tableId, Row(" ", 1)));
            Assert.Equal("Name is required", required.Message);
            // Marking the row as paid while it has no Note fails validation, and the message is
            // compared exactly.
            var validate = await Assert.ThrowsAsync<UserFriendlyException>(() => _fixture.Repository.InsertAsync(tableId, Row("ann", 1, paid: true)));
            Assert.Equal("[Note]校验不通过", validate.Message);

            var row = Row("ann", "2.5");
            row["Qty"] = 4;
            // The expected TOTAL of 10 is the string amount 2.5 times Qty 4.
            var id = (string)await _fixture.Repository.InsertAsync(tableId, row);
            Assert.Equal(10m, (await _fixture.Repository.GetAsync(tableId, id))["TOTAL"]);
        }

        [Fact]
        public async Task InputValues_AreConvertedWithTheInvariantCulture()
        {
            var tableId = await _fixture.NewTableAsync();
            var culture = CultureInfo.CurrentCulture;
            // German formatting uses a comma as the decimal separator, so culture-dependent
            // parsing would not turn "1.5" into 1.5.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var row = Row("ann", "1.5");
                row["Due"] = "2026-03-04";
                var id = (string)await _fixture.Repository.InsertAsync(tableId, row);

                var stored = await _fixture.Repository.GetAsync(tableId, id);
                Assert.Equal(1.5m, stored["AMOUNT"]);
                Assert.Equal(new DateTime(2026, 3, 4), stored["DUE"]);
            }
            finally
            {
                // Restored even on failure so later tests on this thread keep their culture.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
