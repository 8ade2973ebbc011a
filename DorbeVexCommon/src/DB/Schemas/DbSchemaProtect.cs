/*
 * Supplies the table-creating SQL for the protect database. SqliteDatabaseFactory passes an
 * instance to CreateSqliteDatabase, which calls Generate only when the database file is missing or
 * empty. Generate then sends this whole string through IDatabase.ExecuteNonQuery as one command.
 */
namespace DorbeVex.Common.DB.Schemas
{
    /// <summary>
    /// Protect database schema
    /// </summary>
    public class DbSchemaProtect : DbSchema
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DbSchemaProtect"/>
        /// class.
        /// </summary>
        public DbSchemaProtect()
        {
        }

        /// <summary>
        /// Gets the SQL to create the table.
        /// </summary>
        /// <value>The SQL.</value>
        protected override string Sql
        {
            // Returns the same literal on every read, so regenerating into an empty file always
            // produces the same tables.
            get
            {
                // System, Volumes and Sessions reject duplicate keys through their primary keys,
                // while Issues numbers its rows itself by autoincrement. SQLite gives the long
                // columns numeric affinity, because that type name matches none of its other
                // affinity rules.
                return @"
                        create table System(
                        Key text,
                        Value blob,
                        constraint pk_System primary key(Key)
                        );
                        create table Volumes(
                        ID text,
                        Location text,
                        constraint pk_Volumes primary key(ID)
                        );
                        create table Sessions(
                        ID text,
                        Size long,
                        StartStamp text,
                        EndStamp text,
                        Calculated long,
                        constraint pk_Sessions primary key(ID)
                        );
                        create table Issues(
                        ID integer primary key autoincrement,
                        Date text,
                        Type text,
                        Element text,
                        Missing long,
                        Message text
                        );
                    ";
            }
        }
    }
}
