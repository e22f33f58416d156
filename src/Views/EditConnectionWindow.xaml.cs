/*
 * Code-behind for the connection edit dialog, working through the EditConnectionViewModel set as
 * its DataContext. When an address box loses focus, it clears the server details and pushes the
 * text through its binding. If the server address then has no validation errors and is not empty,
 * it asks the service for server info. It fills in the details from the reply, or marks the box
 * invalid with a message when there is no reply or an exception. On load it copies the stored
 * password into the password box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using pelvaZa.Models;
using pelvaZa.Services;
using pelvaZa.ViewModels;

namespace pelvaZa.Views
{
    public partial class EditConnectionWindow
    {
        readonly IikoService _iikoService;

        public EditConnectionWindow(IikoService iikoService)
        {
            InitializeComponent();
            _iikoService = iikoService;
        }

        /// <summary>
        /// This is null when the DataContext is some other object, and the handlers below use it
        /// without checking.
        /// </summary>
        public EditConnectionViewModel ViewModel => DataContext as EditConnectionViewModel;

        /// <summary>
        /// Clears the server details first, so a skipped or failed lookup leaves no stale version.
        /// An empty Version also keeps the view model's OK command disabled for a server address.
        /// </summary>
        void OnTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ViewModel.Connection.ServerName = null;
            ViewModel.Connection.Edition = null;
            ViewModel.Connection.Version = null;
            ViewModel.Connection.ServerState = null;

            // The handler may be shared by several text boxes, so the sender's binding is
            // refreshed, but the checks and lookup below always use ServerAddessTextBox.
            var textBox = (Control) sender;
            // Drops any earlier lookup error so the check below sees only the binding's own
            // validation errors, which UpdateSource sets again.
            Validation.ClearInvalid(textBox.GetBindingExpression(TextBox.TextProperty));
            textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            if (Validation.GetErrors(ServerAddessTextBox).Count > 0)
                return;

            if (string.IsNullOrEmpty(ServerAddessTextBox.Text))
                return;
            try
            {
                // new Uri throws on text it cannot parse; that exception lands in the catch block
                // and its message becomes the validation error.
                var serverResponse = _iikoService.GetServerInfo(new Uri(ServerAddessTextBox.Text));

                if (serverResponse != null)
                {
                    // The title is taken from the server name only when the user left it empty, so
                    // a typed title is kept.
                    if (string.IsNullOrEmpty(ViewModel.Connection.Title))
                        ViewModel.Connection.Title = serverResponse.ServerName;
                    ViewModel.Connection.ServerName = serverResponse.ServerName;
                    ViewModel.Connection.Edition = serverResponse.Edition;
                    ViewModel.Connection.Version = serverResponse.Version;
                    ViewModel.Connection.ServerState = serverResponse.ServerState;
                }
                else
                {
                    // A null reply marks the sender's binding invalid with a "server not found"
                    // message while the details stay cleared.
                    var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                    Validation.MarkInvalid(bindingExpression,
                        new ValidationError(new ExceptionValidationRule(), bindingExpression)
                        {
                            ErrorContent = $"Сервер по адресу {ServerAddessTextBox.Text} не найден"
                        });
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                Validation.MarkInvalid(bindingExpression,
                    new ValidationError(new ExceptionValidationRule(), bindingExpression)
                    {
                        ErrorContent = ex.Message
                    });
                e.Handled = false;
            }
        }

        /// <summary>
        /// PasswordBox.Password cannot be data-bound in WPF, so the stored password is copied in
        /// once when the window loads.
        /// </summary>
        private void EditConnectionWindow_OnLoaded(object sender, RoutedEventArgs e) => PasswordTextBox.Password = ViewModel.Connection.Password;

        void EditConnectionWindow_Ok(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
