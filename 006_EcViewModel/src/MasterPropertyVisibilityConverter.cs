using EcViewModel.DialogsVM;
using static EcViewModel.ItemVM.CfgGeneralExpertViewModel;
using System;
using System.Windows;
using System.Windows.Data;

namespace EcViewModel
{
    public class MasterPropertyVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Checks MasterPropertyViewModel first, then EditEmiFilesDialogEntry, and any other value
        /// gives Collapsed.
        /// </summary>
        public object Convert(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            // Handles the two different view models
            if (value as MasterPropertyViewModel != null)
            {
                var masterPropertyVm = value as MasterPropertyViewModel;
                var param = parameter as string;
                // A missing or non-string parameter returns the bool false rather than a
                // Visibility.
                if (param == null)
                {
                    return false;
                }
                // Parameter "txt" asks about the text editor and any other string asks about the
                // boolean editor. Example: a non-boolean item is Visible for "txt" and Collapsed
                // for "chk".
                if ((param == "txt" && !masterPropertyVm.IsBoolean) ||
                    (param != "txt" && masterPropertyVm.IsBoolean))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            // Dialog entries follow the same rule on their own IsBoolean flag.
            if (value as EditEmiFilesDialogEntry != null)
            {
                var entry = value as EditEmiFilesDialogEntry;
                var param = parameter as string;
                if (param == null)
                {
                    return false;
                }

                if ((param == "txt" && !entry.IsBoolean) ||
                    (param != "txt" && entry.IsBoolean))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
