/*
 * Small string helpers for comparison-aware containment, path containment and suffix handling.
 */
using System;

namespace BelsaZo.Extensions
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string value, StringComparison comparison)
        {
            // A null source gives a null index, and null >= 0 is false, so the result is false.
            return source?.IndexOf(value, comparison) >= 0;
        }

        public static bool IsSubPathOf(this string path, string baseDirPath)
        {
            // Both paths get backslashes and a trailing backslash before the prefix check, so
            // C:\data2 is not under C:\data while C:\data\x is; case is ignored.
            string normalizedPath = System.IO.Path.GetFullPath(path.Replace('/', '\\').WithEnding("\\"));
            string normalizedBaseDirPath = System.IO.Path.GetFullPath(baseDirPath.Replace('/', '\\').WithEnding("\\"));

            return normalizedPath.StartsWith(normalizedBaseDirPath, StringComparison.OrdinalIgnoreCase);
        }

        public static string WithEnding(this string str, string ending)
        {
            if (str == null)
                return ending;

            string result = str;

            // Appends the shortest tail of the ending that completes it: "foo.t" with ".txt" tries
            // "", "t", then "xt" and returns "foo.txt".
            for (int i = 0; i <= ending.Length; i++)
            {
                string tmp = result + Right(ending, i);
                if (tmp.EndsWith(ending))
                    return tmp;
            }

            return result;
        }

        public static string Right(this string value, int length)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (length < 0)
                throw new ArgumentOutOfRangeException("length", length, "Length is less than zero");

            return (length >= value.Length) ? value : value.Substring(value.Length - length);
        }
    }
}
