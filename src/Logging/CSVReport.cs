/*
 * Writes report rows as ';'-separated text to one file path. AddHeaderAndInfo overwrites the file
 * with the header line and a first row, and AddInfo appends one row. Each write opens and closes
 * the file. IO or access failures return false instead of throwing.
 */
using System;
using System.IO;
using BelveLia.Calibration;

namespace BelveLia.Logging
{
    /// <summary>
    /// The CSV report: one ';'-separated row a write, after a header line.
    /// </summary>
    public class CSVReport
    {
        private const string Header = "Date;TELID;DALDATRA;Gain;ZeroValue;MinValue;MaxValue1;MaxValue3";
        private readonly string m_Path;

        public CSVReport(string path)
        {
            m_Path = path;
        }

        public bool AddHeaderAndInfo(ReportInfo info)
        {
            return Write(Header + Environment.NewLine + Row(info), false);
        }

        public bool AddInfo(ReportInfo info)
        {
            return Write(Row(info), true);
        }

        private static string Row(ReportInfo info)
        {
            CalibGainValues gain = info.Calibration?.GainValues;
            // Without gain values, the row keeps the header's eight columns through empty fields,
            // giving for example "...;7;XY      ;;;;;". MaxValue2 is never written.
            string gainColumns = gain == null ? ";;;;" : $"{gain.Gain};{gain.ZeroValue};{gain.MinValue};{gain.MaxValue1};{gain.MaxValue3}";
            // Each row ends in its own newline, so appended rows start on fresh lines.
            return $"{info.Date:yyyy-MM-dd HH:mm:ss};{info.TELID_NR};{info.DALDATRA};{gainColumns}{Environment.NewLine}";
        }

        private bool Write(string text, bool append)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(m_Path, append))
                {
                    writer.Write(text);
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
