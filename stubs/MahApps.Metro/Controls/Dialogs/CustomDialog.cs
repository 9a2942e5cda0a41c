// Stand-in for MahApps.Metro's CustomDialog: content with a title, shown by DialogManager.
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class CustomDialog : ContentControl
    {
        public string Title { get; set; }
    }
}
