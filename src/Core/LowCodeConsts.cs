/*
 * Holds what the expression and table code share: the placeholder pattern TableManager uses to
 * find the fields a Calculate rule names, and the system columns that FieldExtension.ToDictionary
 * adds to a table's own fields.
 */
using System.Collections.Generic;
using IxvoLio.Abp.LowCode.Entities;
using IxvoLio.Abp.Extenssions;
using IxvoLio.Abp.LowCode.Enums;

namespace IxvoLio.Abp.LowCode.Core
{
    /// <summary>
    /// In "${Price} * ${Qty}", the pattern finds ${Price} and ${Qty}, stopping at the first closing
    /// brace, and it ignores "${}". ExtendFields is one shared list of shared Field objects, so
    /// editing them affects every later use. A user field whose upper-cased Code equals a system
    /// name makes ToDictionary with extendFields throw on the duplicate key.
    /// </summary>
    public static class LowCodeConsts
    {
        /// <summary>
        /// A ${name} placeholder in a data rule expression.
        /// </summary>
        public const string DataRuleParameterPattern = @"\$\{[^}]+\}";

        /// <summary>
        /// The system columns of every built table. ISDELETED defaults to 0, so a row is live unless
        /// it is deleted.
        /// </summary>
        public static readonly List<Field> ExtendFields = new List<Field>
        {
            new Field { Code = "ID", Name = "ID", FieldType = FieldType.String.ToInt(), IsPrimary = true },
            new Field { Code = "CREATIONTIME", Name = "CREATIONTIME", FieldType = FieldType.Date.ToInt() },
            new Field { Code = "CREATORID", Name = "CREATORID", FieldType = FieldType.String.ToInt() },
            new Field { Code = "LASTMODIFICATIONTIME", Name = "LASTMODIFICATIONTIME", FieldType = FieldType.Date.ToInt() },
            new Field { Code = "LASTMODIFIERID", Name = "LASTMODIFIERID", FieldType = FieldType.String.ToInt() },
            new Field { Code = "ISDELETED", Name = "ISDELETED", FieldType = FieldType.Boolean.ToInt(), DefaultValue = "0" },
            new Field { Code = "DELETIONTIME", Name = "DELETIONTIME", FieldType = FieldType.Date.ToInt() },
            new Field { Code = "DELETERID", Name = "DELETERID", FieldType = FieldType.String.ToInt() },
            new Field { Code = "ADAPTER", Name = "ADAPTER", FieldType = FieldType.String.ToInt() },
            new Field { Code = "ADAPTERFKID", Name = "ADAPTERFKID", FieldType = FieldType.String.ToInt() },
            new Field { Code = "OWNER", Name = "OWNER", FieldType = FieldType.String.ToInt() },
        };
    }
}
