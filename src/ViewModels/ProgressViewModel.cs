/*
 * Holds a progress value and a message for a progress view. Each setter raises PropertyChanged
 * only when the new value differs from the stored one, so assigning the same value again sends no
 * notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace pelvaZa.ViewModels
{
    class ProgressViewModel : INotifyPropertyChanged
    {
        private int _progress;
        private string _message;

        /// <summary>
        /// No range is enforced; any int, including negative values, is stored and reported as
        /// given.
        /// </summary>
        public int Progress
        {
            get => _progress;
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
