using System;

namespace RaldaZa.Framework.FileRecycle.Common
{
    internal static class ObjectExtensions
    {
        /// <summary>
        /// Converts a column value to a property's type: Nullable&lt;T&gt; goes to T, enums by their
        /// underlying value, anything else through Convert.ChangeType.
        /// </summary>
        public static object ConvertBasicType(this object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                return Enum.ToObject(target, value);
            }
            return Convert.ChangeType(value, target);
        }
    }
}
