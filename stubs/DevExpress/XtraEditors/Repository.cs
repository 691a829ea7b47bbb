// Stand-in for DevExpress.XtraEditors.Repository, .Controls, .ListControls, .Registrator, .Drawing,
// .ViewInfo and DevExpress.Accessibility (DevExpress is not served here): the settings of a
// LookUpEdit and the few types its callers name.
using System;
using System.Data;

namespace DevExpress.XtraEditors.Controls
{
    public enum TextEditStyles
    {
        Standard
    }

    public class KeyPressHelper
    {
        public KeyPressHelper(string text) { Text = text; }
        public string Text { get; private set; }
    }

    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

    public class CustomDisplayTextEventArgs : EventArgs
    {
        public CustomDisplayTextEventArgs(object value, string displayText) { Value = value; DisplayText = displayText; }
        public object Value { get; private set; }
        public string DisplayText { get; set; }
    }

    public delegate void CloseUpEventHandler(object sender, CloseUpEventArgs e);

    public class CloseUpEventArgs : EventArgs
    {
        public CloseUpEventArgs(bool acceptValue) { AcceptValue = acceptValue; }
        public bool AcceptValue { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.ListControls;

    public class RepositoryItemLookUpEdit
    {
        private object _dataSource;
        private LookUpListDataAdapter _adapter;

        public RepositoryItemLookUpEdit()
        {
            DropDownRows = 7;
        }

        public TextEditStyles TextEditStyle { get; set; }
        public event CustomDisplayTextEventHandler CustomDisplayText;
        public event CloseUpEventHandler CloseUp;
        public LookUpEdit OwnerEdit { get; internal set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public int DropDownRows { get; set; }

        public RepositoryItemLookUpEdit Properties
        {
            get { return this; }
        }

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                OnDataSourceChanged(this, EventArgs.Empty);
            }
        }

        internal LookUpListDataAdapter Adapter
        {
            get { return _adapter; }
        }

        /// <summary>The row of the data source whose value member is the value, or null.</summary>
        public object GetDataSourceRowByKeyValue(object keyValue)
        {
            if (_adapter == null || keyValue == null)
                return null;
            foreach (DataRowView row in _adapter.Table.DefaultView)
            {
                if (Equals(row[ValueMember], keyValue))
                    return row;
            }
            return null;
        }

        protected virtual LookUpListDataAdapter CreateDataAdapter()
        {
            return new LookUpListDataAdapter(this);
        }

        protected virtual void OnDataSourceChanged(object sender, EventArgs e)
        {
            _adapter = _dataSource == null ? null : CreateDataAdapter();
        }

        internal void RaiseCustomDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            if (CustomDisplayText != null) CustomDisplayText(sender, e);
        }

        internal void RaiseCloseUp(object sender, CloseUpEventArgs e)
        {
            if (CloseUp != null) CloseUp(sender, e);
        }
    }
}

namespace DevExpress.XtraEditors.ListControls
{
    using DevExpress.Data.Filtering;
    using DevExpress.XtraEditors.Repository;

    /// <summary>The rows of a lookup's data source, filtered by the typed text.</summary>
    public class LookUpListDataAdapter
    {
        private readonly RepositoryItemLookUpEdit _item;
        private string _filterPrefix;

        public LookUpListDataAdapter(RepositoryItemLookUpEdit item)
        {
            _item = item;
            DataView source = item.DataSource as DataView;
            // Only a DataTable or a DataView works as a data source here, since any other object
            // makes this cast throw; DevExpress's lookup also accepts lists and other bindable
            // sources.
            Table = source != null ? source.Table : (DataTable)item.DataSource;
            View = new DataView(Table);
        }

        public RepositoryItemLookUpEdit Item
        {
            get { return _item; }
        }

        internal DataTable Table { get; private set; }
        internal DataView View { get; private set; }

        public virtual string FilterField
        {
            get { return _item.DisplayMember; }
        }

        public string FilterPrefix
        {
            get { return _filterPrefix; }
        }

        public int ItemCount
        {
            get { return View.Count; }
        }

        protected virtual string CreateFilterExpression()
        {
            if (string.IsNullOrEmpty(_filterPrefix)) return string.Empty;
            return new BinaryOperator(FilterField, _filterPrefix + "%", BinaryOperatorType.Like).ToString();
        }

        internal void Filter(string prefix)
        {
            _filterPrefix = prefix;
            View.RowFilter = CreateFilterExpression();
        }
    }
}

namespace DevExpress.XtraEditors.Registrator
{
    using DevExpress.XtraEditors.Drawing;

    public enum EditImageIndexes
    {
        LookUpEdit
    }

    public class EditorClassInfo
    {
        public EditorClassInfo(string name, Type editorType, Type propertiesType, Type viewInfoType, ButtonEditPainter painter,
            bool designTimeVisible, EditImageIndexes imageIndex, Type accessibleType)
        {
            // This stub keeps only the properties type and drops the name, editor type and other
            // arguments, which DevExpress's EditorClassInfo keeps and exposes.
            PropertiesType = propertiesType;
        }

        public Type PropertiesType { get; private set; }
    }
}

namespace DevExpress.XtraEditors.Drawing
{
    public class ButtonEditPainter
    {
    }
}

namespace DevExpress.XtraEditors.ViewInfo
{
    public class LookUpEditViewInfo
    {
    }
}

namespace DevExpress.Accessibility
{
    public class PopupEditAccessible
    {
    }
}

namespace DevExpress.Data
{
    /// <summary>Named by a using directive only.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Utils.Drawing
{
    /// <summary>Named by a using directive only.</summary>
    internal static class NamespaceMarker
    {
    }
}
