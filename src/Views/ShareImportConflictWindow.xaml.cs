/*
 * A conflict dialog whose constructor sets the title, hint, column headers and button captions in
 * code. InitializeComponent must run first so that the named elements exist before they are
 * assigned.
 */
using System.Windows;

namespace pelvaZa.Views
{
    public partial class ShareImportConflictWindow
    {
        public ShareImportConflictWindow()
        {
            InitializeComponent();

            Title = "Конфликты при импорте";
            // The hint tells the user that checked connections replace existing ones, which
            // matches the Import flags set through the view model's commands.
            HintText.Text = "Следующие подключения уже существуют. Отметьте те, которые нужно загрузить (они заменят существующие), и нажмите «Продолжить». ";
            ColTitle.Header = "Название";
            ColAddress.Header = "Адрес сервера";
            ColVersion.Header = "Версия";
            ColEdition.Header = "Редакция";
            BtnImportAll.Content = "Загрузить все";
            BtnIgnoreAll.Content = "Игнорировать все";
            BtnOk.Content = "Продолжить";
            BtnCancel.Content = "Отменить";
        }
    }
}
