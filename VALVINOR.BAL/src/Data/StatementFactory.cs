/*
 * Creates provider parameters for SQL text through the DbProviderFactory given at construction.
 * Names get the "@" prefix that the SQL placeholders use, null values become DBNull, and int is
 * the only type that gets an explicit DbType.
 */
using System;
using System.Data.Common;

namespace VALVINOR.Data
{
    /// <summary>
    /// 生成数据提供程序的参数
    /// </summary>
    public class StatementFactory
    {
        private readonly DbProviderFactory _factory;

        public StatementFactory(DbProviderFactory factory)
        {
            _factory = factory;
        }

        public string BuildParameterName(string name)
        {
            return "@" + name;
        }

        public DbParameter AdjastParameter(string name, Type type, object value)
        {
            DbParameter p = _factory.CreateParameter();
            p.ParameterName = BuildParameterName(name);
            p.Value = value ?? DBNull.Value;
            if (type == typeof(int))
                p.DbType = System.Data.DbType.Int32;
            return p;
        }

        public DbParameter[] AdjastParameters(string[] names, Type[] types, object[] values)
        {
            DbParameter[] paras = new DbParameter[names.Length];
            // Names, types and values are matched by index, so types and values must be at least
            // as long as names.
            for (int i = 0; i < names.Length; i++)
                paras[i] = AdjastParameter(names[i], types[i], values[i]);
            return paras;
        }
    }
}
