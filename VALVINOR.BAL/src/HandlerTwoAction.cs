/*
 * Translates string-named actions with JSON payloads into calls on the bill business layer, and
 * turns the results back into JSON or flag strings. DoAction switches on the action name. Each
 * private *Json helper parses its payload with Json.NET, usually into a DataTable whose first row
 * is the record, and calls the matching inherited or interface method. Several helpers store the
 * detail rows in the shared ItemTable property before calling Insert, Modify, Delete, UnAudit or
 * Audit, so those calls see the details through that state rather than through an argument. Count,
 * page and sum queries run stored procedures, switching the shared helper's CommandType and
 * restoring it to Text afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using VALVINOR.Common;
using VALVINOR.Data;

namespace VALVINOR.BAL
{
    /// <summary>
    /// 提供Action到BAL的连接（离线、Web通用），所有对BAL的操作建议走这里！
    /// </summary>
    public abstract class HandlerTwoAction : HandlerTwoExBAL, IBill, IPager, IDoAction
    {
        /// <summary>
        /// Unknown action names and Modify both yield an empty string. Yes/no answers come back as
        /// "1" or "0", counts as decimal text, and tables as JSON arrays.
        /// </summary>
        public virtual string DoAction(string action, string jsonVal)
        {
            // Turning this off makes Insert, Modify and Audit in HandlerTwoExBAL keep the creator,
            // modifier and auditor values sent in the payload instead of stamping the current
            // SysUser and clock. Nothing here sets it back, so it stays off for this instance.
            this.UseSysUserTime = false;
            switch (action)
            {
                // Returns an empty string when deletion is allowed. A refusal reaches the caller
                // only as an ApplicationException.
                case "CanDelete":
                    CanDeleteJson(jsonVal);
                    return string.Empty;
                case "Create":
                    return CreateJson(jsonVal);
                case "Delete":
                    return DeleteJson(jsonVal);
                case "GetDataTable":
                    return GetDataTableJson(jsonVal);
                case "Insert":
                    return InsertJson(jsonVal);
                case "IsRepeat":
                    return IsRepeatJson(jsonVal);
                // Modify leaves the switch and reaches the final empty return, just like an
                // unrecognised action.
                case "Modify":
                    ModifyJson(jsonVal);
                    break;
                case "GetNewItem":
                    return GetNewItemJson();
                case "Audit":
                    return AuditJson(jsonVal);
                case "UnAudit":
                    return UnAuditJson(jsonVal);
                case "IsAudit":
                    return IsAuditJson(jsonVal);
                case "GetItemTable":
                    return GetItemTableJson(jsonVal);
                case "GetCount":
                    return GetCountJson(jsonVal);
                case "GetPageDataTable":
                    return GetPageDataTable(jsonVal);
                case "GetSumTable":
                    return GetSumTableJson(jsonVal);

            }

            return string.Empty;
        }

        private void CanDeleteJson(string jsonVal)
        {
            string message = "";
            DataRow row = GetRowFormJson(jsonVal);
            // The reason text from CanDelete becomes the exception message.
            if (!CanDelete(row, out message)) throw new ApplicationException(message);
        }

        private string CreateJson(string jsonVal)
        {
            // The payload here is a bare table array, not the {items, rec} envelope. Create works
            // on the first row in place, and the same table, with that row's changes, is
            // serialised back. An empty array passes null to Create.
            DataTable table = (DataTable)JsonConvert.DeserializeObject(jsonVal, typeof(DataTable), new DataTableConverter());
            DataRow row = table.Rows.Count > 0 ? table.Rows[0] : null;
            Create(row);
            return JsonConvert.SerializeObject(table, new DataTableConverter());
        }

        private string DeleteJson(string jsonVal)
        {
            DataRow row = GetRowFormJson(jsonVal);
            Delete(row);
            return string.Empty;
        }

        private string GetDataTableJson(string jsonVal)
        {
            // The raw payload string is the argument. The as-cast gives null if the result is not
            // a DataTable.
            DataTable resultTable = GetDataTable(jsonVal) as DataTable;
            string json = JsonConvert.SerializeObject(resultTable, new DataTableConverter());
            return json;
        }

        private string InsertJson(string jsonVal)
        {
            JObject o = (JObject)JsonConvert.DeserializeObject(jsonVal);
            string itemJson = o["items"].ToString();

            DataRow row = GetRowFormJson(jsonVal);
            ItemTable = JsonConvert.DeserializeObject(itemJson, typeof(DataTable), new DataTableConverter()) as DataTable;

            Insert(row);
            return string.Empty;
        }

        private string IsRepeatJson(string jsonVal)
        {
            // Expects a flat object with key, name and value. key and value are passed to IsRepeat
            // as the raw JSON tokens, or null when absent; a missing name throws.
            JObject o = (JObject)JsonConvert.DeserializeObject(jsonVal);
            object key = o["key"];
            string fieldName = o["name"].ToString();
            object value = o["value"];

            if (IsRepeat(key, fieldName, value)) return "1";
            else return "0";
        }

        private void ModifyJson(string jsonVal)
        {
            DataRow row = GetRowFormJson(jsonVal);
            Modify(row);
        }

        private string GetNewItemJson()
        {
            // The new row is copied into an empty clone of its table, so only this one row is
            // serialised whatever else the source table holds. LoadDataRow with true accepts the
            // change, leaving the copy Unchanged.
            DataRow row = GetNewItem();
            DataTable table = row.Table.Clone();
            table.LoadDataRow(row.ItemArray, true);
            
            return JsonConvert.SerializeObject(table, new DataTableConverter());
        }

        private string AuditJson(string jsonVal)
        {
            // Expects {items, rec, auditID, auditName, date}. auditID must parse as a Guid and
            // date as a DateTime, otherwise a FormatException is thrown before anything is
            // written.
            JObject o = (JObject)JsonConvert.DeserializeObject(jsonVal);
            string itemsJson = o["items"].ToString();
            // Unlike GetRowFormJson, an empty items value is not turned into a null ItemTable
            // here.
            this.ItemTable = (DataTable)JsonConvert.DeserializeObject(
                itemsJson, typeof(DataTable), new DataTableConverter());

            string jsonRec = o["rec"].ToString();
            DataTable recTable = JsonConvert.DeserializeObject(jsonRec, typeof(DataTable), new DataTableConverter()) as DataTable;
            // Only the first rec row is audited; an empty rec array gives null.
            DataRow recRow = recTable.Rows.Count > 0 ? recTable.Rows[0] : null;

            object auditID = new Guid(o["auditID"].ToString());
            string auditName = o["auditName"].ToString();
            System.DateTime date = DateTime.Parse(o["date"].ToString());

            // The four-argument overload opens its own connection and transaction around the
            // audit.
            Audit(recRow, auditID, auditName, date);
            return string.Empty;
        }

        private string UnAuditJson(string jsonVal)
        {
            DataRow row = GetRowFormJson(jsonVal);
            UnAudit(row);
            return string.Empty;
        }

        private string IsAuditJson(string jsonVal)
        {
            // Bare table array as in CreateJson; only the first row is checked.
            DataTable table = (DataTable)JsonConvert.DeserializeObject(jsonVal, typeof(DataTable), new DataTableConverter());
            DataRow row = table.Rows.Count > 0 ? table.Rows[0] : null;
            return this.IsAudit(row) ? "1" : "0";
        }

        private string GetItemTableJson(string jsonVal)
        {
            // The raw payload string is passed through unchanged as the argument.
            DataTable resultTable = GetItemTable(jsonVal) as DataTable;
            string json = JsonConvert.SerializeObject(resultTable, new DataTableConverter());
            return json;
        }

        /// <summary>
        /// 读取单身数据（主要用于从Android端或Web调用）
        /// </summary>
        protected DataRow GetRowFormJson(string jsonVal)
        {
            // Shared envelope reader for CanDelete, Delete, Modify and UnAudit. items is a table
            // array of detail rows, and rec is a table array whose first row is the master record.
            // As a side effect, each call replaces ItemTable, setting it to null when items is
            // empty.
            JObject o = (JObject)JsonConvert.DeserializeObject(jsonVal);
            string itemJson = o["items"].ToString();
            if (string.IsNullOrEmpty(itemJson)) this.ItemTable = null; 
            else
            { 
                ItemTable = (DataTable)JsonConvert.DeserializeObject(itemJson, typeof(DataTable), new DataTableConverter());                
            }

            string jsonRec = o["rec"].ToString();
            DataTable table = JsonConvert.DeserializeObject(jsonRec, typeof(DataTable), new DataTableConverter()) as DataTable;
            // An empty rec array yields null rather than throwing; rows after the first are
            // ignored.
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        private string GetCountJson(string jsonVal)
        {
            // The whole payload is used as the where clause text.
            return this.GetCount(jsonVal).ToString();
        }

        private string GetPageDataTable(string jsonVal)
        {
            // Expects {where, orderBy, pageSize, pageIndex}. The two numbers go through
            // Util.ToInt32, and an empty orderBy becomes BillNo in the overload called.
            JObject o = (JObject)JsonConvert.DeserializeObject(jsonVal);
            string where = o["where"].ToString();
            string orderBy = o["orderBy"].ToString();
            int pageSize = Util.ToInt32(o["pageSize"]);
            int pageIndex = Util.ToInt32(o["pageIndex"]);

            DataTable resultTable = GetDataTable(where, orderBy, pageSize, pageIndex);
            return JsonConvert.SerializeObject(resultTable, new DataTableConverter());
        }

        private string GetSumTableJson(string jsonVal)
        {
            // The payload itself is the where clause.
            DataTable resultTable = GetSumTable(jsonVal);
            return JsonConvert.SerializeObject(resultTable, new DataTableConverter  ());            
        }

        #region IBill 成员

        /// <summary>
        /// Runs sp_Pager2005 in count mode: the field list is the constant 1, no order, and doCount
        /// true. The total comes back in the recordCount output parameter.
        /// </summary>
        public virtual int GetCount(string where)
        {
            DBHelper db = this.Handler.DBHelper;
            db.CommandType = CommandType.StoredProcedure;
            List<DbParameter> paramList = new List<DbParameter>();
            paramList.AddRange(new DbParameter[]{
                db.StatementFactory.AdjastParameter("tblName" , typeof(string) , this.Handler.TableName ) ,
                db.StatementFactory.AdjastParameter("strGetFields" , typeof(string) , "1") ,
                db.StatementFactory.AdjastParameter("strWhere" , typeof(string) , where) ,
                db.StatementFactory.AdjastParameter("strOrder" , typeof(string) , "") ,
                db.StatementFactory.AdjastParameter("doCount" , typeof(bool) , true) 
            });

            // Marked as Output so that dpCount.Value holds the procedure's count once
            // ExecuteNonQuery returns.
            DbParameter dpCount = db.StatementFactory.AdjastParameter("recordCount", typeof(int), 1);
            dpCount.Direction = ParameterDirection.Output;
            paramList.Add(dpCount);
            // The DBHelper is shared, so CommandType is put back to Text even when the call
            // throws.
            try { db.ExecuteNonQuery("sp_Pager2005", paramList.ToArray()); }
            finally { db.CommandType = CommandType.Text; }
            return Util.ToInt32(dpCount.Value);
        }

        /// <summary>
        /// 便捷的分页查找（对View有效）
        /// </summary>
        /// <param name="where">条件语句（不含Where字段）</param>
        /// <param name="orderBy">排序字段</param> 
        /// <param name="pageSize">页大小</param> 
        /// <param name="pageIndex">页序号</param>
        /// <returns>返回的记录集</returns>
        public virtual DataTable GetDataTable(string where, string orderBy, int pageSize, int pageIndex)
        {
            // Same procedure in page mode, selecting all columns. pageSize and pageIndex pick the
            // page, and recordCount is sent as an ordinary input value of 1.
            DBHelper db = this.Handler.DBHelper;
            // With no order given, the rows sort by BillNo, so the table or view named by
            // Handler.TableName must have that column.
            if (string.IsNullOrEmpty(orderBy)) orderBy = "BillNo";
            db.CommandType = CommandType.StoredProcedure;
            List<DbParameter> paramList = new List<DbParameter>();
            paramList.AddRange(new DbParameter[]{
                db.StatementFactory.AdjastParameter("tblName" , typeof(string) , this.Handler.TableName ) ,
                db.StatementFactory.AdjastParameter("strGetFields" , typeof(string) , "*") ,
                db.StatementFactory.AdjastParameter("strWhere" , typeof(string) , where) ,
                db.StatementFactory.AdjastParameter("strOrder" , typeof(string) , orderBy) ,
                db.StatementFactory.AdjastParameter("pageSize" , typeof(int) , pageSize) ,
                db.StatementFactory.AdjastParameter("pageIndex" , typeof(int) , pageIndex) ,
                db.StatementFactory.AdjastParameter("recordCount" , typeof(int) , 1) ,
            });
            DataTable table;
            // Only the first result table is kept; CommandType is restored even on failure.
            try { table = db.ExecuteDataSet("sp_Pager2005", paramList.ToArray()).Tables[0]; }
            finally { db.CommandType = CommandType.Text; }

            // The ROWID column, when the result has one, is removed so it never reaches callers or
            // the JSON output.
            if (table.Columns.Contains("ROWID")) table.Columns.Remove("ROWID");
            return table;
        }

        #endregion


        #region IBill 成员


        /// <summary>
        /// Runs sp_tblsum with count(*) as the field list and the given where clause, returns its
        /// first result table, and restores CommandType to Text in finally.
        /// </summary>
        public virtual DataTable GetSumTable(string @where)
        {
            DBHelper db = this.Handler.DBHelper;
            db.CommandType = CommandType.StoredProcedure;
            List<DbParameter> paramList = new List<DbParameter>();
            paramList.AddRange(new DbParameter[]{
                db.StatementFactory.AdjastParameter("tblName" , typeof(string) , this.Handler.TableName ) ,
                db.StatementFactory.AdjastParameter("strGetFields" , typeof(string) , "count(*)") ,
                db.StatementFactory.AdjastParameter("strWhere" , typeof(string) , where) ,               
            });
            DataTable table;
            try { table = db.ExecuteDataSet("sp_tblsum", paramList.ToArray()).Tables[0]; }
            finally { db.CommandType = CommandType.Text; }

            return table;
        }

        #endregion

    }
}
