/*
 * Turns a text box into a searchable drop-down: typing runs a query through PageHelper and shows
 * the matching rows in a borderless popup form holding a DataGridView bound to a BindingSource.
 * The text, formatted into FilterStr, selects the rows; Up and Down move the binding position, and
 * Enter or a cell click commits bindingSource.Current as SelectedRow. SelectedRow and EditValue
 * keep the row, its ValueMember value and the shown text in step, and an EditValue set from
 * outside fetches its row with SelectRowByIDStr. The _settingText flag separates text written by
 * the control from typed text, so only typing reopens the popup and requeries. The popup follows
 * moves of the host form and hides when the control is left or its parent changes visibility.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using VALVINOR.BAL;
using VALVINOR.Data;
using DevExpress.XtraEditors;

namespace VALVINOR.Forms
{
    public class LookupSys : DevExpress.XtraEditors.TextEdit
    {
        /// <summary>
        /// Holds the query result for the grid; its Current row is what ClosePopup commits.
        /// </summary>
        private BindingSource bindingSource;
        /// <summary>
        /// Created once; CreatePopupForm places this same grid in each new popup form.
        /// </summary>
        private DataGridView dataGridView;
        private Form _popupForm;
        private string _selectRowByIDStr;
        private string _displayMembers;
        private string _valueMember;
        private VALVINOR.BAL.IPager _pageHelper;
        private string _filterStr;
        private string _orderBy;
        /// <summary>
        /// -1 means follow the control's Width; UpdateGridView replaces it with the width of the
        /// columns it builds.
        /// </summary>
        private int _DropDownWidth =-1;
        private int _DropDownHeight = 180;
        private string _DropdownDisplayFields = "";
        private string _DropdownDisplayCaptions = "";
        private char _separator = '|';
        private string _filterColumns = "";
        private object _editValue;
        private DataRow _selectedRow;
        /// <summary>
        /// True only while SetDisplayText writes base.Text, so OnTextChanged skips the clear and
        /// the requery.
        /// </summary>
        private bool _settingText;

        public LookupSys()
        {
            this.bindingSource = new BindingSource();
            this.dataGridView = new DataGridView();
            this.dataGridView.BackgroundColor = Color.WhiteSmoke;
            this.dataGridView.BorderStyle = BorderStyle.None;
            this.dataGridView.ReadOnly = true;
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.CellClick += new DataGridViewCellEventHandler(dataGridView_CellClick);
            this.dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            // Binding through the BindingSource lets its position and the grid's current row
            // follow each other, which the arrow keys and ClosePopup rely on.
            this.dataGridView.DataSource = bindingSource;
        }
        protected Form PopupForm
        {
            get
            {
                // Created lazily, and again after the form was disposed, so this getter does not
                // return null and even reading IsPopupOpen may create the form.
                if (_popupForm == null || _popupForm.IsDisposed)
                {
                    _popupForm = CreatePopupForm();
                }

                return _popupForm;
            }
            set { _popupForm = value; }
        }
        /// <summary>
        /// 下拉框的宽度
        /// </summary>
        [DefaultValue(-1)]
        [Category("N8")]
        [Browsable(true)]
        [Description("下拉框的高度")]
        public int DropDownWidth
        {
            get { 
                if(_DropDownWidth ==-1)return Width;
                return _DropDownWidth; 
            }
            set { _DropDownWidth = value; }
        }
        /// <summary>
        /// 下拉框的高度
        /// </summary>
        [DefaultValue(180)]
        [Browsable(true)]
        [Description("下拉框的高度")]
        [Category("N8")]
        public int DropDownHeight
        {
            get { return _DropDownHeight; }
            set { _DropDownHeight = value; }
        }
        /// <summary>
        /// 显示字段 要显示的字段，逗号分割
        /// </summary>
        public string DropdownDisplayFields
        {
            get {
                // The fallback is written into the field, so once a non-empty DisplayMembers has
                // been copied, later changes to DisplayMembers no longer reach the drop-down
                // columns.
                if (string.IsNullOrEmpty(_DropdownDisplayFields)) _DropdownDisplayFields = _displayMembers;
                return _DropdownDisplayFields; 
            }
            set { _DropdownDisplayFields = value; }
        }
        /// <summary>
        /// 显示标题
        /// </summary>
        public string DropdownDisplayCaptions
        {
            get {
                // Same cached fallback: with no captions, the field names serve as headers, e.g.
                // Code,Name for both.
                if (string.IsNullOrEmpty(_DropdownDisplayCaptions)) _DropdownDisplayCaptions = DropdownDisplayFields;
                return _DropdownDisplayCaptions;
            }
            set { _DropdownDisplayCaptions = value; }
        }
        [Browsable(false)]
        public virtual bool IsPopupOpen
        {
            get { return PopupForm != null && PopupForm.Visible; }
        }
     
        protected Form CreatePopupForm()
        {
            Form frmPopup = new Form();
            frmPopup.KeyPreview = true;
            frmPopup.StartPosition = FormStartPosition.Manual;
            frmPopup.FormBorderStyle = FormBorderStyle.None;
            frmPopup.ShowInTaskbar = false;
            frmPopup.ControlBox = false;
            Panel panel = new Panel();
            panel.Dock=DockStyle.Fill;
            panel.BorderStyle = BorderStyle.FixedSingle;
            panel.Controls.Add(dataGridView);
            this.dataGridView.Dock = DockStyle.Fill;
            frmPopup.Controls.Add(panel);
            return frmPopup;
        }
        /// <summary>
        /// 显示下拉框
        /// </summary>
        public void DoShowPopup()
        {
            Form popupForm = this.PopupForm;
            if (popupForm != null)
            {
                Size size = this.CalcPopupFormSize();
                Rectangle formBounds = this.CalcPopupFormBounds(size);
                popupForm.Size = formBounds.Size;
                popupForm.Location = formBounds.Location;
                // The handler is added only while the popup is hidden, so repeated calls on an
                // open popup do not attach it twice; ClosePopup and CancelPopup remove it.
                if (this.Parent != null && !popupForm.Visible) this.Parent.VisibleChanged += new EventHandler(this.OnParent_VisibleChanged);
                Form ownerForm = base.FindForm();
               
                if (ownerForm != null)
                {
                    if (!popupForm.Visible)
                    {
                        // Shown with the host form as owner so it stays above it; the host is
                        // reactivated and the box focused so keystrokes keep going to the text box.
                        popupForm.Show(ownerForm); //父类
                        // Keeps the popup under the text box while the host form is dragged,
                        // through ReSizeForm.
                        ownerForm.Move += new EventHandler(frm_Move);
                        ownerForm.Activate();
                        this.Focus();
                    }
                }
            }
        }

        private void frm_Move(object sender, EventArgs e)
        {
            this.ReSizeForm();
        }
        /// <summary>
        /// 窗体紧跟父窗体变动
        /// </summary>
        private void ReSizeForm(){
            Form popupForm = this.PopupForm;
            if (popupForm != null)
            {
                Size size = this.CalcPopupFormSize();
                Rectangle formBounds = this.CalcPopupFormBounds(size);
                popupForm.Size = formBounds.Size;
                popupForm.Location = formBounds.Location;
            }
        }
        public Size CalcPopupFormSize()
        {
            return new Size(this.DropDownWidth, this.DropDownHeight);
        }
        protected virtual Rectangle CalcPopupFormBounds(Size size)
        {
            Point location = base.PointToScreen(Point.Empty);
            int x = location.X;
            int y = location.Y + base.Height;
            Screen screen = Screen.FromControl(this);
            // Example: a working-area right edge of 1920, x of 1800 and width of 300 overflow, so
            // x becomes 1620; a popup wider than the working area keeps its x.
            if ((x + size.Width > screen.WorkingArea.Right) && (size.Width < screen.WorkingArea.Width))
            {
                x = screen.WorkingArea.Right - size.Width;
            }
            // Example: control top 900, height 20, popup 180 and working-area bottom 1040 give 920
            // + 180 > 1040, so the popup opens above at 720.
            if ((y + size.Height > screen.WorkingArea.Bottom) && (size.Height < screen.WorkingArea.Height))
            {
                y = location.Y - size.Height;
            }
            return new Rectangle(new Point(x, y), size);
        }
        //关闭下拉框
        public void ClosePopup()
        {
            if (this.IsPopupOpen)
            {
                if (this.Parent != null) this.Parent.VisibleChanged -= new EventHandler(this.OnParent_VisibleChanged);
                Form popupForm = this.PopupForm;
                // The row highlighted in the grid becomes the selection; with no current row,
                // SelectedRow is set to null, which clears the text and value.
                DataRowView current = this.bindingSource.Current as DataRowView;
                this.SelectedRow = current == null ? null : current.Row;
                popupForm.Hide();
                // FindForm must still return the host form here, the same one DoShowPopup
                // subscribed to.
                this.FindForm().Move -= new EventHandler(frm_Move);
                base.SelectionStart = base.Text.Length;
                
            }
        }
        //隐藏下拉框
        public void CancelPopup()
        {
            if (this.IsPopupOpen)
            {
                if (this.Parent != null) this.Parent.VisibleChanged -= new EventHandler(this.OnParent_VisibleChanged);
                Form popupForm = this.PopupForm;
                // Hides without touching SelectedRow or EditValue, so the typed text and any
                // cleared value stay as they are.
                popupForm.Hide();
                this.FindForm().Move -= new EventHandler(frm_Move);
                
                
            }
        }
        //更新数据源的列
        public void UpdateGridView()
        {
            DataGridView dataGridView = this.dataGridView;
            dataGridView.Columns.Clear();
            dataGridView.AutoGenerateColumns = false;
            string[] columns = this.DropdownDisplayFields.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] captions = this.DropdownDisplayCaptions.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // A field without a matching caption keeps the column's default header; column names
            // are col followed by the field name.
            for (int i = 0; i < columns.Length; i++)
            {
                DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
                column.Name = "col" + columns[i];
                column.DataPropertyName = columns[i];
                if (i < captions.Length) column.HeaderText = captions[i];
                dataGridView.Columns.Add(column);
            }
            dataGridView.AutoResizeColumns();
            // The width is 30 plus the auto-sized column widths, e.g. columns of 80, 120 and 60
            // give 290, which becomes DropDownWidth and so the popup's width.
            int width = 30;
            for (int i = 0; i < columns.Length; i++)
            {
                width += dataGridView.Columns[i].Width;
            }
            this.DropDownWidth = width;
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public VALVINOR.BAL.IPager PageHelper
        {
            get { return this._pageHelper; }
            set { this._pageHelper = value; }
        }
        /// <summary>
        /// Format string with {0} for the typed text, whose quotes UpdateSource doubles; e.g. Name
        /// like '%{0}%' with the text O'K gives Name like '%O''K%'.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public String FilterStr
        {
            get { return _filterStr; }
            set { _filterStr = value; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string OrderBy
        {
            get { return _orderBy; }
            set { _orderBy = value; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SelectRowByIDStr
        {
            get
            {
                // Built from ValueMember on first read and cached; e.g. ValueMember ID and value 7
                // give [ID]='7', and a later ValueMember change does not alter the cached string.
                if (string.IsNullOrEmpty(this._selectRowByIDStr)) this._selectRowByIDStr = "[" + this.ValueMember + "]='{0}'";
                return _selectRowByIDStr;
            }
            set { _selectRowByIDStr = value; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DisplayMembers
        {
            get { return _displayMembers; }
            set { _displayMembers = value; }
        }
        /// <summary>
        /// Joins the DisplayMembers values in the text box, e.g. Code A1 and Name Bolt show as
        /// A1|Bolt with the default separator.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public char Separator
        {
            get { return _separator; }
            set { _separator = value; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ValueMember
        {
            get { return _valueMember; }
            set { _valueMember = value; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FilterColumns
        {
            get { return _filterColumns; }
            set { _filterColumns = value; }
        }
      
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object EditValue
        {
            get { return this._editValue; }
            set
            {
                // != on object compares references, so an equal number boxed anew or a different
                // string instance with the same text still reruns the query.
                if (this._editValue != value)
                {
                    if (value == null)
                    {
                        // A null value clears the row and the shown text.
                        this.SelectedRow = null;
                    }else
                    { 
                        //刷新显示值
                        string filter = string.Format(SelectRowByIDStr, value.ToString().Replace("'", "''"));
                        // Only the first returned row is kept and is written to _selectedRow
                        // directly, so SelectRowChanged is not raised here; with no match the text
                        // is cleared while EditValue still takes the new value.
                        DataTable table = this.PageHelper.GetDataTable(filter, OrderBy, 1, 1);
                        _selectedRow = table.Rows.Count > 0 ? table.Rows[0] : null;
                        this.SetDisplayText();
                    }
                }
                this._editValue = value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DataRow SelectedRow
        {
            get { return this._selectedRow; }
            set
            {
                    this._selectedRow = value;
                    if (value == null)
                    {
                        this.SetDisplayText();
                        this._editValue = null;
                    }
                    else
                    {
                        this.SetDisplayText();
                        // Indexing by ValueMember keeps EditValue in step with the row; the event
                        // below is raised on every assignment, even of the same row.
                        this._editValue = this._selectedRow[this.ValueMember];
                    }
                if (this.SelectRowChanged != null) this.SelectRowChanged(this, EventArgs.Empty);
            }
        }

        private void SetDisplayText()
        {
            string text = "";
            if (this._selectedRow != null)
            {
                // Values are joined in DisplayMembers order with empty entries skipped; DBNull
                // formats to an empty string.
                string[] members = this.DisplayMembers.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < members.Length; i++)
                {
                    if (text.Length > 0) text = text + this.Separator;
                    text = text + string.Format("{0}", this._selectedRow[members[i]]);
                }
            }
            // The text shown for a row opens no popup and runs no query; the caret goes to its end,
            // so a key typed next is added to the text instead of replacing it.
            _settingText = true;
            base.Text = text;
            _settingText = false;
            base.SelectionStart = base.Text.Length;
        }
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Acts only when GlobalClass.RunTimeMode is true and the change did not come from
            // SetDisplayText.
            if (GlobalClass.RunTimeMode && !_settingText){
                // Typed text no longer shows the chosen row, so the row and value are dropped.
                this._selectedRow = null;
                this._editValue = null;
                if (!IsPopupOpen) DoShowPopup();
                this.UpdateSource();
            }
        }
        void UpdateSource()
        {
            // A null Text counts as empty; a null FilterStr makes string.Format throw, so
            // FilterStr and PageHelper must be set before the control is entered.
            string filter = string.Format(this.FilterStr, (this.Text ?? string.Empty).Replace("'", "''"));
            int records = 20;
            // Rebinding replaces the grid's rows; UpdateGridView then rebuilds the columns and
            // width, and ReSizeForm applies that width to the popup.
            this.bindingSource.DataSource = this.PageHelper.GetDataTable(filter, this.OrderBy, records, 1);
            this.UpdateGridView();
            this.ReSizeForm();
        }
        private void dataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks carry index -1 and are ignored; a cell click has already made its row
            // current, so ClosePopup commits that row.
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                ClosePopup();
            }
        }
        private void OnParent_VisibleChanged(object sender, EventArgs e)
        {
            // Any change in the parent's visibility, shown or hidden, cancels the popup.
            this.CancelPopup();
        }
        protected override void OnEnter(EventArgs e)
        {
            // Entering opens the popup and loads rows for the current text whatever
            // GlobalClass.RunTimeMode is, before the Enter event is raised.
            DoShowPopup();
            UpdateSource();
            base.OnEnter(e);
        }
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Leaving cancels rather than commits, so the highlighted row is not taken.
            CancelPopup();
        }
        //强制下拉框的时候选择项目
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys reach this control because DoShowPopup returns focus to it; base raises KeyDown
            // first, and the moves below happen whether or not a handler set Handled.
            base.OnKeyDown(e);
            if (IsPopupOpen)
            {
                // MovePrevious at the first row and MoveNext at the last leave the position
                // unchanged.
                if (e.KeyCode == Keys.Up)
                {
                    bindingSource.MovePrevious();
                }
                else if (e.KeyCode == Keys.Down)
                {
                    bindingSource.MoveNext();
                }
                else if (e.KeyCode == Keys.Return)
                {
                    ClosePopup();
                }
            }
        }
        /// <summary>
        /// Raised only from the SelectedRow setter, which ClosePopup and a null EditValue go
        /// through; loading a non-null EditValue and typing bypass it.
        /// </summary>
        public event EventHandler SelectRowChanged;
    }
}
