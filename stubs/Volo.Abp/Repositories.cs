// Stand-in for ABP's Volo.Abp.Domain.Repositories (Ddd.Domain, not served here): the repository
// members this module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository
    {
        bool? IsChangeTrackingEnabled { get; }
    }

    public interface IRepository<TEntity, TKey> : IRepository
        where TEntity : class
    {
        Task<IQueryable<TEntity>> GetQueryableAsync();

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);
    }
}
