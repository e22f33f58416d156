/*
 * Runs the SFTP service against a local server that serves a packages tree for the test version.
 * One test lists the RMS folder both flat and recursively, downloads the package and compares it
 * with the server's copy and the reported progress. The other checks that a wrong password throws
 * on Connect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using pelvaZa.Services;
using Renci.SshNet.Sftp;
using Xunit;

namespace pelvaZa.Tests
{
    public class SftpServiceTests
    {
        static SftpService Service(string password) =>
            new SftpService(TestEnv.Get("SFTP_USER"), password, "127.0.0.1", int.Parse(TestEnv.Get("SFTP_PORT")));

        [Fact]
        public void EditionFolderIsListedAndItsFilesDownloaded()
        {
            string version = TestEnv.Get("VERSION");
            string local = Directory.CreateTempSubdirectory().FullName;
            using (var sftp = Service(TestEnv.Get("SFTP_PASSWORD")))
            {
                sftp.Connect();
                // ListDir also returns folders, so the edition folder is picked out by name.
                SftpFile rms = sftp.ListDir("./packages/" + version + "/").Single(f => f.Name == "RMS");

                var top = new List<SftpFile>();
                // A non-recursive listing yields only package.msi, so readme.txt must lie in a
                // subfolder.
                sftp.ListDirectory(rms.FullName, false, ref top);
                Assert.Equal(new[] { "package.msi" }, top.Select(f => f.Name));

                var files = new List<SftpFile>();
                sftp.ListDirectory(rms.FullName, true, ref files);
                Assert.Equal(new[] { ("package.msi", 300000L), ("readme.txt", 1234L) },
                    files.Select(f => (f.Name, f.Length)).OrderBy(f => f.Name));

                var reported = new List<ulong>();
                sftp.DownloadFile(files.Single(f => f.Name == "package.msi"), local, bytes => reported.Add(bytes));
                sftp.Disconnect();

                string remote = Path.Combine(TestEnv.Get("SFTP_HOME"), "packages", version, "RMS", "package.msi");
                Assert.Equal(File.ReadAllBytes(remote), File.ReadAllBytes(Path.Combine(local, "package.msi")));
                // The progress counts must never decrease and must end at the full 300000 bytes.
                Assert.Equal(reported.OrderBy(b => b), reported);
                Assert.Equal(300000UL, reported.Last());
            }
        }

        [Fact]
        public void WrongPasswordFailsToConnect()
        {
            using (var sftp = Service("wrong-password"))
            {
                Assert.ThrowsAny<Exception>(() => sftp.Connect());
                // Disconnect after a failed Connect must not throw, because it only disconnects a
                // live session.
                sftp.Disconnect();
            }
        }
    }
}
