// Stand-in for MahApps.Metro's dialog coordinator: a message box on the application's UI thread.
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public interface IDialogCoordinator
    {
        Task ShowMessageAsync(object context, string title, string message);
    }

    public class DialogCoordinator : IDialogCoordinator
    {
        public static readonly IDialogCoordinator Instance = new DialogCoordinator();

        public Task ShowMessageAsync(object context, string title, string message)
        {
            return Application.Current.Dispatcher.InvokeAsync(() => MessageBox.Show(message, title)).Task;
        }
    }
}
