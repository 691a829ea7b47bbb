/*
 * Abstract business-logic base for one table or view that hands all SQL to a TableHandler supplied
 * by the subclass through CreateTableHandler, created on first use of Handler. Write methods take
 * a DataRow or a DataRowView. Each one-argument form opens Handler.DBHelper's connection, starts a
 * transaction and calls the transaction overload, then commits or rolls back. The transaction
 * overloads do the table work and, when LogWriter is set, write a log entry through the same
 * helper and transaction. SaveAll compares a new table with the stored rows by key and inserts,
 * modifies and deletes inside one transaction.
 */
using System;
using System.Data.Common;
using System.Data;
using VALVINOR.Data;
using VALVINOR.BAL.Log;
using VALVINOR.Common;

namespace VALVINOR.BAL
{
    /// <summary>
    /// 单表（视图） BAL 基类
    /// </summary>
    public abstract class HandlerOneBAL : IBAL
    {
        #region 构造函数和变量
        /// <summary>
        /// Stays null until Handler is first read or assigned.
        /// </summary>
        private TableHandler _Handler;
        /// <summary>
        /// 初始化
        /// </summary>
        protected abstract TableHandler CreateTableHandler();
        
        /// <summary>
        /// 获取或设置 表格处理器
        /// </summary>
        /// <value>The handler.</value>
        public TableHandler Handler
        {
            get
            {
                if (_Handler == null)
                {
                    // CreateTableHandler runs only once per instance, unless the setter later
                    // replaces the handler.
                    _Handler = CreateTableHandler();
                }
                return _Handler;
            }
            set { _Handler = value; }
        }
        /// <summary>
        /// 获取与实体对应的数据行
        /// 此方法兼容DataRowView传入的情况
        /// </summary>
        /// <param name="rec">The rec.</param>
        /// <returns></returns>
        protected DataRow GetDataRow(object rec)
        {
            // A DataRowView is unwrapped to its Row; any other object gives null, and the write
            // methods then return without doing anything.
            if (rec is DataRow)
                return rec as DataRow;
            else if (rec is DataRowView)
            {
                return (rec as DataRowView).Row;
            }
            return null;
        }

        #endregion
        #region 对数据进行决定其写操作

        /// <summary>
        /// 测试是否能够删除记录
        /// </summary>
        /// <param name="rec">要删除的记录</param>
        /// <param name="message">如果不能删除绐出原因</param>
        public virtual bool CanDelete(object rec, out string message)
        {
            // The default allows every delete with an empty message; subclasses override it to
            // refuse.
            message = "";
            return true;
        }
        /// <summary>
        /// 从数据库删除行
        /// </summary>
        /// <param name="row">要删除的行</param>
        public virtual void Delete(object rec)
        {
            // The connection and transaction come from Handler.DBHelper, so the delete and its log
            // entry share them.
            Handler.DBHelper.OpenConnection();
            DbTransaction tran = Handler.DBHelper.BeginTransaction();
            try
            {
                Delete(rec, tran);
                tran.Commit();
            }
            catch (Exception err)
            {
                // The transaction is rolled back before the exception is rethrown.
                tran.Rollback();
                throw err;
            }
        }
        /// <summary>
        /// 从数据库删除行
        /// </summary>
        /// <param name="row">要删除的行</param>
        public virtual void Delete(object rec, DbTransaction tran)
        {
            DataRow row = GetDataRow(rec);
            if (row == null)
                return;
            // The log entry is written in the same transaction after the delete, so when called
            // through the one-argument form a failing log write rolls the delete back too.
            Handler.DeleteRow(row, tran);
            if (LogWriter != null)
                LogWriter.WriteDeleteLog(row, Handler.DBHelper, tran);
        }
        /// <summary>
        /// 创建一个行
        /// </summary>
        public virtual void Create(object rec)
        {

        }
        /// <summary>
        /// 向数据库添加一行
        /// </summary>
        /// <param name="row"></param>
        public virtual void Insert(object rec)
        {
            // Opens the handler's connection and wraps the insert and its log entry in one
            // transaction.
            Handler.DBHelper.OpenConnection();
            DbTransaction tran = Handler.DBHelper.BeginTransaction();
            try
            {
                Insert(rec, tran);
                tran.Commit();
            }
            catch (Exception err)
            {
                // Rolls back so neither the row nor its log entry is kept.
                tran.Rollback();
                throw err;
            }
        }
        /// <summary>
        /// 向数据库添加一行
        /// </summary>
        /// <param name="row"></param>
        public virtual void Insert(object rec, DbTransaction tran)
        {
            DataRow row = GetDataRow(rec);
            if (row == null)
                return;
            // Inserts first and then logs the inserted row in the same transaction.
            Handler.InsertRow(row, tran);
            if (LogWriter != null)
                LogWriter.WriteInsertLog(row, Handler.DBHelper, tran);
        }
        /// <summary>
        /// 修改一行
        /// </summary>
        /// <param name="rec">记录</param>
        public virtual void Modify(object rec)
        {
            // Opens the handler's connection and runs the update and its log entry in one
            // transaction.
            Handler.DBHelper.OpenConnection();
            DbTransaction tran = Handler.DBHelper.BeginTransaction();
            try
            {
                Modify(rec, tran);
                tran.Commit();
            }
            catch (Exception err)
            {
                tran.Rollback();
                throw err;
            }
        }
        /// <summary>
        /// 修改一行
        /// </summary>
        /// <param name="rec">记录</param>
        public virtual void Modify(object rec, DbTransaction tran)
        {
            DataRow row = GetDataRow(rec);
            if (row == null)
                return;
            DataRow oldRow = null;
            if (LogWriter != null)
                oldRow = this.GetRowByID(row[Handler.KeyFiledName], tran);
            Handler.ModifyRow(row, tran);
            if (LogWriter != null)
                LogWriter.WriteModifyLog(oldRow, row, Handler.DBHelper, tran);
        }
        #endregion

        #region 访问接口
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public virtual object GetDataTable()
        {
            // Empty where and order strings are passed down to Handler.GetDataTable.
            return GetDataTable(string.Empty);
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public virtual object GetDataTable(string where)
        {
            return GetDataTable(where, string.Empty);
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public virtual object GetDataTable(string where, string orderByStr)
        {
            // Returned as object although the handler supplies the table; callers cast it to
            // DataTable.
            return Handler.GetDataTable(where,orderByStr);
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public virtual object GetDataTable(DbTransaction tran)
        {
            return GetDataTable(string.Empty,tran);
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public virtual object GetDataTable(string where,DbTransaction tran)
        {
            return GetDataTable(where,string.Empty,tran);
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public virtual object GetDataTable(string where, string orderByStr, DbTransaction tran)
        {
            // Runs the query inside the caller's transaction.
            return Handler.GetDataTable(where, orderByStr, tran);
        }
        /// <summary>
        /// 判断是否有重复
        /// </summary>
        /// <param name="keyValue">不等于此值</param>
        /// <param name="columnName">检查此列</param>
        /// <param name="value">检查行</param>
        /// <returns></returns>
        public virtual bool IsRepeat(object keyValue, string columnName, object value)
        {
            return IsRepeat(keyValue, columnName, value, string.Empty);
        }
        /// <summary>
        /// 判断是否有重复
        /// </summary>
        /// <param name="keyValue">不等于此值</param>
        /// <param name="columnName">检查此列</param>
        /// <param name="value">检查行</param>
        /// <returns></returns>
        public virtual bool IsRepeat(object keyValue, string columnName, object value, string where)
        {
            // Looks for a row whose key differs from keyValue but whose column equals value, with
            // any extra condition joined by "and"; for example it asks whether another record
            // already uses the same code.
            string sql = "select 1 from [" + Handler.TableName + "] where [" + Handler.KeyFiledName + "] <> " + Util.FormatParamVal(keyValue)+" and [" + columnName + "]=" + Util.FormatParamVal(value) + (string.IsNullOrEmpty(where) ? "" : " and " + where); 
            object ret = Handler.DBHelper.ExecuteScalar(sql);
            // ExecuteScalar gives null when no row matches, so any row found means a repeat.
            return ret != null;
        }
        /// <summary>
        /// 判断是否存在 
        /// </summary>
        /// <param name="keyValue">不等于此值</param>
        /// <param name="columnName">检查此列</param>
        /// <param name="value">检查行</param>
        /// <returns></returns>
        public virtual bool Exists(string columnName, object value)
        {
            // Delegates the existence test to the table handler.
            return Handler.Exists(columnName, value);
        }
        /// <summary>
        /// 根据编号获取行
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public virtual DataRow GetRowByID(object ID)
        {
            // The key is compared as quoted text with single quotes doubled, so ID 7 gives the
            // filter [ID]='7'.
            string where = string.Format("["+Handler.KeyFiledName+"]='{0}'", string.Format("{0}", ID).Replace("'", "''"));
            DataTable table = GetDataTable(where) as DataTable;
            // Returns the first matching row, or null when none matches.
            return table.Rows.Count > 0 ? table.Rows[0] : null;

        }
        /// <summary>
        /// 根据编号获取行
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public virtual DataRow GetRowByID(object ID,DbTransaction tran)
        {
            string where = string.Format("[" + Handler.KeyFiledName + "]='{0}'", string.Format("{0}", ID).Replace("'", "''"));
            DataTable table = GetDataTable(where,tran) as DataTable;
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }
        /// <summary>
        /// 创建一个行
        /// </summary>
        /// <returns></returns>
        public virtual DataRow GetNewItem()
        {
            // The handler builds the new row, so it carries the handler's column layout.
            return Handler.NewItem();
        }
        #endregion
        #region 批量应用
        /// <summary>
        /// 保存一个表中所有行
        /// </summary>
        /// <param name="table"></param>
        public void SaveAll(DataTable newTable, string where)
        {
            // The stored rows are read before the transaction starts, outside it.
            DataTable oldTable = GetDataTable(where) as DataTable;
            Handler.DBHelper.OpenConnection();
            DbTransaction tran = Handler.DBHelper.BeginTransaction();
            try
            {
                foreach (DataRow row in newTable.Rows)
                {
                    // Rows are matched by key value: with new keys 1 and 2 and stored keys 2 and
                    // 3, key 1 is inserted and key 2 is modified.
                    if (oldTable.Select(string.Format("{0}='{1}'",Handler.KeyFiledName,row[Handler.KeyFiledName])).Length==0)
                        Insert(row, tran);
                    else Modify(row, tran);
                }
                // The second pass deletes stored rows missing from the new table, so in the same
                // example key 3 is deleted.
                foreach (DataRow row in oldTable.Rows)
                {
                    if (newTable.Select(string.Format("{0}='{1}'", Handler.KeyFiledName, row[Handler.KeyFiledName])).Length == 0)
                        Delete(row, tran);
                }
                tran.Commit();
            }
            catch (Exception err)
            {
                tran.Rollback();
                throw err;
            }
            finally
            {
                // The connection is closed whether the batch commits or rolls back.
                Handler.DBHelper.CloseConnection();
            }
        }
        #endregion

        /// <summary>
        /// Optional; while it is null, no insert, modify or delete log entry is written and Modify
        /// skips reading the old row.
        /// </summary>
        public BaseLog LogWriter
        {
            get { return _LogWriter; }
            set { _LogWriter = value; }
        }
        private BaseLog _LogWriter;
    }
}
