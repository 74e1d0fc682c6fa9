using System;
using System.IO;
using BelveLia.Constants;

namespace BelveLia.Logging
{
    /// <summary>
    /// Trace log of the program: one file <name>.log in InfoApp.RootPath, appended to.
    /// </summary>
    public static class Tracer
    {
        private static StreamWriter m_Writer;

        public static void Initialize(string name)
        {
            m_Writer = new StreamWriter(Path.Combine(InfoApp.RootPath, name + ".log"), true) { AutoFlush = true };
        }

        public static void WriteLine(string text)
        {
            m_Writer?.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {text}");
        }

        public static void Dispose()
        {
            m_Writer?.Dispose();
            m_Writer = null;
        }
    }
}
