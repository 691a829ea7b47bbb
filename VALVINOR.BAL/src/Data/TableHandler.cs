/*
 * Turns rows of one database table into SQL through a DBHelper and identifies each row by a single
 * key column. GetDataTable and NewItem load rows as a DataTable. InsertRow, ModifyRow and
 * DeleteRow take a row of such a table and write it back as an insert, update or delete. Every
 * value travels as a parameter made by AddParameter, while table and column names are bracketed
 * into the text. Each write goes through Execute, which switches the helper to text commands for
 * that call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace VALVINOR.Data
{
    /// <summary>
    /// 单表读写: 按主键新增、修改、删除行
    /// </summary>
    public class TableHandler
    {
        private readonly string _tableName;
        private readonly string _keyFiledName;
        /// <summary>
        /// When true, InsertRow leaves the key column out so the database fills it; ModifyRow and
        /// DeleteRow do not read it.
        /// </summary>
        private bool _isAuto;
        private DBHelper _helper;

        public TableHandler(string tableName, string keyFiledName, DBHelper helper)
            : this(tableName, keyFiledName, helper, false)
        {
        }

        public TableHandler(string tableName, string keyFiledName, DBHelper helper, bool isAuto)
        {
            _tableName = tableName;
            _keyFiledName = keyFiledName;
            _helper = helper;
            _isAuto = isAuto;
        }

        public string TableName
        {
            get { return _tableName; }
        }

        public string KeyFiledName
        {
            get { return _keyFiledName; }
        }

        /// <summary>
        /// true: 主键由数据库生成, 新增时不写主键
        /// </summary>
        public bool IsAuto
        {
            get { return _isAuto; }
            set { _isAuto = value; }
        }

        public DBHelper DBHelper
        {
            get { return _helper; }
            set { _helper = value; }
        }

        /// <summary>
        /// 按表结构创建新行
        /// </summary>
        public DataRow NewItem()
        {
            return NewItem(null);
        }

        public DataRow NewItem(DbTransaction tran)
        {
            // The filter 1=0 matches no row, so only the column layout comes back. The new row is
            // added to that table at once, which gives InsertRow the columns it walks.
            DataTable table = GetDataTable("1=0", string.Empty, tran);
            DataRow row = table.NewRow();
            table.Rows.Add(row);
            return row;
        }

        public void InsertRow(DataRow row)
        {
            InsertRow(row, null);
        }

        public void InsertRow(DataRow row, DbTransaction tran)
        {
            List<DbParameter> paras = new List<DbParameter>();
            string fields = "", values = "";
            foreach (DataColumn col in row.Table.Columns)
            {
                // Computed columns are skipped, and so is the key (compared case-insensitively)
                // when IsAuto is set. For columns ID, Code and Name with IsAuto set, the SQL is
                // insert into [T] ([Code],[Name]) values (@p0,@p1).
                if (col.Expression != "" || (_isAuto && col.ColumnName.Equals(_keyFiledName, StringComparison.OrdinalIgnoreCase)))
                    continue;
                string name = AddParameter(paras, row[col]);
                fields += (fields.Length > 0 ? "," : "") + "[" + col.ColumnName + "]";
                values += (values.Length > 0 ? "," : "") + name;
            }
            Execute("insert into [" + _tableName + "] (" + fields + ") values (" + values + ")", paras, tran);
        }

        public void ModifyRow(DataRow row, DbTransaction tran)
        {
            List<DbParameter> paras = new List<DbParameter>();
            string sets = "";
            foreach (DataColumn col in row.Table.Columns)
            {
                // The key column is never set. Its value is added last for the where clause, so
                // columns ID, Code and Name give update [T] set [Code]=@p0,[Name]=@p1 where
                // [ID]=@p2.
                if (col.Expression != "" || col.ColumnName.Equals(_keyFiledName, StringComparison.OrdinalIgnoreCase))
                    continue;
                sets += (sets.Length > 0 ? "," : "") + "[" + col.ColumnName + "]=" + AddParameter(paras, row[col]);
            }
            string key = AddParameter(paras, row[_keyFiledName]);
            Execute("update [" + _tableName + "] set " + sets + " where [" + _keyFiledName + "]=" + key, paras, tran);
        }

        public void DeleteRow(DataRow row, DbTransaction tran)
        {
            List<DbParameter> paras = new List<DbParameter>();
            // The row's current key value is read here, so a row already marked Deleted throws; it
            // must be passed before it is deleted from its table.
            string key = AddParameter(paras, row[_keyFiledName]);
            Execute("delete from [" + _tableName + "] where [" + _keyFiledName + "]=" + key, paras, tran);
        }

        public DataTable GetDataTable(string where)
        {
            return GetDataTable(where, string.Empty);
        }

        public DataTable GetDataTable(string where, string orderBy)
        {
            return GetDataTable(where, orderBy, null);
        }

        public DataTable GetDataTable(string where, string orderBy, DbTransaction tran)
        {
            // where and orderBy are pasted in as raw SQL, not as parameters; null or empty leaves
            // that clause out.
            string sql = "select * from [" + _tableName + "]";
            if (!string.IsNullOrEmpty(where))
                sql += " where " + where;
            if (!string.IsNullOrEmpty(orderBy))
                sql += " order by " + orderBy;
            DataTable table = _helper.ExecuteDataSet(sql, tran).Tables[0];
            table.TableName = _tableName;
            return table;
        }

        /// <summary>
        /// 某列是否存在该值
        /// </summary>
        public bool Exists(string columnName, object value)
        {
            List<DbParameter> paras = new List<DbParameter>();
            string sql = "select 1 from [" + _tableName + "] where [" + columnName + "]=" + AddParameter(paras, value);
            return _helper.ExecuteDataSet(sql, paras.ToArray()).Tables[0].Rows.Count > 0;
        }

        private string AddParameter(List<DbParameter> paras, object value)
        {
            // Names follow the list's count, so within one statement they run p0, p1 and so on in
            // the order they are added. The returned placeholder has BuildParameterName's form,
            // e.g. @p0.
            string name = "p" + paras.Count;
            paras.Add(_helper.StatementFactory.AdjastParameter(name, value == null ? typeof(object) : value.GetType(), value));
            return _helper.StatementFactory.BuildParameterName(name);
        }

        private void Execute(string sql, List<DbParameter> paras, DbTransaction tran)
        {
            // The shared helper's CommandType is forced to Text for this call and restored in
            // finally, even after an exception, so other callers keep their own setting.
            CommandType type = _helper.CommandType;
            _helper.CommandType = CommandType.Text;
            try
            {
                _helper.ExecuteNonQuery(sql, paras.ToArray(), tran);
            }
            finally
            {
                _helper.CommandType = type;
            }
        }
    }
}
