// Stand-in for SqlSugar (not served here): the condition, order and select models that the
// module's callers build.
using System.Collections.Generic;

namespace SqlSugar
{
    public interface IConditionalModel
    {
    }

    public class ConditionalModel : IConditionalModel
    {
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public ConditionalType ConditionalType { get; set; }
        public string CSharpTypeName { get; set; }
    }

    public class ConditionalTree : IConditionalModel
    {
        public List<KeyValuePair<WhereType, IConditionalModel>> ConditionalList { get; set; }
    }

    /// <summary>
    /// A subset of SqlSugar's ConditionalType, which also has members such as LikeLeft and
    /// LikeRight.
    /// </summary>
    public enum ConditionalType
    {
        Equal,
        NoEqual,
        LessThan,
        GreaterThan,
        LessThanOrEqual,
        GreaterThanOrEqual,
        Like,
        NoLike,
        In,
        NotIn,
        IsNot,
        EqualNull
    }

    public enum WhereType
    {
        And,
        Or,
        Null
    }

    public class OrderByModel
    {
        public string FieldName { get; set; }
        public OrderByType OrderByType { get; set; }
    }

    public enum OrderByType
    {
        Asc,
        Desc
    }

    public class SelectModel
    {
        public string FieldName { get; set; }
    }
}
