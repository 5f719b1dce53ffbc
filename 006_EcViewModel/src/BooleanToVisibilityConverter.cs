/*
 * Turns a bool binding value into a WPF Visibility. An optional string parameter of
 * semicolon-separated tokens can invert the test and make the false case Collapsed instead of
 * Hidden. ConvertBack is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EcViewModel
{
    public class BooleanToVisibilityConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value raises ArgumentNullException, not only a null one.
            if ((value == null) || (value.GetType() != typeof(System.Boolean)))
                throw new ArgumentNullException();

            if ((parameter != null) && (parameter is string))
            {
                bool condition = (bool)value;
                Visibility elseCase = Visibility.Hidden;

                string[] parameters = ((string)parameter).Split(';');


                if (parameters.Length > 0)
                {
                    // Tokens match case-sensitively and unknown ones are skipped. Each "invert"
                    // flips the condition, so "invert;invert" cancels out. Example:
                    // "invert;collapse" maps false to Visible and true to Collapsed.
                    foreach (string param in parameters)
                        if (param.Equals("invert"))
                            condition = !condition;
                        else if (param.Equals("collapse"))
                            elseCase = Visibility.Collapsed;
                }

                if (condition)
                    return Visibility.Visible;
                else
                    return elseCase;

            }
            else if ((bool)value)
                return Visibility.Visible;
            else
                return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
