/*
 * Drives a 4800-baud serial link to a measuring device and hands the received records to a WPF
 * view. A download starts with BeginUpload on a pool thread. Connect opens the chosen port for a
 * handshake and closes it again, then the port is reopened and 13-byte frames are read, checked by
 * TestData.ParseTestData and acknowledged one at a time. Records and progress text reach the bound
 * view through the dispatcher. Setting and ShowTime each open a port briefly, write one command
 * and close it. Every method creates its own SerialPort, so two of them cannot hold the same port
 * at once.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using MahApps.Metro.Controls.Dialogs;
using System.Threading.Tasks;
using MahApps.Metro.Controls;
using Tako.CRC;
using Hanwei.Common.Extensions;

namespace BX171
{
    public class MainWindowViewModel : INotifyPropertyChanged, IContext
    {
        private readonly IDialogCoordinator _dialogCoordinator;
        /// <summary>
        /// A frame is a 0x7c start byte, six date-time bytes, a state byte, two density bytes, two
        /// CRC bytes and a closing 0x7e, the layout TestData.ParseTestData reads.
        /// </summary>
        private const int MessageLength = 13;

        public ObservableCollection<TestData> TestDatas { get; set; } = new ObservableCollection<TestData>();
        public List<string> AvliableComports { get; set; } = new List<string>();
        private readonly Dispatcher _dispatcher;

        public MainWindowViewModel(Dispatcher dispatcher, IDialogCoordinator instance)
        {
            _dispatcher = dispatcher;
            this._dialogCoordinator = instance;
        }

        public void RefreshComPorts()
        {
            AvliableComports = new List<string>(SerialPort.GetPortNames());
            OnPropertyChanged(nameof(AvliableComports));
        }

        public void AddTestData(TestData testData)
        {
            // Queued on the UI dispatcher because the upload loop calls this from a pool thread
            // and the collection is bound to the view; the method returns before the record is
            // added.
            _dispatcher.BeginInvoke(new Action(delegate
            {
                // The timestamp acts as the key: a record whose DateTime matches a stored one is
                // dropped, so a frame received twice is listed once.
                if (TestDatas.Any(item =>
                    item.DateTime == testData.DateTime))
                {
                    return;
                }

                TestDatas.Add(testData);
                ShowProcess($"Пожалуйста, подождите и не отключайте прибор или порт…", $" Производится загрузка данных с прибора. Загружено записей: {TestDatas.Count} !");
                OnPropertyChanged(nameof(TestDatas));
                // CanExportToExcel is computed from the collection, so its change has to be
                // announced by hand after each add.
                OnPropertyChanged(nameof(CanExportToExcel));

            }));

        }


        /// <summary>
        /// These setters raise no change events; ShowProcess and HideProcess raise them after
        /// assigning.
        /// </summary>
        public bool ProcessActive { get; set; }
        public string ProcessTitle { get; set; }
        public string ProcessDetail { get; set; }

        public bool CanExportToExcel => TestDatas.Any();

        public bool IsSynchronized { get; }

        /// <summary>
        /// Runs the action on the UI thread and blocks until it is done, while BeginInvoke below
        /// only queues it and returns.
        /// </summary>
        public void Invoke(Action action)
        {
            _dispatcher.Invoke(action);
        }

        public void BeginInvoke(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        private string _selectedComport;

        public string SelectedComport
        {
            get { return _selectedComport; }
            set
            {
                _selectedComport = value;
                // CanConnect is derived from this value, so its change is announced here.
                OnPropertyChanged(nameof(CanConnect));
            }
        }

        public bool CanConnect => !SelectedComport.IsNullOrWhiteSpace();
        /// <summary>
        /// Latin-1 maps each byte value from 0 to 255 to exactly one character.
        /// </summary>
        readonly Encoding _asciiExtendEncoding = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Writes an 8-byte command: a 0x78 header, the PC clock as two-digit year, month, day,
        /// hour, minute and second, then the capture frequency, followed by a CRC16 Modbus code.
        /// Being async void, it gives the caller nothing to await, and a failure such as a port
        /// that will not open shows up only as a dialog.
        /// </summary>
        public async void Setting(string comPort,int captureFrequency)
        {
            var setting = Task.Factory.StartNew(() =>
            {

                using (var sp = new SerialPort(comPort, 4800))
                {
                    sp.Encoding = _asciiExtendEncoding;
                    sp.Open();
                    var message = new byte[8];
                    //命令帧头
                    message[0] = 0x78;
                    //年
                    message[1] = (byte)int.Parse(DateTime.Now.ToString("yy"));
                    //月
                    message[2] = (byte)int.Parse(DateTime.Now.ToString("MM"));
                    //日
                    message[3] = (byte)int.Parse(DateTime.Now.ToString("dd"));
                    //小时
                    message[4] = (byte)int.Parse(DateTime.Now.ToString("HH"));
                    //分钟
                    message[5] = (byte)int.Parse(DateTime.Now.ToString("mm"));
                    //秒
                    message[6] = (byte)int.Parse(DateTime.Now.ToString("ss"));
                    //捕获频率
                    message[7] = (byte)captureFrequency;
                    var crcManager = new CRCManager();
                    CRCProviderBase crcProvider = crcManager.CreateCRCProvider(EnumCRCProvider.CRC16Modbus);
                    // The CRC covers the seven bytes after the header, not the header itself.
                    CRCStatus crcStatus = crcProvider.GetCRC(message.Skip(1).Take(7).ToArray());
                    // The code is appended as the bytes BitConverter produces for CrcDecimal, in
                    // the machine's byte order.
                    var bytes = message.Concat(BitConverter.GetBytes(crcStatus.CrcDecimal)).ToArray();
                    sp.Write(bytes, 0, bytes.Length);
                }

                // The task completes only a second after the port is closed, so the await below
                // resumes no earlier.
                Thread.Sleep(1000);
            });
            try
            {
                await setting;
            }
            catch (Exception ex)
            {
                await _dialogCoordinator.ShowMessageAsync(this, "Ошибка подключения", ex.Message);
            }
        }

        public bool IsUploading { get; set; }

        /// <summary>
        /// Acts as a toggle. A call while IsUploading is true only clears the flag, and the receive
        /// loop ends the session when it next checks it. Otherwise the whole session runs on a pool
        /// thread, and the flag is reset when that finishes or fails.
        /// </summary>
        public async void BeginUpload()
        {
            if (IsUploading)
            {
                IsUploading = false;
                OnPropertyChanged(nameof(IsUploading));
                return;
            }

            IsUploading = true;

            // StartNew with an async lambda yields a Task of Task; Unwrap gives a task that
            // completes only after the lambda's own awaits, so exceptions thrown inside reach the
            // catch below.
            var upload = Task.Factory.StartNew(async () =>
            {
                // Connect closes its port before returning, so the download reopens it below.
                if (Connect() == false)
                {
                    await _dialogCoordinator.ShowMessageAsync(this, "Ошибка подключения", " Пожалуйста, отключите и повторно включите порт или\r\n прибор, что бы установить подключение!");
                    IsUploading = false;
                    OnPropertyChanged(nameof(IsUploading));
                    return;
                }

                ShowProcess($"Пожалуйста, подождите и не отключайте прибор или порт…", $"Производится загрузка данных через порт {SelectedComport}... ");
                using (var sp = new SerialPort(SelectedComport, 4800))
                {
                    sp.Encoding = _asciiExtendEncoding;
                    // A Read or ReadByte that gets no data within 2 s throws TimeoutException,
                    // which the catch below counts as one error.
                    sp.ReadTimeout = 2000;
                    sp.Open();
                    Thread.Sleep(1000);
                    // This pair goes out once here and again after every 0xE5 reply and every
                    // timeout.
                    sp.Write(new byte[] { 0xE2, 0xE3 }, 0, 2);
                    // errorNum counts consecutive bad frames and timeouts and is reset by each
                    // good frame; resendNum counts 0xE5 replies over the whole session and is
                    // never reset.
                    var errorNum = 0;
                    var resendNum = 0;
                    // Holds the tail of a bad frame from a later 0x7c onward, so the next pass
                    // completes it instead of hunting byte by byte.
                    byte[] residue = new byte[0];
                    while (true)
                    {
                        try
                        {
                            byte[] buffer = new byte[MessageLength];
                            if (residue.Length != 0)
                            {
                                residue.CopyTo(buffer,0);
                                // SerialPort.Read may return fewer bytes than asked for, so reads
                                // repeat until all 13 are present; an 8-byte residue, for example,
                                // needs 5 more.
                                for (var read = residue.Length; read < MessageLength;)
                                {
                                    read += sp.Read(buffer, read, MessageLength - read);
                                }
                            }
                            else
                            {
                                while (true)
                                {
                                    // The flag is polled only here, before each byte read while
                                    // hunting for a frame start; the session then sends 0xE8 three
                                    // times, the same bytes Connect opens with, and ends.
                                    if (!IsUploading)
                                    {
                                        sp.Write(new byte[] {0xE8, 0xE8, 0xE8}, 0, 3);
                                        await _dialogCoordinator.ShowMessageAsync(this, " Пожалуйста, подождите…",$"Попытка пере подключения:{TestDatas.Count} ");
                                        HideProcess();
                                        IsUploading = false;
                                        OnPropertyChanged(nameof(IsUploading));
                                        return;
                                    }
                                    var received = (byte)sp.ReadByte();
                                    if (received == 0xE5)
                                    {
                                        // The post-increment lets counts 0 to 9 resend, so the
                                        // eleventh 0xE5 ends the session.
                                        if (resendNum++ >= 10)
                                        {
                                            HideProcess();
                                            await _dialogCoordinator.ShowMessageAsync(this, "Подключение разорвано!",
                                                $"Загружено записей: {TestDatas.Count}");
                                            IsUploading = false;
                                            OnPropertyChanged(nameof(IsUploading));
                                            return;
                                        }
                                        sp.Write(new byte[] { 0xE2, 0xE3 }, 0, 2);
                                        Thread.Sleep(1000);
                                    }
                                    else
                                    {
                                        // Any other byte, a 0x7c included, is followed by a 100 ms
                                        // pause.
                                        Thread.Sleep(100);
                                    }
                                    if (received == 0x7c)
                                    {
                                        // A 0x7c starts a frame; the other 12 bytes are filled by
                                        // the same partial-read loop.
                                        buffer[0] = 0x7c;
                                        for (var read = 1; read < MessageLength;)
                                        {
                                            read += sp.Read(buffer, read, MessageLength - read);
                                        }
                                       break;
                                    }
                                }
                            }
                            // The residue has been used up once a buffer is assembled from it.
                            residue = new byte[0];
                            // A frame counts only with 0x7e in its last byte and a CRC that
                            // ParseTestData accepts; a good one is stored, acknowledged with 0xE4
                            // and clears the error count.
                            if (buffer[12]==0x7e)
                            {
                                var testData = TestData.ParseTestData(buffer);
                                if (testData != null)
                                {
                                    errorNum = 0;
                                    AddTestData(testData);
                                    sp.Write(new byte[] { 0xE4 }, 0, 1);
                                    continue;
                                }
                            }

                            // To resynchronise, the search skips index 0, so FindIndex is relative
                            // to index 1, hence offset+1. A 0x7c at buffer index 5 gives offset 4
                            // and keeps the last 8 bytes.
                            var offset = buffer.Skip(1).ToList().FindIndex(item => item==0x7c);
                            if (offset!=-1)
                            {
                                residue= buffer.Skip(offset+1).Take(buffer.Length-(offset+1)).ToArray();
                            }
                            errorNum++;
                        }
                        catch (TimeoutException)
                        {
                            // A residue left from a stalled read is kept, so the retry resumes
                            // from it.
                            ShowProcess("аномалия соединений", $"время перепробования.{errorNum + 1}");
                            sp.Write(new byte[] { 0xE2, 0xE3 }, 0, 2);
                            Thread.Sleep(1000);
                            errorNum++;
                        }                           
                        // Ends the session after 100 consecutive errors with the same 0xE8 bytes.
                        // Good frames skip this check through continue, with their count already
                        // at zero.
                        if (errorNum>=100)
                        {
                            sp.Write(new byte[] { 0xE8, 0xE8, 0xE8 }, 0, 3);
                            HideProcess();
                            await _dialogCoordinator.ShowMessageAsync(this, "потерянное соединение","потерянные соединения, пожалуйста, выйдите из модуля отладки.");
                            residue = null;
                            break;

                        }
                    }
                }
            }).Unwrap();
            try
            {
                // Exceptions from the session, such as a port that fails to open, are reported
                // along with the number of records received so far.
                await upload;
            }
            catch (Exception ex)
            {
                HideProcess();
                await _dialogCoordinator.ShowMessageAsync(this, "Подключение разорвано!", $"{ex.Message}\r\nЗагружено записей: {TestDatas.Count}");
            }

            // Reached after every exit from the session, including the early returns inside it.
            IsUploading = false;
            OnPropertyChanged(nameof(IsUploading));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the calling thread. CallerMemberName fills in the name when this is called
        /// without one from inside a property.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Queues the busy-overlay update on the dispatcher so pool-thread code can call it; calls
        /// at the same priority are applied in the order made.
        /// </summary>
        private void ShowProcess(string title, string detail = "")
        {
            this._dispatcher.BeginInvoke(new Action(() =>
            {
                this.ProcessActive = true;
                this.ProcessTitle = title;
                this.ProcessDetail = detail;
                OnPropertyChanged(nameof(ProcessActive));
                OnPropertyChanged(nameof(ProcessTitle));
                OnPropertyChanged(nameof(ProcessDetail));
            }));
        }

        private void HideProcess()
        {
            this._dispatcher.BeginInvoke(new Action(() =>
            {
                this.ProcessActive = false;
                ProcessTitle = "";
                ProcessDetail = "";
                OnPropertyChanged(nameof(ProcessActive));
                OnPropertyChanged(nameof(ProcessTitle));
                OnPropertyChanged(nameof(ProcessDetail));

            }));
        }

        /// <summary>
        /// On each attempt, sends 0xE8 three times, waits 2 s, sends 0xE1 and reads until a 0x1A
        /// byte arrives. Success is recorded by copying the port name into port. If the port fails
        /// to open, the outer catch skips every attempt and port stays empty.
        /// </summary>
        private bool Connect()
        {
            var port = "";
            this.ProcessActive = true;
            ShowProcess("Пожалуйста, подождите…");

            var tryCount = 0;

            using (var sp = new SerialPort(SelectedComport, 4800))
            {
                sp.Encoding = _asciiExtendEncoding;
                sp.ReadTimeout = 2000;
              
                try
                {
                    sp.Open();
                    while (true)
                    {
                        try
                        {
                            ShowProcess($"Пожалуйста, подождите…", $"Подключение к порту {SelectedComport}, {tryCount} попытка");
                            sp.Write(new byte[] { 0xE8, 0xE8, 0xE8 }, 0, 3);
                            Thread.Sleep(2000);
                            sp.Write(new byte[] { 0xE1 }, 0, 1);
                            // Ends only on 0x1A or when ReadByte times out after 2 s of silence,
                            // which throws into the catch below and counts as a failed attempt.
                            while (true)
                            {
                                if (sp.ReadByte() == 0x1A)
                                {
                                    break;
                                }
                            }

                            port = SelectedComport;
                            break;
                        }
                        catch (Exception)
                        {

                        }

                        // The check runs before the increment, so tryCount takes the values 0 to 3
                        // and at most four attempts are made.
                        if (tryCount++ >= 3) break;
                    }
                }
                catch (Exception)
                {

                }
            }

            // The using block has already closed the port here, whether the handshake worked or
            // not.
            if (!port.IsNullOrWhiteSpace())
            {
                ShowProcess($"Соединение было успешным", $"последовательное соединение {port} успешно, пожалуйста, оставайтесь на состоянии оборудования....");
                return true;
            }
            else
            {
                HideProcess();
                return false;
            }
        }

       /// <summary>
       /// Writes the single byte 0x70 and keeps the port open one more second before closing it. It
       /// blocks the calling thread, and open or write failures are swallowed without notice.
       /// </summary>
       public void ShowTime(string comPort)
        {
            using (var sp = new SerialPort(comPort, 4800))
            {
                sp.Encoding = _asciiExtendEncoding;
                sp.ReadTimeout = 2000;

                try
                {
                    sp.Open();
                    sp.Write(new byte[] { 0x70 }, 0, 1);
                    Thread.Sleep(1000);
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
