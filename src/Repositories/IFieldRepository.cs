/*
 * Repository of Field metadata with only ABP's generic operations.
 */
using System;
using IxvoLio.Abp.LowCode.Entities;
using Volo.Abp.Domain.Repositories;

namespace IxvoLio.Abp.LowCode.Repositories
{
    public interface IFieldRepository : IRepository<Field, Guid>
    {
    }
}
