/*
 * Checks start-up code against the real InfoApp.RootPath folder: loading settings with and without
 * Settings.xml, the report folder that loading sets, and the tracer writing a timestamped line.
 */
using System.IO;
using BelveLia.Constants;
using BelveLia.Logging;
using BelveLia.Settings;
using Xunit;

namespace BelveLia.Tests
{
    public class StartTests
    {
        [Fact]
        public void SettingsGiveTheReportFormatAndTheReportFolder()
        {
            string path = Path.Combine(InfoApp.RootPath, "Settings.xml");
            // Deleting first makes the default CSV the expected result. File.Delete does nothing
            // when the file is absent.
            File.Delete(path);
            Assert.Equal(FormatFile.CSV, PrivateSettings.Loadsettings().Format_Report);

            File.WriteAllText(path, "<ReportFormat><Format_Report>XML</Format_Report></ReportFormat>");
            try
            {
                Assert.Equal(FormatFile.XML, PrivateSettings.Loadsettings().Format_Report);
            }
            finally
            {
                File.Delete(path);
            }
            // Loadsettings sets ReportPath on each call, so this checks the value left by the last
            // call.
            Assert.Equal(Path.Combine(InfoApp.RootPath, "Report") + Path.DirectorySeparatorChar, InfoApp.ReportPath);
        }

        [Fact]
        public void TraceLogGetsEachLine()
        {
            string path = Path.Combine(InfoApp.RootPath, "TracerTest.log");
            // The tracer appends, so a leftover file would hold more than the single line asserted
            // below.
            File.Delete(path);

            Tracer.Initialize("TracerTest");
            Tracer.WriteLine("Version: 1.0.4");
            Tracer.Dispose();

            Assert.EndsWith(" Version: 1.0.4", Assert.Single(File.ReadAllLines(path)));
        }
    }
}
