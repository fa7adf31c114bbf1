using System;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace Zalmetra.Core.Utilities
{
    public static class Utils
    {
        public static void Delay(int ms)
        {
            Thread.Sleep(ms);
        }

        public static void Wait(int ms)
        {
            Delay(ms);
        }

        /// <summary>
        /// The sum of the numbers in a string: "PCI bus 0, device 2, function 1" gives 3.
        /// </summary>
        public static int findSum(string str)
        {
            int sum = 0;
            foreach (Match m in Regex.Matches(str, @"\d+"))
            {
                sum += int.Parse(m.Value);
            }
            return sum;
        }

        /// <summary>
        /// The Description attribute of an enum value, or its name where it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attr = field?.GetCustomAttribute<DescriptionAttribute>();
            return attr == null ? value.ToString() : attr.Description;
        }

        public static class MemoryWrapper
        {
            public static unsafe void FillMemory(IntPtr destination, uint length, byte fill)
            {
                new Span<byte>((void*)destination, (int)length).Fill(fill);
            }
        }
    }

    public static class EnumHelper
    {
        public static string GetDescription(Enum value)
        {
            return Utils.GetEnumDescription(value);
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// One or more hex digits, with an optional "0x" prefix.
        /// </summary>
        public static bool IsHexString(this string str)
        {
            return Regex.IsMatch(str, @"^(0[xX])?[0-9a-fA-F]+$");
        }
    }
}
