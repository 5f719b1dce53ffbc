/*
 * Binds an enum value to a bool, such as one option of a group, by comparing the value's text with
 * the parameter text while ignoring case. ConvertBack parses the parameter into the target enum
 * when the bool is true.
 */
using System;
using System.Windows.Data;

namespace EcViewModel
{
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return (false);
            }

            string modeValue = value.ToString();
            string param = parameter.ToString();

            // Example: an enum value named Auto with parameter "auto" yields true.
            return modeValue.Equals(param, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                // Null will be ignored by XAML
                return null;
            }

            // Get and convert relevant values
            bool condition;
            string param = parameter.ToString();

            try
            {
                condition = (bool)value;
            }
            catch
            {
                // A value that is not a bool counts as unchecked.
                condition = false;
            }

            // An enum value comes back only for true, a non-empty parameter and a known
            // targetType. Parsing ignores case and throws if the parameter names no member.
            return condition && targetType != null && param != string.Empty ? Enum.Parse(targetType, param, true) : null;
        }
    }
}
