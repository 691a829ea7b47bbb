/*
 * Adds creator, modifier and audit stamping to the two-table business base class. When
 * UseSysUserTime is set, Insert and Modify write the current SysUser and clock into CEmpID/CDate
 * or MEmpID/MDate before deferring to the base. Audit and UnAudit set or clear AuditID, AuditName
 * and AuditDate and save through base.Modify, which bypasses this class's own Modify stamping. The
 * overloads without a transaction open the connection, start a transaction, call the transactional
 * overload, then commit or roll back and close. A record counts as audited when its stored AuditID
 * reads back as a Guid.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using VALVINOR.BAL.Users;
using System.Windows.Forms;
using VALVINOR.Common;

namespace VALVINOR.BAL
{
    /// <summary>
    /// 处理双表的业务类（支持审核）
    /// </summary>
    /// <remarks>
    /// 无完整实现，是虚基类
    /// </remarks>
    public abstract class HandlerTwoExBAL : HandlerTwoBAL, IBALEx
    {        
        /// <summary>
        /// 是否记录用户和记录时间
        /// </summary>
        public bool UseSysUserTime = true;




        public override void Insert(object rec, System.Data.Common.DbTransaction tran)
        {
            DataRow row = GetDataRow(rec);
            if (this.UseSysUserTime)
            {
                // CEmpID and CDate are written unconditionally, so the row's table must have them;
                // CEmpName is optional.
                row["CEmpID"] = SysUser.UserID;
                if (row.Table.Columns.Contains("CEmpName")) row["CEmpName"] = SysUser.UserName;
                row["CDate"] = System.DateTime.Now;
            }

            base.Insert(rec, tran);
        }

        public override void Modify(object rec, System.Data.Common.DbTransaction tran)
        {
            DataRow row = GetDataRow(rec);
            if (this.UseSysUserTime)
            {
                // MEmpID and MDate must exist in the row's table; MEmpName is optional.
                if (row.Table.Columns.Contains("MEmpName")) row["MEmpName"] = SysUser.UserName;
                row["MEmpID"] = SysUser.UserID;
                row["MDate"] = System.DateTime.Now;
            }

            base.Modify(rec, tran);
        }

        #region 审核支持

        public virtual void Audit(object rec, object auditID, string auditName, System.DateTime date)
        {
            // The connection is opened before BeginTransaction, and it is closed in finally
            // whether the audit commits or is rolled back and rethrown.
            this.Handler.DBHelper.OpenConnection();
            var tran = this.Handler.DBHelper.BeginTransaction();
            try
            {
                Audit(rec, auditID, auditName, date, tran);
                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw ex;                
            }
            finally
            {
                this.Handler.DBHelper.CloseConnection();
            }
        }

        public virtual void Audit(object rec, object auditID, string auditName, System.DateTime date, DbTransaction tran)
        {
            DataRow row = GetDataRow(rec);
            // The check reads the stored AuditID inside the same transaction. A record already
            // audited in the database is refused even if this in-memory row shows no audit.
            if (IsAudit(rec, tran)) throw new Exception("单据已经被审核，不能重复审核。");
            row["AuditID"] = auditID;
            if (row.Table.Columns.Contains("AuditName")) row["AuditName"] = auditName;
            row["AuditDate"] = date;
            // Calling base.Modify directly skips this class's Modify override, so the modifier
            // stamping is not applied to an audit.
            base.Modify(row, tran);
            // The audit log entry is written only when a LogWriter is set, and within the same
            // transaction as the update.
            if (this.LogWriter != null) this.LogWriter.WriteAuditLog(row, Handler.DBHelper, tran );
        }

        public virtual void Audit(object rec)
        {
            this.Handler.DBHelper.OpenConnection();
            var tran = this.Handler.DBHelper.BeginTransaction();
            
            try
            {
                Audit(rec, tran);
                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw ex;
            }
            finally
            {
                this.Handler.DBHelper.CloseConnection();
                
            }
        }

        public virtual void Audit(object rec, DbTransaction tran)
        {
            // Checking here, before the else branch may fill AuditDate, refuses a repeat audit
            // without touching the row. The five-argument overload checks again.
            if (IsAudit(rec, tran)) throw new Exception("单据已经被审核，不能重复审核。");
            if (this.UseSysUserTime)
            {
                Audit(rec, SysUser.UserID, SysUser.UserName, System.DateTime.Now, tran);
            }
            else
            {
                DataRow row = GetDataRow(rec);
                // Without system stamping, the auditor comes from the row itself. An empty
                // AuditDate is filled with the current time so the DateTime cast below succeeds,
                // and AuditID is passed on as it stands.
                if (row["AuditDate"] is DBNull) row["AuditDate"] = System.DateTime.Now;
                Audit(rec, row["AuditID"], 
                    row.Table.Columns.Contains("AuditName")?row["AuditName"].ToString() :"",
                    (System.DateTime)row["AuditDate"], 
                    tran);
            }
        }

        public virtual void UnAudit(object rec)
        {
            this.Handler.DBHelper.OpenConnection();
            var tran = this.Handler.DBHelper.BeginTransaction();
            
            try
            {                
                UnAudit(rec, tran);
                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw ex;
            }
            finally
            {
                this.Handler.DBHelper.CloseConnection();
            }
        }

        public virtual void UnAudit(object rec, DbTransaction tran)
        {
            DataRow row = GetDataRow(rec);
            // A detached copy of the values before clearing is kept, so the log writer receives
            // both the previous and the cleared row.
            DataRow oldRow = row.Table.NewRow();
            oldRow.ItemArray = row.ItemArray;
            if (row.Table.Columns.Contains("AuditName")) row["AuditName"] = string.Empty;
            row["AuditID"] = DBNull.Value;
            row["AuditDate"] = DBNull.Value;
            base.Modify(row, tran);
            if (this.LogWriter != null) this.LogWriter.WriteUnAuditLog(oldRow ,  row, Handler.DBHelper, tran); 
        }

        public virtual bool IsAudit(object rec)
        {
            this.Handler.DBHelper.OpenConnection();
            var tran = this.Handler.DBHelper.BeginTransaction();
            try
            {
                bool result = IsAudit(rec, tran);
                tran.Commit();
                return result;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw ex;
            }
            finally
            {
                this.Handler.DBHelper.CloseConnection();
            }
        }

        public virtual bool IsAudit(object rec, DbTransaction tran)
        {
            DataRow row = GetDataRow(rec);
            if (row == null || row["ID"] is DBNull) return false;
            // The ID is embedded as a quoted literal with single quotes doubled; for example, the
            // ID O'Hara becomes 'O''Hara'.
            string sql = string.Format(" select AuditID from {0} where id ='{1}'",
                this.Handler.TableName,
                row["ID"].ToString().Replace("'", "''"));
            object auditObj = this.Handler.DBHelper.ExecuteScalar(sql, tran);
            // Only a Guid result counts as audited; a missing row or an empty AuditID yields
            // something else and so false.
            return auditObj is Guid;
        }

        #endregion

        public override bool CanDelete(object rec, out string message)
        {
            // This overload opens and closes its own connection and transaction for the check.
            if (this.IsAudit(rec))
            {
                message = "记录已经被审核，不能删除";
                return false;
            }

            return base.CanDelete(rec, out message);
        }
    }
}
