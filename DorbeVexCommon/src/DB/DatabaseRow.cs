using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DorbeVex.Common.DB
{
    /// <summary>
    /// A row in a database
    /// </summary>
    public class DatabaseRow
    {
        /// <summary>
        /// Collection of all the fields and their values. The case-insensitive dictionary for all your fields.
        /// </summary>
        private readonly Dictionary<string, object> fields;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseRow"/> class.
        /// </summary>
        public DatabaseRow()
            :this(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseRow"/> class.
        /// </summary>
        public DatabaseRow(Dictionary<string, object> fields)
        {
            // The dictionary is kept by reference, not copied. Case-insensitive lookup only works
            // if the caller built it with a case-insensitive comparer, as the default constructor
            // and Database do.
            this.fields = fields;
        }

        public object this[string field]
        {
            /// <summary>
            /// Gets the value of the <see cref="field"/> field.
            /// </summary>
            /// <param name="field">The field to query its value from.</param>
            /// <returns>The value of the <paramref name="field"/> field.</returns>
            /// <exception cref="DataException">The <paramref name="field"/> field was not found.</exception>
            get
            {
                try
                {
                    return fields[field];
                }
                catch (KeyNotFoundException ex)
                {
                    // A missing key is rethrown as a DataException, so callers never see
                    // KeyNotFoundException from this indexer.
                    throw new DataException(string.Format("Field was not found: `{0}`.", field), ex);
                }
            }
        }

        /// <summary>
        /// Gets the value of the <see cref="field"/> field and attempts to cast it to type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type to cast the result to.</typeparam>
        /// <param name="field">The field to query its value from.</param>
        /// <returns>The value of the <paramref name="field"/> field.</returns>
        /// <exception cref="InvalidCastException">The value cannot be casted to type <typeparamref name="T"/>.</exception>
        /// <exception cref="DataException">The <paramref name="field"/> field was not found.</exception>
        public T As<T>(string field)
        {
            object value = this[field];
            try
            {
                // The direct cast is tried first because it is cheapest; it handles a value
                // already of type T and a null value for a reference type.
                return (T)value;
            }
            catch (InvalidCastException)
            {
                //continue we will attempt to cast this differently
            }
            catch (NullReferenceException)
            {
                //a null cannot be unboxed to a value type, so it is handled below
            }

            // This is reached only after the direct cast failed, for example a null or DBNull read
            // as a value type, which yields default(T).
            if (value == null || value == DBNull.Value)
            {
                return default(T);
            }
            
            // A nullable type converts as its underlying type, which unboxes to T.
            Type requestedType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

            try
            {
                if (requestedType.IsEnum)
                {
                    Type underlyingType = Enum.GetUnderlyingType(requestedType);
                    
                    // Enum underlying types are always integral, so in practice this branch always
                    // runs and the Parse below is not reached.
                    if(underlyingType != typeof(string))
                    {
                        // Integers are converted to the enum's underlying type first; for example,
                        // a 64-bit integer 2 read as an int-based enum becomes (T)2.
                        return (T)Enum.ToObject(requestedType, Convert.ChangeType(value, underlyingType));
                    }
                        
                    return (T)Enum.Parse(requestedType, value.ToString());
                }

                return (T)Convert.ChangeType(value, requestedType);
            }
            catch (Exception ex)
            {
                throw new InvalidCastException(string.Format("Cannot convert value `{0}` to type `{1}` for field `{2}`", value, requestedType.Name, field), ex);
            }
        }

        /// <summary>
        /// Checks if the field is null.
        /// </summary>
        /// <param name="fieldName">The filed name to check.</param>
        /// <returns>True if the field is null.</returns>
        public bool IsNull(string fieldName)
        {
            object value;
            // A missing field leaves value null, so an unknown field counts as null here instead
            // of throwing as the indexer does.
            fields.TryGetValue(fieldName, out value);

            return value == null || value == DBNull.Value;
        }


        /// <summary>
        /// Adds a field to this row and sets its value.
        /// </summary>
        /// <param name="field">The field to set.</param>
        /// <param name="value">The value to set the field to.</param>
        public void Add(string field, object value)
        {
            // Throws on a duplicate field name, and on a name differing only in case when the
            // dictionary is case-insensitive.
            fields.Add(field, value);
        }

        /// <summary>
        /// Determines whether this row has a field named field.
        /// </summary>
        /// <param name="field">The field name to check for.</param>
        /// <returns>True if this row does have the <paramref name="field"/> field, otherwise false.</returns>
        public bool HasField(string field)
        {
            if (string.IsNullOrEmpty(field))
            {
                return false;
            }

            // This scans every key case-insensitively, so the result does not depend on the
            // dictionary's own comparer.
            return fields.Keys.Any(k => k.Equals(field, StringComparison.OrdinalIgnoreCase));
        }
    }
}
