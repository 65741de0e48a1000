using System;

namespace cyviRix.Framework.Util {
    /// <summary> 
    /// This class contains methods that aid in the conversion and formatting of numbers.
    /// </summary>
    public static class Numbers {
        /// <summary> 
        /// This function takes a string containing a number and formats it for printing
        /// as text.  For example, the string "534" would be output to the printer as 
        /// "five hundred thirty-four"
        /// </summary>
        /// <param name="sQuantity">string representation of a number</param> 
        public static string GetFormattedQuantity(string sQuantity) {
            // trim the string; if we end up with an empty string, then get outta here
            string sTRG = (sQuantity == null) ? "" : sQuantity.Trim();

            if (string.IsNullOrEmpty(sTRG)) {
                return "";
            }

            // store the three main parts of the string (int, dec, units) in separate variables
            string sIntDigits = "";
            string sDecDigits = "";
            string sUnits = "";
            // the string uses a " " to delimit the units from the numbers - everything up to
            // that first space is the number we want to convert - we chop up the string
            // appropriately
            int iSpacePlace = sTRG.IndexOf(" ");
            // dig the units out of the string as appropriate  
            if (iSpacePlace > -1) {
                sUnits = sTRG.Substring(iSpacePlace + 1, sTRG.Length - (iSpacePlace + 1)).Trim();
                sTRG = sTRG.Substring(0, iSpacePlace);
            }

            // dig the digits out of the string as appropriate
            int iDecimalPlace = sTRG.IndexOf(".");
            if (iDecimalPlace > -1) {
                sDecDigits = sTRG.Substring(1 + iDecimalPlace, sTRG.Length - (iDecimalPlace + 1));
                sIntDigits = sTRG.Substring(0, iDecimalPlace);
            }
            else {
                sIntDigits = sTRG;
            }

            // just in case
            sIntDigits = sIntDigits.Replace(",", "");

            return (getIntName(sIntDigits) + getDecimalName(sDecDigits) + " " + sUnits).Trim();
        }

        /// <summary> 
        /// This function determines whether a string is NaN or not
        /// </summary> 
        /// <param name="sNum">The string to check</param> 
        private static bool isNaN(string sNum) {
            try {
                int.Parse(sNum);
            }
            catch (FormatException) {
                return true;
            }
            catch (OverflowException) {
                return false;
            }
            return false;
        }

        /// <summary> 
        /// This function makes sure a string is non-null, then trims it 
        /// </summary> 
        /// <param name="s">The string to trim</param> 
        private static string trimIt(string s) {
            return (s == null) ? "" : s.Trim();
        }

        /// <summary> 
        /// This function returns a string which contains the number specified in the
        /// parameter printed out as a string
        /// </summary> 
        /// <param name="sNum">A string containing the number to convert to text (i.e "3500")</param> 
        private static string getIntName(string sNum) {
            if (string.IsNullOrEmpty(sNum)) {
                return "zero";
            }

            // if the input is non-numeric, or a negative number, or has any decimals, just return
            // the input string unchanged
            if (isNaN(sNum) || sNum.IndexOf("-") > -1 || sNum.IndexOf(".") > -1 || sNum.ToUpper().IndexOf("E") > -1) {
                return sNum;
            }
            string sRet = "";
            string sThis3Digs = "";

            int iCycles;

            // here we look in substrings of the entire string, starting at the end of the string, grabbing
            // three characters at the time, for converting
            for (iCycles = (int)decimal.Floor((decimal)((sNum.Length - 1) / 3)); iCycles >= 0; iCycles--) {
                // set the beginning of the substring to be as close to the start of the entire string as is
                // possible - but don't let it go too far 
                int iStart = sNum.Length - (3 * (iCycles + 1));
                if (iStart < 0) {
                    iStart = 0;
                }
                int iEnd = sNum.Length - (3 * iCycles);
                int iLength = iEnd - iStart;
                if (iStart <= 0 && iEnd == sNum.Length) {
                    sThis3Digs = getThreeDigitName(sNum);
                }
                else {
                    sThis3Digs = getThreeDigitName(sNum.Substring((iStart > 0) ? iStart : 0, iLength));
                }
                // don't write anything unless there's something to put into the string
                if (!(string.IsNullOrEmpty(sThis3Digs))) {
                    sRet = sRet + " " + sThis3Digs + " " + getThousandsName(iCycles);
                }
            }
            sRet = trimIt(sRet);
            return !string.IsNullOrEmpty(sRet) ? sRet : "zero";
        }

        /// <summary> 
        /// This function takes whatever numbers are to the right of the decimal place and
        /// converts them to words
        /// </summary> 
        /// <param name="sDecimal">The decimal part of a number, as a string</param> 
        private static string getDecimalName(string sDecimal) {
            string sDec = trimIt(sDecimal);
            if (string.IsNullOrEmpty(sDec)) {
                return "";
            }
            string sRet = "point";

            for (int iThisDig = 0; iThisDig < sDec.Length; iThisDig++) {
                sRet = sRet + " " + getDigitName(sDec.Substring(iThisDig, 1));

            }

            return " " + trimIt(sRet);
        }

        /// <summary> 
        /// This function returns a written version of a number between zero and nine hundred
        /// and ninety-nine for the purposes of converting a number to text
        /// </summary> 
        /// <param name="sNum">The number to convert, as a string</param> 
        private static string getThreeDigitName(string sNum) {
            // sNum must be converted into the form 'xxx'  (three digits)
            string sTemp = "000" + sNum;   // add three zeros to the front of sNum
            sTemp = sTemp.Substring(sTemp.Length - 3, 3);    // we get the last three digits

            // start with the hundreds
            string sRet = "";
            if (sTemp.Substring(0, 1) != "0") {
                // if the number has a hundreds digit, convert the first digit to the right number, then add 'hundred'
                sRet = sRet + getDigitName(sTemp.Substring(0, 1)) + " hundred";
            }

            // now the tens and ones
            if (sTemp.Substring(1, 1) == "1") {
                // this function returns the 'teen' name of the number
                sRet = sRet + " " + getTeenName(sTemp.Substring(1, 2));
            }
            else {
                // here's the tens
                sRet = sRet + " " + getTensName(sTemp.Substring(1, 1));

                // here's the ones
                if (sTemp.Substring(2, 1) != "0") {
                    sRet = sRet + ((sTemp.Substring(1, 1) != "0") ? "-" : "") + getDigitName(sTemp.Substring(2, 1));
                }
            }

            return trimIt(sRet);
        }

        /// <summary> 
        /// This function returns whatever number you give it UNLESS it's a teen number (then
        /// it returns the appropriate words instead of numerals)
        /// </summary> 
        /// <param name="sNum">The number to convert, as a string</param>     
        private static string getTeenName(string sNum) {
            if (sNum.Length != 2 || sNum.Substring(0, 1) != "1") {
                return sNum;
            }
            switch (sNum.Substring(1, 1)) {
                case "0":
                    return "ten";
                case "1":
                    return "eleven";
                case "2":
                    return "twelve";
                case "3":
                    return "thirteen";
                case "4":
                    return "fourteen";
                case "5":
                    return "fifteen";
                case "6":
                    return "sixteen";
                case "7":
                    return "seventeen";
                case "8":
                    return "eighteen";
                case "9":
                    return "nineteen";
                default:
                    return sNum;
            }
        }

        /// <summary> 
        /// This function returns a number written in words instead of numerals (and
        /// returns the 'ty' ending appropriately)
        /// </summary> 
        /// <param name="sNum">The number to convert, as a string</param> 
        private static string getTensName(string sNum) {
            switch (sNum) {
                case "0":
                    return "";
                case "1":
                    return "ten";
                case "2":
                    return "twenty";
                case "3":
                    return "thirty";
                case "4":
                    return "forty";
                case "5":
                    return "fifty";
                case "6":
                    return "sixty";
                case "7":
                    return "seventy";
                case "8":
                    return "eighty";
                case "9":
                    return "ninety";
                default:
                    return sNum;
            }
        }

        /// <summary> 
        /// This function returns a one-digit number (between zero and nine) written in
        /// words instead of numerals
        /// </summary> 
        /// <param name="sNum">The number to convert, as a string</param>     
        private static string getDigitName(string sNum) {
            switch (sNum) {
                case "0":
                    return "zero";
                case "1":
                    return "one";
                case "2":
                    return "two";
                case "3":
                    return "three";
                case "4":
                    return "four";
                case "5":
                    return "five";
                case "6":
                    return "six";
                case "7":
                    return "seven";
                case "8":
                    return "eight";
                case "9":
                    return "nine";
                default:
                    return sNum;
            }
        }

        /// <summary> 
        /// This function returns the name of large numbers - some well-known (thousand)
        /// and some obscure (nonillion) - even down into algorithms-like names (i.e.
        /// 17illions) for rare occassions
        /// </summary>
        /// <param name="iExponent">The number of thousands groups, i.e. 1=thousand, 2=million, 3=billion</param> 
        private static string getThousandsName(int iExponent) {
            switch (iExponent) {
                case 0:
                    return "";
                case 1:
                    return "thousand";
                case 2:
                    return "million";
                case 3:
                    return "billion";
                case 4:
                    return "trillion";
                case 5:
                    return "quadrillion";
                case 6:
                    return "quintillion";
                case 7:
                    return "sextillion";
                case 8:
                    return "septillion";
                case 9:
                    return "octillion";
                case 10:
                    return "nonillion";
                case 11:
                    return "decillion";
                default:
                    return iExponent + "illion";
            }
        }

        public static Guid Int2Guid(int x) {
            var num = Convert.ToUInt32(Math.Abs(x)).ToString();
            var newG = Guid.NewGuid().ToString();
            var newG2 = newG.Substring(0, newG.Length - num.Length) + num;
            return new Guid(newG2);
        }
    }
}
