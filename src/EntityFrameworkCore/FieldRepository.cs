/*
 * EF Core repository of Field metadata on LowCodeDbContext. It adds no members to ABP's generic
 * EfCoreRepository operations.
 */
using System;
using IxvoLio.Abp.LowCode.Entities;
using IxvoLio.Abp.LowCode.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace IxvoLio.Abp.LowCode.EntityFrameworkCore
{
    public class FieldRepository : EfCoreRepository<LowCodeDbContext, Field, Guid>, IFieldRepository
    {
        public FieldRepository(LowCodeDbContext dbContext)
            : base(dbContext)
        {
        }
    }
}
