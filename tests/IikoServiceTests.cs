/*
 * Exercises the back-office service against a local HTTP server and client executable prepared by
 * the test environment. One test reads server info and checks the null result for a closed port.
 * Another shows the client is found only after being copied into the version and edition folder.
 * The last one runs OpenOffice, reads the written config back and waits for the started client to
 * leave its output file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using pelvaZa.Configuration;
using pelvaZa.Models;
using pelvaZa.Services;
using Xunit;

namespace pelvaZa.Tests
{
    public class IikoServiceTests
    {
        /// <summary>
        /// The "/resto" path does not affect the lookup, because GetServerInfo keeps only scheme,
        /// host and port and adds its own path.
        /// </summary>
        static readonly string ServerAddress = "http://127.0.0.1:" + TestEnv.Get("SERVER_PORT") + "/resto";

        /// <summary>
        /// Puts the client stand-in where an unpack of that edition puts the client.
        /// </summary>
        static string PlaceClient(string version, string edition)
        {
            // The Apps/version/edition layout matches what FindBackOffice searches. Passing true
            // to File.Copy overwrites an earlier copy, so the test can run again.
            string folder = Path.Combine(Utils.APPLICATION_APPS_FOLDER, version, edition);
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(TestEnv.Get("STUBS"), Utils.BACK_OFFICE_EXECUTABLE), Path.Combine(folder, Utils.BACK_OFFICE_EXECUTABLE), true);
            return folder;
        }

        [Fact]
        public void ServerInfoIsReadAndNullWhereNothingListens()
        {
            var response = new IikoService().GetServerInfo(new Uri(ServerAddress));

            Assert.Equal("Test server", response.ServerName);
            // The test passes the server's edition through a Connection and expects it to read
            // back as "RMS".
            Assert.Equal("RMS", new Connection { Edition = response.Edition }.Edition);
            Assert.Equal(TestEnv.Get("VERSION"), response.Version);
            Assert.Equal("STARTED_SUCCESSFULLY", response.ServerState);

            // Port 0 makes the system pick a free port. Stopping the listener leaves nothing on
            // that port, so the request fails and GetServerInfo returns null.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int freePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.Null(new IikoService().GetServerInfo(new Uri("http://127.0.0.1:" + freePort)));
        }

        [Fact]
        public void ClientIsFoundOnlyOnceUnpackedForThatVersionAndEdition()
        {
            var service = new IikoService();
            // The test expects the "default" connection to find a client placed under the RMS
            // folder, and the "chain" one to find nothing there.
            var rms = new Connection { Edition = "default", Version = "9.1.1" };
            var chain = new Connection { Edition = "chain", Version = "9.1.1" };
            Assert.False(service.ExistRequiredVersion(rms));

            PlaceClient("9.1.1", "RMS");

            Assert.True(service.ExistRequiredVersion(rms));
            Assert.False(service.ExistRequiredVersion(chain));
        }

        [Fact]
        public void OfficeStartsTheClientWithItsConfig()
        {
            var connection = new Connection { ServerAddress = ServerAddress, Login = "admin", Password = "secret", Edition = "default", Version = "9.1.2" };
            string started = Path.Combine(PlaceClient("9.1.2", "RMS"), "started.txt");

            new IikoService().OpenOffice(connection);

            // The folder name is host and port joined by an underscore, built the same way as in
            // OpenOffice.
            string tmpFolder = Path.Combine(Utils.ADDITIONAL_TMP_FOLDER, "127.0.0.1_" + TestEnv.Get("SERVER_PORT"));
            BackClientConfig config;
            using (var stream = File.OpenRead(Path.Combine(tmpFolder, "config", Utils.BACK_OFFICE_CONFIG)))
                config = (BackClientConfig)new XmlSerializer(typeof(BackClientConfig)).Deserialize(stream);
            Assert.Equal("admin", config.Login);
            Assert.Equal("127.0.0.1", config.ServersList.ServerAddr);
            Assert.Equal(TestEnv.Get("SERVER_PORT"), config.ServersList.Port);
            Assert.Equal("http", config.ServersList.Protocol);

            // The process is started without waiting for it, so the test polls for its output for
            // up to 100 × 100 ms = 10 s.
            for (int i = 0; i < 100 && !File.Exists(started); i++)
                Thread.Sleep(100);
            string[] lines = File.ReadAllLines(started);
            // The test expects the first line to be the tmp folder argument without its quotes,
            // the config text in between, and the password argument last.
            Assert.Equal("/AdditionalTmpFolder=" + tmpFolder, lines[0]);
            Assert.Contains("<Login>admin</Login>", string.Join("\n", lines));
            Assert.Equal("/password=secret", lines[lines.Length - 1]);
        }
    }
}
