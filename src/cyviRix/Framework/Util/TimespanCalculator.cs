/*
 * Turns a period description, stored as attributes on the root element of an XML document, into a
 * start and end date relative to today. The settings are quantity, unit, include, previous, next
 * and olderthan. StartDate computes the current period itself when quantity is 0 and otherwise
 * delegates to GetStartDate. EndDate first calls StartDate and returns null if there is no start.
 * It then derives the end from either the start day or the end of today. The custom unit reads
 * both dates directly from the document.
 */
using System;
using System.Xml;
using cyviRix.Framework.Xml;

namespace cyviRix.Framework.Util
{
    public class TimespanCalculator
    {
        /// <summary>
        /// Unit identifiers compared with the unitUid attribute. TimespanCustom takes its dates
        /// from the startdate and enddate attributes instead of computing them.
        /// </summary>
        public static Guid TimespanDay = new Guid("EC674F72-3723-4757-A592-E00422991758");

        public static Guid TimespanWeek = new Guid("E381F755-D236-4391-B9C3-87395A3BC0C1");

        public static Guid TimespanMonth = new Guid("CAF92530-A0E0-4DB4-9C63-1D86F2906224");

        public static Guid TimespanQuarter = new Guid("1F17E7FC-24B3-420C-B5E4-9B189CAAF374");

        public static Guid TimespanYear = new Guid("F1CBD341-0296-4100-99B7-2A67DB9737CB");

        public static Guid TimespanCustom = new Guid("b657552d-872a-4e05-b76a-298754f56ecd");

        /// <summary>
        /// Every setting is an attribute on this document's root element. The properties read and
        /// write it directly, so the document needs a DocumentElement.
        /// </summary>
        protected XmlDocument xmlDescription;

        public XmlDocument XmlDescription => xmlDescription;

        public DateTime? StartDate
        {
            get
            {
                // Quantity 0 means the current period containing today. A unit not matched below
                // falls through to null.
                if (DataXmlQuantity == 0m)
                {
                    if (DataXmlUnitUid == TimespanDay)
                    {
                        return DateTime.Today;
                    }
                    if (DataXmlUnitUid == TimespanWeek)
                    {
                        // Weeks start on Sunday because DayOfWeek counts Sunday as 0: on a
                        // Wednesday (3) this goes back three days.
                        return DateTime.Today.AddDays(0.0 - Convert.ToDouble(DateTime.Today.DayOfWeek));
                    }
                    if (DataXmlUnitUid == TimespanMonth)
                    {
                        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    }
                    if (DataXmlUnitUid == TimespanQuarter)
                    {
                        int quarterStartMonth = DateTime.Today.Month;
                        // Months 4, 5 and 6 have remainders 1, 2 and 0, so each maps back to 4,
                        // the first month of its quarter.
                        switch (quarterStartMonth % 3)
                        {
                            case 0:
                                quarterStartMonth -= 2;
                                break;
                            case 2:
                                quarterStartMonth--;
                                break;
                        }
                        return new DateTime(DateTime.Today.Year, quarterStartMonth, 1);
                    }
                    if (DataXmlUnitUid == TimespanYear)
                    {
                        return new DateTime(DateTime.Today.Year, 1, 1);
                    }
                    if (DataXmlUnitUid == TimespanCustom)
                    {
                        // XmlUtil receives default(DateTime) as the fallback argument for the
                        // startdate attribute.
                        return XmlUtil.GetAttributeValue(xmlDescription.DocumentElement, "startdate", default(DateTime));
                    }
                }
                else
                {
                    if (DataXmlOldThan)
                    {
                        // With olderthan set, the range has a fixed lower bound of 1 January 1800,
                        // and EndDate takes its upper bound from GetStartDate.
                        return new DateTime(1800, 1, 1);
                    }
                    return GetStartDate();
                }
                return null;
            }
        }

        public DateTime? EndDate
        {
            get
            {
                DateTime? startDate = StartDate;
                if (!startDate.HasValue)
                {
                    return null;
                }
                // Last millisecond of today, or of yesterday when include is false. Several
                // branches below build on this value.
                DateTime endOfLastDay = DateTime.Today.AddDays(1.0).AddMilliseconds(-1.0);
                if (!DataXmlInclude)
                {
                    endOfLastDay = endOfLastDay.AddDays(-1.0);
                }
                // Last millisecond of the start day. The quantity-based branches add whole days,
                // months or years to it.
                DateTime endOfStartDay = startDate.Value.AddDays(1.0).AddMilliseconds(-1.0);
                if (DataXmlOldThan)
                {
                    DateTime? oldestStartDate = GetStartDate();
                    if (oldestStartDate.HasValue)
                    {
                        return oldestStartDate.Value.AddDays(1.0).AddMilliseconds(-1.0);
                    }
                    return null;
                }
                if (DataXmlQuantity == 0m)
                {
                    if (DataXmlUnitUid == TimespanDay)
                    {
                        return endOfStartDay;
                    }
                    if (DataXmlUnitUid == TimespanWeek)
                    {
                        double saturday = 6.0;
                        // With include true on a Wednesday, this adds 6 - 3 = 3 days to the end of
                        // today, which is the end of Saturday.
                        return endOfLastDay.AddDays(saturday - Convert.ToDouble(DateTime.Today.DayOfWeek));
                    }
                    if (DataXmlUnitUid == TimespanMonth)
                    {
                        return new DateTime(endOfLastDay.Year, endOfLastDay.Month, 1).AddMonths(1).AddMilliseconds(-1.0);
                    }
                    if (DataXmlUnitUid == TimespanQuarter)
                    {
                        int quarterStartMonth = endOfLastDay.Month;
                        // Same quarter-start rule as in StartDate, written as one expression.
                        // Month 5 gives 5 - (2 - 1) = 4, month 6 gives 6 - (0 + 2) = 4, and month
                        // 4 gives 4 - (1 - 1) = 4. Three months later, minus a millisecond, is the
                        // last instant of the quarter.
                        quarterStartMonth -= quarterStartMonth % 3 - ((quarterStartMonth % 3 == 0) ? (-2) : 1);
                        DateTime quarterStart = new DateTime(endOfLastDay.Year, quarterStartMonth, 1);
                        return quarterStart.AddMonths(3).AddMilliseconds(-1.0);
                    }
                    if (DataXmlUnitUid == TimespanYear)
                    {
                        return new DateTime(DateTime.Today.Year, 12, 31, 23, 59, 59, 999);
                    }
                    if (DataXmlUnitUid == TimespanCustom)
                    {
                        return XmlUtil.GetAttributeValue(xmlDescription.DocumentElement, "enddate", default(DateTime));
                    }
                }
                else
                {
                    // With previous set on the day unit, the range ends at endOfLastDay whatever
                    // the quantity.
                    if (DataXmlPrevious && DataXmlUnitUid == TimespanDay)
                    {
                        return endOfLastDay;
                    }
                    // Example with quantity 3 and include true: StartDate is today minus 3 days,
                    // so adding 3 days to the end of that day gives the end of today. With include
                    // false, one day fewer gives the end of yesterday.
                    if (DataXmlUnitUid == TimespanDay)
                    {
                        if (DataXmlInclude || DataXmlOldThan)
                        {
                            return endOfStartDay.AddDays((double)DataXmlQuantity);
                        }
                        return endOfStartDay.AddDays((double)DataXmlQuantity - 1.0);
                    }
                    if (DataXmlUnitUid == TimespanWeek)
                    {
                        if (!DataXmlInclude)
                        {
                            return endOfStartDay.AddDays(Convert.ToDouble(DataXmlQuantity * 7m) - 1.0);
                        }
                        // With quantity 1 and include true, StartDate is last week's Sunday, and
                        // 13 days after the end of that day is this week's Saturday. Without
                        // include, 6 days gives last week's Saturday.
                        return endOfStartDay.AddDays((Convert.ToDouble(DataXmlQuantity) + 1.0) * 7.0 - 1.0);
                    }
                    if (DataXmlUnitUid == TimespanMonth)
                    {
                        if (!DataXmlInclude)
                        {
                            return endOfStartDay.AddMonths((int)DataXmlQuantity).AddDays(-1.0);
                        }
                        // With quantity 2 in May and include true, the start is March 1. The end
                        // of that day plus 3 months is June 1, and one day back gives May 31 at
                        // 23:59:59.999.
                        return endOfStartDay.AddMonths((int)DataXmlQuantity + 1).AddDays(-1.0);
                    }
                    // Quarters and years follow the same pattern: quantity periods from the start
                    // day, one more period when include is true, then one day back.
                    if (DataXmlUnitUid == TimespanQuarter)
                    {
                        if (!DataXmlInclude)
                        {
                            return endOfStartDay.AddMonths((int)DataXmlQuantity * 3).AddDays(-1.0);
                        }
                        return endOfStartDay.AddMonths(((int)DataXmlQuantity + 1) * 3).AddDays(-1.0);
                    }
                    if (DataXmlUnitUid == TimespanYear)
                    {
                        if (!DataXmlInclude)
                        {
                            return endOfStartDay.AddYears((int)DataXmlQuantity).AddDays(-1.0);
                        }
                        return endOfStartDay.AddYears((int)DataXmlQuantity + 1).AddDays(-1.0);
                    }
                    if (DataXmlUnitUid == TimespanCustom)
                    {
                        return XmlUtil.GetAttributeValue(xmlDescription.DocumentElement, "enddate", default(DateTime));
                    }
                }
                return null;
            }
        }

        public decimal DataXmlQuantity
        {
            get
            {
                // Convert.ToDecimal here and ToString in the setter both use the current culture,
                // so a value reads back as written only under the same culture.
                string attribute = xmlDescription.DocumentElement.GetAttribute("quantity");
                if (!string.IsNullOrEmpty(attribute))
                {
                    return Convert.ToDecimal(attribute);
                }
                return 0m;
            }
            set
            {
                xmlDescription.DocumentElement.SetAttribute("quantity", value.ToString());
            }
        }

        public bool DataXmlPrevious
        {
            get
            {
                return xmlDescription.DocumentElement.GetAttribute("previous") == "true";
            }
            set
            {
                xmlDescription.DocumentElement.SetAttribute("previous", value ? "true" : "false");
            }
        }

        public bool DataXmlNext
        {
            get
            {
                return xmlDescription.DocumentElement.GetAttribute("next") == "true";
            }
            set
            {
                xmlDescription.DocumentElement.SetAttribute("next", value ? "true" : "false");
            }
        }

        public bool DataXmlOldThan
        {
            get
            {
                return xmlDescription.DocumentElement.GetAttribute("olderthan") == "true";
            }
            set
            {
                xmlDescription.DocumentElement.SetAttribute("olderthan", value ? "true" : "false");
            }
        }

        public Guid DataXmlUnitUid
        {
            get
            {
                string attribute = xmlDescription.DocumentElement.GetAttribute("unitUid");
                if (!string.IsNullOrEmpty(attribute))
                {
                    return new Guid(attribute);
                }
                return Guid.Empty;
            }
            set
            {
                // Guid.Empty is never written, so assigning it leaves any existing unitUid in
                // place.
                if (value != Guid.Empty)
                {
                    xmlDescription.DocumentElement.SetAttribute("unitUid", value.ToString());
                }
            }
        }

        public bool DataXmlInclude
        {
            get
            {
                string attribute = xmlDescription.DocumentElement.GetAttribute("include");
                if (!string.IsNullOrEmpty(attribute))
                {
                    return attribute == "true";
                }
                // A missing or empty include attribute counts as true.
                return true;
            }
            set
            {
                xmlDescription.DocumentElement.SetAttribute("include", value ? "true" : "false");
            }
        }

        public TimespanCalculator()
        {
            // A bare root element gives the attribute-based properties a DocumentElement to work
            // on.
            xmlDescription = new XmlDocument();
            xmlDescription.LoadXml("<root/>");
        }

        public TimespanCalculator(XmlDocument xmlDescription)
        {
            // The caller's document is kept by reference, so the setters change that document
            // directly.
            this.xmlDescription = xmlDescription;
        }

        public TimespanCalculator(string description)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(description);
            xmlDescription = xmlDocument;
        }

        private DateTime? GetStartDate()
        {
            // With next on the day unit, the start is today when include is true and tomorrow
            // otherwise; quantity is ignored.
            if (DataXmlNext && DataXmlUnitUid == TimespanDay)
            {
                if (DataXmlInclude)
                {
                    return DateTime.Today;
                }
                return DateTime.Today.AddDays(1.0);
            }
            if (DataXmlUnitUid == TimespanDay)
            {
                return DateTime.Today.AddDays(0.0 - Convert.ToDouble(DataXmlQuantity));
            }
            if (DataXmlUnitUid == TimespanWeek)
            {
                DateTime weekDay;
                if (DataXmlNext)
                {
                    weekDay = DateTime.Today;
                    if (DataXmlInclude)
                    {
                        return weekDay.AddDays(0.0 - Convert.ToDouble(DateTime.Today.DayOfWeek));
                    }
                    // Without include, the range starts at next Sunday: on a Wednesday that is 7 -
                    // 3 = 4 days ahead.
                    return weekDay.AddDays(7.0 - Convert.ToDouble(DateTime.Today.DayOfWeek));
                }
                // Goes back quantity weeks, then to that week's Sunday: quantity 1 on a Wednesday
                // is 7 + 3 = 10 days back.
                weekDay = DateTime.Today.AddDays(0.0 - Convert.ToDouble(DataXmlQuantity * 7m));
                return weekDay.AddDays(0.0 - Convert.ToDouble(DateTime.Today.DayOfWeek));
            }
            if (DataXmlUnitUid == TimespanMonth)
            {
                DateTime monthDay;
                if (DataXmlNext)
                {
                    if (DataXmlInclude)
                    {
                        monthDay = DateTime.Today;
                    }
                    else
                    {
                        monthDay = DateTime.Today.AddMonths(1);
                    }
                }
                else
                {
                    monthDay = DateTime.Today.AddMonths(-Convert.ToInt32(DataXmlQuantity));
                }
                // Whichever date was chosen, the result is the first day of its month.
                return new DateTime(monthDay.Year, monthDay.Month, 1);
            }
            if (DataXmlUnitUid == TimespanQuarter)
            {
                int quarterStartMonth = DateTime.Today.Month;
                switch (quarterStartMonth % 3)
                {
                    case 0:
                        quarterStartMonth -= 2;
                        break;
                    case 2:
                        quarterStartMonth--;
                        break;
                }
                DateTime quarterStart = new DateTime(DateTime.Today.Year, quarterStartMonth, 1);
                // The quarter moves forward by quantity times three months only for next without
                // include, and backward only with previous. Otherwise the current quarter's start
                // is kept.
                if (DataXmlNext)
                {
                    if (!DataXmlInclude)
                    {
                        return quarterStart.AddMonths(Convert.ToInt32(DataXmlQuantity * 3m));
                    }
                    return quarterStart;
                }
                if (DataXmlPrevious)
                {
                    return quarterStart.AddMonths(-Convert.ToInt32(DataXmlQuantity * 3m));
                }
                return quarterStart;
            }
            if (DataXmlUnitUid == TimespanYear)
            {
                DateTime yearDay;
                if (DataXmlNext)
                {
                    if (DataXmlInclude)
                    {
                        yearDay = DateTime.Today;
                    }
                    else
                    {
                        yearDay = DateTime.Today.AddYears(1);
                    }
                }
                else
                {
                    yearDay = DateTime.Today.AddYears(-Convert.ToInt32(DataXmlQuantity));
                }
                return new DateTime(yearDay.Year, 1, 1);
            }
            // With no unit, the start comes from an attribute spelled StartDate, not the startdate
            // read by the custom unit. DateTime.Parse uses the current culture. StartDate reaches
            // this branch only when quantity is non-zero.
            if (DataXmlUnitUid == Guid.Empty)
            {
                string attribute = xmlDescription.DocumentElement.GetAttribute("StartDate");
                if (!string.IsNullOrEmpty(attribute))
                {
                    return DateTime.Parse(attribute);
                }
            }
            return null;
        }
    }
}
