/*
 * Exercises each operation of IDataModelRepository against the running application, with every
 * test first creating its own table through the shared fixture, so no test sees another's rows.
 * The static Row, Where and Condition helpers build the dictionaries and filters passed in. Reads
 * are checked under upper-case keys such as NAME, although rows are written with the field codes'
 * casing. NamesAsync reduces a read to sorted names, so those checks do not depend on row order.
 */
using IxvoLio.Abp.LowCode.Enums;
using Volo.Abp;
using Xunit;
using static IxvoLio.Abp.LowCode.Tests.LowCodeFixture;

namespace IxvoLio.Abp.LowCode.Tests
{
    /// <summary>
    /// The operations of IDataModelRepository, each through the application.
    /// </summary>
    [Collection("LowCode")]
    public class DataModelRepositoryTests
    {
        /// <summary>
        /// xUnit hands every class in the "LowCode" collection the same fixture instance, so the
        /// database file and application outlive each test and isolation comes only from the fresh
        /// table.
        /// </summary>
        private readonly LowCodeFixture _fixture;

        public DataModelRepositoryTests(LowCodeFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Names are sorted before returning, so callers compare against an ordered array however
        /// the table returns rows.
        /// </summary>
        private async Task<List<string>> NamesAsync(Guid tableId, Filter filter = null)
        {
            return (await _fixture.Repository.GetListAsync(tableId, filter)).Select(r => (string)r["NAME"]).OrderBy(n => n).ToList();
        }

        [Fact]
        public async Task BuildTable_AddsNewColumnsAndKeepsRows()
        {
            var tableId = await _fixture.NewTableAsync();
            var oldId = await _fixture.Repository.InsertAsync(tableId, Row("ann", 1));
            // The Color field goes only into the stored metadata, after a row already exists; the
            // rebuild below is what the test expects to add the column without dropping that row.
            _fixture.DbContext.Fields.Add(new Entities.Field { Id = Guid.NewGuid(), TableId = tableId, Code = "Color", Name = "Color", Published = true });
            await _fixture.DbContext.SaveChangesAsync();

            await _fixture.Repository.BuildTableAsync(tableId);
            var row = Row("bob", 2);
            row["Color"] = "red";
            await _fixture.Repository.InsertAsync(tableId, row);

            var rows = await _fixture.Repository.GetListAsync(tableId);
            // The older row is found by comparing ID with the value InsertAsync returned; a null
            // COLOR there shows the new column was added empty to an existing row.
            Assert.Null(rows.Single(r => r["ID"].Equals(oldId))["COLOR"]);
            Assert.Equal("red", rows.Single(r => !r["ID"].Equals(oldId))["COLOR"]);
        }

        [Fact]
        public async Task Insert_FillsSystemColumns()
        {
            var tableId = await _fixture.NewTableAsync();
            // Amount is given as the string "2.5", but 2.5m is expected back, so the value must be
            // converted to the column's number type somewhere between write and read.
            var id = (string)await _fixture.Repository.InsertAsync(tableId, Row("ann", "2.5"));

            var row = await _fixture.Repository.GetAsync(tableId, id);
            Assert.Equal(2.5m, row["AMOUNT"]);
            Assert.IsType<DateTime>(row["CREATIONTIME"]);
            Assert.Equal(false, row["ISDELETED"]);
        }

        [Fact]
        public async Task InsertAll_IsAllOrNothing_InsertMany_ReturnsIds()
        {
            var tableId = await _fixture.NewTableAsync();
            Assert.Equal(2, await _fixture.Repository.InsertAllAsync(tableId, new[] { Row("ann", 1), Row("bob", 2) }));
            // The second batch holds an empty Name, which breaks the Required rule; the count
            // staying at 2 shows "cid", though valid, was not kept either.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _fixture.Repository.InsertAllAsync(tableId, new[] { Row("cid", 3), Row("", 4) }));
            Assert.Equal(2, await _fixture.Repository.GetCountAsync(tableId));

            // The returned ids follow input order, so ids[1] belongs to "eve".
            var ids = await _fixture.Repository.InsertManyAsync(tableId, new[] { Row("dan", 1), Row("eve", 2) });
            Assert.Equal(2, ids.Count);
            Assert.Equal("eve", (await _fixture.Repository.GetAsync(tableId, (string)ids[1]))["NAME"]);
        }

        [Fact]
        public async Task Update_ChangesTheRow_UnknownIdGivesZero()
        {
            var tableId = await _fixture.NewTableAsync();
            var id = (string)await _fixture.Repository.InsertAsync(tableId, Row("ann", 1));

            Assert.Equal(1, await _fixture.Repository.UpdateAsync(tableId, id, Row("bob", 2)));
            var row = await _fixture.Repository.GetAsync(tableId, id);
            Assert.Equal("bob", row["NAME"]);
            // The update is expected to fill LASTMODIFICATIONTIME, which the insert payload never
            // sets.
            Assert.NotNull(row["LASTMODIFICATIONTIME"]);
            // A partial update keeps the stored Name and recomputes Total from the stored Amount.
            Assert.Equal(1, await _fixture.Repository.UpdateAsync(tableId, id, new Dictionary<string, object> { ["Qty"] = 3 }));
            row = await _fixture.Repository.GetAsync(tableId, id);
            // Traced: the first update stored Amount 2 from Row("bob", 2), the partial update sets
            // Qty 3, so the Calculate rule gives Total 2 * 3 = 6.
            Assert.Equal(("bob", 6m), ((string)row["NAME"], (decimal)row["TOTAL"]));
            // An id that matches no row yields a count of 0 rather than an exception.
            Assert.Equal(0, await _fixture.Repository.UpdateAsync(tableId, "missing", Row("cid", 3)));
        }

        [Fact]
        public async Task UpdateMany_ReturnsUpdatedIds_SkipsEntriesWithoutId()
        {
            var tableId = await _fixture.NewTableAsync();
            var id = (string)await _fixture.Repository.InsertAsync(tableId, Row("ann", 1));
            var change = Row("bob", 2);
            // The ID key marks which row an entry updates; Row never sets it.
            change["ID"] = id;

            var ids = await _fixture.Repository.UpdateManyAsync(tableId, new[] { change, Row("cid", 3) });
            Assert.Equal(new object[] { id }, ids);
            // Only "bob" remains, so the entry without ID was neither updated nor inserted as a
            // new row.
            Assert.Equal(new[] { "bob" }, await NamesAsync(tableId));
        }

        [Fact]
        public async Task UpdateByFilter_ChangesOnlyMatchingRows()
        {
            var tableId = await _fixture.NewTableAsync();
            await _fixture.Repository.InsertManyAsync(tableId, new[] { Row("ann", 1), Row("bob", 2) });

            // Amount = "1" matches only ann's row, so one row changes and its Name becomes "zed",
            // leaving bob and zed.
            Assert.Equal(1, await _fixture.Repository.UpdateByFilterAsync(tableId, Row("zed", 9), Where(Condition("Amount", Operation.Equals, "1"))));
            Assert.Equal(new[] { "bob", "zed" }, await NamesAsync(tableId));
        }

        [Fact]
        public async Task Merge_AddsCoversKeepsOrFails()
        {
            var tableId = await _fixture.NewTableAsync();
            var row = Row("ann", 1);
            row["ID"] = "m-1";

            // The given ID "m-1" is used for the new row, and Data carries that id back.
            var added = await _fixture.Repository.MergeAsync(tableId, row);
            Assert.Equal((DataMergeStatus.Add, "m-1"), (added.Status, added.Data));
            Assert.NotNull(await _fixture.Repository.GetAsync(tableId, "m-1"));

            // The Name is changed in the same dictionary, so the merges below target the existing
            // "m-1" row.
            row["Name"] = "bob";
            // With UnCover the existing row is left as it was and the result is Exist.
            Assert.Equal(DataMergeStatus.Exist, (await _fixture.Repository.MergeAsync(tableId, row, ImportRepeat.UnCover)).Status);
            // Called without a repeat mode, the first entry covers the row with "bob"; the second
            // has a null Name and no ID, and fails with the Required rule's ErrorTips text from
            // the fixture.
            var results = await _fixture.Repository.MergeManyAsync(tableId, new[] { row, Row(null, 2) });
            Assert.Equal(new[] { DataMergeStatus.Cover, DataMergeStatus.Faild }, results.Select(r => r.Status));
            Assert.Equal("Name is required", results[1].Message);
            // One row with "bob": UnCover changed nothing, Cover wrote the name, and the failed
            // entry added no row.
            Assert.Equal(new[] { "bob" }, await NamesAsync(tableId));
        }

        [Fact]
        public async Task Deletes_HideRowsFromEveryRead()
        {
            var tableId = await _fixture.NewTableAsync();
            var annId = (string)await _fixture.Repository.InsertAsync(tableId, Row("ann", 1));
            var child = Row("bob", 2);
            child["ADAPTERFKID"] = annId;
            await _fixture.Repository.InsertManyAsync(tableId, new[] { child, Row("cid", 3) });

            Assert.Equal(1, await _fixture.Repository.DeleteAsync(tableId, annId));
            // Deleting the same id again gives 0, so a row already deleted is not counted twice.
            Assert.Equal(0, await _fixture.Repository.DeleteAsync(tableId, annId));
            // The rows that reference the parent in ADAPTERFKID are deleted.
            Assert.Equal(1, await _fixture.Repository.DeleteByParentIdAsync(tableId, annId));
            Assert.Equal(1, await _fixture.Repository.DeleteByFilterAsync(tableId, Where(Condition("Name", Operation.Equals, "cid"))));

            Assert.Null(await _fixture.Repository.GetAsync(tableId, annId));
            // Traced: ann went by id, bob by its ADAPTERFKID link to ann, cid by the Name filter,
            // so the count of 3 rows drops to 0.
            Assert.Equal(0, await _fixture.Repository.GetCountAsync(tableId));
            // The ISDELETED condition holds beside groups joined by Or.
            var filter = Where(Condition("Name", Operation.Equals, "ann"));
            // SQL binds AND before OR, so an ISDELETED test placed beside the groups without
            // brackets would let the deleted bob row through the Or branch; an empty result shows
            // it applies to the whole filter.
            filter.Query.Add(new QueryGroup { Conjunction = Conjunction.Or, Fields = { Condition("Name", Operation.Equals, "bob") } });
            Assert.Empty(await NamesAsync(tableId, filter));
        }

        [Fact]
        public async Task VerifyUnique_FindsTakenValues()
        {
            var tableId = await _fixture.NewTableAsync();
            await _fixture.Repository.InsertAsync(tableId, Row("ann", 1));

            // The field is named in lower case as "name", yet it matches the Name field, and the
            // taken value "ann" is reported as not unique.
            Assert.False(await _fixture.Repository.VerifyUniqueAsync(tableId, "name", "ann", null));
            // The same taken value passes when it is also given as the fourth argument.
            Assert.True(await _fixture.Repository.VerifyUniqueAsync(tableId, "name", "ann", "ann"));
            Assert.True(await _fixture.Repository.VerifyUniqueAsync(tableId, "name", "bob", null));
            // An unknown field code throws UserFriendlyException rather than returning false.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _fixture.Repository.VerifyUniqueAsync(tableId, "missing", "ann", null));
        }

        [Fact]
        public async Task Get_ReturnsTheRowOrItsFields_OrNull()
        {
            var tableId = await _fixture.NewTableAsync();
            var id = (string)await _fixture.Repository.InsertAsync(tableId, Row("ann", 1));

            Assert.Equal("ann", (await _fixture.Repository.GetAsync(tableId, id))["NAME"]);
            // Passing a field list restricts the returned row to exactly those keys.
            Assert.Equal(new[] { "NAME" }, (await _fixture.Repository.GetAsync(tableId, id, new[] { "NAME" })).Keys);
            Assert.Null(await _fixture.Repository.GetAsync(tableId, "missing"));
        }

        [Fact]
        public async Task GetList_FollowsNestedGroupsOrderAndFields()
        {
            var tableId = await _fixture.NewTableAsync();
            await _fixture.Repository.InsertManyAsync(tableId, new[] { Row("ann", 1), Row("bob", 5), Row("cid", 10), Row("dan", 20) });
            // (Amount >= 5 AND (Name = bob OR Name = dan)) OR (Name = ann)
            var filter = Where(Condition("Amount", Operation.GreaterThanOrEqual, "5"));
            // The nested group is attached to the first group's Groups, and its second condition
            // joins with Or.
            filter.Query[0].Groups.Add(new QueryGroup { Fields = { Condition("Name", Operation.Equals, "bob"), Condition("Name", Operation.Equals, "dan", Conjunction.Or) } });
            filter.Query.Add(new QueryGroup { Conjunction = Conjunction.Or, Fields = { Condition("Name", Operation.Equals, "ann") } });
            filter.Orders.Add(new FieldOrder { Name = "AMOUNT", Order = OrderType.Desc });
            filter.Fields = new[] { "NAME" };

            var rows = await _fixture.Repository.GetListAsync(tableId, filter);
            // Traced: ann (1) passes through the Or group, bob (5) and dan (20) pass the first
            // group, cid (10) fails the name check; ordering by AMOUNT descending gives dan, bob,
            // ann.
            Assert.Equal(new[] { "dan", "bob", "ann" }, rows.Select(r => r["NAME"]));
            // Fields holds only NAME, so each returned row has a single entry.
            Assert.All(rows, r => Assert.Single(r));
        }

        [Fact]
        public async Task GetPagedList_ReturnsTheSecondPage()
        {
            var tableId = await _fixture.NewTableAsync();
            await _fixture.Repository.InsertManyAsync(tableId, new[] { Row("ann", 1), Row("bob", 2), Row("cid", 3) });
            var filter = new Filter();
            filter.Orders.Add(new FieldOrder { Name = "NAME", Order = OrderType.Asc });

            var page = await _fixture.Repository.GetPagedListAsync(tableId, filter, skipCount: 2, maxResultCount: 2);
            // Ordered by name, the rows are ann, bob, cid; skipping 2 leaves only cid, so the page
            // holds one row though up to 2 were allowed.
            Assert.Equal(new[] { "cid" }, page.Select(r => r["NAME"]));
        }

        [Fact]
        public async Task GetCount_CountsMatchingRows()
        {
            var tableId = await _fixture.NewTableAsync();
            await _fixture.Repository.InsertManyAsync(tableId, new[] { Row("ann", 1), Row("bob", 2), Row("cid", 3) });

            // Amount > "1" excludes ann (1) and keeps bob (2) and cid (3), giving 2.
            Assert.Equal(2, await _fixture.Repository.GetCountAsync(tableId, Where(Condition("Amount", Operation.GreaterThan, "1"))));
        }

        [Fact]
        public async Task Aggregates_ComputeOverFilteredRows()
        {
            var tableId = await _fixture.NewTableAsync();
            await _fixture.Repository.InsertManyAsync(tableId, new[] { Row("ann", 2), Row("bob", 4), Row("cid", 100) });
            // Excluding cid drops 100, leaving amounts 2 and 4: average 3, min 2, max 4, sum 6.
            var filter = Where(Condition("Name", Operation.NotEqual, "cid"));

            // Results are passed through Convert.ToDecimal, so the checks hold whatever numeric
            // type the aggregate comes back as.
            Assert.Equal(3m, Convert.ToDecimal(await _fixture.Repository.GetAverageAsync(tableId, "AMOUNT", filter)));
            Assert.Equal(2m, Convert.ToDecimal(await _fixture.Repository.GetMinAsync(tableId, "AMOUNT", filter)));
            Assert.Equal(4m, Convert.ToDecimal(await _fixture.Repository.GetMaxAsync(tableId, "AMOUNT", filter)));
            Assert.Equal(6m, Convert.ToDecimal(await _fixture.Repository.GetSumAsync(tableId, "AMOUNT", filter)));
        }

        [Fact]
        public async Task GetDataTable_IsNamedAfterThePhysicalTable()
        {
            var tableId = await _fixture.NewTableAsync();
            await _fixture.Repository.InsertManyAsync(tableId, new[] { Row("ann", 1), Row("bob", 2) });

            var dataTable = await _fixture.Repository.GetDataTableAsync(tableId);
            // The DataTable is expected to carry the table definition's Code in upper case as its
            // name.
            Assert.Equal(_fixture.DbContext.Tables.Find(tableId).Code.ToUpper(), dataTable.TableName);
            Assert.Equal(new[] { "ann", "bob" }, dataTable.Rows.Cast<System.Data.DataRow>().Select(r => r["NAME"]).OrderBy(n => n));
        }

        [Fact]
        public async Task Import_WritesAResultIntoEachRow()
        {
            var tableId = await _fixture.NewTableAsync();
            var dataTable = new System.Data.DataTable();
            // Every column is added without a type, so each cell, including "1.5" and "false",
            // arrives as a string.
            foreach (var column in new[] { "Name", "Amount", "Paid", "Owner" }) dataTable.Columns.Add(column);
            dataTable.Rows.Add("ann", "1.5", "false", "u1");
            dataTable.Rows.Add("", "2", "false", "u2");
            dataTable.Rows.Add("bob", "3", "false", "u3");

            var result = await _fixture.Repository.ImportAsync(tableId, dataTable, "Owner");
            // The second row's empty Name fails, and each row carries its outcome as a string in
            // ImportResultStatus.
            Assert.Equal(new[] { "Add", "Faild", "Add" }, result.Rows.Cast<System.Data.DataRow>().Select(r => r["ImportResultStatus"]));
            Assert.Equal("Name is required", result.Rows[1]["ImportResultMessage"]);
            var rows = await _fixture.Repository.GetListAsync(tableId);
            Assert.All(rows, r => Assert.Equal("Import", r["ADAPTER"]));
            // All imported rows share one ADAPTERFKID value.
            Assert.Single(rows.Select(r => r["ADAPTERFKID"]).Distinct());
            // ImportResultData holds the new row's id, which reads back with the Owner value "u1"
            // from that source row.
            Assert.Equal("u1", (await _fixture.Repository.GetAsync(tableId, (string)result.Rows[0]["ImportResultData"]))["OWNER"]);
        }
    }
}
