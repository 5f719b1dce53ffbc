/*
 * A common base for the slot, module and entry items shown in the slot lists: it holds an image, a
 * name, an expansion flag and a text colour. Only TextColor raises a change notification, so the
 * other properties are set in object initializers before binding.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EcViewModel.ItemVM
{
    public class CfgXmlSlotModSlaveViewModelBaseVm : ViewModelBase
    {
        private Brush _textColor = new SolidColorBrush(Colors.Black);

        public BitmapImage Image { get; set; }

        public string Name { get; set; }

        public bool IsExpanded { get; set; }

        public Brush TextColor
        {
            get { return _textColor; }
            set
            {
                if (_textColor != value)
                {
                    _textColor = value;
                    OnPropertyChanged("TextColor");
                }
            }
        }
    }
}
