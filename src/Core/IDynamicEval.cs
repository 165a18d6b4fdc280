/*
 * Contract for expression evaluation, with a typed overload and one that takes the result type at
 * run time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxvoLio.Abp.LowCode.Core
{
    public interface IDynamicEval
    {
        Task<T> Eval<T>(string expression, IEnumerable<DynamicData> inputs);

        Task<object> Eval(string expression, Type resultType, IEnumerable<DynamicData> inputs);
    }
}
