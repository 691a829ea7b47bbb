/*
 * Records inserts, updates and deletes in a log table, but only for tables switched on in a config
 * table. The handler overload reads the key from the row and passes it on. The overload without a
 * transaction wraps the core overload in its own transaction. The core overload loads the
 * per-table switches once into a static dictionary shared by all callers. It then builds an insert
 * that includes the terminal number, read from the config table on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Data;
using VALVINOR.Common;

namespace VALVINOR.BAL
{
  public class ActionLogWriter
  {
    /// <summary>
    /// 日志表
    /// </summary>
    public static string ActionLogTable = "Sys_ActionLog";
    /// <summary>
    /// 操作记录配置表
    /// </summary>
    public static string ActionConfigTable = "Sys_ActionConfig";

    /// <summary>
    /// Maps each table name to its WriteLog flag. It is filled on the first WriteLog call and kept
    /// for the life of the process, so later edits to the config table are not picked up.
    /// </summary>
    private static Dictionary<string, bool> actionConfigs;
    /// <summary>
    /// 写日志
    /// </summary>
    /// <param name="handler">当前表处理器</param>
    /// <param name="row">行数据</param>
    /// <param name="actionType">操作类型</param>
    /// <param name="tran"></param>
    public static void WriteLog(VALVINOR.Data.TableHandler handler, DataRow row, ActionType actionType, DbTransaction tran
      )
    {
      WriteLog(handler.DBHelper, handler.TableName, row[handler.KeyFiledName], actionType, tran);
    }
    /// <summary>
    /// 写日志
    /// </summary>
    /// <param name="helper">数据访问对象</param>
    /// <param name="tableName">表名</param>
    /// <param name="key">表的主键</param>
    /// <param name="action">操作类型</param>
    /// <param name="tran"></param>
    public static void WriteLog(VALVINOR.Data.DBHelper helper, string tableName, object key, ActionType action, DbTransaction tran)
    {
      if (actionConfigs == null) actionConfigs = GetActionConfig(helper,tran);
      // If a table is missing from the config, or is present with false, no SQL runs.
      if (actionConfigs.ContainsKey(tableName) && actionConfigs[tableName])
      {
        StringBuilder sql = new StringBuilder();
        sql.AppendFormat("insert into {0} ",ActionLogTable);
        sql.Append(" ([TableName], [KeyValue], [Act], [TerNO], [DateTime]) ");
        // Each value passes through Util.FormatParamVal into the SQL text. The action is stored as
        // its enum number, so ActionType.Update is written as 2.
        sql.AppendFormat(" values ({0},{1},{2},{3},{4})", Util.FormatParamVal(tableName),
          Util.FormatParamVal(key),
          Util.FormatParamVal((int)action),
          Util.FormatParamVal(GetTerNO(helper,tran)),
          Util.FormatParamVal(DateTime.Now));
        helper.ExecuteNonQuery(sql.ToString(), tran);
      }
    }
    /// <summary>
    /// 写日志
    /// </summary>
    /// <param name="helper">数据访问对象</param>
    /// <param name="tableName">表名</param>
    /// <param name="key">表的主键</param>
    /// <param name="action"></param>
    public static void WriteLog(VALVINOR.Data.DBHelper helper, string tableName, object key, ActionType action)
    {
      // The log insert commits or rolls back on its own. After a rollback the exception is thrown
      // again.
      DbTransaction tran = helper.BeginTransaction();
      try
      {
        WriteLog(helper, tableName, key, action, tran);
        tran.Commit();
      }
      catch (Exception er)
      {
        tran.Rollback();
        throw er;
      }
    }
    private static string GetTerNO(VALVINOR.Data.DBHelper helper, DbTransaction tran)
    {
      try{
        // The config row whose TableName is 'TerNO' holds the terminal number in Memo. If that row
        // is missing or the query fails, "00" is used.
        string sql = "select Memo from " + ActionConfigTable + " where TableName='TerNO'";
        object val = helper.ExecuteScalar(sql, tran);
        if (val != null)
          return val.ToString();
        else 
          return "00";
      }catch( Exception ex ){
        System.Diagnostics.Debug.WriteLine(ex.Message);
        return "00";
      }
    }
    private static Dictionary<string, bool> GetActionConfig(VALVINOR.Data.DBHelper helper, DbTransaction tran)
    {
      // The TerNO row is excluded so it never becomes a table switch. If the query fails, a
      // WriteLog value is not a bool, or a table name repeats, the loop stops and only the entries
      // added so far are returned and cached.
      string sql = "select * from " + ActionConfigTable + " where TableName <> 'TerNO'";
      Dictionary<string,bool> configs= new Dictionary<string, bool>();
      try
      {
        foreach (DataRow dr in helper.ExecuteDataSet(sql, tran).Tables[0].Rows)
        {
          configs.Add(dr["TableName"].ToString(), (bool)dr["WriteLog"]);
        }
      }
      catch (Exception er)
      {
        System.Diagnostics.Debug.WriteLine(er.Message);
      }
      return configs;
    }
    
  }
}
