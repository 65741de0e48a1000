/*
 * Reports the current process's private memory and .NET CLR heap sizes in megabytes through one
 * PerformanceCounter whose CounterName is switched before each read. StartSnapShot stores baseline
 * values in fields; TakeSnapShot forces a full collection and reports each value beside its change
 * from that baseline, so without a prior StartSnapShot the diffs are measured from zero. Callers
 * who are not administrators get a message string or zero instead of readings. Because one counter
 * object is retargeted per read, an instance should not be used from several threads at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;

namespace Framework.Util
{
	public class PerfCounter : IDisposable
	{
		/// <summary>
		/// 1024 * 1024 bytes; the float twin keeps fractions when dividing float counter values.
		/// </summary>
		const long BYTESPERMEGABYTE = 1048576L;
		const float FLOATBYTESPERMEGABYTE = 1048576f;

		PerformanceCounter pc = null;

		public PerfCounter()
		{
			pc = new PerformanceCounter();
			using (Process p = Process.GetCurrentProcess())
			{
				// The counter instance is the executable name without extension, for example
				// "MyService.exe" gives "MyService".
				pc.InstanceName = Path.GetFileNameWithoutExtension(p.MainModule.FileName);
			}
			// CounterName stays unset until a read method chooses one.
			pc.CategoryName = ".Net CLR Memory";
		}

		public bool IsAnAdministrator
		{
			// Checked on every call, not cached.
			get { WindowsIdentity identity = WindowsIdentity.GetCurrent(); WindowsPrincipal principal = new WindowsPrincipal(identity); return principal.IsInRole(WindowsBuiltInRole.Administrator); }
		}

		string adminMsg = "You must run as administrator in order to perform this operation";

		public string StartSnapShot()
		{
			if (!IsAnAdministrator) { return adminMsg; }

			using (Process p = Process.GetCurrentProcess())
			{
				PhyMem = p.PrivateMemorySize64;
			}

			pc.CounterName = "Gen 0 Heap Size";
			genZero = pc.NextValue();
			pc.CounterName = "Gen 1 Heap Size";
			genOne = pc.NextValue();
			pc.CounterName = "Gen 2 Heap Size";
			genTwo = pc.NextValue();

			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Snapshot initialized:");
			// PhyMem / BYTESPERMEGABYTE is integer division, so 157286399 bytes shows as "149.00";
			// the heap lines use float division and keep fractions.
			sb.AppendFormat("MB    start: {0,2:0.00}", (PhyMem / BYTESPERMEGABYTE));
			sb.AppendLine("");
			sb.AppendFormat("Gen 0 start: {0,2:0.00}", (genZero / FLOATBYTESPERMEGABYTE));
			sb.AppendLine("");
			sb.AppendFormat("Gen 1 start: {0,2:0.00}", (genOne / FLOATBYTESPERMEGABYTE));
			sb.AppendLine("");
			sb.AppendFormat("Gen 2 start: {0,2:0.00}", (genTwo / FLOATBYTESPERMEGABYTE));
			sb.AppendLine("");

			return sb.ToString();
		}

		public string TakeSnapShot()
		{
			if (!IsAnAdministrator) { return adminMsg; }

			// Collecting and running finalizers first makes the readings reflect only memory still
			// live.
			GC.Collect();
			GC.WaitForPendingFinalizers();

			long phyDiff = 0;
			using (Process p = Process.GetCurrentProcess())
			{
				// Negative when private memory shrank since the baseline.
				phyDiff = p.PrivateMemorySize64 - PhyMem;
			}

			pc.CounterName = "Gen 0 Heap Size";
			// For example a baseline of 4194304 and a reading of 6291456 give a diff of 2097152,
			// printed as 2.00 MB.
			float genZeroDiff = pc.NextValue() - genZero;
			pc.CounterName = "Gen 1 Heap Size";
			float genOneDiff = pc.NextValue() - genOne;
			pc.CounterName = "Gen 2 Heap Size";
			float genTwoDiff = pc.NextValue() - genTwo;

			StringBuilder sb = new StringBuilder();
			sb.AppendLine("GC Snapshot taken:");
			sb.AppendFormat("MB    start: {0,2:0.00} diff: {1,2:0.00}", (PhyMem / BYTESPERMEGABYTE), (phyDiff / FLOATBYTESPERMEGABYTE));
			sb.AppendLine("");
			sb.AppendFormat("Gen 0 start: {0,2:0.00} diff: {1,2:0.00}", (genZero / FLOATBYTESPERMEGABYTE), (genZeroDiff / FLOATBYTESPERMEGABYTE));
			sb.AppendLine("");
			sb.AppendFormat("Gen 1 start: {0,2:0.00} diff: {1,2:0.00}", (genOne / FLOATBYTESPERMEGABYTE), (genOneDiff / FLOATBYTESPERMEGABYTE));
			sb.AppendLine("");
			sb.AppendFormat("Gen 2 start: {0,2:0.00} diff: {1,2:0.00}", (genTwo / FLOATBYTESPERMEGABYTE), (genTwoDiff / FLOATBYTESPERMEGABYTE));
			sb.AppendLine("");

			return sb.ToString();
		}

		public float GetHandles()
		{
			// A zero here cannot be told apart from a real zero reading; this count is not scaled
			// to megabytes.
			if (!IsAnAdministrator) { return 0; }
			pc.CounterName = "# GC Handles";
			return pc.NextValue();
		}

		public float GetGenZeroHeap()
		{
			if (!IsAnAdministrator) { return 0; }
			pc.CounterName = "Gen 0 Heap Size";
			return pc.NextValue() / FLOATBYTESPERMEGABYTE;
		}

		public float GetGenOneHeap()
		{
			if (!IsAnAdministrator) { return 0; }
			pc.CounterName = "Gen 1 Heap Size";
			return pc.NextValue() / FLOATBYTESPERMEGABYTE;
		}

		public float GetGenTwoHeap()
		{
			if (!IsAnAdministrator) { return 0; }
			pc.CounterName = "Gen 2 Heap Size";
			return pc.NextValue() / FLOATBYTESPERMEGABYTE;
		}

		public float GetLargeHeap()
		{
			if (!IsAnAdministrator) { return 0; }
			pc.CounterName = "Large Object Heap size";
			return pc.NextValue() / FLOATBYTESPERMEGABYTE;
		}

		/// <summary>
		/// Baseline values filled only by StartSnapShot.
		/// </summary>
		long PhyMem;
		float genZero;
		float genOne;
		float genTwo;

		public void Dispose()
		{
			pc.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
