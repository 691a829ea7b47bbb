/*
 * Writes audit and un-audit entries for document rows through BaseLog.WriteLog. The auditor and
 * audit time come from the row's AuditName and AuditDate columns, and the record identity comes
 * from its ID column and the Key column.
 */
using System;
using System.Data;
using System.Data.Common;
using VALVINOR.Data;
using VALVINOR.BAL.Users;

namespace VALVINOR.BAL.Log
{
    /// <summary>
    /// 单据日志对象
    /// </summary>
    public abstract class BaseBillLog:BaseLog
    {
        public void WriteAuditLog(DataRow row, DBHelper helper, DbTransaction tran)
        {
            // Convert.ToDateTime throws when AuditDate holds DBNull, so the row must already carry
            // its audit time.
            WriteAuditLog(row, Convert.ToDateTime(row["AuditDate"]), helper, tran);
        }

        public void WriteAuditLog(DataRow row, DateTime date, DBHelper helper, DbTransaction tran)
        {
            string content = string.Format("审核人:{0},审核时间:{1}", row["AuditName"], row["AuditDate"]);
            this.WriteLog(row["ID"], row[Key].ToString(), row["AuditName"].ToString(), date, "审核", content, helper, tran);
        }
        public void WriteAuditLog(DataRow row)
        {
            string content = string.Format("审核人:{0},审核时间:{1}", row["AuditName"], row["AuditDate"]);
        }
        public void WriteUnAuditLog(DataRow oldRow,DataRow newRow, DBHelper helper, DbTransaction tran)
        {
            WriteUnAuditLog(oldRow, newRow, SysUser.UserName, DateTime.Now, helper, tran);
        }

        /// <summary>
        /// The entry describes the audit being undone, so the auditor and time in the text come
        /// from oldRow, while userName and date record who reversed it and when.
        /// </summary>
        public void WriteUnAuditLog(DataRow oldRow, DataRow newRow, string userName, DateTime date, DBHelper helper, DbTransaction tran)
        {
            string content = string.Format("原审核人:{0},原审核时间:{1}", oldRow["AuditName"], oldRow["AuditDate"]);
            this.WriteLog(oldRow["ID"], oldRow[Key].ToString(), userName, date, "反审核", content, helper, tran);
        }
    }
}
