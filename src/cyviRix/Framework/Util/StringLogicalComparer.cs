using System.Collections.Generic;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// This comparer is used when sorting string lists. It makes sure
    /// that lower case characters are compared as upper and that shorter
    /// strings of equal values are sorted before longer.
    /// It is cultural dependent though.
    /// </summary>
    public class StringLogicalComparer : IComparer<string>
    {
        /// <summary>
        /// Just forwards the comparation to the internal StringLogicalCompare-class.
        /// It is a CS-wrapper for what is otherways shlwapi.dll native functionality.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(string x, string y)
        {
            int iReturn = StringLogicalCompare.Compare(x, y);
            return iReturn;
        }
    }
}
