/*
 * Turns the query groups of a Filter into SqlSugar IConditionalModel conditions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SqlSugar;

namespace IxvoLio.Abp.LowCode.Resolvers
{
    public interface IFilterGroupToConditionalModel
    {
        Task<List<IConditionalModel>> Resolve(List<QueryGroup> input);
    }
}
