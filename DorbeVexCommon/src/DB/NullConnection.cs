using System.Data;

namespace DorbeVex.Common.DB
{
    /// <summary>
    /// Connection to a null database
    /// </summary>
    public class NullConnection : IDbConnection
    {
        /// <summary>
        /// The connection string value.
        /// </summary>
        private string connectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="NullConnection" /> class.
        /// </summary>
        public NullConnection()
        {
        }

        /// <summary>
        /// Dispose this object
        /// </summary>
        public void Dispose()
        {
        }

        #region Implementation of System.Data.IDbConnection

        /// <summary>
        /// Begins the database transaction.
        /// </summary>
        /// <returns>
        /// Null
        /// </returns>
        public IDbTransaction BeginTransaction()
        {
            return null;
        }

        /// <summary>
        /// Begins the database transaction.
        /// </summary>
        /// <param name="il">The il.</param>
        /// <returns>Null</returns>
        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            return null;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        public void ChangeDatabase(string databaseName)
        {
        }

        /// <summary>
        /// Creates the command.
        /// </summary>
        /// <returns>An empty <see cref="NullCommand"/> object</returns>
        public IDbCommand CreateCommand()
        {
            // Returns a fresh NullCommand each time; no state is shared between commands.
            return new NullCommand();
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void Open()
        {
        }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        /// <summary>
        /// Always -1.
        /// </summary>
        public int ConnectionTimeout
        {
            get { return -1; }
        }

        /// <summary>
        /// Always empty.
        /// </summary>
        public string Database
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Always closed.
        /// </summary>
        public ConnectionState State
        {
            // Always reports Closed, even after Open has been called.
            get { return ConnectionState.Closed; }
        }

        #endregion
    }
}
