/*
 * A progress window that cannot be closed while the main window's view model reports a background
 * process as running. If the main window has a different DataContext, closing is allowed.
 */
using System.Windows;
using System.ComponentModel;
using pelvaZa.ViewModels;

namespace pelvaZa.Views
{
    public partial class ProgressWindow
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
        
        void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Application.Current.MainWindow?.DataContext is MainWindowViewModel mainWindowViewModel)
                e.Cancel = mainWindowViewModel.IsBackgroundProcessRunning;
        }
    }
}
