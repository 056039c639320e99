using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZenlaTix.Util
{
    public static class Extensiones
    {
        public static bool IsNullOrEmpty(this string valor)
        {
            return string.IsNullOrEmpty(valor);
        }

        /// <summary>
        /// Null when the key is absent.
        /// </summary>
        public static string GetDictionaryValue(this Dictionary<string, string> dict, string llave)
        {
            return dict.TryGetValue(llave, out string valor) ? valor : null;
        }

        /// <summary>
        /// Today's date at the given time of day.
        /// </summary>
        public static DateTime ToDateTime(this TimeSpan hora)
        {
            return DateTime.Today.Add(hora);
        }

        /// <summary>
        /// Time of day, e.g. "08:30 AM".
        /// </summary>
        public static string ToTimeFormat(this DateTime fecha)
        {
            return fecha.ToString("hh:mm tt", CultureInfo.InvariantCulture);
        }
    }
}
