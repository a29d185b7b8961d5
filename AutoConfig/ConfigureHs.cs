/*
 * A Windows Forms window that exchanges mail messages with one USB HID handset, either to save the
 * handset's configuration store to a .bin file or to write a saved file back to it in chunks. A
 * background worker polls the Hid object for incoming mail and passes each confirm to a handler
 * chosen by its primitive. Those handlers send the next request, so each read or write sequence
 * moves forward one confirm at a time. Every request starts a timer whose callback resends the
 * request until the matching confirm stops it. callbackFromStartState, set by the buttons, decides
 * whether a start confirm or a reconnect leads into a read, a dump, a write or nothing, and an
 * info confirm supplies the model-and-version string that heads saved files and gates uploads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using WFF_GenericHID_Communication_Library;
using static Common.Ros;
using static BRIDATIA.SelectDownloadMenu;

namespace AutoConfig
{
    /// <summary>
    /// Holds the transfer state for one handset at a time. Fields are written from the worker
    /// thread, from timer callbacks and from UI handlers, so UI changes made off the UI thread go
    /// through Invoke or BeginInvoke.
    /// </summary>
    public class ConfigureHs : Form
    {
        #region Local definitions

        /// <summary>
        /// Passed to the Hid constructor in InitializeHid; of the devices that listHidDevices
        /// returns, only the first is used.
        /// </summary>
        const ushort VID = 0x0D9A;
        const ushort PID = 0x00c1;

        /// <summary>
        /// Passed as the last SendMail argument on every request this form sends, including the
        /// info request to the firmware-update task.
        /// </summary>
        const byte PROG_ID = 0x83;
        /// <summary>
        /// Largest payload in one read confirm or write request; it sizes both fixed data arrays
        /// and caps each write chunk.
        /// </summary>
        const ushort CONFIGNVS_MAX_DATA_SIZE = 128;

        /// <summary>
        /// Offset bias shared by the read and write counters. A start confirm sets
        /// numberOfReceivedBytes to 26, so the first read asks for device offset 26 - 26 = 0.
        /// Writes begin at file index 26 + 2 = 28, so the first chunk goes to device offset 0.
        /// </summary>
        const ushort LENGTH_OF_MODELVERSION = 26;

        /// <summary>
        /// Says what a start confirm or a handset arrival should trigger. The read states stay set
        /// for the whole read loop, and the timeout callback checks them to know which read to
        /// resend. WRITE_STATE is cleared as soon as the first write request goes out.
        /// </summary>
        public enum CallbackState : byte
        {
            NO_ACTION_STATE = 0,
            READ_STATE = 1,
            READ_ALL_STATE = 2,
            WRITE_STATE = 3,
        }

        /// <summary>
        /// Lets the progress-bar updaters re-invoke themselves on the UI thread with their percent
        /// argument.
        /// </summary>
        private delegate void SetIntDelegate(int percent);

        /// <summary>
        /// Pack = 1 keeps the marshalled layout free of padding, so the fields line up byte for
        /// byte with the mail that Hid serializes and deserializes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class AutoConfigStartReqType
        {
            public RosPrimitiveType Primitive;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class AutoConfigStartCfmType
        {
            public RosPrimitiveType Primitive;
            public RsStatusType Status;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class AutoConfigRestartReqType
        {
            public RosPrimitiveType Primitive;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class AutoConfigRestartCfmType
        {
            public RosPrimitiveType Primitive;
            public RsStatusType Status;
        }

        /// <summary>
        /// thisOffset is the device-side offset of the chunk being asked for, computed from
        /// numberOfReceivedBytes minus the bias.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class AutoConfigReadReqType
        {
            public RosPrimitiveType Primitive;
            public ConfigNvsModeType mode;
            public uint thisOffset;
        }

        /// <summary>
        /// data is always marshalled as 128 bytes, but only the first thisLength bytes are stored.
        /// HandleReadCfm compares thisOffset + thisLength with totalLength to decide whether to
        /// keep reading.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class AutoConfigReadCfmType
        {
            public RosPrimitiveType Primitive;
            public RsStatusType Status;
            public ConfigNvsModeType mode;
            public uint totalLength;
            public ushort thisLength;
            public uint thisOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = CONFIGNVS_MAX_DATA_SIZE)] public byte[] data = new byte[CONFIGNVS_MAX_DATA_SIZE];
        }

        /// <summary>
        /// thisOffset is the device offset, 28 less than the file index the bytes were copied from;
        /// thisLength is at most 128.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class AutoConfigWriteReqType
        {
            public RosPrimitiveType Primitive;
            public ConfigNvsModeType mode;
            public ushort thisLength;
            public uint thisOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = CONFIGNVS_MAX_DATA_SIZE)] public byte[] data = new byte[CONFIGNVS_MAX_DATA_SIZE];
        }

        /// <summary>
        /// HandleWriteCfm compares totalLength with bytesToSendOffset, a file index, to decide
        /// whether another chunk follows.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class AutoConfigWriteCfmType
        {
            public RosPrimitiveType primitive;
            public RsStatusType status;
            public ConfigNvsModeType mode;
            public uint totalLength;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Runs BackgroundTask, the receive loop. It supports cancellation so StopBackgroundWorker
        /// can end it.
        /// </summary>
        private BackgroundWorker worker;
        private uploadToHs uploadToHs1;
        private Hid hid;
        private System.Timers.Timer timerStartCfm;
        private System.Timers.Timer timerRestartCfm;
        private System.Timers.Timer timerReadCfm;
        private System.Timers.Timer timerWriteCfm;
        private System.Timers.Timer timerInfoCfm;
        /// <summary>
        /// Empty means no handset is open. IsHandsetConnected tests this, and the USB event handler
        /// uses it to tell an arrival from a removal.
        /// </summary>
        private string devicePathName;
        /// <summary>
        /// Also written by ReceiveMailData through its out argument, so the receive loop itself can
        /// clear it.
        /// </summary>
        private bool USBConnected;
        private readonly AlvovikEap alvovikEap;
        private HandsetInfo localHSinfo;
        /// <summary>
        /// Read counter biased by 26: the next read offset is this value minus 26, and each read
        /// confirm adds its thisLength.
        /// </summary>
        private uint numberOfReceivedBytes;
        /// <summary>
        /// Set by the save dialogs. Read confirms append to this file.
        /// </summary>
        private string autoConfigurationFile;
        /// <summary>
        /// Index into uploadToHs1.FileBuffer of the next byte to send. It starts at 28, past the
        /// saved header, and advances only when SendMail accepts a chunk.
        /// </summary>
        private uint bytesToSendOffset;
        /// <summary>
        /// Length of the last chunk SendMail accepted, or 0 if the send failed. The write timeout
        /// subtracts it to step back before resending.
        /// </summary>
        private ushort bytesSentUnconfirmed;
        private CallbackState callbackFromStartState;
        /// <summary>
        /// Null until an info confirm is parsed. The save buttons refuse to start while it is null,
        /// and uploads compare the file header with it.
        /// </summary>
        private string modelAndVersionString;
        #endregion

        /// <summary>
        /// InitializeComponent runs before InitializeHid because InitializeHid updates the status
        /// label and buttons. The worker is created first because ResetUsbConnection may start it.
        /// </summary>
        public ConfigureHs()
        {
            if (File.Exists(this.autoConfigurationFile))
            {
                File.Delete(this.autoConfigurationFile);
            }
            this.alvovikEap = new AlvovikEap();
            this.bytesToSendOffset = 0;
            this.callbackFromStartState = CallbackState.NO_ACTION_STATE;
            this.devicePathName = string.Empty;
            this.InitializeComponent();
            InitializeBackGroundWorker();
            this.InitializeHid(VID, PID);
            this.InitializeTimers();

            // When InitializeHid found a device, ResetUsbConnection has normally started the
            // worker already, so this call only logs that it is busy.
            if (this.IsHandsetConnected())
            {
                USBConnected = true;
                this.StartBackgroundWorker();
            }
            else
            {
                this.USBConnected = false;
            }

            // The file-selection control for uploads. Its FileBuffer feeds autoConfigButton_Click
            // and SendWriteReq.
            this.uploadToHs1 = new uploadToHs(FileType.HEX_FILE);
            this.uploadToHs1.Location = new Point(3, 21);
            this.uploadToHs1.Name = "uploadToHs1";
            this.uploadToHs1.Size = new Size(260, 46);
            this.uploadToHs1.TabIndex = 2;
            autoConfigUploadgroupBox.Controls.Add(this.uploadToHs1);
        }

        /// <summary>
        /// Detaches the USB notification and the worker handlers that the initializers registered.
        /// </summary>
        ~ConfigureHs()
        {
            hid.unregisterForDeviceNotifications(hid.DeviceInformation.DeviceNotificationHandle);
            hid.usbEvent -= this.UsbEventHandlerCallback;
            worker.DoWork -= BackgroundTask;
            worker.RunWorkerCompleted -= WorkCompleted;
        }

        private void InitializeBackGroundWorker()
        {
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += BackgroundTask;
            worker.RunWorkerCompleted += WorkCompleted;
        }

        /// <summary>
        /// RunWorkerAsync is called only when the worker is idle, so at most one receive loop runs.
        /// </summary>
        private void StartBackgroundWorker()
        {
            if (worker != null)
            {
                if (!worker.IsBusy)
                {
                    Debug.WriteLine("Auto Config - worker.RunWorkerAsync()");
                    worker.RunWorkerAsync();
                }
                else
                {
                    Debug.WriteLine("Auto Config - Backgroundworker was busy");
                }
            }
            else
            {
                Debug.WriteLine("Auto Config - No backgroundworker");
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending. The loop sees it on its next pass, so the
        /// worker may still be running when this returns.
        /// </summary>
        private void StopBackgroundWorker()
        {
            if (worker != null)
            {
                if (worker.WorkerSupportsCancellation)
                {
                    worker.CancelAsync();
                }
                else
                {
                    Debug.WriteLine("Auto Config - Backgroundworker cancellation not supported");
                }
            }
            else
            {
                Debug.WriteLine("Auto Config - No backgroundworker");
            }
        }

        private void WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Debug.WriteLine("Auto Config - Backgroundworker cancelled");
            }
            else if (e.Error != null)
            {
                Debug.WriteLine("Auto Config - Backgroundworker error: " + e.Error.Message);
            }
            else
            {
                Debug.WriteLine("Auto Config - Backgroundworker stopped");
            }
        }

        /// <summary>
        /// Loops until cancelled. On each pass it reads one mail if connected and hands any known
        /// confirm to its handler on this worker thread.
        /// </summary>
        private void BackgroundTask(object sender, DoWorkEventArgs e)
        {
            Debug.WriteLine("Auto Config - Backgroundworker started with thread id: " + Thread.CurrentThread.ManagedThreadId.ToString());
            BackgroundWorker worker = (BackgroundWorker)sender;
            byte[] mail = null;

            while (true)
            {
                // Checked on every pass; setting e.Cancel makes WorkCompleted report a
                // cancellation.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                mail = null;
                // While disconnected no read is attempted, and the loop only keeps checking for
                // cancellation.
                if (this.USBConnected)
                {
                    mail = this.hid.ReceiveMailData(out USBConnected);
                }

                if (mail != null)
                {
                    // The primitive is the first two bytes of the mail; it picks the struct type
                    // used to deserialize the rest.
                    ushort primitive = BitConverter.ToUInt16(mail, 0);
                    switch ((RosPrimitiveType)primitive)
                    {

                        case RosPrimitiveType.NVS_START_CFM:
                            // Each confirm stops its timer before its handler runs, so the next
                            // request the handler sends starts that timer again.
                            this.timerStartCfm.Stop();
                            Debug.WriteLine("Auto Config - NVS_START_CFM");
                            var startCfm = (AutoConfigStartCfmType)this.hid.DeserializeToMail(mail, typeof(AutoConfigStartCfmType));
                            this.HandleStartCfm(startCfm);
                            break;

                        // A restart confirm ends a read or write sequence, so there is nothing
                        // more to send.
                        case RosPrimitiveType.NVS_RESTART_CFM:
                            this.timerRestartCfm.Stop();
                            Debug.WriteLine("Auto Config - NVS_RESTART_CFM");
                            break;

                        case RosPrimitiveType.NVS_READ_CFM:
                            this.timerReadCfm.Stop();
                            Debug.WriteLine("Auto Config - NVS_READ_CFM");
                            var readCfm = (AutoConfigReadCfmType)this.hid.DeserializeToMail(mail, typeof(AutoConfigReadCfmType));
                            this.HandleReadCfm(readCfm);
                            break;

                        case RosPrimitiveType.NVS_WRITE_CFM:
                            this.timerWriteCfm.Stop();
                            Debug.WriteLine("Auto Config - NVS_WRITE_CFM");
                            var writeCfm = (AutoConfigWriteCfmType)this.hid.DeserializeToMail(mail, typeof(AutoConfigWriteCfmType));
                            this.HandleWriteCfm(writeCfm);
                            Debug.WriteLine("Auto Config - timerWriteCfm.Stop()");
                            break;

                        // The info confirm is parsed by hand instead of through DeserializeToMail
                        // because its strings and fields have lengths that vary.
                        case RosPrimitiveType.SERIAL_FWU_INFO_CFM:
                            this.timerInfoCfm.Stop();
                            string infoToLabel = this.HandleAutoConfigInfoCfm(mail);
                            this.UpdateAutoHSInfoLabel(infoToLabel);
                            Debug.WriteLine("Auto Config - SERIAL_FWU_INFO_CFM: " + infoToLabel);
                            break;

                        default:
                            Debug.WriteLine("Auto Config - Unknown primitive: 0x" + primitive.ToString("X4"));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the first listed device if there is one, then subscribes to USB events either way,
        /// so a handset plugged in later is picked up by UsbEventHandlerCallback.
        /// </summary>
        private void InitializeHid(ushort vid, ushort pid)
        {
            this.hid = new Hid(vid, pid);
            this.hid.Name = "Auto Config Hid";
            List<WFF_GenericHID_Communication_Library.WFF_GenericHID_Communication_Library.deviceInformationStructure> deviceStructList = this.hid.listHidDevices();
            if (deviceStructList.Any())
            {
                this.ResetUsbConnection();

                this.hid.DeviceInformation = deviceStructList.First();
                this.devicePathName = this.hid.DeviceInformation.devicePathName;
                this.hid.OpenReadAndWriteHandles();
                this.UpdateAutoStatusLabel("Handset connected (SerialNo: " + this.hid.DeviceInformation.serialNumber.ToUpper() + ")");
            }
            else
            {
                // With no device, devicePathName stays empty, so the next USB event is treated as
                // an arrival.
                EnableSaveLoadButton(false);
                this.UpdateAutoStatusLabel("No handsets found");
            }

            this.hid.usbEvent += this.UsbEventHandlerCallback;
            this.hid.registerForDeviceNotifications(this.hid.Handle);
        }

        /// <summary>
        /// Clears USBConnected and requests cancellation, then sets the flag again, opens the
        /// handles and starts the worker.
        /// </summary>
        private void ResetUsbConnection()
        {
            this.USBConnected = false;
            this.StopBackgroundWorker();

            this.USBConnected = true;
            this.hid.OpenReadAndWriteHandles();
            this.StartBackgroundWorker();
        }

        /// <summary>
        /// Arrival or removal is decided from whether a device path is stored, not from the event
        /// itself. Any event while disconnected counts as an arrival, and while connected only an
        /// event with the same path counts as a removal.
        /// </summary>
        private void UsbEventHandlerCallback(object o, Hid.UsbEventArgs e)
        {
            var info = e.Info;
            if (!this.IsHandsetConnected())
            {
                USBConnected = true;
                this.hid.DeviceInformation = info;
                this.devicePathName = this.hid.DeviceInformation.devicePathName;
                this.hid.OpenReadAndWriteHandles();
                this.StartBackgroundWorker();
                // Asks for handset info again so modelAndVersionString and the button states match
                // the device that just arrived.
                SendInfoReq();
                this.UpdateAutoStatusLabel("Handset connected (SerialNo: " + info.serialNumber.ToUpper() + ")");

                // Resumes an operation that was pending when the handset came back. It works like
                // HandleStartCfm but sends no start request.
                switch (this.callbackFromStartState)
                {
                    case CallbackState.READ_STATE:
                        this.SendReadReq();
                        this.Invoke(new Action(() => configureHsProgress.Show()));
                        break;

                    case CallbackState.READ_ALL_STATE:
                        this.SendReadAllReq();
                        this.Invoke(new Action(() => configureHsProgress.Show()));
                        break;

                    case CallbackState.WRITE_STATE:
                        this.SendWriteReq();
                        this.callbackFromStartState = CallbackState.NO_ACTION_STATE;
                        this.Invoke(new Action(() => configureHsWriteProgress.Show()));
                        this.Invoke(new Action(() => uploadToHs1.Hide()));
                        break;

                    case CallbackState.NO_ACTION_STATE:
                        this.Invoke(new Action(() => ConfigureHsFinal1.Hide()));
                        this.Invoke(new Action(() => configureHsWriteFinal1.Hide()));
                        this.Invoke(new Action(() => uploadToHs1.Show()));
                        break;
                }
            }
            else
            {
                // Events for other device paths while a handset is open are ignored.
                if (this.devicePathName == info.devicePathName)
                {
                    EnableSaveLoadButton(false);
                    this.UpdateAutoStatusLabel("Handset disconnected");
                    this.USBConnected = false;
                    this.StopBackgroundWorker();
                    this.hid.CancelRead();
                    this.hid.CancelWrite();
                    this.hid.Cancelhid();
                    this.hid.CloseReadHandle();
                    this.hid.CloseWriteHandle();
                    this.hid.CloseHidHandle();
                    this.devicePathName = string.Empty;
                    AutoHSInfoLabel.Visible = false;
                    this.StopBackgroundWorker();
                }
            }
        }

        /// <summary>
        /// System.Timers.Timer has AutoReset true by default, so each timer fires every interval
        /// until Stop. Enabled false means nothing fires until a request calls Start. Callbacks run
        /// on thread-pool threads.
        /// </summary>
        private void InitializeTimers()
        {
            this.timerStartCfm = new System.Timers.Timer(3000);
            this.timerStartCfm.Elapsed += this.timerStartCfmTimeoutCallback;
            this.timerStartCfm.Enabled = false;

            this.timerRestartCfm = new System.Timers.Timer(3000);
            this.timerRestartCfm.Elapsed += this.timerRestartCfmTimeoutCallback;
            this.timerRestartCfm.Enabled = false;

            this.timerReadCfm = new System.Timers.Timer(3000);
            this.timerReadCfm.Elapsed += this.timerReadCfmTimeoutCallback;
            this.timerReadCfm.Enabled = false;

            this.timerWriteCfm = new System.Timers.Timer(3000);
            this.timerWriteCfm.Elapsed += this.timerWriteCfmTimeoutCallback;
            this.timerWriteCfm.Enabled = false;

            this.timerInfoCfm = new System.Timers.Timer(500);
            this.timerInfoCfm.Elapsed += this.timerInfoCfmTimeoutCallback;
            this.timerInfoCfm.Enabled = false;
        }

        #region Timer Callbacks
        private void timerStartCfmTimeoutCallback(Object sender, EventArgs e)
        {
            Debug.WriteLine("Auto Config - Timeout, no start confirm received");
            this.SendStartReq();
        }

        private void timerRestartCfmTimeoutCallback(Object sender, EventArgs e)
        {
            Debug.WriteLine("Auto Config - Timeout, no restart confirm received");
            this.SendRestartReq();
        }

        /// <summary>
        /// Outside the two read states the callback only logs.
        /// </summary>
        private void timerReadCfmTimeoutCallback(Object sender, EventArgs e)
        {
            Debug.WriteLine("Auto Config - Timeout, no read confirm received");
            switch (this.callbackFromStartState)
            {
                case CallbackState.READ_STATE:
                    this.SendReadReq();
                    break;

                case CallbackState.READ_ALL_STATE:
                    this.SendReadAllReq();
                    break;
            }
        }

        /// <summary>
        /// bytesToSendOffset has already moved past a chunk that SendMail accepted, so it steps back
        /// over that chunk and the resend sends the same chunk again.
        /// </summary>
        private void timerWriteCfmTimeoutCallback(Object sender, EventArgs e)
        {
            Debug.WriteLine("Auto Config - Timeout, no write confirm received");
            this.bytesToSendOffset -= this.bytesSentUnconfirmed;
            this.SendWriteReq();
        }

        private void timerInfoCfmTimeoutCallback(Object sender, EventArgs e)
        {
            Debug.WriteLine("Auto Config - Timeout, no info confirm received");
            this.SendInfoReq();
        }
        #endregion

        #region Sending requests and processing confirms
        /// <summary>
        /// The timer starts before the send, so a request that SendMail rejects is retried just
        /// like one that got no answer. The result is SendMail's return value.
        /// </summary>
        private bool SendStartReq()
        {
            bool retVal = false;
            Debug.WriteLine("Auto Config - SendStartReq");
            this.timerStartCfm.Start();

            AutoConfigStartReqType startReq = new AutoConfigStartReqType();
            startReq.Primitive = RosPrimitiveType.NVS_START_REQ;

            retVal = this.hid.SendMail(startReq, TaskIdentifier.CONFIG_NVS_TASK, typeof(AutoConfigStartReqType), PROG_ID);
            Debug.WriteLine("Auto Config - SendStartReq, retVal: " + retVal);
            return retVal;
        }

        /// <summary>
        /// Reuses the start-request struct, whose layout is only a primitive, with the restart
        /// primitive.
        /// </summary>
        private bool SendRestartReq()
        {
            bool retVal = false;
            Debug.WriteLine("Auto Config - SendRestartReq");
            this.timerRestartCfm.Start();

            AutoConfigStartReqType startReq = new AutoConfigStartReqType();
            startReq.Primitive = RosPrimitiveType.NVS_RESTART_REQ;

            retVal = this.hid.SendMail(startReq, TaskIdentifier.CONFIG_NVS_TASK, typeof(AutoConfigStartReqType), PROG_ID);
            Debug.WriteLine("Auto Config - SendRestartReq, retVal: " + retVal);
            return retVal;
        }

        private bool SendReadReq()
        {
            Debug.WriteLine("Auto Config - SendReadReq(). Index : " + this.numberOfReceivedBytes );
            
            bool retVal = false;
            this.timerReadCfm.Start();

            AutoConfigReadReqType readReq = new AutoConfigReadReqType();
            readReq.Primitive = RosPrimitiveType.NVS_READ_REQ;
            readReq.mode = ConfigNvsModeType.CONFIGNVS_MODE_CFG;
            // Example: after a start confirm numberOfReceivedBytes is 26, giving offset 0; after a
            // 128-byte confirm it is 154, giving offset 128.
            readReq.thisOffset = numberOfReceivedBytes - LENGTH_OF_MODELVERSION;

            this.hid.SendMail(readReq, TaskIdentifier.CONFIG_NVS_TASK, typeof(AutoConfigReadReqType), PROG_ID);
            return retVal;
        }

        /// <summary>
        /// Same as SendReadReq except that it requests CONFIGNVS_MODE_ALL, used by the full dump.
        /// </summary>
        private bool SendReadAllReq()
        {
            Debug.WriteLine("Auto Config - SendReadAllReq(). Index : " + this.numberOfReceivedBytes );
            
            bool retVal = false;
            this.timerReadCfm.Start();

            AutoConfigReadReqType readReq = new AutoConfigReadReqType();
            readReq.Primitive = RosPrimitiveType.NVS_READ_REQ;
            readReq.mode = ConfigNvsModeType.CONFIGNVS_MODE_ALL;
            readReq.thisOffset = numberOfReceivedBytes - LENGTH_OF_MODELVERSION;

            this.hid.SendMail(readReq, TaskIdentifier.CONFIG_NVS_TASK, typeof(AutoConfigReadReqType), PROG_ID);
            return retVal;
        }

        private bool SendWriteReq()
        {
            Debug.WriteLine("Auto Config - SendWriteReq(). Index : " + this.bytesToSendOffset);
            bool retVal = false;
            this.timerWriteCfm.Start();
            Debug.WriteLine("Auto Config - timerWriteCfm.Start()");

            AutoConfigWriteReqType writeReq = new AutoConfigWriteReqType();
            writeReq.Primitive = RosPrimitiveType.NVS_WRITE_REQ;
            writeReq.mode = ConfigNvsModeType.CONFIGNVS_MODE_ALL;
            // Takes 128 bytes or whatever remains. Example: with a 300-byte buffer, offsets 28 and
            // 156 send 128 bytes each, then offset 284 sends the last 16.
            writeReq.thisLength = ((this.uploadToHs1.FileBuffer.Length - this.bytesToSendOffset) < CONFIGNVS_MAX_DATA_SIZE) ? (ushort)(this.uploadToHs1.FileBuffer.Length - this.bytesToSendOffset) : (ushort)CONFIGNVS_MAX_DATA_SIZE;
            Array.Copy(this.uploadToHs1.FileBuffer, this.bytesToSendOffset, writeReq.data, 0, writeReq.thisLength);
            // Converts the file index to a device offset: index 28 maps to 0 and 156 maps to 128.
            writeReq.thisOffset = this.bytesToSendOffset - (LENGTH_OF_MODELVERSION + 2);

            // The offset advances only on an accepted send. A rejected chunk keeps its index and
            // is resent by the timeout.
            if (retVal = this.hid.SendMail(writeReq, TaskIdentifier.CONFIG_NVS_TASK, typeof(AutoConfigWriteReqType), PROG_ID))
            {
                this.bytesToSendOffset += writeReq.thisLength;
            }
            this.bytesSentUnconfirmed = retVal ? writeReq.thisLength : (ushort)0;
            Debug.WriteLine("retVal" + retVal);
            return retVal;
        }

        /// <summary>
        /// Sent to the firmware-update task rather than the config task. The 500 ms timer repeats
        /// it until SERIAL_FWU_INFO_CFM stops the timer.
        /// </summary>
        private void SendInfoReq()
        {
            Debug.WriteLine("SendInfoReq()");
            this.timerInfoCfm.Start();
            InfoReqType infoReq = new InfoReqType();
            infoReq.Primitive = RosPrimitiveType.SERIAL_FWU_INFO_REQ;
            this.hid.SendMail(infoReq, TaskIdentifier.SERIAL_FWU_TASK, typeof(InfoReqType), PROG_ID);
        }
        #endregion

        #region Generic functions
        /// <summary>
        /// Opens the file in append mode for every chunk, so chunks land in the order their
        /// confirms arrive.
        /// </summary>
        private void StoreAutoConfigData(byte[] data, int count)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Open(this.autoConfigurationFile, FileMode.Append)))
            {
                writer.Write(data, 0, count);
            }
        }

        /// <summary>
        /// FileMode.Create truncates the file. BinaryWriter.Write(string) writes a length prefix (a
        /// single byte for strings under 128 bytes) followed by the UTF-8 bytes, which is why
        /// uploads read the header from index 1.
        /// </summary>
        private void StoreAutoConfigString(string stringData)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Open(this.autoConfigurationFile, FileMode.Create)))
            {
                writer.Write(stringData);
            }
        }

        /// <summary>
        /// Reads the fixed header struct, then walks the variable fields after it in order:
        /// product, manufacturer, link date, version and branch. byteIndex advances by each field's
        /// declared size.
        /// </summary>
        public string HandleAutoConfigInfoCfm(byte[] message)
        {
            SerialFwuInfoCfmType infoCfm = (SerialFwuInfoCfmType)this.alvovikEap.RawDeserialize(message, 0, typeof(SerialFwuInfoCfmType));
            this.localHSinfo = new HandsetInfo();
            this.localHSinfo.iPackageSize = infoCfm.iPackageSize;
            int byteIndex = Marshal.SizeOf(infoCfm);
            // The string leaves out the last byte of the field, but byteIndex still moves by the
            // full declared length.
            this.localHSinfo.sProduct = Encoding.ASCII.GetString(message, byteIndex, infoCfm.iProductLength - 1);
            byteIndex += infoCfm.iProductLength;
            this.localHSinfo.sManufacturer = Encoding.ASCII.GetString(message, byteIndex, infoCfm.iManufacturerLength - 1);
            uint rawdata = 0;
            byteIndex += infoCfm.iManufacturerLength;
            // Each byte becomes two lowercase hex digits and a dot, so bytes 0x0a and 0x1f give
            // "0a.1f.".
            for (int i = 0; i < infoCfm.iLinkDateSize; i++)
            {
                rawdata = message[i + byteIndex];
                this.localHSinfo.LinkDate += Convert.ToString(rawdata, 16).PadLeft(2, '0') + ".";
            }
            rawdata = 0;
            byteIndex += infoCfm.iLinkDateSize;
            // Version and branch bytes are combined little-endian: bytes 0x80, 0x55 give 0x5580,
            // shown as "0x5580".
            for (int i = 0; i < infoCfm.iVersionSize; i++)
            {
                rawdata |= (uint)message[i + byteIndex] << (8 * i);
            }
            this.localHSinfo.Version = "0x" + rawdata.ToString("X4");
            rawdata = 0;
            byteIndex += infoCfm.iVersionSize;
            for (int i = 0; i < infoCfm.iBranchSize; i++)
            {
                rawdata |= (uint)message[i + byteIndex] << (8 * i);
            }
            this.localHSinfo.Branch = "0x" + rawdata.ToString("X4");

            string infoString = LocalHid.Name + "\t\tSW info confirm received by PC";
            Debug.WriteLine(infoString);
            infoString = "Device\t\t:  " + this.localHSinfo.sProduct + Environment.NewLine +
            "SW version\t\t:  " + this.localHSinfo.Version + Environment.NewLine +
            "SW branch\t\t:  " + this.localHSinfo.Branch;
            // Example: product P, version 0x5580 and branch 0x0004 give "P_PP_V0x5580_B0x0004".
            this.modelAndVersionString = this.localHSinfo.sProduct + "_PP_V" + this.localHSinfo.Version + "_B" + this.localHSinfo.Branch;

            // Convert.ToInt32 with base 16 accepts the "0x" prefix, so the strings built above
            // parse back to their numbers.
            int version = Convert.ToInt32(this.localHSinfo.Version, 16);
            int branch = Convert.ToInt32(this.localHSinfo.Branch, 16);

            // Examples: version 0x5580 with branch 4 is too old; 0x5580 with branch 5, or 0x5581
            // with any branch, enables the buttons.
            if (version <= 0x5580)
            {
                if (branch < 5)
                {
                    HandleSWVersion(true);
                }
                else
                {
                    HandleSWVersion(false);
                }
            }
            else
            {
                HandleSWVersion(false);
            }

            return infoString;
        }

        /// <summary>
        /// Changes the buttons only once the form has a window handle, because Invoke needs one.
        /// Before that the buttons keep their designer state, which is disabled.
        /// </summary>
        private void HandleSWVersion(bool tooOld)
        {
                if (this.SaveFileButton.IsHandleCreated)
                {
                    if (tooOld)
                    {
                        MessageBox.Show("Handset version does not support auto configuration.");
                        this.Invoke(new Action(() => this.SaveFileButton.Enabled = false));
                        this.Invoke(new Action(() => this.SaveAllFileButton.Enabled = false));
                        this.Invoke(new Action(() => this.autoConfigButton.Enabled = false));
                    }
                    else
                    {
                        this.Invoke(new Action(() => this.SaveFileButton.Enabled = true));
                        this.Invoke(new Action(() => this.SaveAllFileButton.Enabled = true));
                        this.Invoke(new Action(() => this.autoConfigButton.Enabled = true));
                    }
                }
        }

        /// <summary>
        /// The counters are reset before the status check, so every read or write starts from
        /// offset 0. A non-success status sends nothing further.
        /// </summary>
        private bool HandleStartCfm(AutoConfigStartCfmType mail)
        {
            Debug.WriteLine("Auto Config - HandleStartCfm()");
            bool retVal = false;
            this.numberOfReceivedBytes = LENGTH_OF_MODELVERSION;
            this.bytesToSendOffset = LENGTH_OF_MODELVERSION + 2;
            if (mail.Status == RsStatusType.RSS_SUCCESS)
            {
                Debug.WriteLine("Auto Config - HandleStartCfm() Ros.RsStatusType = RSS_SUCCESS");
                switch (this.callbackFromStartState)
                {
                    case CallbackState.READ_STATE:
                        this.SendReadReq();
                        this.Invoke(new Action(() => configureHsProgress.Show()));
                        break;

                    case CallbackState.READ_ALL_STATE:
                        this.SendReadAllReq();
                        this.Invoke(new Action(() => configureHsProgress.Show()));
                        break;

                    case CallbackState.WRITE_STATE:

                        this.SendWriteReq();
                        this.callbackFromStartState = CallbackState.NO_ACTION_STATE;
                        this.Invoke(new Action(() => configureHsWriteProgress.Show()));
                        this.Invoke(new Action(() => uploadToHs1.Hide()));
                        break;

                    case CallbackState.NO_ACTION_STATE:
                        this.Invoke(new Action(() => ConfigureHsFinal1.Hide()));
                        this.Invoke(new Action(() => configureHsWriteFinal1.Hide()));
                        this.Invoke(new Action(() => uploadToHs1.Show()));
                        break;
                }
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Called from the worker thread; InvokeRequired sends the call back through the UI thread
        /// with the same percent.
        /// </summary>
        private void UpdateProgressBar(int percent)
        {
            //The code within the if statement will make the panel invoke itself
            if (configureHsProgress.ColorProgressbar1.InvokeRequired) Invoke(new SetIntDelegate(this.UpdateProgressBar), percent);
            else configureHsProgress.ColorProgressbar1.Value = percent;
        }

        private void UpdateWriteProgressBar(int percent)
        {
            //The code within the if statement will make the panel invoke itself
            if (configureHsWriteProgress.ColorProgressbar1.InvokeRequired) Invoke(new SetIntDelegate(this.UpdateWriteProgressBar), percent);
            else configureHsWriteProgress.ColorProgressbar1.Value = percent;
        }

        /// <summary>
        /// Stores each chunk and asks for the next one while the chunk fits within totalLength. A
        /// chunk that reaches past totalLength ends the read and sends a restart request.
        /// </summary>
        private bool HandleReadCfm(AutoConfigReadCfmType mail)
        {
            bool retVal = false;
            // Added before the range check, so the next offset is always one past the bytes just
            // received.
            this.numberOfReceivedBytes += mail.thisLength;
            Debug.WriteLine("Auto Config - HandleReadCfm(), numberOfReceivedBytes: " + this.numberOfReceivedBytes);

            if (mail.totalLength >= mail.thisOffset + mail.thisLength)
            {
                if (mail.thisOffset != 0)
                {
                    // Example: offset 128 of 300 shows 128 * 100 / 300 = 42 percent. The chunk at
                    // offset 0 leaves the bar unchanged.
                    this.UpdateProgressBar((int)(mail.thisOffset * 100 / mail.totalLength));
                }
                this.StoreAutoConfigData(mail.data, mail.thisLength);

                switch (this.callbackFromStartState)
                {
                    case CallbackState.READ_STATE:
                        this.SendReadReq();
                        break;

                    case CallbackState.READ_ALL_STATE:
                        this.SendReadAllReq();
                        break;
                }
            }
            else
            {
                Debug.WriteLine("mail.totalLength == mail.thisOffset");
                // Clearing the state stops the read-timeout callback from resending and stops a
                // reconnect from restarting the read.
                this.callbackFromStartState = CallbackState.NO_ACTION_STATE;
                this.Invoke(new Action(() => configureHsProgress.Hide()));
                this.Invoke(new Action(() => ConfigureHsFinal1.Show()));
                this.Invoke(new Action(() => ConfigureHsFinal1.SetToCompleted()));

                this.SendRestartReq();
            }

            return retVal;
        }

        /// <summary>
        /// Sends the next chunk while totalLength is greater than bytesToSendOffset, the file index
        /// already advanced past the confirmed chunk. Otherwise it shows the completion panel and
        /// sends a restart request.
        /// </summary>
        private void HandleWriteCfm(AutoConfigWriteCfmType mail)
        {
            Debug.WriteLine("mail.totalLength " + mail.totalLength + " bytesToSendOffset " + this.bytesToSendOffset);
            if (mail.totalLength > this.bytesToSendOffset)
            {
                if (this.bytesToSendOffset != 0)
                {
                    // Example: after two 128-byte chunks bytesToSendOffset is 284; with a
                    // totalLength of 400 the bar shows 284 * 100 / 400 = 71 percent.
                    this.UpdateWriteProgressBar((int)(this.bytesToSendOffset * 100 / mail.totalLength));
                }
                SendWriteReq();
            }
            else
            {
                this.Invoke(new Action(() => configureHsWriteProgress.Hide()));
                this.Invoke(new Action(() => configureHsWriteFinal1.Show()));
                this.Invoke(new Action(() => configureHsWriteFinal1.SetToCompleted()));
                this.Invoke(new Action(() => uploadToHs1.Hide()));

                SendRestartReq();
            }
        }
        #endregion

        /// <summary>
        /// Sets READ_STATE first, so the start confirm that follows sends configuration-mode reads.
        /// </summary>
        private void SaveFileButton_Click(object sender, EventArgs e)
        {
            this.callbackFromStartState = CallbackState.READ_STATE;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.InitialDirectory = "C:\\";
            saveFileDialog1.Title = "Save Conf. File";
            saveFileDialog1.FileName = "autoConfigurationFile";
            saveFileDialog1.CheckPathExists = true;
            saveFileDialog1.DefaultExt = "bin";
            saveFileDialog1.Filter = "Bin files (*.bin)|*.bin";
            saveFileDialog1.FilterIndex = 2;
            saveFileDialog1.RestoreDirectory = true;
            saveFileDialog1.OverwritePrompt = true;

            // modelAndVersionString is set only by an info confirm, so null means the handset has
            // not answered.
            if (this.modelAndVersionString == null)
            {
                MessageBox.Show("No communication to handset, please reboot the handset.");
            }
            else if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                this.autoConfigurationFile = saveFileDialog1.FileName;
                // Writes the model-and-version header first; the read chunks are then appended
                // after it.
                this.StoreAutoConfigString(this.modelAndVersionString);
                this.SendStartReq();
            }
        }

        /// <summary>
        /// Uses BeginInvoke when called off the UI thread, for example from InitializeHid or a USB
        /// event.
        /// </summary>
        private void EnableSaveLoadButton(bool enabled)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => this.SaveFileButton.Enabled = enabled));
                this.BeginInvoke(new Action(() => this.SaveAllFileButton.Enabled = enabled));
                this.BeginInvoke(new Action(() => this.autoConfigButton.Enabled = enabled));
            }
            else
            {
                this.SaveFileButton.Enabled = enabled;
                this.SaveAllFileButton.Enabled = enabled;
                this.autoConfigButton.Enabled = enabled;
            }
        }

        private void UpdateAutoStatusLabel(string text)
        {
            Debug.WriteLine("Auto Config - " + text);
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => this.AutoStatusLabel.Text = text));
            }
            else
            {
                this.AutoStatusLabel.Text = text;
            }
        }

        /// <summary>
        /// Visible is always set through BeginInvoke, which needs the window handle to exist.
        /// </summary>
        private void UpdateAutoHSInfoLabel(string text)
        {
            Debug.WriteLine("Auto Config - " + text);
            this.BeginInvoke(new Action(() => this.AutoHSInfoLabel.Visible = true));
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => this.AutoHSInfoLabel.Text = text));
            }
            else
            {
                this.AutoHSInfoLabel.Text = text;
            }
        }

        /// <summary>
        /// True from the moment a device path is stored, on startup or on arrival, until a removal
        /// clears it.
        /// </summary>
        private bool IsHandsetConnected()
        {
            return this.devicePathName != string.Empty;
        }

        private void AutoConfig_FormClosing(object sender, FormClosingEventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Public so it can be subscribed to an application-exit event; it asks the receive loop to
        /// stop.
        /// </summary>
        public void OnApplicationExit(object sender, EventArgs e)
        {
            this.StopBackgroundWorker();
        }

        /// <summary>
        /// Exposes the Hid object; HandleAutoConfigInfoCfm reads its Name for a debug line.
        /// </summary>
        public Hid LocalHid
        {
            get
            {
                return this.hid;
            }
            private set
            {
                this.hid = value;
            }
        }
        /// <summary>
        /// Checks that the selected file was saved for this handset, then starts the write
        /// sequence. The comparison assumes the layout that StoreAutoConfigString writes: one
        /// length byte followed by the string.
        /// </summary>
        private void autoConfigButton_Click(object sender, EventArgs e)
        {
            this.callbackFromStartState = CallbackState.WRITE_STATE;
            byte[] buffer;
            buffer = new byte[LENGTH_OF_MODELVERSION + 1];
            if (this.uploadToHs1.FileBuffer == null)
            {
                MessageBox.Show("Select file");
                return;
            }
            // Copies the 27 bytes after the length prefix, so a match needs modelAndVersionString
            // to be exactly 27 characters. The data sent later starts at index 28.
            Array.Copy(this.uploadToHs1.FileBuffer, 1, buffer, 0, LENGTH_OF_MODELVERSION + 1);
            string trimmedMV = Encoding.UTF8.GetString(buffer);
            if (String.Equals(trimmedMV, this.modelAndVersionString))
            {
                this.SendStartReq();
            }
            else
            {
                MessageBox.Show("Configuration file mismatch");
            }
        }

        /// <summary>
        /// Dumps the whole store in CONFIGNVS_MODE_ALL. Unlike Save Config, the file gets no
        /// model-and-version header.
        /// </summary>
        private void saveAllFileButton_Click(object sender, EventArgs e)
        {
            this.callbackFromStartState = CallbackState.READ_ALL_STATE;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.InitialDirectory = "C:\\";
            saveFileDialog1.Title = "Save Conf. File";
            saveFileDialog1.FileName = this.modelAndVersionString;
            saveFileDialog1.CheckPathExists = true;
            saveFileDialog1.DefaultExt = "bin";
            saveFileDialog1.Filter = "Bin files (*.bin)|*.bin";
            saveFileDialog1.FilterIndex = 2;
            saveFileDialog1.RestoreDirectory = true;

            if (this.modelAndVersionString == null)
            {
                MessageBox.Show("No communication to handset, please reboot the handset.");
            }
            else if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                this.autoConfigurationFile = saveFileDialog1.FileName;
                // The chunks are appended, so an overwritten file is emptied first.
                File.WriteAllBytes(this.autoConfigurationFile, new byte[0]);
                this.SendStartReq();
            }
        }

        /// <summary>
        /// Sends the first info request once the form is loading, so the info confirm can enable
        /// the buttons.
        /// </summary>
        private void ConfigureHs_Load(object sender, EventArgs e)
        {
            Debug.WriteLine("ConfigureHs_Load()");
            this.SendInfoReq();
        }

        #region Windows Form Designer generated code
        private GroupBox autoConfigSaveGroupBox;
        private GroupBox autoConfigUploadgroupBox;
        private Button SaveFileButton;
        private Label AutoStatusLabel;
        private Label AutoHSInfoLabel;
        private ConfigureHsFinal ConfigureHsFinal1;
        private Button autoConfigButton;
        private ConfigureHsWriteFinal configureHsWriteFinal1;
        private ConfigureHsProgress configureHsProgress;
        private ConfigureHsWriteProgress configureHsWriteProgress;
        private Button SaveAllFileButton;
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All three action buttons start disabled until HandleSWVersion or EnableSaveLoadButton
        /// turns them on. Each progress panel overlaps its completion panel, and the handlers
        /// switch between them with Show and Hide.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureHs));
            this.autoConfigSaveGroupBox = new System.Windows.Forms.GroupBox();
            this.SaveAllFileButton = new System.Windows.Forms.Button();
            this.configureHsProgress = new ConfigureHsProgress();
            this.ConfigureHsFinal1 = new ConfigureHsFinal();
            this.SaveFileButton = new System.Windows.Forms.Button();
            this.autoConfigUploadgroupBox = new System.Windows.Forms.GroupBox();
            this.configureHsWriteProgress = new ConfigureHsWriteProgress();
            this.configureHsWriteFinal1 = new ConfigureHsWriteFinal();
            this.autoConfigButton = new System.Windows.Forms.Button();
            this.AutoStatusLabel = new System.Windows.Forms.Label();
            this.AutoHSInfoLabel = new System.Windows.Forms.Label();
            this.autoConfigSaveGroupBox.SuspendLayout();
            this.autoConfigUploadgroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // autoConfigSaveGroupBox
            // 
            this.autoConfigSaveGroupBox.Controls.Add(this.SaveAllFileButton);
            this.autoConfigSaveGroupBox.Controls.Add(this.configureHsProgress);
            this.autoConfigSaveGroupBox.Controls.Add(this.ConfigureHsFinal1);
            this.autoConfigSaveGroupBox.Controls.Add(this.SaveFileButton);
            this.autoConfigSaveGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.autoConfigSaveGroupBox.ForeColor = System.Drawing.Color.RoyalBlue;
            this.autoConfigSaveGroupBox.Location = new System.Drawing.Point(15, 160);
            this.autoConfigSaveGroupBox.Name = "autoConfigSaveGroupBox";
            this.autoConfigSaveGroupBox.Size = new System.Drawing.Size(431, 120);
            this.autoConfigSaveGroupBox.TabIndex = 0;
            this.autoConfigSaveGroupBox.TabStop = false;
            this.autoConfigSaveGroupBox.Text = "Save File to PC";
            // 
            // SaveAllFileButton
            // 
            this.SaveAllFileButton.Enabled = false;
            this.SaveAllFileButton.ForeColor = System.Drawing.SystemColors.InfoText;
            this.SaveAllFileButton.Location = new System.Drawing.Point(179, 91);
            this.SaveAllFileButton.Name = "SaveAllFileButton";
            this.SaveAllFileButton.Size = new System.Drawing.Size(120, 23);
            this.SaveAllFileButton.TabIndex = 4;
            this.SaveAllFileButton.Text = "EEPROM Dump";
            this.SaveAllFileButton.UseVisualStyleBackColor = true;
            this.SaveAllFileButton.Click += new System.EventHandler(this.saveAllFileButton_Click);
            // 
            // configureHsProgress
            // 
            this.configureHsProgress.Location = new System.Drawing.Point(8, 30);
            this.configureHsProgress.Margin = new System.Windows.Forms.Padding(4);
            this.configureHsProgress.Name = "configureHsProgress";
            this.configureHsProgress.Size = new System.Drawing.Size(290, 60);
            this.configureHsProgress.TabIndex = 3;
            this.configureHsProgress.Visible = false;
            // 
            // ConfigureHsFinal1
            // 
            this.ConfigureHsFinal1.Location = new System.Drawing.Point(8, 30);
            this.ConfigureHsFinal1.Margin = new System.Windows.Forms.Padding(4);
            this.ConfigureHsFinal1.Name = "ConfigureHsFinal1";
            this.ConfigureHsFinal1.Size = new System.Drawing.Size(276, 82);
            this.ConfigureHsFinal1.TabIndex = 2;
            this.ConfigureHsFinal1.Visible = false;
            // 
            // SaveFileButton
            // 
            this.SaveFileButton.Enabled = false;
            this.SaveFileButton.ForeColor = System.Drawing.SystemColors.InfoText;
            this.SaveFileButton.Location = new System.Drawing.Point(305, 91);
            this.SaveFileButton.Name = "SaveFileButton";
            this.SaveFileButton.Size = new System.Drawing.Size(120, 23);
            this.SaveFileButton.TabIndex = 0;
            this.SaveFileButton.Text = "Save Config";
            this.SaveFileButton.UseVisualStyleBackColor = true;
            this.SaveFileButton.Click += new System.EventHandler(this.SaveFileButton_Click);
            // 
            // autoConfigUploadgroupBox
            // 
            this.autoConfigUploadgroupBox.Controls.Add(this.configureHsWriteProgress);
            this.autoConfigUploadgroupBox.Controls.Add(this.configureHsWriteFinal1);
            this.autoConfigUploadgroupBox.Controls.Add(this.autoConfigButton);
            this.autoConfigUploadgroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.autoConfigUploadgroupBox.ForeColor = System.Drawing.Color.RoyalBlue;
            this.autoConfigUploadgroupBox.Location = new System.Drawing.Point(12, 329);
            this.autoConfigUploadgroupBox.Name = "autoConfigUploadgroupBox";
            this.autoConfigUploadgroupBox.Size = new System.Drawing.Size(431, 120);
            this.autoConfigUploadgroupBox.TabIndex = 1;
            this.autoConfigUploadgroupBox.TabStop = false;
            this.autoConfigUploadgroupBox.Text = "Upload File to Handset";
            // 
            // configureHsWriteProgress
            // 
            this.configureHsWriteProgress.Location = new System.Drawing.Point(11, 30);
            this.configureHsWriteProgress.Margin = new System.Windows.Forms.Padding(4);
            this.configureHsWriteProgress.Name = "configureHsWriteProgress";
            this.configureHsWriteProgress.Size = new System.Drawing.Size(290, 60);
            this.configureHsWriteProgress.TabIndex = 2;
            this.configureHsWriteProgress.Visible = false;
            // 
            // configureHsWriteFinal1
            // 
            this.configureHsWriteFinal1.Location = new System.Drawing.Point(8, 30);
            this.configureHsWriteFinal1.Margin = new System.Windows.Forms.Padding(4);
            this.configureHsWriteFinal1.Name = "configureHsWriteFinal1";
            this.configureHsWriteFinal1.Size = new System.Drawing.Size(276, 82);
            this.configureHsWriteFinal1.TabIndex = 1;
            this.configureHsWriteFinal1.Visible = false;
            // 
            // autoConfigButton
            // 
            this.autoConfigButton.Enabled = false;
            this.autoConfigButton.ForeColor = System.Drawing.SystemColors.WindowText;
            this.autoConfigButton.Location = new System.Drawing.Point(305, 91);
            this.autoConfigButton.Name = "autoConfigButton";
            this.autoConfigButton.Size = new System.Drawing.Size(120, 23);
            this.autoConfigButton.TabIndex = 0;
            this.autoConfigButton.Text = "Upload";
            this.autoConfigButton.UseVisualStyleBackColor = true;
            this.autoConfigButton.Click += new System.EventHandler(this.autoConfigButton_Click);
            // 
            // AutoStatusLabel
            // 
            this.AutoStatusLabel.AutoSize = true;
            this.AutoStatusLabel.Location = new System.Drawing.Point(208, 19);
            this.AutoStatusLabel.Name = "AutoStatusLabel";
            this.AutoStatusLabel.Size = new System.Drawing.Size(0, 13);
            this.AutoStatusLabel.TabIndex = 7;
            // 
            // AutoHSInfoLabel
            // 
            this.AutoHSInfoLabel.AutoSize = true;
            this.AutoHSInfoLabel.Location = new System.Drawing.Point(12, 19);
            this.AutoHSInfoLabel.Name = "AutoHSInfoLabel";
            this.AutoHSInfoLabel.Size = new System.Drawing.Size(0, 13);
            this.AutoHSInfoLabel.TabIndex = 8;
            // 
            // ConfigureHs
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(455, 551);
            this.Controls.Add(this.AutoHSInfoLabel);
            this.Controls.Add(this.AutoStatusLabel);
            this.Controls.Add(this.autoConfigUploadgroupBox);
            this.Controls.Add(this.autoConfigSaveGroupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(471, 589);
            this.MinimumSize = new System.Drawing.Size(471, 589);
            this.Name = "ConfigureHs";
            this.Text = " Auto Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AutoConfig_FormClosing);
            this.Load += new System.EventHandler(this.ConfigureHs_Load);
            this.autoConfigSaveGroupBox.ResumeLayout(false);
            this.autoConfigUploadgroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
