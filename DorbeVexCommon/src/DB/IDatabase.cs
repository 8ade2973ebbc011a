/*
 * Declares the database contract used across the program, a factory returning three IDatabase
 * instances, and an adapter contract, then gives inert implementations for the case without a
 * database file. NullConnectionDatabase answers every call without touching storage: counts and
 * affected-row numbers are 0, single rows are null, row lists are new empty lists, and scalars are
 * default(T). NullCommand plays the same part at the ADO.NET command level, with a parameter
 * collection that stores added items by position but finds none by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace DorbeVex.Common.DB
{
    public interface IDatabase
    {
        int ExecuteNonQuery(IDbCommand command, params object[] parameters);
        IDbConnection GetNewConnection();
        IDisposable ExecuteInBulk(IDbConnection connection);
        DatabaseRow ExecuteQueryOne(string sql, params object[] parameters);
        DatabaseRow ExecuteOne(string table, string pkName, object pkValue);
        int GetRowCount(string table, string pkName, object pkValue);
        int GetRowCount(string table);
        T GetRowID<T>(string table);
        bool ColumnExists(string tableName, string columnName);
        /// <summary>
        /// By C# overload resolution, a call with only a SQL string binds to this overload rather
        /// than the params one below; the same holds for ExecuteQuery and ExecuteScalar.
        /// </summary>
        int ExecuteNonQuery(string sql);
        int ExecuteNonQuery(string[] sqlStrings);
        int ExecuteNonQuery(string sql, params object[] parameters);
        List<DatabaseRow> ExecuteQuery(string sql);
        List<DatabaseRow> ExecuteQuery(string sql, params object[] parameters);
        IEnumerable<DatabaseRow> ExecuteReader(IDbCommand command, params object[] parameters);
        T ExecuteScalar<T>(string sql);
        T ExecuteScalar<T>(IDbCommand command, params object[] parameters);
        T ExecuteScalar<T>(string sql, params object[] parameters);
        IEnumerable<DatabaseRow> ExecuteReader(string sql, params object[] parameters);
    }

    public interface IDatabaseFactory
    {
        IDatabase NewConfigDatabase();
        IDatabase NewRecoverDatabase();
        IDatabase NewProtectDatabase();
    }

    public interface IDatabaseAdapter
    {
        IDbConnection Connection();
        IDataParameter Parameter(object value);
        bool ColumnExists(string table, string column);
        IDisposable InBulk(IDbConnection connection);
        string RowIDQuery(string tableName);
    }

    /// <summary>
    /// A database with no file, used while no user is known: queries return no rows and
    /// commands change nothing.
    /// </summary>
    public class NullConnectionDatabase : IDatabase
    {
        public int ExecuteNonQuery(IDbCommand command, params object[] parameters) { return 0; }
        /// <summary>
        /// Each call makes a new NullConnection, and ExecuteInBulk below returns one too, so the
        /// value disposed at the end of a bulk scope is a fresh object unrelated to the connection
        /// passed in.
        /// </summary>
        public IDbConnection GetNewConnection() { return new NullConnection(); }
        public IDisposable ExecuteInBulk(IDbConnection connection) { return new NullConnection(); }
        /// <summary>
        /// This returns null, not an empty row, so callers of the single-row methods must check for
        /// null, while the list methods below give empty lists.
        /// </summary>
        public DatabaseRow ExecuteQueryOne(string sql, params object[] parameters) { return null; }
        public DatabaseRow ExecuteOne(string table, string pkName, object pkValue) { return null; }
        public int GetRowCount(string table, string pkName, object pkValue) { return 0; }
        public int GetRowCount(string table) { return 0; }
        /// <summary>
        /// default(T) is 0 for a numeric id and null for a reference type.
        /// </summary>
        public T GetRowID<T>(string table) { return default(T); }
        public bool ColumnExists(string tableName, string columnName) { return false; }
        public int ExecuteNonQuery(string sql) { return 0; }
        public int ExecuteNonQuery(string[] sqlStrings) { return 0; }
        public int ExecuteNonQuery(string sql, params object[] parameters) { return 0; }
        /// <summary>
        /// A new list is made on each call, so a caller that adds to it changes no shared state.
        /// </summary>
        public List<DatabaseRow> ExecuteQuery(string sql) { return new List<DatabaseRow>(); }
        public List<DatabaseRow> ExecuteQuery(string sql, params object[] parameters) { return new List<DatabaseRow>(); }
        /// <summary>
        /// An empty array, so enumerating it yields nothing.
        /// </summary>
        public IEnumerable<DatabaseRow> ExecuteReader(IDbCommand command, params object[] parameters) { return new DatabaseRow[0]; }
        public T ExecuteScalar<T>(string sql) { return default(T); }
        public T ExecuteScalar<T>(IDbCommand command, params object[] parameters) { return default(T); }
        public T ExecuteScalar<T>(string sql, params object[] parameters) { return default(T); }
        public IEnumerable<DatabaseRow> ExecuteReader(string sql, params object[] parameters) { return new DatabaseRow[0]; }
    }

    /// <summary>
    /// The command of a <see cref="NullConnection"/>: it reads no rows and changes nothing.
    /// </summary>
    public class NullCommand : IDbCommand
    {
        /// <summary>
        /// Each command creates its own collection, so parameters added to one command stay with
        /// that command.
        /// </summary>
        private readonly IDataParameterCollection parameters = new NullParameters();

        public void Dispose() { }
        public void Prepare() { }
        public void Cancel() { }
        /// <summary>
        /// This is the one member that makes a real provider object, a new SQLiteParameter, so a
        /// caller can still set its value and add it to Parameters.
        /// </summary>
        public IDbDataParameter CreateParameter() { return new System.Data.SQLite.SQLiteParameter(); }
        public int ExecuteNonQuery() { return 0; }
        /// <summary>
        /// The reader runs over a new DataTable with no columns and no rows, so the first Read
        /// returns false.
        /// </summary>
        public IDataReader ExecuteReader() { return new DataTable().CreateDataReader(); }
        /// <summary>
        /// The behavior argument is ignored.
        /// </summary>
        public IDataReader ExecuteReader(CommandBehavior behavior) { return ExecuteReader(); }
        /// <summary>
        /// ExecuteScalar is null here, while NullConnectionDatabase's scalar methods give
        /// default(T).
        /// </summary>
        public object ExecuteScalar() { return null; }
        public IDbConnection Connection { get; set; }
        public IDbTransaction Transaction { get; set; }
        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public CommandType CommandType { get; set; }
        public IDataParameterCollection Parameters { get { return parameters; } }
        public UpdateRowSource UpdatedRowSource { get; set; }

        /// <summary>
        /// Positional members such as Add, Count and the int indexer come from ArrayList and work;
        /// every lookup by name behaves as if the name were absent.
        /// </summary>
        private sealed class NullParameters : ArrayList, IDataParameterCollection
        {
            public object this[string parameterName] { get { return null; } set { } }
            public bool Contains(string parameterName) { return false; }
            public int IndexOf(string parameterName) { return -1; }
            public void RemoveAt(string parameterName) { }
        }
    }
}
