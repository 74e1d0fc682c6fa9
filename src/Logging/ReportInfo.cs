using System;
using BelveLia.Calibration;

namespace BelveLia.Logging
{
    /// <summary>
    /// One report row: a write of the DALDATRA to a TELID®, with its calibration when one was read.
    /// </summary>
    public class ReportInfo
    {
        public DateTime Date { get; set; }
        public int TELID_NR { get; set; }
        public string DALDATRA { get; set; }
        public TELIDCalibValues Calibration { get; set; }

        public ReportInfo()
        {
        }

        public ReportInfo(DateTime date, int telidNr, string daldatra, TELIDCalibValues calibration)
        {
            Date = date;
            TELID_NR = telidNr;
            DALDATRA = daldatra;
            Calibration = calibration;
        }
    }
}
