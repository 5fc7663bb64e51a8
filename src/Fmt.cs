using System;
using System.Globalization;

namespace UnfairFlipsAccess
{
    // Shared speech formatting helpers.
    // CultureInfo.InvariantCulture throughout.
    internal static class Fmt
    {
        // Money arrives in cents as a signed long. Negative amounts keep a
        // "minus" rather than clamping to zero.
        public static string Money(long cents)
        {
            // Example: -12345 gives "minus 123 dollars 45 cents"; 100 gives "1 dollar"; 0 gives
            // "nothing".
            string neg = "";
            // long.MinValue stays negative when negated, so its cents come out negative.
            if (cents < 0) { neg = "minus "; cents = -cents; }
            long whole = cents / 100;
            long frac = cents % 100;
            string wholeWords = whole.ToString("N0", CultureInfo.InvariantCulture);

            if (whole == 0 && frac == 0) return neg + "nothing";
            if (whole == 0) return neg + frac + (frac == 1 ? " cent" : " cents");
            if (frac == 0) return neg + wholeWords + (whole == 1 ? " dollar" : " dollars");
            return neg + wholeWords + (whole == 1 ? " dollar " : " dollars ") + frac + (frac == 1 ? " cent" : " cents");
        }

        // A fraction 0..1 (the game's heads chance) as "50 percent", clamped
        // and rounded to one decimal.
        public static string Percent(float unit)
        {
            // Example: 0.505f gives 50.5 and "50.5 percent"; 0.5f gives "50.0", trimmed to "50
            // percent".
            float p = unit * 100f;
            if (p < 0f) p = 0f;
            if (p > 100f) p = 100f;
            string s = p.ToString("0.0", CultureInfo.InvariantCulture);
            if (s.EndsWith(".0", StringComparison.Ordinal)) s = s.Substring(0, s.Length - 2);
            return s + " percent";
        }

        // A multiplier such as 1.5 as "1.5 times".
        public static string Multiplier(float m)
        {
            // Up to two decimals with no trailing zeros: 1.5 gives "1.5 times", 2 gives "2 times".
            return m.ToString("0.##", CultureInfo.InvariantCulture) + " times";
        }

        // "1 flip", "3 flips".
        public static string Plural(int n, string one, string many)
        {
            return n + " " + (n == 1 ? one : many);
        }
    }
}
