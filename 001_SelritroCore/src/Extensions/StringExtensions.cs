/*
 * Upper-cases only the first character using the current culture and leaves the rest as is, so
 * "hELLO" gives "HELLO"; null and empty strings are returned unchanged.
 */
using System;
namespace Selritro.Core.Extensions
{
    public static class StringExtensions
    {
        public static string FirstLetterToUpperCase(this string self)
        { 
            if (string.IsNullOrEmpty(self))
                return self;

            char[] charArray = self.ToCharArray();
            charArray[0] = char.ToUpper(charArray[0]);
            return new string(charArray);
        }
    }
}
