/*
 * Uppercases the first character of a string and keeps the rest; null returns null.
 */
using System;

namespace Selritro.Core.Converters
{
    public class UpperInitialStringConverter
    {
        public static string Convert(string s)
        {
            if (s != null)
                return s.Substring(0, 1).ToUpper() + s.Substring(1);
            else
                return null;
        }
    }
}
