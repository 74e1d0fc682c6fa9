// Stand-in for the reader's SDK (microsensys.DevTools): the file, folder and conversion helpers the program calls.
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Text;

namespace microsensys.DevTools
{
    public static class File
    {
        public static bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }
    }

    public static class Folder
    {
        public static bool Exists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        public static void Create(string path)
        {
            System.IO.Directory.CreateDirectory(path);
        }
    }

    public static class Converter
    {
        public static class ASCII
        {
            public static byte[] ToByteArray(string text)
            {
                return Encoding.ASCII.GetBytes(text);
            }

            public static string FromByteArray(byte[] data)
            {
                return Encoding.ASCII.GetString(data);
            }
        }

        public static class HEXString
        {
            public static string FromByteArray(byte[] data, string separator = "")
            {
                return string.Join(separator, data.Select(b => b.ToString("X2")));
            }
        }
    }

    public static class SwapExtensions
    {
        public static long Swap(this long value)
        {
            return BinaryPrimitives.ReverseEndianness(value);
        }

        public static ulong Swap(this ulong value)
        {
            return BinaryPrimitives.ReverseEndianness(value);
        }
    }
}
