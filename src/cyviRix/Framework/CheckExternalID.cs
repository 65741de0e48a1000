/*
 * Asks the database whether an identifier is unique by running the CheckUniqueID stored procedure
 * with a table name, a primary key, the key's column name, the value to check and a constraint,
 * and reduces every outcome to an int. Start unpacks five positional task parameters and passes
 * them to the static helper. The helper returns the procedure's scalar result, or -1 on a
 * SqlException, a null or DBNull result, or a result that is not an integer.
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

    public class CheckExternalId : SecuredSyncTask
    {
        public CheckExternalId() { }

        /// <summary>
        /// Callers get -1 for every failure path, so a return of -1 alone does not show whether the
        /// query failed or returned nothing usable.
        /// </summary>
        public static int CheckExternalIDServer(IDBContext dbCtx, string strTableName, Guid pkUid, string strPkUidName, string strCheckID, string strConstraint)
        {
            object v_Value = null;

            // The context is disposed when the using block ends, which also covers each early
            // return below.
            using (ObjectContext obCtx = dbCtx.GetObjectContext("CheckExternalIDServer", true))
            {

                DbObjectContextCommand command = new DbObjectContextCommand("EXECUTE CheckUniqueID @TableName, @PKey, @PKeyName, @CheckID, @Constraint");
                command.AddParameter("@TableName", strTableName);
                command.AddParameter("@PKey", pkUid);
                command.AddParameter("@PKeyName", strPkUidName);
                command.AddParameter("@CheckID", strCheckID);
                command.AddParameter("@Constraint", strConstraint);

                try
                {
                    v_Value = obCtx.ExecuteScalar(command);
                }
                catch (SqlException)
                {
                    return -1;
                }

                // ExecuteScalar yields DBNull when the first column holds SQL NULL and null when
                // no row comes back, and both give -1.
                if (v_Value == DBNull.Value || v_Value == null)
                {
                    return -1;
                }

                Int32 value;
                // Parsing the text form accepts any scalar whose ToString is an integer, such as a
                // boxed 5 or the string "5", while "5.0" fails to parse and yields -1.
                if (Int32.TryParse(v_Value.ToString(), out value))
                {
                    return value;
                }

                return -1;
            }
        }

        public override object Start(IDBContext dbContext, params object[] parameters)
        {
            // Parameters: piTableName As String,
            //             prPKey As Guid,
            //             pcPKeyName As String,
            //             pcCheckID As String,
            //             pcConstraint As String)

            string strTableName = (string)parameters[0];
            // The parameters are positional, and slot 1 must be a boxed Guid: a short array or a
            // wrong type throws before any database call.
            Guid pkUid = (Guid)parameters[1];
            string strPkUidName = (string)parameters[2];
            string strCheckID = (string)parameters[3];
            string strConstraint = (string)parameters[4];

            return CheckExternalIDServer(dbContext, strTableName, pkUid, strPkUidName, strCheckID, strConstraint);
        }
    }
}
