/*
 * Provides lenient conversions from text to numbers and dates, plus version strings built from
 * integers. Number and date parsing try a fixed set of cultures in turn and accept the first that
 * succeeds. The set holds the default and invariant formats plus the thread cultures captured when
 * the class is first used. Integers also accept 0x-prefixed hex through a shared Int32Converter.
 * Version helpers print the bytes of an int, most significant first, joined by dots.
 */
using InstrumentManager.Contracts.Conventions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace InstrumentManager.Core.Utilities
{
    public static class StringFormatter
    {
        /// <summary>
        /// Built once at type initialization, so later thread-culture changes are not seen; the set
        /// drops duplicates, and its enumeration order decides which culture wins for ambiguous
        /// text such as "1,5", read as 1.5 or 15.
        /// </summary>
        private static HashSet<CultureInfo> _cultures = new HashSet<CultureInfo>()
        {
            Formatting.Default,
            Formatting.Invariant,
            Thread.CurrentThread.CurrentCulture,
            Thread.CurrentThread.CurrentUICulture
        };

        private static readonly Int32Converter int32Converter = new Int32Converter();

        public static bool TryParseInt(this string text, out int value)
        {
            if (string.IsNullOrEmpty(text))
            {
                value = 0;
                return false;
            }
            // Int32Converter reads a 0x prefix as hex, so "0x1F" gives 31; text it rejects falls
            // through to decimal parsing, which then fails.
            if (text.StartsWith("0x"))
            {
                try
                {
                    var temp = int32Converter.ConvertFromString(text);
                    if(temp is int tmp)
                    {
                        value = tmp;
                        return true;
                    }
                }
                catch { }
            }
            value = 0;
            // Decimal fallback using the current culture's number format.
            return int.TryParse(text, out value);
        }

        public static bool TryParseNumeric(this string text, out double value)
        {
            if(string.IsNullOrEmpty(text))
            {
                value = 0;
                return false;
            }
            // NumberStyles.Any accepts currency symbols, thousands separators and exponents, so
            // "1e3" gives 1000.
            foreach (var culture in _cultures)
            {
                if (double.TryParse(text, NumberStyles.Any, culture, out value))
                {
                    return true;
                }
            }
            // Reached only after every culture fails, which mainly lets hex text through, so
            // "0x10" gives 16.0.
            if (TryParseInt(text, out int intRsult))
            {
                value = intRsult;
                return true;
            }
            value = 0;
            return false;
        }

        /// <summary>
        /// Tries in order: null fails, a double is returned as it is, a string is trimmed and
        /// parsed as text, other values go through Convert with each culture, and the value's
        /// ToString text is parsed last.
        /// </summary>
        public static bool TryParseNumeric(object value, out double result)
        {
            if (value == null)
            {
                result = 0;
                return false;
            }
            
            if (value is double t)
            {
                
                result = t;
                return true;
            }
            if(value is string tmp)
            {
                return TryParseNumeric(tmp.Trim(), out result);
            }
            foreach(var culture in _cultures)
            {
                try
                {
                    result = Convert.ToDouble(value, culture);
                    return true;
                }
                catch { }
                try
                {
                    if (Convert.ChangeType(value, typeof(double), culture) is double tmp2)
                    {
                        result = tmp2;
                        return true;
                    }
                }
                catch { }
            }
            foreach (var culture in _cultures)
            {
                try
                {
                    if (Convert.ChangeType(value, typeof(double),culture) is double temp)
                    {
                        result = temp;
                        return true;
                    }
                }
                catch { }
            }
            // Last resort, for example an object whose ToString returns " 3.5 ".
            return TryParseNumeric(value.ToString().Trim(), out result);
        }

        /// <summary>
        /// Text is read as decimal or 0x hex and then formatted; null, empty or unparsable input
        /// gives "0.0.0".
        /// </summary>
        public static string HexToVersion(this string hexString)
        {
            try
            {
                if (string.IsNullOrEmpty(hexString))
                {
                    return "0.0.0";
                }
                return HexToVersion((int)(int32Converter.ConvertFromString(hexString) ?? 0));
            }
            catch
            {
                return "0.0.0";
            }
        }

        public static string HexToVersion(this int version)
        {
            try
            {
                var bytes = BitConverter.GetBytes(version);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes);
                }
                return string.Join(".", bytes.SkipWhile(b => b == 0));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return "";
        }

        public static string ShortToVersion(this string wordString)
        {
            // Unlike the string overload of HexToVersion, errors from parsing the text are not
            // caught and reach the caller.
            return ShortToVersion((int)(int32Converter.ConvertFromString(wordString) ?? 0));
        }

        public static string ShortToVersion(this int version)
        {
            try
            {
                // Only the low 16 bits are used, always giving two numbers: 0x0102 gives "1.2" and
                // 0x12340A05 gives "10.5".
                var bytes = BitConverter.GetBytes((short)(version & 0xFFFF));
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes);
                }
                return string.Join(".", bytes);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return "";
        }

        public static string TrimWhitespaces(this string value)
        {
            // For an all-whitespace string both counts cover the whole string, so length goes
            // negative and "" is returned; "   " gives 3 - 3 - 3 = -3.
            var leadingWhitespaceCount = value.TakeWhile(char.IsWhiteSpace).Count();
            var trailingWhitespaceCount = value.Reverse().TakeWhile(char.IsWhiteSpace).Count();
            if (leadingWhitespaceCount == 0 && trailingWhitespaceCount == 0)
            {
                return value;
            }
            else
            {
                var length = value.Length - leadingWhitespaceCount - trailingWhitespaceCount;
                if (length > 0)
                {
                    return value.Substring(leadingWhitespaceCount, length);
                }
                return "";
            }
        }

        /// <summary>
        /// Numeric text, parsed with the current culture, is taken as an OLE Automation date, so
        /// "1.5" is a day and a half after that epoch; text no culture accepts makes the final
        /// Parse throw FormatException.
        /// </summary>
        public static DateTime TryParseDate(this string text)
        {
            if (double.TryParse(text, out double result))
            {
                return DateTime.FromOADate(result);
            }
            foreach (var culture in _cultures)
            {
                if (DateTime.TryParse(text, culture, DateTimeStyles.AllowWhiteSpaces, out DateTime date))
                {
                    return date;
                }
            }
            return DateTime.Parse(text, Formatting.Invariant);
        }

        /// <summary>
        /// Order: numeric OLE Automation value in the invariant culture then in the given one,
        /// general parsing in the given culture then in Formatting.Invariant, then two exact
        /// day-first patterns with two-digit years; the last Parse throws if all of these fail.
        /// </summary>
        public static DateTime TryParseDate(this string text, CultureInfo culture)
        {
            DateTimeStyles style = DateTimeStyles.AllowWhiteSpaces;
            if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double result)
                || double.TryParse(text, NumberStyles.Any, culture, out result))
            {
                return DateTime.FromOADate(result);
            }
            if (DateTime.TryParse(text, culture, style, out DateTime date))
            {
                return date;
            }
            if (DateTime.TryParse(text, Formatting.Invariant, style, out date))
            {
                return date;
            }
            if (DateTime.TryParseExact(text, "dd-M-yy HH:mm:ss", Formatting.Invariant, style, out date))
            {
                return date;
            }
            if (DateTime.TryParseExact(text, "dd-MM-yy HH:mm:ss", Formatting.Invariant, style, out date))
            {
                return date;
            }
            return DateTime.Parse(text, Formatting.Invariant);
        }
    }
}
