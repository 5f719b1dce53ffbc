using System;
using System.Globalization;
using System.Windows.Data;

namespace EcView
{
    /// <summary>
    /// True when the node (first value) is one of the selected tree nodes (second value,
    /// MainDialogViewModel.SelectedTreeNodes).
    /// </summary>
    public class TreeSelectionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var nodes = values[1] as object[];
            return nodes != null && Array.IndexOf(nodes, values[0]) >= 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
