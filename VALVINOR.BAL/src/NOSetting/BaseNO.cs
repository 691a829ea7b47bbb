/*
 * Root of the numbering-rule parts. Each part carries a Name and a Length and serializes to a
 * bracketed text of the form [Type:Key=Value,...]. Parse reads the unbracketed body back by
 * dispatching on the type prefix to the matching subclass parser. Clone copies a part by
 * serializing and reparsing it.
 */
using System;

namespace VALVINOR.BAL.NOSetting
{
    /// <summary>
    /// 编码规则组成部分的基类
    /// </summary>
    public abstract class BaseNO
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        /// <summary>
        /// 要创建的编码的长度
        /// </summary>
        private int _length = 1;
        /// <summary>
        /// 要创建的编码的长度
        /// </summary>
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }

        /// <summary>
        /// 克隆对象
        /// </summary>
        public BaseNO Clone()
        {
            // ToBRStr wraps the text in brackets, for example [CharNO:Name=A,Value=PO,Length=2,];
            // the Substring drops the first and last characters so Parse sees only the body.
            string str = ToBRStr();
            str = str.Substring(1, str.Length - 2);
            return BaseNO.Parse(str);
        }

        /// <summary>
        /// 根据字符串格式生成此对象
        /// </summary>
        /// <param name="value">
        /// *CharNO:Name={0},Value={1},Length={2},
        /// *DateNO:Name={0},Format={1},Length={2},
        /// *NumberNO:Name={0},TableName={1},DisplayField={2},StarNO={3},Length={4},
        /// *RelateNO:Name={0},RefKey={1},TableName={2},KeyField={3},DisplayField={4},PadChar={5},IsRightPad={6},IsRemoveDot={7},Length={8},
        /// </param>
        public static BaseNO Parse(string value)
        {
            // Splitting on ':' must give exactly two pieces, the type and its Key=Value list, so a
            // ':' inside any value makes the string invalid and throws.
            string[] strs = value.Split(new char[]{':'},StringSplitOptions.RemoveEmptyEntries );
            if (strs.Length != 2)
                throw new ApplicationException("字符串格式不正确");
            switch (strs[0])
            {
                case "CharNO":
                    return CharNO.Parse(strs[1]);
                case "DateNO":
                    return DateNO.Parse(strs[1]);
                case "NumberNO":
                    return NumberNO.Parse(strs[1]);
                case "RelateNO":
                    return RelateNO.Parse(strs[1]);
                default:
                    throw new ApplicationException("字符串格式不正确！");
            }
        }
        /// <summary>
        /// 转换为编码规则字符串存储格式
        /// </summary>
        public abstract string ToBRStr();
    }
}
