using Renci.SshNet;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pelvaZa.Services
{
    /// <summary>
    /// Lists and downloads the client packages on the supplier's SFTP server, logging in with a
    /// password.
    /// </summary>
    public class SftpService : IDisposable
    {
        readonly SftpClient client;

        public SftpService(string username, string password, string host, int port)
        {
            client = new SftpClient(host, port, username, password);
        }

        public void Connect()
        {
            client.Connect();
        }

        /// <summary>
        /// Also called after a Connect that failed, so it only disconnects a live session.
        /// </summary>
        public void Disconnect()
        {
            if (client.IsConnected)
                client.Disconnect();
        }

        /// <summary>
        /// Все записи каталога, включая вложенные каталоги
        /// </summary>
        public List<SftpFile> ListDir(string path)
        {
            return client.ListDirectory(path).ToList();
        }

        /// <summary>
        /// Adds the files below path to files: never "." or "..", never a folder; subfolders are
        /// entered only when recursive.
        /// </summary>
        public void ListDirectory(string path, bool recursive, ref List<SftpFile> files)
        {
            foreach (var entry in client.ListDirectory(path))
            {
                if (entry.Name == "." || entry.Name == "..")
                    continue;
                if (entry.IsDirectory)
                {
                    if (recursive)
                        ListDirectory(entry.FullName, true, ref files);
                }
                else
                {
                    files.Add(entry);
                }
            }
        }

        /// <summary>
        /// Writes the file into localFolder under its own name; progress gets the bytes downloaded
        /// so far.
        /// </summary>
        public void DownloadFile(SftpFile file, string localFolder, Action<ulong> progress)
        {
            using (var stream = File.Create(Path.Combine(localFolder, file.Name)))
            {
                client.DownloadFile(file.FullName, stream, progress);
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
