/*
 * Turns a nested list of query groups into one SqlSugar conditional tree, returned as a
 * single-item list. Resolve creates the root tree, and Fill walks the groups recursively. Fill
 * turns each field into a ConditionalModel and each group into a child tree attached to its
 * parent. The first entry in any list gets WhereType.Null, so its own conjunction is ignored, and
 * later entries use their own conjunction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SqlSugar;
using Volo.Abp.DependencyInjection;
using IxvoLio.Abp.LowCode.Extensions;

namespace IxvoLio.Abp.LowCode.Resolvers
{
    public class FilterGroupToConditionalModel : IFilterGroupToConditionalModel, ITransientDependency
    {
        public Task<List<IConditionalModel>> Resolve(List<QueryGroup> input)
        {
            ConditionalTree conditionalTree = new ConditionalTree()
            {
                ConditionalList = new List<KeyValuePair<WhereType, IConditionalModel>>()
            };
            Fill(input, conditionalTree);
            // The result is completed synchronously; a null or all-empty input yields a root tree
            // with an empty list.
            return Task.FromResult(new List<IConditionalModel> { conditionalTree });
        }

        private void Fill(List<QueryGroup> input, ConditionalTree parent)
        {
            if (input == null)
            {
                return;
            }

            foreach (QueryGroup queryGroup in input)
            {
                ConditionalTree child = new ConditionalTree()
                {
                    ConditionalList = new List<KeyValuePair<WhereType, IConditionalModel>>()
                };
                if (queryGroup.Fields.Any())
                {
                    foreach (QueryField queryField in queryGroup.Fields)
                    {
                        // Example: fields A, B(Or), C(And) give [Null A, Or B, And C], so A's own
                        // conjunction is skipped.
                        child.ConditionalList.Add(
                            new KeyValuePair<WhereType, IConditionalModel>(child.ConditionalList.Count == 0 ? WhereType.Null : queryField.Conjunction.ToWhereType(),
                                new ConditionalModel()
                                {
                                    ConditionalType = queryField.Operation.ToConditionalType(),
                                    FieldValue = queryField.Value,
                                    FieldName = queryField.Name,
                                    CSharpTypeName = queryField.CsType?.Name
                                }));
                    }
                }

                if (queryGroup.Groups.Any())
                {
                    // Nested groups are filled into the child, so they become brackets inside this
                    // group's brackets, after its fields.
                    Fill(queryGroup.Groups, child);
                }

                // Groups left without conditions, also those whose subgroups are all empty, are
                // dropped, so they add no empty brackets to the query.
                if (child.ConditionalList.Any())
                {
                    parent.ConditionalList.Add(new KeyValuePair<WhereType, IConditionalModel>(
                        parent.ConditionalList.Count == 0 ? WhereType.Null : queryGroup.Conjunction.ToWhereType(), child));
                }
            }
        }
    }
}
