using System.Drawing.Printing;

namespace cyviRix.Framework.Reporting
{
	/// <summary>
	/// The printer to print a report on, and the offsets of the page in inches.
	/// </summary>
	public class ReportPrintSettings
	{
		public PrinterSettings PrinterSettings { get; set; }
		public float OffsetTop { get; set; }
		public float OffsetLeft { get; set; }
	}
}
