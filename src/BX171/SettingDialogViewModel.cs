/*
 * Holds the state behind the settings dialog: the chosen serial port, the capture frequency as
 * text, the list of ports and a progress overlay. CanShowTime and CanSetting are computed from the
 * port and frequency, so the setters of those two properties raise change notifications for the
 * computed properties. ShowProcess and HideProcess can be called from any thread, because they
 * queue their changes on the dispatcher passed to the constructor. The port list is filled from
 * SerialPort.GetPortNames once during construction and again whenever RefreshSerialPorts is
 * called.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Hanwei.Common.Extensions;
using MahApps.Metro.Controls.Dialogs;

namespace BX171
{
    public partial class SettingDialogViewModel : INotifyPropertyChanged
    {
        #region 私有字段
        private string _selectedComPort;
        private string _captureFreqency;
        private readonly Dispatcher _dispatcher;
        private readonly IDialogCoordinator _dialogCoordinator;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///     true 表示进度提示已激活
        /// </summary>
        public bool ProcessActive { get; set; }

        /// <summary>
        /// ProcessActive, ProcessTitle and ProcessDetail are plain auto-properties that raise no
        /// notification of their own, so ShowProcess and HideProcess raise PropertyChanged for all
        /// three explicitly.
        /// </summary>
        public string ProcessTitle { get; set; }

        public string ProcessDetail { get; set; }

        /// <summary>
        /// Depends only on SelectedComPort, which is why that property's setter raises the change
        /// for it.
        /// </summary>
        public bool CanShowTime => !SelectedComPort.IsNullOrWhiteSpace();

        /// <summary>
        /// 激活进度提示
        /// </summary>
        /// <param name="title"></param>
        /// <param name="detail"></param>
        public void ShowProcess(string title, string detail = "")
        {
            // BeginInvoke queues the update and returns at once. Updates queued from one thread
            // run in the order they were queued, so a ShowProcess followed by a HideProcess ends
            // with the overlay hidden.
            _dispatcher.BeginInvoke(new System.Action(() =>
            {
                ProcessActive = true;
                ProcessTitle = title;
                ProcessDetail = detail;

                OnPropertyChanged("ProcessActive");
                OnPropertyChanged("ProcessTitle");
                OnPropertyChanged("ProcessDetail");
            }));
        }

        /// <summary>
        /// 隐藏进度提示
        /// </summary>
        public void HideProcess()
        {
            _dispatcher.BeginInvoke(new System.Action(() =>
            {
                ProcessActive = false;
                ProcessTitle = "";
                ProcessDetail = "";

                OnPropertyChanged("ProcessActive");
                OnPropertyChanged("ProcessTitle");
                OnPropertyChanged("ProcessDetail");
            }));
        }

        public string SelectedComPort
        {
            get => _selectedComPort;
            set
            {
                _selectedComPort = value;
                // Raises changes only for CanShowTime and CanSetting, not for SelectedComPort
                // itself.
                OnPropertyChanged("CanShowTime");
                OnPropertyChanged("CanSetting");
            }
        }

        public string CaptureFreqency
        {
            get => _captureFreqency;
            set
            {
                _captureFreqency = value;
                OnPropertyChanged("CanSetting");
            }
        }

        /// <summary>
        /// With port "COM3", a frequency of "12" makes this true. A frequency of "12.5", "" or null
        /// makes it false, because only integer text passes TryParse.
        /// </summary>
        public bool CanSetting => !SelectedComPort.IsNullOrWhiteSpace() &&
                                  int.TryParse(CaptureFreqency, out _);

        public List<string> AvliableComPorts { get; set; } = new List<string>();

        public SettingDialogViewModel(Dispatcher dispatcher, IDialogCoordinator dialogCoordinator)
        {
            _dispatcher = dispatcher;
            _dialogCoordinator = dialogCoordinator;

            //初始化可用串口
            RefreshSerialPorts();
        }

        public void RefreshSerialPorts()
        {
            // The property gets a new list and then raises its change. Bindings are told through
            // PropertyChanged that the list was replaced, since a plain List does not report
            // changes to its contents. If no ports exist, the list is empty.
            AvliableComPorts = new List<string>(SerialPort.GetPortNames());
            OnPropertyChanged(nameof(AvliableComPorts));
        }
    }
}
