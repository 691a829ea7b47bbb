/*
 * Defines the ActionType codes (Insert 1, Update 2, Delete 3) stored by the log writer. Also
 * defines a single-table base that stamps creator and modifier columns from SysUser before
 * delegating to the base Insert and Modify, and adds audit and un-audit. Audit and UnAudit set
 * AuditID, AuditName and AuditDate, then save through base.Modify. That skips this class's Modify,
 * so an audit does not change the modifier stamp. Each overload without a transaction opens the
 * connection and runs the transactional overload in a new transaction, rolling back and rethrowing
 * on failure.
 */
using System;
using System.Linq;
using System.Data;
using VALVINOR.Common;
using VALVINOR.Data;
using System.Data.Common;
using VALVINOR.BAL.Users;

namespace VALVINOR.BAL
{
  /// <summary>
  /// 操作类型
  /// </summary>
  public enum ActionType
  {
    /// <summary>
    /// 插入
    /// </summary>
    ///<remarks>添加</remarks>
    Insert=1,
    /// <summary>
    /// 修改
    /// </summary>
    Update,
    /// <summary>
    /// 删除
    /// </summary>
    Delete
  }
  /// <summary>
  /// 包含审核、反审核功能的单表业务层
  /// </summary>
  public abstract class HandlerOneExBAL : HandlerOneBAL, IBALEx
  {
    #region  IBAL 成员
    /// <summary>
    /// 插入
    /// </summary>
    /// <param name="rec">表行记录， 通常为DataRow</param>
    /// <param name="tran"></param>
    public override void Insert(object rec, DbTransaction tran)
    {
      // Requires CEmpID and CDate columns; CEmpName is set only if it exists. The stamp is applied
      // before the base insert writes the row.
      DataRow row = GetDataRow(rec);
      row["CEmpID"]=SysUser.UserID;
      if(row.Table.Columns.Contains("CEmpName"))
        row["CEmpName"]=SysUser.UserName;
      row["CDate"] = DateTime.Now;
      base.Insert(rec, tran);
    }

    public override void Modify(object rec, DbTransaction tran)
    {
      // Requires MEmpID and MDate columns; MEmpName is set only if it exists.
      DataRow row = GetDataRow(rec);
      if(row.Table.Columns.Contains("MEmpName")) 
        row["MEmpName"] = SysUser.UserName;
      row["MEmpID"] = SysUser.UserID;
      row["MDate"] = DateTime.Now;
      base.Modify(rec, tran);
    }
    #endregion
    #region  审核、反审核
    /// <summary>
    /// 审核
    /// </summary>
    /// <param name="rec">单据ID</param>
    /// <param name="auditID">审核人ID</param>    
    /// <param name="date">审核日期</param>
    public virtual void Audit(object rec, object auditID, DateTime date)
    {
      Handler.DBHelper.OpenConnection();
      DbTransaction tran = Handler.DBHelper.BeginTransaction();
      try
      {
        Audit(rec,  auditID,  date, tran);
        tran.Commit();
      }
      catch (Exception er)
      {
        tran.Rollback();
        throw er;
      }
    }
    /// <summary>
    /// 审核
    /// </summary>
    /// <param name="rec"></param>
    /// <param name="auditID"></param>
    /// <param name="date"></param>
    /// <param name="tran"></param>
    public virtual void Audit(object rec, object auditID, DateTime date, DbTransaction tran)
    {
      DataRow row = GetDataRow(rec);
      // Rechecks the database inside the same transaction, so auditing an already audited bill
      // throws instead of overwriting the audit fields.
      if (IsAudit(rec, tran)) throw new Exception("单据已经被审核，不能重复审核。");
      row["AuditID"] = auditID;
      if(row.Table.Columns.Contains("AuditName")) 
        row["AuditName"] =SysUser.UserName;
      row["AuditDate"] = date;
      base.Modify(row, tran);
    }
    /// <summary>
    /// auditName is not passed on; the transactional overload takes the name from SysUser.UserName.
    /// </summary>
    public virtual void Audit(object rec, object auditID, string auditName, DateTime date)
    {
      Audit(rec, auditID, date);
    }
    /// <summary>
    /// 审核
    /// </summary>
    /// <param name="rec"></param>
    public virtual void Audit(object rec)
    {
      Audit(rec, SysUser.UserID,DateTime.Now);
    }
    /// <summary>
    /// 审核
    /// </summary>
    /// <param name="rec"></param>
    /// <param name="tran"></param>
    public virtual void Audit(object rec, DbTransaction tran)
    {
      Audit(rec, SysUser.UserID, DateTime.Now, tran);
    }
    /// <summary>
    /// 反审核
    /// </summary>
    /// <param name="rec">表行记录， 通常为DataRow</param>
    public virtual void UnAudit(object rec)
    {
      Handler.DBHelper.OpenConnection();
      DbTransaction tran = Handler.DBHelper.BeginTransaction();
      try
      {
        UnAudit(rec,  tran);
        tran.Commit();
      }
      catch (Exception er)
      {
        tran.Rollback();
        throw er;
      }
    }    
    /// <summary>
    /// 反审核
    /// </summary>
    /// <param name="rec"></param>
    /// <param name="tran"></param>
    public virtual void UnAudit(object rec, DbTransaction tran)
    {
      DataRow row = GetDataRow(rec);
      if (row.Table.Columns.Contains("AuditName")) 
        row["AuditName"] = string.Empty;
      // IsAudit reports audited only when the stored AuditID is a Guid, so setting it to DBNull is
      // what makes the bill count as unaudited again.
      row["AuditID"] = DBNull.Value;
      row["AuditDate"] = DBNull.Value;
      base.Modify(row,tran);
    }

    /// <summary>
    /// 判断是否审核过
    /// </summary>
    /// <param name="rec">表行记录， 通常为DataRow</param>
    /// <returns></returns>
    public virtual bool IsAudit(object rec)
    {
      // This overload also closes the connection in its finally, after either commit or rollback.
      Handler.DBHelper.OpenConnection();
      DbTransaction tran = Handler.DBHelper.BeginTransaction();
      try
      {
        bool ret = IsAudit(rec, tran);
        tran.Commit();
        return ret;
      }
      catch (Exception er)
      {
        tran.Rollback();
        throw er;
      }
      finally
      {
        Handler.DBHelper.CloseConnection();
      }
    }
    /// <summary>
    /// 判断是否审核过
    /// </summary>
    /// <param name="rec"></param>
    /// <param name="tran"></param>
    /// <returns></returns>
    public virtual bool IsAudit(object rec, DbTransaction tran)
    {
      DataRow row = GetDataRow(rec);
      // A null row, or a row with no ID yet, counts as unaudited and no query runs.
      if (row == null||row["ID"]is DBNull) return false;
      string sql = string.Format("select AuditID from {0} where id ='{1}'", Handler.TableName, row["ID"]);
      object retVal = Handler.DBHelper.ExecuteScalar(sql, tran);
      // Only a Guid counts as audited. DBNull, no matching row (null) or a value of any other type
      // gives false.
      return retVal is Guid;
    }

    #endregion

  }
}
