using System;
using System.Xml;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Serialization;
using pelvaZa.Configuration;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using pelvaZa.Models;
using System.ComponentModel;

namespace pelvaZa.Models
{
    /// <summary>
    /// Serializable for binary formatters, while the XML attributes below drive XmlSerializer. The
    /// class raises change notifications for binding and reports per-field validation errors
    /// through IDataErrorInfo.
    /// </summary>
    [Serializable]
    public class Connection : INotifyPropertyChanged, ICloneable, IDataErrorInfo
    {
        #region Fields
        /// <summary>
        /// выбрано подключение
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// группы
        /// </summary>
        private string _group;

        /// <summary>
        /// заголовок
        /// </summary>
        private string _title;

        /// <summary>
        /// адрес сервера
        /// </summary>
        private string _serverAddress;

        /// <summary>
        /// Адрес iikoWeb
        /// </summary>
        private string _webOfficeAddress;

        /// <summary>
        /// наименование сервера
        /// </summary>
        private string _serverName;

        /// <summary>
        /// Состояние сервера (результат получения сервера по его адресу)
        /// Т.к. это значение обновляется в процессе работы - необходимо реализовать на нём IPropertyChanged
        /// и отображаться динамически в UI при изменении
        /// </summary>
        private string _serverState;

        /// <summary>
        /// Версия сервера (результат приветствия сервера)
        /// </summary>
        private string _version;

        /// <summary>
        /// логин
        /// </summary>
        private string _login;

        /// <summary>
        /// пароль
        /// </summary>
        private string _password;

        /// <summary>
        /// редакция
        /// </summary>
        private string _edition;

        #endregion

        /// <summary>
        /// Выбранное подключение
        /// </summary>
        [XmlIgnore]
        public bool IsSelected { get => _isSelected;
            // Selection is UI state only: XmlIgnore keeps it out of the saved XML, so a reloaded
            // connection always starts unselected.
            set
            {
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Группа
        /// </summary>
        public string Group
        {
            get => _group;
            set
            {
                // Trims on assignment, so stored and compared values carry no stray spaces; null
                // stays null instead of throwing.
                _group = value?.Trim();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                _title = value?.Trim();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Адрес сервера
        /// </summary>
        public string ServerAddress
        {
            get => _serverAddress;
            set
            {
                _serverAddress = value?.Trim();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Адрес iikoWeb
        /// </summary>
        public string WebOfficeAddress
        {
            get => _webOfficeAddress;
            set
            {
                _webOfficeAddress = value?.Trim();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Наименование сервера
        /// </summary>
        public string ServerName
        {
            get => _serverName;
            set
            {
                _serverName = value?.Trim();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Состояние сервера (результат получения сервера по его адресу)
        /// Т.к. это значение обновляется в процессе работы - необходимо реализовать на нём IPropertyChanged
        /// и отображаться динамически в UI при изменении
        /// </summary>
        public string ServerState
        {
            get => _serverState;
            set
            {
                _serverState = value?.Trim();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Логин
        /// </summary>
        public string Login
        {
            get => _login;
            set
            {
                _login = value?.Trim();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                // The password is trimmed like every other field, so leading or trailing spaces
                // typed by the user are never kept.
                _password = value?.Trim();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Редакция
        /// </summary>
        public string Edition
        {
            get => _edition;
            // Normalises to exactly two values: any casing of "chain" becomes "CHAIN"; everything
            // else, including null and empty, becomes "RMS". For example, "Chain" gives "CHAIN"
            // and "rms2" gives "RMS".
            set
            {
                // костыааааль для обратной совместимости с версией 1.3.0.
                if (string.Equals(value, "chain", StringComparison.OrdinalIgnoreCase))
                {
                    _edition = "CHAIN";
                }
                else
                {
                    _edition = "RMS";
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Версия сервера (результат приветствия сервера)
        /// </summary>
        public string Version
        {
            get => _version;
            set
            {
                _version = value?.Trim();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The event field is excluded from binary serialization, so UI handlers attached to it are
        /// not serialized with the object.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument. An empty name tells WPF that all properties changed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// There is no object-level error; validation is reported only per property through the
        /// indexer.
        /// </summary>
        public string Error => string.Empty;

        /// <summary>
        /// Called by WPF for each bound property. An empty string means valid. Only the two address
        /// fields are checked; other names always pass.
        /// </summary>
        public string this[string property]
        {
            get
            {
                string result = string.Empty;
                switch (property)
                {
                    case "ServerAddress":
                        // An empty address is allowed and is not flagged; only non-empty text that
                        // fails the URL check is rejected.
                        if (!(string.IsNullOrEmpty(ServerAddress)) && !checkUri(ServerAddress))
                            result = "Адрес сервера должен быть действительным адресом URL HTTP(S)";
                        break;

                    case "WebOfficeAddress":
                        if (!string.IsNullOrEmpty(WebOfficeAddress) && !checkUri(WebOfficeAddress))
                            result = "Адрес iikoWeb должен быть действительным адресом URL HTTP(S)";
                        break;
                }

                return result;
            }
        }

        public bool checkUri(string value)
        {
            Uri uriResult;
            return Uri.TryCreate(value, UriKind.Absolute, out uriResult)
                && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        }

        public override string ToString()
        {
            return $"Класс={base.ToString()};\n" +
                $"Group={this.Group};\n" +
                $"Title={this.Title};\n" +
                $"ServerAddress={this.ServerAddress};\n" +
                $"WebOfficeAddress={this.WebOfficeAddress};\n" +
                $"ServerName={this.ServerName};\n" +
                $"ServerState={this.ServerState};\n" +
                $"Login={this.Login};\n" +
                // Only whether a password is saved is shown, never the password itself.
                $"Password={(string.IsNullOrEmpty(this.Password) ? string.Empty : "***")};\n" +
                $"Edition={this.Edition};\n" +
                $"Version={this.Version}";
        }

        /// <summary>
        /// This is a shallow copy. Every field is a string or bool, so editing the copy's
        /// properties does not change the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

    }

    /// <summary>
    /// Результат получения сервера по его адресу
    /// </summary>
    [Serializable]
    public class ServerResponse
    {
        [XmlElement("serverName")]
        public string ServerName { get; set; }
        [XmlElement("edition")]
        public string Edition { get; set; }
        [XmlElement("version")]
        public string Version { get; set; }
        [XmlElement("computerName")]
        public string ComputerName { get; set; }
        [XmlElement("serverState")]
        public string ServerState { get; set; }
        [XmlElement("protocol")]
        public string Protocol { get; set; }
        [XmlElement("serverAddr")]
        public string ServerAddr { get; set; }
        [XmlElement("serverSubUrl")]
        public string ServerSubUrl { get; set; }
        [XmlElement("port")]
        public string Port { get; set; }
        [XmlElement("isPresent")]
        public string IsPresent { get; set; }

        /// <summary>
        /// A partially filled reply prints too, with missing fields shown empty.
        /// </summary>
        public override string ToString()
        {
            return $"{base.ToString()}: " +
                $"ServerName={this.ServerName}; " +
                $"Edition={this.Edition}; " +
                $"Version={this.Version}; " +
                $"ComputerName={this.ComputerName}; " +
                $"ServerState={this.ServerState}; " +
                $"Protocol={this.Protocol}; " +
                $"ServerAddr={this.ServerAddr}; " +
                $"ServerSubUrl={this.ServerSubUrl}; " +
                $"Port={this.Port}; " +
                $"IsPresen={this.IsPresent}";
        }
    }
}
