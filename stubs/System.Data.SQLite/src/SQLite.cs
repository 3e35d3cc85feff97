// Stand-in for System.Data.SQLite (not served for Mono/Linux): the classes and members the parts use, each handing on
// to Mono's Mono.Data.Sqlite (which loads the system's libsqlite3).
using System;
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SQLiteConnection(string connectionString) { Inner = new SqliteConnection(connectionString); }

        public void Open() => Inner.Open();

        public void Dispose() => Inner.Dispose();
    }

    public sealed class SQLiteCommand : IDisposable
    {
        internal readonly SqliteCommand Inner;

        public SQLiteCommand(SQLiteConnection connection) { Inner = new SqliteCommand(connection.Inner); Parameters = new SQLiteParameterCollection(Inner); }

        public SQLiteCommand(string commandText, SQLiteConnection connection) : this(connection) { CommandText = commandText; }

        public CommandType CommandType { get => Inner.CommandType; set => Inner.CommandType = value; }

        public string CommandText { get => Inner.CommandText; set => Inner.CommandText = value; }

        public SQLiteParameterCollection Parameters { get; }

        public SQLiteDataReader ExecuteReader() => new SQLiteDataReader(Inner.ExecuteReader());

        public int ExecuteNonQuery() => Inner.ExecuteNonQuery();

        public void Dispose() => Inner.Dispose();
    }

    public sealed class SQLiteParameter
    {
        internal readonly SqliteParameter Inner;

        public SQLiteParameter(string parameterName, object value) { Inner = new SqliteParameter(parameterName, value); }
    }

    public sealed class SQLiteParameterCollection
    {
        private readonly SqliteCommand _command;

        internal SQLiteParameterCollection(SqliteCommand command) { _command = command; }

        public SQLiteParameter Add(SQLiteParameter parameter)
        {
            _command.Parameters.Add(parameter.Inner);
            return parameter;
        }
    }

    public sealed class SQLiteDataReader : IDisposable
    {
        private readonly SqliteDataReader _inner;

        internal SQLiteDataReader(SqliteDataReader inner) { _inner = inner; }

        public object this[string name] => _inner[name];

        public bool Read() => _inner.Read();

        public void Dispose() => _inner.Dispose();
    }
}
