/*
 * A named numbering rule: an ordered list of parts in Values, plus a second list in AbleValues,
 * that CreateNO walks to build a document number. Fixed text, formatted dates and looked-up
 * related values are concatenated. A NumberNO part splits the output into a prefix and a suffix so
 * it can find the next sequence number among existing codes with the same surroundings. Both lists
 * are stored in one DataRow as concatenated bracketed part strings, and every load, save and copy
 * goes through ListToStr and StrToList.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using VALVINOR.Data;
using VALVINOR.Common;

namespace VALVINOR.BAL.NOSetting
{
    /// <summary>
    /// 编码规则定义
    /// </summary>
    public class NOSettings
    {
        /// <summary>
        /// 创建一个编码规则的实例
        /// </summary>
        public NOSettings()
        {
        }
        /// <summary>
        /// 创建一个编码规则的实例
        /// </summary>
        /// <param name="name">编码名称</param>
        /// <param name="caption">编码的标题</param>
        public NOSettings(string name, string caption)
        {
            this.Name = name;
            this.Caption = caption;
        }

        private string _Name;
        /// <summary>
        /// 编码名称
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _caption;
        /// <summary>
        /// 编码的标题
        /// </summary>
        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        private List<BaseNO> _values;
        /// <summary>
        /// 编码规则的组成
        /// </summary>
        public List<BaseNO> Values
        {
            // Created on first read, so reading Values never gives null; assigning null yields a
            // fresh empty list on the next read.
            get { 
                if (_values == null)
                    _values = new List<BaseNO>();
                return _values; }
            set { _values = value; }
        }

        private List<BaseNO> _AbleValues;
        /// <summary>
        /// 可用编码规则的组成
        /// </summary>
        public List<BaseNO> AbleValues
        {
            // Same lazy creation as Values.
            get { 
                if (_AbleValues == null)
                    _AbleValues = new List<BaseNO>();
                return _AbleValues; }
            set { _AbleValues = value; }
        }

        /// <summary>
        /// Parts are applied in list order. Text built before the NumberNO becomes the prefix and
        /// the builder restarts, so everything after it becomes the suffix. For example, CharNO PO,
        /// then a NumberNO of Length 4, then CharNO X gives prefix PO, suffix X, and the result PO
        /// + number + X. With several NumberNO parts only the last one is used, and its prefix is
        /// the text built since the previous one. Without a NumberNO, the concatenated parts are
        /// returned.
        /// </summary>
        public string CreateNO(Dictionary<string ,object> refValues,DateTime date,DBHelper helper)
        {
            string prefix = string.Empty;
            string suffix = string.Empty;
            StringBuilder builder = new StringBuilder();
            NumberNO numberNO = null;
            for (int i = 0; i < Values.Count; i++)
            {
                if (Values[i] is CharNO)
                {
                    builder.Append(((CharNO)Values[i]).CreateNO());
                }
                else if (Values[i] is DateNO)
                {
                    builder.Append(((DateNO)Values[i]).CreateNO(date));
                }
                else if (Values[i] is NumberNO)
                {
                    prefix = builder.ToString();
                    builder.Remove(0, builder.Length);
                    numberNO = Values[i] as NumberNO;
                }
                else if (Values[i] is RelateNO)
                {
                    builder.Append(((RelateNO)Values[i]).CreateNO(refValues,helper));
                }
            }
            if (numberNO == null)
                return builder.ToString();
            else
            {
                suffix = builder.ToString();
                return prefix + numberNO.CreateNO(prefix, suffix,helper) + suffix;
            }
        }
        /// <summary>
        /// Same assembly as the overload above, but the RelateNO and NumberNO lookups run inside
        /// tran, so they see rows already written in the caller's transaction.
        /// </summary>
        public string CreateNO(Dictionary<string, object> refValues, DateTime date, DBHelper helper, DbTransaction tran)
        {
            string prefix = string.Empty;
            string suffix = string.Empty;
            StringBuilder builder = new StringBuilder();
            NumberNO numberNO = null;
            for (int i = 0; i < Values.Count; i++)
            {
                if (Values[i] is CharNO)
                {
                    builder.Append(((CharNO)Values[i]).CreateNO());
                }
                else if (Values[i] is DateNO)
                {
                    builder.Append(((DateNO)Values[i]).CreateNO(date));
                }
                else if (Values[i] is NumberNO)
                {
                    prefix = builder.ToString();
                    builder.Remove(0, builder.Length);
                    numberNO = Values[i] as NumberNO;
                }
                else if (Values[i] is RelateNO)
                {
                    builder.Append(((RelateNO)Values[i]).CreateNO(refValues, helper, tran));
                }
            }
            if (numberNO == null)
                return builder.ToString();
            else
            {
                suffix = builder.ToString();
                return prefix + numberNO.CreateNO(prefix, suffix, helper,tran) + suffix;
            }
        }

        public string SampleCode
        {
            get { 
                return GetSampleCode();
            }
        }
        /// <summary>
        /// Builds a preview without touching the database. Dates use the current time, a NumberNO
        /// shows its StarNO, and a RelateNO shows Length copies of PadChar, for example XXXX for
        /// Length 4.
        /// </summary>
        private string GetSampleCode()
        {
            string result = "";
            foreach (BaseNO no in this.Values)
            {
                if (no is CharNO)
                {
                    result += (no as CharNO).Value;
                }
                else if (no is DateNO)
                {
                    result += DateTime.Now.ToString((no as DateNO).Format);
                }
                else if (no is NumberNO)
                {
                    result += (no as NumberNO).StarNO;
                }
                else if (no is RelateNO)
                {
                    for (int i = 0; i < (no as RelateNO).Length; i++)
                    {
                        result += (no as RelateNO).PadChar;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Writes both lists as serialized text into the Value and AbleValue columns; FromDataRow
        /// and Parse read the same four columns back.
        /// </summary>
        public void ToDataRow(DataRow row)
        {
            row["Name"] = this.Name;
            row["Caption"] = this.Caption;
            row["Value"] = ListToStr(Values);
            row["AbleValue"] = ListToStr(AbleValues);
        }
        /// <summary>
        /// 通过datarow初始化此对象
        /// </summary>
        public void FromDataRow(DataRow row)
        {
            // A DBNull in Value or AbleValue reads as empty text, which StrToList turns into an
            // empty list.
            this.Name = row["Name"].ToString();
            this.Caption = row["Caption"].ToString();
            this.Values = StrToList(row["Value"].ToString());
            this.AbleValues = StrToList(row["AbleValue"].ToString());
        }
        public NOSettings Clone()
        {
            NOSettings result = new NOSettings();

            result.Name = this.Name;
            result.Caption = this.Caption;
            // The lists are copied by serializing and reparsing, so the clone shares no part
            // objects with this instance.
            result.Values = StrToList(ListToStr(this.Values));
            result.AbleValues = StrToList(ListToStr(this.AbleValues));
            return result;
        }
        public void Assign(NOSettings setting)
        {
            this.Name = setting.Name;
            this.Caption = setting.Caption;
            // Assign likewise gives this instance its own reparsed copies of the other setting's
            // parts.
            this.Values = StrToList(ListToStr(setting.Values));
            this.AbleValues = StrToList(ListToStr(setting.AbleValues));
        }
        /// <summary>
        /// 通过datarow初始化一个<see cref="NOSettings"/>的实例
        /// </summary>
        public static NOSettings Parse(DataRow row)
        {
            NOSettings item = new NOSettings();
            item.Name = row["Name"].ToString();
            item.Caption = row["Caption"].ToString();
            item.Values = StrToList(row["Value"].ToString());
            item.AbleValues = StrToList(row["AbleValue"].ToString());
            return item;
        }

        /// <summary>
        /// Concatenates each part's bracketed form, as in [CharNO:...][NumberNO:...]; an empty list
        /// gives empty text.
        /// </summary>
        private static string ListToStr(List<BaseNO> list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (BaseNO item in list)
            {
                sb.Append(item.ToBRStr());
            }
            return sb.ToString();
        }
        private static List<BaseNO> StrToList(string value)
        {
            // Splitting on both brackets with empty entries removed leaves one body per part,
            // which BaseNO.Parse turns back into the matching subclass; empty text gives an empty
            // list.
            string[] strs = value.Split(new string[]{"[","]"},StringSplitOptions.RemoveEmptyEntries );
            List<BaseNO> result = new List<BaseNO>();
            foreach (string str in strs)
            {
                result.Add(BaseNO.Parse(str));
            }
            return result;
        }

        /// <summary>
        /// 通过编码名称加载一个 <see cref="NOSettings"/>的实例
        /// </summary>
        /// <param name="name">编码名称</param>
        /// <returns>没有则返回null</returns>
        public static NOSettings Load(string name)
        {
            NoConfig handler = new NoConfig();
            // The name goes through Util.FormatParamVal into a Name= filter. Only the first
            // matching row is used, and null is returned when none match.
            DataTable table = (DataTable)handler.GetDataTable("Name=" + Util.FormatParamVal(name));
            if (table.Rows.Count > 0)
                return NOSettings.Parse(table.Rows[0]);
            return null;
        }
        /// <summary>
        /// 通过编码名称加载一个 <see cref="NOSettings"/>的实例
        /// </summary>
        /// <param name="name">编码名称</param>
        /// <param name="helper">数据源</param>
        /// <param name="tran">事务</param>
        /// <returns>没有则返回null</returns>
        public static NOSettings Load(string name, DBHelper helper, DbTransaction tran)
        {
            NoConfig handler = new NoConfig();
            // Points the handler at the given helper so the query runs on that connection within
            // tran.
            handler.Handler.DBHelper = helper;
            DataTable table = (DataTable)handler.GetDataTable("Name=" + Util.FormatParamVal(name),tran);
            if (table.Rows.Count > 0)
                return NOSettings.Parse(table.Rows[0]);
            return null;
        }
    }
}
