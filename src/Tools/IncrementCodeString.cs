namespace Dornebex.Noah.Lib.Tools
{
    public static class IncrementCodeString
    {
        /// <summary>
        /// Adds one to the last run of digits, carrying over and widening as needed: "#9" gives
        /// "#10", "Box 09" gives "Box 10", "A1B" gives "A2B". A text with no digit comes back
        /// unchanged.
        /// </summary>
        public static string IncrementNumbers(string text)
        {
            int end = (text?.Length ?? 0) - 1;
            while (end >= 0 && !IsDigit(text[end]))
            {
                end--;
            }
            if (end < 0)
            {
                return text;
            }
            var digits = text.Substring(0, end + 1).ToCharArray();
            int i = end;
            for (; i >= 0 && IsDigit(digits[i]); i--)
            {
                if (digits[i] != '9')
                {
                    digits[i]++;
                    return new string(digits) + text.Substring(end + 1);
                }
                digits[i] = '0';
            }
            // Every digit of the run was a 9: the number grows by one digit.
            return new string(digits, 0, i + 1) + "1" + new string(digits, i + 1, end - i) + text.Substring(end + 1);
        }

        private static bool IsDigit(char c) => c >= '0' && c <= '9';
    }
}
