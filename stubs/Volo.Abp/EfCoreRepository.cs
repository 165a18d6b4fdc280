// Stand-in for ABP's EF Core repository base (Volo.Abp.EntityFrameworkCore, not served here): the
// two repository members over one DbContext.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore
{
    public abstract class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>, ITransientDependency
        where TDbContext : DbContext
        where TEntity : class
    {
        /// <summary>
        /// ABP's repository takes its DbContext from an IDbContextProvider; this stub keeps the
        /// context passed to its constructor.
        /// </summary>
        protected EfCoreRepository(TDbContext dbContext)
        {
            DbContext = dbContext;
        }

        protected TDbContext DbContext { get; }

        public bool? IsChangeTrackingEnabled => null;

        public Task<IQueryable<TEntity>> GetQueryableAsync()
        {
            return Task.FromResult<IQueryable<TEntity>>(DbContext.Set<TEntity>());
        }

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        {
            return DbContext.Set<TEntity>().Where(predicate).ToListAsync(cancellationToken);
        }
    }
}
