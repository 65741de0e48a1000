/*
 * Draws an id for a table from the GetUniqueID stored procedure under a constraint. Start reads
 * the table name and an optional constraint, which defaults to "ExternalID". The static helper
 * returns the procedure's scalar as an Int32, or -1 when the call raises a SqlException.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Neo.Core;
using Neo.Database;

using cyviRix.Framework.Context;
using cyviRix.Framework.Service;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Exceptions;

namespace cyviRix.Framework
{
    public class GetExternalId : SecuredSyncTask
    {
        #region Constructor

        public GetExternalId() { }

        #endregion Constructor

        #region Methods

        protected static Int32 GetExternalIDServer(IDBContext dbCtx, string strTable, string strConstraint)
        {
            object v_Value = null;

            using (ObjectContext obCtx = dbCtx.GetObjectContext("GetExternalIDServer", true))
            {

                DbObjectContextCommand command = new DbObjectContextCommand("EXECUTE GetUniqueID @TableName, @Constraint");
                command.AddParameter("@TableName", strTable);
                command.AddParameter("@Constraint", strConstraint);

                try
                {
                    v_Value = obCtx.ExecuteScalar(command);
                }
                catch (SqlException)
                {
                    return -1;
                }

                // The scalar is unboxed directly, so a null or DBNull result, or one not boxed as
                // Int32, throws here instead of returning -1.
                return (Int32)v_Value;
            }
        }

        public override object Start(IDBContext dbContext, params object[] parameters)
        {
            // Parameters: piTableName As String

            string strTable = (string)parameters[0];
            string constraint = "ExternalID";
            // For example, Start(ctx, "T") runs with constraint "ExternalID", while Start(ctx,
            // "T", "Code") runs with "Code", and any extra parameters are ignored.
            if (parameters.Length >= 2)
            {
                constraint = (string)parameters[1];
            }

            return GetExternalIDServer(dbContext, strTable, constraint);
        } 
        #endregion Methods
    }
}
