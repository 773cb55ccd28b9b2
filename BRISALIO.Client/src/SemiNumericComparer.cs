/*
 * Orders strings so that whole numbers come first in numeric order, for example "2" before "10".
 * All other strings follow and are compared case-insensitively with the invariant culture.
 */
namespace BRISALIO.Client
{
    using System.Collections.Generic;
    using System.Globalization;

    public class SemiNumericComparer : IComparer<string>
    {
        public int Compare(string s1, string s2)
        {
            var isNumber1 = int.TryParse(s1, out var number1);
            var isNumber2 = int.TryParse(s2, out var number2);

            if (isNumber1 && isNumber2)
            {
                if (number1 > number2) return 1;
                if (number1 < number2) return -1;
                return 0;
            }

            if (isNumber1)
            {
                return -1;
            }

            if (isNumber2)
            {
                return 1;
            }

            return string.Compare(s1, s2, true, CultureInfo.InvariantCulture);
        }
    }
}
