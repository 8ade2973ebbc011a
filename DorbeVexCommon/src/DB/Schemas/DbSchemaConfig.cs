namespace DorbeVex.Common.DB.Schemas
{
    /// <summary>
    /// Config database schema
    /// </summary>
    public class DbSchemaConfig : DbSchema
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DbSchemaConfig"/> class.
        /// </summary>
        public DbSchemaConfig()
        {
        }

        protected override string Sql
        {
            get
            {
                // Key is the primary key, so each setting name can appear only once.
                return @"
                        create table Settings(
                        Key text,
                        Value text,
                        Constraint pk_Settings primary key(Key)
                        );
                    ";
            }
        }
    }
}
