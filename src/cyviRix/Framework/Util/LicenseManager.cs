/*
 * Every LicenseCheck returns true: the parameterless one directly, and the DataSet one after
 * scanning table names, with its early returns also yielding true; FailLicense throws
 * InvalidLicenseException carrying the given message.
 */
using System.Data;
using cyviRix.Framework.Exceptions;

namespace cyviRix.Framework.Util
{
    public static class LicenseManager
    {
        public static bool LicenseCheck()
        {
            return true;
        }

        public static bool LicenseCheck(DataSet dsData)
        {
            foreach (DataTable dt in dsData.Tables)
            {
                if (dt.TableName.Contains("UserPRM"))
                {
                    return true;
                }
                if (dt.TableName.StartsWith("List"))
                {
                    return true;
                }
            }
            return true;
        }

        public static void FailLicense(string msg)
        {
            throw new InvalidLicenseException(msg);
        }
    }
}
