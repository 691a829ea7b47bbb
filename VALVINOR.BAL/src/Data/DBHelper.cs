/*
 * Runs SQL through the provider named by the Default connection setting, keeping one lazily
 * created connection per instance. Every Execute overload ends in Run, which uses a transaction's
 * connection when given one and otherwise opens the shared connection just for the call unless it
 * is already open. Callers who want several statements on one connection call OpenConnection first
 * and CloseConnection after.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace VALVINOR.Data
{
    /// <summary>
    /// 数据库访问: 保持一个连接, 调用时若连接关闭则打开, 只关闭自己打开的连接
    /// </summary>
    public class DBHelper
    {
        /// <summary>
        /// Created on first access to Default and reused afterwards.
        /// </summary>
        private static DBHelper _default;
        /// <summary>
        /// Read once from the Default setting's providerName and shared by every instance,
        /// including ones built with another connection string.
        /// </summary>
        private static DbProviderFactory _factory;
        private readonly string _connStr;
        /// <summary>
        /// The one connection this instance reuses; OpenConnection creates it on first use.
        /// </summary>
        private DbConnection _connection;
        private CommandType _commandType = CommandType.Text;
        private StatementFactory _statementFactory;

        /// <summary>
        /// 配置文件中名为 Default 的连接, 其 providerName 决定数据提供程序
        /// </summary>
        public static DBHelper Default
        {
            get
            {
                if (_default == null)
                    _default = new DBHelper(Settings.ConnectionString);
                return _default;
            }
        }

        private static ConnectionStringSettings Settings
        {
            get
            {
                ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["Default"];
                if (settings == null)
                    throw new ConfigurationErrorsException("缺少名为 Default 的连接字符串");
                return settings;
            }
        }

        private static DbProviderFactory Factory
        {
            get
            {
                if (_factory == null)
                    _factory = DbProviderFactories.GetFactory(Settings.ProviderName);
                return _factory;
            }
        }

        public DBHelper(string connStr)
        {
            _connStr = connStr;
        }

        public string ConnStr
        {
            get { return _connStr; }
        }

        /// <summary>
        /// 之后调用的命令类型
        /// </summary>
        public CommandType CommandType
        {
            // The value stays on the instance and applies to every later command, including all
            // users of Default, until changed.
            get { return _commandType; }
            set { _commandType = value; }
        }

        public StatementFactory StatementFactory
        {
            get
            {
                if (_statementFactory == null)
                    _statementFactory = new StatementFactory(Factory);
                return _statementFactory;
            }
        }

        public void OpenConnection()
        {
            if (_connection == null)
            {
                _connection = Factory.CreateConnection();
                _connection.ConnectionString = _connStr;
            }
            if (_connection.State != ConnectionState.Open)
                _connection.Open();
        }

        public void CloseConnection()
        {
            // The connection object is kept, so the next call reopens the same one.
            if (_connection != null && _connection.State != ConnectionState.Closed)
                _connection.Close();
        }

        public DbTransaction BeginTransaction()
        {
            OpenConnection();
            // Run sees the transaction and neither opens nor closes, so the connection stays open
            // until CloseConnection.
            return _connection.BeginTransaction();
        }

        public int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, null, null);
        }

        public int ExecuteNonQuery(string sql, DbTransaction tran)
        {
            return ExecuteNonQuery(sql, null, tran);
        }

        public int ExecuteNonQuery(string sql, DbParameter[] paras)
        {
            return ExecuteNonQuery(sql, paras, null);
        }

        public int ExecuteNonQuery(string sql, DbParameter[] paras, DbTransaction tran)
        {
            return Run(sql, paras, tran, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// 第一行第一列; 没有行时为 null
        /// </summary>
        public object ExecuteScalar(string sql)
        {
            return ExecuteScalar(sql, null);
        }

        public object ExecuteScalar(string sql, DbTransaction tran)
        {
            return Run(sql, null, tran, cmd => cmd.ExecuteScalar());
        }

        public DataSet ExecuteDataSet(string sql)
        {
            return ExecuteDataSet(sql, null, null);
        }

        public DataSet ExecuteDataSet(string sql, DbTransaction tran)
        {
            return ExecuteDataSet(sql, null, tran);
        }

        public DataSet ExecuteDataSet(string sql, DbParameter[] paras)
        {
            return ExecuteDataSet(sql, paras, null);
        }

        private DataSet ExecuteDataSet(string sql, DbParameter[] paras, DbTransaction tran)
        {
            return Run(sql, paras, tran, cmd =>
            {
                // Fill runs the command on the already open connection; Run closes it afterwards
                // only if this call opened it.
                DbDataAdapter adapter = Factory.CreateDataAdapter();
                adapter.SelectCommand = cmd;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            });
        }

        private T Run<T>(string sql, DbParameter[] paras, DbTransaction tran, Func<DbCommand, T> action)
        {
            // With a transaction, its connection is used as is; otherwise opened records whether
            // this call had to open the shared connection.
            DbConnection conn = tran != null ? tran.Connection : null;
            bool opened = false;
            if (conn == null)
            {
                // Example: after the caller's OpenConnection, opened is false and several calls
                // share one open connection; without it, each call opens and closes.
                opened = _connection == null || _connection.State != ConnectionState.Open;
                OpenConnection();
                conn = _connection;
            }
            try
            {
                using (DbCommand cmd = Factory.CreateCommand())
                {
                    cmd.Connection = conn;
                    cmd.Transaction = tran;
                    cmd.CommandText = sql;
                    cmd.CommandType = _commandType;
                    if (paras != null)
                        cmd.Parameters.AddRange(paras);
                    T ret = action(cmd);
                    // Detaches the caller's parameter objects from this command so the same array
                    // can be added to another one.
                    cmd.Parameters.Clear();
                    return ret;
                }
            }
            finally
            {
                // Being in finally, the close also runs when the command throws.
                if (opened)
                    CloseConnection();
            }
        }
    }
}
