using System;
using System.Data.SQLite;


namespace DorbeVex.Common.DB.Schemas
{
    /// <summary>
    /// A database schema
    /// </summary>
    public abstract class DbSchema
    {
        /// <summary>
        /// The SQL used to create the schema.
        /// </summary>
        protected abstract string Sql { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DbSchema"/> class.
        /// </summary>
        protected DbSchema()
        {
        }

        /// <summary>
        /// Generates the schema in the specified database.
        /// </summary>
        /// <param name="db">The database where the schema will be generated.</param>
        /// <exception cref="ArgumentNullException"><paramref name="db"/> is null.</exception>
        public virtual void Generate(IDatabase db)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            // The whole multi-statement script is sent in a single ExecuteNonQuery call, so the
            // provider must accept several statements separated by semicolons.
            db.ExecuteNonQuery(Sql);
        }
    }
}
