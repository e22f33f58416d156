/*
 * Backs the connection edit dialog by wrapping a Connection, a SecureString password and an
 * editable list of group names, and raises PropertyChanged whenever one of these is replaced.
 * NewItem lets the view type a new group name, but only while the connection has no group yet.
 * OkCommand is enabled only when the address fields satisfy the rules in its CanExecute. When it
 * runs, it copies the password into the connection as plain text. For a non-empty password it
 * first asks for confirmation and clears the password again if the user answers No.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using pelvaZa.Configuration;
using pelvaZa.Models;

namespace pelvaZa.ViewModels
{
    public class EditConnectionViewModel : INotifyPropertyChanged
    {
        Connection _connection;
        /// <summary>
        /// Starts as an empty SecureString, so if the view never replaces it, OkCommand turns it
        /// into an empty string and shows no confirmation prompt.
        /// </summary>
        SecureString _password = new SecureString();
        ObservableCollection<string> _groups;

        public EditConnectionViewModel(Connection connection, HashSet<string> groups)
        {
            Connection = connection;
            // The ObservableCollection constructor copies the passed set, so groups added later
            // through NewItem change this list but not the caller's HashSet.
            Groups = new ObservableCollection<string>(groups);

        }

        public Connection Connection
        {
            get => _connection;
            set
            {
                _connection = value;
                OnPropertyChanged();
            }
        }
        public SecureString Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<string> Groups
        {
            get => _groups;
            set
            {
                _groups = value;
                OnPropertyChanged();
            }
        }

        public string NewItem
        {
            // Reading returns the connection's current group, so the edit box shows the group
            // already assigned.
            get => Connection.Group;
            set
            {
                // The first non-empty value wins: with Group null, typing "A" adds "A" to Groups
                // and sets Group to "A", after which typing "B" changes nothing.
                if (Connection.Group != null) return;

                if (!string.IsNullOrEmpty(value))
                {
                    Groups.Add(value);
                    Connection.Group = value;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        RelayCommand _okCommand;
        /// <summary>
        /// Created on first access and cached in _okCommand; the command parameter is expected to
        /// be the dialog window, used as owner of the confirmation box.
        /// </summary>
        public RelayCommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(window =>
        {
            // Runs even for an empty password, so Connection.Password ends up as the typed text or
            // an empty string, not the earlier stored value.
            Connection.Password = SecureStringToPlainText(Password);
            if (!string.IsNullOrEmpty(Connection.Password))
            {
                const string message =
                    "Вы собираетесь сохранить сессию с указанным паролем.\n\n" +
                    "Сохраненные пароли хранятся незащищённым способом, и могут быть легко скомпрометированы и восстановлены. " +
                    "Невозможно надёжно защитить пароли, если они используются автоматически. Не используйте функцию сохранения паролей, если вы не уверены в физической и программной безопасности системы.\n\n" +
                    "Если вы не сохраните пароль вместе с другими опциями сессии, вам будет предложено ввести пароль при открытии сохранённой сессии.\n\n" +
                    "Вы, всё-таки, желаете сохранить пароль?\n\n";

                var owner = window as Window;
                // A missing or not yet loaded window can't own the message box, so the first
                // active, loaded window of the application is used instead.
                if (owner == null || !owner.IsLoaded)
                {
                    owner = Application.Current.Windows.OfType<Window>()
                        .FirstOrDefault(w => w.IsActive && w.IsLoaded);
                }

                // If no owner is found, the prompt is skipped and the password is kept; the box
                // defaults to No, and a No answer clears the stored password.
                if (owner != null && MessageBox.Show(owner,
                        message,
                        "Предупреждение",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                    Connection.Password = null;
            }
        }, obj =>
        {
            // CanExecute is true in two cases: the server address passes checkUri with version and
            // title set, or there is no server address, the web office address passes checkUri and
            // a title is set. Version is filled in by EditConnectionWindow's server lookup.
            if (Connection != null)
            {
                // если заполнен адрес сервера - должны быть заполнены поля - версия, название
                if (Connection.checkUri(Connection.ServerAddress) && !string.IsNullOrEmpty(Connection.Version) &&
                    !string.IsNullOrEmpty(Connection.Title))
                    return true;

                // если заполнен только адрес веб-офиса - должно быть заполнено название
                if (Connection.checkUri(Connection.WebOfficeAddress) && string.IsNullOrEmpty(Connection.ServerAddress) && !string.IsNullOrEmpty(Connection.Title) )
                    return true;
            }

            return false;
        }));

        /// <summary>
        /// Copies the secure contents into unmanaged memory and reads them back as a managed
        /// string. The finally block zeroes and frees the unmanaged copy even if reading fails, but
        /// the returned string stays in ordinary managed memory.
        /// </summary>
        string SecureStringToPlainText(SecureString value)
        {
            if (value == null) return null;

            var valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(value);
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }
    }
}
