/*
 * A date and time value of the PRM types, made from a DateTime. The XML readers (XUtil.ConvertValue,
 * XmlUtil.ConvertValue) create it from parsed element or attribute text.
 */
using System;

namespace cyviRix.Framework.Types
{
    public class PrmDateTime
    {
        private readonly DateTime value;

        public PrmDateTime(DateTime value)
        {
            this.value = value;
        }
    }
}
