/*
 * Hides an element when the bound EWelcomePageMode equals any mode named in a '|'-separated string
 * parameter, and shows it otherwise. ConvertBack is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using static EcViewModel.ItemVM.CfgMasterGeneralViewModel;

namespace EcViewModel
{
    public class WelcomePageModeVisibilityConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value, a value of another type, or a non-string parameter raises
            // ArgumentNullException.
            if ((value == null) || (value.GetType() != typeof(EWelcomePageMode))||!(parameter is String))
                throw new ArgumentNullException();

            // Names are parsed case-sensitively with Enum.Parse, which throws on an unknown name.
            // The first match returns Hidden.
            foreach (String str in ((string)parameter).Split('|'))
            {
                if ((EWelcomePageMode)value == (EWelcomePageMode)Enum.Parse(typeof(EWelcomePageMode), str))
                    return Visibility.Hidden;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
