// Stand-in for System.Data.SqlServerCe (SQL Server Compact), which does not exist on Linux.
// It hands every call on to SQLite through Mono.Data.Sqlite: "Data Source=<path>" opens <path>
// as a SQLite database file, creating an empty one if the file does not exist yet.
// Only the members that the Database1 table adapters call are here.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Sqlite;

        public SqlCeConnection(string connectionString) { Sqlite = new SqliteConnection(connectionString); }

        public void Open() { Sqlite.Open(); }

        public void Dispose() { Sqlite.Dispose(); }
    }

    public sealed class SqlCeCommand : IDisposable
    {
        readonly SqliteCommand sqlite;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            sqlite = new SqliteCommand(commandText, connection.Sqlite);
            Parameters = new SqlCeParameterCollection(sqlite);
        }

        public SqlCeParameterCollection Parameters { get; }

        public int ExecuteNonQuery() { return sqlite.ExecuteNonQuery(); }

        public object ExecuteScalar() { return sqlite.ExecuteScalar(); }

        public void Dispose() { sqlite.Dispose(); }
    }

    public sealed class SqlCeParameterCollection
    {
        readonly SqliteCommand command;

        internal SqlCeParameterCollection(SqliteCommand command) { this.command = command; }

        public void AddWithValue(string parameterName, object value) { command.Parameters.AddWithValue(parameterName, value); }
    }

    public sealed class SqlCeDataAdapter : IDisposable
    {
        internal readonly SqliteDataAdapter Sqlite;

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
        {
            Sqlite = new SqliteDataAdapter(selectCommandText, selectConnection.Sqlite);
        }

        public int Fill(DataTable dataTable) { return Sqlite.Fill(dataTable); }

        public int Update(DataSet dataSet, string srcTable) { return Sqlite.Update(dataSet, srcTable); }

        public void Dispose() { Sqlite.Dispose(); }
    }

    // Makes the adapter's INSERT, UPDATE and DELETE commands from its SELECT (which must include the primary key).
    public sealed class SqlCeCommandBuilder : IDisposable
    {
        readonly SqliteCommandBuilder sqlite;

        public SqlCeCommandBuilder(SqlCeDataAdapter adapter) { sqlite = new SqliteCommandBuilder(adapter.Sqlite); }

        public void Dispose() { sqlite.Dispose(); }
    }
}
