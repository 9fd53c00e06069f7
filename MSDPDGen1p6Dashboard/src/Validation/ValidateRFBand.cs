/*
 * Validates that a number lies in one of three inclusive bands: [Min1, Max1], [Min2, Max2] or
 * [Min3, Max3].
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;

namespace MSDPDGen1p6Dashboard.Validation
{
    public class ValidateRFBand : ValidationRule
    {
        public Double Min1 { get; set; }
        public Double Max1 { get; set; }
        public Double Min2 { get; set; }
        public Double Max2 { get; set; }
        public Double Min3 { get; set; }
        public Double Max3 { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            Double doubleValue=0;
            try
            {
                // Empty input is treated as 0 rather than rejected, so it passes only if 0 lies in
                // a band. Text that does not parse with the invariant culture is reported as
                // invalid.
                if (Convert.ToString(value).Length > 0)
                    doubleValue = Convert.ToDouble(Convert.ToString(value), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return new ValidationResult(false, "Invalid input");
            }
            // The gap tests rely on the bands being in ascending order. With bands 1-2, 5-6 and
            // 9-10, the value 3 fails between the first two bands, 11 fails above the last, and
            // 5.5 passes.
            if ((doubleValue < Min1) || ((doubleValue > Max1) && (doubleValue < Min2)) || ((doubleValue > Max2) && (doubleValue < Min3)) || ((doubleValue > Max3)))
            {
                return new ValidationResult(false,
                  "Please enter values between " + Min1 + " and " + Max1 + " or " + Min2 + " and " + Max2 + " or " + Min3 + " and " + Max3 + " .");
            }
            return new ValidationResult(true, null);
        }
    }
}
