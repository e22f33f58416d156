using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace pelvaZa.Models
{
    // Конфликт импорта: подключение из файла обмена и уже существующее подключение
    // с тем же адресом сервера. Import — нужно ли заменить существующее входящим.
    public class ConflictItem : INotifyPropertyChanged
    {
        public Connection Incoming { get; }
        public Connection Existing { get; }

        private bool _import = true;
        public bool Import
        {
            get { return _import; }
            set
            {
                _import = value;
                OnPropertyChanged(nameof(Import));
            }
        }

        public ConflictItem(Connection incoming, Connection existing)
        {
            Incoming = incoming;
            Existing = existing;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
