/*
 * Stamps creator, modifier and audit columns the same way as the non-logging audit base. It sits
 * on HandlerOneLogBAL, so every base Insert or Modify also writes an ActionLogWriter entry inside
 * the same transaction. Audits and un-audits are logged as updates. Here the transactional Audit
 * sets the audit fields without consulting IsAudit. IsAudit reads AuditID from the row passed in,
 * not from the database.
 */
using System;
using System.Data;
using System.Data.Common;
using VALVINOR.BAL.Users;

namespace VALVINOR.BAL
{
  public abstract class HandlerOneExLogBAL : HandlerOneLogBAL,IBALEx 
  {
    #region  IBAL 成员
    /// <summary>
    /// 插入
    /// </summary>
    /// <param name="rec"></param>
    /// <param name="tran"></param>
    public override void Insert(object rec, DbTransaction tran)
    {
      // The creator fields are stamped first, then HandlerOneLogBAL.Insert writes the row and logs
      // an Insert entry.
      DataRow row = GetDataRow(rec);
      row["CEmpID"]=SysUser.UserID;
      if(row.Table.Columns.Contains("CEmpName"))
        row["CEmpName"]=SysUser.UserName;
      row["CDate"] = DateTime.Now;
      base.Insert(rec, tran);
    }

    public override void Modify(object rec, DbTransaction tran)
    {
      // The modifier fields are stamped first, then HandlerOneLogBAL.Modify saves the row and logs
      // an Update entry.
      DataRow row = GetDataRow(rec);
      if(row.Table.Columns.Contains("MEmpName")) 
        row["MEmpName"] =SysUser.UserName;
      row["MEmpID"] =SysUser.UserID;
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
      row["AuditID"] = auditID;
      if(row.Table.Columns.Contains("AuditName")) 
        row["AuditName"] = SysUser.UserName;
      row["AuditDate"] = date;
      // HandlerOneLogBAL.Modify saves and logs this as ActionType.Update. This class's Modify is
      // skipped, so the MEmp fields keep their previous values.
      base.Modify(row, tran);
    }
    public virtual void Audit(object rec, object auditID, string auditName, DateTime date)
    {
      // auditName is not passed on; the name comes from SysUser.UserName.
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
      Audit(rec, SysUser.UserID,DateTime.Now, tran);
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
      // AuditName is cleared to an empty string, while AuditID and AuditDate become DBNull.
      if (row.Table.Columns.Contains("AuditName")) 
        row["AuditName"] = string.Empty;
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
      DataRow row = GetDataRow(rec);
      // Looks only at the in-memory row, with no query: any AuditID other than DBNull counts as
      // audited.
      if (row == null ) return false;
      return !(row["AuditID"]is DBNull) ;
    }

    #endregion
  }
}
