/*
 * Reports an exception together with a string naming its source.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    public interface IReportException
    {
        void ReportException(Exception ex, string source);
    }
}
