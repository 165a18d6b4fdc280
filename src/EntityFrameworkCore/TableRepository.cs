/*
 * EF Core repository of Table metadata. It also maps a table, or a table id, to the name of its
 * physical table.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxvoLio.Abp.LowCode.Entities;
using IxvoLio.Abp.LowCode.Repositories;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace IxvoLio.Abp.LowCode.EntityFrameworkCore
{
    public class TableRepository : EfCoreRepository<LowCodeDbContext, Table, Guid>, ITableRepository
    {
        public TableRepository(LowCodeDbContext dbContext)
            : base(dbContext)
        {
        }

        public Task<IQueryable<Table>> GetNoTrackingQueryableAsync()
        {
            // The tables are not tracked, so changes made to them are not saved by SaveChanges.
            return Task.FromResult(DbContext.Tables.AsNoTracking());
        }

        /// <summary>
        /// The physical table is named by the table's upper-cased Code.
        /// </summary>
        public Task<string> GetBuildTableNameAsync(Table table, CancellationToken cancellationToken = default)
        {
            // A Code of "Book" gives the table name "BOOK".
            return Task.FromResult(table.Code.ToUpper());
        }

        public async Task<string> GetBuildTableNameAsync(Guid tableId, CancellationToken cancellationToken = default)
        {
            // FirstAsync throws InvalidOperationException when no table has this id. The table is
            // loaded untracked and then named by the overload above.
            var table = await DbContext.Tables.AsNoTracking().FirstAsync(t => t.Id == tableId, cancellationToken).ConfigureAwait(false);
            return await GetBuildTableNameAsync(table, cancellationToken).ConfigureAwait(false);
        }
    }
}
