/*
 * Implements the MahApps settings dialog, with its own SettingDialogViewModel as data context. The
 * Set and Show-time handlers do their work on a background task. Each one shows a progress message
 * through the view model and waits 500 ms. Then it calls into the parent window, waits 1000 ms and
 * hides the message. These calls happen only when the parent is a MainWindow. Cancel also goes
 * through MainWindow to hide the dialog.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace BX171
{
    /// <summary>
    ///     SettingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SettingDialog : CustomDialog
    {
        #region 私有字段
        private readonly MetroWindow _parentWindow;
        private readonly SettingDialogViewModel _vm;
        #endregion

        public SettingDialog(MetroWindow parentWindow)
        {
            // CurrentDispatcher is read in the constructor, which runs on the thread that creates
            // the dialog. Because MainWindow creates it in a click handler, this is the UI
            // dispatcher.
            _vm = new SettingDialogViewModel(System.Windows.Threading.Dispatcher.CurrentDispatcher,
                DialogCoordinator.Instance);
            DataContext = _vm;
            _parentWindow = parentWindow;
            InitializeComponent();
        }

        private void SetButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Thread.Sleep runs on a pool thread, so the dialog stays responsive. ShowProcess and
            // HideProcess queue their changes back onto the dispatcher.
            Task.Factory.StartNew(() =>
            {
                //显示进度提示
                _vm.ShowProcess("Время и дата синхронизированы с ПК",
                    $"Установлен интервал записи:  {_vm.CaptureFreqency} раза в минуту!");

                Thread.Sleep(500);

                //仅当父窗口不为空时，才开始设置
                if (_parentWindow is BX171.MainWindow parentWindow)
                {
                    // int.Parse needs CaptureFreqency to be integer text, which is the condition
                    // CanSetting checks with TryParse. This call runs on the background thread.
                    parentWindow.Setting(_vm.SelectedComPort, int.Parse(_vm.CaptureFreqency));
                    Thread.Sleep(1000);
                    _vm.HideProcess();
                }
            });
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_parentWindow is BX171.MainWindow parentWindow)
            {
                // The dialog does not hide itself. MainWindow removes it with
                // HideMetroDialogAsync.
                parentWindow.CloseSettingDialog(this);
            }
        }

        private void ShowTimeButton_OnClick(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                //显示进度提示
                _vm.ShowProcess("Показывать время устройства...",
                    " Пожалуйста, проверьте время и дату на экране прибора!");

                Thread.Sleep(500);

                //仅当父窗口不为空时，才有效
                if (_parentWindow is BX171.MainWindow parentWindow)
                {
                    // Takes the same path as the Set button, but passes only the selected port to
                    // MainWindow.ShowTime.
                    parentWindow.ShowTime(_vm.SelectedComPort);
                    Thread.Sleep(1000);
                    _vm.HideProcess();
                }
            });
        }
    }
}
