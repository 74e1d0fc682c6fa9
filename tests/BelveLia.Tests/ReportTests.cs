/*
 * Writes reports into a fresh temporary folder, which Dispose deletes with its contents after each
 * test. The CSV test checks that the first write creates the header, that later writes only
 * append, and that a write into a missing folder returns false. The XML test saves a FileReport
 * through the serializer and reads it back with its calibration gain values.
 */
using System;
using System.IO;
using BelveLia.Calibration;
using BelveLia.Logging;
using microsensys.DevTools.Serializer;
using Xunit;

namespace BelveLia.Tests
{
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder.
        /// </summary>
        private readonly string m_Folder = Directory.CreateTempSubdirectory("BelveLia").FullName + Path.DirectorySeparatorChar;
        private readonly DateTime m_Date = new DateTime(2026, 12, 13, 10, 20, 30);

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        // As MainWindow.SaveReport: a new file gets the header, an existing one only the row.
        private static bool SaveCsv(string path, ReportInfo row)
        {
            CSVReport csv = new CSVReport(path);
            return microsensys.DevTools.File.Exists(path) ? csv.AddInfo(row) : csv.AddHeaderAndInfo(row);
        }

        [Fact]
        public void CsvReportGetsTheHeaderOnceAndARowForEachWrite()
        {
            string path = m_Folder + "DALDATRA_ReportInfo_TELID.csv";

            Assert.True(SaveCsv(path, new ReportInfo(m_Date, 66051, "AB12    ", new TELIDCalibValues(CalibrationTests.CalibReply(0)))));
            Assert.True(SaveCsv(path, new ReportInfo(m_Date, 7, "XY      ", null)));

            // The first row shows the CalibReply(0) gain values in decimal. The second, with no
            // calibration, ends in five empty columns.
            Assert.Equal(new[]
            {
                "Date;TELID;DALDATRA;Gain;ZeroValue;MinValue;MaxValue1;MaxValue3",
                $"2026-12-13 10:20:30;66051;AB12    ;{0x0102030405060700L};{0x0102030405060701UL};{0x0102030405060702UL};{0x0102030405060703UL};{0x0102030405060705UL}",
                "2026-12-13 10:20:30;7;XY      ;;;;;",
            }, File.ReadAllLines(path));
            // The subfolder does not exist, so File.Exists is false and AddHeaderAndInfo is
            // called. Its StreamWriter then throws DirectoryNotFoundException, an IOException,
            // which gives false.
            Assert.False(SaveCsv(m_Folder + "missing/report.csv", new ReportInfo(m_Date, 7, "XY      ", null)));
        }

        [Fact]
        public void XmlReportKeepsARowWithItsCalibration()
        {
            string path = m_Folder + "DALDATRA_ReportInfo_TELID.xml";
            string message = string.Empty;
            FileReport saved = new FileReport();
            saved.ListReport.Add(new ReportInfo(m_Date, 66051, "AB12    ", new TELIDCalibValues(CalibrationTests.CalibReply(0))));

            Assert.True(XML.SaveToXML(path, saved, ref message), message);
            FileReport loaded = null;
            // loaded is replaced only when deserializing succeeds. On failure, message holds the
            // error text that Assert.True reports.
            Assert.True(XML.LoadFromXML(path, ref loaded, ref message), message);

            ReportInfo row = Assert.Single(loaded.ListReport);
            Assert.Equal((m_Date, 66051, "AB12    "), (row.Date, row.TELID_NR, row.DALDATRA));
            Assert.Equal(0x0102030405060700L, row.Calibration.GainValues.Gain);
            Assert.Equal(0x0102030405060705UL, row.Calibration.GainValues.MaxValue3);
        }
    }
}
