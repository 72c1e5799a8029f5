/*
 * Reads appSettings[key] as T through Convert.ChangeType: a missing key throws
 * InvalidCastException for value types, and unparsable text throws FormatException.
 */
using System;
using System.Configuration;

namespace IXREMEX.WebClient.Communication
{
    public static class AppConfiguration
    {
        public static T GetValue<T>(string key)
        {
            return (T)Convert.ChangeType(ConfigurationManager.AppSettings[key], typeof(T));
        }
    }
}
