using System;
using System.Text;
using System.Data.SqlClient;

namespace cyviRix.Framework.NeoWrapper
{
    /// <summary>
    /// a delegate to do stuff before a row gets `inserted' into the db
    /// </summary>
    /// <param name="buider">the string builder that holds the results</param>
    /// <param name="table">name of the table we are interested in</param>
    /// <param name="lastModifiedBy">the last modified by guid</param>
    public delegate void PreInsertHandler(StringBuilder buider, string table, Guid lastModifiedBy);
    /// <summary>
    /// a delegate to do stuff before a row gets `updated' into the db
    /// </summary>
    /// <param name="buider">the string builder that holds the results</param>
    /// <param name="table">name of the table we are interested in</param>
    /// <param name="lastModifiedBy">the last modified by guid</param>
    public delegate void PreUpdateHandler(StringBuilder buider, string table, Guid lastModifiedBy);
}
