/*
 * Conversion helpers: FormatParamVal renders a value as an SQL literal for statements built as
 * text, ToInt32 and ToDecimal turn null-like input into 0, and StrIdentity increments a digit
 * string.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace VALVINOR.Common
{
    /// <summary>
    /// 通用转换
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// 把值写成 SQL 常量: null 为 null, 文本加单引号(内部单引号加倍), 日期为 'yyyy-MM-dd HH:mm:ss', bool 为 1/0
        /// </summary>
        public static string FormatParamVal(object val)
        {
            // A JValue is unwrapped first so its inner value picks the branch.
            if (val is JValue)
                val = ((JValue)val).Value;
            if (val == null || val is DBNull)
                return "null";
            if (val is DateTime)
                return "'" + ((DateTime)val).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            if (val is bool)
                return (bool)val ? "1" : "0";
            // Numbers print in invariant culture, e.g. 1.5m → 1.5 unquoted; strings and chars fall
            // through to quoting: it's → 'it''s'.
            if (val is IConvertible && !(val is string) && !(val is char))
                return Convert.ToString(val, CultureInfo.InvariantCulture);
            return "'" + Convert.ToString(val, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }

        /// <summary>
        /// 转为整数; null, DBNull, 空串为 0
        /// </summary>
        public static int ToInt32(object val)
        {
            if (val == null || val is DBNull || string.Format("{0}", val) == "")
                return 0;
            // Convert.ToInt32 rounds halves to even: 2.5m → 2, 3.5m → 4; a non-numeric string
            // throws.
            return Convert.ToInt32(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 转为数值; null, DBNull, 空串为 0
        /// </summary>
        public static decimal ToDecimal(object val)
        {
            if (val == null || val is DBNull || string.Format("{0}", val) == "")
                return 0;
            return Convert.ToDecimal(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 数字串加一, 保持位数: "0007" → "0008"
        /// </summary>
        public static string StrIdentity(string str)
        {
            char[] chars = str.ToCharArray();
            // Walks from the right turning 9s into 0 until a digit can be raised: "0099" → "0100";
            // all nines grow by one digit: "999" → "1000".
            for (int i = chars.Length - 1; i >= 0; i--)
            {
                if (chars[i] != '9')
                {
                    chars[i]++;
                    return new string(chars);
                }
                chars[i] = '0';
            }
            return "1" + new string(chars);
        }
    }
}
