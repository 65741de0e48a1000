using System;
using System.Data;
using Neo.Core;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// The rows of one table in the compact form that goes over the wire.
    /// </summary>
    public interface IPrmDataTableSerializer
    {
        string TableName { get; }
        int RowCount { get; }
        long Length { get; }
        int Duration { get; set; }
        bool MarkAsLoaded { get; set; }
        DataColumn[] DataColumns { get; }
        string[] IgnoreLargeProperties { get; }
        int FieldCount { get; }
        object[] GetRowData(int index);
        string GetName(int i);
        int GetOrdinal(string name);
        Type GetFieldType(int i);
        DataTable GetSchemaTable();
        IEntityObjectList LoadIntoObjectStore(IObjectStore os, bool returnResults = false, bool markAsLoaded = false);
    }
}
