using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using DorbeVex.Common.Logging;

namespace DorbeVex.Common.DB
{
    /// <summary>
    /// Plain ADO.Net database wrapper
    /// </summary>
    public class Database : IDatabase
    {
        /// <summary>
        /// The database adapter to use with the database.
        /// </summary>
        private readonly IDatabaseAdapter adapter;

        /// <summary>
        /// Initialize a new instance of the <see cref="Database"/> class.
        /// </summary>
        /// <param name="adapter">The database adapter to use with the database.</param>
        public Database(IDatabaseAdapter adapter)
        {
            Guard.AgainstNull(adapter, "adapter");

            this.adapter = adapter;
        }

        /// <summary>
        /// The log mechanism.
        /// </summary>
        private static ILog log = new NullLogger();

        /// <summary>
        /// Gets or Sets the log mechanism.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
        public ILog Log
        {
            get { return log; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                
                log = value;
            }
        }

        /// <summary>
        /// Runs the command on whatever connection it already carries; the caller owns that
        /// connection and must have opened it. Parameters are replaced only when an array is given,
        /// so a null array reuses the parameters already on the command.
        /// </summary>
        public int ExecuteNonQuery(IDbCommand command, params object[] parameters)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            try
            {
                if (parameters != null)
                {
                    // Cleared first so that repeated calls with the same command do not pile up
                    // parameters from earlier runs.
                    command.Parameters.Clear();
                    foreach (object parameter in parameters)
                    {
                        command.Parameters.Add(Named(command, adapter.Parameter(parameter)));
                    }
                }

                return command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The failing SQL and each parameter value are logged before the exception is
                // rethrown unchanged to the caller.
                log.Error(ex, PrepareExMessage(command.CommandText, parameters));
                throw;
            }
        }
        
        /// <summary>
        /// Gets a connection to this database that is not opened.
        /// </summary>
        /// <returns>A connection to this database.</returns>
        public IDbConnection GetNewConnection()
        {
            return adapter.Connection();
        }

        /// <summary>
        /// Executes a database command in bulk/transaction mode using the given connection.
        /// </summary>
        /// <param name="connection">The open database connection to execute the command on.</param>
        /// <returns>An object that, when disposed, will commit or rollback the transaction appropriatly.</returns>
        public IDisposable ExecuteInBulk(IDbConnection connection)
        {
            return adapter.InBulk(connection);
        }

        #region Implementation of IDatabase

        /// <summary>
        /// Executes a SQL query against the database and returns its value.
        /// </summary>
        /// <param name="sql">The sql query to execute.</param>
        /// <param name="parameters">The parameters if any. If the item is a string and its length is greater than 4000 characters it will be converted to a text area.</param>
        /// <returns>The first matching row. Null if no rows are returned.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sql"/> is a null reference (Nothing in Visual Basic).</exception>
        public DatabaseRow ExecuteQueryOne(string sql, params object[] parameters)
        {
            // Passing true makes Exec stop after the first row, so the rest of the result set is
            // never read.
            List<DatabaseRow> list = Exec(sql, true, parameters);

            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Returns the first record with the matching key or null if no records are found.
        /// </summary>
        /// <param name="table">The table name, this value cannot be null or empty.</param>
        /// <param name="pkName">The name of the primary key column, this value cannot be null or empty.</param>
        /// <param name="pkValue">The is the value of the primary key column to query by.</param>
        /// <returns>A row containing the values from the found record or null if no records are found.</returns>
        public DatabaseRow ExecuteOne(string table, string pkName, object pkValue)
        {
            // Table and key names are formatted straight into the SQL text and only the key value
            // is bound as a parameter, so the names must come from code and not from input.
            string sql = string.Format("SELECT * FROM {0} WHERE {1} = ?", table, pkName);

            List<DatabaseRow> list = Exec(sql, true, new object[] { pkValue });

            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Queries the database for the number of rows with the given value.
        /// </summary>
        /// <param name="table">The table containing the row.</param>
        /// <param name="pkName">The name of the primary key field in the <paramref name="table"/>.</param>
        /// <param name="pkValue">The value of the field.</param>
        /// <returns>The number of matching rows.</returns>
        public int GetRowCount(string table, string pkName, object pkValue)
        {
            string sql = string.Format("SELECT COUNT(*) FROM {0} WHERE {1} = ?", table, pkName);

            // A COUNT that cannot be converted to int is logged by Process and comes back as 0
            // rather than throwing.
            return ExecuteScalar<int>(sql, pkValue);
        }

        /// <summary>
        /// Queries the database and returns the row count.
        /// </summary>
        /// <param name="table">The table containing the row.</param>
        /// <returns>The number of rows in the table.</returns>
        public int GetRowCount(string table)
        {
            return ExecuteScalar<int>(string.Format("SELECT COUNT(*) FROM {0}", table));
        }

        /// <summary>
        /// Returns the last inserted id of a table.
        /// </summary>
        /// <typeparam name="T">The ID column type.</typeparam>
        /// <param name="table">The table to select the max ID from.</param>
        /// <returns>The max value of the ID column.</returns>
        public T GetRowID<T>(string table)
        {
            return ExecuteScalar<T>(adapter.RowIDQuery(table));
        }

        /// <summary>
        /// Determines if a column exist on a certain table.
        /// </summary>
        /// <param name="tableName">Table name containing the column.</param>
        /// <param name="columnName">Column name to check if exist.</param>
        /// <returns>True if the column exist, otherwise false.</returns>
        public bool ColumnExists(string tableName, string columnName)
        {
            return adapter.ColumnExists(tableName, columnName);
        }

        /// <summary>
        /// Executes a command against the database.
        /// </summary>
        /// <param name="sql">The sql command to execute.</param>
        /// <returns>The number of rows affected.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sql"/> is a null reference (Nothing in Visual Basic).</exception>
        public int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, null);
        }

        /// <summary>
        /// Executes a collection of SQL commands one after another on a single connection.
        /// </summary>
        /// <param name="sqlStrings">Collection of SQL commands</param>
        /// <returns>Number of rows affected by the last command.</returns>
        public int ExecuteNonQuery(string[] sqlStrings)
        {
            // Stays 0 when the array is empty or every command fails.
            int rows = 0;
            using (IDbConnection connection = GetNewConnection())
            {
                try
                {
                    connection.Open();
                }
                catch(Exception ex)
                {
                    // The message is logged as given, so the "{0}" placeholder appears literally.
                    Log.Error(ex,"Unable to open database connection: {0}");
                    throw;
                }

                // The commands run one at a time with no transaction, so commands that succeeded
                // are not undone when a later one fails.
                foreach (string sql in sqlStrings)
                {
                    try
                    {
                        IDbCommand command = connection.CreateCommand();
                        command.CommandText = sql;
                        rows = command.ExecuteNonQuery();
                    }
                    catch(Exception ex)
                    {
                        // Each failure is logged and skipped, and the loop moves on to the next
                        // command; the caller only sees the row count of the last command that
                        // succeeded.
                        log.Error(ex, "Error executing sql: {0}", sql);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Executes a command against the database.
        /// </summary>
        /// <param name="sql">The sql command to execute.</param>
        /// <param name="parameters">The parameters if any. If the item is a string and its length is greater than 4000 characters it will be converted to a text area.</param>
        /// <returns>The number of rows affected.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sql"/> is a null reference (Nothing in Visual Basic).</exception>
        public int ExecuteNonQuery(string sql, params object[] parameters)
        {
            try
            {
                // Each call gets its own connection, which is disposed before returning, so
                // nothing stays open between calls.
                using (IDbConnection connection = GetNewConnection())
                {
                    IDbCommand command = connection.CreateCommand();
                    command.CommandText = sql;

                    if (parameters != null)
                    {
                        foreach (object param in parameters)
                        {
                            command.Parameters.Add(adapter.Parameter(param));
                        }
                    }

                    // Opened only after the command is fully built, so the connection is held open
                    // for as little time as possible.
                    connection.Open();

                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, PrepareExMessage(sql, parameters));
                throw;
            }
        }
        
        /// <summary>
        /// Executes a SQL query against the database and returns all the rows in the results.
        /// </summary>
        /// <param name="sql">The sql query to execute.</param>
        /// <returns>A collection of rows retrieved from the database.</returns>
        /// <remarks>The results are loaded into memory.</remarks>
        /// <exception cref="ArgumentNullException"><paramref name="sql"/> is a null reference (Nothing in Visual Basic).</exception>
        public List<DatabaseRow> ExecuteQuery(string sql)
        {
            return Exec(sql, false, null);
        }

        /// <summary>
        /// Executes a SQL query against the database and returns all the rows in the results.
        /// </summary>
        /// <param name="sql">The sql query to execute.</param>
        /// <param name="parameters">The parameters if any.</param>
        /// <returns>A collection of rows retrieved from the database.</returns>
        /// <remarks>The results are loaded into memory.</remarks>
        /// <exception cref="ArgumentNullException"><paramref name="sql"/> is a null reference (Nothing in Visual Basic).</exception>
        public List<DatabaseRow> ExecuteQuery(string sql, params object[] parameters)
        {
            return Exec(sql, false, parameters);
        }

        /// <summary>
        /// Executes a SQL query against the database and returns all the rows in the results.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <param name="parameters">The parameters if any. When given, they replace the parameters already on the command.</param>
        /// <returns>A collection of rows retrieved from the database.</returns>
        /// <remarks>The results are streamed as needed, this function will not buffer the results in memory. So unless they are needed immediately or that enumerable is not GCed then they will not be held in memory.</remarks>
        public IEnumerable<DatabaseRow> ExecuteReader(IDbCommand command, params object[] parameters)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (parameters != null)
            {
                // Existing parameters are kept when the array is null and replaced when one is
                // given.
                command.Parameters.Clear();
                foreach (object parameter in parameters)
                {
                    command.Parameters.Add(Named(command, adapter.Parameter(parameter)));
                }
            }

            using (IDataReader reader = command.ExecuteReader())
            {
                if (reader == null)
                {
                    yield break;
                }

                while (reader.Read())
                {
                    // Field names are matched case-insensitively. A result with two columns of the
                    // same name makes Add throw, which stops the enumeration.
                    Dictionary<string, object> dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; ++i)
                    {
                        object value = reader[i];
                        string name = reader.GetName(i);
                        dictionary.Add(name, value);
                    }

                    yield return new DatabaseRow(dictionary);
                }
            }
        }

        #region Queries

        /// <summary>
        /// Executes a SQL query and returns the first column of the first row converted to <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type to convert the result to.</typeparam>
        /// <param name="sql">The sql query to execute.</param>
        /// <returns>The converted value, or the default of <typeparamref name="T"/> if there is none.</returns>
        public T ExecuteScalar<T>(string sql)
        {
            return ExecuteScalar<T>(sql, null);
        }

        /// <summary>
        /// Unlike the other command overloads, this one always clears the parameters, so passing
        /// null runs the command with no parameters at all.
        /// </summary>
        public T ExecuteScalar<T>(IDbCommand command, params object[] parameters)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            try
            {
                command.Parameters.Clear();
                if (parameters != null)
                {
                    foreach (object parameter in parameters)
                    {
                        command.Parameters.Add(Named(command, adapter.Parameter(parameter)));
                    }
                }

                return Process<T>(command.ExecuteScalar());

            }
            catch (Exception ex)
            {
                log.Error(ex, PrepareExMessage(command.CommandText, parameters));
                throw;
            }
        }

        /// <summary>
        /// Opening the connection and running the query are inside the try, so only those failures
        /// are logged here; a failure while building the command propagates without a log entry.
        /// </summary>
        public T ExecuteScalar<T>(string sql, params object[] parameters)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                IDbCommand command = connection.CreateCommand();
                command.CommandText = sql;

                if (parameters != null)
                {
                    foreach (object param in parameters)
                    {
                        command.Parameters.Add(adapter.Parameter(param));
                    }
                }

                try
                {
                    connection.Open();
                    return Process<T>(command.ExecuteScalar());
                }
                catch (Exception ex)
                {
                    log.Error(ex, PrepareExMessage(sql, parameters));
                    throw;
                }
            }
        }

        /// <summary>
        /// Both null and DBNull become default(T). For example, a MAX over an empty table returns
        /// DBNull and comes back as 0 for int.
        /// </summary>
        private T Process<T>(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return default(T);
            }

            try
            {
                // The value is converted rather than cast because providers may return a different
                // numeric type; for example, a COUNT returned as a 64-bit integer is converted to
                // int here.
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
            catch (Exception ex)
            {
                // A failed conversion is logged and swallowed, so the caller receives default(T)
                // and cannot tell it apart from an empty result.
                log.Error(ex, "Cannot convert type `{0}` to type `{1}`", value, typeof(T).Name);
            }

            return default(T);
        }

        /// <summary>
        /// Executes a SQL query on a new connection and streams the rows of the results.
        /// </summary>
        /// <param name="sql">The sql query to execute.</param>
        /// <param name="parameters">The parameters if any.</param>
        /// <returns>A collection of rows retrieved from the database.</returns>
        public IEnumerable<DatabaseRow> ExecuteReader(string sql, params object[] parameters)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                IDbCommand command = connection.CreateCommand();
                command.CommandText = sql;

                if (parameters != null)
                {
                    foreach (object param in parameters)
                    {
                        command.Parameters.Add(adapter.Parameter(param));
                    }
                }

                connection.Open();
                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader == null)
                    {
                        yield break;
                    }

                    while (reader.Read())
                    {
                        Dictionary<string, object> dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; ++i)
                        {
                            object value = reader[i];
                            string name = reader.GetName(i);
                            dictionary.Add(name, value);
                        }

                        yield return new DatabaseRow(dictionary);
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// The implementation for the exec methods.
        /// </summary>
        /// <param name="sql">The sql to run</param>
        /// <param name="expectsSingleItem">True if should return a single item.</param>
        /// <param name="parameters">The parameters</param>
        /// <returns>A list</returns>
        private List<DatabaseRow> Exec(string sql, bool expectsSingleItem, object[] parameters)
        {
            List<DatabaseRow> finalResults = new List<DatabaseRow>();
            try
            {
                using (IDbConnection connection = GetNewConnection())
                {
                    IDbCommand command = connection.CreateCommand();
                    command.CommandText = sql;

                    if (parameters != null)
                    {
                        foreach (object param in parameters)
                        {
                            command.Parameters.Add(adapter.Parameter(param));
                        }
                    }

                    connection.Open();

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        // When the reader is null, an empty list is returned and no error is
                        // raised.
                        if (reader == null)
                        {
                            return finalResults;
                        }

                        while (reader.Read())
                        {
                            Dictionary<string, object> dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            for (int i = 0; i < reader.FieldCount; ++i)
                            {
                                object value = reader[i];
                                string name = reader.GetName(i);
                                dictionary.Add(name, value);
                            }

                            finalResults.Add(new DatabaseRow(dictionary));

                            if (expectsSingleItem)
                            {
                                // Returning here leaves the using blocks, which disposes both the
                                // reader and the connection.
                                return finalResults;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, PrepareExMessage(sql, parameters));
                throw;
            }

            return finalResults;
        }

        #endregion

        /// <summary>
        /// Values are given in order: a parameter takes the name of the placeholder at its place in
        /// the command's SQL (e.g. @name or :path); one for "?" keeps no name.
        /// </summary>
        private static IDataParameter Named(IDbCommand command, IDataParameter parameter)
        {
            MatchCollection names = Regex.Matches(command.CommandText, @"[@:$]\w+");
            if (command.Parameters.Count < names.Count)
                parameter.ParameterName = names[command.Parameters.Count].Value;
            return parameter;
        }

        /// <summary>
        /// Prepares an exception log message about the SQL and parameters.
        /// </summary>
        /// <param name="sql">The SQL executed</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The exception log message.</returns>
        private string PrepareExMessage(string sql, object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Error executing sql command: \"{0}\"", sql);
            if (parameters == null || parameters.Length == 0)
            {
                sb.Append(" with no parameters.");
                return sb.ToString();
            }

            foreach (object value in parameters)
            {
                // Each value is formatted with ToString, so a byte array appears only as its type
                // name. For example, the parameters (5, "a") log as: with parameter of `Int32`
                // value: 5 with parameter of `String` value: a.
                sb.AppendFormat(" with parameter of `{0}` value: {1}", value == null ? "null" : value.GetType().Name, value);
            }

            return sb.ToString();
        }
    }
}
