/*
 * Date part of a numbering rule. CreateNO formats the date it is given with Format through
 * DateTime.ToString. ToBRStr and Parse convert the part to and from the bracketed rule text.
 */
using System;
using System.Text;

namespace VALVINOR.BAL.NOSetting
{
    /// <summary>
    /// 日期编码
    /// </summary>
    public class DateNO : BaseNO
    {
        public DateNO()
        {
        }

        /// <summary>
        /// 创建一个日期编码的实例
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="format">日期的格式</param>
        /// <param name="length">编码长度的位数</param>
        public DateNO(string name, string format, int length)
        {
            this.Name = name;
            this.Format = format;
            this.Length = length;
        }
        /// <summary>
        /// 日期格式
        /// </summary>
        private string _format;
        /// <summary>
        /// 日期格式
        /// </summary>
        public string Format
        {
            get { return _format; }
            set { _format = value; }
        }

        /// <summary>
        /// 创建编码
        /// </summary>
        /// <param name="date">要创建的日期</param>
        public string CreateNO(DateTime date)
        {
            // Format is a .NET date format string such as yyMM; a null Format gives the general
            // date-time text of the current culture.
            return date.ToString(_format);
        }
        /// <summary>
        /// *[DateNO:Name={0},Format={1},Length={2},]
        /// </summary>
        public override string ToBRStr()
        {
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append("[DateNO:");
            sb.Append("Name=" + this.Name + ",");
            sb.Append("Format=" + this.Format + ",");
            sb.Append("Length=" + this.Length + ",");
            sb.Append("]");
            return sb.ToString();
        }

        public static new BaseNO Parse(string value)
        {
            DateNO item = new DateNO();
            // Because rule text is split on ':', ',' and '=', a Format containing any of these,
            // such as HH:mm, does not survive a ToBRStr and Parse round trip.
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
                    case "Format":
                        item.Format = s[1];
                        break;
                    case "Length":
                        item.Length = int.Parse(s[1]);
                        break;
                    // Any key other than Name, Format or Length throws ApplicationException.
                    default:
                        throw new ApplicationException("value 格式不正确");
                }
            }
            return item;
        }
    }
}
