using System;
using System.Collections;

namespace cyviRix.Framework.Util
{
    public class CodeParser
    {
        private string _codes = "";
        private string[] individualCodes = new string[0];
        private string[] rangeCodes = new string[0];

        public CodeParser()
        {
        }

        public CodeParser(string codes)
        {
            Codes = codes;
        }

        private void SeparateCodes()
        {
            // ICD Codes seprated by comma or semicolon
            string[] codesList = (_codes.ToUpper()).Split(new[] {',', ';'}, StringSplitOptions.RemoveEmptyEntries);
            ArrayList individualCodes = new ArrayList();
            ArrayList rangeCodes = new ArrayList();
            foreach (string code in codesList)
            {
                // Single range
                if (code.IndexOf('-') > 0)
                    rangeCodes.Add(code);
                else
                    // Individual code
                    individualCodes.Add(code);
            }
            this.individualCodes = new string[individualCodes.Count];
            individualCodes.CopyTo(this.individualCodes);
            this.rangeCodes = new string[rangeCodes.Count];
            rangeCodes.CopyTo(this.rangeCodes);
        }

        private bool IsInCode(string code)
        {
            foreach (string c in individualCodes)
            {
                if (code == c.Trim())
                    return true;
            }
            return false;
        }

        private bool IsInRange(string code)
        {
            foreach (string c in rangeCodes)
            {
                string[] range = c.Split(new[] {'-'});
                // Skip incorrect code
                if (range.Length == 2)
                {
                    // code must be greater or equal to the first item
                    int r1 = code.CompareTo(range[0].Trim());
                    // code must be less or equal to the last item
                    int r2 = code.CompareTo(range[1].Trim());
                    // code is even with either the first or last item
                    if (r1 == 0 || r2 == 0)
                        return true;
                    // code is greater than the first item and less than the last item
                    if (r1 == 1 && r2 == -1)
                        return true;
                }
            }
            return false;
        }

        public string Codes { get { return _codes; } set { _codes = value; SeparateCodes(); } }

        public bool IsCodePresent(string code)
        {
            if (!String.IsNullOrEmpty(code))
            {
                code = code.Trim().ToUpper();
                if (IsInCode(code))
                    return true;
                if (IsInRange(code))
                    return true;
            }
            return false;
        }
    }
}
