/*
 * Stand-in for the Core.Util library's ConfigurationManager, which is not served:
 * reads a key from the appSettings of the running program's config file.
 */
using System;

namespace Core.Util
{
    public static class ConfigurationManager
    {
        public static String GetAppSetting(String _key)
        {
            return System.Configuration.ConfigurationManager.AppSettings[_key];
        }
    }
}
