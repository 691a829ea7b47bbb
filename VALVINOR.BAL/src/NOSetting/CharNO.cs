/*
 * Fixed-text part of a numbering rule. CreateNO returns Value, ToBRStr writes Name, Value and
 * Length in the bracketed rule format, and Parse reads the unbracketed Key=Value list back into a
 * new instance.
 */
using System;
using System.Text;

namespace VALVINOR.BAL.NOSetting
{
    /// <summary>
    /// 字符编码
    /// </summary>
    public class CharNO : BaseNO
    {
        public CharNO()
        {
        }
        /// <summary>
        /// 创建一个字符编码的实例
        /// </summary>
        /// <param name="name">字符名称</param>
        /// <param name="value">要创建的字符</param>
        /// <param name="length">编码长度</param>
        public CharNO(string name, string value, int length)
        {
            this.Name = name;
            this.Value = value;
            this.Length = length;
        }

        /// <summary>
        /// 要创建的字符
        /// </summary>
        private string _value;
        /// <summary>
        /// 要创建的字符
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        /// <summary>
        /// 创建编码
        /// </summary>
        public string CreateNO()
        {
            // The text is returned as it is, whatever Length holds.
            return this.Value;
        }
        /// <summary>
        /// *[CharNO:Name={0},Value={1},Length={2},]
        /// </summary>
        public override string ToBRStr()
        {
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append("[CharNO:");
            sb.Append("Name="+this.Name+",");
            sb.Append( "Value="+this.Value + ",");
            sb.Append("Length=" + this.Length + ",");
            sb.Append("]");
            return sb.ToString();
        }
        public static new BaseNO Parse(string value)
        {
            CharNO item = new CharNO();
            // Entries are split on ',' and then on '=', so Value must not contain ',' or '='. Each
            // entry must split into a non-empty key and a non-empty value with a known key,
            // otherwise ApplicationException is thrown. Keys left out keep their defaults, such as
            // Length 1.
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
                    case "Value":
                        item.Value = s[1];
                        break;
                    case "Length":
                        // int.Parse throws FormatException for a Length that is not an integer.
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
