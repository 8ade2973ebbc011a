using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DorbeVex.Common;

namespace VALSAFEN.Messaging
{
    /// <summary>
    /// The ids of the messages already shown, with the time each was shown; kept in the data folder, a
    /// line per message: the time (round-trip format), a space, the id.
    /// </summary>
    public class ReceivedMessages : Dictionary<string, DateTime>
    {
        private static ReceivedMessages _instance;

        private static string FilePath
        {
            get { return Path.Combine(ApplicationSettings.CommonApplicationDataFolder, "ReceivedMessages.txt"); }
        }

        public static ReceivedMessages Instance
        {
            get { return _instance ?? (_instance = Load()); }
        }

        private static ReceivedMessages Load()
        {
            var messages = new ReceivedMessages();
            if (!File.Exists(FilePath))
            {
                return messages;
            }
            foreach (string[] parts in File.ReadAllLines(FilePath).Select(line => line.Split(new[] { ' ' }, 2)))
            {
                DateTime shown;
                if (parts.Length == 2 && DateTime.TryParse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out shown))
                {
                    messages[parts[1]] = shown;
                }
            }
            return messages;
        }

        public void Save()
        {
            File.WriteAllLines(FilePath, this.Select(pair => pair.Value.ToString("o", CultureInfo.InvariantCulture) + " " + pair.Key));
        }
    }
}
