/*
 * Drives one firmware-update slot on a single COM port. It raises the handset's power-reset line
 * over serial RTS, waits for a lone 0x02 byte from the handset, and then hands the file to the FL7
 * library, which reports progress through events. BootMode configures the library and opens the
 * port, Start pulls RTS low and arms a 3-second no-response timer, and the received byte closes
 * the port and calls FL7Program. Library events are routed by State through Waiting, Transfering,
 * Erasing and Applying to Completed or Failed, with errors and timeouts falling back to Waiting.
 * Serial events and timer ticks arrive off the UI thread, so control updates go through
 * InvokeRequired/Invoke helpers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using FL7Library;

namespace UartFwuLib
{
    public partial class FL7Slot : UserControl
    {
        /// <summary>
        /// Used only to drive RTS and to catch the handset's boot byte. It runs at 9600 baud, which
        /// is separate from the Baudrate handed to the library.
        /// </summary>
        private SerialPort comPort;
        /// <summary>
        /// Backing field of State; its value decides which Handle*Event method receives each
        /// library event.
        /// </summary>
        private HandsetStateType state;
        private FL7Class fl7;
        /// <summary>
        /// Firmware path given to FL7Program. It stays null until FileName is set, and BootMode
        /// refuses to go on while it is null.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Compared with column 0 of each modelNameArray row in SetToBootMode.
        /// </summary>
        private string handsetModel;
        private string comPortName;
        /// <summary>
        /// Armed by Start and stopped once the library thread begins; it stops itself on its first
        /// tick, so it fires at most once per arming.
        /// </summary>
        private System.Timers.Timer noResponseTimer;    /* Timer if no device is connected or inserted in charger */
        /// <summary>
        /// Armed when erasing begins and restarted on every erase progress event, so it measures
        /// the gap between events.
        /// </summary>
        private System.Timers.Timer eraseTimer;         /* Timer that checks if the erase process is taking too long */
        private DateTime startTime;
        /// <summary>
        /// Rows of device configuration: [0] model name, [1] baud rate as decimal text, [2] a
        /// TargetType member name. May be null, in which case the defaults below are used.
        /// </summary>
        private List<string[]> modelNameArray;

        private FL7Class.TargetFreqType targetFreq = FL7Class.TargetFreqType.FREQ_10_368MHZ;
        private FL7Class.ResetModeType resetMode = FL7Class.ResetModeType.POWER_OFF_RESET_MODE;
        /// <summary>
        /// targetType and baudRate are overwritten by a matching configuration row and keep the
        /// last matched value across later calls.
        /// </summary>
        private FL7Class.TargetType targetType = FL7Class.TargetType.SC14441_EXT_QSPI_FLASH_BMC;
        private UInt32 baudRate = 115200;
        
        /// <summary>
        /// The port name must be three characters followed by digits. For example, "COM12" gives
        /// the library port number 12; anything else makes Convert.ToUInt32 throw FormatException.
        /// </summary>
        public FL7Slot(string ComPortName, List<string[]> DeviceCfg)
        {
            InitializeComponent();
            slotInfoTextBox.TabStop = false;
            slotStatusProgress.TabStop = false;
            slotProgressInfoTextBox.TabStop = false;
            deviceNametextBox.TabStop = false;
            
            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the tick
            // handlers rely on the Invoke-aware helpers.
            noResponseTimer = new System.Timers.Timer();
            noResponseTimer.Elapsed += NoResponseTimer_Tick;
            noResponseTimer.Interval = 3000;

            eraseTimer = new System.Timers.Timer();
            eraseTimer.Elapsed += EraseTimer_Tick;
            eraseTimer.Interval = 3000;
            
            comPortName = ComPortName;
            // The port is only configured here; SetToBootMode opens it.
            comPort = new SerialPort();
            comPort.PortName = comPortName;
            comPort.BaudRate = 9600;
            comPort.DataReceived += DataReceivedHandler;

            UpdateText(slotInfoTextBox, comPortName);
            UpdateText(slotProgressInfoTextBox, "Waiting for firmware");
            UpdateProgressStatus(FL7Slot.HandsetStateType.HANDSET_WAITING);
            // No outside handler can be attached yet, so the State setter's event raise does
            // nothing here.
            State = HandsetStateType.HANDSET_WAITING;

            modelNameArray = DeviceCfg;
            // Same prefix-stripping parse as SetToBootMode, which sets the port number again on
            // every boot-mode request.
            fl7 = new FL7Class(Convert.ToUInt32(comPortName.Remove(0, 3)));

            fl7.EventCB += Fl7_EventCB;
            fl7.ErrorEvent += Fl7_ErrorCB;

            // Start stays disabled until BootMode has opened the port.
            slotStartButton.Enabled = false;
            EnableButton(bootModeButton, true);
            EnableButton(slotStartButton, false);
        }

        /// <summary>
        /// Detaches the library and timer handlers from this control and releases the serial port.
        /// </summary>
        ~FL7Slot()
        {
            fl7.EventCB -= Fl7_EventCB;
            fl7.ErrorEvent -= Fl7_ErrorCB;
            noResponseTimer.Elapsed -= NoResponseTimer_Tick;
            eraseTimer.Elapsed -= EraseTimer_Tick;
            CloseComPort();
        }

        /// <summary>
        /// Fires when 3 s pass after Start without the library thread beginning, for example when
        /// no 0x02 byte arrived.
        /// </summary>
        private void NoResponseTimer_Tick(Object sender, EventArgs e)
        {
            noResponseTimer.Stop();
            UpdateText(slotProgressInfoTextBox, "Remove handset from charger");
            SetToWaitingState();           /* Best guess in this situation */
        }

        /// <summary>
        /// Fires when 3 s pass between erase progress events. Dropping to Waiting closes the port
        /// and re-enables BootMode for a retry.
        /// </summary>
        private void EraseTimer_Tick(Object sender, EventArgs e)
        {
            eraseTimer.Stop();
            SetToWaitingState();           /* Best guess in this situation */
            UpdateText(slotProgressInfoTextBox, "No response. Please refer to the help menu");
        }
        
        private void Fl7_ErrorCB(FL7Class.ErrorCodeType Err)
        {
            
        }

        /// <summary>
        /// Events that the current state's handler does not list are ignored. HANDSET_MAX has no
        /// case, so every event is dropped in that state.
        /// </summary>
        private void Fl7_EventCB(FL7Class.ProgressEventMessageType Message)
        {
            switch (State)
            {
                case HandsetStateType.HANDSET_TRANSFERING:
                    HandleTransferingEvent(Message);
                    break;
                case HandsetStateType.HANDSET_ERASING:
                    HandleErasingEvent(Message);
                    break;
                case HandsetStateType.HANDSET_APPLYING:
                    HandleApplyingEvent(Message);
                    break;
                case HandsetStateType.HANDSET_WAITING:
                    HandleWaitingEvent(Message);
                    break;
                case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                    HandleCompletedEvent(Message);
                    break;
                case HandsetStateType.HANDSET_UPDATE_FAILED:
                    HandleFailedEvent(Message);
                    break;
            }
        }

        /// <summary>
        /// THREAD_BEGIN means FL7Program has started, so the no-response watchdog is cancelled
        /// before the state moves on.
        /// </summary>
        private void HandleWaitingEvent(FL7Class.ProgressEventMessageType Message)
        {
            switch (Message.ProgressInd.Event)
            {
                case FL7Class.ProgressEventType.THREAD_BEGIN_EVENT:
                    noResponseTimer.Stop();
                    State = HandsetStateType.HANDSET_TRANSFERING;
                    break;
                case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
                    noResponseTimer.Stop();
                    UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode.ToString());
                    SetToWaitingState();
                    break;
            }
        }

        /// <summary>
        /// Covers the download of the flash loader to the target. Its end moves the slot into
        /// erasing, and errors or an early thread end fall back to Waiting.
        /// </summary>
        private void HandleTransferingEvent(FL7Class.ProgressEventMessageType Message)
        {
            switch (Message.ProgressInd.Event)
            {
                case FL7Class.ProgressEventType.BEGIN_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT:
                    UpdateProgressStatus(FL7Slot.HandsetStateType.HANDSET_TRANSFERING);
                    UpdateText(slotProgressInfoTextBox, "Initializing...");
                    break;
                case FL7Class.ProgressEventType.DOWNLOAD_FLASHLOADER_PROGRSS_EVENT:
                    UpdateProgressBar((int)Message.ProgressInd.Percent);
                    UpdateText(slotProgressInfoTextBox, GetProgressText(Message));
                    break;
                case FL7Class.ProgressEventType.END_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT:
                    State = HandsetStateType.HANDSET_ERASING;
                    break;
                case FL7Class.ProgressEventType.TARGET_NOT_BOOT_MODE_PROGRESS_EVENT:
                    UpdateText(slotProgressInfoTextBox, "Remove handset from charger");
                    SetToWaitingState();
                    break;
                case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
                    UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode.ToString());
                    SetToWaitingState();
                    break;                
                case FL7Class.ProgressEventType.THREAD_END_EVENT:
                    SetToWaitingState();
                    break;                
            }
        }

        /// <summary>
        /// Each sector or chip progress event stops and restarts eraseTimer, which resets the 3 s
        /// countdown. Events at 0, 2 and 4 s never trip it; a 3 s silence does.
        /// </summary>
        private void HandleErasingEvent(FL7Class.ProgressEventMessageType Message)
        {
            switch (Message.ProgressInd.Event)
            {
                case FL7Class.ProgressEventType.ERASE_SECTOR_PROGRESS_EVENT:
                    eraseTimer.Stop();
                    UpdateProgressBar((int)Message.ProgressInd.Percent);
                    UpdateText(slotProgressInfoTextBox, GetProgressText(Message));
                    eraseTimer.Start();
                    break;

                case FL7Class.ProgressEventType.ERASE_CHIP_PROGRESS_EVENT:
                    eraseTimer.Stop();
                    UpdateProgressBar((int)Message.ProgressInd.Percent);
                    UpdateText(slotProgressInfoTextBox, GetProgressText(Message));
                    eraseTimer.Start();
                    break;
                // The watchdog starts only here, so erasing that never sends a BEGIN event runs
                // without a timeout.
                case FL7Class.ProgressEventType.BEGIN_ERASE_PROGRESS_EVENT:
                    UpdateProgressStatus(FL7Slot.HandsetStateType.HANDSET_ERASING);
                    UpdateText(slotProgressInfoTextBox, "Remaining: ");
                    startTime = DateTime.Now;
                    eraseTimer.Start();
                    break;
                // The timer is stopped before the state changes, so a late tick cannot pull a slot
                // that is already applying back to Waiting.
                case FL7Class.ProgressEventType.END_ERASE_PROGRESS_EVENT:
                    eraseTimer.Stop();
                    State = HandsetStateType.HANDSET_APPLYING;
                    break;
                case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
                    eraseTimer.Stop();
                    UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode.ToString());
                    SetToWaitingState();
                    break;
                case FL7Class.ProgressEventType.THREAD_END_EVENT:
                    eraseTimer.Stop();
                    SetToWaitingState();
                    break;
            }
        }

        /// <summary>
        /// Covers writing the image. The CRC result decides between Completed and Failed.
        /// </summary>
        private void HandleApplyingEvent(FL7Class.ProgressEventMessageType Message)
        {
            switch (Message.ProgressInd.Event)
            {
                case FL7Class.ProgressEventType.PROGRAMMING_PROGRSS_EVENT: 
                    UpdateProgressBar((int)Message.ProgressInd.Percent);
                    UpdateText(slotProgressInfoTextBox, GetProgressText(Message));
                    break;
                case FL7Class.ProgressEventType.BEGIN_PROGRAMMING_PROGRSS_EVENT:
                    UpdateProgressStatus(FL7Slot.HandsetStateType.HANDSET_APPLYING);
                    UpdateText(slotProgressInfoTextBox, "Remaining: ");
                    startTime = DateTime.Now;
                    break;
                // Switches the progress panel back to its transfer view while the state stays
                // Applying until a CRC event arrives.
                case FL7Class.ProgressEventType.END_PROGRAMMING_PROGRSS_EVENT:
                    UpdateProgressStatus(FL7Slot.HandsetStateType.HANDSET_TRANSFERING);
                    break;
                case FL7Class.ProgressEventType.CRC32_OK_PROGRESS_EVENT:
                    // State is set before the UI changes, so the library's later THREAD_END is
                    // routed to HandleCompletedEvent.
                    State = HandsetStateType.HANDSET_UPDATE_COMPLETED;
                    UpdateProgressStatus(FL7Slot.HandsetStateType.HANDSET_UPDATE_COMPLETED);
                    UpdateText(slotProgressInfoTextBox, "");
                    break;
                case FL7Class.ProgressEventType.CRC32_ERROR_PROGRESS_EVENT:
                    State = HandsetStateType.HANDSET_UPDATE_FAILED;
                    UpdateProgressStatus(FL7Slot.HandsetStateType.HANDSET_UPDATE_FAILED);
                    UpdateText(slotProgressInfoTextBox, "");
                    break;
                case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
                    UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode.ToString());
                    SetToWaitingState();
                    break;
            }
        }

        /// <summary>
        /// The port was already closed when programming started. BootMode is re-enabled only when
        /// the library thread ends, so a new cycle cannot begin while the library still runs.
        /// </summary>
        private void HandleCompletedEvent(FL7Class.ProgressEventMessageType Message)
        {
            switch (Message.ProgressInd.Event)
            {
                case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
                    UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode.ToString());
                    break;
                case FL7Class.ProgressEventType.END_CALC_CRC32_PROGRESS_EVENT:
                    UpdateText(slotProgressInfoTextBox, "");
                    break;
                case FL7Class.ProgressEventType.THREAD_END_EVENT:
                    EnableButton(bootModeButton, true);
                    UpdateText(slotProgressInfoTextBox, "Update completed");
                    break;
            }
        }

        private void HandleFailedEvent(FL7Class.ProgressEventMessageType Message)
        {
            switch (Message.ProgressInd.Event)
            {
                case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
                    UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode.ToString());
                    break;
                // As in the completed state, the end of the library thread re-enables BootMode.
                case FL7Class.ProgressEventType.THREAD_END_EVENT:
                    EnableButton(bootModeButton, true);
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the port is null or already closed. RTS is dropped before closing so
        /// the reset line is left low. Called by the waiting path, the boot-byte handler and the
        /// finalizer.
        /// </summary>
        public void CloseComPort()
        {
            if (comPort != null)
            {
                if (comPort.IsOpen)
                {
                    comPort.RtsEnable = false;
                    comPort.Close();
                }
            }
        }

        /// <summary>
        /// Runs on the SerialPort's event thread and reads every byte available at that moment.
        /// </summary>
        private void DataReceivedHandler(Object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;

            byte[] buff = new byte[sp.BytesToRead];

            sp.Read(buff, 0, buff.Length);

            // Programming starts only when a read returns exactly one byte equal to 0x02. The same
            // byte arriving together with other bytes is ignored.
            if (buff.Length == 1 && buff[0] == 0x02)
            {
                // The port is closed first because the library was given the same COM port number
                // and drives it itself.
                CloseComPort();
                fl7.FL7Program(fileName);
            }
        }
        
        /// <summary>
        /// For example, a Percent of 45 gives "Completed: 45 %".
        /// </summary>
        private string GetProgressText(FL7Class.ProgressEventMessageType Message)
        {
            decimal percent;
            string text;
            
            percent = Message.ProgressInd.Percent;            

            text = "Completed: " + percent + " %";

            return text;
        }

        /// <summary>
        /// Checks the progress bar's thread but marshals through this control's Invoke. The
        /// re-entered call then takes the else branch on the UI thread.
        /// </summary>
        private void UpdateProgressBar(int percent)
        {
            if (slotStatusProgress.ColorProgressbar1.InvokeRequired == true)
            {
                var d = new SetIntDelegate(UpdateProgressBar);
                Invoke(d, new object[] { percent });
            }
            else
            {
                slotStatusProgress.ColorProgressbar1.Value = percent;
            }
        }

        /// <summary>
        /// Re-enters itself through ctrl.Invoke, and on the owning thread the second call takes the
        /// direct branch.
        /// </summary>
        private void UpdateText(Control ctrl, string text)
        {
            if (ctrl.InvokeRequired == true)
            {
                var d = new SetStringDelegate(UpdateText);
                ctrl.Invoke(d, new object[] { ctrl, text });
            }
            else
            {
                ctrl.Text = text;
            }
        }

        /// <summary>
        /// Maps a state onto the two status panels. Waiting hides both panels, and Erasing is the
        /// only case that calls Show on the progress panel.
        /// </summary>
        private void UpdateProgressStatus(HandsetStateType progressStatus)
        {
            switch (progressStatus)
            {
                case HandsetStateType.HANDSET_WAITING:
                    if (InvokeRequired)
                    {
                        Invoke(new Action(() => { slotStatusProgress.Hide(); }));
                        Invoke(new Action(() => { slotStatusFinal.Hide(); }));
                    }
                    else
                    {
                        slotStatusProgress.Hide();
                        slotStatusFinal.Hide();
                    }
                    break;

                case HandsetStateType.HANDSET_ERASING:
                    if (InvokeRequired)
                    {
                        Invoke(new Action(() => { slotStatusProgress.SetProgressToErasing(); }));
                        Invoke(new Action(() => { slotStatusProgress.Show(); }));
                    }
                    else
                    {
                        slotStatusProgress.SetProgressToErasing();
                        slotStatusProgress.Show();
                    }
                    break;
                // Transfering and Applying only change the progress panel's mode, not its
                // visibility, and marshal through the panel's own Invoke.
                case HandsetStateType.HANDSET_TRANSFERING:
                    if (slotStatusProgress.InvokeRequired)
                    {
                        slotStatusProgress.Invoke(new Action(() => { slotStatusProgress.SetProgressToTransfering(); }));
                    }
                    else
                    {
                        slotStatusProgress.SetProgressToTransfering();
                    }
                    break;
                case HandsetStateType.HANDSET_APPLYING:
                    if (slotStatusProgress.InvokeRequired)
                    {
                        slotStatusProgress.Invoke(new Action(() => { slotStatusProgress.SetProgressToApplying(); }));
                    }
                    else
                    {
                        slotStatusProgress.SetProgressToApplying();
                    }
                    break;

                // Completed and Failed hide the progress panel and hand the result to
                // SlotStatusFinal.
                case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                    if (InvokeRequired)
                    {
                        Invoke(new Action(() => { slotStatusProgress.Hide(); }));
                        Invoke(new Action(() => { slotStatusFinal.SetToCompleted(); }));
                    }
                    else
                    {
                        slotStatusProgress.Hide();
                        slotStatusFinal.SetToCompleted();
                    }
                    break;

                case HandsetStateType.HANDSET_UPDATE_FAILED:
                    if (InvokeRequired)
                    {
                        Invoke(new Action(() => { slotStatusProgress.Hide(); }));
                        Invoke(new Action(() => { slotStatusFinal.SetToFailed(); }));
                    }
                    else
                    {
                        slotStatusProgress.Hide();
                        slotStatusFinal.SetToFailed();
                    }
                    break;
            }
        }

        /// <summary>
        /// The getter reads Text directly without marshalling, so it belongs on the UI thread; the
        /// setter marshals through UpdateText.
        /// </summary>
        public string SlotNumberLabel
        {
            get
            {
                return slotNumberLabel.Text;
            }
            set
            {
                UpdateText(slotNumberLabel, value);
            }
        }

        /// <summary>
        /// Write-only. It copies handsetModel into the name box, so Model must be set first for the
        /// box to show the chosen model. The box is written without Invoke, so call this from the
        /// UI thread.
        /// </summary>
        public string FileName
        {
            set
            {
                fileName = value;
                EnableButton(bootModeButton, true);
                UpdateText(slotProgressInfoTextBox, "Remove handset from charger");
                deviceNametextBox.Text = handsetModel;
            }
        }

        /// <summary>
        /// Also written directly without Invoke. A later FileName assignment overwrites it with
        /// handsetModel.
        /// </summary>
        public string DeviceName
        {
            set
            {
                deviceNametextBox.Text = value;
            }
        }

        public delegate void deviceSelectedEventsHandler(Object sender, int index);
        public delegate void updateCompletedEventsHandler(Object sender);

        public event deviceSelectedEventsHandler deviceSelectedEvent;
        void OnDeviceSelectedEvent()
        {
        }

        /* Raised whenever the handset state changes */
        public event updateCompletedEventsHandler updateCompletedEvent;
        /// <summary>
        /// Runs subscribers on whatever thread assigned State: the UI, a timer, the serial handler
        /// or a library callback. It also fires when the value did not change.
        /// </summary>
        void OnUpdateCompletedEvent()
        {
            if (updateCompletedEvent != null)
            {
                updateCompletedEvent(this);
            }
        }

        /// <summary>
        /// Uses this control's Invoke rather than ctrl's; both belong to the same UI thread.
        /// </summary>
        private void EnableButton(Control ctrl, bool enabled)
        {
            if (ctrl.InvokeRequired == true)
            {
                var d = new SetBoolDelegate(EnableButton);
                Invoke(d, new object[] { ctrl, enabled });
            }
            else
            {
                ctrl.Enabled = enabled;
            }
        }

        /// <summary>
        /// Signatures match UpdateText, EnableButton and UpdateProgressBar so those methods can
        /// pass themselves to Invoke.
        /// </summary>
        private delegate void SetStringDelegate(Control ctrl, string text);
        private delegate void SetBoolDelegate(Control ctrl, bool enable);
        private delegate void SetIntDelegate(int percent);

        /// <summary>
        /// From here the handset is expected to answer with 0x02, which DataReceivedHandler turns
        /// into a FL7Program call.
        /// </summary>
        private void slotStartButton_Click(object sender, EventArgs e)
        {
            comPort.RtsEnable = false;      /* Hold RESET signal */
            EnableButton(slotStartButton, false);
            noResponseTimer.Start();
        }

        /// <summary>
        /// Requires a file. SetToBootMode may return with the port still closed, having caught the
        /// open failure and left its warning text.
        /// </summary>
        private void bootModeButton_Click(object sender, EventArgs e)
        {
            if (fileName != null)
            {
                SetToBootMode();
                // A port that could not be opened keeps its warning, and Start stays disabled.
                if (!comPort.IsOpen)
                {
                    return;
                }
                // The buttons swap so that Start is usable only while the port is open, and
                // BootMode cannot reopen the port it already holds.
                EnableButton(bootModeButton, false);
                EnableButton(slotStartButton, true);
                UpdateProgressStatus(HandsetStateType.HANDSET_WAITING);
                State = HandsetStateType.HANDSET_WAITING;
                UpdateText(slotProgressInfoTextBox, "Place in charger and press start");
            }
            else
            {
                UpdateText(slotProgressInfoTextBox, "No file selected");
            }
            
        }

        /// <summary>
        /// Every assignment raises updateCompletedEvent, including the transitions made inside
        /// library callbacks.
        /// </summary>
        public HandsetStateType State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                OnUpdateCompletedEvent();
            }
        }

        /// <summary>
        /// Reapplies all library settings on each call, so a changed Model takes effect on the next
        /// boot-mode request.
        /// </summary>
        public void SetToBootMode()
        {
            fl7.ComPort =  Convert.ToUInt32(comPortName.Remove(0, 3)); 
            fl7.ResetMode = resetMode;
            fl7.TargetFreq = targetFreq;
            fl7.OnlyProgramInUseRegions = FL7Class.EraseMethodType.SECTOR_ERASE_METHOD;

            if (modelNameArray != null)
            {
                // There is no break, so when several rows share the model name the last one wins.
                // With no match, the values from earlier calls or the field defaults stay.
                for (int i = 0; i < modelNameArray.Count; i++)
                {
                    if (modelNameArray[i][0] == handsetModel)
                    {
                        // Case-insensitive parse; a name that is not a TargetType member throws
                        // ArgumentException, and a non-numeric baud column makes Convert throw
                        // FormatException.
                        targetType = (FL7Class.TargetType)Enum.Parse(typeof(FL7Class.TargetType), modelNameArray[i][2], true);

                        baudRate = Convert.ToUInt32(modelNameArray[i][1]);
                    }
                }
            }

            fl7.Baudrate = baudRate;
            fl7.Target = targetType;

            // RTS goes high only after a successful Open, so a failed open leaves the line
            // untouched.
            if (comPort != null)
            {
                try
                {
                    comPort.Open();
                    comPort.RtsEnable = true;       /* Set Power Reset signal to high */
                }
                // A port in use or one already gone (its dongle just unplugged) is not opened.
                catch (Exception e) when (e is System.UnauthorizedAccessException || e is System.IO.IOException)
                {
                    UpdateText(slotProgressInfoTextBox, "Please remove dongle and try again");
                }
            }
        }

        /// <summary>
        /// Closes the port before updating the UI, then publishes Waiting and re-enables BootMode
        /// so the user can retry from the start.
        /// </summary>
        private void SetToWaitingState()
        {
            CloseComPort();
            UpdateProgressStatus(FL7Slot.HandsetStateType.HANDSET_WAITING);
            State = HandsetStateType.HANDSET_WAITING;
            EnableButton(bootModeButton, true);
        }

        public string Model
        {
            get
            {
                return handsetModel;
            }
            set
            {
                handsetModel = value;
            }
        }

        /// <summary>
        /// Values run from 0 to 6 in declaration order, which is not the order of the update flow.
        /// HANDSET_MAX is not a real state, and Fl7_EventCB has no handler for it.
        /// </summary>
        public enum HandsetStateType : ushort
        {
            HANDSET_WAITING = 0,
            HANDSET_ERASING,
            HANDSET_TRANSFERING,
            HANDSET_APPLYING,
            HANDSET_UPDATE_COMPLETED,
            HANDSET_UPDATE_FAILED,
            HANDSET_MAX
        }
    }
}
