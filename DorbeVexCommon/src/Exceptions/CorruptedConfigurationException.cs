using System;

namespace DorbeVex.Common.Exceptions
{
    /// <summary>
    /// Exception throw when the configuration is corrupt
    /// </summary>
    public class CorruptedConfigurationException : ApplicationException
    {
        /// <summary>
        /// Name of the key containing the corrupted value.
        /// </summary>
        private readonly string keyName;

        /// <summary>
        /// Initializes a new instance of the <see cref="CorruptedConfigurationException"/> class.
        /// </summary>
        /// <param name="keyName">Name of the key containing the corrupted value.</param>
        public CorruptedConfigurationException(string keyName)
            : base(string.Format("Cannot read setting: {0}", keyName))
        {
            // The key name is kept as given; a null key produces an empty name in the message.
            this.keyName = keyName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CorruptedConfigurationException"/> class.
        /// </summary>
        /// <param name="keyName">Name of the key containing the corrupted value.</param>
        /// <param name="inner">The exception this exception is wrapping.</param>
        public CorruptedConfigurationException(string keyName, Exception inner)
            : base(string.Format("Cannot read setting: {0}", keyName), inner)
        {
            this.keyName = keyName;
        }

        /// <summary>
        /// Gets the name of the key containing the corrupted value.
        /// </summary>
        /// <value>The name of the key in the config that is corrupted.</value>
        public string KeyName
        {
            get { return keyName; }
        }
    }
}
