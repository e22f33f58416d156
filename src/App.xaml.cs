using System.Windows;
using pelvaZa.Configuration;
using pelvaZa.ViewModels;
using pelvaZa.Views;

namespace pelvaZa
{
    public partial class App : Application
    {
        MainWindowViewModel viewModel;

        /// <summary>
        /// A second copy only brings the first one's window forward and ends.
        /// </summary>
        void App_OnStartup(object sender, StartupEventArgs e)
        {
            if (SingleInstance.AlreadyRunning())
            {
                Shutdown();
                return;
            }

            // The view model creates the hidden progress window first, and WPF makes the first
            // window created the MainWindow; the main window is set here in its place, so the
            // program ends when it closes and every dialog is owned by it.
            viewModel = new MainWindowViewModel();
            MainWindow = new MainWindow { DataContext = viewModel };
            MainWindow.Show();
        }

        void App_OnExit(object sender, ExitEventArgs e)
        {
            viewModel?.Dispose();
        }
    }
}
