/*
 * Shows a window displaying the image handed to its constructor.
 */
using System.Windows;
using System.Windows.Media;

namespace EcViewControls {
    public partial class SplashScreen : Window {

        public SplashScreen(ImageSource bmp) {
           
            this.InitializeComponent();
            // Must follow InitializeComponent, which creates imgSplashScreen.
            imgSplashScreen.Source = bmp;

        }
    }
}
