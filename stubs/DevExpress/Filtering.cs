// Stand-in for DevExpress.Data.Filtering and DevExpress.XtraReports.UI (DevExpress is not served
// here): filter criteria written as text a DataView's RowFilter accepts, and a report whose layout
// is text that can be saved and loaded.
using System.IO;
using System.Linq;
using System.Text;

namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
    }

    public enum BinaryOperatorType
    {
        Like
    }

    public class BinaryOperator : CriteriaOperator
    {
        private readonly string _property;
        private readonly object _value;

        public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
        {
            _property = propertyName;
            _value = value;
        }

        public override string ToString()
        {
            return "[" + _property + "] Like '" + string.Format("{0}", _value).Replace("'", "''") + "'";
        }
    }

    public enum GroupOperatorType
    {
        Or
    }

    public class GroupOperator : CriteriaOperator
    {
        private readonly GroupOperatorType _type;
        private readonly CriteriaOperator[] _operands;

        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            _type = type;
            _operands = operands;
        }

        public override string ToString()
        {
            return string.Join(" " + _type + " ", _operands.Select(o => o.ToString()).ToArray());
        }
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        private string _layout = "<XtraReport />";

        public object DataSource { get; set; }

        /// <summary>
        /// This stub writes back exactly the text last loaded (or a fixed default) and ignores
        /// DataSource, unlike XtraReport, which serializes the report's real definition.
        /// </summary>
        public void SaveLayout(Stream stream)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(_layout);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void LoadLayout(Stream stream)
        {
            _layout = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
        }
    }
}
