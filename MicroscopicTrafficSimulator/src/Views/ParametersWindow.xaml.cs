using System.Windows;

namespace Microscopic_Traffic_Simulator.Views
{
    /// <summary>
    /// Interaction logic for ParametersWindow.xaml. OK uses the parameters and closes the dialog.
    /// </summary>
    public partial class ParametersWindow : Window
    {
        public ParametersWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focus moves to the button first, so OK by Enter also hands on the value being typed.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ((UIElement)sender).Focus();
            Close();
        }
    }
}
