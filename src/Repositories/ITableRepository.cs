using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxvoLio.Abp.LowCode.Entities;
using Volo.Abp.Domain.Repositories;

namespace IxvoLio.Abp.LowCode.Repositories
{
    public interface ITableRepository : IRepository<Table, Guid>
    {
        Task<IQueryable<Table>> GetNoTrackingQueryableAsync();

        /// <summary>
        /// The name of the physical table, built from the table's Code.
        /// </summary>
        Task<string> GetBuildTableNameAsync(Table table, CancellationToken cancellationToken = default);

        Task<string> GetBuildTableNameAsync(Guid tableId, CancellationToken cancellationToken = default);
    }
}
