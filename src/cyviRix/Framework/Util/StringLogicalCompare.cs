using System;

namespace cyviRix.Framework.Util
{
    internal class StringLogicalCompare
    {
        public static int Compare(string s1, string s2)
        {
            if( s1 == null && s2 == null )
            {
                return 0;
            }
            else if (s1 == null)
            {
                return -1;
            }
            else if (s2 == null)
            {
                return 1;
            }

            if (s1.Equals(string.Empty) && s2.Equals(string.Empty))
            {
                return 0;
            }
            else if (s1.Equals(string.Empty))
            {
                return -1;
            }
            else if (s2.Equals(string.Empty))
            {
                return 1;
            }

            // if the first strings first char is not a letter and the second string first 
            // char is not a letter, we have to do something else. The best comparison here
            // would be a byte check. For this case the second char is a letter that's why it comes
            // after. The reason for that: char.IsLetter(s1[0]) == true, char.IsLetter(s2[0]) == false.
            // If anybody got a better idea...
            bool bIsLetter1 = Char.IsLetterOrDigit(s1, 0);
            bool bIsLetter2 = Char.IsLetterOrDigit(s2, 0);
            
            if(bIsLetter1 && !bIsLetter2) 
            {
                return 1;
            }
            else if(!bIsLetter1 & bIsLetter2) 
            {
                return -1;
            }


            int i1 = 0;
            int i2 = 0;
            int iDifference = 0;

            do 
            {
                bool isDigit1 = Char.IsDigit(s1, i1);
                bool isDigit2 = Char.IsDigit(s2, i2);

                // all alphanumeric check is case sensitive it seems
                // with the function I use here IsDigit() and IsLetter(),
                // this is what I want for a digit, but for a letter not

                // the problem is that 'a' gets greater as 'A', so I

                // defined a own comparison using ToLower() method
                // isDigit(), isLetter() is used with the Char class now
                if( !isDigit1 && !isDigit2 ) // two letters?
                {
                    bool letter1 = Char.IsLetter(s1, i1);
                    bool letter2 = Char.IsLetter(s2, i2);

                    if ((letter1 & letter2) || (!letter1 && !letter2))
                    {
                        if( letter1 & letter2 )
                        {
                            iDifference = (Char.ToLower(s1[i1])).CompareTo(Char.ToLower(s2[i2]));
                        }
                        else
                        {
                            iDifference = s1[i1].CompareTo(s2[i2]);
                        }

                        if( iDifference != 0 )
                        {
                            return iDifference; // they are different chars so return even it was a letter                                                                                            
                        }
                    }
                    else // no letter is left, compare them
                    {
                        if(!letter1 & letter2) 
                        {
                            return -1;
                        } 
                        else if(letter1 && !letter2) 
                        {
                            return 1;
                        }
                    }           
                } 
                else if( isDigit1 & isDigit2 ) 
                {                    
                    iDifference = CompareNum(s1, ref i1, s2, ref i2);                     
                    if( iDifference != 0 ) 
                    {
                        return iDifference; 
                    }
                } 
                else 
                {
                    if (isDigit1) 
                    {
                        return - 1;
                    } 
                    else if (isDigit2) 
                    {
                        return 1;
                    }
                }

                i1++;
                i2++;

                // if the left string is too short to compare we cancel with -1                
                if (i1 >= s1.Length && i2 >= s2.Length)
                {
                    return 0;                    
                }
                else if( i1 >= s1.Length )
                {
                    return -1;
                }
                            
            } while(i2 < s2.Length);

            return 1;        
        }

        /// <summary>
        /// This method compares the numbers starting at i1 and i2 by their value, ignoring
        /// leading zeros. If the values are equal, the number with more leading zeros comes first.
        /// Afterwards i1 and i2 point to the last digit of their numbers.
        /// </summary>
        ///
        private static int CompareNum(string s1, ref int i1, string s2, ref int i2)
        {
            int nzStart1 = i1, nzStart2 = i2; 
            int end1 = i1, end2 = i2;
 
            ScanNumEnd(s1, i1, ref end1, ref nzStart1);
            ScanNumEnd(s2, i2, ref end2, ref nzStart2);
            int start1 = i1; i1 = end1 - 1; 
            int start2 = i2; i2 = end2 - 1; 
 
            int nlength1 = end1 - nzStart1; 
            int nlength2 = end2 - nzStart2; 
 
            if (nlength1 < nlength2)
            {
                return -1;
            }
            else if (nlength1 > nlength2)
            {
                return 1;
            }
            else
            {
                while (nzStart1 <= i1) 
                { 
                    int ret = s1[nzStart1].CompareTo(s2[nzStart2]);
                    if (ret != 0)
                    {
                        return (ret);
                    }
                    nzStart1++; 
                    nzStart2++; 
                }
                int zl1 = nzStart1 - start1; 
                int zl2 = nzStart2 - start2; 
                if (zl1 == zl2) 
                {
                    return 0; 
                }
                else if (zl1 > zl2)
                {
                    return -1;
                }
                else 
                {
                    return 1; 
                }
            } 
        } 

        private static void ScanNumEnd(string s, int start, ref int end, ref int nzStart) 
        { 
            nzStart = start; 
            end = start; 
            bool countZeros = true; 

            while (Char.IsDigit(s, end)) 
            { 
                if (countZeros && s[end].Equals('0')) 
                {
                    nzStart++;
                }
                else 
                {
                    countZeros = false; 
                }
                end++; 
                if (end >= s.Length) 
                {
                    break;
                }
            } 
        }
    }
}
