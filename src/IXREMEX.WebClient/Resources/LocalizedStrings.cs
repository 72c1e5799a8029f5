using System.Collections.Generic;

namespace IXREMEX.WebClient.Resources
{
    public class LocalizedStrings
    {
        /// <summary>
        /// The only instance that can exist, since the constructor is private; its table holds the
        /// service status texts and nothing else.
        /// </summary>
        public static readonly LocalizedStrings Current = new LocalizedStrings(new Dictionary<string, string>
        {
            { "ServiceStatusNotAvailable", "Not available" },
            { "ServiceStatusStopped", "Stopped" },
            { "ServiceStatusRunning", "Running" },
            { "ServiceStatusStopping", "Stopping" },
            { "ServiceStatusStarting", "Starting" },
            { "ServiceStatusRestarting", "Restarting" }
        });

        private readonly IDictionary<string, string> _strings;

        private LocalizedStrings(IDictionary<string, string> strings)
        {
            _strings = strings;
        }

        public string this[string key]
        {
            // An unknown key comes back unchanged, so this["ServiceStatusPaused"] gives
            // "ServiceStatusPaused"; a null key makes the dictionary throw ArgumentNullException.
            get { return _strings.TryGetValue(key, out var value) ? value : key; }
        }
    }
}
