/*
 * Looks up localized strings in the application's merged resources.
 */
using System;
using System.Globalization;
using System.Windows;

namespace LorvadexMain
{
    public static class LangManager
    {
        /// <summary>
        /// Returns the resource value for the key, or the key itself when it is absent or lookup
        /// throws. Returns an empty string when there is no Application. Literal "\n" becomes a
        /// newline, and args are applied only if "{0}" appears; for example, "Not found {0}" with
        /// "x.exe" gives "Not found x.exe".
        /// </summary>
        public static string GetStr(string key, params object[] args)
        {
            string msg = "";
            try
            {
                if (Application.Current == null)
                {
                    return msg;
                }
                msg = Application.Current.Resources.Contains(key)
                    ? Application.Current.Resources[key].ToString()
                    : key;
                msg = msg.Replace("\\n", "\n");
                if (args != null)
                {
                    if (msg.Contains("{0}"))
                    {
                        msg = string.Format(CultureInfo.InvariantCulture, msg, args);
                    }
                }
            } catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                msg = key;
            }

            return msg;
        }
    }
}
