/*
 * Sequence part of a numbering rule. Given the text built before and after it, CreateNO queries
 * the reference table for the largest code that has that prefix, exactly Length characters in the
 * number position, and that suffix. It then passes that code's number characters to
 * Util.StrIdentity, falling back to StarNO when no code matches. ToBRStr and Parse convert the
 * part to and from the bracketed rule text.
 */
using System;
using System.Text;
using VALVINOR.Common;
using VALVINOR.Data;
using System.Data.Common;

namespace VALVINOR.BAL.NOSetting
{
    /// <summary>
    /// 自动增加编码
    /// </summary>
    public class NumberNO : BaseNO
    {
        public NumberNO()
        {
        }
        /// <summary>
        /// 创建自动增加编码的实例
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="tableName">自动增长创建编码的参考表</param>
        /// <param name="displayField">要参考的列</param>
        /// <param name="startNO">初始编码（如果没有历史记录的话此编码将用到）</param>
        /// <param name="len">编码长度</param>
        public NumberNO(string name, string tableName, string displayField, string startNO, int len)
        {
            Name = name;
            TableName = tableName;
            DisplayField = displayField;
            StarNO = startNO;
            Length = len;
        }

        private string _tableName;
        /// <summary>
        /// 数据表名称
        /// </summary>
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        private string _displayField;
        /// <summary>
        /// 参考表中要显示的列
        /// </summary>
        public string DisplayField
        {
            get { return _displayField; }
            set { _displayField = value; }
        }

        private string _startNO;
        /// <summary>
        /// 起始编码
        /// </summary>
        public string StarNO
        {
            get { return _startNO; }
            set { _startNO = value; }
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the prefix and suffix stay inside the quoted LIKE
            // pattern; null passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 创建编码
        /// </summary>
        /// <param name="leftStr">左边的字符，上一次创建的编码的左边字符，以确定此编码创建的范围</param>
        /// <param name="rightStr">右边的字符，上一次创建的编码的右边字符，以确定此编码创建的范围</param>
        public string CreateNO(string leftStr, string rightStr, DBHelper helper)
        {
            string digits = string.Empty;
            // One '_' per digit. In SQL LIKE, '_' matches exactly one character, so Length fixes
            // how many characters sit between the prefix and the suffix.
            while (digits.Length < this.Length)
            {
                digits += "_";
            }
            // With prefix PO, Length 3 and suffix X the pattern is 'PO___X%', which matches PO001X
            // and PO123X-A but not PO12X. max compares the codes as text.
            string strSql = "select max({0}) from {1} where {0} like '{2}{3}{4}%'";
            string sql = string.Format(strSql, DisplayField, TableName, EscapeSql(leftStr), digits, EscapeSql(rightStr));
            string maxNo = helper.ExecuteScalar(sql) as string;
            // No matching code, or a NULL max, returns StarNO as it is, without padding it to
            // Length.
            if (string.IsNullOrEmpty(maxNo))
                return _startNO;
            else
            {
                // Anything after prefix, number and suffix, which the trailing % allows, is cut
                // off. For example, PO123X-A with lengths 2, 3 and 1 becomes PO123X.
                if (maxNo.Length > leftStr.Length + this.Length + rightStr.Length)
                    maxNo = maxNo.Substring(0, leftStr.Length + this.Length + rightStr.Length);

                // Takes the Length characters right after the prefix, 123 in that example, and
                // returns whatever Util.StrIdentity makes of them as the number part.
                digits = maxNo.Substring(leftStr.Length, this.Length);
                digits = Util.StrIdentity(digits);
                return digits;
            }
        }

        /// <summary>
        /// Identical to the overload above, except that the lookup runs inside tran, so codes
        /// inserted earlier in the same transaction are counted.
        /// </summary>
        public string CreateNO(string leftStr, string rightStr, DBHelper helper, DbTransaction tran)
        {
            string digits = string.Empty;
            while (digits.Length < this.Length)
            {
                digits += "_";
            }
            string strSql = "select max({0}) from {1} where {0} like '{2}{3}{4}%'";
            string sql = string.Format(strSql, DisplayField, TableName, EscapeSql(leftStr), digits, EscapeSql(rightStr));
            string maxNo = helper.ExecuteScalar(sql,tran) as string;
            if (string.IsNullOrEmpty(maxNo))
                return _startNO;
            else
            {
                if (maxNo.Length > leftStr.Length + this.Length + rightStr.Length)
                    maxNo = maxNo.Substring(0, leftStr.Length + this.Length + rightStr.Length);

                digits = maxNo.Substring(leftStr.Length, this.Length);
                digits = Util.StrIdentity(digits);
                return digits;
            }
        }
        /// <summary>
        /// *[NumberNO:Name={0},TableName={1},DisplayField={2},StarNO={3},Length={4},]
        /// </summary>
        public override string ToBRStr()
        {
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append("[NumberNO:");
            sb.Append("Name=" + this.Name + ",");
            sb.Append("TableName=" + this.TableName + ",");
            sb.Append("DisplayField=" + this.DisplayField + ",");
            sb.Append("StarNO=" + this.StarNO + ",");
            sb.Append("Length=" + this.Length + ",");
            sb.Append("]");
            return sb.ToString();
        }

        public static new BaseNO Parse(string value)
        {
            NumberNO item = new NumberNO();
            // Keys may come in any order. An unknown key, or an entry that does not split into a
            // non-empty key and a non-empty value, throws ApplicationException.
            string[] strs = value.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries );
            foreach (string str in strs)
            {
                string[] s = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (s.Length != 2)
                    throw new ApplicationException("value 格式不正确");
                switch (s[0])
                {
                    case "Name":
                        item.Name = s[1];
                        break;
                    case "TableName":
                        item.TableName = s[1];
                        break;
                    case "DisplayField":
                        item.DisplayField = s[1];
                        break;
                    case "StarNO":
                        item.StarNO = s[1];
                        break;
                    case "Length":
                        item.Length = int.Parse(s[1]);
                        break;
                    default:
                        throw new ApplicationException("value 格式不正确");
                }
            }
            return item;
        }
    }
}
