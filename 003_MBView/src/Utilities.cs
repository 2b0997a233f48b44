/*
 * Small helpers for clamping integers, labelling access levels, formatting 16 bits as binary and
 * reading an assembly's link time from its PE header.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;

namespace MBView
{
    public static class Utilities
    {
        /// <summary>
        /// Max is checked first, so when min is above max, a value above max returns max.
        /// </summary>
        public static int Clamp(int value, int min, int max) {
            if (value > max) return max;
            if (value < min) return min;
            return value;
        }

        /// <summary>
        /// None, and any level not listed, give an empty string.
        /// </summary>
        public static string AccessLevelToString(this AccessLevel level){
            switch(level){
                case AccessLevel.None:
                    return "";
                case AccessLevel.Any:
                    return "Не указано";
                case AccessLevel.Operator:
                    return "Оператор";
                case AccessLevel.Engineer:
                    return "Инженер";
                case AccessLevel.Factory:
                    return "Завод";
            }
            return "";
        }

        /// <summary>
        /// Prints the low 16 bits, most significant first, in groups of four, so 0x1234 gives "0001
        /// 0010 0011 0100"; the capacity of 19 is 16 digits plus 3 spaces.
        /// </summary>
        public static string FormatBinary(int value) {
            var val = (short)value;
            var builder = new StringBuilder(19);
            builder.Append((val >> 15) & 1)
                .Append((val >> 14) & 1)
                .Append((val >> 13) & 1)
                .Append((val >> 12) & 1)
                .Append(" ")
                .Append((val >> 11) & 1)
                .Append((val >> 10) & 1)
                .Append((val >> 9) & 1)
                .Append((val >> 8) & 1)
                .Append(" ")
                .Append((val >> 7) & 1)
                .Append((val >> 6) & 1)
                .Append((val >> 5) & 1)
                .Append((val >> 4) & 1)
                .Append(" ")
                .Append((val >> 3) & 1)
                .Append((val >> 2) & 1)
                .Append((val >> 1) & 1)
                .Append((val >> 0) & 1);
            return builder.ToString();
        }

        public static DateTime GetLinkerTime(Assembly assembly) {
            try {
                var filePath = assembly.Location;
                var buffer = new byte[2048];

                using (var file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    file.Read(buffer, 0, 2048);

                // Offset 60 of the DOS header holds the offset of the PE header. The COFF
                // timestamp sits 8 bytes past it, after the signature, machine and section count
                // fields, and counts seconds since 1970 UTC.
                var peHeaderOffset = BitConverter.ToInt32(buffer, 60);
                var linkerTimestamp = BitConverter.ToInt32(buffer, peHeaderOffset + 8);

                var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return dt.AddSeconds(linkerTimestamp);
            } catch (Exception) {
                return DateTime.MinValue;
            }
        }
    }
}
