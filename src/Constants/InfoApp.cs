using System;
using BelveLia.Settings;
using microsensys.DevTools;

namespace BelveLia.Constants
{
    public static class InfoApp {
        //Version to show in MainWindows
        public static string Version = "1.0.4";
        //Author Code + Year + Reader
        public static string AuthorCode = "##";
        public static string ExpiredDate = "##";
        //current Folder with log and setting files
        public static string RootPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        //Company name and address
        public static string CompanyName = "Garviza";
        public static string CompanyAdd = null;
        public static string InfoApplication = "Tool for TELID® sensor Garviza (passive and Logger)";
        public static string InfoCopyright = "Example Devices Ltd. (Copyright©  2016)";
        
        public static string InfoShortName = "DALDATRA Tool";
        
        public static string InfoName = InfoShortName;
       
        public static string Name = InfoShortName;
        //Path where Logging and Settings Files 
        public static string ReportPath = null;
        public static ReportFormat ReportFormat = new ReportFormat();

    }
}
