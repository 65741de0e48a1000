using System;
using System.Data.SqlClient;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// Looks into exceptions for the conditions that callers act on.
	/// </summary>
	public static class ExceptionProcessor
	{
		/// <summary>
		/// Determines whether an exception, or one of its inner exceptions, is a SQL Server deadlock (error 1205).
		/// </summary>
		public static bool IsSqlDeadlock(Exception e)
		{
			for (Exception ex = e; ex != null; ex = ex.InnerException)
			{
				SqlException sqlex = ex as SqlException;
				if (sqlex != null && sqlex.Number == 1205)
					return true;
			}
			return false;
		}
	}
}
