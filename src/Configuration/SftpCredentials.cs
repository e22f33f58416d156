/*
 * Reads SFTP connection settings from the application's appSettings on every property access,
 * without storing them, and falls back to defaults when a key is absent.
 */
using pelvaZa.Models;
using pelvaZa.ViewModels;
using Renci.SshNet;
using System.Configuration; // работа с ресурсами
using System.Xml; // работа с XML
using System.Xml.Serialization; // сериализация

namespace pelvaZa.Configuration
{
    internal static class SftpCredentials
    {
        public static string Host => ConfigurationManager.AppSettings["Sftp.Host"] ?? "ftp.supplier.example";
        /// <summary>
        /// A missing or non-numeric Sftp.Port value yields 22.
        /// </summary>
        public static int Port => int.TryParse(ConfigurationManager.AppSettings["Sftp.Port"], out var p) ? p : 22;
        public static string Username => ConfigurationManager.AppSettings["Sftp.Username"] ?? string.Empty;
        public static string Password => ConfigurationManager.AppSettings["Sftp.Password"] ?? string.Empty;
    }

}
