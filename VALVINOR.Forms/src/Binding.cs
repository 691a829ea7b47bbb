/*
 * Links one property of a WinForms control to one field of the records held by a
 * BindingManagerBase and copies values between them on request. The constructor resolves both ends
 * once: the control property by reflection and the record field through the manager's property
 * descriptors. WriteValue moves a record's field into the control, ReadValue moves the control's
 * value back into a record, and GetValueChanged compares the two sides without copying anything.
 * Each of these takes the record as an argument, so the caller chooses which row is read or
 * written.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using VALVINOR.Common;

namespace VALVINOR.Forms
{
    /// <summary>
    /// 绑定:用控件的属性，绑定存储数据的序列的属性(简单类型，如string, int)
    /// </summary>
    public class Binding
    {
        //控件
        private Control _control;
        //控件属性
        private string _propertyName;
        //数据域
        private string _dataMember;

        public Binding(Control control, string propertyName, BindingManagerBase bindingManager, string dataMember)
        {
            VALVINOR.Common.Check.Require(control != null, "control can  not be null");
            VALVINOR.Common.Check.Require(!string.IsNullOrEmpty(propertyName), "propertyName can not be null");
            VALVINOR.Common.Check.Require(bindingManager != null, "bindingManager can not be null");
            VALVINOR.Common.Check.Require(!string.IsNullOrEmpty(dataMember), "dataMember can not be null");
            Control = control;
            PropertyName = propertyName;
            DataMember = dataMember;
            // BindingMemberInfo keeps only the part after the last dot as BindingField, so
            // "Orders.Amount" looks up the field "Amount".
            BindingMemberInfo bindingMemberInfo = new BindingMemberInfo(dataMember);

            // GetProperty on the control's runtime type finds public properties only, so a
            // non-public or misspelled name leaves propInfo null.
            propInfo = Control.GetType().GetProperty(propertyName);
            Check.Require(propInfo != null, "propertyName: " + propertyName + " is not validdated");
            // The second argument makes the lookup ignore case, so "amount" also finds a field
            // named "Amount".
            fieldInfo = bindingManager.GetItemProperties().Find(bindingMemberInfo.BindingField,true);
            Check.Require(fieldInfo != null, "dateMember: " + dataMember + " is not validdated");
        }

        private PropertyInfo propInfo;
        private PropertyDescriptor fieldInfo;

        public Control Control
        {
            get { return _control; }
            set { _control = value; }
        }

        public string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; }
        }

        public string DataMember
        {
            get { return _dataMember; }
            set { _dataMember = value; }
        }


        public void WriteValue(object record)
        {
            // Record to control: DBNull becomes null, and any other IConvertible value is
            // converted to the control property's type, so decimal 5 bound to Text becomes "5".
            object value = fieldInfo.GetValue(record);
            if (value is System.DBNull)
                value = null;
            else if (value != null && value is IConvertible) //将DataSet等数据库类型转换为普通CLR类型
                value = Convert.ChangeType(value, propInfo.PropertyType);
            if (value != null)
                propInfo.SetValue(Control, value, null);
            else //特殊类型复合控件的处理
            {
                // A null cannot sensibly be assigned to these three properties, so each gets an
                // "empty" state instead: no selected item, zero, or the current time.
                if (Control is ComboBox && PropertyName == "SelectedValue")
                {
                    (Control as ComboBox).SelectedIndex = -1;
                }
                else if (Control is NumericUpDown && PropertyName == "Value")
                {
                    (Control as NumericUpDown).Value = 0;
                }
                else if (Control is DateTimePicker && PropertyName == "Value")
                {
                    ((DateTimePicker)Control).Value = DateTime.Now;
                }
                else
                    propInfo.SetValue(Control, value, null);
            }
                
        }

        public void ReadValue(object record)
        {
            // Control to record, the reverse of WriteValue; the result is converted to the field's
            // type, so "42" in a Text bound to an int field is stored as 42.
            object value = propInfo.GetValue(Control, null);
            // Empty text in a field of another type is an empty value.
            if (value as string == "" && fieldInfo.PropertyType != typeof(string))
                value = null;
            if (value != null && value is IConvertible) //将DataSet等数据库类型转换为普通CLR类型
                value = Convert.ChangeType(value, fieldInfo.PropertyType);
            // A value-type field cannot hold null, so an empty TextBox bound to an int field is
            // stored as DBNull.
            if (value==null && fieldInfo.PropertyType.IsValueType)
                value = System.DBNull.Value;
            fieldInfo.SetValue(record, value);
        }

        public object GetEditValue()
        {
            return propInfo.GetValue(Control, null);
        }

        public object GetRecValue(object record)
        {
            return fieldInfo.GetValue(record);
        }

        /// <summary>
        /// Tells whether the control shows something other than the record value. A database null
        /// counts as unchanged while the control is null or shows empty text; a text that reads as
        /// the record value, such as "5" for 5, is unchanged too.
        /// </summary>
        public bool GetValueChanged(object record)
        {
            object recValue = GetRecValue(record);
            object editValue = GetEditValue();
            if (recValue is System.DBNull)
            {
                return editValue != null ? !string.IsNullOrEmpty(editValue.ToString()) : false;
            }
            else if (recValue != null)
                return !recValue.Equals(editValue) && !(editValue is string && recValue.ToString() == (string)editValue);

            // Reached only when the record value is a plain null; any non-null control value then
            // counts as a change, even empty text.
            return editValue != null;
        }
    }
}
