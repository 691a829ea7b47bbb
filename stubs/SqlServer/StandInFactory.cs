// Stand-in for SQL Server's ADO.NET provider (SQL Server can't be had here). Connections, parameters
// and data go to MariaDB through MySqlConnector; two things of SQL Server are added: a stored-procedure
// call may omit a declared parameter (here the omitted parameter is passed as NULL), and a date-time
// sent as text is converted (here a text parameter that is exactly a date-time in the current
// culture's general format is passed as a date-time; MariaDB would store a zero date).
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using MySqlConnector;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection() { return new MySqlConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new MySqlParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new MySqlConnectionStringBuilder(); }
    }

    /// <summary>
    /// This adapter declares nothing of its own, so it lacks the RowUpdating and RowUpdated events
    /// and the typed commands that SqlDataAdapter adds over DbDataAdapter.
    /// </summary>
    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }

    public sealed class StandInCommand : DbCommand
    {
        private readonly MySqlCommand _inner = new MySqlCommand();

        public override string CommandText { get { return _inner.CommandText; } set { _inner.CommandText = value; } }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }
        public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection DbConnection { get { return _inner.Connection; } set { _inner.Connection = (MySqlConnection)value; } }
        protected override DbTransaction DbTransaction { get { return _inner.Transaction; } set { _inner.Transaction = (MySqlTransaction)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }

        public override void Cancel() { _inner.Cancel(); }
        public override void Prepare() { _inner.Prepare(); }
        protected override DbParameter CreateDbParameter() { return _inner.CreateParameter(); }
        public override int ExecuteNonQuery() { AddOmittedParameters(); PassDateTexts(); return _inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { AddOmittedParameters(); PassDateTexts(); return _inner.ExecuteScalar(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { AddOmittedParameters(); PassDateTexts(); return _inner.ExecuteReader(behavior); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }

        private void PassDateTexts()
        {
            foreach (MySqlParameter p in _inner.Parameters)
            {
                DateTime date;
                if (p.Value is string && DateTime.TryParseExact((string)p.Value, "G", CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                    p.Value = date;
            }
        }

        private void AddOmittedParameters()
        {
            if (_inner.CommandType != CommandType.StoredProcedure)
                return;
            using (MySqlCommand query = new MySqlCommand("select PARAMETER_NAME from information_schema.PARAMETERS where SPECIFIC_SCHEMA = database() and SPECIFIC_NAME = @name and PARAMETER_MODE is not null", _inner.Connection, _inner.Transaction))
            {
                query.Parameters.AddWithValue("@name", _inner.CommandText);
                using (MySqlDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string name = reader.GetString(0);
                        if (!_inner.Parameters.Contains(name) && !_inner.Parameters.Contains("@" + name))
                            _inner.Parameters.AddWithValue("@" + name, System.DBNull.Value);
                    }
                }
            }
        }
    }
}
