using System.Collections.Generic;

namespace BelveLia.Logging
{
    /// <summary>
    /// The XML report: every row written so far.
    /// </summary>
    public class FileReport
    {
        public List<ReportInfo> ListReport { get; set; } = new List<ReportInfo>();
    }
}
