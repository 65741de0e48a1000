using System.Data.SqlClient;
using Neo.Core;

namespace cyviRix.Framework.DB
{
    public abstract class PrmSqlLib
    {
        /// <summary>
        /// Gets the column type.
        /// </summary>
        /// <param name="emap">The emap.</param>
        /// <param name="columnName">The column name.</param>
        public abstract string GetColumnType(IEntityMap emap, string columnName);
    }
}
