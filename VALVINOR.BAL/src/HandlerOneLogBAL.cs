/*
 * Single-table base whose transactional Insert, Modify and Delete first write the row through the
 * table handler. Each then logs the action with ActionLogWriter on the same transaction, so a
 * failed log write can roll back the change. If GetDataRow gives null, the call does nothing.
 */
using System.Data.Common;
using System.Data;

namespace VALVINOR.BAL
{
  public abstract class HandlerOneLogBAL : HandlerOneBAL
  {
    #region  IBAL 成员

    public override void Insert(object rec, DbTransaction tran)
    {
      DataRow row = GetDataRow(rec);
      if (row == null) return;
      Handler.InsertRow(row, tran);
      ActionLogWriter.WriteLog(Handler, row, ActionType.Insert, tran);
    }

    public override void Modify(object rec, DbTransaction tran)
    {
      DataRow row = GetDataRow(rec);
      if (row == null) return;
      Handler.ModifyRow(row, tran);
      ActionLogWriter.WriteLog(Handler, row, ActionType.Update, tran);
    }

    public override void Delete(object rec, DbTransaction tran)
    {
      DataRow row = GetDataRow(rec);
      if (row == null) return;
      Handler.DeleteRow(row, tran);
      ActionLogWriter.WriteLog(Handler, row, ActionType.Delete, tran);
    }
    #endregion
  }


}
