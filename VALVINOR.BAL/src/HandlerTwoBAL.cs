/*
 * Business base for a master table plus a child (item) table, linked by ItemRefField. Handlers and
 * the link field are created lazily by abstract factory methods on first read. Insert writes the
 * master row and then every non-deleted row of ItemTable. Modify compares ItemTable with the
 * children stored for that master key and deletes, inserts or updates each one. Delete removes the
 * children first, then the master. Overloads without a transaction wrap the transactional ones.
 * The optional LogWriter records each change within the same transaction.
 */
using System;
using System.Data;
using System.Data.Common;
using VALVINOR.Common;
using VALVINOR.BAL.Log;

namespace VALVINOR.BAL
{
  public abstract class HandlerTwoBAL : IBAL
  {

    /// <summary>
    ///  主表处理器
    /// </summary>
    public VALVINOR.Data.TableHandler Handler
    {
      get
      {
        // Created on first read. Setting a value replaces it, and setting null makes the next read
        // create a new one.
        if (_Handler == null)
        {
          _Handler = CreateTableHandler();
        }
        return _Handler;
      }
      set
      {
        _Handler = value;
      }
    }
    private VALVINOR.Data.TableHandler _Handler;

    protected abstract VALVINOR.Data.TableHandler CreateTableHandler();


    #region  Item
    /// <summary>
    ///  子表处理器
    /// </summary>
    public VALVINOR.Data.TableHandler ItemHandler
    {
      get
      {
        if(_itemHandler==null)
          _itemHandler = CreateItemHandler();
        return _itemHandler;
      }
      set { _itemHandler = value; }
    }
    private VALVINOR.Data.TableHandler _itemHandler;

    /// <summary>
    /// 子表跟主表的栏位关联
    /// </summary>
    public string ItemRefField
    {
      get
      {
        // Both null and empty trigger GetItemRefField, so an empty result is requested again on
        // every read.
        if (string.IsNullOrEmpty(_itemRefField))
            _itemRefField = GetItemRefField();
        return _itemRefField;
      }
      set { _itemRefField = value; }
    }
    private string _itemRefField;



    /// <summary>
    /// 子表数据表
    /// </summary>
    public DataTable  ItemTable
    {
      // Holds the child rows to save. Insert and Modify iterate its Rows, so it must be set before
      // either is called.
      get { return _itemTable; }
      set { _itemTable = value; }
    }
    private DataTable _itemTable;

    /// <summary>
    /// 创建“子表”处理器
    /// </summary>
    /// <returns></returns>
    protected abstract VALVINOR.Data.TableHandler CreateItemHandler();


   protected abstract string GetItemRefField();


    #endregion

    protected DataRow GetDataRow(object rec)
    {
      // A DataRowView is unwrapped to its Row. Any other type, including null, gives null, and
      // Delete, Insert and Modify then return without touching the database.
      if (rec is DataRow)
        return rec as DataRow;
      else if (rec is DataRowView)
        return (rec as DataRowView).Row;
      else return null;
    }

    public virtual bool CanDelete(object rec,out string message)
    {
      message = "";
      return true;
    }
    /// <summary>
    /// 删除
    /// </summary>
    /// <param name="rec">表行记录， 通常为DataRow</param>
    public virtual void Delete(object rec)
    {
      Handler.DBHelper.OpenConnection();
      DbTransaction tran = Handler.DBHelper.BeginTransaction();
      try
      {
        Delete(rec, tran);
        tran.Commit();
      }
      catch (Exception er)
      {
        tran.Rollback();
        throw er;
      }
    }

    /// <summary>
    /// 删除
    /// </summary>
    /// <param name="rec">表行记录， 通常为DataRow</param>
    /// <param name="tran"></param>
    public virtual void Delete(object rec, DbTransaction tran)
    {
      DataRow row = GetDataRow(rec);
      if (row == null) return;
      object key = row[Handler.KeyFiledName];
      // Selects the children whose link field equals the master's key value, formatted by
      // Util.FormatParamVal.
      string whereStr = "[" + ItemRefField + "]=" + Util.FormatParamVal(key);
      string sql = "delete from [" + ItemHandler.TableName + "] where " + whereStr;
      // Children are removed before the master row, so a child table that references the master is
      // never left pointing at a missing row.
      Handler.DBHelper.ExecuteNonQuery(sql, tran);
      Handler.DeleteRow(row,tran);

      if (LogWriter != null)
        LogWriter.WriteDeleteLog(row, Handler.DBHelper, tran);
    }

    /// <summary>
    /// 创建返回一条新记录前，为该记录设置初始值
    /// 类似面向对象中“构造函数”的作用
    /// </summary>
    public virtual void Create(object rec)
    {
    }

    /// <summary>
    /// 插入
    /// </summary>
    /// <param name="rec">表行记录， 通常为DataRow</param>
    public virtual void Insert(object rec)
    {
      Handler.DBHelper.OpenConnection();
      DbTransaction tran = Handler.DBHelper.BeginTransaction();
      try
      {
        Insert(rec, tran);
        tran.Commit();
      }
      catch (Exception er)
      {
        tran.Rollback();
        throw er;
      }
    }

    /// <summary>
    /// 插入
    /// </summary>
    /// <param name="rec">表行记录， 通常为DataRow</param>
    /// <param name="tran"></param>
    public virtual void Insert(object rec, DbTransaction tran)
    {
      // Regulate runs first so overrides can adjust the record before it is written.
      Regulate(rec);
      DataRow row = GetDataRow(rec);
      if (row == null) return;
      Handler.InsertRow(row, tran);
      if (LogWriter != null)
        LogWriter.WriteInsertLog(row, Handler.DBHelper, tran);
      //插入子表记录
      
      foreach (DataRow childRow in ItemTable.Rows)
      {
        // Rows marked Deleted in ItemTable are skipped on insert.
        if (childRow.RowState == DataRowState.Deleted) continue;
        this.ItemHandler.InsertRow(childRow, tran);
      }
    }

    /// <summary>
    /// 修改
    /// </summary>
    /// <param name="rec">表行记录， 通常为DataRow</param>
    public virtual void Modify(object rec)
    {
      Handler.DBHelper.OpenConnection();
      DbTransaction tran = Handler.DBHelper.BeginTransaction();
      try
      {
        Modify(rec, tran);
        tran.Commit();
      }
      catch (Exception er)
      {
        tran.Rollback();
        throw er;
      }
    }

    /// <summary>
    /// 修改
    /// </summary>
    /// <param name="rec">表行记录， 通常为DataRow</param>
    /// <param name="tran"></param>
    public virtual void Modify(object rec, DbTransaction tran)
    {
      Regulate(rec);
      DataRow row = GetDataRow(rec);
      if (row == null) return;
      // The stored children are read inside the transaction before anything changes. They are the
      // baseline for the comparison below.
      DataTable dbTbl =GetItemTable(row[Handler.KeyFiledName],tran);
      DataRow oldRow = null;
      // The old master row is read before ModifyRow so the log can compare before and after
      // values.
      if (LogWriter != null)
        oldRow = GetRowByID(row[Handler.KeyFiledName], tran); 
      Handler.ModifyRow(row, tran);

      if (LogWriter != null)
        LogWriter.WriteModifyLog(oldRow, row, Handler.DBHelper, tran);
      //子表： 1.对不存在的记录，从数据库中删除。
      foreach (DataRow delRow in dbTbl.Rows)
      {
        // DataTable.Select sees only current rows, so a child marked Deleted in ItemTable counts
        // as absent. Example: stored keys 1, 2 and 3, with ItemTable holding 1 and 3 current and 2
        // marked Deleted, deletes key 2 from the database.
        if (ItemTable.Select(ItemHandler.KeyFiledName + " = " + 
          Util.FormatParamVal(delRow[ItemHandler.KeyFiledName])).Length == 0)

          ItemHandler.DeleteRow(delRow, tran);
      }
      //子表： 2.对于数据库中不存在的记录。
      foreach (DataRow childRow in ItemTable.Rows)
      {
        if (childRow.RowState == DataRowState.Deleted) continue;
        // Continuing the example, keys 1 and 3 are found in the stored rows and updated. A new row
        // with key 4 is not found and is inserted.
        if (dbTbl.Select(ItemHandler.KeyFiledName + " = " + Util.FormatParamVal(childRow[ItemHandler.KeyFiledName])).Length == 0)
          ItemHandler.InsertRow(childRow, tran);
        else
          ItemHandler.ModifyRow(childRow, tran);
      }
    }
    protected virtual void Regulate(object rec)
    {
    }

    /// <summary>
    /// 按照主表单据取得一张子表
    /// </summary>
    /// <param name="billID"></param>
    /// <returns></returns>
    public virtual DataTable GetItemTable(object billID)
    {
      // Filters the child table by the link field through ItemHandler.GetDataTable, outside any
      // transaction.
      return ItemHandler.GetDataTable("[" + ItemRefField + "]=" + Util.FormatParamVal(billID));
    }

    public virtual DataTable GetItemTable(object billID, string orderBy)
    {

      return ItemHandler.GetDataTable("[" + ItemRefField + "]=" + Util.FormatParamVal(billID), orderBy);
    }

    public virtual DataTable GetItemTable(object billID,DbTransaction tran)
    {
      // Builds the SQL directly and runs it on the given transaction, so rows written earlier in
      // that transaction are visible.
      string sql = string.Format("select * from [{0}] where [{1}]={2}", ItemHandler.TableName,
        ItemRefField, Util.FormatParamVal(billID));
      return ItemHandler.DBHelper.ExecuteDataSet(sql, tran).Tables[0];
    }
    /// <summary>
    /// 按条件取得单据一览表
    /// </summary>
    /// <returns></returns>
    public virtual object GetDataTable()
    {
      // Each GetDataTable overload fills in an empty where or order string and ends at
      // Handler.GetDataTable.
      return GetDataTable(string.Empty);
    }
    /// <summary>
    /// 按条件取得单据一览表
    /// </summary>
    /// <param name="where"></param>
    /// <returns></returns>
    public virtual object GetDataTable(string where)
    {
      return GetDataTable(where, string.Empty);
    }
    public virtual object GetDataTable(string where, string orderByStr)
    {
      return Handler.GetDataTable(where, orderByStr);
    }

    public virtual object GetDataTable(DbTransaction tran)
    {
      return GetDataTable(string.Empty,tran);
    }
    public virtual object GetDataTable(string where, DbTransaction tran)
    {
      return GetDataTable(where, string.Empty,tran);
    }
    public virtual object GetDataTable(string where, string orderByStr,DbTransaction tran)
    {
      return Handler.GetDataTable(where, orderByStr, tran);
    }

    /// <summary>
    /// 判断字段值在表中以及存在
    /// </summary>
    /// <param name="keyValue"></param>
    /// <param name="columnName"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool IsRepeat(object keyValue, string columnName, object value)
    {
      // The record itself is excluded by key, so editing a record does not count its own value as
      // a repeat. For example, keyValue 5, column Code and value 'A' return true only if a row
      // with a key other than 5 has Code 'A'.
      string sql = "select 1 from [" + Handler.TableName + "] where [" + Handler.KeyFiledName + "] <> " 
        + Util.FormatParamVal(keyValue) + " and [" + columnName + "]=" + Util.FormatParamVal(value);
      object val = Handler.DBHelper.ExecuteScalar(sql);
      return val != null;
    }

    /// <summary>
    /// 判断字段值在表中以及存在
    /// </summary>
    /// <param name="columnName"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public virtual bool Exists(string columnName, object value)
    {
      return Handler.Exists(columnName, value);
    }

    public virtual DataRow GetNewItem()
    {
      // The handler supplies the blank row, and the Create hook then sets its initial values.
      DataRow rec = Handler.NewItem();
      this.Create(rec);
      return rec;
    }


    /// <summary>
    /// 按记录ID取得记录
    /// </summary>
    /// <param name="ID"></param>
    /// <returns></returns>
    public virtual DataRow GetRowByID(object ID)
    {
      // Looks up by the handler's key column and returns the first match, or null when none is
      // found.
      string whereStr = "[" + Handler.KeyFiledName + "]=" + Util.FormatParamVal(ID);
      DataTable tbl = GetDataTable(whereStr) as DataTable;
      return tbl.Rows.Count > 0 ? tbl.Rows[0] : null;
    }

    
    /// <summary>
    /// 按记录ID取得记录
    /// </summary>
    /// <param name="ID"></param>
    /// <returns></returns>
    public virtual DataRow GetRowByID(object ID,DbTransaction tran)
    {
      string whereStr = "[" + Handler.KeyFiledName + "]=" + Util.FormatParamVal(ID);
      DataTable tbl = GetDataTable(whereStr,tran) as DataTable;
      return tbl.Rows.Count > 0 ? tbl.Rows[0] : null;
    }
    /// <summary>
    /// Optional. When it is null, Insert, Modify and Delete write no bill log.
    /// </summary>
    public BaseBillLog LogWriter { get; set; }

  }
}
