using pelvaZa.Configuration;
using pelvaZa.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization; // сериализация

namespace pelvaZa.Services
{
    /// <summary>
    /// Looks a back-office server up by its address, finds the unpacked client for it, and starts
    /// that client or the web office.
    /// </summary>
    public class IikoService
    {
        /// <summary>
        /// The server answers get_server_info.jsp with a root "r" element.
        /// </summary>
        static readonly XmlSerializer responseSerializer = new XmlSerializer(typeof(ServerResponse), new XmlRootAttribute("r"));
        static readonly XmlSerializer configSerializer = new XmlSerializer(typeof(BackClientConfig));

        /// <summary>
        /// Сведения о сервере по его адресу. Only scheme, host and port of the address are used; null
        /// when the server does not answer or answers with something else.
        /// </summary>
        public ServerResponse GetServerInfo(Uri address)
        {
            string url = address.GetLeftPart(UriPartial.Authority) + "/resto/get_server_info.jsp?encoding=UTF-8";
            try
            {
                using (var client = new WebClient())
                using (var stream = client.OpenRead(url))
                {
                    return (ServerResponse)responseSerializer.Deserialize(stream);
                }
            }
            catch (WebException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// True when the client of the connection's version and edition is unpacked.
        /// </summary>
        public bool ExistRequiredVersion(Connection connection)
        {
            return FindBackOffice(connection) != null;
        }

        /// <summary>
        /// Writes the client's config into a folder of that connection and starts the client with
        /// it. Nothing is started when the client is missing or the server no longer answers.
        /// </summary>
        public void OpenOffice(Connection connection)
        {
            string executable = FindBackOffice(connection);
            if (executable == null)
                return;
            Uri address = new Uri(connection.ServerAddress);
            ServerResponse response = GetServerInfo(address);
            if (response == null)
                return;

            // The client reads <AdditionalTmpFolder>/config/backclient.config.xml.
            string tmpFolder = Path.Combine(Utils.ADDITIONAL_TMP_FOLDER, address.Host + "_" + address.Port);
            string configFolder = Path.Combine(tmpFolder, "config");
            Directory.CreateDirectory(configFolder);
            var config = new BackClientConfig
            {
                ServersList = new Server
                {
                    ServerName = response.ServerName,
                    Edition = response.Edition,
                    Version = response.Version,
                    ComputerName = response.ComputerName,
                    ServerState = response.ServerState,
                    Protocol = response.Protocol,
                    ServerAddr = response.ServerAddr,
                    ServerSubUrl = response.ServerSubUrl,
                    Port = response.Port,
                    IsPresent = response.IsPresent,
                },
                Login = connection.Login,
            };
            using (var stream = File.Create(Path.Combine(configFolder, Utils.BACK_OFFICE_CONFIG)))
            {
                configSerializer.Serialize(stream, config);
            }

            var startInfo = new ProcessStartInfo(executable, $"/AdditionalTmpFolder=\"{tmpFolder}\" /password=\"{connection.Password}\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(executable),
            };
            using (Process.Start(startInfo))
            {
            }
        }

        /// <summary>
        /// Opens the web office in the default browser.
        /// </summary>
        public void OpenWeb(string address)
        {
            using (Process.Start(new ProcessStartInfo(address) { UseShellExecute = true }))
            {
            }
        }

        /// <summary>
        /// The client is unpacked by msiexec under Apps/&lt;Version&gt; (see BackgroundProccess); both
        /// editions may share that folder, so the executable is taken from the edition's own folder
        /// below it.
        /// </summary>
        string FindBackOffice(Connection connection)
        {
            if (string.IsNullOrEmpty(connection.Version))
                return null;
            string distrDir = Path.Combine(Utils.APPLICATION_APPS_FOLDER, connection.Version);
            if (!Directory.Exists(distrDir))
                return null;
            return Directory.EnumerateFiles(distrDir, Utils.BACK_OFFICE_EXECUTABLE, SearchOption.AllDirectories)
                .FirstOrDefault(path => path.Substring(distrDir.Length).IndexOf(connection.Edition, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
