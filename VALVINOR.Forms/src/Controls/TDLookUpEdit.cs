/*
 * Extends a DevExpress lookup editor so typed text is searched across several columns at once and
 * the shown text comes from a column of its own choosing. TDLookUpEdit is paired through
 * EditorClassInfo with TDRepositoryItemLookUpEdit, which holds the settings and stores the
 * TDLookUpListDataAdapter it creates in CreateDataAdapter. That adapter reads FilterMembers back
 * from the item and turns the typed prefix into an Or of Like conditions. After each keystroke the
 * editor highlights the first remaining row, and an accepted drop-down selects the whole text.
 * Both GetCurrentRow methods find the current value only in a DataTable data source.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;

using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.ListControls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Registrator;
using DevExpress.Accessibility;


namespace VALVINOR.Forms.Controls
{
    /// <summary>
    /// 定义编辑器
    /// </summary>
    public class TDLookUpEdit : DevExpress.XtraEditors.LookUpEdit
    {
        #region edit class info
        /// <summary>
        /// Returns null when the underlying repository item is not a TDRepositoryItemLookUpEdit;
        /// the repository item type given in EditorClassInfo below decides what base.Properties
        /// holds.
        /// </summary>
        [Category("Properties"), Description("Specifies settings specific to the current editor."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new TDRepositoryItemLookUpEdit Properties { get { return base.Properties as TDRepositoryItemLookUpEdit; } }

        [Browsable(false)]
        public override string EditorTypeName
        {
            get { return "TDLookUpEdit"; }
        }
        protected override EditorClassInfo EditorClassInfo
        {
            get
            {
                return new EditorClassInfo("TDLookUpEdit", typeof(TDLookUpEdit), typeof(TDRepositoryItemLookUpEdit), typeof(LookUpEditViewInfo),
                    new ButtonEditPainter(), true, EditImageIndexes.LookUpEdit, typeof(PopupEditAccessible));
            }
        }
        #endregion
        /// <summary>
        /// 输入文本后 下拉框中有数据时默认选中第一行
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="canImmediatePopup"></param>
        protected override void ProcessText(DevExpress.XtraEditors.Controls.KeyPressHelper helper, bool canImmediatePopup)
        {
            base.ProcessText(helper, canImmediatePopup);
            // ItemCount > 0 keeps index 0 from being set on an empty list; reading DataAdapter
            // relies on CreateDataAdapter having already stored the adapter.
            if (PopupForm != null
                && PopupForm.Visible && this.Properties.DataAdapter.ItemCount > 0) PopupForm.SelectedIndex = 0;
        }
        /// <summary>
        /// 当前行 没有返回空 不过只对DataSource为 DataTable起作用
        /// </summary>
        /// <returns></returns>
        public DataRow GetCurrentRow()
        {
            
            DataTable table= this.Properties.DataSource as DataTable;
            if (table == null) return null;
            // Works only when DataSource is a DataTable; the value is placed in quotes, its own
            // quotes doubled.
            DataRow[] rows = table.Select(this.Properties.ValueMember+"='"+string.Format("{0}", this.EditValue).Replace("'", "''")+"'");
            // Only the first match is returned when several rows share the value; e.g. ValueMember
            // Code and EditValue 7 select rows with Code='7', and a null EditValue formats to an
            // empty string and matches Code=''.
            if (rows.Length > 0) return rows[0];
            return null;
        }
        protected override void OnPopupClosed(DevExpress.XtraEditors.PopupCloseMode closeMode)
        {
            base.OnPopupClosed(closeMode);
        }

        public override object EditValue
        {
            get
            {
                return base.EditValue;
            }
            set
            {
                base.EditValue = value;
            }
        }
    }
    /// <summary>
    /// 控件属性对象
    /// </summary>
    public class TDRepositoryItemLookUpEdit : DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit
    {
        /// <summary>
        /// 过滤字段 多个字段用逗号分割
        /// </summary>
        private string _filterMembers;
        /// <summary>
        /// 格式化字段 对应显示字段 如果为空则 FormatMember==this.DisplayMember
        /// </summary>
        private string formatMember;
        private TDLookUpListDataAdapter dataAdapter=null;


        /// <summary>
        /// The Standard text edit style lets the user type into the box, which drives the filtering
        /// in TDLookUpListDataAdapter; both handlers are attached once here for the item's
        /// lifetime.
        /// </summary>
        public TDRepositoryItemLookUpEdit()
        {
            //可编辑文本框
            this.TextEditStyle = TextEditStyles.Standard;
            //格式化外观
            this.CustomDisplayText += new CustomDisplayTextEventHandler(TDRepositoryItemLookUpEdit_CustomDisplayText);
            //下拉释放事件
            this.CloseUp += new CloseUpEventHandler(TDRepositoryItemLookUpEdit_CloseUp);
        }
        void TDRepositoryItemLookUpEdit_CloseUp(object sender, CloseUpEventArgs e)
        {
            // Only an accepted close selects all the text, so the next keystroke replaces the
            // chosen value; a cancelled close leaves the text and caret as they were.
            if (e.AcceptValue)
            {
                OwnerEdit.SelectAll();
            }
        }
        /// <summary>
        /// 显示格式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TDRepositoryItemLookUpEdit_CustomDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            // The cast yields a row only when the lookup returns a DataRowView, as with DataTable
            // or DataView sources; for any other source, or a value with no row, the text is
            // empty.
            DataRowView row = GetDataSourceRowByKeyValue(e.Value) as DataRowView;
            // Example: with FormatMember unset and DisplayMember Name, the row's Name is shown; a
            // DBNull field formats to an empty string.
            e.DisplayText = string.Format("{0}", row != null ? row[this.FormatMember] : "");
        }
        /// <summary>
        /// Comma-separated column names; CreateFilterExpression splits them on commas without
        /// trimming, so a space after a comma becomes part of the next name.
        /// </summary>
        public string FilterMembers
        {
            get { return _filterMembers; }
            set { _filterMembers = value; }
        }
        public string FormatMember
        {
            get {
                if (string.IsNullOrEmpty(formatMember)) return this.DisplayMember;
                return formatMember; 
            }
            set { formatMember = value; }
        }

        /// <summary>
        /// Null until the base calls CreateDataAdapter; ProcessText in TDLookUpEdit reads its
        /// ItemCount.
        /// </summary>
        public TDLookUpListDataAdapter DataAdapter {
            get { return dataAdapter; }
        }

        protected override LookUpListDataAdapter CreateDataAdapter()
        {
            dataAdapter = new TDLookUpListDataAdapter(this);
            return dataAdapter;
        }

        /// <summary>
        /// 当前行 没有返回空 不过只对DataSource为 DataTable起作用
        /// </summary>
        /// <returns></returns>
        public DataRow GetCurrentRow()
        {
            DataTable table = this.DataSource as DataTable;
            if (table == null) return null;
            // Reads the owner editor's value, so the item must be attached to an editor; otherwise
            // the lookup matches TDLookUpEdit.GetCurrentRow.
            DataRow[] rows = table.Select(this.ValueMember+"='"+string.Format("{0}", OwnerEdit.EditValue).Replace("'", "''")+"'");
            if (rows.Length > 0) return rows[0];
            return null;
        }
        /// <summary>
        /// 数据源更换的时候 同时刷新显示下拉框的行数
        /// </summary>
        protected override void OnDataSourceChanged(object sender, EventArgs e)
        {
            base.OnDataSourceChanged(sender, e);
            // GetType() == typeof(DataTable) matches only a plain DataTable, not a derived typed
            // table or a DataView.
            if (this.DataSource != null && this.DataSource.GetType() == typeof(DataTable))
            {
                DataTable dt = this.DataSource as DataTable;
                // Clamps the visible row count to between 5 and 20: 3 rows give 5, 12 give 12, 50
                // give 20.
                this.Properties.DropDownRows = Math.Min(Math.Max(5, dt.Rows.Count), 20);
            }
        }
    }
    /// <summary>
    /// 相当于创建了自己的ListDataAdapter对象
    /// 通过FilterMembers 设置多列文本
    /// </summary>
    public class TDLookUpListDataAdapter : DevExpress.XtraEditors.ListControls.LookUpListDataAdapter
    {
        public TDLookUpListDataAdapter(TDRepositoryItemLookUpEdit item) : base(item) { }
        public TDRepositoryItemLookUpEdit TDItem { get { return Item as TDRepositoryItemLookUpEdit; } }
        public override string FilterField
        {
            get
            {
                // A non-empty FilterMembers replaces the base field and may itself be a comma
                // list.
                if (!string.IsNullOrEmpty(TDItem.FilterMembers)) return TDItem.FilterMembers;
                return base.FilterField;
            }
        }


        protected override string CreateFilterExpression()
        {
            if (string.IsNullOrEmpty(FilterPrefix)) return string.Empty;
            // The surrounding % signs turn Like into a contains match, e.g. the prefix ab becomes
            // %ab%.
            string val = "%" + base.FilterPrefix + "%";
            // Example: FilterMembers Code,Name with the prefix ab yield an Or group of Code Like
            // %ab% and Name Like %ab%, serialized by CriteriaOperator.ToString.
            if (FilterField.Contains(","))
            {
                ArrayList operators = new ArrayList();
                string[] fields = FilterField.Split(',');
                foreach (var field in fields)
                {
                    operators.Add(new BinaryOperator(field, val, BinaryOperatorType.Like));
                }
                return new GroupOperator(GroupOperatorType.Or, (CriteriaOperator[])operators.ToArray(typeof(CriteriaOperator))).ToString();
            }
            else
            {
                return new BinaryOperator(FilterField, val, BinaryOperatorType.Like).ToString();
            }
        }
      
    }
}
