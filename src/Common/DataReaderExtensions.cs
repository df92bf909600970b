/*
 * Extension methods that read typed values from an IDataReader and fall back to a default when a
 * value is null, DBNull, missing or cannot be cast. The single-field readers all delegate to
 * FieldAsDefault. ToList maps result columns onto the public properties of TResult, matching names
 * case-insensitively. It resolves the column-to-property mapping once, then fills one new object
 * per row. ToList and ToStrList advance the reader with Read, so they consume the remaining rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;

namespace RaldaZa.Framework.FileRecycle.Common
{ 
    internal static class DataReaderExtensions
    {
 
        /// <summary>
        /// Returns field by the fieldname and has value of defValue when DBNull occured during
        /// converting to the requested type.
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="fieldName"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static T FieldAsDefault<T>(this IDataReader dr, string fieldName, T defValue)
        {
            object val = null;
            try
            {
                // Any exception is swallowed and returns defValue, whether it comes from a missing
                // column or from the cast.
                val = dr[fieldName];
                if (val == null || val == DBNull.Value)
                {
                    return defValue;
                }
                // This is an unboxing cast, so the boxed type must match T exactly. For example,
                // an Int32 column read as long throws here and yields defValue.
                return (T)val;
            }
            catch (Exception)
            {
                return defValue;
            }
        }

        public static T FieldAs<T>(this IDataReader dataRow, string fieldName)
        {
            return dataRow.FieldAsDefault(fieldName, default(T));
        }

        /// <summary>
        /// Returns the first listed field whose value is neither null nor default(T). With fields
        /// "A","B", where A is 0 and B is 5, reading as int gives 5. A real 0 or false is therefore
        /// treated like a missing value, and default(T) comes back only when every field is empty.
        /// </summary>
        public static T FieldAs<T>(this IDataReader dataRow, params string[] fieldName)
        {
            T defValue = default(T);
            foreach (var field in fieldName)
            {
                var val = dataRow.FieldAsDefault(field, defValue);
                if (val != null && !val.Equals(defValue))
                {
                    return val;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Returns field by the fieldname and has value of string.empty, when DBNull occured during
        /// converting to string type.
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static string FieldAsString(this IDataReader dataRow, string fieldName, string defValue = "")
        {
            return dataRow.FieldAsDefault(fieldName, defValue);
        } 

        /// <summary>
        /// Returns null, not an empty list, for a null reader.
        /// </summary>
        public static List<TResult> ToList<TResult>(this IDataReader dr, Func<string, string> field2PropFunc = null, Func<TResult, bool> isCanAddFunc = null) where TResult : new()
        {
            if (dr == null) return null;
            List<TResult> tList = new List<TResult>();
            var mapping = new Dictionary<int, PropertyInfo>();
            var t = typeof(TResult);
            // Property names are upper-cased as keys, so two properties differing only by case
            // make ToDictionary throw.
            var propertyMap = t.GetProperties().ToDictionary(p => p.Name.ToUpper());
            for (int i = 0; i < dr.FieldCount; i++)
            {
                var fieldName = dr.GetName(i).ToUpper();
                // The mapper receives the upper-cased column name and must return an upper-case
                // property name to match. Returning null or empty skips the column.
                var propName = field2PropFunc != null ? field2PropFunc(fieldName) : fieldName;
                if (!string.IsNullOrEmpty(propName))
                {
                    PropertyInfo info;
                    if (propertyMap.TryGetValue(propName, out info))
                    {
                        if (info != null)
                            mapping.Add(i, info);
                    }
                }
            }
            while (dr.Read())
            {
                TResult dest = new TResult();
                foreach (var item in mapping)
                {
                    var val = dr[item.Key];
                    // DBNull columns are left untouched, so the property keeps the value set by
                    // TResult's constructor.
                    if (!(val is DBNull))
                    {
                        var info = item.Value;
                        if (info.PropertyType != val.GetType())
                        {
                            info.SetValue(dest, val.ConvertBasicType(info.PropertyType), null);
                        }
                        else
                        {
                            info.SetValue(dest, val, null);
                        }
                    }
                }

                // The filter sees the fully populated object, and rejected rows are not added.
                if (isCanAddFunc != null && !isCanAddFunc(dest))
                    continue;

                tList.Add(dest);
            }
            return tList;
        }

        public static List<string> ToStrList(this IDataReader dr)
        {
            List<string> strList = new List<string>();
            while (dr.Read())
            {
                // Only the first column is read, one string per row.
                strList.Add(dr[0].ToString());
            }
            return strList;
        }

        public static T Get<T>(this IDataReader reader,string field)
        {
            return reader.FieldAsDefault(field, default(T));
        }

        /// <summary>
        /// Matches column names with an ordinal, case-insensitive comparison.
        /// </summary>
        public static bool ExistField(this IDataReader reader,string field)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {

                var fieldName = reader.GetName(i);
                if (string.Compare(fieldName,field,StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
