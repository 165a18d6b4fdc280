/*
 * Converts the module's own filter, conjunction, sort and field-list types into the matching
 * SqlSugar types: ConditionalType, WhereType, OrderByModel and SelectModel. Each method is a
 * standalone mapping with no shared state, so they can be called in any order. Enum values without
 * a listed case fall back to a default instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using IxvoLio.Abp.LowCode.Enums;
using SqlSugar;

namespace IxvoLio.Abp.LowCode.Extensions
{
    public static class FilterExtension
    {
        /// <summary>
        /// 转换为SqlSugar的条件类型
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static ConditionalType ToConditionalType(this Operation operation)
        {
            // Contains and NotContains become LIKE and NOT LIKE, IsNotNull maps to IsNot and
            // IsNull to EqualNull. Any other Operation value, such as an integer cast outside the
            // enum, silently becomes Equal rather than raising an error.
            return operation switch
            {
                Operation.Equals => ConditionalType.Equal,
                Operation.NotEqual => ConditionalType.NoEqual,
                Operation.LessThan => ConditionalType.LessThan,
                Operation.GreaterThan => ConditionalType.GreaterThan,
                Operation.LessThanOrEqual => ConditionalType.LessThanOrEqual,
                Operation.GreaterThanOrEqual => ConditionalType.GreaterThanOrEqual,
                Operation.Contains => ConditionalType.Like,
                Operation.NotContains => ConditionalType.NoLike,
                Operation.NotIn => ConditionalType.NotIn,
                Operation.In => ConditionalType.In,
                Operation.IsNotNull => ConditionalType.IsNot,
                Operation.IsNull => ConditionalType.EqualNull,
                _ => ConditionalType.Equal, // 默认值
            };
        }

        /// <summary>
        /// 转换为SqlSugar的逻辑运算符
        /// </summary>
        /// <param name="conjunction"></param>
        /// <returns></returns>
        public static WhereType ToWhereType(this Conjunction conjunction)
        {
            // Anything other than Or, including undefined values, combines conditions with And.
            return conjunction switch
            {
                Conjunction.And => WhereType.And,
                Conjunction.Or => WhereType.Or,
                _ => WhereType.And, // 默认值
            };
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="orders"></param>
        /// <returns></returns>
        public static List<OrderByModel> ToOrderByModel(this List<FieldOrder> orders)
        {
            // A fresh list is built on every call, and a null input returns this empty list rather
            // than null.
            List<OrderByModel> sortList = new List<OrderByModel>();
            if(orders!=null)
                foreach (var order in orders)
                {
                    // Entries keep the input order, so the first FieldOrder stays first. An Order
                    // other than Asc or Desc sorts descending, and Name is passed through
                    // unchecked.
                    sortList.Add(new OrderByModel
                    {
                        FieldName = order.Name,
                        OrderByType = order.Order switch
                        {
                            OrderType.Asc => OrderByType.Asc,
                            OrderType.Desc => OrderByType.Desc,
                            _ => OrderByType.Desc, // 默认值
                        }
                    });
                }
            return sortList;
        }
        
        /// <summary>
        /// 查询字段
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        public static List<SelectModel> ToSelectModel(this IEnumerable<string> fields)
        {
            List<SelectModel> selectFields = new List<SelectModel>();
            // A null input gives an empty list, as in ToOrderByModel. Field names are copied
            // exactly as given, duplicates included.
            if(fields!=null)
                selectFields.AddRange(fields.Select(field => new SelectModel
                {
                    FieldName = field
                }));
            return selectFields;
        }
    }
}
