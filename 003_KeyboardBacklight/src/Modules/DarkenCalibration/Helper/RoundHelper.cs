/*
 * Rounds numbers to a given count of decimal digits. A negative count rounds to tens, hundreds and
 * so on. Math.Round's default rounds midpoints to even.
 */
using System;

namespace KeyboardBacklight.Modules.DarkenCalibration.Helper
{
    static class RoundHelper
    {
        public static float Round(this float round, int digits)
        {
            if (digits >= 0)
            {
                return (float)Math.Round(round, digits);
            }
            else
            {
                // With digits −2, mul is 100, so 1234.5 becomes round(12.345) × 100 = 1200.
                var mul = (int)Math.Pow(10d, -digits);
                return (float)(Math.Round(round / mul, 0) * mul); 
            }
        }

        public static float Round(this int round, int digits)
        {
            // For an int, any digits of zero or more leave the value unchanged, apart from float
            // precision.
            var mul = (float)Math.Pow(10d, -digits);
            return (float)(Math.Round(round / mul, 0) * mul);
        }
    }
}
