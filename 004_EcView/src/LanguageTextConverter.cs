using System;
using System.Globalization;
using System.Windows.Data;
using EcResources.Language;

namespace EcView
{
    /// <summary>
    /// Shows a language text id (e.g. VariablesExportFormat.Name) as its text in the current
    /// language.
    /// </summary>
    public class LanguageTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int ? EcLanguageManager.Instance[(int)value].Text : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
