/*
 * Warns that a field value is already in use. When the watched control loses focus, a background
 * thread marshals a check back to the UI thread. The check asks the business object whether the
 * control's text is already taken in the given field, then shows or hides a red label placed just
 * below the control in the same parent.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace VALVINOR.BAL
{
    public class RepeaterChecker
    {
        private Control _control = null;
        private IBAL _bal = null;
        private string _fieldName = null;
        private object _keyValue = null;
        private LabelControl label;
        public Control Control { get => _control; set => _control = value; }
        public IBAL Bal { get => _bal; set => _bal = value; }
        public string FieldName { get => _fieldName; set => _fieldName = value; }
        public object KeyValue { get => _keyValue; set => _keyValue = value; }

        System.Threading.Thread checkThread;
        /// <summary>
        /// Leave is hooked here. The label is only created here; it is added to the parent when a
        /// repeat is found.
        /// </summary>
        public RepeaterChecker(string caption, Control c, IBAL bal,string fieldName)
        {
            Control = c;
            Bal = bal;
            FieldName = fieldName;
            Control.Leave += new EventHandler(Control_Leave);
            label = new LabelControl();
            label.AutoSize = true;
            label.Location = new System.Drawing.Point(c.Location.X, c.Location.Y + c.Height);
            label.Name = "label";
            label.Text = "此" + caption + "已经被使用";
            label.ForeColor = System.Drawing.Color.Red ;
        }

        private void Control_Leave(object sender, EventArgs e)
        {
            try
            {
                // A check still pending from an earlier Leave is aborted before a new one starts;
                // exceptions from aborting or starting are ignored.
                if (checkThread != null)
                    checkThread.Abort();
                checkThread = new System.Threading.Thread(new System.Threading.ThreadStart(invoke));
                checkThread.Start();
            }
            catch (Exception )
            {
            }
        }
        private void invoke()
        {
            try
            {
                // Control.Invoke runs DoValid on the control's UI thread, where the parent's
                // Controls collection and the control's Text are touched; failures are ignored.
                Control.Invoke(new EventHandler(DoValid));
            }
            catch (Exception)
            {
            }
        }

        private void DoValid(object sender, EventArgs e)
        {
            // Without a key, a new Guid is generated and kept in KeyValue, so later checks pass
            // the same key to IsRepeat.
            if (KeyValue == null || KeyValue == System.DBNull.Value)
                KeyValue = System.Guid.NewGuid();
            if (Bal.IsRepeat(KeyValue, FieldName, Control.Text))
            {
                // The Contains checks keep the label from being added twice or removed when it is
                // absent.
                if (!Control.Parent.Controls.Contains(label))
                    Control.Parent.Controls.Add(label);
            }
            else
            {
                if (Control.Parent.Controls.Contains(label))
                    Control.Parent.Controls.Remove(label);
            }
        }
    }
}
