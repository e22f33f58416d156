using pelvaZa.Configuration;
using pelvaZa.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization; // сериализация

namespace pelvaZa.Services
{
    /// <summary>
    /// Keeps the saved connection list in one XML file under the launcher's local AppData folder.
    /// Shared files use the same format, so a file exported by one user imports at another's.
    /// </summary>
    public class XmlService : IDisposable
    {
        /// <summary>
        /// Сохранённый список подключений
        /// </summary>
        static readonly string CONNECTIONS_FILE = Path.Combine(Utils.LOCAL_APPDATA, "connections.xml");

        readonly XmlSerializer serializer = new XmlSerializer(typeof(List<Connection>));

        /// <summary>
        /// With no saved file yet, the list is empty.
        /// </summary>
        public List<Connection> ReadFromXml()
        {
            if (!File.Exists(CONNECTIONS_FILE))
                return new List<Connection>();
            return ImportFromXml(CONNECTIONS_FILE);
        }

        public void WriteToXml(List<Connection> connections)
        {
            Directory.CreateDirectory(Utils.LOCAL_APPDATA);
            ExportToXml(connections, CONNECTIONS_FILE);
        }

        public void ExportToXml(List<Connection> connections, string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                serializer.Serialize(stream, connections);
            }
        }

        /// <summary>
        /// A file that is not a connection list throws, and the caller shows the message.
        /// </summary>
        public List<Connection> ImportFromXml(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return (List<Connection>)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// No file is held open between calls, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
