using System.Globalization;
using System.Windows.Controls;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Validates a Z bound typed in UIPreferences: a number below Control's UserMaximumZ, or above
    /// its UserMinimumZ when IsMax. Without user bounds every text is accepted.
    /// </summary>
    public class UserMinMaxZRule : ValidationRule
    {
        public UIPreferences Control { get; set; }

        public bool IsMax { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (Control == null || !Control.HasUserBounds)
            {
                return ValidationResult.ValidResult;
            }

            double z;
            if (!double.TryParse(value as string, NumberStyles.Float, cultureInfo, out z))
            {
                return new ValidationResult(false, "Enter a number.");
            }
            if (IsMax && z <= Control.UserMinimumZ)
            {
                return new ValidationResult(false, "The maximum must be above the minimum.");
            }
            if (!IsMax && z >= Control.UserMaximumZ)
            {
                return new ValidationResult(false, "The minimum must be below the maximum.");
            }
            return ValidationResult.ValidResult;
        }
    }
}
