/*
 * Downloads a distribution over SFTP on a BackgroundWorker thread, unpacks it with an msiexec
 * administrative install into a per-version folder, and shows the percentage in a progress window.
 * Run shows that window, disables the main window and starts the worker with an EditionVersion
 * argument. DoWork never lets its own failures escape: it records each one as a string in e.Result
 * and leaves the result null on success. ProgressCompleted runs after the work ends, shows any
 * error, resets the shared window and view model for the next run, re-enables the main window and
 * raises RunCompleted with an error flag.
 */
using pelvaZa.Configuration;
using pelvaZa.ViewModels;
using pelvaZa.Views;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;


namespace pelvaZa.Models
{
    /// <summary>
    /// The pair passed as the worker argument, which selects the server folder and the installer
    /// name; the parameterless constructor leaves both empty.
    /// </summary>
    class EditionVersion
    {
        public string Version { get; set; }
        public string Edition { get; set; }
        public EditionVersion()
        {
            Version = string.Empty;
            Edition = string.Empty;
        }
        public EditionVersion(string edition, string version)
        {
            Version = version;
            Edition = edition;
        }
    }

    class BackgroundProccess : INotifyPropertyChanged
    {
        BackgroundWorker worker;
        /// <summary>
        /// Created once and bound to the single window, so both are reused across runs and cleared
        /// in ProgressCompleted.
        /// </summary>
        readonly ProgressViewModel progressViewModel = new ProgressViewModel();
        ProgressWindow progressWindow;

        public event EventHandler<BackgroundProcessCompletedEventArgs> RunCompleted;

        public BackgroundProccess()
        {
            progressWindow = new ProgressWindow
            {
                DataContext = progressViewModel,
            };

            // DoWork runs on a pool thread, while ProgressChanged and RunWorkerCompleted are
            // raised on the thread that called RunWorkerAsync, here the UI thread, so only those
            // two touch the view model and windows.
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += DoWork;
            worker.ProgressChanged += ProgressChanged;
            worker.RunWorkerCompleted += ProgressCompleted;
        }

        public void Run(System.Windows.Window owner, EditionVersion editionVersion = null)
        {
            if (editionVersion == null)
            {
                // With no argument, nothing is shown or started and RunCompleted is not raised.
                System.Windows.MessageBox.Show(owner, "Необходимо указать версию и редакцию дистрибутива", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }
            progressViewModel.Message = "Загрузка дистрибутива iiko" + editionVersion.Edition + " ver. " + editionVersion.Version;
            if (worker != null)
            {
                progressWindow.Owner = owner;
                progressWindow.Show();
                // The main window stays disabled until ProgressCompleted turns it back on, which
                // blocks other commands during the download.
                System.Windows.Application.Current.MainWindow.IsEnabled = false;
                // BackgroundWorker throws if RunWorkerAsync is called while it is still busy;
                // IsRunning exposes that state to callers.
                worker.RunWorkerAsync(editionVersion);
            }
        }

        public bool IsRunning
        {
            get
            {
                return worker.IsBusy;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        void DoWork(object sender, DoWorkEventArgs e)
        {
            long total;
            EditionVersion editionVersion = e.Argument as EditionVersion;

            using (var sftp = new Services.SftpService(SftpCredentials.Username, SftpCredentials.Password, SftpCredentials.Host, SftpCredentials.Port))
            {
                // A random name under the temp path gives each run its own download folder,
                // removed with all its files in the finally block.
                string tmpDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                total = 0;
                try
                {
                    sftp.Connect();
                    // The version folder holds one entry per edition, matched by name below.
                    List<SftpFile> files = sftp.ListDir("./packages/" + editionVersion.Version + "/");
                    if (!Directory.Exists(tmpDir))
                    {
                        Directory.CreateDirectory(tmpDir);
                    }
                    bool found = false;
                    foreach (var file in files)
                    {
                        // Only the subfolder whose name equals the edition, ignoring case, is
                        // downloaded; if none matches, nothing is installed and that is reported
                        // as an error below.
                        if (string.Equals(file.Name, editionVersion.Edition, StringComparison.OrdinalIgnoreCase))
                        {
                            found = true;
                            List<SftpFile> msiFiles = new List<SftpFile>();
                            // Collects the files under the matched edition folder; their sizes are
                            // summed first so progress is a share of the whole batch, not of one
                            // file.
                            sftp.ListDirectory(file.FullName, true, ref msiFiles);

                            foreach (var item in msiFiles)
                            {
                                total += item.Length;
                            }
                            long downloaded = 0;
                            foreach (var msiFile in msiFiles)
                            {
                                // Starts from the batch's count, so a file that reports no
                                // progress, such as an empty one, keeps the count.
                                long batchBytes = downloaded;
                                sftp.DownloadFile(msiFile, tmpDir, (bytes) => {
                                    batchBytes = downloaded + (long)bytes;
                                    // The callback value is taken as the bytes so far of the
                                    // current file; with files of 300 and 700 bytes, total is
                                    // 1000, and 350 bytes into the second file batchBytes is 300 +
                                    // 350 = 650, giving 65.
                                    int progress = (int)(((double)batchBytes) / total * 100);
                                    (sender as BackgroundWorker).ReportProgress(progress);
                                });
                                // Moves the base on once the file is done, so the next file's
                                // progress adds to it.
                                downloaded = batchBytes;
                            }
                            // The target folder is named by version only; the edition shows up
                            // only in the log file name.
                            string distrDir = Path.Combine(Utils.APPLICATION_APPS_FOLDER, editionVersion.Version);
                            if (!Directory.Exists(distrDir))
                            {
                                Directory.CreateDirectory(distrDir);
                            }
                            using (Process process = new Process())
                            {
                                process.StartInfo.FileName = "msiexec.exe";
                                string architecture = System.Environment.Is64BitOperatingSystem ? "x64" : "x32";
                                // The installer must be among the downloaded files and is named
                                // from the edition and the OS bitness, x64 on a 64-bit system and
                                // x32 otherwise.
                                string file_name = $"iiko{editionVersion.Edition}.BackOffice.{architecture}.msi";
                                // The /a switch makes an administrative install that unpacks the
                                // package into TARGETDIR, /qb shows a basic UI, and /l*v writes a
                                // verbose log next to the unpacked files.
                                process.StartInfo.Arguments = $"/a \"{Path.Combine(tmpDir, file_name)}\" /qb TARGETDIR=\"{distrDir}\" /l*v \"{Path.Combine(distrDir, "install." + editionVersion.Edition + ".log")}\"";
                                process.StartInfo.CreateNoWindow = false;
                                process.StartInfo.UseShellExecute = false;
                                process.Start();
                                // Blocks only the worker thread, so the progress window stays
                                // responsive while msiexec runs.
                                process.WaitForExit();
                                // A non-zero exit code becomes the error text; the unpacked files
                                // are left in place.
                                if (process.ExitCode != 0)
                                    e.Result = $"Распаковка дистрибутива завершилась с кодом {process.ExitCode}";
                            }
                        }
                    }
                    if (!found)
                        e.Result = $"Дистрибутив iiko{editionVersion.Edition} ver. {editionVersion.Version} не найден на сервере";
                }
                catch (Exception exc)
                {
                    e.Result = exc.Message;
                }
                finally
                {
                    // Runs on success and on error alike, so the temp download never outlives the
                    // run.
                    if (Directory.Exists(tmpDir))
                    {
                        Directory.Delete(tmpDir, true);
                    }
                    sftp.Disconnect();
                }
            }
        }

        void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The percentage reported by DoWork drives the bar through the bound view model.
            progressViewModel.Progress = e.ProgressPercentage;
        }

        void ProgressCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DoWork catches its exceptions into a string result; one that escapes it, such as
            // from the SftpService constructor or the finally block, sets e.Error, and reading
            // e.Result then throws, so e.Error is looked at first.
            bool hasError = e.Error != null || e.Result is string;
            if (hasError)
            {
                System.Windows.MessageBox.Show($"Произошла ошибка при загрузке дистрибутива:\n\n{e.Error?.Message ?? e.Result}", "Запуск iiko", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            // The window is hidden rather than closed so the next Run can show it again.
            progressWindow.Hide();
            progressViewModel.Progress = 0;
            progressViewModel.Message = String.Empty;
            System.Windows.Application.Current.MainWindow.IsEnabled = true;

            // Raised last, after the UI is restored, so a handler can start further work such as
            // opening the unpacked program.
            RunCompleted?.Invoke(this, new BackgroundProcessCompletedEventArgs(hasError));
        }
    }

    class BackgroundProcessCompletedEventArgs : EventArgs
    {
        public bool HasError { get; }
        public BackgroundProcessCompletedEventArgs(bool hasError)
        {
            HasError = hasError;
        }
    }
}
