/*
 * Maps an XML document for XmlSerializer: a root element named config holds one ServersList
 * element, read into a single Server object, and a Login string.
 */
using System.Xml.Serialization;

namespace pelvaZa.Models
{
    [XmlType("config")]
    [System.Serializable]
    public class BackClientConfig
    {
        [XmlElement("ServersList")]
        public Server ServersList { get; set; }
        [XmlElement("Login")]
        public string Login { get; set; }
    }

    /// <summary>
    /// Every field is a string, so values such as Port and IsPresent keep the text from the XML as
    /// it is and are not parsed here.
    /// </summary>
    public class Server {
        [XmlElement("ServerName")]
        public string ServerName { get; set; }
        [XmlElement("Edition")]
        public string Edition { get; set; }
        [XmlElement("Version")]
        public string Version { get; set; }
        [XmlElement("ComputerName")]
        public string ComputerName { get; set; }
        [XmlElement("ServerState")]
        public string ServerState { get; set; }
        [XmlElement("Protocol")]
        public string Protocol { get; set; }
        [XmlElement("ServerAddr")]
        public string ServerAddr { get; set; }
        [XmlElement("ServerSubUrl")]
        public string ServerSubUrl { get; set; }
        [XmlElement("Port")]
        public string Port { get; set; }
        [XmlElement("IsPresent")]
        public string IsPresent { get; set; }
    }
}
