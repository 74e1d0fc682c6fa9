namespace BelveLia.Settings
{
    public enum FormatFile
    {
        CSV,
        XML
    }

    /// <summary>
    /// The report settings kept in Settings.xml.
    /// </summary>
    public class ReportFormat
    {
        public FormatFile Format_Report { get; set; } = FormatFile.CSV;
    }
}
