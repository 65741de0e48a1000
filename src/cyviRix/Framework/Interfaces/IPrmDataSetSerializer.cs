using System;
using System.Collections.Generic;
using System.Data;
using Neo.Core;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// The rows of a DataSet in the compact form that goes over the wire.
    /// </summary>
    public interface IPrmDataSetSerializer : IDisposable
    {
        long Length { get; }
        int Duration { get; set; }
        IEntityObjectList LoadIntoObjectStore(IObjectStore os, bool removeRowsNotReturned, bool markAsLoaded, out List<string> columnMismatches);
        DataSet LoadIntoNewDataSet();
    }
}
