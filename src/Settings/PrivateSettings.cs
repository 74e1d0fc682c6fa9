using System.IO;
using BelveLia.Constants;

namespace BelveLia.Settings
{
    public static class PrivateSettings
    {
        /// <summary>
        /// The report settings from Settings.xml in InfoApp.RootPath, or new ones when that file is absent or
        /// unreadable; also sets InfoApp.ReportPath to the folder Report in InfoApp.RootPath.
        /// </summary>
        public static ReportFormat Loadsettings()
        {
            InfoApp.ReportPath = Path.Combine(InfoApp.RootPath, "Report") + Path.DirectorySeparatorChar;

            ReportFormat format = new ReportFormat();
            string message = string.Empty;
            string path = Path.Combine(InfoApp.RootPath, "Settings.xml");
            // A failed load leaves the new settings as they are.
            microsensys.DevTools.Serializer.XML.LoadFromXML(path, ref format, ref message);
            return format;
        }
    }
}
