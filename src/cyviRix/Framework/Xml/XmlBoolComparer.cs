/*
 * Compares XPath sort keys as booleans, so that false orders before true for an ascending sort and
 * after true for a descending one. Values that are equal as booleans compare as 0.
 */
using System;
using System.Collections;
using System.Xml.XPath;

namespace cyviRix.Framework.Xml
{
    // sort the xml by boolean values.  If value is empty then apply the default value
    public class XmlBoolComparer : IComparer
    {
        protected XmlSortOrder sortOrder;
        protected bool defaultValue;

        public XmlBoolComparer(XmlSortOrder sortOrder, bool defaultValue)
        {
            this.sortOrder = sortOrder;
            this.defaultValue = defaultValue;
        }

        public int Compare(object x, object y)
        {
            // Both arguments must be strings or null, or the casts throw InvalidCastException.
            // Text other than true or false in any letter case makes Convert.ToBoolean throw
            // FormatException.
            string xValue = (string)x;
            string yValue = (string)y;

            if (String.IsNullOrEmpty(xValue))
            {
                // bool.ToString gives "True" or "False", which Convert.ToBoolean parses back.
                xValue = defaultValue.ToString();
            }

            if (String.IsNullOrEmpty(yValue))
            {
                yValue = defaultValue.ToString();
            }

            bool xBool = Convert.ToBoolean(xValue);
            bool yBool = Convert.ToBoolean(yValue);

            if (xBool == yBool)
            {
                return 0;
            }
            else
            {
                // For example, x="false" and y="true" return -1 in ascending order, putting false
                // first, and return 1 in descending order.
                if ((!xBool) && (yBool))
                {
                    return (sortOrder == XmlSortOrder.Ascending) ? -1 : 1;
                }
                else
                {
                    return (sortOrder == XmlSortOrder.Ascending) ? 1 : -1;
                }
            }
        }
    }
}
