/*
 * Related-value part of a numbering rule. CreateNO takes a key value from the caller's refValues
 * under RefKey and reads DisplayField from TableName where KeyField equals that value. It then
 * fits the text to Length by cutting it or padding it with PadChar, optionally removing dots
 * first, for example from a decimal value. ToBRStr and Parse convert all nine settings to and from
 * the bracketed rule text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using VALVINOR.Data;
using VALVINOR.Common;

namespace VALVINOR.BAL.NOSetting
{
    /// <summary>
    /// 相关编码
    /// </summary>
    public class RelateNO : BaseNO
    {
        public RelateNO()
        {
        }
        /// <summary>
        /// 创建相关编码的实例
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="refKey">参考列的KEY</param>
        /// <param name="tableName">参考表名称</param>
        /// <param name="keyField">参考列</param>
        /// <param name="displayFiled">要取得的值的列</param>
        /// <param name="padChar">补足的字符</param>
        /// <param name="isRightPad">是否需要在右边补足</param>
        /// <param name="len">取值长度</param>
        public RelateNO(string name, string refKey, string tableName, string keyField, string displayFiled, string padChar, bool isRightPad, int len)
        {
            Name = name;
            RefKey = refKey;
            TableName = tableName;
            KeyField = keyField;
            DisplayField = displayFiled;
            PadChar = padChar;
            IsRightPad = isRightPad;
            Length = len;
        }
        /// <summary>
        /// 参考列的KEY
        /// </summary>
        private string _refKey;
        /// <summary>
        /// 参考列的KEY值
        /// </summary>
        public string RefKey
        {
            get { return _refKey; }
            set { _refKey = value; }
        }

        private string _TableName;
        /// <summary>
        /// 参考表名称
        /// </summary>
        public string TableName
        {
            get { return _TableName; }
            set { _TableName = value; }
        }

        private string _keyField;
        /// <summary>
        /// 参考列
        /// </summary>
        public string KeyField
        {
            get { return _keyField; }
            set { _keyField = value; }
        }

        private string _displayField;
        /// <summary>
        /// 要取得的列的名称
        /// </summary>
        public string DisplayField
        {
            get { return _displayField; }
            set { _displayField = value; }
        }

        /// <summary>
        /// Defaults to X; NOSettings.GetSampleCode repeats it Length times for its preview.
        /// </summary>
        private string _padChar = "X";
        /// <summary>
        /// 补足所用字符
        /// </summary>
        public string PadChar
        {
            get { return _padChar; }
            set { _padChar = value; }
        }

        private bool _isRightPad;
        /// <summary>
        /// 补足方向，true表示右边，false表示左边
        /// </summary>
        public bool IsRightPad
        {
            get { return _isRightPad; }
            set { _isRightPad = value; }
        }

        private bool _isRemoveDot;
        /// <summary>
        /// 是否需要移除小数点
        /// </summary>
        public bool IsRemoveDot
        {
            get { return _isRemoveDot; }
            set { _isRemoveDot = value; }
        }

        public string CreateNO(Dictionary<string ,object> refValues,DBHelper helper)
        {
            object keyValue = null;
            // A null refValues, or one without RefKey, leaves keyValue null, which is still
            // formatted by Util.FormatParamVal and used in the query.
            if (refValues != null && refValues.ContainsKey(RefKey))
                keyValue = refValues[RefKey];
            string sql = "select {0} from {1} where {2}={3}";
            // The statement reads select DisplayField from TableName where KeyField = the
            // formatted key value.
            sql = string.Format(sql, DisplayField, TableName, KeyField, Util.FormatParamVal(keyValue));
            object obj = helper.ExecuteScalar(sql);
            string result;
            // No result or a NULL column gives empty text, which the padding below turns into
            // Length pad characters.
            if (obj == null || obj is DBNull)
                result = string.Empty;
            else
                result = obj.ToString();
            // Dots are removed before the length check, so 12.5 becomes 125.
            if (IsRemoveDot)
                result = result.Replace(".", "");
            // Longer text keeps its first Length characters: ABCDEF with Length 4 gives ABCD.
            if (result.Length > this.Length)
                return result.Substring(0, this.Length);
            else
            {
                // Shorter text is padded on the side IsRightPad chooses: 125 with Length 4 and
                // PadChar X gives 125X when IsRightPad is true and X125 when it is false. A
                // PadChar longer than one character is added whole, so the result can go past
                // Length.
                while (result.Length < this.Length)
                {
                    if (IsRightPad)
                        result += this.PadChar;
                    else
                        result = this.PadChar + result;
                }
                return result;
            }
        }

        /// <summary>
        /// Same as the overload above, but the lookup runs in tran.
        /// </summary>
        public string CreateNO(Dictionary<string, object> refValues, DBHelper helper, DbTransaction tran)
        {
            object keyValue = null;
            if (refValues != null && refValues.ContainsKey(RefKey))
                keyValue = refValues[RefKey];
            string sql = "select {0} from {1} where {2}={3}";
            sql = string.Format(sql, DisplayField, TableName, KeyField, Util.FormatParamVal(keyValue));
            object obj = helper.ExecuteScalar(sql,tran);
            string result;
            if (obj == null || obj is DBNull)
                result = string.Empty;
            else
                result = obj.ToString();
            if (IsRemoveDot)
                result = result.Replace(".", "");
            if (result.Length > this.Length)
                return result.Substring(0, this.Length);
            else
            {
                while (result.Length < this.Length)
                {
                    if (IsRightPad)
                        result += this.PadChar;
                    else
                        result = this.PadChar + result;
                }
                return result;
            }
        }
        /// <summary>
        /// *[RelateNO:Name={0},RefKey={1},TableName={2},KeyField={3},DisplayField={4},PadChar={5},IsRightPad={6},IsRemoveDot={7},Length={8},]
        /// </summary>
        public override string ToBRStr()
        {
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append("[RelateNO:");
            sb.Append("Name="+this.Name+",");
            sb.Append("RefKey="+this.RefKey+",");
            sb.Append("TableName="+this.TableName+",");
            sb.Append("KeyField="+this.KeyField+",");
            sb.Append("DisplayField="+this.DisplayField+",");
            sb.Append("PadChar="+this.PadChar+",");
            // A bool concatenates as True or False, which bool.Parse accepts again in Parse.
            sb.Append("IsRightPad="+this.IsRightPad+",");
            sb.Append("IsRemoveDot="+this.IsRemoveDot+",");
            sb.Append("Length="+this.Length+",");
            sb.Append("]");
            return sb.ToString();
        }

        public static new BaseNO Parse(string value)
        {
            RelateNO item = new RelateNO();
            // Entries are split on ',' and '=', so none of the stored values may contain those
            // characters, and PadChar may not be empty. An unknown key throws
            // ApplicationException.
            string[] strs = value.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in strs)
            {
                string[] s = str.Split(new char[]{'='},StringSplitOptions.RemoveEmptyEntries);
                if (s.Length != 2)
                    throw new ApplicationException("value 格式不正确");
                switch (s[0])
                {
                    case "Name":
                        item.Name = s[1];
                        break;
                    case "RefKey":
                        item.RefKey = s[1];
                        break;
                    case "TableName":
                        item.TableName = s[1];
                        break;
                    case "KeyField":
                        item.KeyField = s[1];
                        break;
                    case "DisplayField":
                        item.DisplayField = s[1];
                        break;
                    case "PadChar":
                        item.PadChar = s[1];
                        break;
                    case "IsRightPad":
                        // bool.Parse accepts true or false in any letter case and throws
                        // FormatException for anything else.
                        item.IsRightPad = bool.Parse(s[1]);
                        break;
                    case "IsRemoveDot":
                        item.IsRemoveDot = bool.Parse(s[1]);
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
