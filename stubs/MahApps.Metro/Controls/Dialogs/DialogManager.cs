// Stand-in for MahApps.Metro's DialogManager: shows a dialog in a window of its own, owned by and in front of the given window.
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        public static Task ShowMetroDialogAsync(this MetroWindow window, CustomDialog dialog)
        {
            // MahApps shows the dialog inside the given window instead.
            var host = new Window
            {
                Owner = window,
                Title = dialog.Title,
                Content = dialog,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            host.Show();
            return Task.CompletedTask;
        }

        public static Task HideMetroDialogAsync(this MetroWindow window, CustomDialog dialog)
        {
            Window.GetWindow(dialog)?.Close();
            return Task.CompletedTask;
        }
    }
}
