/*
 * Base for per-table change logging. Subclasses name the table, the key column, and the columns
 * worth logging with their display captions. The insert, modify and delete writers turn a DataRow
 * into a comma-joined caption:value text. Every writer ends in WriteLog, which adds one row to
 * Sys_Log holding the table name, record ID, key text, user, time, action label and that text.
 * Overloads without a user or time take SysUser.UserName and DateTime.Now; overloads without a
 * transaction open the helper's connection and run the write in a transaction of their own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using VALVINOR.Data;
using VALVINOR.BAL.Users;
using VALVINOR.Common;

namespace VALVINOR.BAL.Log
{
    /// <summary>
    /// 基本日志对象
    /// </summary>
    public abstract class BaseLog
    {
        /// <summary>
        /// 表名称
        /// </summary>
        public abstract string TableName
        { get; }
        /// <summary>
        /// 主键字段名称
        /// </summary>
        public abstract string Key
        { get; }
        /// <summary>
        /// 标识字段名称
        /// </summary>
        public virtual string IdFieldName
        {
            get
            { return "ID"; }
        }

        /// <summary>
        /// 要写日志的字段名称
        /// </summary>
        public abstract Dictionary<string, string> LocalColumnName
        {
            get;
        }

        /// <summary>
        /// 写新增日志
        /// </summary>
        public void WriteInsertLog(DataRow row, DBHelper helper, DbTransaction tran)
        {
            WriteInsertLog(row, SysUser.UserName, DateTime.Now, helper, tran);
        }
        /// <summary>
        /// 写新增日志
        /// </summary>
        public virtual void WriteInsertLog(System.Data.DataRow row, string userName, DateTime date, DBHelper helper, DbTransaction tran)
        {
            string content = "";
            foreach (string key in LocalColumnName.Keys)
            {
                if (row.Table.Columns.Contains(key))
                    content += string.Format("{0}:{1},", LocalColumnName[key], row[key]);
            }
            // When none of the LocalColumnName columns exist in the row's table, nothing is
            // written; otherwise the trailing comma is trimmed, giving text such as
            // Name:Pump,Qty:3.
            if (content != "")
                this.WriteLog(row[IdFieldName], row[Key].ToString(), userName, date, "新增", content.TrimEnd(new char[] { ',' }), helper, tran);
        }
        /// <summary>
        /// 写新增日志
        /// </summary>
        public virtual void WriteInsertLog(DataRow row, DBHelper helper)
        {
            // This overload owns the transaction: it is committed only after the entry is
            // inserted, and any failure rolls it back before the exception is thrown on.
            helper.OpenConnection();
            DbTransaction tran = helper.BeginTransaction();
            try
            {
                WriteInsertLog(row, helper, tran);
                tran.Commit();
            }
            catch(Exception er)
            {
                tran.Rollback();
                throw er;
            }
        }

        /// <summary>
        /// 写修改日志
        /// </summary>
        public void WriteModifyLog(DataRow oldRow, DataRow newRow, DBHelper helper, DbTransaction tran)
        {
            this.WriteModifyLog(oldRow, newRow, SysUser.UserName, DateTime.Now, helper, tran);
        }

        /// <summary>
        /// 写修改日志
        /// </summary>
        public virtual void WriteModifyLog(DataRow oldRow, DataRow newRow, string userName, DateTime date, DBHelper helper, DbTransaction tran)
        {
            string content = "";
            foreach (string key in LocalColumnName.Keys)
            {
                // Columns are looked up in oldRow's table only, so newRow must carry every column
                // that oldRow has.
                if (oldRow.Table.Columns.Contains(key))
                {
                    // Decimal columns are compared as values through Util.ToDecimal. Other columns
                    // are compared by their formatted text, so null and DBNull both read as empty
                    // and count as equal.
                    if ((oldRow.Table.Columns[key].DataType == typeof(decimal) && Util.ToDecimal(oldRow[key]) != Util.ToDecimal(newRow[key]))
                        || (oldRow.Table.Columns[key].DataType != typeof(decimal) && string.Format("{0}", oldRow[key]) != string.Format("{0}", newRow[key])))
                        content += string.Format("{0}:{1}→{2},", LocalColumnName[key], oldRow[key], newRow[key]);
                }
            }
            // Only changed columns appear, as caption:old→new, for example Qty:3→5; a pair of rows
            // with no logged differences produces no entry.
            if (content != "")
                this.WriteLog(oldRow[IdFieldName], oldRow[Key].ToString(), userName, date, "修改", content.TrimEnd(new char[] { ',' }), helper, tran);
        }

        /// <summary>
        /// 写修改日志
        /// </summary>
        public void WriteModifyLog(DataRow oldRow, DataRow newRow, DBHelper helper)
        {
            // Same commit-or-rollback pattern as the insert overload, using the current user and
            // time.
            helper.OpenConnection();
            DbTransaction tran = helper.BeginTransaction();
            try
            {
                this.WriteModifyLog(oldRow, newRow, SysUser.UserName, DateTime.Now, helper, tran);
                tran.Commit();
            }
            catch (Exception er)
            {
                tran.Rollback();
                throw er;
            }
        }

        /// <summary>
        /// 写删除日志
        /// </summary>
        public void WriteDeleteLog(System.Data.DataRow row, DBHelper helper, DbTransaction tran)
        {
            WriteDeleteLog(row, SysUser.UserName, DateTime.Now, helper, tran);
        }

        /// <summary>
        /// 写删除日志
        /// </summary>
        public virtual void WriteDeleteLog(System.Data.DataRow row, string userName, DateTime date, DBHelper helper, DbTransaction tran)
        {
            string content = "";
            foreach (string key in LocalColumnName.Keys)
            {
                if (row.Table.Columns.Contains(key))
                    content += string.Format("{0}:{1},", LocalColumnName[key], row[key]);
            }
            if (content != "")
                this.WriteLog(row[IdFieldName], row[Key].ToString(), userName, date, "删除", content.TrimEnd(new char[] { ',' }), helper, tran);
        }
        /// <summary>
        /// Shortcut for a hand-built entry under the current user and the current time.
        /// </summary>
        public void WriteLog(object Id, string key, string action, string content, DBHelper helper, DbTransaction tran)
        {
            WriteLog(Id, key, SysUser.UserName, DateTime.Now, action, content, helper, tran);
        }
        public void WriteLog(object Id, string key, string userName, DateTime date, string action, string content, DBHelper helper, DbTransaction tran)
        {
            // Empty content means there is nothing to log, so no Sys_Log row is created.
            if (content == "")
                return;
            // Each call builds its own handler over Sys_Log. NewItem and InsertRow get the
            // caller's transaction, so the entry commits or rolls back together with the caller's
            // work.
            TableHandler handler = new TableHandler("Sys_Log", "Action", helper, false);
            DataRow row = handler.NewItem(tran);
            row["TableName"] = TableName;
            row["ID"] = Id;
            row["Key"] = key;
            row["UserName"] = userName;
            row["Date"] = date;
            row["Action"] = action;
            row["Content"] = content;
            handler.InsertRow(row, tran);
        }
        public void WriteLog(object Id, string key, string userName, DateTime date, string action, string content)
        {
            // Runs against DBHelper.Default with no transaction.
            WriteLog(Id, key, userName, date, action, content, DBHelper.Default);
        }
        public void WriteLog(object Id, string key, string userName, DateTime date, string action, string content, DBHelper helper)
        {
            if (content == "")
                return;
            // Same as the transactional overload, but NewItem and InsertRow are called without a
            // transaction.
            TableHandler handler = new TableHandler("Sys_Log", "Action", helper, false);
            DataRow row = handler.NewItem();
            row["TableName"] = TableName;
            row["ID"] = Id;
            row["Key"] = key;
            row["UserName"] = userName;
            row["Date"] = date;
            row["Action"] = action;
            row["Content"] = content;
            handler.InsertRow(row);
        }
    }
}
