/*
 * Backs the import conflict dialog and holds the items that clash with existing connections, each
 * with an Import flag the user can toggle. ImportAllCommand and IgnoreAllCommand set that flag on
 * every item at once. OkCommand closes the window with a true DialogResult and leaves the flags
 * for the caller to read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using pelvaZa.Configuration;
using pelvaZa.Models;

namespace pelvaZa.ViewModels
{
    public class ShareImportConflictViewModel : INotifyPropertyChanged
    {
        RelayCommand _importAllCommand;
        RelayCommand _ignoreAllCommand;
        RelayCommand _okCommand;

        public ObservableCollection<ConflictItem> Conflicts { get; }

        public ShareImportConflictViewModel(IEnumerable<ConflictItem> conflicts)
        {
            // The incoming sequence is enumerated once into a new collection; later changes to the
            // source do not show up here.
            Conflicts = new ObservableCollection<ConflictItem>(conflicts);
        }

        public RelayCommand ImportAllCommand => _importAllCommand ?? (_importAllCommand = new RelayCommand(_ =>
        {
            foreach (var item in Conflicts)
                item.Import = true;
        }));

        public RelayCommand IgnoreAllCommand => _ignoreAllCommand ?? (_ignoreAllCommand = new RelayCommand(_ =>
        {
            foreach (var item in Conflicts)
                item.Import = false;
        }));

        public RelayCommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(window =>
        {
            // If the parameter is not a Window, nothing happens and the dialog stays open.
            if (!(window is Window win)) return;
            win.DialogResult = true;
        }));

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string p = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
        }
    }
}
