/*
 * Declares the row operations on tables built from Table metadata. Each method names its table by
 * the metadata Table's Guid and passes rows as dictionaries from column name to value. Row ids are
 * strings, matching the String-typed ID system column in LowCodeConsts.ExtendFields. Program uses
 * them in order: save the Table through LowCodeDbContext, call BuildTableAsync, then InsertAsync
 * and GetListAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using IxvoLio.Abp.LowCode.Enums;
using Volo.Abp.Domain.Repositories;

namespace IxvoLio.Abp.LowCode.Repositories
{
    /// <summary>
    /// The rows of user-defined tables, addressed by table id.
    /// </summary>
    public interface IDataModelRepository : IRepository
    {
        /// <summary>
        /// Program calls this after saving the Table and its Fields, and before the first insert.
        /// </summary>
        Task BuildTableAsync(Guid tableId, CancellationToken cancellationToken = default);

        Task<object> InsertAsync(Guid tableId, Dictionary<string, object> data, CancellationToken cancellationToken = default);

        Task<int> InsertAllAsync(Guid tableId, ICollection<Dictionary<string, object>> list, CancellationToken cancellationToken = default);

        Task<List<object>> InsertManyAsync(Guid tableId, ICollection<Dictionary<string, object>> list, CancellationToken cancellationToken = default);

        Task<int> UpdateAsync(Guid tableId, string id, Dictionary<string, object> data, CancellationToken cancellationToken = default);

        Task<List<object>> UpdateManyAsync(Guid tableId, ICollection<Dictionary<string, object>> list, CancellationToken cancellationToken = default);

        /// <summary>
        /// Like every filter parameter in this interface, filter defaults to null.
        /// </summary>
        Task<int> UpdateByFilterAsync(Guid tableId, Dictionary<string, object> data, Filter filter = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// repeat is an ImportRepeat and defaults to Cover. The outcome comes back as a
        /// DataMergeResult whose Status is a DataMergeStatus.
        /// </summary>
        Task<DataMergeResult> MergeAsync(Guid tableId, Dictionary<string, object> data, ImportRepeat repeat = ImportRepeat.Cover, CancellationToken cancellationToken = default);

        Task<List<DataMergeResult>> MergeManyAsync(Guid tableId, ICollection<Dictionary<string, object>> list, ImportRepeat repeat = ImportRepeat.Cover, CancellationToken cancellationToken = default);

        Task<int> DeleteAsync(Guid tableId, string id, CancellationToken cancellationToken = default);

        Task<int> DeleteByParentIdAsync(Guid tableId, string parentId, CancellationToken cancellationToken = default);

        Task<int> DeleteByFilterAsync(Guid tableId, Filter filter = null, CancellationToken cancellationToken = default);

        Task<bool> VerifyUniqueAsync(Guid tableId, string fieldCode, string data, string excludeData, CancellationToken cancellationToken = default);

        Task<IDictionary<string, object>> GetAsync(Guid tableId, string id, IEnumerable<string> fields = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Program passes a Filter with Fields and Orders set and Query left null, and reads each
        /// row as key/value pairs.
        /// </summary>
        Task<IEnumerable<IDictionary<string, object>>> GetListAsync(Guid tableId, Filter filter = null, CancellationToken cancellationToken = default);

        Task<DataTable> GetDataTableAsync(Guid tableId, Filter filter = null, CancellationToken cancellationToken = default);

        Task<int> GetCountAsync(Guid tableId, Filter filter = null, CancellationToken cancellationToken = default);

        Task<object> GetAverageAsync(Guid tableId, string field, Filter filter = null, CancellationToken cancellationToken = default);

        Task<object> GetMinAsync(Guid tableId, string field, Filter filter = null, CancellationToken cancellationToken = default);

        Task<object> GetMaxAsync(Guid tableId, string field, Filter filter = null, CancellationToken cancellationToken = default);

        Task<object> GetSumAsync(Guid tableId, string field, Filter filter = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Without arguments, skipCount is 0 and maxResultCount is 10.
        /// </summary>
        Task<IEnumerable<IDictionary<string, object>>> GetPagedListAsync(Guid tableId, Filter filter = null, int skipCount = 0, int maxResultCount = 10, CancellationToken cancellationToken = default);

        /// <summary>
        /// FieldTypeProvider.ParserAsync converts one imported cell to its field's CsType, giving
        /// null for a blank or DBNull cell. DataExtension.ToDataTable builds a DataTable from
        /// dictionary rows.
        /// </summary>
        Task<DataTable> ImportAsync(Guid tableId, DataTable dt, string userNameColumn, ImportRepeat repeat = ImportRepeat.Cover, CancellationToken cancellationToken = default);
    }
}
