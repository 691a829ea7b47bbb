/*
 * Makes a grid text cell edit its value through a DataGridViewLookupEditControl configured from
 * the owning DataGridViewLookupEditColumn. When editing starts, the grid's editing control
 * receives every column setting and then the cell's value. For painting, a separate temporary
 * control with the same settings turns the stored value into its display text. On commit the typed
 * text is not parsed; the value is read back from the editing control's EditValue. The owning
 * column must be a DataGridViewLookupEditColumn, since both configuring methods cast to it.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace VALVINOR.Forms
{
    //EditCell是一个TextBoxCell  
    public class DataGridViewLookupEditCell : DataGridViewTextBoxCell
    {
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            //调用基类 (Mono 的 TextBoxCell 会换上它自己的文本框作编辑控件, 所以在 Mono 下不调用)
            if (Type.GetType("Mono.Runtime") == null)
                base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            //添加数据  
            DataGridViewLookupEditControl c = DataGridView.EditingControl as DataGridViewLookupEditControl;
            // Mono's grid hands itself to the editing control only after this call
            c.EditingControlDataGridView = DataGridView;
            // The grid reuses one editing control for cells of this edit type, so each setting is
            // reassigned on every edit instead of relying on what the previous cell left.
            DataGridViewLookupEditColumn column =(DataGridViewLookupEditColumn)OwningColumn;
            c.DropDownWidth = column.DropDownWidth;
            c.DropDownHeight = column.DropDownHeight;
            c.DropdownDisplayFields = column.DropdownDisplayFields;
            c.DropdownDisplayCaptions = column.DropdownDisplayCaptions;
            c.DropdownColumnWidths = column.DropdownColumnWidths;
            c.ValueMember = column.ValueMember;
            c.DisplayMembers = column.DisplayMembers;
            c.Separator = column.Separator;
            c.FilterColumns = column.FilterColumns;
            c.DataSource = column.DataSource;
            c.SelectForm = column.SelectForm;
            // The value is set last, once the value member, display members and data source are in
            // place.
            c.EditValue=GetValue(rowIndex);
        }
        //定义编辑用的控件  
        [System.ComponentModel.Browsable(false)]
        public override Type EditType
        {
            get
            {
                return typeof(DataGridViewLookupEditControl);
            }
        }
        //定义显示值的类型  
        public override Type FormattedValueType
        {
            get
            {
                return typeof(string);
            }
        }
        //定义实际值的类型  
        public override Type ValueType
        {
            get
            {
                // The stored value can be of any type; only the formatted value is a string.
                return typeof(object);
            }
        }

        private DataGridViewLookupEditControl EditingLookupEditControl
        {
            // Null outside edit mode or when a control of another type is editing.
            get { return DataGridView.EditingControl as DataGridViewLookupEditControl; }
        }
        //返回格式化后的值  
        protected override object GetFormattedValue(object value, 
            int rowIndex, ref DataGridViewCellStyle cellStyle, 
            System.ComponentModel.TypeConverter valueTypeConverter, 
            System.ComponentModel.TypeConverter formattedValueTypeConverter, 
            DataGridViewDataErrorContexts context)
        {
            // A throwaway control configured like the editing one is built, and disposed, on every
            // paint, so the shown text is derived the same way as while editing; each call can hit
            // the data source.
            using DataGridViewLookupEditControl c = new DataGridViewLookupEditControl();
            DataGridViewLookupEditColumn column = (DataGridViewLookupEditColumn)OwningColumn;
            c.DropDownWidth = column.DropDownWidth;
            c.DropDownHeight = column.DropDownHeight;
            c.DropdownDisplayFields = column.DropdownDisplayFields;
            c.DropdownDisplayCaptions = column.DropdownDisplayCaptions;
            c.DropdownColumnWidths = column.DropdownColumnWidths;
            c.ValueMember = column.ValueMember;
            c.DisplayMembers = column.DisplayMembers;
            c.Separator = column.Separator;
            c.FilterColumns = column.FilterColumns;
            c.DataSource = column.DataSource;
            c.SelectForm = column.SelectForm;

            return c.GetDisplayText(value);
        }
        //设置实际值  
        public override object ParseFormattedValue(object formattedValue, 
            DataGridViewCellStyle cellStyle, 
            System.ComponentModel.TypeConverter formattedValueTypeConverter, 
            System.ComponentModel.TypeConverter valueTypeConverter)
        {
            // A null formatted value gives a null cell value; any other text is ignored in favor
            // of the editing control's value, so this works only while that control exists, during
            // an edit.
            if (formattedValue == null)
                return null;

            return this.EditingLookupEditControl.EditValue;            
        }
    }
}
