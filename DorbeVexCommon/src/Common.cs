/*
 * Provides shared plumbing: an XML-backed key/value settings store with typed getters, a SQLite
 * adapter that hands out connections, parameters, column checks and bulk transactions, and a small
 * conditional-throw helper. LoadFromXml fills a hashtable that GetSetting reads under a static
 * lock, and every typed getter goes through GetSetting, so a missing or unparsable value falls
 * back to a default instead of throwing. The adapter builds a new connection from its formatted
 * connection string on each call. InBulk runs a begin statement on a caller-supplied connection,
 * and disposing the returned object runs the commit statement.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Drawing;
using System.Globalization;
using log4net;

[DefaultMember("Item")]
internal sealed class XmlConfigStore {
    /// <summary>
    /// Filled by LoadFromXml. A later item with the same name overwrites an earlier one, and a
    /// value can be null when its value attribute is absent.
    /// </summary>
    private Hashtable settings = new Hashtable();

    protected internal XmlConfigStore() {
    }
    
    /// <summary>
    /// Static, so the lock is shared by every instance of the store, not held per instance.
    /// </summary>
    private static readonly object SyncRoot = new Object();
    protected internal string GetSetting(string key) {
        // A missing key yields an empty string, and so does a stored null through ToStringOrEmpty;
        // callers never receive null.
        string value = string.Empty;
        Monitor.Enter(SyncRoot);
        try {
            if (this.settings.ContainsKey(key))
                value = ToStringOrEmpty(settings[key]);
        } finally {
            Monitor.Exit(SyncRoot);
        }
        return value;
    }

    private static string ToStringOrEmpty(object item) {
        string text = string.Empty;
        if (item != null)
            text = item.ToString();
        return text;
    }

    protected internal bool GetBool(string key) {
        bool value;
        // bool.TryParse accepts only "true" or "false", ignoring case; an empty, missing or other
        // value gives false.
        if (!bool.TryParse(GetSetting(key), out value))
            value = false;
        return value;
    }

    protected internal int GetInt(string key) {
        int value;
        // On failure TryParse leaves 0, so a missing key, "abc" or "12.5" all return 0.
        int.TryParse(GetSetting(key), out value);
        return value;
    }

    protected internal ulong GetULong(string key) {
        ulong value;
        ulong.TryParse(GetSetting(key), out value);
        return value;
    }

    protected internal long GetLong(string key) {
        long value;
        long.TryParse(GetSetting(key), out value);
        return value;
    }

    protected internal decimal GetDecimal(string key) {
        decimal value;
        // Parses with the culture named by DefaultCulture rather than the current thread culture,
        // so separators follow that culture; NumberStyles.Number allows a sign, thousands
        // separators and a decimal point.
        if (!decimal.TryParse(GetSetting(key), NumberStyles.Number, CultureInfo.CreateSpecificCulture(DorbeVex.Common.Resources.DefaultCulture), out value))
            value = 0m;
        return value;
    }

    protected internal Color GetColor(string key) {
        // An unknown or empty name does not throw; FromName returns a color whose ARGB components
        // are all zero.
        return Color.FromName(GetSetting(key));
    }

    protected internal bool LoadFromXml(string path) {
        XmlDocument document = new XmlDocument();
        // With no resolver, external DTDs and entities are not fetched while loading.
        document.XmlResolver = null;
        try {
            document.Load(path);
            // Only the first element with the root tag is read; if there is none, nothing is
            // added.
            XmlNode root = document.GetElementsByTagName(DorbeVex.Common.Resources.StandardConfigFile_Element).Item(0);
            if (root != null) {
                XmlNodeReader reader = new XmlNodeReader(root);
                try {
                    while (reader.Read()) {
                        if (reader.NodeType == XmlNodeType.Element) {
                            // The reader walks every descendant of the root, so item elements
                            // count at any depth.
                            if (reader.Name == DorbeVex.Common.Resources.StandardConfigFile_ItemElement) {
                                string name = reader.GetAttribute(DorbeVex.Common.Resources.StandardConfigFile_ItemElement_Name);
                                string value = reader.GetAttribute(DorbeVex.Common.Resources.StandardConfigFile_ItemElement_Value);
                                // Items with no name attribute are skipped.
                                if (name != null)
                                    this.settings[name] = value;
                            }
                        }
                    }
                } finally {
                    reader.Dispose();
                }
            }
        } catch (Exception ex) {
            DorbeVex.Common.SysLog.Error(ex, DorbeVex.Common.Resources.MB_ConfigurationFileErrorText);
            // Logged first, then rethrown with its original stack.
            throw;
        }
        // True when the store holds any setting, including ones kept from earlier loads, since the
        // table is never cleared.
        return this.settings.Count > 0;
    }
}

#region SQLite

internal sealed class SqliteDatabaseAdapter : DorbeVex.Common.DB.IDatabaseAdapter {
    private readonly string connectionString;

    public SqliteDatabaseAdapter(string databasePath) {
        DorbeVex.Common.Guard.AgainstNullOrEmpty(databasePath, DorbeVex.Common.Resources.Exceptions_SQLiteAdapter_Connection_Param_Connection);
        this.connectionString = string.Format(DorbeVex.Common.Resources.DB_Connection_String_SQLite, databasePath);
    }

    public IDbConnection Connection() {
        return new SQLiteConnection(this.connectionString);
    }

    public IDataParameter Parameter(object value) {
        SQLiteParameter parameter = new SQLiteParameter();
        parameter.Value = value;
        return parameter;
    }

    public bool ColumnExists(string table, string column) {
        if (string.IsNullOrEmpty(table))
            throw new ArgumentNullException(DorbeVex.Common.Resources.Exceptions_SQLiteAdapter_ColumnExists_Param_Table);
        if (string.IsNullOrEmpty(column))
            throw new ArgumentNullException(DorbeVex.Common.Resources.Exceptions_SQLiteAdapter_ColumnExists_Param_Column);
        // The table name is formatted into SQL text, so quotes and semicolons are rejected first;
        // the column is only compared, never embedded.
        EnsureSafeIdentifier(table);
        using (IDbConnection conn = this.Connection()) {
            conn.Open();
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = string.Format(DorbeVex.Common.Resources.DB_ColumnExists_SQLite, table);
            using (IDataReader reader = cmd.ExecuteReader()) {
                while (reader.Read()) {
                    // Matches each returned row's column-name field, ignoring case, and stops at
                    // the first hit.
                    if (column.Equals(reader[DorbeVex.Common.Resources.DB_ColumnName_SQLite].ToString(), StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
        }
        return false;
    }

    public IDisposable InBulk(IDbConnection connection) {
        // The connection stays owned by the caller; this object only brackets work on it.
        return new BulkTransaction(connection);
    }

    public string RowIDQuery(string tableName) {
        if (string.IsNullOrEmpty(tableName))
            throw new ArgumentNullException(DorbeVex.Common.Resources.Exceptions_SQLiteAdapter_RowIDQuery_Param_TableName);
        EnsureSafeIdentifier(tableName);
        return string.Format(DorbeVex.Common.Resources.DB_Query_RowID_SQLite, tableName);
    }

    private static void EnsureSafeIdentifier(string name) {
        if (name.IndexOfAny(new[] { '\'', '"', ';' }) >= 0)
            throw new ArgumentException("Invalid table name.");
    }

    private sealed class BulkTransaction : IDisposable {
        private readonly IDbConnection connection;
        public BulkTransaction(IDbConnection connection) {
            if (connection == null)
                throw new ArgumentNullException(DorbeVex.Common.Resources.Exceptions_SQLiteAdapater_Connection_Param_DBConnection);
            this.connection = connection;
            // A closed connection is opened here, and Dispose does not close it again.
            if (connection.State != ConnectionState.Open)
                connection.Open();
            IDbCommand cmd = connection.CreateCommand();
            cmd.CommandText = DorbeVex.Common.Resources.DB_BulkInsert_SQLite_Begin;
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Each call runs the commit statement on the same connection.
        /// </summary>
        public void Dispose() {
            IDbCommand cmd = this.connection.CreateCommand();
            cmd.CommandText = DorbeVex.Common.Resources.DB_BulkInsert_SQLite_Commit;
            cmd.ExecuteNonQuery();
        }
    }
}

#endregion

namespace DorbeVex.Common {
    public class Act {
        private readonly bool shouldThrow;
        internal Act(bool shouldThrow) {
            this.shouldThrow = shouldThrow;
        }
        /// <summary>
        /// Activator.CreateInstance needs TException to have a public constructor taking one
        /// string, or the call itself throws.
        /// </summary>
        public void With<TException>(string message) where TException: Exception {
            if (this.shouldThrow)
                throw (TException) Activator.CreateInstance(typeof (TException), message);
        }
    }
}
