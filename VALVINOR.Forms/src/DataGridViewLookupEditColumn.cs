/*
 * A grid column whose cells are lookup-edit cells and which holds the lookup settings those cells
 * need: the data source, the value and display fields, the dropdown layout and an optional select
 * form. GetFiledByValue turns these settings into a temporary LookupEdit control and asks that
 * control for one field of the row whose value field matches a key. Clone copies every setting, so
 * the grid's copies of the column keep them.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace VALVINOR.Forms
{
    /// <summary>
    /// 查询编辑列
    /// </summary>
    public class DataGridViewLookupEditColumn : DataGridViewColumn
    {

        /// <summary>
        /// The base constructor takes a new lookup cell as the CellTemplate, so every row added to
        /// this column gets that kind of cell.
        /// </summary>
        public DataGridViewLookupEditColumn() : base(new DataGridViewLookupEditCell())
        { }

        #region 属性

        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            set
            {
                // Ensure that the cell used for the template is a DataGridViewLookupEditCell.
                if (value != null &&
                    !typeof(DataGridViewLookupEditCell).IsAssignableFrom(value.GetType()))
                {
                    throw new InvalidCastException("不是DataGridViewDataWindowCell");
                }
                base.CellTemplate = value;
            }
        }



        /// <summary>
        /// 下拉框的宽度
        /// </summary>
        [DefaultValue(-1), Category("N8"), Browsable(true), Description("下拉框的高度")]
        public int DropDownWidth
        {
            get
            {
                // -1 means the dropdown follows the column. A column 120 px wide gives a 120 px
                // dropdown until a width is set.
                if (_DropDownWidth == -1) return this.Width;
                else
                    return _DropDownWidth;
            }
            set
            {
                _DropDownWidth = value;
            }
        }

        [Category("N8"), DefaultValue(180), Browsable(true), Description("下拉框的高度")]
        public int DropDownHeight
        {
            get
            {
                return _DropDownHeight;
            }
            set
            {
                _DropDownHeight = value;
            }
        }
        private int _DropDownWidth = -1;
        private int _DropDownHeight = 180;

        /// <summary>
        /// 获取或设置下拉框控件上显示的列字段集合,为空则显示所有
        /// </summary>
        public string DropdownDisplayFields
        {
            get
            {
                // When no fields are set, DisplayMembers is copied into the field. If
                // DisplayMembers is also unset, the result is null, because _displayMembers starts
                // null.
                if (string.IsNullOrEmpty(_DropdownDisplayFields))
                    _DropdownDisplayFields = _displayMembers;
                return _DropdownDisplayFields;
            }
            set
            {
                _DropdownDisplayFields = value;
            }
        }
        private string _DropdownDisplayFields = "";

        /// <summary>
        /// 获取或设置下拉框控件上显示的列标题集合,为空则显示所有,否则和DropdownDisplayFields一一对应
        /// </summary>
        public string DropdownDisplayCaptions
        {
            get
            {
                // Captions fall back to the field list. Fields "Code,Name" give the captions
                // "Code,Name".
                if (string.IsNullOrEmpty(_DropdownDisplayCaptions))
                    _DropdownDisplayCaptions = DropdownDisplayFields;
                return _DropdownDisplayCaptions;
            }
            set
            {
                _DropdownDisplayCaptions = value;
            }
        }
        private string _DropdownDisplayCaptions = "";

        /// <summary>
        /// 下拉框多列时设置列的宽度,和DropdownDisplayFields一一对应
        /// </summary>
        public string DropdownColumnWidths
        {
            get
            {
                return _dropdownColumnWidths;
            }
            set
            {
                // Each comma-separated entry must parse as an int, and empty entries are dropped.
                // "80,,120" is accepted, while "80,a" throws before the stored value changes.
                if (_dropdownColumnWidths == value)
                    return;
                var strs = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < strs.Length; i++)
                {
                    int width = 0;
                    if (!int.TryParse(strs[i], out width))
                        throw new Exception("宽度必须是数字！");
                }
                _dropdownColumnWidths = value;
            }
        }
        private string _dropdownColumnWidths = "";

        /// <summary>
        /// 显示字符串,多个字段用逗号分隔
        /// </summary>
        public string DisplayMembers
        {
            get
            {
                return _displayMembers;
            }
            set
            {
                _displayMembers = value;
            }
        }
        /// <summary>
        /// Unlike the other string settings, this one starts null, not "".
        /// </summary>
        private string _displayMembers;

        /// <summary>
        /// 显示字符串的多个字段分隔符
        /// </summary>
        public char Separator
        {
            get
            {
                return _separator;
            }
            set
            {
                _separator = value;
            }
        }
        /// <summary>
        /// Joins the values of several display members in the shown text. With Code=7 and Name=Bolt
        /// the text is "7|Bolt".
        /// </summary>
        private char _separator = '|';
        /// <summary>
        /// 值字段
        /// </summary>
        public string ValueMember
        {
            get
            {
                return _valueMember;
            }
            set
            {
                _valueMember = value;
            }
        }
        private string _valueMember = "";

        /// <summary>
        /// 过滤的列,多个列用逗号分隔
        /// </summary>
        public string FilterColumns
        {
            get
            {
                return _filterColumns;
            }
            set
            {
                _filterColumns = value;
            }
        }
        private string _filterColumns = "";
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }
        private object _dataSource;

        /// <summary>
        /// 选择窗体
        /// </summary>
        public ISelectForm SelectForm
        {
            get { return _selectForm; }
            set { _selectForm = value; }
        }

        private ISelectForm _selectForm;

        #endregion 属性

        #region 方法

        /// <summary>
        /// 根据值字段的值读取指定字段的值
        /// </summary>
        /// <param name="filedName"></param>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public object GetFiledByValue(string filedName, object keyValue)
        {
            // The control exists only for this lookup and is disposed when the method returns.
            using var ctl = new DataGridViewLookupEditControl();
            ctl.DropDownWidth = DropDownWidth;
            ctl.DropDownHeight = DropDownHeight;
            ctl.DropdownDisplayFields = DropdownDisplayFields;
            ctl.DropdownDisplayCaptions = DropdownDisplayCaptions;
            ctl.DropdownColumnWidths = DropdownColumnWidths;
            ctl.ValueMember = ValueMember;
            ctl.DisplayMembers = DisplayMembers;
            // DataSource is assigned last because the control's DataSource setter rebuilds its
            // grid columns from the dropdown settings copied above. ValueMember must also be set
            // first, since the lookup finds the row by that field.
            ctl.DataSource = DataSource;

            return ctl.GetFiledByValue(filedName, keyValue);
        }
        public override object Clone()
        {
            var item = base.Clone() as DataGridViewLookupEditColumn;
            // The field is copied, not the property, so an unset width stays -1 and the clone
            // keeps following its own Width instead of freezing this column's current width.
            item.DropDownWidth = _DropDownWidth;
            item.DropDownHeight = DropDownHeight;
            item.DropdownDisplayFields = DropdownDisplayFields;
            item.DropdownDisplayCaptions = DropdownDisplayCaptions;
            item.DropdownColumnWidths = DropdownColumnWidths;
            item.ValueMember = ValueMember;
            item.DisplayMembers = DisplayMembers;
            item.Separator = Separator;
            item.FilterColumns = FilterColumns;
            // DataSource and SelectForm are references, so the clone shares the same data object
            // and form with this column.
            item.DataSource = DataSource;
            item.SelectForm = SelectForm;
            return item;
        }
        #endregion 方法
    }
}
