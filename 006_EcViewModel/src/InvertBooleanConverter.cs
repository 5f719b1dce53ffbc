/*
 * Negates a bool binding value in one direction only. A null or non-bool value raises
 * ArgumentNullException, and ConvertBack is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EcViewModel
{
    public class InvertBooleanConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value == null) || (value.GetType() != typeof(System.Boolean)))
                throw new ArgumentNullException();

            if ((bool)value)
                return false;
            else
                return true;
        }

        public object ConvertBack(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
