using System;

namespace IxvoLio.Abp.LowCode.Core
{
    /// <summary>
    /// One named, typed input of a data rule expression.
    /// </summary>
    public class DynamicData
    {
        public DynamicData(string name, Type type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; }

        public Type Type { get; }

        public object Value { get; }
    }
}
