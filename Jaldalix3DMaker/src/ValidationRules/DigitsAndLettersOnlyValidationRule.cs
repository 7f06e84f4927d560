/*
 * WPF validation rule that fails for null, empty or whitespace text, or for text holding a
 * character invalid in file names or any of < > space # ! $ %, and returns a localized message.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using Jaldalix._3DMaker.Properties;

namespace Jaldalix._3DMaker.ValidationRules
{
    internal class DigitsAndLettersOnlyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var valueAsString = (string) value;

            if (string.IsNullOrWhiteSpace(valueAsString) ||
                valueAsString.IndexOfAny(Path.GetInvalidFileNameChars()) > -1 ||
                valueAsString.IndexOfAny(new[] { '<', '>', ' ', '#', '!', '$', '%' }) > -1)
                return new ValidationResult(false, Resources.DigitsAndLettersOnlyValidationMessage);

            return ValidationResult.ValidResult;
        }
    }
}
