/*
 * Stores, reads and soft-deletes rows of runtime-defined tables through SqlSugar, while the table
 * and field definitions come from EF Core repositories. Most operations first load the table's
 * published, non-virtual fields and resolve its physical table name. Every write then passes its
 * input through FormatAndVerifyInputDataAsync, which converts values, checks required and validate
 * rules and computes calculated fields. Queries, updates and deletes build a Filter through
 * FillQueryFields, which appends an ISDELETED = false group on each call; a resolver then turns
 * the Filter into SqlSugar conditional models. MergeAsync and ImportAsync choose insert or update
 * per row, depending on whether a live row with the given ID exists.
 */
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IxvoLio.Abp.LowCode.Core;
using IxvoLio.Abp.LowCode.Enums;
using IxvoLio.Abp.LowCode.Extensions;
using IxvoLio.Abp.LowCode.Resolvers;
using IxvoLio.Abp.LowCode.Entities;
using IxvoLio.Abp.Extenssions;
using Volo.Abp.Timing;
using Volo.Abp.Guids;
using System.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Users;
using Volo.Abp;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace IxvoLio.Abp.LowCode.Repositories
{
    /// <summary>
    /// Every method reloads the definitions it needs from the repositories. The only instance state
    /// is the injected services, so calls do not share data between them.
    /// </summary>
    public class DataModelRepository : DataModelBaseRepository, IDataModelRepository
    {
        /// <summary>
        /// Runs every row-level query, insert and update against the physical tables, addressed by
        /// the name that GetBuildTableNameAsync returns.
        /// </summary>
        private readonly ISqlSugarClient _sugarClient;
        /// <summary>
        /// Evaluates data rule expressions, with the field values passed in as named DynamicData
        /// inputs.
        /// </summary>
        private readonly IDynamicEval _dynamicEval;
        /// <summary>
        /// Supplies the order in which calculated fields are evaluated in
        /// FormatAndVerifyInputDataAsync.
        /// </summary>
        private readonly TableManager _tableManager;
        private readonly IFieldTypeProviderManager _fieldTypeProviderManager;
        /// <summary>
        /// Turns the formatted query groups of a Filter into the conditional models passed to
        /// SqlSugar Where calls.
        /// </summary>
        private readonly IFilterGroupToConditionalModel _filterGroupToConditionalModel;
        private readonly ICurrentUser _currentUser;
        private readonly IFieldRepository _fieldRepository;
        private readonly ITableRepository _tableRepository;
        /// <summary>
        /// Supplies CREATIONTIME in the three Insert methods. The update, merge and delete paths
        /// take DateTime.Now instead.
        /// </summary>
        private readonly IClock _clock;
        /// <summary>
        /// Creates the string IDs of new rows and the per-call batch id of ImportAsync.
        /// </summary>
        private readonly IGuidGenerator _generator;

        public DataModelRepository(
            ISqlSugarClient sugarClient,
            ITableRepository tableRepository,
            IClock clock,
            IGuidGenerator guidGenerator,
            IDynamicEval dynamicEval,
            TableManager tableManager,
            IFieldTypeProviderManager fieldTypeProviderManager,
            IFilterGroupToConditionalModel filterGroupToConditionalModel,
            ICurrentUser currentUser,
            IFieldRepository fieldRepository
            )
        {
            _sugarClient = sugarClient;
            _dynamicEval = dynamicEval;
            _tableManager = tableManager;
            _fieldTypeProviderManager = fieldTypeProviderManager;
            _filterGroupToConditionalModel = filterGroupToConditionalModel;
            _currentUser = currentUser;
            _fieldRepository = fieldRepository;
            _tableRepository = tableRepository;
            _clock = clock;
            _generator = guidGenerator;
        }

        /// <summary>
        /// Row operations go through SqlSugar rather than EF Core, so this reports change tracking
        /// as off.
        /// </summary>
        public bool? IsChangeTrackingEnabled => false;

        /// <summary>
        /// Creates or alters the physical table of a definition. It builds a runtime class from the
        /// extend fields plus every non-virtual field, published or not, and hands that class to
        /// SqlSugar code-first. The write paths, by contrast, only use published fields.
        /// </summary>
        public async Task BuildTableAsync(Guid tableId, CancellationToken cancellationToken = default)
        {
            var table = await (await _tableRepository.GetQueryableAsync().ConfigureAwait(false))
                .Where(t => t.Id == tableId)
                .Include(t => t.Fields.Where(f => f.Virtually == false))
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            // The shared extend fields come first, followed by the table's own fields. Both lists
            // go through the same column mapping below.
            List<Field> fields = new List<Field>();
            fields.AddRange(LowCodeConsts.ExtendFields);
            fields.AddRange(table.Fields);

            string tableName = await _tableRepository.GetBuildTableNameAsync(table, cancellationToken).ConfigureAwait(false);
            // IsDisabledDelete keeps InitTables from dropping existing columns that are no longer
            // properties of the built class.
            var tableBuilder = _sugarClient.DynamicBuilder()
                .CreateClass(tableName, new SugarTable() { IsDisabledDelete = true });
            foreach (var field in fields)
            {
                // A field whose FieldType matches no registered provider gets no column at all.
                var fieldProvider = _fieldTypeProviderManager.Providers.FirstOrDefault(x => x.Id == field.FieldType);
                if (fieldProvider != null)
                {
                    // Only primary fields are NOT NULL. String columns take the field's Size, or
                    // 100 when Size is null. For example, a string field with Size 50 gets length
                    // 50, and one with no Size gets 100.
                    var propertyInfo = new SugarColumn()
                    {
                        IsNullable = field.IsPrimary == false,
                        IsPrimaryKey = field.IsPrimary,
                        Length = fieldProvider.CsType == typeof(string) ? (field.Size ?? 100) : 0,
                        DefaultValue = field.DefaultValue,
                        DecimalDigits = field.FieldType == FieldTypeExtenssion.ToInt(FieldType.Date) ? field.Scale ?? 4 : 0
                    };

                    // The Text provider is given a list of per-database large-text column types
                    // instead of a sized varchar. SqlSugar picks the one that fits the connected
                    // database.
                    if (fieldProvider.Id == FieldTypeExtenssion.ToInt(FieldType.Text)) propertyInfo.ColumnDataType = "varcharmax,longtext,text,clob";
                    // Column names are upper-cased. The rest of the class addresses columns by
                    // upper-case names such as ID, ISDELETED and field.Code.ToUpper().
                    tableBuilder.CreateProperty(field.Code.ToUpper(), fieldProvider.CsType, propertyInfo);

                }
            }
            // BuilderType materialises the runtime type, and InitTables creates the table from it
            // or adds the missing columns.
            _sugarClient.CodeFirst.InitTables(tableBuilder.BuilderType());
        }

        /// <summary>
        /// Inserts one row and returns its ID. The input is formatted and validated without stored
        /// values. System columns are then added only where the formatted data lacks them.
        /// </summary>
        public async Task<object> InsertAsync(Guid tableId, Dictionary<string, object> data, CancellationToken cancellationToken = default)
        {
            var table = await (await _tableRepository.GetNoTrackingQueryableAsync().ConfigureAwait(false))
                .Where(t => t.Id == tableId)
                .Include(t => t.Fields.Where(f => f.Published && f.Virtually == false))
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(table, cancellationToken).ConfigureAwait(false);

            // No oldData is passed, so the rules and calculations see only the values supplied in
            // data.
            var ndata = await FormatAndVerifyInputDataAsync(table.Fields, data).ConfigureAwait(false);

            // The ID is the string form of a new Guid. Because TryAdd is used, an ID already
            // present in the formatted data is kept, and that is the value returned.
            ndata.TryAdd("ID", _generator.Create().ToString());
            ndata.TryAdd("CREATIONTIME", _clock.Now);
            ndata.TryAdd("ISDELETED", false);
            if (_currentUser.Id != null) ndata.TryAdd("CREATORID", _currentUser.Id.Value.ToString());
            // Each dictionary key becomes a column of the INSERT into the physical table named by
            // AS.
            int insertCount = await _sugarClient.Insertable<Dictionary<string, object>>(ndata).AS(tableName).ExecuteCommandAsync(cancellationToken).ConfigureAwait(false);


            // A zero row count is reported as a UserFriendlyException logged at Warning level, not
            // as a null result.
            if (insertCount > 0)
            {
                return ndata["ID"];
            }
            else
            {
                throw new UserFriendlyException(message: $"insert data error", logLevel: LogLevel.Warning);
            }
        }

        /// <summary>
        /// Formats and validates every row before writing any of them, so a rule failure in any row
        /// throws before the database is touched. The rows are then written in one Insertable call,
        /// and the method returns its affected-row count rather than the IDs.
        /// </summary>
        public async Task<int> InsertAllAsync(Guid tableId, ICollection<Dictionary<string, object>> list, CancellationToken cancellationToken = default)
        {
            var table = await (await _tableRepository.GetNoTrackingQueryableAsync().ConfigureAwait(false))
                .Where(t => t.Id == tableId)
                .Include(t => t.Fields.Where(f => f.Published && f.Virtually == false))
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(table, cancellationToken).ConfigureAwait(false);

            var rows = new List<Dictionary<string, object>>();
            foreach (var item in list)
            {
                var ndata = await FormatAndVerifyInputDataAsync(table.Fields, item).ConfigureAwait(false);
                ndata.TryAdd("ID", _generator.Create().ToString());
                ndata.TryAdd("CREATIONTIME", _clock.Now);
                ndata.TryAdd("ISDELETED", false);
                if (_currentUser.Id != null) ndata.TryAdd("CREATORID", _currentUser.Id.Value.ToString());
                rows.Add(ndata);
            }
            // One Insertable over the whole list means the rows are sent together, and the count
            // covers all of them.
            return await _sugarClient.Insertable<Dictionary<string, object>>(rows).AS(tableName).ExecuteCommandAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Inserts the rows one at a time and returns the IDs of those reporting at least one
        /// affected row. A validation exception in a later row stops the loop, and the earlier rows
        /// stay written. A row that inserts nothing is left out of the result, so the returned list
        /// can be shorter than the input.
        /// </summary>
        public async Task<List<object>> InsertManyAsync(Guid tableId, ICollection<Dictionary<string, object>> list, CancellationToken cancellationToken = default)
        {
            var table = await (await _tableRepository.GetNoTrackingQueryableAsync().ConfigureAwait(false))
                .Where(t => t.Id == tableId)
                .Include(t => t.Fields.Where(f => f.Published && f.Virtually == false))
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(table, cancellationToken).ConfigureAwait(false);

            var results = new List<object>();
            foreach (var item in list)
            {
                var ndata = await FormatAndVerifyInputDataAsync(table.Fields, item).ConfigureAwait(false);
                ndata.TryAdd("ID", _generator.Create().ToString());
                ndata.TryAdd("CREATIONTIME", _clock.Now);
                ndata.TryAdd("ISDELETED", false);
                if (_currentUser.Id != null) ndata.TryAdd("CREATORID", _currentUser.Id.Value.ToString());
                int insertCount = await _sugarClient.Insertable<Dictionary<string, object>>(ndata).AS(tableName).ExecuteCommandAsync(cancellationToken).ConfigureAwait(false);
                if (insertCount > 0)
                {
                    results.Add(ndata["ID"]);
                }
            }

            return results;
        }

        /// <summary>
        /// Updates one live row by ID. It first reads the current row, so that rules and
        /// calculations can use stored values for fields absent from data. The modification time
        /// and the current user are added unless the data already carries them. Returns the
        /// affected-row count, which is 0 when the ID is missing or soft-deleted, because
        /// FillQueryFields adds ISDELETED = false.
        /// </summary>
        public async Task<int> UpdateAsync(Guid tableId, string id, Dictionary<string, object> data, CancellationToken cancellationToken = default)
        {
            var table = await (await _tableRepository.GetNoTrackingQueryableAsync().ConfigureAwait(false))
                 .Where(t => t.Id == tableId)
                 .Include(t => t.Fields.Where(f => f.Published && f.Virtually == false))
                 .FirstOrDefaultAsync(cancellationToken)
                 .ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(table, cancellationToken).ConfigureAwait(false);

            var oldData = await GetAsync(tableId, id, null, cancellationToken).ConfigureAwait(false);
            var ndata = await FormatAndVerifyInputDataAsync(table.Fields, data, oldData).ConfigureAwait(false);
            if (ndata.ContainsKey("LASTMODIFICATIONTIME") == false) ndata.Add("LASTMODIFICATIONTIME", DateTime.Now);
            if (ndata.ContainsKey("LASTMODIFIERID") == false && _currentUser.Id != null) ndata.Add("LASTMODIFIERID", _currentUser.Id.Value.ToString());

            // table.Fields.ToList() hands FillQueryFields a copy, because FillQueryFields appends
            // the extend fields to the list it receives. This leaves table.Fields itself
            // unchanged.
            var filter = await FillQueryFields(null, new List<QueryField>
            {
                new QueryField { Conjunction = Conjunction.And, Name = "ID", Operation = Operation.Equals, CsType = typeof(string), Value = id },
            }, fields: table.Fields.ToList()).ConfigureAwait(false);
            var updateable = _sugarClient.Updateable<object>().AS(tableName);
            var conditionalmodels = await _filterGroupToConditionalModel.Resolve(filter.Query).ConfigureAwait(false);
            var updateTemp = updateable.Where(conditionalmodels);
            // Each formatted key becomes a SET column. A field with a calculate rule is computed
            // with the stored values of the fields missing from the input (see
            // FormatAndVerifyInputDataAsync).
            updateTemp = ndata.Aggregate(updateTemp, (current, item) => current.SetColumns(item.Key, item.Value));
            return await updateTemp.ExecuteCommandAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the UpdateAsync steps for each entry that has an "ID" key; entries without one are
        /// skipped silently. Each row is read, validated and updated separately. An exception ends
        /// the loop and leaves the earlier updates in place. Returns the IDs of rows that reported
        /// an affected row.
        /// </summary>
        public async Task<List<object>> UpdateManyAsync(Guid tableId, ICollection<Dictionary<string, object>> list, CancellationToken cancellationToken = default)
        {
            var table = await (await _tableRepository.GetNoTrackingQueryableAsync().ConfigureAwait(false))
               .Where(t => t.Id == tableId)
               .Include(t => t.Fields.Where(f => f.Published && f.Virtually == false))
               .FirstOrDefaultAsync(cancellationToken)
               .ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(table, cancellationToken).ConfigureAwait(false);

            var results = new List<object>();
            foreach (var data in list)
            {
                if (data.ContainsKey("ID"))
                {
                    // A null ID value yields a null id. The GetAsync lookup and the ID condition
                    // then both use null.
                    string id = data["ID"]?.ToString();
                    var oldData = await GetAsync(tableId, id, null, cancellationToken).ConfigureAwait(false);
                    var ndata = await FormatAndVerifyInputDataAsync(table.Fields, data, oldData).ConfigureAwait(false);
                    if (ndata.ContainsKey("LASTMODIFICATIONTIME") == false) ndata.Add("LASTMODIFICATIONTIME", DateTime.Now);
                    if (ndata.ContainsKey("LASTMODIFIERID") == false && _currentUser.Id != null) ndata.Add("LASTMODIFIERID", _currentUser.Id.Value.ToString());

                    var filter = await FillQueryFields(null, new List<QueryField>
                    {
                        new QueryField { Conjunction = Conjunction.And, Name = "ID", Operation = Operation.Equals, CsType = typeof(string), Value = id },
                    }, fields: table.Fields.ToList()).ConfigureAwait(false);
                    var updateable = _sugarClient.Updateable<object>().AS(tableName);
                    var conditionalmodels = await _filterGroupToConditionalModel.Resolve(filter.Query).ConfigureAwait(false);
                    var updateTemp = updateable.Where(conditionalmodels);
                    updateTemp = ndata.Aggregate(updateTemp, (current, item) => current.SetColumns(item.Key, item.Value));
                    int updateCount = await updateTemp.ExecuteCommandAsync(cancellationToken).ConfigureAwait(false);
                    if (updateCount > 0)
                    {
                        results.Add(id);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Applies the same values to every live row that matches the filter. No stored row is
        /// read, so rules and calculations see only data. A Required or Validate condition that
        /// evaluates true for a field absent from data therefore throws, whatever the rows hold.
        /// With a null filter, only the ISDELETED group remains and every live row is updated.
        /// </summary>
        public async Task<int> UpdateByFilterAsync(Guid tableId, Dictionary<string, object> data, Filter filter = null, CancellationToken cancellationToken = default)
        {
            var table = await (await _tableRepository.GetNoTrackingQueryableAsync().ConfigureAwait(false))
                 .Where(t => t.Id == tableId)
                 .Include(t => t.Fields.Where(f => f.Published && f.Virtually == false))
                 .FirstOrDefaultAsync(cancellationToken)
                 .ConfigureAwait(false);
            string tableName = await _tableRepository.GetBuildTableNameAsync(table, cancellationToken).ConfigureAwait(false);

            var ndata = await FormatAndVerifyInputDataAsync(table.Fields, data).ConfigureAwait(false);
            if (ndata.ContainsKey("LASTMODIFICATIONTIME") == false) ndata.Add("LASTMODIFICATIONTIME", DateTime.Now);
            if (ndata.ContainsKey("LASTMODIFIERID") == false && _currentUser.Id != null) ndata.Add("LASTMODIFIERID", _currentUser.Id.Value.ToString());

            // FillQueryFields appends its ISDELETED group to the caller's Filter.Query, so a
            // Filter object passed in carries that extra group after the call.
            var filterResult = await FillQueryFields(filter, null, fields: table.Fields.ToList()).ConfigureAwait(false);
            var updateable = _sugarClient.Updateable<object>().AS(tableName);
            var conditionalmodels = await _filterGroupToConditionalModel.Resolve(filterResult.Query).ConfigureAwait(false);
            var updateTemp = updateable.Where(conditionalmodels);
            updateTemp = ndata.Aggregate(updateTemp, (current, item) => current.SetColumns(item.Key, item.Value));
            return await updateTemp.ExecuteCommandAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Inserts or updates one row depending on its "ID". If data has an ID and a live row with
        /// it exists, the row is updated (Cover) or left untouched (UnCover returns Exist).
        /// Otherwise a new row is inserted. For example, ID "a" with an existing row and repeat
        /// Cover gives an update and Status Cover. Errors inside the try come back as Faild
        /// results, but a failure in the initial GetAsync lookup propagates.
        /// </summary>
        public async Task<DataMergeResult> MergeAsync(Guid tableId, Dictionary<string, object> data, ImportRepeat repeat = ImportRepeat.Cover, CancellationToken cancellationToken = default)
        {
            // Stays true when there is no ID key or no live row with that ID. In that case even a
            // supplied ID leads to an insert.
            bool add = true;
            string id = string.Empty;
            IDictionary<string, object> oldData = null;
            if (data.TryGetValue("ID", out var objectId))
            {
                id = objectId?.ToString();
                oldData = await GetAsync(tableId, id, null, cancellationToken).ConfigureAwait(false);
                if (oldData != null)
                {
                    add = false;
                    if (repeat == ImportRepeat.UnCover)
                    {
                        return new DataMergeResult { Status = DataMergeStatus.Exist, Data = id };
                    }
                }
            }

            try
            {
                var table = await (await _tableRepository.GetQueryableAsync().ConfigureAwait(false))
                     .Where(t => t.Id == tableId)
                     .Include(t => t.Fields.Where(f => f.Published && f.Virtually == false))
                     .FirstOrDefaultAsync(cancellationToken)
                     .ConfigureAwait(false);
                string tableName = await _tableRepository.GetBuildTableNameAsync(table, cancellationToken).ConfigureAwait(false);

                // oldData is null on the insert path, so only the supplied values feed the rules.
                var ndata = await FormatAndVerifyInputDataAsync(table.Fields, data, oldData).ConfigureAwait(false);
                if (add)
                {
                    // TryAdd does not replace an "ID" that the formatted input already holds, so
                    // the reported id is read back from ndata, as it was written.
                    ndata.TryAdd("ID", _generator.Create().ToString());
                    ndata.TryAdd("CREATIONTIME", DateTime.Now);
                    if (_currentUser.Id != null) ndata.TryAdd("CREATORID", _currentUser.Id.Value.ToString());
                    int insertCount = await _sugarClient.Insertable<Dictionary<string, object>>(ndata).AS(tableName).ExecuteCommandAsync(cancellationToken).ConfigureAwait(false);

                    // A zero insert count gives Status Faild with a fixed failure message instead
                    // of an exception.
                    return new DataMergeResult { Status = insertCount > 0 ? DataMergeStatus.Add : DataMergeStatus.Faild, Data = ndata["ID"].ToString(), Message = insertCount > 0 ? string.Empty : "新增失败" };
                }
                else
                {
                    // The update path fills modification time and user only where the formatted
                    // data lacks them, like UpdateAsync.
                    ndata.TryAdd("LASTMODIFICATIONTIME", DateTime.Now);
                    if (_currentUser.Id != null) ndata.TryAdd("LASTMODIFIERID", _currentUser.Id.Value.ToString());

                    var filter = await FillQueryFields(null, new List<QueryField>
                    {
                        new QueryField { Conjunction = Conjunction.And, Name = "ID", Operation = Operation.Equals, CsType = typeof(string), Value = id },
                    }, fields: table.Fields.ToList()).ConfigureAwait(false);
                    var updateable = _sugarClient.Updateable<object>().AS(tableName);
                    var conditionalmodels = await _filterGroupToConditionalModel.Resolve(filter.Query).ConfigureAwait(false);
                    var updateTemp = updateable.Where(conditionalmodels);
                    updateTemp = ndata.Aggregate(updateTemp, (current, item) => current.SetColumns(item.Key, item.Value));
                    int updateCount = await updateTemp.ExecuteCommandAsync(cancellationToken).ConfigureAwait(false);
                    // Data reports the incoming id. A zero update count gives Faild with a fixed
                    // failure message.
                    return new DataMergeResult { Status = updateCount > 0 ? DataMergeStatus.Cover : DataMergeStatus.Faild, Data = id, Message = updateCount > 0 ? string.Empty : "修改失败" };
                }
            }
            catch (Exception ex)
            {
                // Validation failures and conversion errors from FormatAndVerifyInputDataAsync
                // land here too, so the caller reads the rule's error text from Message. Data is
                // empty when the input had no ID.
                return new DataMergeResult { Status = DataMergeStatus.Faild, Data = id, Message = ex.Message };
            }
        }

        /// <summary>
        /// Merges the rows in order, each with its own lookup and write, and returns one result per
        /// input row in the same order. A row failing inside MergeAsync's try does not stop the
        /// loop, but an exception from its initial lookup does.
        /// </summary>
        public async Task<List<DataMergeResult>> MergeManyAsync(Guid tableId, ICollection<Dictionary<string, object>> list, ImportRepeat repeat = ImportRepeat.Cover, CancellationToken cancellationToken = default)
        {
            var results = new List<DataMergeResult>();
            foreach (var data in list)
            {
                var result = await MergeAsync(tableId, data, repeat, cancellationToken).ConfigureAwait(false);
                results.Add(result);
            }
            return results;
        }

        /// <summary>
        /// Soft-deletes the row with this ID. A row already marked deleted no longer matches the
        /// ISDELETED = false condition, so a second call returns 0.
        /// </summary>
        public async Task<int> DeleteAsync(Guid tableId, string id, CancellationToken cancellationToken = default)
        {
            return await DeleteAsync(tableId, new List<QueryGroup>()
            {
                new QueryGroup { Fields = new List<QueryField>()
                {
                    new QueryField { Conjunction = Conjunction.And, Name = "ID", Operation = Operation.Equals, CsType = typeof(string), Value = id },
                } }
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Soft-deletes all live rows whose ADAPTERFKID equals parentId. ImportAsync writes its
        /// batch id under that key.
        /// </summary>
        public async Task<int> DeleteByParentIdAsync(Guid tableId, string parentId, CancellationToken cancellationToken = default)
        {
            return await DeleteAsync(tableId, new List<QueryGroup>()
            {
                new QueryGroup { Fields = new List<QueryField>()
                {
                    new QueryField { Conjunction = Conjunction.And, Name = "ADAPTERFKID", Operation = Operation.Equals, CsType = typeof(string), Value = parentId },
                } }
            }, cancellationToken).ConfigureAwait(false);
        }

        public Task<int> DeleteByFilterAsync(Guid tableId, Filter filter = null, CancellationToken cancellationToken = default)
        {
            // With a null filter, only the ISDELETED condition remains, so every live row is deleted.
            return DeleteAsync(tableId, filter?.Query, cancellationToken);
        }

        /// <summary>
        /// Returns true when no live row has the field equal to data, except rows whose value
        /// equals excludeData. The exclusion compares the same field's value, not a row ID. For
        /// example, checking "A" with excludeData "A" gives value = A AND value &lt;&gt; A, so it
        /// always returns true. A null excludeData is passed on as the NotEqual value as given.
        /// </summary>
        public async Task<bool> VerifyUniqueAsync(Guid tableId, string fieldCode, string data, string excludeData, CancellationToken cancellationToken = default)
        {
            string tableName = await _tableRepository.GetBuildTableNameAsync(tableId, cancellationToken).ConfigureAwait(false);

            var fields = (await (await _tableRepository.GetQueryableAsync().ConfigureAwait(false))
                .Where(t => t.Id == tableId)
                .Include(t => t.Fields.Where(f => f.Published && f.Virtually == false))
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false)).Fields;
            // Field codes are compared upper-cased, so "name" and "NAME" find the same field. An
            // unknown code throws a UserFriendlyException.
            var field = fields.FirstOrDefault(x => x.Code.ToUpper().Equals(fieldCode.ToUpper()));
            if (field == null) throw new UserFriendlyException(message: $"field [{fieldCode}] is null", logLevel: LogLevel.Warning);

            var filterBuilder = await FillQueryFields(null, new List<QueryField>
            {
                new QueryField
                {
                   Name = field.Code,
                   Operation = Operation.Equals,
                   Value = data
                },
                new QueryField
                {
                   Name = field.Code,
                   Operation = Operation.NotEqual,
                   Value = excludeData
                }
            }, tableId: tableId).ConfigureAwait(false);

            // The count runs against the physical table with both conditions plus the ISDELETED =
            // false group.
            return await _sugarClient
                        .Queryable<object>().AS(tableName)
                        .Where(await _filterGroupToConditionalModel.Resolve(filterBuilder.Query).ConfigureAwait(false))
                        .CountAsync(cancellationToken).ConfigureAwait(false) == 0;
        }

        /// <summary>
        /// Returns the live row with this ID, or null when none matches. MergeAsync and the update
        /// paths rely on that null. fields, when given, limits both the filter's field list and the
        /// selected columns.
        /// </summary>
        public async Task<IDictionary<string, object>> GetAsync(Guid tableId, string id, IEnumerable<string> fields = null, CancellationToken cancellationToken = default)
        {
            var filterModel = await FillQueryFields(new Filter() { Fields = fields }, new List<QueryField>
                {
                    new QueryField
                    {
                       Name = "ID",
                       Operation = Operation.Equals,
                       CsType = typeof(string),
                       Value = id
                    }
                }, tableId: tableId).ConfigureAwait(false);

            var tableStr = await _tableRepository.GetBuildTableNameAsync(tableId, cancellationToken).ConfigureAwait(false);
            var queryable = _sugarClient.Queryable<object>()
                .AS(tableStr)
                .Select(fields.ToSelectModel());

            dynamic result = await queryable
               .Where(await _filterGroupToConditionalModel.Resolve(filterModel.Query).ConfigureAwait(false))
               .FirstAsync(cancellationToken)
               .ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Returns the live rows matching the filter, with the filter's selected fields and order.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetListAsync(Guid tableId, Filter filter = null, CancellationToken cancellationToken = default)
        {
            var filterResult = await FillQueryFields(filter, tableId: tableId).ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(tableId, cancellationToken).ConfigureAwait(false);
            // Without caller-given orders, rows come back newest first by CREATIONTIME.
            if (filterResult.Orders.IsNullOrEmpty()) filterResult.Orders.Add(new FieldOrder() { Name = "CREATIONTIME", Order = OrderType.Desc });
            var queryable = _sugarClient.Queryable<object>().AS(tableName);
            var result = await queryable
                    .Where(await _filterGroupToConditionalModel.Resolve(filterResult.Query).ConfigureAwait(false))
                    .OrderBy(filterResult.Orders.ToOrderByModel())
                    .Select(filterResult.Fields.ToSelectModel())
                    .ToListAsync(cancellationToken).ConfigureAwait(false);
            // The SqlSugar rows are converted to dictionaries keyed by column name.
            return result.ToListDictionary();
        }

        /// <summary>
        /// Produces the same rows as GetListAsync, loaded into a DataTable named after the physical
        /// table.
        /// </summary>
        public async Task<DataTable> GetDataTableAsync(Guid tableId, Filter filter = null, CancellationToken cancellationToken = default)
        {
            string tableName = await _tableRepository.GetBuildTableNameAsync(tableId, cancellationToken).ConfigureAwait(false);
            return (await GetListAsync(tableId, filter, cancellationToken).ConfigureAwait(false)).ToDataTable(tableName);
        }

        /// <summary>
        /// Counts live rows matching the filter. The filter's Fields and Orders do not affect the
        /// result.
        /// </summary>
        public async Task<int> GetCountAsync(Guid tableId, Filter filter = null, CancellationToken cancellationToken = default)
        {
            var filterResult = await FillQueryFields(filter, tableId: tableId).ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(tableId, cancellationToken).ConfigureAwait(false);
            var queryable = _sugarClient.Queryable<object>().AS(tableName);
            return await queryable
                   .Where(await _filterGroupToConditionalModel.Resolve(filterResult.Query).ConfigureAwait(false))
                   .CountAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Averages the named column over the live rows matching the filter. The column name goes
        /// to SqlSugar as given, without being checked against the field definitions.
        /// </summary>
        public async Task<object> GetAverageAsync(Guid tableId, string field, Filter? filter = null, CancellationToken cancellationToken = default)
        {
            var filterResult = await FillQueryFields(filter, tableId: tableId).ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(tableId, cancellationToken).ConfigureAwait(false);
            var queryable = _sugarClient.Queryable<object>().AS(tableName);
            var result = await queryable
                    .Where(await _filterGroupToConditionalModel.Resolve(filterResult.Query).ConfigureAwait(false))
                    .AvgAsync<object>(field)
                    .ConfigureAwait(false);
            // The aggregate is unwrapped as the first value of a dictionary-shaped result. Any
            // other result type makes the as-cast yield null, so the method returns null.
            if (result != null)
            {
                return (result as IDictionary<string, object>)?.Values.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Minimum of the named column over the matching live rows, unwrapped the same way as
        /// GetAverageAsync.
        /// </summary>
        public async Task<object> GetMinAsync(Guid tableId, string field, Filter? filter = null, CancellationToken cancellationToken = default)
        {
            var filterResult = await FillQueryFields(filter, tableId: tableId).ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(tableId, cancellationToken).ConfigureAwait(false);
            var queryable = _sugarClient.Queryable<object>().AS(tableName);
            var result = await queryable
                    .Where(await _filterGroupToConditionalModel.Resolve(filterResult.Query).ConfigureAwait(false))
                    .MinAsync<object>(field)
                    .ConfigureAwait(false);
            if (result != null)
            {
                return (result as IDictionary<string, object>)?.Values.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Maximum of the named column over the matching live rows, unwrapped the same way as
        /// GetAverageAsync.
        /// </summary>
        public async Task<object> GetMaxAsync(Guid tableId, string field, Filter? filter = null, CancellationToken cancellationToken = default)
        {
            var filterResult = await FillQueryFields(filter, tableId: tableId).ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(tableId, cancellationToken).ConfigureAwait(false);
            var queryable = _sugarClient.Queryable<object>().AS(tableName);
            var result = await queryable
                    .Where(await _filterGroupToConditionalModel.Resolve(filterResult.Query).ConfigureAwait(false))
                    .MaxAsync<object>(field, cancellationToken)
                    .ConfigureAwait(false);
            if (result != null)
            {
                return (result as IDictionary<string, object>)?.Values.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Sum of the named column over the matching live rows, unwrapped the same way as
        /// GetAverageAsync.
        /// </summary>
        public async Task<object> GetSumAsync(Guid tableId, string field, Filter? filter = null, CancellationToken cancellationToken = default)
        {
            var filterResult = await FillQueryFields(filter, tableId: tableId).ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(tableId, cancellationToken).ConfigureAwait(false);
            var queryable = _sugarClient.Queryable<object>().AS(tableName);

            var result = await queryable
                   .Where(await _filterGroupToConditionalModel.Resolve(filterResult.Query).ConfigureAwait(false))
                   .SumAsync<object>(field)
                   .ConfigureAwait(false);
            if (result != null)
            {
                return (result as IDictionary<string, object>)?.Values.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Pages the live rows with the same default order as GetListAsync. SqlSugar takes a
        /// 1-based page index, derived as skipCount / maxResultCount + 1 with integer division.
        /// Skip 20 and max 10 gives page 3, rows 21–30. Skip 25 also gives page 3, so offsets that
        /// are not multiples of the page size are rounded down. A maxResultCount of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetPagedListAsync(Guid tableId, Filter filter = null, int skipCount = 0, int maxResultCount = 10, CancellationToken cancellationToken = default)
        {
            var filterResult = await FillQueryFields(filter, tableId: tableId).ConfigureAwait(false);

            string tableName = await _tableRepository.GetBuildTableNameAsync(tableId, cancellationToken).ConfigureAwait(false);
            if (filterResult.Orders.IsNullOrEmpty()) filterResult.Orders.Add(new FieldOrder() { Name = "CREATIONTIME", Order = OrderType.Desc });
            var queryable = _sugarClient.Queryable<object>().AS(tableName);

            var result = await queryable
                    .Where(await _filterGroupToConditionalModel.Resolve(filterResult.Query).ConfigureAwait(false))
                    .OrderBy(filterResult.Orders.ToOrderByModel())
                    .Select(filterResult.Fields.ToSelectModel())
                    .ToPageListAsync(skipCount / maxResultCount + 1, maxResultCount, cancellationToken).ConfigureAwait(false);
            return result.ToListDictionary();
        }

        /// <summary>
        /// Imports each DataRow through MergeAsync and returns the same DataTable, with three
        /// result columns holding each row's status, id and message. Columns are matched to fields
        /// by display Name, case-insensitively, not by Code. Columns with no matching field are
        /// ignored.
        /// </summary>
        public async Task<DataTable> ImportAsync(Guid tableId, DataTable dt, string userNameColumn, ImportRepeat repeat = ImportRepeat.Cover, CancellationToken cancellationToken = default)
        {
            var table = await (await _tableRepository.GetNoTrackingQueryableAsync().ConfigureAwait(false))
                .Where(t => t.Id == tableId)
                .Include(t => t.Fields.Where(f => f.Published && f.Virtually == false))
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            // The result columns are added before the loop. They are then part of dt.Columns in
            // the mapping loop, but they match a field only if a field has that display name.
            dt.Columns.Add("ImportResultStatus");
            dt.Columns.Add("ImportResultData");
            dt.Columns.Add("ImportResultMessage");

            // One batch id per call, written under ADAPTERFKID for every row. That is the key
            // DeleteByParentIdAsync matches on.
            var batchId = _generator.Create().ToString();
            foreach (DataRow row in dt.Rows)
            {
                var data = new Dictionary<string, object>()
                {
                    { "ADAPTER" , "Import" } ,
                    { "ADAPTERFKID" , batchId }
                };
                if (!userNameColumn.IsNullOrWhiteSpace())
                {
                    // The owner value is copied raw from the named column. A name not present in
                    // dt makes the DataRow indexer throw.
                    data.Add("OWNER", row[userNameColumn]);
                }
                foreach (DataColumn column in dt.Columns)
                {
                    var field = table.Fields.FirstOrDefault(x => x.Name.ToUpper().Equals(column.ColumnName.ToUpper()));
                    if (field != null)
                    {
                        var typeLib = _fieldTypeProviderManager.Providers.FirstOrDefault(x => x.Id.Equals(field.FieldType));
                        object value = row[column];
                        if (typeLib != null)
                        {
                            var providers = new Dictionary<string, string>();
                            // The provider parser receives an empty map when the field has no
                            // ProviderName.
                            if (!field.ProviderName.IsNullOrWhiteSpace()) providers.Add(field.ProviderName, field.ProviderKey);

                            var v = await typeLib.ParserAsync(value, providers).ConfigureAwait(false);
                            // TryAdd keeps the first value per field code. A later column mapping
                            // to the same field, or to ADAPTER, ADAPTERFKID or OWNER, does not
                            // override it.
                            data.TryAdd(field.Code, v);
                        }
                        else
                        {
                            data.TryAdd(field.Code, value);
                        }
                    }
                }
                // Validation and write errors come back as Faild results, so one bad row does not
                // stop the import.
                var result = await MergeAsync(tableId, data, repeat, cancellationToken).ConfigureAwait(false);
                row["ImportResultStatus"] = result.Status;
                row["ImportResultData"] = result.Data;
                row["ImportResultMessage"] = result.Message;
            }
            return dt;
        }

        /// <summary>
        /// Prepares a Filter for resolution. It needs either tableId, used to load the published
        /// non-virtual fields, or an explicit fields list. It appends the extend fields to that
        /// list, then adds one AND group made of queryFields plus ISDELETED = false. Finally it
        /// formats all groups against the fields and type providers. The Filter, its Query list and
        /// queryFields are changed in place, and the same Filter object is returned.
        /// </summary>
        private async Task<Filter> FillQueryFields(Filter filter, List<QueryField> queryFields = null, Guid? tableId = null, List<Field> fields = null)
        {
            if (!tableId.HasValue && fields == null) throw new UserFriendlyException(message: $"tableId and fields is all null", logLevel: LogLevel.Warning);

            if (fields == null) fields = await _fieldRepository.GetListAsync(x => x.TableId == tableId && x.Published && x.Virtually == false).ConfigureAwait(false);
            // AddRange mutates the list it receives. The callers that pass fields give it a fresh
            // ToList copy.
            fields.AddRange(LowCodeConsts.ExtendFields);

            filter ??= new Filter();
            filter.Query ??= new List<QueryGroup>();

            queryFields ??= new List<QueryField>();
            // ISDELETED is compared as a bool built from the string "false". Every query, update
            // and delete therefore skips soft-deleted rows.
            queryFields.Add(new QueryField { Conjunction = Conjunction.And, Name = "ISDELETED", Operation = Operation.Equals, CsType = typeof(bool), Value = "false" });
            filter.Query.Add(new QueryGroup() { Conjunction = Conjunction.And, Fields = queryFields });

            // Formatting runs after the ISDELETED group is added, so that group is formatted like
            // the caller's groups.
            filter.Query.Format(fields, _fieldTypeProviderManager.Providers);

            return filter;
        }

        /// <summary>
        /// Soft delete: sets ISDELETED to 1 and DELETIONTIME to now on every live row matching
        /// where, plus DELETERID when the current user has an id. A null where leaves only the
        /// ISDELETED group, so every live row is marked. Returns the affected-row count.
        /// </summary>
        private async Task<int> DeleteAsync(Guid tableId, List<QueryGroup> where, CancellationToken cancellationToken = default)
        {
            string tableName = await _tableRepository.GetBuildTableNameAsync(tableId, cancellationToken).ConfigureAwait(false);

            var data = new Dictionary<string, object>()
            {
               { "ISDELETED", 1 },
               { "DELETIONTIME", DateTime.Now }
            };
            if (_currentUser.Id != null) data.Add("DELETERID", _currentUser.Id.Value.ToString());

            // FillQueryFields appends its group to where itself. A list taken from a caller's
            // Filter therefore gains the ISDELETED group.
            var filter = new Filter() { Query = where };
            var filterResult = await FillQueryFields(filter, tableId: tableId).ConfigureAwait(false);

            var updateable = _sugarClient.Updateable<object>().AS(tableName);
            var updateTemp = updateable.Where(await _filterGroupToConditionalModel.Resolve(filterResult.Query).ConfigureAwait(false));
            updateTemp = data.Aggregate(updateTemp, (current, item) => current.SetColumns(item.Key, item.Value));
            return await updateTemp.ExecuteCommandAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the column/value map to write, in three passes. First, each field's value is
        /// picked from data and converted to its provider type, and the rule inputs are gathered.
        /// Second, Required and Validate rules are checked, and the first failing rule throws a
        /// UserFriendlyException. Third, calculated fields are evaluated in TableManager's order.
        /// The result holds only field keys, so unknown input keys are dropped.
        /// </summary>
        private async Task<Dictionary<string, object>> FormatAndVerifyInputDataAsync(List<Field> fields, IDictionary<string, object> data, IDictionary<string, object> oldData = null)
        {
            var fieldDic = fields.ToDictionary(true);

            // The case-insensitive comparer lets callers' TryAdd("ID") and the later
            // TryAdd(fieldName) find keys regardless of case.
            var dic = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var dicDynamicInputs = new Dictionary<string, DynamicData>();
            foreach (var item in fieldDic)
            {
                var fieldName = item.Key;
                var field = item.Value;
                var fieldTypeProvider = _fieldTypeProviderManager.Providers.FirstOrDefault(x => x.Id == field.FieldType);

                // The input is scanned once per field. The first key matching case-insensitively
                // wins, so if data has both "Name" and "NAME", only the one enumerated first is
                // used.
                foreach (var d in data)
                {
                    if (fieldName.ToUpper().Equals(d.Key.ToUpper()))
                    {
                        object v = d.Value;
                        if (fieldTypeProvider != null)
                        {
                            // Typed values are converted with the invariant culture. For example,
                            // "12.5" becomes 12.5 for a decimal field whatever the server culture.
                            // A value that cannot convert, such as an empty string for a numeric
                            // field, throws here rather than becoming null.
                            dic.Add(fieldName, v == null ? null : Convert.ChangeType(v, fieldTypeProvider.CsType, CultureInfo.InvariantCulture));
                            break;
                        }
                        // Fields without a provider keep the raw value, except that null or
                        // whitespace becomes null.
                        dic.Add(fieldName, v == null || v.ToString().IsNullOrWhiteSpace() ? null : v);
                        break;
                    }
                }

                // Only non-null typed values become inputs to rule expressions. Rules therefore
                // cannot see untyped or null fields. On updates, a field missing from the input
                // gives the row's stored value to the rules.
                var input = dic.ContainsKey(fieldName) ? dic[fieldName] : oldData?.GetOrDefault(fieldName);
                if (input != null && fieldTypeProvider != null)
                {
                    dicDynamicInputs.Add(fieldName, new DynamicData(fieldName, fieldTypeProvider.CsType, input));
                }
            }

            foreach (var field in fields)
            {
                object v = null;
                string fieldName = field.Code.ToUpper();
                // The checked value comes from the rule inputs, so on updates a stored value
                // counts as present even when the field is omitted from data.
                if (dicDynamicInputs.TryGetValue(fieldName, out var dataInput)) v = dataInput.Value;

                // Required and Validate rules are handled the same way. The expression is the
                // condition under which the field must have a value, and rules run in SortIndex
                // order.
                var datarules = field.DataRules.Where(x => (x.DataRuleType == DataRuleType.Required || x.DataRuleType == DataRuleType.Validate)
                   && !x.Expression.IsNullOrWhiteSpace()).OrderBy(x => x.SortIndex);

                foreach (var rule in datarules)
                {
                    var expression = rule.Expression;
                    // Each "${code}" placeholder is replaced by the upper-cased code, matching the
                    // DynamicData names. For example, "${amount} > 0" becomes "AMOUNT > 0".
                    foreach (Match match in Regex.Matches(expression, LowCodeConsts.DataRuleParameterPattern))
                    {
                        var parameter = match.Value.Replace("${", "").Replace("}", "").ToUpper();
                        expression = expression.Replace(match.Value, parameter);
                    }

                    // Only a true condition on an empty value fails the check. A false condition
                    // leaves the field optional.
                    if (await _dynamicEval.Eval<bool>(expression, dicDynamicInputs.Values).ConfigureAwait(false))
                    {
                        if (v == null || v.ToString().IsNullOrWhiteSpace())
                        {
                            string errorTips = rule.ErrorTips;
                            // Without ErrorTips, the message is built from the field's display
                            // name and the rule type.
                            if (errorTips.IsNullOrWhiteSpace())
                            {
                                if (rule.DataRuleType == DataRuleType.Required) errorTips = $"[{field.Name}]必填";
                                else if (rule.DataRuleType == DataRuleType.Validate) errorTips = $"[{field.Name}]校验不通过";
                                else errorTips = $"[{field.Name}]信息有误";
                            }
                            throw new UserFriendlyException(message: errorTips, logLevel: LogLevel.Warning);
                        }
                    }
                }
            }

            // Calculated fields are evaluated in the order TableManager returns.
            var calculateFields = _tableManager.SortFieldsByCalculate(fields);
            foreach (var field in calculateFields)
            {
                string fieldName = field.Code.ToUpper();
                var datarules = field.DataRules.Where(x => x.DataRuleType == DataRuleType.Calculate
                   && !x.Expression.IsNullOrWhiteSpace()).OrderBy(x => x.SortIndex);

                // Any field with a calculate rule gets an output key. On insert, a calculated
                // field with no input value is written as null.
                if (datarules.Any()) dic.TryAdd(fieldName, null);

                // A field is calculated only when it had a non-null typed input or stored value.
                // The computed value goes into the output map but not into the rule inputs, so
                // later calculations still see the original input values.
                if (dicDynamicInputs.TryGetValue(fieldName, out var dataInput))
                {
                    foreach (var datarule in datarules)
                    {
                        var expression = datarule.Expression;
                        foreach (Match match in Regex.Matches(expression, LowCodeConsts.DataRuleParameterPattern))
                        {
                            var parameter = match.Value.Replace("${", "").Replace("}", "").ToUpper();
                            expression = expression.Replace(match.Value, parameter);
                        }

                        // The expression result is produced as the field's provider type. The
                        // break means only the first calculate rule by SortIndex is evaluated.
                        var value = await _dynamicEval.Eval(expression, dataInput.Type, dicDynamicInputs.Values).ConfigureAwait(false);
                        dic[fieldName] = value;
                        break;
                    }
                }

            }

            // The map contains the converted input fields plus every field with calculate rules.
            // Callers add system columns to it before writing.
            return dic;
        }
    }
}
