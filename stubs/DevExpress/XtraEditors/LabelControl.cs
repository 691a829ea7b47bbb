// Stand-in for DevExpress.XtraEditors (DevExpress is not served here): plain WinForms controls with
// only the members this project calls.
using System;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class LabelControl : Label
    {
    }

    /// <summary>A text box with an edit value.</summary>
    public class BaseEdit : TextBox
    {
        private object _editValue;

        public virtual object EditValue
        {
            get { return _editValue; }
            set { _editValue = value; }
        }
    }

    public class TextEdit : BaseEdit
    {
    }

    public enum PopupCloseMode
    {
        Normal,
        Cancel
    }
}
