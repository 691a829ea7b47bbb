using System.Drawing;
using System.Windows.Forms;

namespace VALVINOR.Forms
{
    /// <summary>
    /// 表格中使用的查询编辑控件
    /// </summary>
    public class DataGridViewLookupEditControl : LookupEdit, IDataGridViewEditingControl
    {
        protected int rowIndex;
        protected DataGridView dataGridView;
        protected bool valueChanged = false;

        public DataGridViewLookupEditControl()
        {
        }

        public override object EditValue
        {
            get
            {
                return base.EditValue;
            }
            set
            {
                // Only a value that differs by reference marks the cell dirty.
                if (base.EditValue != value)
                {
                    base.EditValue = value;
                    NotifyDataGridViewOfValueChange();
                }
            }
        }
        /// <summary>
        /// Marks the cell dirty so the grid reads the new value back when the edit is committed.
        /// </summary>
        private void NotifyDataGridViewOfValueChange()
        {
            valueChanged = true;
            dataGridView.NotifyCurrentCellDirty(true);
        }

        #region IDataGridViewEditingControl Members

        public Cursor EditingPanelCursor
        {
            get { return Cursors.IBeam; }
        }

        public DataGridView EditingControlDataGridView
        {
            get { return dataGridView; }
            set { dataGridView = value; }
        }

        public object EditingControlFormattedValue
        {
            // The grid receives the display text, not EditValue, as the formatted value.
            get { return this.Text; }
            set
            {
                // A null value throws here.
                this.Text = value.ToString();
                this.NotifyDataGridViewOfValueChange();
            }
        }

        /// <summary>
        /// 获取编辑控件中的值
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return this.Text;
        }

        /// <summary>
        /// These keys stay with the control instead of moving the grid's current cell, so the arrow
        /// keys, Enter and F4 can drive the popup.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            switch (key & Keys.KeyCode)
            {
                case Keys.Enter:
                case Keys.Left: // Allow caret to move within control
                case Keys.Up: // Allow caret to move within control
                case Keys.Right: // Allow caret to move within control
                case Keys.Down: // Allow caret to move within control
                case Keys.F4:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Mono's grid does not ask EditingControlWantsInputKey and takes Enter and the arrows
        /// itself; claiming them as input keys keeps them with the control, as .NET's grid does.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return EditingControlWantsInputKey(keyData, false) || base.IsInputKey(keyData);
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            // .NET's grid focuses the editing control, Mono's does not; typing opens the popup
            // only while the control has the focus.
            Focus();
        }

        /// <summary>
        /// False keeps the editing control in place when the value changes.
        /// </summary>
        public virtual bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public int EditingControlRowIndex
        {
            get
            {
                return rowIndex;
            }
            set
            {
                rowIndex = value;
            }
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            this.Font = dataGridViewCellStyle.Font;
        }

        public bool EditingControlValueChanged
        {
            get
            {
                return valueChanged;
            }
            set
            {
                valueChanged = value;
            }
        }

        #endregion IDataGridViewEditingControl Members
    }
}
