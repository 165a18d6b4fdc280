/*
 * Compiles a text expression into a delegate whose parameters are the given inputs, in order, and
 * invokes it once with their values. The generic overload unboxes the result by casting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace IxvoLio.Abp.LowCode.Core
{
    /// <summary>
    /// Evaluates an expression with System.Linq.Dynamic.Core, each input being a parameter of its
    /// name and type.
    /// </summary>
    public class DynamicEval : IDynamicEval, ITransientDependency
    {
        public async Task<T> Eval<T>(string expression, IEnumerable<DynamicData> inputs)
        {
            return (T)await Eval(expression, typeof(T), inputs).ConfigureAwait(false);
        }

        public Task<object> Eval(string expression, Type resultType, IEnumerable<DynamicData> inputs)
        {
            // The inputs are materialized once, so the parameter order and the value order match.
            var list = inputs.ToList();
            var parameters = list.Select(x => Expression.Parameter(x.Type, x.Name)).ToArray();
            // For example, inputs a:int=2 and b:int=3 with "a + b" and resultType int evaluate to
            // 5. An expression that cannot give resultType fails here.
            var lambda = DynamicExpressionParser.ParseLambda(parameters, resultType, expression);
            // The expression is parsed and compiled on every call and runs synchronously. The Task
            // only wraps the result.
            return Task.FromResult(lambda.Compile().DynamicInvoke(list.Select(x => x.Value).ToArray()));
        }
    }
}
