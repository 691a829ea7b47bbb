// Stand-in for DevExpress.XtraEditors.LookUpEdit (DevExpress is not served here): a text box whose
// typed text filters a popup list of the data source's rows; the text box keeps the keyboard while
// the list is open; Enter or a click accepts the selected row, Escape cancels and shows the value's
// text again, F4 opens and closes the list.
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Accessibility;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Keeps the chosen key in its own field: setting EditValue looks up the data source row for
    /// that key, lets CustomDisplayText handlers replace the shown text, and sets Text with
    /// _settingText raised so that the change is not taken for typing. In the Standard style, typed
    /// text filters the adapter's view and refills the list. Closing takes the ValueMember of the
    /// selected filtered row, or keeps the old value on cancel or when nothing is selected, then
    /// clears the filter and raises CloseUp. The popup is a ListBox sized to DropDownRows items.
    /// </summary>
    public class LookUpEdit : TextEdit
    {
        private readonly RepositoryItemLookUpEdit _properties;
        private readonly PopupLookUpForm _popupForm;
        private object _value;
        private bool _settingText;

        public LookUpEdit()
        {
            _properties = (RepositoryItemLookUpEdit)Activator.CreateInstance(EditorClassInfo.PropertiesType);
            _properties.OwnerEdit = this;
            _popupForm = new PopupLookUpForm(this);
        }

        public RepositoryItemLookUpEdit Properties
        {
            get { return _properties; }
        }

        public virtual string EditorTypeName
        {
            get { return "LookUpEdit"; }
        }

        protected virtual EditorClassInfo EditorClassInfo
        {
            get
            {
                return new EditorClassInfo("LookUpEdit", typeof(LookUpEdit), typeof(RepositoryItemLookUpEdit), typeof(LookUpEditViewInfo),
                    new ButtonEditPainter(), true, EditImageIndexes.LookUpEdit, typeof(PopupEditAccessible));
            }
        }

        public PopupLookUpForm PopupForm
        {
            get { return _popupForm; }
        }

        public override object EditValue
        {
            get { return _value; }
            set
            {
                _value = value;
                CustomDisplayTextEventArgs e = new CustomDisplayTextEventArgs(value, DisplayTextOf(value));
                _properties.RaiseCustomDisplayText(this, e);
                _settingText = true;
                Text = e.DisplayText;
                _settingText = false;
            }
        }

        private string DisplayTextOf(object value)
        {
            DataRowView row = _properties.GetDataSourceRowByKeyValue(value) as DataRowView;
            return row == null ? string.Format("{0}", value) : string.Format("{0}", row[_properties.DisplayMember]);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (!_settingText && _properties.TextEditStyle == TextEditStyles.Standard)
                ProcessText(new KeyPressHelper(Text), true);
        }

        /// <summary>Filters the list by the typed text and opens it.</summary>
        protected virtual void ProcessText(KeyPressHelper helper, bool canImmediatePopup)
        {
            if (_properties.Adapter == null)
                return;
            _properties.Adapter.Filter(helper.Text);
            if (canImmediatePopup)
                ShowPopup();
            _popupForm.Fill(_properties.Adapter.View, _properties.DisplayMember);
        }

        public void ShowPopup()
        {
            if (_popupForm.Visible || _properties.Adapter == null)
                return;
            _popupForm.Fill(_properties.Adapter.View, _properties.DisplayMember);
            _popupForm.Location = PointToScreen(new Point(0, Height));
            _popupForm.ShowRows(Width, _properties.DropDownRows);
            _popupForm.Show(FindForm());
            FindForm().Activate();
            Focus();
        }

        public void ClosePopup(PopupCloseMode closeMode)
        {
            if (_popupForm.Visible)
                OnPopupClosed(closeMode);
        }

        protected virtual void OnPopupClosed(PopupCloseMode closeMode)
        {
            int index = _popupForm.SelectedIndex;
            _popupForm.Hide();
            bool accept = closeMode == PopupCloseMode.Normal && index >= 0;
            EditValue = accept ? _properties.Adapter.View[index][_properties.ValueMember] : _value;
            _properties.Adapter.Filter(null);
            _properties.RaiseCloseUp(this, new CloseUpEventArgs(accept));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.F4)
            {
                if (_popupForm.Visible) ClosePopup(PopupCloseMode.Cancel);
                else ShowPopup();
            }
            else if (e.KeyCode == Keys.Enter)
                ClosePopup(PopupCloseMode.Normal);
            else if (e.KeyCode == Keys.Escape)
                ClosePopup(PopupCloseMode.Cancel);
            else if (e.KeyCode == Keys.Down && _popupForm.SelectedIndex < _popupForm.Count - 1)
                _popupForm.SelectedIndex++;
            else if (e.KeyCode == Keys.Up && _popupForm.SelectedIndex > 0)
                _popupForm.SelectedIndex--;
        }
    }

    /// <summary>The popup list of a LookUpEdit.</summary>
    public class PopupLookUpForm : Form
    {
        private readonly ListBox _list = new ListBox();

        public PopupLookUpForm(LookUpEdit owner)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            _list.Dock = DockStyle.Fill;
            _list.Click += (s, e) => owner.ClosePopup(PopupCloseMode.Normal);
            Controls.Add(_list);
        }

        public int SelectedIndex
        {
            get { return _list.SelectedIndex; }
            set { _list.SelectedIndex = value; }
        }

        public int Count
        {
            get { return _list.Items.Count; }
        }

        internal void ShowRows(int width, int rows)
        {
            ClientSize = new Size(width, _list.ItemHeight * rows + _list.Height - _list.ClientSize.Height);
        }

        internal void Fill(DataView view, string displayMember)
        {
            _list.Items.Clear();
            foreach (DataRowView row in view)
                _list.Items.Add(string.Format("{0}", row[displayMember]));
        }
    }
}
