/*
 * Runs a single-table business object from an action name and a string payload, returning JSON, a
 * "1"/"0" flag or an empty string. Rows travel as a DataTable serialized with Json.NET's
 * DataTableConverter, and GetRowFormJson takes the first row. The count, paging and sum methods
 * call stored procedures through the handler's shared DBHelper. Each one switches CommandType to
 * StoredProcedure and restores Text in a finally, because the other methods send plain SQL text
 * through the same helper.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using VALVINOR.Common;

namespace VALVINOR.BAL
{
  public abstract class HandlerOneAction: HandlerOneBAL, IDoAction
  {
    
    /// <summary>
    /// 调用业务层中定义的方法
    /// 增删改查等方法均可在json反序列化得到datatable后，调用此方法执行
    /// </summary>
    /// <param name="action">方法名</param>
    /// <param name="jsonVal">代表DataTable的JSON</param>
    ///  <remarks>
    /// 参数为：jsonVal
    /// 方法分为：
    /// CanDelete: 参数row
    /// Create: 参数row    产生一条NewItem.返回一个DataTable的Json
    /// Delete: 参数 row
    /// TryDelete: 参数 where
    /// GetDataTable :参数 where语句
    /// Insert: 参数row 添加一行
    /// Modify: 参数row   修改一行。
    /// </remarks>
    public virtual string DoAction(string action, string jsonVal)
    {
      // Only CanDelete fills this. When the check fails, msg becomes the exception text.
      string msg = "";
      // An unknown action name hits default and returns an empty string. So do CanDelete, Delete,
      // TryDelete, Insert, TryInsert and Modify when they succeed.
      switch (action)
      {
        case "CanDelete":
          System.Data.DataRow rowToDelete = GetRowFormJson(jsonVal);
          if (!CanDelete(rowToDelete, out msg))
            throw new ApplicationException(msg);
          break;
        case "Create":
          System.Data.DataRow rowNew = GetRowFormJson(jsonVal);
          this.Create(rowNew);
          return JsonConvert.SerializeObject(rowNew.Table, new DataTableConverter());
        case "Delete":
          System.Data.DataRow rowAboutDelete = GetRowFormJson(jsonVal);
          this.Delete(rowAboutDelete);
          break;
        case "TryDelete":
          // Here jsonVal is a where-clause string, not JSON, and it is placed after the table
          // name. For example, "ID=5" on table Orders gives "delete Orders where ID=5". This runs
          // outside any transaction.
          string delSql = string.Format("delete {0} where {1}", Handler.TableName, jsonVal);
          Handler.DBHelper.ExecuteNonQuery(delSql);
          break;
        case "GetDataTable":
          // This calls the inherited one-argument GetDataTable. The as cast gives null if the
          // result is not a DataTable.
          DataTable tbl = GetDataTable(jsonVal) as DataTable;
          string dtjson = JsonConvert.SerializeObject(tbl, new DataTableConverter());
          return dtjson;
        case "Insert":
          System.Data.DataRow rowAboutInsert = GetRowFormJson(jsonVal);
          this.Insert(rowAboutInsert);
          break;
        case "TryInsert":
          System.Data.DataRow rowAboutTryInsert = GetRowFormJson(jsonVal);
          // Works as an upsert keyed on the handler's key column: an existing row is modified,
          // otherwise the row is inserted.
          if (GetRowByID(rowAboutTryInsert[Handler.KeyFiledName]) != null)
            this.Modify(rowAboutTryInsert);
          else
            this.Insert(rowAboutTryInsert);
          break;
        case "IsRepeat":
          // Expects an object with "key", "name" and "value" members. If "name" is missing,
          // ToString throws. The reply is "1" when IsRepeat reports a match, otherwise "0".
          JObject o = (JObject)JsonConvert.DeserializeObject(jsonVal);
          object key = o["key"];
          string columnName = o["name"].ToString() ;
          object value = o["value"];
          if (IsRepeat(key, columnName, value))
            return "1";
          return "0";
        case "Modify":
          System.Data.DataRow rowAboutModify = GetRowFormJson(jsonVal);
          this.Modify(rowAboutModify);
          break;
        case "GetNewItem":
          System.Data.DataRow rowNewItem = this.GetNewItem();
          // The schema is cloned into an empty table and only this row is loaded, as unchanged.
          // The JSON therefore carries just the new item, not other rows from its source table.
          System.Data.DataTable blankTable = rowNewItem.Table.Clone();
          blankTable.LoadDataRow(rowNewItem.ItemArray, true);
          string tblJson = JsonConvert.SerializeObject(blankTable, new DataTableConverter());
          return tblJson;
        default:
          break;
      }
      return string.Empty;
    }
    
    /// <summary>
    /// 获取json中的row
    /// </summary>
    /// <param name="jsonVal"></param>
    /// <returns></returns>
    protected virtual DataRow GetRowFormJson(string jsonVal)
    {
      DataTable dt = (DataTable)JsonConvert.DeserializeObject(jsonVal, typeof(DataTable), new DataTableConverter());
      // An empty table gives null instead of a row.
      return dt.Rows.Count > 0 ? dt.Rows[0] : null;
    }

    /// <summary>
    /// 取得数据表行数
    /// </summary>
    /// <param name="where"></param>
    /// <returns></returns>
    public virtual int GetCount(string where)
    {
      VALVINOR.Data.DBHelper helper = Handler.DBHelper;
      // If the procedure throws, the finally still sets CommandType back to Text.
      helper.CommandType = CommandType.StoredProcedure;
      List<DbParameter> pars = new List<DbParameter>();
      pars.AddRange(new DbParameter[]{
            helper.StatementFactory.AdjastParameter("tblName", typeof(string), Handler.TableName),
            helper.StatementFactory.AdjastParameter("strGetFields", typeof(string), "1"),
            helper.StatementFactory.AdjastParameter("strWhere", typeof(string), where),
            helper.StatementFactory.AdjastParameter("strOrder", typeof(string), string.Empty),
            helper.StatementFactory.AdjastParameter("doCount", typeof(bool), true)});
      // After the call, the count is read from this output parameter and converted with
      // Util.ToInt32.
      DbParameter outputParm = helper.StatementFactory.AdjastParameter("recordCount", typeof(int), 1);

      outputParm.Direction = ParameterDirection.Output;
      pars.Add(outputParm);
      try { helper.ExecuteNonQuery("sp_Pager2005", pars.ToArray()); }
      finally { helper.CommandType = CommandType.Text; }
      return Util.ToInt32(outputParm.Value);

    }

    /// <summary>
    /// 按条件取得数据表（DataTable）
    /// </summary>
    /// <param name="where"></param>
    /// <returns></returns>
    public virtual DataTable GetDataTable(string where, string orderBy, int pageSize, int pageIndex)
    {
      VALVINOR.Data.DBHelper helper = Handler.DBHelper;
      // When no order is given, rows are sorted by BillNo.
      if (string.IsNullOrEmpty(orderBy)) orderBy = "BillNo";
      helper.CommandType = CommandType.StoredProcedure;

      List<DbParameter> pars = new List<DbParameter>();
      pars.AddRange(new DbParameter[]{
                                        helper.StatementFactory.AdjastParameter("tblName", typeof(string), Handler.TableName),
                                        helper.StatementFactory.AdjastParameter("strGetFields", typeof(string), "*"),
                                        helper.StatementFactory.AdjastParameter("strWhere", typeof(string), where),
                                        helper.StatementFactory.AdjastParameter("strOrder", typeof(string), orderBy),
                                        helper.StatementFactory.AdjastParameter("pageSize", typeof(int), pageSize),
                                        helper.StatementFactory.AdjastParameter("pageIndex", typeof(int), pageIndex),
                                        helper.StatementFactory.AdjastParameter("recordCount", typeof(int), 1)});
      DataTable tbl;
      try { tbl = helper.ExecuteDataSet("sp_Pager2005", pars.ToArray()).Tables[0]; }
      finally { helper.CommandType = CommandType.Text; }
      // If the procedure's result includes a ROWID column, it is removed so callers see only the
      // table's own columns.
      if (tbl.Columns.Contains("ROWID")) tbl.Columns.Remove("ROWID");
      return tbl;
    }


    /// <summary>
    /// 按条件取得数据表（DataTable）
    /// </summary>
    /// <param name="where"></param>
    /// <returns></returns>
    public virtual DataTable GetSumTable(string where)
    {
      VALVINOR.Data.DBHelper helper = Handler.DBHelper;
      helper.CommandType = CommandType.StoredProcedure;

      List<DbParameter> pars = new List<DbParameter>();
      pars.AddRange(new DbParameter[]{
                                        helper.StatementFactory.AdjastParameter("tblName", typeof(string), Handler.TableName),
                                        helper.StatementFactory.AdjastParameter("strGetFields", typeof(string), "count(*)"),
                                        helper.StatementFactory.AdjastParameter("strWhere", typeof(string), where)});
      DataTable tbl;
      try { tbl = helper.ExecuteDataSet("sp_tblsum", pars.ToArray()).Tables[0]; }
      finally { helper.CommandType = CommandType.Text; }
      return tbl;
    }

    /// <summary>
    /// Every get returns a new empty dictionary. Overrides provide the actual mappings.
    /// </summary>
    public virtual Dictionary<string, string> TransKeyColumns
    {
      get
      {
        return new Dictionary<string, string>();
      }
    }


  }
}
