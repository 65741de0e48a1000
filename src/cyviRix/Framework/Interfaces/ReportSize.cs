namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// The paper size a report asks for: a name, and width and height as written in the report (e.g. "8.5in").
    /// </summary>
    public class ReportSize
    {
        public string Name { get; set; }
        public string WidthString { get; set; }
        public string HeightString { get; set; }
    }
}
