/*
 * String extension helpers: null and blank checks, bounded truncation, trailing trim, conversion
 * between the registered mark and "(R)" with lowercasing, extraction of text between delimiters, a
 * hex prefix of an MD5 hash, a case-insensitive contains check, and joining of version parts.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Intel.SBA.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Trim removes all whitespace, so a string of only tabs or spaces counts as empty.
        /// </summary>
        public static bool IsTrimmedStringNullOrEmpty(this string s)
        {
            return s == null || string.IsNullOrEmpty(s.Trim());
        }

        public static bool IsTrimmedStringNullOrEmpty(this Uri u)
        {
            return u == null || string.IsNullOrEmpty(u.ToString().Trim());
        }

        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// A length past the end is clamped: "abcdef" with 10 gives "abcdef", and with 3 gives
        /// "abc". A negative length or a null string throws.
        /// </summary>
        public static string SubstringSafe(string s, int length)
        {
            int l = (length > s.Length) ? s.Length : length;
            return s.Substring(0, l);
        }

        /// <summary>
        /// Only trailing tabs and spaces are removed; leading ones and line breaks stay.
        /// </summary>
        public static string TrimStringWhiteSpace(this string s)
        {
            char[] charsToTrim = { '\t', ' ' };
            return s.TrimEnd(charsToTrim);
        }

        public static string ToLowerReplaceCopyrights(this string s)
        {
            // The replacement is case-sensitive and runs before lowercasing, so "(r)" is not
            // converted.
            return s.Replace("®", "(R)").ToLower(CultureInfo.InvariantCulture);
        }

        public static string ToLowerReplaceWithCopyrights(this string s)
        {
            return s.Replace("(R)", "®").ToLower(CultureInfo.InvariantCulture);
        }
        public static string[] GetSubStrings(String input, string begin, string end)
        {
            // The lazy group takes the shortest span and does not cross line breaks: "[a][b]" with
            // "[" and "]" gives {"a","b"}.
            var regex = new Regex(Regex.Escape(begin) + "(.*?)" + Regex.Escape(end));
            var matches = from Match match in regex.Matches(input)
                          select match.Groups[1].Value;
            return matches.ToArray();
        }
        public static string GetHashString(string name, int length)
        {
            byte[] data;
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                data = md5.ComputeHash(Encoding.ASCII.GetBytes(name));
            }
            StringBuilder sBuilder = new StringBuilder(data.Length);
            // Each byte becomes two hex digits, so length/2 bytes are taken, rounding down, with
            // at most 15 of the 16 bytes. For example, 8 gives 8 characters and 40 gives 30.
            for (int i = 0; i < data.Length - 1 && i < length / 2; i++)
            {
                sBuilder.Append(data[i].ToString("X2"));
            }
            return sBuilder.ToString();
        }

        public static bool ContainsIgnoreCase(this string str, string value)
        {
            // An empty value always returns true, because it is found at index 0.
            return (str.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
        }
        
        public static string HeciVersionFromUintsToString(uint major, uint minor, uint hotfix, uint build)
        {
            return major + "." + minor + "." + hotfix + "." + build;
        }
    }
}
