/*
 * Holds the main window's list of connections, loaded from XML at start and written back in full
 * on every add, remove or replace in the collection. Edits are therefore stored by putting an
 * object into the list's slot, which raises a Replace event even when it is the same object. The
 * launch command asks the server for its state and version, updates the stored version, and either
 * opens the office program or first runs BackgroundProccess to download that version and opens it
 * from a one-shot RunCompleted handler. Export writes the checked connections to a file, and
 * import adds new ones and asks about those whose server address already exists.
 */
using Microsoft.Win32;
using pelvaZa.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using pelvaZa.Services;
using pelvaZa.Models;
using pelvaZa.Views;

namespace pelvaZa.ViewModels
{
    class MainWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        private Connection selectedConnection = null;
        private readonly XmlService xmlService = new XmlService();
        /// <summary>
        /// Used by the launch commands; the add and edit dialogs each get their own new instance.
        /// </summary>
        private IikoService iikoService = new IikoService();
        
        private BackgroundProccess backgroundProcess;
        
        private string _version;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public MainWindowViewModel()
        {
            // The save handler is attached after the initial load, so reading the file does not
            // write it back; it is attached only to the collection created here.
            Connections = new ObservableCollection<Connection>(xmlService.ReadFromXml());
            Connections.CollectionChanged += ChangeConnectionsHandler;

            backgroundProcess = new BackgroundProccess();
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Changes to properties inside a Connection are not seen here, only changes to the list
        /// itself, so code that edits an item must also reassign its slot.
        /// </summary>
        private void ChangeConnectionsHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            xmlService.WriteToXml(Connections.ToList());
        }

        /// <summary>
        /// Collects distinct group names for the edit dialog; the default comparer is
        /// case-sensitive, so "A" and "a" are both kept.
        /// </summary>
        private HashSet<String> extractGroups()
        {
            var groups = new HashSet<string>();
            foreach (var connection in Connections) {
                groups.Add(connection.Group);
            }
            return groups;
        }

        #region Fields
        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged("Version");
            }
        }

        /// <summary>
        /// Read from the worker's IsBusy on each access; no change notification is raised for it.
        /// </summary>
        public bool IsBackgroundProcessRunning {
            get
            {
                return backgroundProcess.IsRunning;
            }
        }

        private ObservableCollection<Connection> connections;
        public ObservableCollection<Connection> Connections
        {
            get { return connections; }
            set
            {
                connections = value;
                OnPropertyChanged("Connections");
            }
        }

        public Connection SelectedConnection
        {
            get { return selectedConnection; }
            set
            {
                selectedConnection = value;
                OnPropertyChanged("SelectedConnection");
            }
        }        
        #endregion

        #region AddCommand
        private RelayCommand addCommand;
        public RelayCommand AddCommand
        {
            get
            {
                return
                    addCommand ??
                    (addCommand = new RelayCommand(obj =>
                    {
                        // The dialog edits a fresh Connection that joins the list only on OK.
                        var model = new EditConnectionViewModel(new Connection(), extractGroups());
                        
                        var dialog = new EditConnectionWindow(new IikoService()) {
                            Owner = Application.Current.MainWindow,
                            DataContext = model,
                        };

                        dialog.ShowDialog();
                        if (dialog.DialogResult.GetValueOrDefault() && model.Connection != null) {
                            // An empty group falls back to a default name so every added
                            // connection belongs to a group.
                            if (string.IsNullOrEmpty(model.Connection.Group)) {
                                model.Connection.Group = "Без группы";
                            }
                            Connections.Add(model.Connection);
                        }
                    },
                    (obj) => true));
            }
        }
        #endregion

        #region EditCommand
        private RelayCommand editCommand;
        public RelayCommand EditCommand
        {
            get
            {
                return
                    editCommand ??
                    (editCommand = new RelayCommand(obj =>
                    {
                        // The dialog works on a clone, so Cancel leaves the listed connection
                        // untouched.
                        var model = new EditConnectionViewModel((Connection)this.SelectedConnection.Clone(), extractGroups());
                        
                        var dialog = new EditConnectionWindow(new IikoService()) {
                            Owner = Application.Current.MainWindow,
                            DataContext = model,
                        };

                        dialog.ShowDialog();
                        if (dialog.DialogResult.GetValueOrDefault() && model.Connection != null) {
                            if (string.IsNullOrEmpty(model.Connection.Group)) {
                                model.Connection.Group = "Без группы";
                            }
                            // The selected item is looked up when the dialog closes; if it is no
                            // longer in the list, the edit is dropped.
                            int index = Connections.IndexOf(this.SelectedConnection);
                            if (index == -1) {
                                return;
                            }
                            // Assigning the slot raises Replace, which saves the list; a second
                            // clone keeps the dialog's object out of the list.
                            Connections[index] = (Connection)model.Connection.Clone();
                        }
                    },
                    (obj) => this.SelectedConnection != null));
            }
        }
        #endregion EditCommand
        #region RemoveCommand
        private RelayCommand removeCommand;
        public RelayCommand RemoveCommand
        {
            get
            {
                return
                  removeCommand ??
                  (removeCommand = new RelayCommand(obj =>
                  {
                      // The item removed is the command parameter, not necessarily the current
                      // selection.
                      if (obj is Connection connection)
                      {
                          if (MessageBox.Show("Удалить " + connection.Title + "?\n\nЭта операция не обратима.\nДанные будут удалены безвозвратно!",
                               "Подтверждение удаления",
                               MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                          {
                              // Removal raises CollectionChanged, and the list is rewritten
                              // without this item.
                              Connections.Remove(connection);
                          }
                      }
                  },
                 (obj) => this.SelectedConnection != null)); // can execute
            }
        }
        #endregion RemoveCommand
        
        #region Progress
        private RelayCommand showProgress;
        public RelayCommand ShowProgress
        {
            get
            {
                return
                    showProgress ??
                    (showProgress = new RelayCommand(obj =>
                    {
                        if (obj is Connection connection)
                        {
                            // Starts a download for the parameter's edition and version directly,
                            // with no server or installed-version checks.
                            backgroundProcess.Run(Application.Current.MainWindow, new EditionVersion(connection.Edition, connection.Version));
                        }
                    },
                    (obj) => this.SelectedConnection != null));
            }
        }
        #endregion Progress
        #region OfficeLaunchCommand
        private RelayCommand officeLaunchCommand;
        public RelayCommand OfficeLaunchCommand
        {
            get
            {
                return
                    officeLaunchCommand ?? (
                    officeLaunchCommand = new RelayCommand(obj =>
                    {
                        if (obj is Connection connection) {
                            // An imported address may be no HTTP(S) URL at all, on which new Uri
                            // throws; the can-execute check only rules out an empty one.
                            string addressError = connection["ServerAddress"];
                            // A non-empty message from the connection's ServerAddress check stops
                            // the launch before the Uri is built.
                            if (!string.IsNullOrEmpty(addressError)) {
                                MessageBox.Show(addressError, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            var response = iikoService.GetServerInfo(new Uri(connection.ServerAddress));
                            // A null reply is treated as an unreachable server.
                            if (response == null) {
                                MessageBox.Show("Сервер недоступен!", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            // Any state other than a successful start only warns; OK carries on
                            // with the launch.
                            if (!string.Equals(response.ServerState, "STARTED_SUCCESSFULLY", StringComparison.OrdinalIgnoreCase)) {
                                if (MessageBox.Show("Сервер не запущен!", "Предупреждение", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel) {
                                    return;
                                }
                            }
                            // The server's version wins: the stored one is overwritten and the
                            // same object is put back in its slot, which saves the list; a
                            // connection not in the list is not updated.
                            if (!string.Equals(response.Version, connection.Version, StringComparison.OrdinalIgnoreCase)) {
                                int index = Connections.IndexOf(connection);
                                if (index >= 0) {
                                    connection.Version = response.Version;
                                    Connections[index] = connection;
                                }
                            }
                            // Checked against the version just taken from the server, so the
                            // matching local copy is looked for.
                            if (!iikoService.ExistRequiredVersion(connection))
                            {
                                if (MessageBox.Show("Не обнаружена требуемая версия iiko.\n\n" + 
                                    "Скачать с сервера и установить версию " + response.Version + " на диск?\n\n" + 
                                    "Операция занимает продолжительное время, от 3 до 15 минут, в зависимости от скорости интернет соединения.",
                                    "Вопрос",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                {
                                    return;
                                }
                                // Declared as null first so the lambda can refer to itself and
                                // unsubscribe; without that, a later download started from
                                // ShowProgress would also open the office program.
                                EventHandler<BackgroundProcessCompletedEventArgs> handler = null;
                                handler = (s, args) =>
                                {
                                    // акуратно, раз запустилось, второй раз не должно запускаться.
                                    backgroundProcess.RunCompleted -= handler;
                                    if (!args.HasError) {
                                        iikoService.OpenOffice(connection);
                                    }
                                };
                                backgroundProcess.RunCompleted += handler;
                                // Run returns at once; the office program opens from the handler
                                // only when the download and unpack report no error.
                                backgroundProcess.Run(Application.Current.MainWindow, new EditionVersion(connection.Edition, connection.Version));
                            } else {
                                iikoService.OpenOffice(connection);
                            }
                        }
                    },
                    (obj) => this.SelectedConnection != null && !string.IsNullOrEmpty(this.SelectedConnection.ServerAddress)));
            }
        }
        #endregion OfficeLaunchCommand
        
        #region WebLaunchCommand
        private RelayCommand webLaunchCommand;
        public RelayCommand WebLaunchCommand
        {
            get
            {
                return
                    webLaunchCommand ?? (
                    webLaunchCommand = new RelayCommand(obj =>
                    {
                        if (obj is Connection connection) {
                            // Opens the connection's web office address; the can-execute check
                            // rules out an empty one.
                            iikoService.OpenWeb(connection.WebOfficeAddress);
                        }
                    },
                    (obj) => this.SelectedConnection != null && !string.IsNullOrEmpty(this.SelectedConnection.WebOfficeAddress)));
            }
        }
        #endregion WebLaunchCommand

        #region ShareCommand
        private RelayCommand shareCommand;
        public RelayCommand ShareCommand
        {
            get
            {
                return
                    shareCommand ?? (
                    shareCommand = new RelayCommand(_ =>
                    {
                        // Exports the checked connections, not the current selection; the check is
                        // repeated here even though can-execute already requires one.
                        var toExport = Connections.Where(s => s.IsSelected).ToList();
                        if (!toExport.Any())
                        {
                            MessageBox.Show(
                                "Отметьте хотя бы одно подключение для экспорта.",
                                "Поделиться",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }

                        var sfd = new SaveFileDialog
                        {
                            Title = "Сохранить подключения",
                            Filter = "XML-файл подключений (*.xml)|*.xml",
                            DefaultExt = ".xml",
                            FileName = "connections"
                        };

                        // A cancelled dialog leaves nothing written.
                        if (!(sfd.ShowDialog() ?? false))
                            return;

                        try
                        {
                            // Any failure while writing is shown to the user and nothing else
                            // changes.
                            xmlService.ExportToXml(toExport, sfd.FileName);
                            MessageBox.Show(
                                $"Экспортировано подключений: {toExport.Count}.",
                                "Поделиться",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(
                                "Ошибка при экспорте:\n" + ex.Message,
                                "Поделиться",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    },
                    _ => Connections != null && Connections.Any(d => d.IsSelected)));
            }
        }
        #endregion ShareCommand

        #region ImportCommand
        private RelayCommand importCommand;
        public RelayCommand ImportCommand
        {
            get
            {
                return
                    importCommand ?? (
                    importCommand = new RelayCommand(_ =>
                    {
                        var ofd = new OpenFileDialog
                        {
                            Title = "Открыть файл подключений",
                            Filter = "XML-файл подключений (*.xml)|*.xml",
                            DefaultExt = ".xml",
                        };

                        if (!(ofd.ShowDialog() ?? false))
                            return;

                        List<Connection> imported;
                        try
                        {
                            // A file that cannot be read stops the import before the list is
                            // touched.
                            imported = xmlService.ImportFromXml(ofd.FileName);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(
                                "Не удалось прочитать файл:\n" + ex.Message,
                                "Загрузить",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // Подключения с тем же адресом сервера считаются конфликтующими:
                        // они соответствуют одной и той же базе.
                        var conflicts = imported
                            .Where(i => !string.IsNullOrEmpty(i.ServerAddress))
                            .Select(i => new { Incoming = i, Existing = Connections.FirstOrDefault(e =>
                                string.Equals(e.ServerAddress, i.ServerAddress, StringComparison.OrdinalIgnoreCase)) })
                            .Where(x => x.Existing != null)
                            .Select(x => new ConflictItem(x.Incoming, x.Existing))
                            .ToList();

                        var conflictAddresses = new HashSet<string>(
                            conflicts.Select(cp => cp.Incoming.ServerAddress),
                            StringComparer.OrdinalIgnoreCase);

                        // Items with no address never conflict and are always added, even if
                        // several are equal to each other.
                        var newConnections = imported
                            .Where(i => string.IsNullOrEmpty(i.ServerAddress)
                                        || !conflictAddresses.Contains(i.ServerAddress))
                            .ToList();

                        // With no conflicts this list is empty, so only new connections are added.
                        List<ConflictItem> toReplace = conflicts;
                        if (conflicts.Any())
                        {
                            var vm = new ShareImportConflictViewModel(conflicts);
                            var dialog = new ShareImportConflictWindow
                            {
                                Owner = Application.Current.MainWindow,
                                DataContext = vm,
                            };
                            // Cancelling the conflict dialog drops the whole import, new
                            // connections included.
                            if (!(dialog.ShowDialog() ?? false))
                                return;
                            // Every ConflictItem starts with Import set to true, so conflicts the
                            // user leaves alone are replaced.
                            toReplace = vm.Conflicts.ToList();
                        }

                        // If two incoming items share one existing connection, the first replaces
                        // it and the second finds it gone and is skipped.
                        foreach (var cp in toReplace.Where(cp => cp.Import))
                        {
                            int index = Connections.IndexOf(cp.Existing);
                            if (index >= 0)
                            {
                                // сохраняем логин/пароль существующего подключения.
                                cp.Incoming.Login = cp.Existing.Login;
                                cp.Incoming.Password = cp.Existing.Password;
                                // Replacing the slot saves the list each time, with the incoming
                                // data and the old credentials.
                                Connections[index] = cp.Incoming;
                            }
                        }

                        foreach (var i in newConnections)
                        {
                            // Imported items without a group are put in a separate group so they
                            // stand apart from existing ones.
                            if (string.IsNullOrEmpty(i.Group))
                                i.Group = "Загруженные";
                            Connections.Add(i);
                        }

                        // The total counts new connections plus every conflict still marked for
                        // import.
                        int imported_count = newConnections.Count + toReplace.Count(cp => cp.Import);
                        MessageBox.Show(
                            $"Импортировано подключений: {imported_count}.",
                            "Загрузить",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    },
                    null));
            }
        }
        #endregion ImportCommand

        /// <summary>
        /// Only the XML service is released here.
        /// </summary>
        public void Dispose()
        {
            xmlService?.Dispose();
        }
    }
}
