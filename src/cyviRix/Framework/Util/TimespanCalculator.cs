using System;
using System.Xml;
using cyviRix.Framework.Xml;

namespace cyviRix.Framework.Util
{
    public class TimespanCalculator
    {
        public static Guid TimespanDay = new Guid("EC674F72-3723-4757-A592-E00422991758");

        public static Guid TimespanWeek = new Guid("E381F755-D236-4391-B9C3-87395A3BC0C1");

        public static Guid TimespanMonth = new Guid("CAF92530-A0E0-4DB4-9C63-1D86F2906224");

        public static Guid TimespanQuarter = new Guid("1F17E7FC-24B3-420C-B5E4-9B189CAAF374");

        public static Guid TimespanYear = new Guid("F1CBD341-0296-4100-99B7-2A67DB9737CB");

        public static Guid TimespanCustom = new Guid("b657552d-872a-4e05-b76a-298754f56ecd");

        protected XmlDocument xmlDescription;

        public XmlDocument XmlDescription => xmlDescription;

        public DateTime? StartDate
        {
            get
            {
                if (DataXmlQuantity == 0m)
                {
                    if (DataXmlUnitUid == TimespanDay)
                    {
                        return DateTime.Today;
                    }
                    if (DataXmlUnitUid == TimespanWeek)
                    {
                        return DateTime.Today.AddDays(0.0 - Convert.ToDouble(DateTime.Today.DayOfWeek));
                    }
                    if (DataXmlUnitUid == TimespanMonth)
                    {
                        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    }
                    if (DataXmlUnitUid == TimespanQuarter)
                    {
                        int num = DateTime.Today.Month;
                        switch (num % 3)
                        {
                            case 0:
                                num -= 2;
                                break;
                            case 2:
                                num--;
                                break;
                        }
                        return new DateTime(DateTime.Today.Year, num, 1);
                    }
                    if (DataXmlUnitUid == TimespanYear)
                    {
                        return new DateTime(DateTime.Today.Year, 1, 1);
                    }
                    if (DataXmlUnitUid == TimespanCustom)
                    {
                        return XmlUtil.GetAttributeValue(xmlDescription.DocumentElement, "startdate", default(DateTime));
                    }
                }
                else
                {
                    if (DataXmlOldThan)
                    {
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
                DateTime t = DateTime.Today.AddDays(1.0).AddMilliseconds(-1.0);
                if (!DataXmlInclude)
                {
                    t = t.AddDays(-1.0);
                }
                DateTime t2 = startDate.Value.AddDays(1.0).AddMilliseconds(-1.0);
                if (DataXmlOldThan)
                {
                    DateTime? startDate2 = GetStartDate();
                    if (startDate2.HasValue)
                    {
                        return startDate2.Value.AddDays(1.0).AddMilliseconds(-1.0);
                    }
                    return null;
                }
                if (DataXmlQuantity == 0m)
                {
                    if (DataXmlUnitUid == TimespanDay)
                    {
                        return t2;
                    }
                    if (DataXmlUnitUid == TimespanWeek)
                    {
                        double num = 6.0;
                        return t.AddDays(num - Convert.ToDouble(DateTime.Today.DayOfWeek));
                    }
                    if (DataXmlUnitUid == TimespanMonth)
                    {
                        return new DateTime(t.Year, t.Month, 1).AddMonths(1).AddMilliseconds(-1.0);
                    }
                    if (DataXmlUnitUid == TimespanQuarter)
                    {
                        int num2 = t.Month;
                        num2 -= num2 % 3 - ((num2 % 3 == 0) ? (-2) : 1);
                        DateTime dateTime = new DateTime(t.Year, num2, 1);
                        return dateTime.AddMonths(3).AddMilliseconds(-1.0);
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
                    if (DataXmlPrevious && DataXmlUnitUid == TimespanDay)
                    {
                        return t;
                    }
                    if (DataXmlUnitUid == TimespanDay)
                    {
                        if (DataXmlInclude || DataXmlOldThan)
                        {
                            return t2.AddDays((double)DataXmlQuantity);
                        }
                        return t2.AddDays((double)DataXmlQuantity - 1.0);
                    }
                    if (DataXmlUnitUid == TimespanWeek)
                    {
                        if (!DataXmlInclude)
                        {
                            return t2.AddDays(Convert.ToDouble(DataXmlQuantity * 7m) - 1.0);
                        }
                        return t2.AddDays((Convert.ToDouble(DataXmlQuantity) + 1.0) * 7.0 - 1.0);
                    }
                    if (DataXmlUnitUid == TimespanMonth)
                    {
                        if (!DataXmlInclude)
                        {
                            return t2.AddMonths((int)DataXmlQuantity).AddDays(-1.0);
                        }
                        return t2.AddMonths((int)DataXmlQuantity + 1).AddDays(-1.0);
                    }
                    if (DataXmlUnitUid == TimespanQuarter)
                    {
                        if (!DataXmlInclude)
                        {
                            return t2.AddMonths((int)DataXmlQuantity * 3).AddDays(-1.0);
                        }
                        return t2.AddMonths(((int)DataXmlQuantity + 1) * 3).AddDays(-1.0);
                    }
                    if (DataXmlUnitUid == TimespanYear)
                    {
                        if (!DataXmlInclude)
                        {
                            return t2.AddYears((int)DataXmlQuantity).AddDays(-1.0);
                        }
                        return t2.AddYears((int)DataXmlQuantity + 1).AddDays(-1.0);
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
                return true;
            }
            set
            {
                xmlDescription.DocumentElement.SetAttribute("include", value ? "true" : "false");
            }
        }

        public TimespanCalculator()
        {
            xmlDescription = new XmlDocument();
            xmlDescription.LoadXml("<root/>");
        }

        public TimespanCalculator(XmlDocument xmlDescription)
        {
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
                DateTime dateTime;
                if (DataXmlNext)
                {
                    dateTime = DateTime.Today;
                    if (DataXmlInclude)
                    {
                        return dateTime.AddDays(0.0 - Convert.ToDouble(DateTime.Today.DayOfWeek));
                    }
                    return dateTime.AddDays(7.0 - Convert.ToDouble(DateTime.Today.DayOfWeek));
                }
                dateTime = DateTime.Today.AddDays(0.0 - Convert.ToDouble(DataXmlQuantity * 7m));
                return dateTime.AddDays(0.0 - Convert.ToDouble(DateTime.Today.DayOfWeek));
            }
            if (DataXmlUnitUid == TimespanMonth)
            {
                DateTime dateTime2;
                if (DataXmlNext)
                {
                    if (DataXmlInclude)
                    {
                        dateTime2 = DateTime.Today;
                    }
                    else
                    {
                        dateTime2 = DateTime.Today.AddMonths(1);
                    }
                }
                else
                {
                    dateTime2 = DateTime.Today.AddMonths(-Convert.ToInt32(DataXmlQuantity));
                }
                return new DateTime(dateTime2.Year, dateTime2.Month, 1);
            }
            if (DataXmlUnitUid == TimespanQuarter)
            {
                int num = DateTime.Today.Month;
                switch (num % 3)
                {
                    case 0:
                        num -= 2;
                        break;
                    case 2:
                        num--;
                        break;
                }
                DateTime dateTime3 = new DateTime(DateTime.Today.Year, num, 1);
                if (DataXmlNext)
                {
                    if (!DataXmlInclude)
                    {
                        return dateTime3.AddMonths(Convert.ToInt32(DataXmlQuantity * 3m));
                    }
                    return dateTime3;
                }
                if (DataXmlPrevious)
                {
                    return dateTime3.AddMonths(-Convert.ToInt32(DataXmlQuantity * 3m));
                }
                return dateTime3;
            }
            if (DataXmlUnitUid == TimespanYear)
            {
                DateTime dateTime4;
                if (DataXmlNext)
                {
                    if (DataXmlInclude)
                    {
                        dateTime4 = DateTime.Today;
                    }
                    else
                    {
                        dateTime4 = DateTime.Today.AddYears(1);
                    }
                }
                else
                {
                    dateTime4 = DateTime.Today.AddYears(-Convert.ToInt32(DataXmlQuantity));
                }
                return new DateTime(dateTime4.Year, 1, 1);
            }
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
