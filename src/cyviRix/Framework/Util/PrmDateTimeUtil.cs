/*
 * Computes a person's age from a birth date and an optional death date, measuring to the present
 * when no death date applies. The GetAge overload with an out unit picks years, months, weeks or
 * days by how young the person is, and GetAgeYears and the string GetAge build on it.
 * GetAgeMonths, GetAgeDays and GetAgeWeeks each measure in a single fixed unit. The four Guid
 * fields select a unit for GetDateFromToday and AgeInRange. Further helpers format patient ages
 * and durations and convert between time zones.
 */
using System;
using System.Linq;
using Neo.Core;

namespace cyviRix.Framework.Util
{
    public static class PrmDateTimeUtil
    {
        public enum AgeUnits
        {
            Day = 1,
            Week = 2,
            Month = 3,
            Year = 4
        }


        /// <summary>
        /// Unit selectors compared by value; GetDateFromToday rejects any other Guid, while
        /// AgeInRange treats any other non-empty Guid as days.
        /// </summary>
        public static Guid AgeInMonths = new Guid("{AE32814C-3CCB-41D1-BCFD-56176877F8E1}");
        public static Guid AgeInYears = new Guid("{BB862250-D3FA-49F2-B031-81D67F66F266}");
        public static Guid AgeInWeeks = new Guid("{4A8B759B-7153-4D5E-808D-DCA8696EA9BA}");
        public static Guid AgeInDays = new Guid("{595DE6FF-F03A-484E-AB22-E6D453B2BD81}");

        public static int GetAgeYears(object birthDate, object deathDate)
        {
            AgeUnits units;
            int age = GetAge(birthDate, deathDate, out units);
            // Months are only reported under two years, so dividing by 12 gives 0 or 1 (23 months
            // gives 1); day and week units mean under three months and give 0.
            if (units == AgeUnits.Year)
                return age;
            if (units == AgeUnits.Month)
                return age / 12;
            return 0;
        }

        public static int GetAgeMonths(object birthDate, object deathDate)
        {
            if (birthDate == null)
                return 0;
            DateTime start = (DateTime)Convert.ChangeType(birthDate, typeof(DateTime));
            DateTime now = DateTime.Now;
            // Only a boxed DateTime is taken as the end point; any other death value, strings
            // included, leaves the measurement at the current time.
            if (deathDate != null && deathDate != DBNull.Value && deathDate is DateTime)
                now = (DateTime)Convert.ChangeType(deathDate, typeof(DateTime));

            if (start > now)
                return 0;

            // calculate factors
            int years = now.Year - start.Year;
            int tmpAge = 0;
            int val = years;
            if (now.Month < start.Month || (now.Month == start.Month && now.Day < start.Day))
                val--;

            //Check if month has age
            tmpAge = (years) * 12 + now.Month - start.Month;
            if (start.Day > now.Day)
                val = tmpAge - 1;
            else
                val = tmpAge;

            return val;
        }


        public static int GetAgeDays(object birthDate, object deathDate)
        {
            if (birthDate == null)
                return 0;
            DateTime start = (DateTime)Convert.ChangeType(birthDate, typeof(DateTime));
            DateTime now = DateTime.Now;
            if (deathDate != null && deathDate != DBNull.Value && deathDate is DateTime)
                now = (DateTime)Convert.ChangeType(deathDate, typeof(DateTime));

            if (start > now)
                return 0;

            // TimeSpan.Days truncates partial days, so 2 days 23 hours counts as 2.
            return now.Subtract(start).Days;
        }

        public static int GetAgeWeeks(object birthDate, object deathDate)
        {
            int days = GetAgeDays(birthDate, deathDate);
            // Integer division floors, so 20 days gives 2 weeks.
            return days/7;
        }


        public static string GetAge(object birthDate, object deathDate)
        {
            AgeUnits units;
            int age = GetAge(birthDate, deathDate, out units);

            // A zero age, which also covers a missing or future birth date, yields null rather
            // than "0 Years".
            if (age == 0)
                return null;

            string strUnits = "";
            switch (units)
            {
                case AgeUnits.Day:
                    strUnits = "Day";
                    break;
                case AgeUnits.Week:
                    strUnits = "Week";
                    break;
                case AgeUnits.Month:
                    strUnits = "Month";
                    break;
                case AgeUnits.Year:
                    strUnits = "Year";
                    break;
            }
            // The plural "s" is added for every count except 1, giving "1 Week" or "5 Months".
            return String.Format("{0} {1}{2}", age.ToString(), strUnits, age == 1 ? "" : "s");
        }

        public static int GetAge(object birthDate, object death, out AgeUnits units)
        {
            // Year is the default, so the early returns of 0 report years.
            units = AgeUnits.Year;
            if (birthDate == null || birthDate is NeoDate && !(((NeoDate)birthDate).HasValue))
                return 0;
            DateTime start = (DateTime)Convert.ChangeType(birthDate, typeof(DateTime));
            DateTime now = DateTime.Now;
            // DBNull and an empty string are ignored, and a NeoDate without a value also keeps the
            // current time; a string is parsed with DateTime.Parse and so with the current
            // culture.
            if (death != null && death != DBNull.Value)
            {
                if (death is DateTime)
                    now = (DateTime)death;
                else if (death is NeoDate)
                {
                    if (((NeoDate)death).HasValue)
                        now = ((NeoDate)death).DateTime;
                }
                else if (death is string)
                {
                    if (!String.IsNullOrEmpty((String)death))
                        now = DateTime.Parse((string)death);
                }    
                else
                    now = (DateTime)Convert.ChangeType(death, typeof(DateTime));
            }

            if (start > now)
                return 0;

            // calculate factors
            int years = now.Year - start.Year;
            int tmpAge = 0;
            int val = years;
            // Whole years drop by one when this year's birthday has not yet come.
            if (now.Month < start.Month || (now.Month == start.Month && now.Day < start.Day))
                val--;

            // check if infant
            if (val < 2) // less than 2 years old
            {
                //Check if month has age
                tmpAge = (years) * 12 + now.Month - start.Month;
                if (start.Day > now.Day)
                    val = tmpAge - 1;
                else
                    val = tmpAge;
                
                //set the unit to be month in case there is no further calculation
                units = AgeUnits.Month;
                
                // check month response less then 3
                if (val < 3)
                {
                    // Under three months the exact day span decides: fewer than 14 days stays in
                    // days, otherwise whole weeks, so 40 days gives 5 weeks and 10 days gives 10
                    // days.
                    tmpAge = now.Subtract(start).Days;
                    if (tmpAge < 2*7)
                    {
                        val = tmpAge;
                        units = AgeUnits.Day;
                    }
                    else
                    {
                        val = tmpAge/7;
                        units = AgeUnits.Week;
                    }

                }
            }

            return val;

        }

        public static string GetPatientAge(DateTime birthDate, DateTime death)
        {
            // DateTime.MinValue is treated as no date for both arguments; a missing birth date or
            // one after the end point gives an empty string.
            if (birthDate == DateTime.MinValue)
                return "";

            // set default now
            DateTime now = DateTime.Now;
            if (death != DateTime.MinValue)
                now = death;

            //birthdate cannot be afterwards
            if (birthDate > now)
                return "";

            int days = 0;
            int hours = 0;

            TimeSpan timeDiff = now.Subtract(birthDate);
            days = timeDiff.Days;
            timeDiff = now.Subtract(birthDate);
            hours = timeDiff.Hours;

            // bellow 4 days
            if (days < 4 || (days == 4 && hours <= 0))
            {
                // Up to exactly four whole days the age is given in hours, so 3 days 5 hours gives
                // "77 Hours"; an age under one hour returns an empty string.
                int totalHours = 0;
                totalHours = days*24 + hours;
                if (totalHours == 0)
                    return "";

                return String.Format("{0} {1}{2}", totalHours.ToString(), "Hour", (totalHours > 1) ? "s" : "");
            }

            // less then 28 days
            if (days < 28 || (days == 28 && hours <= 0))
                return String.Format("{0} {1}", days.ToString(), "Days");


            // calculate months
            int years = now.Year - birthDate.Year;
            // Past 28 days, months follow the same calendar rule as GetAgeMonths and nYears is
            // whole years with the birthday check.
            int nTmpMonths = 0;
            int nDays;
            int nYears = years;
            int nMonths = 0;
            if (now.Month < birthDate.Month || (now.Month == birthDate.Month && now.Day < birthDate.Day))
                nYears--;

            //Check if month has age
            nTmpMonths = (years)*12 + now.Month - birthDate.Month;
            if (birthDate.Day > now.Day)
                nMonths = nTmpMonths - 1;
            else
                nMonths = nTmpMonths;

            // Under two years: below three months gives whole weeks, so just past 28 days gives "4
            // Weeks", otherwise months.
            if (nYears < 2) //less then 2 years
            {
                if (nMonths < 3)
                {
                    timeDiff = now.Subtract(birthDate);
                    nDays = timeDiff.Days;
                    return String.Format("{0} {1}", (nDays/7).ToString(), "Weeks");
                }
                return String.Format("{0} {1}", nMonths.ToString(), "Months");
            }

            if (nYears < 18)
            {
                // The months past the last birthday: 5 years 7 months is 67 months, and 67 % 12 =
                // 7; with a remainder of 0 the format leaves a trailing space, as in "5 Years ".
                int nY_Months = nMonths%12;
                string strMonths = "";
                if (nY_Months == 1)
                    strMonths = "1 Month";
                else
                    if (nY_Months > 1)
                        strMonths = nY_Months.ToString() + " Months";

                return String.Format("{0} {1} {2}", nYears.ToString(), "Years", strMonths);
            }

            return String.Format("{0} {1}", nYears.ToString(), "Years");
        }


        public static string GetDurationToString(TimeSpan duration)
        {
            string val;
            // Thresholds are strict, so exactly one hour prints as "60.00m" and exactly one second
            // as "1.00s"; sub-second values print TotalMilliseconds unformatted, such as "250ms".
            if (duration.TotalSeconds < 1)
                val = String.Format("{0}ms", duration.TotalMilliseconds);
            else if (duration.TotalDays > 1)
                val = (String.Format("{0}d", duration.TotalDays.ToString("0.00")));
            else if (duration.TotalHours > 1)
                val = (String.Format("{0}h", duration.TotalHours.ToString("0.00")));
            else if (duration.TotalMinutes > 1)
                val = (String.Format("{0}m", duration.TotalMinutes.ToString("0.00")));
            else
                val = (String.Format("{0}s", duration.TotalSeconds.ToString("0.00")));
            return val;
        }


        public static DateTime? GetDateFromToday(string from, Guid timeTypeUid)
        {
            if (String.IsNullOrEmpty(from))
                return null;

            int value;
            // Empty input yields null and a non-integer throws; the count is subtracted from
            // today's date at midnight, so a negative value gives a future date.
            if (!int.TryParse(from, out value))
            {
                throw new ArgumentException("The value of " + from + " must be a valid integer");                
            }

            DateTime? dateVal = DateTime.Today;

            if (timeTypeUid == AgeInDays)
            {   
                dateVal = dateVal.Value.AddDays(-1*value);
            }
            else if (timeTypeUid == AgeInWeeks)
            {
                dateVal = dateVal.Value.AddDays(-7*value);
            }
            else if (timeTypeUid == AgeInMonths)
            {
                // AddMonths and AddYears clamp to the last valid day of the target month.
                dateVal = dateVal.Value.AddMonths(-1*value);
            }
            else if (timeTypeUid == AgeInYears)
            {
                dateVal = dateVal.Value.AddYears(-1*value);
            }
            else
            {
                // Guid.Empty also lands here and throws.
                throw new ArgumentException("The TimeTypeUid of " + timeTypeUid + " was not valid");  
            }
            return dateVal;
        }

        public static bool AgeInRange(NeoDate birthDate, NeoDate deathDate, int? start, int? end, Guid timeTypeUid)
        {            
            // Anyone with a death date is excluded, so the age is always measured to the present;
            // a missing birth date also excludes, while Guid.Empty accepts every living person
            // with a birth date.
            if (deathDate.HasValue)
                return false; // dead

            if (!birthDate.HasValue)
                return false; // cannot determine 

            if (timeTypeUid == Guid.Empty)
                return true; // all are off

            int age;
            if (timeTypeUid == AgeInMonths)
            {
                age = GetAgeMonths(birthDate, deathDate);
            }
            else if (timeTypeUid == AgeInYears)
            {
                age = GetAgeYears(birthDate, deathDate);
            }
            else if (timeTypeUid == AgeInWeeks)
            {
                age = GetAgeWeeks(birthDate, deathDate);
            }
            else
            {
                age = GetAgeDays(birthDate, deathDate);
            }


            // Both bounds are inclusive and an end of zero or less means no upper bound: start 2
            // and end 5 accept ages 2 to 5, and age 6 fails.
            if (start.HasValue && start.Value > age)
                return false;

            if (end.HasValue && end.Value > 0 && end.Value < age)
                return false;

            return true;
        }


        public static TimeZoneInfo GetTimeZoneInfo(string id)
        {
            try
            {
                // Only an unknown zone id maps to null; other failures, such as a null id, still
                // throw.
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch(TimeZoneNotFoundException)
            {
                return null;
            }
        }

        public static DateTime ConvertTimeZone(DateTime dateTime, string fromId, string toId)
        {
            TimeZoneInfo fromInfo;
            // Null or empty ids mean the local zone; unknown ids throw TimeZoneNotFoundException
            // here, unlike GetTimeZoneInfo.
            if (string.IsNullOrEmpty(fromId))
                fromInfo = TimeZoneInfo.Local;
            else
                fromInfo = TimeZoneInfo.FindSystemTimeZoneById(fromId);

            TimeZoneInfo toInfo;
            if (string.IsNullOrEmpty(toId))
                toInfo = TimeZoneInfo.Local;
            else
                toInfo = TimeZoneInfo.FindSystemTimeZoneById(toId);

            // When both references are equal the input is returned unchanged, Kind included.
            if (fromInfo == toInfo)
                return dateTime;
            return TimeZoneInfo.ConvertTime(dateTime, fromInfo, toInfo);
        }
    }
}
