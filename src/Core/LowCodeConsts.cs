using System.Collections.Generic;
using IxvoLio.Abp.LowCode.Entities;
using IxvoLio.Abp.LowCode.Enums;

namespace IxvoLio.Abp.LowCode.Core
{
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
            new Field { Code = "ID", Name = "ID", FieldType = (int)FieldType.String, IsPrimary = true },
            new Field { Code = "CREATIONTIME", Name = "CREATIONTIME", FieldType = (int)FieldType.Date },
            new Field { Code = "CREATORID", Name = "CREATORID", FieldType = (int)FieldType.String },
            new Field { Code = "LASTMODIFICATIONTIME", Name = "LASTMODIFICATIONTIME", FieldType = (int)FieldType.Date },
            new Field { Code = "LASTMODIFIERID", Name = "LASTMODIFIERID", FieldType = (int)FieldType.String },
            new Field { Code = "ISDELETED", Name = "ISDELETED", FieldType = (int)FieldType.Boolean, DefaultValue = "0" },
            new Field { Code = "DELETIONTIME", Name = "DELETIONTIME", FieldType = (int)FieldType.Date },
            new Field { Code = "DELETERID", Name = "DELETERID", FieldType = (int)FieldType.String },
            new Field { Code = "ADAPTER", Name = "ADAPTER", FieldType = (int)FieldType.String },
            new Field { Code = "ADAPTERFKID", Name = "ADAPTERFKID", FieldType = (int)FieldType.String },
            new Field { Code = "OWNER", Name = "OWNER", FieldType = (int)FieldType.String },
        };
    }
}
