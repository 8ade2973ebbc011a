/*
 * Supplies the table-creating SQL for the recover database.
 * SqliteDatabaseFactory.NewRecoverDatabase uses it only when a user name set a file name. Generate
 * runs it in a single ExecuteNonQuery when that file is missing or empty.
 */
namespace DorbeVex.Common.DB.Schemas
{
    /// <summary>
    /// Recovery database schema
    /// </summary>
    public class DbSchemaRecover : DbSchema
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DbSchemaRecover"/> class.
        /// </summary>
        public DbSchemaRecover()
        {
        }

        /// <summary>
        /// Gets the SQL to create the table.
        /// </summary>
        /// <value>The SQL.</value>
        protected override string Sql
        {
            // Returns the same literal on every read.
            get
            {
                // In Files, RowID is the key and uq_Files_ID still rejects a second row with the
                // same ID. Folders is keyed by ID directly. Verification has no constraint on ID,
                // so it can hold many rows for one ID.
                return @"
                        create table Files(
                        RowID integer primary key autoincrement,
                        ID text,
                        Size long,
                        Modified long,
                        Hash text,
                        Flags byte,
                        RepoFile text,
                        Local text,
                        Constraint uq_Files_ID unique(ID)
                        );
                        create table Folders(
                        ID text,
                        Modified long,
                        Flags byte,
                        Local text,
                        Constraint pk_Folders primary key(ID)
                        );
                        create table Verification(
                        RowID integer primary key autoincrement,
                        Type text,
                        ID text,
                        TimeStamp text,
                        Result text
                        );
                    ";
            }
        }
    }
}
