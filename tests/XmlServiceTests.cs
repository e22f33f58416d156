/*
 * Checks the saved connection list and shared-file import and export. It round-trips two
 * connections, one with a server address and one with only a web office, comparing them by their
 * text and edition. It also checks that the password survives without appearing in the text, and
 * that a non-XML file throws on import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using pelvaZa.Configuration;
using pelvaZa.Models;
using pelvaZa.Services;
using Xunit;

namespace pelvaZa.Tests
{
    public class XmlServiceTests
    {
        /// <summary>
        /// The two entries cover a server connection with credentials and a web-office-only one,
        /// with different editions and versions.
        /// </summary>
        static List<Connection> TwoConnections() => new List<Connection>
        {
            new Connection { Group = "Центр", Title = "Ресторан", ServerAddress = "http://127.0.0.1:8080/resto", Login = "admin",
                Password = "secret", ServerName = "Ресторан", ServerState = "STARTED_SUCCESSFULLY", Edition = "default", Version = "9.4.1" },
            new Connection { Group = "Сеть", Title = "Офис сети", WebOfficeAddress = "https://web.example/", Edition = "chain", Version = "9.4.2" },
        };

        /// <summary>
        /// Lists are compared by each entry's ToString text.
        /// </summary>
        static IEnumerable<string> Text(IEnumerable<Connection> connections) => connections.Select(c => c.ToString());

        [Fact]
        public void SavedListStartsEmptyAndReadsBackWhatWasWritten()
        {
            // This must be the same path as the service's CONNECTIONS_FILE. Deleting it makes
            // ReadFromXml take its empty-list branch.
            string saved = Path.Combine(Utils.LOCAL_APPDATA, "connections.xml");
            if (File.Exists(saved))
                File.Delete(saved);
            using (var service = new XmlService())
            {
                Assert.Empty(service.ReadFromXml());

                service.WriteToXml(TwoConnections());
            }
            // A fresh service shows the list comes back from the file rather than from memory.
            using (var service = new XmlService())
            {
                var read = service.ReadFromXml();
                Assert.Equal(Text(TwoConnections()), Text(read));
                Assert.Equal(new[] { "RMS", "CHAIN" }, read.Select(c => c.Edition));
                // The saved password reads back, but its text never shows the password.
                Assert.Equal("secret", read[0].Password);
                Assert.DoesNotContain("secret", read[0].ToString());
            }
        }

        [Fact]
        public void SharedFileImportsAndAFileThatIsNotXmlThrows()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string shared = Path.Combine(folder, "connections.xml");
            string broken = Path.Combine(folder, "broken.xml");
            // XmlSerializer reports text that cannot be parsed as InvalidOperationException, which
            // is the exception type the test expects.
            File.WriteAllText(broken, "это не XML");
            using (var service = new XmlService())
            {
                service.ExportToXml(TwoConnections(), shared);

                Assert.Equal(Text(TwoConnections()), Text(service.ImportFromXml(shared)));
                Assert.ThrowsAny<InvalidOperationException>(() => service.ImportFromXml(broken));
            }
        }
    }
}
