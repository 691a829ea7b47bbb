/*
 * Maps an entity's public properties to the columns of the table named by TableName. Insert,
 * Modify and Delete build parameterized SQL text, or call a stored procedure when a subclass
 * returns a name from GetInsertProc, GetModifyProc or GetDeleteProc. GetSaveProperties drops the
 * names listed in UnSaveColumns and the key property, and the key is then added on its own: on
 * insert only when IsAuto is false. The parameterless forms open their own connection and
 * transaction, while the forms that take a helper and transaction let a caller save several
 * entities atomically. The class also reads paged rows through a stored procedure and converts
 * entities to and from DataRow and JSON.
 */
using System;
using System.Collections.Generic;
using VALVINOR.Data;
using System.Reflection;
using System.Data;
using System.Data.Common;
using VALVINOR.Common;
using Newtonsoft.Json;

namespace VALVINOR.BAL
{
    /// <summary>
    /// 实体基类
    /// </summary>
    [Serializable]
    public class BaseEntity
    {
        #region 私有字段
        
        /// <summary>
        /// 是否保存的字段列表
        /// </summary>
        private List<string> _unSaveColumns;

        /// <summary>
        /// 数据库对应的表，视图名字
        /// </summary>
        private string _tableName;

        /// <summary>
        /// 数据库对应的表，视图的关键字
        /// </summary>
        private string _keyFiledName;

        /// <summary>
        /// 是否自动生成ID
        /// </summary>
        private bool _isAuto;
      
        #endregion
        #region 构造函数

        /// <summary>
        /// 基础实体
        /// </summary>
        public BaseEntity()
        {
            //默认属性不保存到数据库
            this.UnSaveColumns.Add("UnSaveColumns");
            // The bookkeeping properties are listed here so reflection over GetProperties does not
            // treat them as table columns; any subclass property with one of these names is
            // skipped too.
            this.UnSaveColumns.Add("TableName");
            this.UnSaveColumns.Add("KeyFiledName");
            this.UnSaveColumns.Add("IsAuto");
            this.UnSaveColumns.Add("Handler");
            //默认关键字段
            this.KeyFiledName = "ID";
            //默认自动生成
            this.IsAuto = false;
        }

        #endregion
        #region 属性

        /// <summary>
        /// 获取 不保存的列(数据库字段)
        /// </summary>
        /// <value>The un save columns.</value>
        public List<string> UnSaveColumns
        {
            get
            {
                // Created on first access, so the constructor's Add calls always have a list to
                // add to.
                if (_unSaveColumns == null)
                    _unSaveColumns = new List<string>();
                return _unSaveColumns;
            }
            set { _unSaveColumns = value; }
        }

        /// <summary>
        /// 实体对应的数据库表，视图名称
        /// </summary>
        /// <value>The name of the table.</value>
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        /// <summary>
        /// 获取或设置 关键字段
        /// </summary>
        /// <value>The name of the key filed.</value>
        public string KeyFiledName
        {
            get { return _keyFiledName; }
            set { _keyFiledName = value; }
        }

        /// <summary>
        /// 获取或设置 是否自动生成
        /// </summary>
        /// <value><c>true</c> if this instance is auto; otherwise, <c>false</c>.</value>
        public bool IsAuto
        {
            get { return _isAuto; }
            set { _isAuto = value; }
        }

        #endregion
        #region 数据库访问
        /// <summary>
        /// 获取保存DomainObject对象的存储过程名（空则不启用存储过程）
        /// </summary>
        protected virtual string GetInsertProc()
        {
            // An empty name makes Insert use generated SQL text; a subclass returns a procedure
            // name to switch to InsertByProc.
            return string.Empty;
        }
        protected virtual string GetModifyProc()
        {
            return string.Empty;
        }
        protected virtual string GetDeleteProc()
        {
            return string.Empty;
        }

        
        /// <summary>
        /// 增加一条数据到数据库
        /// </summary>
        public virtual void Insert()
        {
            // A new helper built from the default connection string gives this call its own
            // connection and transaction.
            DBHelper helper = new DBHelper(DBHelper.Default.ConnStr);
            helper.OpenConnection();
            DbTransaction tran = helper.BeginTransaction();
            try
            {
                Insert(helper,tran);
                tran.Commit();
            }
            catch (Exception err)
            {
                // On failure the transaction is rolled back and a new exception is thrown that
                // keeps only the original message, after the Chinese prefix.
                tran.Rollback();
                throw new Exception("添加实体出错:" + err.Message);
            }
            finally
            {
                helper.CloseConnection();
            }
        }
        public virtual void Insert(DBHelper helper, DbTransaction tran)
        {
            string procName = GetInsertProc();
            // The choice between text SQL and a stored procedure depends only on whether
            // GetInsertProc returns a non-empty name.
            if (string.IsNullOrEmpty(procName))
                InsertByText(helper, tran);
            else InsertByProc(procName, helper, tran);
         
        }
        private void InsertByText(DBHelper helper, DbTransaction tran)
        {
            string strField = ""; string strPara = "";
            List<DbParameter> paras = new List<DbParameter>();
            // For properties Name and Qty with key ID and IsAuto false, this builds "insert into
            // [T] ([Name],[Qty],[ID]) values (...)", with each placeholder produced by
            // BuildParameterName.
            foreach (PropertyInfo info in GetSaveProperties())
            {
                // Commas are added before every item except the first, so the field list and the
                // placeholder list stay aligned.
                if (strField.Length > 0)
                {
                    strField += ",";
                    strPara += ",";
                }
                strField += "[" + info.Name + "]";
                strPara += BuildParameterName(info.Name);
                object val =info.GetValue(this,null);
                // Null property values are sent as DBNull so the column receives NULL.
                if (val == null)
                    val = DBNull.Value;
                paras.Add(CreatePara(info.Name, val));
            }
            // When IsAuto is true the key column is left out so the database can generate it.
            if (!IsAuto)
            {
                //需要设置关键字段
                paras.Add(CreatePara(KeyFiledName, GetKeyValue()));
                strField += ",[" + KeyFiledName + "]";
                strPara += "," + BuildParameterName(KeyFiledName);
            }
                
           
            string sql = string.Format("insert into [" + TableName + "] ({0}) values ({1})", strField, strPara);

            // CommandType is set on the helper itself and stays in effect for later calls on the
            // same helper.
            helper.CommandType = CommandType.Text;
            helper.ExecuteNonQuery(sql, paras.ToArray(), tran);
        }
        private void InsertByProc(string procName, DBHelper helper, DbTransaction tran)
        {
            List<DbParameter> paras = new List<DbParameter>();
            foreach (PropertyInfo info in GetSaveProperties())
            {
                object val = info.GetValue(this, null);
                if (val == null)
                    val = DBNull.Value;
                // Each parameter is named after its property, so the procedure must declare
                // parameters with those names.
                paras.Add(CreatePara(info.Name, val));

            }
            if (!IsAuto)
            {
                //需要设置关键字段
                paras.Add(CreatePara(KeyFiledName, GetKeyValue()));
            }
            helper.CommandType = CommandType.StoredProcedure;
            helper.ExecuteNonQuery(procName, paras.ToArray(), tran);
        }

        /// <summary>
        /// 更新数据库
        /// </summary>
        public virtual void Modify()
        {
            DBHelper helper = new DBHelper(DBHelper.Default.ConnStr);
            helper.OpenConnection();
            DbTransaction tran = helper.BeginTransaction();
            try
            {
                Modify(helper, tran);
                tran.Commit();
            }
            catch (Exception err)
            {
                tran.Rollback();
                throw new Exception("修改实体出错:" + err.Message);
            }
            finally
            {
                helper.CloseConnection();
            }
        }
        public virtual void Modify(DBHelper helper,DbTransaction tran)
        {
            string procName = GetModifyProc();
            if (string.IsNullOrEmpty(procName))
                ModifyByText(helper, tran);
            else ModifyByProc(procName, helper, tran);
        }
        private void ModifyByText(DBHelper helper,DbTransaction tran)
        {
            string updateStr = "";
            List<DbParameter> paras = new List<DbParameter>();

            foreach (PropertyInfo info in GetSaveProperties())
            {
                if (updateStr.Length > 0)
                {
                    updateStr += ",";
                }
              
               
                object val = info.GetValue(this, null);
                if (val == null)
                    val = DBNull.Value;
                paras.Add(CreatePara(info.Name, val));
                updateStr += "[" + info.Name + "]=" + BuildParameterName(info.Name);
            }
            // The key is added after the column parameters; for properties Name and Qty this gives
            // "UPDATE [T] set [Name]=...,[Qty]=... where [ID]=...".
            paras.Add(CreatePara(KeyFiledName, GetKeyValue()));
            string sql = string.Format("UPDATE [" + TableName + "] set {0} where [{1}]={2}", updateStr, KeyFiledName, BuildParameterName(KeyFiledName));
            helper.CommandType = CommandType.Text;
            helper.ExecuteNonQuery(sql, paras.ToArray(), tran);
        }
        private void ModifyByProc(string procName, DBHelper helper, DbTransaction tran)
        {
            List<DbParameter> paras = new List<DbParameter>();

            foreach (PropertyInfo info in GetSaveProperties())
            {
                object val = info.GetValue(this, null);
                if (val == null)
                    val = DBNull.Value;
                paras.Add(CreatePara(info.Name, val));

            }
            // The key parameter is always passed to the modify procedure, whatever IsAuto says.
            paras.Add(CreatePara(KeyFiledName, GetKeyValue()));

            helper.CommandType = CommandType.StoredProcedure;
            helper.ExecuteNonQuery(procName, paras.ToArray(), tran);
        }
        /// <summary>
        /// 删除对象
        /// </summary>
        public virtual void Delete()
        {
            DBHelper helper = new DBHelper(DBHelper.Default.ConnStr);
            helper.OpenConnection();
            DbTransaction tran = helper.BeginTransaction();
            try
            {
                Delete(helper,tran);
                tran.Commit();
            }
            catch (Exception err)
            {
                tran.Rollback();
                throw new Exception("删除实体出错:" + err.Message);
            }
            finally
            {
                helper.CloseConnection();
            }
        }
        public virtual void Delete(DBHelper helper, DbTransaction tran)
        {
            string procName = GetDeleteProc();
            if (string.IsNullOrEmpty(procName))
                DeleteByText(helper, tran);
            else
                DeleteByProc(procName, helper, tran);
        }
        private void DeleteByText(DBHelper helper, DbTransaction tran)
        {
            // Deletes by key alone, using the current value of the key property.
            string sql = string.Format("delete from [{0}]  where [{1}]={2}", this.TableName, this.KeyFiledName, BuildParameterName(KeyFiledName));
            List<DbParameter> paras = new List<DbParameter>();
            paras.Add(CreatePara(KeyFiledName, GetKeyValue()));
            helper.CommandType = CommandType.Text;
            helper.ExecuteNonQuery(sql, paras.ToArray(), tran);
        }
        private void DeleteByProc(string procName, DBHelper helper, DbTransaction tran)
        {
            List<DbParameter> paras = new List<DbParameter>();
            // The delete procedure receives only the key parameter.
            paras.Add(CreatePara(KeyFiledName, GetKeyValue()));
            helper.CommandType = CommandType.StoredProcedure;
            helper.ExecuteNonQuery(procName, paras.ToArray(), tran);
        }
        #endregion
        /// <summary>
        /// 创建一个参数
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected virtual DbParameter CreatePara(string name, object value)
        {
            // The parameter type comes from the runtime value; a null gives typeof(object), and
            // the callers in this class turn nulls into DBNull beforehand.
            return DBHelper.Default.StatementFactory.AdjastParameters(new string[] { name }, new Type[] { value == null ? typeof(object) : value.GetType() }, new object[] { value })[0];
        }

        protected string BuildParameterName(string name)
        {
            // Parameter naming is delegated to the default helper's StatementFactory, so the text
            // SQL matches the names CreatePara produces.
            return DBHelper.Default.StatementFactory.BuildParameterName(name);
        }
        private PropertyInfo[] GetSaveProperties()
        {
            List<PropertyInfo> infos = new List<PropertyInfo>();
            foreach (PropertyInfo info in GetType().GetProperties())
            {
                // Any public property not listed in UnSaveColumns and not the key becomes a
                // column, including read-only ones.
                if (UnSaveColumns.Contains(info.Name))
                    continue;
                if (info.Name == KeyFiledName)
                    continue;
                infos.Add(info);
            }
            return infos.ToArray();
        }
        private object GetKeyValue()
        {
            // Throws NullReferenceException when KeyFiledName does not name a public property of
            // the runtime type.
            return GetType().GetProperty(KeyFiledName).GetValue(this,null);
        }
        #region 数据访问
        public int GetCount(string where)
        {
            DBHelper helper = new DBHelper(DBHelper.Default.ConnStr);
            // Runs the count on a separate helper and closes its connection afterwards.
            int ret = GetCount(where, helper);
            helper.CloseConnection();
            return ret;
        }
        public int GetCount(string where, DBHelper helper)
        {
            // Calls sp_Pager2005 with doCount set to true, so the procedure reports the matching
            // row count through recordCount.
            helper.CommandType = CommandType.StoredProcedure;
            List<DbParameter> paras = new List<DbParameter>();
            paras.AddRange(new DbParameter[] 
            {
                CreatePara("tblName",this.TableName),
                CreatePara("strGetFields","*"),
                CreatePara("strWhere",where),
                CreatePara("strOrder",""),
                CreatePara("doCount",true)
            });
            // The initial value 1 only gives the output parameter an integer type; the result is
            // read back from p.Value after execution.
            DbParameter p = CreatePara("recordCount", 1);
            p.Direction = ParameterDirection.Output;
            paras.Add(p);
            helper.ExecuteNonQuery("sp_Pager2005", paras.ToArray());
            return Util.ToInt32(p.Value);
        }
        public DataTable GetDataTable(string where, string orderBy, int pageSize, int pageIndex)
        {
            DBHelper helper = new DBHelper(DBHelper.Default.ConnStr);
            DataTable table = GetDataTable(where, orderBy, pageSize, pageIndex, helper);
            helper.CloseConnection();
            return table;
        }
        private DataTable GetDataTable(string where, string orderBy, int pageSize, int pageIndex, DBHelper helper)
        {
            // With no ordering given, rows are sorted by the key column.
            if (string.IsNullOrEmpty(orderBy))
                orderBy = this.KeyFiledName;
            helper.CommandType = CommandType.StoredProcedure;
            List<DbParameter> paras = new List<DbParameter>();
            paras.AddRange(
                new DbParameter[]
                {
                    CreatePara("tblName",this.TableName),
                CreatePara("strGetFields","*"),
                CreatePara("strWhere",where),
                CreatePara("strOrder",orderBy),
                CreatePara("pageSize",pageSize),
                CreatePara("pageIndex",pageIndex),
                CreatePara("recordCount",1)}
                                );
            // Only the first result table is returned.
            DataTable dt = helper.ExecuteDataSet("sp_Pager2005", paras.ToArray()).Tables[0];
            return dt;
        }
        #endregion
        #region 图形界面数据绑定
        /// <summary>
        /// 转换成数据行
        /// </summary>
        /// <returns></returns>
        public virtual DataRow ToDataRow()
        {
            // Each call builds a fresh DataTable with one column per public property, including
            // the bookkeeping ones.
            DataTable table = new DataTable();
            List<PropertyInfo> infos = new List<PropertyInfo>();
            foreach (PropertyInfo info in GetType().GetProperties())
            {
                // Nullable<T> properties are given column type T, because a DataColumn takes the
                // underlying type and represents nulls with DBNull.
                table.Columns.Add(info.Name, Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType);
                infos.Add(info);
            }
            DataRow row = table.NewRow();
            foreach (PropertyInfo info in infos)
            {
                object val = info.GetValue(this, null);   
                row[info.Name] = val == null ? DBNull.Value : val;
            }
            // Adding the row to its table means the returned row has a Table and a RowState of
            // Added.
            table.Rows.Add(row);
            return row;
        }
        public virtual void FromDataRow(DataRow row)
        {
            List<PropertyInfo> infos = new List<PropertyInfo>();
            foreach (PropertyInfo info in GetType().GetProperties())
            {
                // Only properties with a matching column are set, and DBNull becomes null before
                // SetValue.
                if (row.Table.Columns.Contains(info.Name))
                    info.SetValue(this, row[info.Name] is DBNull ? (object)null : row[info.Name], null);
            }
        }
        #endregion
        #region Json转换
        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public virtual void FromJson(string json)
        {
            // Replace makes collection properties such as UnSaveColumns take the JSON list instead
            // of having its items appended to the existing list.
            JsonConvert.PopulateObject(json, this, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
        }

        #endregion
    }

}
