/*
 * Saves a master row and its detail rows through Handler and ItemHandler, writing an
 * ActionLogWriter entry after each row operation, all on the transaction passed in. For Insert and
 * Modify the detail rows come from the ItemTable property; for Delete they are read from the
 * database by the master key. Modify reconciles stored details against ItemTable by the detail
 * key: stored rows absent from ItemTable are deleted, matching rows are updated, and new rows are
 * inserted.
 */
using System.Linq;
using System.Data;
using System.Data.Common;
using VALVINOR.Common;


namespace VALVINOR.BAL
{
    /// <summary>
    /// 简单的有日志型的两表业务类（可扩展到一主多明细）
    /// </summary>
    /// <remarks>
    /// 1、可以仅赋于其Handler，则就是一个单表业务类。
    /// 2、注意业务逻辑中存在多表时，缺省情况下没有事务
    /// </remarks>
    public abstract class HandlerTwoLogBAL : HandlerTwoBAL
    {
        public override void Delete(object rec, System.Data.Common.DbTransaction tran)
        {
            DataRow row = GetDataRow(rec);
            // When the record yields no row, nothing is deleted or logged.
            if (row == null) return;
            object key = row[Handler.KeyFiledName];
            // Details are read from the database by master key, not from ItemTable, and are
            // removed before the master row.
            DataTable table = GetItemTable(key, tran);
            foreach (DataRow r in table.Rows)
            {
                this.ItemHandler.DeleteRow(r, tran);
                ActionLogWriter.WriteLog(this.ItemHandler,  r, ActionType.Delete , tran);
            }
            this.Handler.DeleteRow(row, tran);
            ActionLogWriter.WriteLog(Handler, row, ActionType.Delete, tran); 
        }

        public override void Insert(object rec, DbTransaction tran)
        {
            Regulate(rec);
            DataRow row = GetDataRow(rec);
            if (row == null) return;
            Handler.InsertRow(row, tran);
            ActionLogWriter.WriteLog(Handler, row, ActionType.Insert, tran);
            // Rows marked Deleted in ItemTable are skipped, since their current values cannot be
            // read.
            foreach (DataRow r in ItemTable.Rows)
            {
                if (r.RowState == DataRowState.Deleted) continue;
                this.ItemHandler.InsertRow(r, tran);
                ActionLogWriter.WriteLog(ItemHandler ,  r, ActionType.Insert, tran);
            }
        }

        public override void Modify(object rec, DbTransaction tran)
        {
            Regulate(rec);
            DataRow row = GetDataRow(rec);
            if (row == null) return;
            // The stored details are read before the master update, so the comparison below works
            // against what was saved before this call.
            DataTable oldTable = GetItemTable(row[Handler.KeyFiledName], tran);
            Handler.ModifyRow(row, tran);
            ActionLogWriter.WriteLog(Handler, row, ActionType.Update, tran);
            foreach (DataRow r in oldTable.Rows)
            {
                // DataTable.Select ignores rows marked Deleted, so a detail deleted in ItemTable
                // is deleted from storage too. Example: with stored keys A and B and ItemTable
                // keys B and C, A is deleted here, then B is updated and C is inserted below.
                if (ItemTable.Select(ItemHandler.KeyFiledName + " = " + Util.FormatParamVal(r[ItemHandler.KeyFiledName])).Length == 0)
                {
                    this.ItemHandler.DeleteRow(r, tran);
                    ActionLogWriter.WriteLog(ItemHandler,  r, ActionType.Delete, tran);
                }
            }
            foreach (DataRow r in ItemTable.Rows)
            {
                if (r.RowState == DataRowState.Deleted) continue;
                if (oldTable.Select(ItemHandler.KeyFiledName + " = " + Util.FormatParamVal(r[ItemHandler.KeyFiledName])).Length == 0)
                {
                    this.ItemHandler.InsertRow(r, tran);
                    ActionLogWriter.WriteLog(ItemHandler,  r, ActionType.Insert, tran);
                }
                else
                {
                    this .ItemHandler.ModifyRow(r, tran);
                    ActionLogWriter.WriteLog(ItemHandler , r, ActionType.Update, tran);
                }
            }
        }
    }
}
