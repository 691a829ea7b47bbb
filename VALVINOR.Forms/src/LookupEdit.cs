/*
 * A text box that edits a value by looking it up in a table. It carries a dropdown button and a
 * borderless popup form with a read-only grid, both bound through one BindingSource. Typing opens
 * the popup and narrows the table's DefaultView with a RowFilter built from the filter columns.
 * Committing a row sets EditValue to that row's ValueMember field, and setting EditValue rewrites
 * Text from the row's DisplayMembers. The isSetText flag keeps those Text writes from counting as
 * typing. The binding source's position is shared by the popup grid, the keyboard handlers and the
 * lookup methods. An optional SelectForm replaces the popup as the button's action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace VALVINOR.Forms
{
    /// <summary>
    /// 查询编辑器
    /// </summary>
    public class LookupEdit : TextBox
    {
        #region 创建子控件

        /// <summary>
        /// Visible only between BeginEdit and EndEdit, that is, while the box has focus and is not
        /// read-only.
        /// </summary>
        private Button btnSelect;
        /// <summary>
        /// Its CurrencyManager position is the row selected in the popup. ClosePopup commits
        /// bindingSource.Current.
        /// </summary>
        private BindingSource bindingSource;
        /// <summary>
        /// This single grid is moved into the popup form when the form is first created.
        /// </summary>
        private DataGridView dataGridView;
        private Form _popupForm;
        private string _displayMembers;
        private string _valueMember;
        /// <summary>
        /// Holds the ValueMember value of the chosen row. Text is derived from it by SetText.
        /// </summary>
        private object _editValue;

        private ISelectForm _selectForm;
        private string _filterStr;

        public LookupEdit()
        {
            bindingSource = new BindingSource();

            btnSelect = new Button();
            btnSelect.Font = new Font("宋体", 6F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            btnSelect.Cursor = Cursors.Default;
            btnSelect.BackColor = SystemColors.Control;
            btnSelect.FlatStyle = FlatStyle.Popup;
            // LookupEdit_Layout places the button again on every layout, so this position only
            // holds until the first layout.
            btnSelect.Location = new Point(this.Location.X + 75, this.Location.Y);
            btnSelect.Name = "btnSelect";
            btnSelect.Size = new Size(25, 21);
            btnSelect.Visible = false;
            btnSelect.TabIndex = 1;
            btnSelect.Text = "∨";
            btnSelect.LostFocus += new EventHandler(btnSelect_LostFocus);
            btnSelect.Click += new EventHandler(btnSelect_Click);
            this.Controls.Add(btnSelect);

            dataGridView = new DataGridView();
            dataGridView.BackgroundColor = SystemColors.ActiveCaptionText;
            dataGridView.BorderStyle = BorderStyle.None;
            dataGridView.ReadOnly = true;
            dataGridView.AllowUserToAddRows = false;
            dataGridView.RowHeadersVisible = false;
            dataGridView.AllowUserToResizeRows = false;
            dataGridView.CellClick += new DataGridViewCellEventHandler(dataGridView_CellClick);
            dataGridView.KeyDown += new KeyEventHandler(dataGridView_KeyDown);
            dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // Binding the grid to the shared BindingSource makes its selected row follow MoveNext,
            // MovePrevious and Position changes made elsewhere.
            dataGridView.DataSource = bindingSource;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Layout += new LayoutEventHandler(LookupEdit_Layout);
        }

        protected Form PopupForm
        {
            get
            {
                // The form, and the move of the grid into it, happen on first access. IsPopupOpen
                // triggers this too.
                if (_popupForm == null)
                {
                    _popupForm = CreatePopupForm();
                }
                return _popupForm;
            }
            set { _popupForm = value; }
        }
        #endregion

        #region 属性
        /// <summary>
        /// 下拉框的宽度
        /// </summary>
        [DefaultValue(-1), Category("N8"), Browsable(true), Description("下拉框的高度")]
        public int DropDownWidth
        {
            get
            {
                // -1 means the popup matches the box's width. A box 150 px wide gives a 150 px
                // popup.
                if (_DropDownWidth == -1) return this.Width;
                else
                    return _DropDownWidth;
            }
            set
            {
                _DropDownWidth = value;
            }
        }

        /// <summary>
        /// 下拉框的高度
        /// </summary>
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
                // When no fields are set, the fallback copies DisplayMembers (empty while it is
                // unset) into the field itself. A later change to a DisplayMembers that was set is
                // then no longer picked up.
                if (string.IsNullOrEmpty(_DropdownDisplayFields))
                    _DropdownDisplayFields = _displayMembers ?? "";
                return _DropdownDisplayFields;
            }
            set
            {
                _DropdownDisplayFields = value;
            }
        }
        private string _DropdownDisplayFields = "";

        /// <summary>
        /// 获取或设置下拉框控件上显示的列标题集合,为空则显示所有,否则则和DropdownDisplayFields一一对应
        /// </summary>
        public string DropdownDisplayCaptions
        {
            get
            {
                // Captions fall back to the field list, so fields "Code,Name" get the captions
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
                // Entries must parse as ints. "60,,90" passes because empty entries are dropped,
                // while "60,x" throws and keeps the old value. UpdateGridView's int.Parse relies
                // on this check.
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
        /// <summary>
        /// 源数据过滤语句
        /// </summary>
        string sourceFilter="";
        /// <summary>
        /// Set only while SetText writes Text, so that OnTextChanged does not take the write for
        /// typing.
        /// </summary>
        bool isSetText = false;


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public object DataSource
        {
            get
            {
                // Reading DataSource has a side effect: it resets the table's view filter to
                // sourceFilter and drops any typed filter.
                var dt = GetDataTableFromDataSource(bindingSource.DataSource);
                if (dt != null)
                    dt.DefaultView.RowFilter = sourceFilter ;
                return bindingSource.DataSource;
            }
            set
            {
                // The same instance returns early, so the columns are not rebuilt.
                if (bindingSource.DataSource == value) return;
                // Mono's BindingSource clears the view's RowFilter when it binds, .NET's keeps it;
                // a shared table keeps a filter typed in another LookupEdit.
                var dt = GetDataTableFromDataSource(value);
                var rowFilter = dt == null ? null : dt.DefaultView.RowFilter;
                bindingSource.DataSource = value;
                if (dt != null && dt.DefaultView.RowFilter != rowFilter) dt.DefaultView.RowFilter = rowFilter;
                // Columns are built from the current dropdown settings, so these should be set
                // before DataSource.
                UpdateGridView();
            }
        }

        /// <summary>
        /// Every assignment refreshes Text and raises EditValueChanged, even when the value is
        /// unchanged.
        /// </summary>
        public virtual object EditValue
        {
            get { return _editValue; }
            set
            {
                _editValue = value;
                // Text is updated before the event, so handlers see the new display text.
                SetText();
                if (EditValueChanged != null) EditValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 绑定管理器
        /// </summary>
        public CurrencyManager DataManager
        {
            get
            {
                return bindingSource.CurrencyManager;
            }
        }

        [Browsable(false)]
        public virtual bool IsPopupOpen
        {
            get { return PopupForm != null && PopupForm.Visible; }
        }

        public event EventHandler EditValueChanged;
        public ISelectForm SelectForm
        {
            get { return _selectForm; }
            set
            {
                // The button's glyph shows whether a click opens the popup or the select dialog.
                _selectForm = value;
                if (value == null)
                    btnSelect.Text = "V";
                else
                    btnSelect.Text = "<<";
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// With AutoGenerateColumns off, only the listed fields appear, so an empty field list
        /// leaves the grid with no columns. For example, fields "Code,Name", captions "Id" and
        /// widths "60" give a column "colCode" with header "Id" and width 60, and a column
        /// "colName" with the default header and width.
        /// </summary>
        public void UpdateGridView()
        {
            var grid = dataGridView;
            grid.Columns.Clear();
            grid.AutoGenerateColumns = false;
            var fields = DropdownDisplayFields.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var captions = DropdownDisplayCaptions.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var widths = DropdownColumnWidths.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < fields.Length; i++)
            {
                var col = new DataGridViewTextBoxColumn();
                col.Name = "col" + fields[i];
                col.DataPropertyName = fields[i];
                if (i < captions.Length)
                    col.HeaderText = captions[i];
                if (i < widths.Length)
                    col.Width = int.Parse(widths[i]);
                grid.Columns.Add(col);
            }
        }
        public string GetDisplayText(object value)
        {
            if (ValueMember == null)
                return string.Empty;

            if (value == null || value is DBNull)
                return string.Empty;

            // The property is looked up with ignoreCase true, and Find returns -1 when no row
            // matches.
            var property = DataManager.GetItemProperties().Find(ValueMember, true);
            var index = (DataManager.List as IBindingList).Find(property, value);
            if (index == -1)
                return string.Empty;

            // Setting Position also moves the popup grid's selection to the found row.
            DataManager.Position = index;
            // Only DataRowView items produce text. Any other kind of list item gives "".
            var row = DataManager.Current as DataRowView;
            if (row != null)
            {
                var text = "";
                // With DisplayMembers "Code,Name" and a row Code=7, Name=Bolt, the loop yields
                // "7|Bolt" under the default separator.
                var members = DisplayMembers.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < members.Length; i++)
                {
                    if (text.Length > 0)
                        text += _separator;
                    text += string.Format("{0}", row[members[i]]);
                }
                return text;
            }

            return "";
        }


        private void SetText()
        {
            isSetText = true;
            Text = GetDisplayText(_editValue);
            isSetText = false;
        }

        /// <summary>
        /// 得到行过滤语句
        /// </summary>
        /// <param name="sText"></param>
        /// <returns></returns>
        private string GetRowFilterString(string sText)
        {
            // The function reads the field _DropdownDisplayFields, not the property, so the
            // fallback to DisplayMembers applies only once the getter has run (UpdateGridView does
            // this). Example: no filter columns, fields "Code,Name" and text "ab" give "Code like
            // '%ab%' or Name like '%ab%'".
            var filter = "";
            if(!string.IsNullOrEmpty(sourceFilter))
                filter += sourceFilter;
            if (string.IsNullOrEmpty(_filterColumns))
            {
                string[] fields = _DropdownDisplayFields.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var f in fields)
                {
                    // When sourceFilter is set, it starts the expression, and the first like-term
                    // is joined to it with " or ".
                    if (filter.Length > 0)
                        filter += " or ";
                    filter += f + " like '%" + GetSqlcheck(sText) + "%'";
                }
            }
            else
            {
                string[] filterFields = _filterColumns.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var f in filterFields)
                {
                    if (filter.Length > 0)
                        filter += " or ";
                    filter += f + " like '%" + GetSqlcheck(sText) + "%'";
                }
            }
            return filter;
        }
        /// <summary>
        /// 安全性检查
        /// </summary>
        /// <param name="sText"></param>
        /// <returns></returns>
        private string GetSqlcheck(string sText)
        {
            //目的是避免注入 
            string unsafeChars = "-|;|,|/|(|)|[|]|}|{|%|@|*|!|'";
            string[] chars = unsafeChars.Split('|');
            for (int i = 0; i < chars.Length; i++)
            {
                sText = sText.Replace(chars[i], "");
            }
            return sText;
        }
        /// <summary>
        /// 从数据源中得到数据表
        /// </summary>
        /// <returns></returns>
        private DataTable GetDataTableFromDataSource()
        {
            return GetDataTableFromDataSource(bindingSource.DataSource);
        }
        /// <summary>
        /// 从数据源中得到数据表
        /// </summary>
        /// <returns></returns>
        private DataTable GetDataTableFromDataSource(object dataSource)
        {
            // Handles a DataTable, a DataView, or a BindingSource one level deep over either of
            // them. Anything else gives null, and the filtering code then does nothing.
            if (dataSource is DataTable)
            {
                return (DataTable)dataSource;
            }
            if (dataSource is DataView)
            {
                return ((DataView)dataSource).Table;
            }
            if (dataSource is BindingSource)
            {
                var inner = ((BindingSource)dataSource).DataSource;
                if (inner is DataTable)
                {
                    return (DataTable)inner;
                }
                return ((DataView)inner).Table;
            }
            return null;
        }

        /// <summary>
        /// Only a changed value is applied. The value is joined to sourceFilter with " and ", and
        /// square brackets are stripped, so "[Name] like '%a%'" becomes "Name like '%a%'". Setting
        /// "" puts back sourceFilter alone. Without a DataTable the value is stored but no filter
        /// is applied.
        /// </summary>
        public string FilterStr
        {
            get { return _filterStr; }
            set
            {
                if (_filterStr != value)
                {
                    _filterStr = value;
                    var dt = GetDataTableFromDataSource(bindingSource.DataSource);
                    if (dt == null)
                        return;
                    var s = sourceFilter;
                    if (!string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(value))
                        s += " and ";
                    s += value;
                    dt.DefaultView.RowFilter = s.Replace("[", "").Replace("]", "");

                }
            }
        }
        #endregion

        #region 私有方法

        /// <summary>
        /// 创建弹出窗体
        /// </summary>
        /// <returns></returns>
        protected Form CreatePopupForm()
        {
            var form = new Form();
            // KeyPreview lets frm_KeyDown see Escape and Enter before the grid does.
            form.KeyPreview = true;
            form.StartPosition = FormStartPosition.Manual;
            form.FormBorderStyle = FormBorderStyle.None;
            form.ShowInTaskbar = false;
            form.ControlBox = false;
            var panel = new Panel();
            panel.Dock = DockStyle.Fill;
            panel.BorderStyle = BorderStyle.FixedSingle;
            panel.Controls.Add(dataGridView);
            dataGridView.Dock = DockStyle.Fill;
            form.KeyDown += new KeyEventHandler(frm_KeyDown);
            form.Controls.Add(panel);
            return form;
        }

        /// <summary>
        /// 显示弹出窗体
        /// </summary>
        public void DoShowPopup()
        {
            // Each call first moves the grid to the row of the current EditValue. The position is
            // -1 when the value is null or not found.
            var form = PopupForm;
            if (form != null)
            {
                // Set the value in the inplace control so the user sees the initial value
                var position = -1;
                if (_editValue != null)
                {
                    var property = DataManager.GetItemProperties().Find(ValueMember, true);
                    position = (DataManager.List as IBindingList).Find(property, _editValue);

                }
                DataManager.Position = position;

                // Determine the desired size of the form, and its location
                Size size = CalcPopupFormSize();
                Rectangle bounds = CalcPopupFormBounds(size);
                form.ClientSize = bounds.Size;
                form.Location = bounds.Location;

                // The handler is added only when the form is hidden. OnTextChanged calls this
                // method on every keystroke, and this check keeps the handler from being added
                // again each time.
                if (this.Parent != null && !form.Visible)
                {
                    this.Parent.VisibleChanged += new EventHandler(OnParent_VisibleChanged);
                }

                Form topLevelControl = this.FindForm();
                if (topLevelControl != null)
                {
                    // Being owned keeps the popup above the form that holds the box.
                    topLevelControl.AddOwnedForm(form);
                }
                form.Visible = true;
                form.Update();
                this.Invalidate();
            }
        }

        /// <summary>
        /// 计算弹出窗体大小
        /// </summary>
        /// <returns></returns>
        public Size CalcPopupFormSize()
        {
            return new Size(DropDownWidth, DropDownHeight);
        }
        /// <summary>
        /// 计算弹出窗体位置大小
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        protected virtual Rectangle CalcPopupFormBounds(Size size)
        {
            // The popup opens below the box and shifts to stay inside the screen's working area.
            // Example: box at (1800,500) with height 21, popup 200x180, working area right 1920
            // and bottom 600. Left becomes 1920-200=1720, because 2000>1920. Top becomes
            // 600-180-21=399, because 521+180=701>600.
            Point loc = PointToScreen(Point.Empty);
            Point rbLoc = new Point(loc.X, loc.Y + Height);
            int left = rbLoc.X;
            int top = rbLoc.Y;
            Screen scr = Screen.FromControl(this);
            if (left + size.Width > scr.WorkingArea.Right && size.Width < scr.WorkingArea.Width)
                left = scr.WorkingArea.Right - size.Width;
            if (top + size.Height > scr.WorkingArea.Bottom && size.Height < scr.WorkingArea.Height)
                top = scr.WorkingArea.Bottom - size.Height - Height;
            return new Rectangle(new Point(left, top), size);
        }

        /// <summary>
        /// Commits the selected row: its ValueMember field becomes EditValue, or null when no row
        /// is current. The typed filter is then cleared and the popup hidden.
        /// </summary>
        public void ClosePopup()
        {
            if (IsPopupOpen)
            {
                if (this.Parent != null)
                {
                    // Removing a new delegate works because delegates for the same method and
                    // target compare equal.
                    this.Parent.VisibleChanged -= new EventHandler(OnParent_VisibleChanged);
                }
                var popupForm = PopupForm;
                var row = bindingSource.Current as DataRowView;
                // The current row is read before FilterStr is cleared, because resetting the
                // RowFilter rebuilds the view that the position points into.
                EditValue = row == null ? null : row[_valueMember];
                FilterStr = "";
                popupForm.Visible = false;
                Form parentForm = this.FindForm();
                if (parentForm != null)
                {
                    // Activating the parent form hands focus back to it. The popup stays owned:
                    // Mono's RemoveOwnedForm moves its window off screen for good.
                    if (popupForm.ContainsFocus)
                        parentForm.Activate();
                    this.Focus();
                    // Puts the caret at the end of the new display text.
                    SelectionStart = Text.Length;
                }

            }
        }

        /// <summary>
        /// Hides the popup and clears the filter, but leaves EditValue unchanged.
        /// </summary>
        public void CancelPopup()
        {
            if (IsPopupOpen)
            {
                if (this.Parent != null)
                {
                    this.Parent.VisibleChanged -= new EventHandler(OnParent_VisibleChanged);
                }
                var popupForm = PopupForm;
                popupForm.Visible = false;
                FilterStr = "";
                Form parentForm = this.FindForm();
                if (parentForm != null)
                {
                    if (popupForm.ContainsFocus)
                        parentForm.Activate();
                    this.Focus();
                }
            }
        }

        /// <summary>
        /// 开始编辑
        /// </summary>
        protected virtual void BeginEdit()
        {
            btnSelect.Visible = true;
        }

        /// <summary>
        /// 结束编辑
        /// </summary>
        protected virtual void EndEdit()
        {
            btnSelect.Visible = false;
        }

        /// <summary>
        /// Unlike GetDisplayText, this reads the matching row straight from the list without moving
        /// Position. It returns null for a null or DBNull key and for a key that matches no row.
        /// </summary>
        public object GetFiledByValue(string filedName, object keyValue)
        {
            int position = -1;
            if (keyValue == null || keyValue is DBNull)
                return null;
            var property = DataManager.GetItemProperties().Find(ValueMember, true);
            position = (DataManager.List as IBindingList).Find(property, keyValue);
            if (position == -1) return null;
            return (DataManager.List[position] as DataRowView)[filedName];
        }
        #endregion 私有方法

        #region 事件程序
        /// <summary>
        /// 父控件改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnParent_VisibleChanged(object sender, EventArgs e)
        {
            // Hides the popup when the box's parent is hidden, so the popup is not left showing on
            // its own.
            this.CancelPopup();
        }

        private void LookupEdit_Layout(object sender, LayoutEventArgs e)
        {
            // The button fills the rightmost 25 px of the box at full height.
            btnSelect.Size = new Size(25, this.Height);
            btnSelect.Location = new Point(this.Width - 25, 0);
        }


        #endregion

        #region 重写控件事件

        /// <summary>
        /// While the popup is open, the arrows move the shared binding position and reactivate the
        /// popup, Enter commits and Escape cancels. Any other key is passed on as text input. F4
        /// toggles the popup whether or not it is open.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (IsPopupOpen)
            {
                e.Handled = true;
                if (e.KeyCode == Keys.Return)
                {
                    ClosePopup();
                    this.Text = GetDisplayText(_editValue);
                }
                else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Up)
                {
                    bindingSource.MovePrevious();
                    PopupForm.Activate();
                }
                else if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Down)
                {
                    bindingSource.MoveNext();
                    PopupForm.Activate();
                }
                else if (e.KeyCode == Keys.Escape)
                    CancelPopup();
                else
                    e.Handled = false;
            }
            if (e.KeyCode == Keys.F4)
            {
                if (IsPopupOpen)
                    this.CancelPopup();
                else
                    this.DoShowPopup();
                // Showing the popup can take activation away from the owner form, so the owner is
                // activated again and focus returns to the box for typing.
                if (this.FindForm() != Form.ActiveForm)
                {
                    this.FindForm().Activate();
                    this.Focus();
                }
            }
            base.OnKeyDown(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Only text typed while the box has focus opens the popup and filters. Text written by
            // SetText is ignored.
            if (this.ContainsFocus && !this.isSetText)
            {
                this.DoShowPopup();
                FilterStr = GetRowFilterString(Text);
                if (this.FindForm() != Form.ActiveForm)
                {
                    this.FindForm().Activate();
                    this.Focus();
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (Enabled && !ReadOnly && ContainsFocus)
            {
                DoShowPopup();
            }

        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (!this.ReadOnly)
            {
                BeginEdit();
            }

        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (!this.ReadOnly)
            {
                // Focus moving into the popup keeps it open. Otherwise the popup is cancelled, and
                // an empty box clears _editValue directly, without SetText and without raising the
                // event.
                if (!this.ContainsFocus && !PopupForm.ContainsFocus)
                {
                    CancelPopup();
                    if (string.IsNullOrEmpty(this.Text))
                    {
                        this._editValue = null;
                    }
                    EndEdit();
                }
            }
        }

        private void btnSelect_LostFocus(object sender, EventArgs e)
        {
            // Focus leaving through the button ends editing the same way as leaving the box.
            OnLostFocus(e);
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            if (SelectForm == null)
                DoShowPopup();
            else
            {
                // Only an OK result takes the dialog's SelectValue. Any other result leaves
                // EditValue as it was.
                if (SelectForm.ShowDialog(this.FindForm()) == DialogResult.OK)
                {
                    EditValue = SelectForm.SelectValue;
                }
            }
        }

        private void dataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicks on headers come with a row or column index of -1 and do not commit.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            this.ClosePopup();
        }

        private void dataGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                ClosePopup();
                // Marked handled so the grid's own Enter handling (moving to the next row) does
                // not change the row just committed.
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Cancel)
            {
                CancelPopup();
                e.Handled = true;
            }
        }

        private void frm_KeyDown(object sender, KeyEventArgs e)
        {
            // Reached through the popup form's KeyPreview, so Escape and Enter act even while the
            // grid has focus.
            if (e.KeyCode == Keys.Escape)
            {
                CancelPopup();
            }
            else if (e.KeyCode == Keys.Return)
            {
                ClosePopup();
            }
        }

        #endregion 事件处理
    }
}
