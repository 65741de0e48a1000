/*
 * Gets the next id formed from a seed string by running the GetNextAlphaAppendedId procedure with
 * a seed, a table name, a constraint and a comma-delimited exclude list. Start needs two
 * positional parameters and accepts two optional ones. The four-argument helper forwards to the
 * five-argument one with an empty exclude list. A SqlException, or a result that is not exactly
 * one table with one row, yields an empty string instead of an error.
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
    public class GetNextAlphaAppendedId : SecuredSyncTask
    {
        public GetNextAlphaAppendedId() { }

        /// <remarks>
        /// Returns the Seed value with the next sequential id appended.
        /// </remarks>
        protected static string GetNextAlphaAppendedServer(IDBContext dbCtx,
                                                            string strSeed,
                                                            string strTable,
                                                            string strConstraint, 
                                                            string commaDelimitedExcludeList)
        {
            // The value stays empty unless the fetch succeeds with the expected shape, so callers
            // must treat an empty string as "no id produced".
            String strNextId = String.Empty;

            using (ObjectContext obCtx = dbCtx.GetObjectContext("GetNextAlphaAppendedServer", true))
            {
                try
                {
                    // The argument array alternates names and values, with each parameter name
                    // placed directly before its value.
                    using (DataSet dsTemp = obCtx.DbDataStore.FetchDataSet("GetNextAlphaAppendedId",
                                                                            new Object[] { "@Seed", strSeed,
                                                                                           "@TableName", strTable,
                                                                                           "@Constraint", strConstraint,
                                                                                           "@ExcludeList", commaDelimitedExcludeList }))
                    {
                        if (dsTemp != null && dsTemp.Tables.Count == 1 && dsTemp.Tables[0].Rows.Count == 1)
                        {
                            // Only the first column of the single row is read, and a DBNull there
                            // becomes an empty string through ToString.
                            strNextId = dsTemp.Tables[0].Rows[0][0].ToString();
                        }
                    }
                }
                catch (SqlException)
                {
                    // Do Nothing
                }
            }

            return strNextId;
        }

        /// <summary>
        /// Overload for callers with nothing to exclude, which passes an empty exclude list.
        /// </summary>
        protected static string GetNextAlphaAppendedServer(IDBContext dbCtx,
                                                            string strSeed,
                                                            string strTable,
                                                            string strConstraint)
        {
            return GetNextAlphaAppendedServer(dbCtx, strSeed, strTable, strConstraint, String.Empty);
        }
        public override object Start(IDBContext dbContext, params object[] parameters)
        {
            string strSeed = (string)parameters[0];
            string strTable = (string)parameters[1];

            // For example, Start(ctx, seed, table) uses constraint "ExternalID" with an empty
            // exclude list, while a fourth parameter supplies the comma-delimited exclusions.
            string constraint = "ExternalID";
            if (parameters.Length >= 3)
            {
                constraint = (string)parameters[2];
            }

            string commaSeparatelist = String.Empty;
            if (parameters.Length >= 4)
            {
                commaSeparatelist = (string)parameters[3];
            }

            return GetNextAlphaAppendedServer(dbContext, strSeed, strTable, constraint, commaSeparatelist);
        }

    }
}
