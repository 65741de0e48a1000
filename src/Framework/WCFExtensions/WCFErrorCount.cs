/*
 * Keeps process-wide counts of service errors and writes filtered error traces controlled by the
 * "WCFTraceLevel" switch. CountError always bumps the total with Interlocked, bumps a second
 * counter when the message contains "OutOfMemory", and routes its own failures to TraceError.
 * TraceError writes nothing when the switch is Off, the error is null, or FilterErrors matches a
 * login message.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Framework.WCFExtensions
{
	public static class WCFErrorCount
	{
		static int _TotalErrors;
		static int _OutOfMemoryErrors;
		public static void CountError(Exception error)
		{
			try
			{
				Interlocked.Increment(ref _TotalErrors);
				if (error.Message.Contains("OutOfMemory"))
				{
					Interlocked.Increment(ref _OutOfMemoryErrors);
				}
			}
			catch (Exception ex)
			{
				// A null error still adds to the total before its Message access throws and lands
				// here.
				WCFErrorCount.TraceError(ex, "WCF CountError Exception");
			}
		}
		public static int TotalErrors
		{
			get
			{
				return _TotalErrors;
			}
		}
		public static int OutOfMemoryErrors
		{
			get
			{
				return _OutOfMemoryErrors;
			}
		}

		/// <summary>
		/// With no configuration entry for the switch, the level defaults to Error.
		/// </summary>
		private static TraceSwitch WCFTraceSwitch = new TraceSwitch("WCFTraceLevel", "WCFTrace level", "Error");

		/// <summary>
		/// Read once at type initialization, so later switch changes do not alter it; callers can
		/// overwrite the field.
		/// </summary>
		public static bool WCFTraceVerbose = (WCFTraceSwitch.Level == TraceLevel.Verbose);

		public static void TraceError(Exception error, string message)
		{
			try
			{
				if (WCFTraceSwitch.Level == TraceLevel.Off) return;
				if (error == null) return;
				if (FilterErrors(error.Message)) return;

				// The {0,19} format right-aligns the timestamp in 19 characters.
				System.Diagnostics.Trace.WriteLine(String.Format("{0,19} {1}{2}{3}", DateTime.Now, message, Environment.NewLine, WCFTraceVerbose ? error.ToString() : error.Message));
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(String.Format("{0,19} TraceError - {1}", DateTime.Now, ex));
			}
		}

		//Filters out caught errors to be not displayed to the debug log
		public static bool FilterErrors(string msg)
		{
			// Verbose tracing shows every error, including the login noise filtered below.
			if (WCFTraceVerbose) return false;
			if (msg.Contains("rejected the client credentials")) return true;
			if (msg.Contains("user is not logged in")) return true;

			return false;
		}
	}
}
