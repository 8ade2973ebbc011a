/*
 * Reads named settings from an XML document and converts them to a requested type. GetValue scans
 * the first element with a fixed tag name once, collects key and value attribute pairs from its
 * matching child elements into a dictionary, and then answers each lookup from that dictionary.
 * Failures are logged and give default(T).
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DorbeVex.Common.Logging;
using DorbeVex.Common.Xml;
using i = DorbeVex.Common.Legacy.Registry.i;

namespace DorbeVex.Common.Legacy.Registry
{
    internal sealed class XmlSettingsFile : XmlFile
    {
        /// <summary>
        /// Case-insensitive cache from key to value, which stays null until the section element is
        /// found.
        /// </summary>
        private Dictionary<string, string> settings;

        public XmlSettingsFile(string path, ILog logger) : base(path, logger) { }

        public override T GetValue<T>(string name)
        {
            // The lookup is built only on the first call. If the section is missing, settings stays
            // null, so the next call searches again.
            if (settings == null)
            {
                try
                {
                    XmlNode attributesElement = doc.GetElementsByTagName(i.br(-741519245)).Item(0);
                    if (attributesElement == null)
                    {
                        log.Error(i.br(-741539085), i.br(-741519245));
                        return default(T);
                    }

                    settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                    using (XmlNodeReader reader = new XmlNodeReader(attributesElement))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType != XmlNodeType.Element || reader.Name != i.br(-741519263)) continue;
                            string key = reader.GetAttribute(i.br(-741519273));
                            string value = reader.GetAttribute(i.br(-741519267));
                            // Elements with no key are skipped, and a repeated key keeps the last
                            // value read.
                            if (!String.IsNullOrEmpty(key)) settings[key] = value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    return default(T);
                }
            }

            string str;
            // A name that is not present leaves str null.
            settings.TryGetValue(name, out str);

            try
            {
                // When str is null, a value-type T throws and is caught below, while a
                // reference-type T gives null.
                return (T) Convert.ChangeType(str, typeof (T));
            }
            catch (Exception ex)
            {
                log.Error(ex, i.br(-741517107), str, typeof (T).Name);
                return default(T);
            }
        }
    }
}
