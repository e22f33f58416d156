/*
 * Builds the main window's controls from its XAML on construction.
 */
namespace pelvaZa.Views
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
