/*
 * Drives one programming slot bound to one COM port. Once a file and model are set, Boot Mode
 * configures the FL7 library from the model's config row and opens the serial port with RTS
 * raised. Start lowers RTS and arms a 3-second no-response timer, and a single byte 2 received on
 * the port closes it and hands the file to FL7Program. Library progress events are routed by the
 * state field to per-state handlers, which move the slot through transferring, erasing and
 * applying to completed or failed, or back to waiting on errors, timeouts and thread end. Serial
 * and timer callbacks run off the UI thread, so control updates go through Invoke-based helpers,
 * and every assignment to State raises updateCompletedEvent.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;
using System.Collections.Generic;
using FL7Library;
using System.Management;
using System.Timers;
using System.Threading;
namespace FlashLoader
{
	public partial class FL7Slot : UserControl
	{
        public class DeviceSelectedEventArgs : EventArgs 
        {
            public int Index;
            public DeviceSelectedEventArgs(int index)
            {
                Index = index;
            }
        }

        public delegate void deviceSelectedEventsHandler(object sender, DeviceSelectedEventArgs e);
        public delegate void updateCompletedEventsHandler(object sender, EventArgs e);

        #region Private members
        /// <summary>
        /// Slot progress states; the value held in state decides which Handle*Event method receives
        /// each library event.
        /// </summary>
        public enum HandsetStateType: ushort
        {
			HANDSET_WAITING,
			HANDSET_ERASING,
            HANDSET_TRANSFERING,
			HANDSET_APPLYING,
            HANDSET_UPDATE_COMPLETED,
			HANDSET_UPDATE_FAILED,
			HANDSET_MAX
        }

        /// <summary>
        /// Serial handle used only for the boot handshake: opened at 9600 baud in SetToBootMode,
        /// watched by DataReceivedHandler, and closed before the library programs over the same
        /// port number.
        /// </summary>
        private SerialPort comPort;

        /// <summary>
        /// Assigned only through the State property, so every change raises updateCompletedEvent;
        /// Fl7_EventCB reads the field directly to route library events.
        /// </summary>
        private HandsetStateType state;	// Current handset state

        private FL7Class fl7;
        private String fileName;
        private String handsetModel;
        private String comPortName;

        /// <summary>
        /// Config rows: column 0 is a model name matched against handsetModel, column 1 a baud rate
        /// as a decimal string, column 2 a TargetType member name. A null list keeps the
        /// constructor defaults.
        /// </summary>
        private List<string[]> modelNameArray;

        /// <summary>
        /// Armed by Start; if neither THREAD_BEGIN nor an error arrives within 3000 ms,
        /// NoResponseTimer_Tick returns the slot to waiting.
        /// </summary>
        private System.Timers.Timer noResponseTimer;

        /// <summary>
        /// Watchdog while erasing, armed at BEGIN_ERASE and re-armed after each sector progress
        /// event, so a silence over 3000 ms between them ends the attempt.
        /// </summary>
        private System.Timers.Timer eraseTimer;
        /// <summary>
        /// Set when erasing or programming begins.
        /// </summary>
        private DateTime startTime;


        private FL7Class.TargetFreqType targetFreq;             // Selected by user
        private FL7Class.ResetModeType resetMode;               // Selected by user
        private FL7Class.TargetType targetType;                 // Selected by user (loaded from cfg file)
        private uint baudRate;	// Selected by user (loaded from cfg file)

        #endregion
        #region Constructor
        /// <summary>
        /// The port name must be "COM" followed by digits; the digits become the library port
        /// number, e.g. "COM12" gives 12, and anything else after the first three characters makes
        /// Convert.ToUInt32 throw.
        /// </summary>
        public FL7Slot(String ComPortName, List<string[]> DeviceCfg)
		{            
			InitializeComponent();

            // Read-only status displays are taken out of the tab order.
            slotInfoTextBox.TabStop = false;
            slotStatusProgress.TabStop = false;
            slotProgressInfoTextBox.TabStop = false;
            deviceNametextBox.TabStop = false;

            noResponseTimer = new System.Timers.Timer();
            noResponseTimer.Elapsed += new ElapsedEventHandler(NoResponseTimer_Tick);
            noResponseTimer.Interval = 3000;   // Start op pressed with nothing connected = error

            eraseTimer = new System.Timers.Timer();
            eraseTimer.Elapsed += new ElapsedEventHandler(EraseTimer_Tick);       
            // Same 3000 ms as the no-response guard, here limiting the silence between erase
            // progress events.
            eraseTimer.Interval = 3000;

            comPortName = ComPortName;
            comPort = new SerialPort();
            comPort.PortName = comPortName;
            // 9600 baud serves only the one-byte handshake; the programming rate is baudRate,
            // which is handed to the library.
            comPort.BaudRate = 9600;

            // DataReceived is raised on a secondary thread, so its handler must not touch controls
            // directly.
            comPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);

            UpdateText(slotInfoTextBox, ComPortName);
            UpdateText(slotProgressInfoTextBox, "Waiting for firmware");
            UpdateProgressStatus(HandsetStateType.HANDSET_WAITING);
            // No handler can be attached yet, so this first State assignment notifies nobody.
            State = HandsetStateType.HANDSET_WAITING;



            // Library defaults; SetToBootMode replaces targetType and baudRate when a config row
            // matches the model.
            targetFreq = FL7Library.FL7Class.TargetFreqType.FREQ_10_368MHZ;
            resetMode = FL7Library.FL7Class.ResetModeType.POWER_OFF_RESET_MODE;
            targetType = FL7Library.FL7Class.TargetType.SC14441_EXT_QSPI_FLASH_BMC;
            baudRate = 115200;

            modelNameArray = DeviceCfg;

            // Library instance bound to the same port number; its events arrive through the two
            // callbacks registered next.
            fl7 = new FL7Class(Convert.ToUInt32(ComPortName.Remove(0, 3)));
            fl7.EventCB += new FL7Class.ProgressEventHandler(this.Fl7_EventCB);
            fl7.ErrorEvent += new FL7Class.ErrorEventHandler(this.Fl7_ErrorCB);

            slotStartButton.Enabled = false;
			// Only Boot Mode is offered at first; Start is enabled after a successful Boot Mode
			// press.
			EnableButton(bootModeButton,true);
            EnableButton(slotStartButton, false);
            
        }
        #endregion
        #region Button event handlers
        /// <summary>
        /// Leaves the port opened by SetToBootMode open for DataReceivedHandler and bounds the wait
        /// for the library's first event to 3000 ms.
        /// </summary>
        private void slotStartButton_Click(object sender, EventArgs e)
        {
            comPort.RtsEnable = false;                      // Deassert in case boot mode has not been pressed
            EnableButton(slotStartButton, false);
            noResponseTimer.Start();
        }

        /// <summary>
        /// Needs FileName set first; a successful press locks Boot Mode and enables Start, so the
        /// two buttons are used in that order.
        /// </summary>
        private void bootModeButton_Click(object sender, EventArgs e)
        {
			if (fileName == null)
			{
				UpdateText(slotProgressInfoTextBox, "No file selected");
			}
			else	// File selected
			{
                SetToBootMode();
                // A port that could not be opened keeps its warning, and Start stays disabled.
                if (!comPort.IsOpen)
                {
                    return;
                }

                EnableButton(bootModeButton, false);
                EnableButton(slotStartButton, true);

				UpdateProgressStatus(HandsetStateType.HANDSET_WAITING);
				State = HandsetStateType.HANDSET_WAITING;
                UpdateText(slotProgressInfoTextBox, "Place in charger and press start");
			}
        }
        #endregion
       
        #region Public events and handlers
        public event deviceSelectedEventsHandler deviceSelectedEvent;

        private void OnDeviceSelectedEvent()
        {
        }

        public event updateCompletedEventsHandler updateCompletedEvent;

        /// <summary>
        /// Raised with null EventArgs, so handlers must not read e.
        /// </summary>
        private void OnUpdateCompletedEvent()
        {
            if (updateCompletedEvent != null)
                updateCompletedEvent(this, null);
        }
        #endregion
        #region Public member functions

        /// <summary>
        /// Every set, even to the same value, notifies the host on the caller's thread, which can
        /// be a timer or serial thread.
        /// </summary>
        public HandsetStateType State
        {
            get { return state; }

            set
            {
                state = value;
                OnUpdateCompletedEvent();
            }
        }

        /// <summary>
        /// Copies port number, reset mode and frequency to the library, picks the erase method from
        /// Model, looks up target and baud rate, then opens the port and raises RTS. A failed open
        /// leaves comPort closed, which bootModeButton_Click checks.
        /// </summary>
        public void SetToBootMode()
        {
            fl7.ComPort = Convert.ToUInt32(comPortName.Remove(0, 3));                       // Remove the "COM" from "COMxx"
            fl7.ResetMode = this.resetMode;
            fl7.TargetFreq = this.targetFreq;
			string model = Model;
            // Only these two models get chip erase; every other model, a null Model included, gets
            // sector erase.
            if ((model == "G566") || (model == "8242DECT"))
            {
                fl7.OnlyProgramInUseRegions = FL7Class.EraseMethodType.CHIP_ERASE_METHOD;
            }
            else
            {


                fl7.OnlyProgramInUseRegions = FL7Class.EraseMethodType.SECTOR_ERASE_METHOD;
            }
            // Find the target type and baudrate corresponding to the handset model
            if (modelNameArray != null)
            {
                // The loop does not stop at a match, so with duplicate model names the last row
                // wins. An unknown target name makes Enum.Parse throw, a non-numeric rate makes
                // Convert.ToUInt32 throw, and with no match the previous values stay.
                for (int i = 0; i < modelNameArray.Count; i++)
                {
                    if (modelNameArray[i][0] == handsetModel)
                    {
                        // The target name is compared ignoring case.
                        targetType = (FL7Class.TargetType)Enum.Parse(typeof(FL7Class.TargetType), modelNameArray[i][2], true);
                        baudRate = Convert.ToUInt32(modelNameArray[i][1]);
                    }
                }

            }
            fl7.Baudrate = baudRate;
            fl7.Target = targetType;

            if (comPort != null)
            {
                try
                {
                    comPort.Open();
                    // RTS is raised only after a successful open; Start lowers it again.
                    comPort.RtsEnable = true;
                }
                // A port in use or one already gone (its dongle just unplugged) is not opened.
                catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
                {
                    UpdateText(slotProgressInfoTextBox, "Please remove dongle and try again");
                }
            }
        }

        /// <summary>
        /// Lowers RTS before closing and does nothing when the port is already closed, so timers,
        /// handlers and Dispose can all call it in any order.
        /// </summary>
        public void CloseComPort()
        {
            if ((comPort != null) && comPort.IsOpen)
            {
                comPort.RtsEnable = false;
                comPort.Close();
            }
        }
        #endregion
        #region Private member functions

        /// <summary>
        /// Reads every byte available at this moment. Only a read of exactly one byte equal to 2
        /// starts programming; that byte arriving together with others in one read is ignored.
        /// </summary>
        void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;
            byte[] buf = new byte[sp.BytesToRead];

            sp.Read(buf, 0, buf.Length);

            if ((buf.Length == 1) && (buf[0] == 2))
            {
                // The library was given the same port number, so this handle is released before
                // programming starts.
                CloseComPort();
                // State is still WAITING here, so the library's first event goes to
                // HandleWaitingEvent.
                fl7.FL7Program(this.fileName);
            }
        }

        /// <summary>
        /// Common exit for errors, timeouts and thread end: releases the port, hides both status
        /// panels, resets State and offers Boot Mode again.
        /// </summary>
        private void SetToWaitingState()
        {
            CloseComPort();
            UpdateProgressStatus(HandsetStateType.HANDSET_WAITING);
            State = HandsetStateType.HANDSET_WAITING;
            EnableButton(bootModeButton, true);
        }

        /// <summary>
        /// Percent outside 0..100 is shown as 0, e.g. 42 gives "Completed: 42 %" and 150 gives
        /// "Completed: 0 %".
        /// </summary>
        private string GetProgressText(FL7Class.ProgressEventMessageType Message)
        {
            decimal progress = Message.ProgressInd.Percent;
            if ((progress < 0m) || (progress > 100m))
            {
                progress = 0;
            }
            return "Completed: " + progress + " %";
        }

        /// <summary>
        /// Values outside 0..100 leave the bar unchanged. In range, a call from another thread
        /// re-invokes itself on the UI thread, where InvokeRequired is false and the value is set.
        /// </summary>
        private void UpdateProgressBar(int percent)
        {
            if ((percent >= 0) && (percent <= 100))
            {
                if (slotStatusProgress.ColorProgressbar1.InvokeRequired)
                {
                    this.Invoke(new SetIntDelegate(UpdateProgressBar), new object[] { percent });
                }
                else
                {
                    slotStatusProgress.ColorProgressbar1.Value = percent;
                }
            }
        }

        /// <summary>
        /// Invoke is synchronous, so the calling thread waits until the UI thread has set the text.
        /// </summary>
        private void UpdateText(Control ctrl, string text)
        {
            if (ctrl.InvokeRequired)
            {
                ctrl.Invoke(new SetStringDelegate(this.UpdateText), new Object[] { ctrl, text });
            }
            else
            {
                ctrl.Text = text;
            }
        }

		/// <summary>
		/// WAITING hides both panels, and ERASING switches the progress panel to its erasing view
		/// and shows it. TRANSFERING and APPLYING only switch that view, while COMPLETED and FAILED
		/// hide it and set the final panel. State itself is not changed here.
		/// </summary>
		private void UpdateProgressStatus(HandsetStateType progressStatus)
		{
			switch (progressStatus)
			{
				case HandsetStateType.HANDSET_WAITING:
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new System.Action(() => slotStatusProgress.Hide()));
                        this.Invoke(new System.Action(() => slotStatusFinal.Hide()));
                    }
                    else
                    {
                        slotStatusProgress.Hide();
                        slotStatusFinal.Hide();
                    }
				break;

				case HandsetStateType.HANDSET_ERASING:
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new System.Action(() => slotStatusProgress.SetProgressToErasing()));
                        this.Invoke(new System.Action(() => slotStatusProgress.Show()));
                    }
                    else
                    {
                        slotStatusProgress.SetProgressToErasing();
                        slotStatusProgress.Show();
                    }
				break;

				case HandsetStateType.HANDSET_TRANSFERING:
                    if (slotStatusProgress.InvokeRequired)
                    {
                        slotStatusProgress.Invoke(new System.Action(() => slotStatusProgress.SetProgressToTransfering()));
                    }
                    else
                    {
                        slotStatusProgress.SetProgressToTransfering();
                    }
				break;

				case HandsetStateType.HANDSET_APPLYING:
                    if (slotStatusProgress.InvokeRequired)
                    {
                        slotStatusProgress.Invoke(new System.Action(() => slotStatusProgress.SetProgressToApplying()));
                    }
                    else
                    {
                        slotStatusProgress.SetProgressToApplying();

                    }
				break;

				case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new System.Action(() => slotStatusProgress.Hide()));
                        this.Invoke(new System.Action(() => slotStatusFinal.SetToCompleted()));
                    }
                    else
                    {
                        slotStatusProgress.Hide();
                        slotStatusFinal.SetToCompleted();
                    }

                    
				break;

				case HandsetStateType.HANDSET_UPDATE_FAILED:
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new System.Action(() => slotStatusProgress.Hide()));
                        this.Invoke(new System.Action(() => slotStatusFinal.SetToFailed()));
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
		/// Like UpdateText, it re-invokes itself on the UI thread when needed, here through this
		/// control's Invoke.
		/// </summary>
		private void EnableButton(Control ctrl, bool enabled)
		{
			if (ctrl.InvokeRequired)
			{
				this.Invoke(new SetBoolDelegate(this.EnableButton), new Object[] { ctrl, enabled });
			}
			else
			{
				ctrl.Enabled = enabled;
			}
		}

		public string SlotNumberLabel
		{
			set
			{
				UpdateText(slotNumberLabel, value);
			}
			get
			{
				return slotNumberLabel.Text;
			}
		}
		/// <summary>
		/// Write-only. Boot Mode is re-enabled and the textbox shows handsetModel, so Model should
		/// be set before FileName. The textbox is written without marshaling, so callers use it
		/// from the UI thread.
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
		/// Writes the textbox without marshaling, so callers use it from the UI thread.
		/// </summary>
		public string DeviceName
		{
			set
			{
				deviceNametextBox.Text = value;
			}
		}


        /// <summary>
        /// SetToBootMode reads it both to choose the erase method and to match config rows.
        /// </summary>
        public string Model
        {
            get { return handsetModel; }

            set { handsetModel = value; }
        }


        /// <summary>
        /// Delegate shapes matching EnableButton, UpdateProgressBar and UpdateText for their Invoke
        /// calls.
        /// </summary>
        private delegate void SetBoolDelegate(Control ctrl, bool enable);
		private delegate void SetIntDelegate(int percent);
		private delegate void SetStringDelegate(Control ctrl, string text);
    #endregion
    #region Callbacks and other event handlers

        private void Fl7_ErrorCB(object sender, FL7Class.ErrorEventArgs e)
        {
        }

        /// <summary>
        /// Handlers change state, so one event type means different things over a run. For example,
        /// THREAD_END returns to waiting during transfer or erase, but ends the run after CRC32_OK.
        /// </summary>
        private void Fl7_EventCB(object sender, FL7Class.ProgressEventArgs e)
		{
			FL7Class.ProgressEventMessageType message = e.Message;
			switch (state)
            {
                case HandsetStateType.HANDSET_TRANSFERING:
                    HandleTransferingEvent(message);
                    break;
                case HandsetStateType.HANDSET_ERASING:
                    HandleErasingEvent(message);
                    break;
                case HandsetStateType.HANDSET_APPLYING:
                    HandleApplyingEvent(message);
                    break;
                case HandsetStateType.HANDSET_WAITING:
                    HandleWaitingEvent(message);
                    break;
                case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                    HandleCompletedEvent(message);
                    break;
                case HandsetStateType.HANDSET_UPDATE_FAILED:
                    HandleFailedEvent(message);
                    break;
            }
		}

        #region HandleEvents
		/// <summary>
		/// THREAD_BEGIN shows the library answered in time, so the no-response timer stops and both
		/// buttons stay locked for the run.
		/// </summary>
		private void HandleWaitingEvent(FL7Class.ProgressEventMessageType Message)
		{
			switch (Message.ProgressInd.Event)
			{
				case FL7Class.ProgressEventType.THREAD_BEGIN_EVENT:
                    noResponseTimer.Stop();
                    EnableButton(bootModeButton, false);
                    EnableButton(slotStartButton, false);
					State = HandsetStateType.HANDSET_TRANSFERING;
				break;
					
				case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
                    noResponseTimer.Stop();
					UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode);
					SetToWaitingState();
				break;
			}
		}

		/// <summary>
		/// Flash loader download phase. END_DOWNLOAD moves on to erasing, while thread end, a
		/// target not in boot mode or an error code return to waiting.
		/// </summary>
		private void HandleTransferingEvent(FL7Class.ProgressEventMessageType Message)
		{
			switch (Message.ProgressInd.Event)
			{
				
                case FL7Class.ProgressEventType.BEGIN_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT:
					UpdateProgressStatus(HandsetStateType.HANDSET_TRANSFERING);
					UpdateText(slotProgressInfoTextBox, "Initializing...");
				break;

				case FL7Class.ProgressEventType.DOWNLOAD_FLASHLOADER_PROGRSS_EVENT:
					UpdateProgressBar((int)Message.ProgressInd.Percent);
					UpdateText(slotProgressInfoTextBox, GetProgressText(Message));

				break;

				case FL7Class.ProgressEventType.END_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT:
                    EnableButton(bootModeButton, false);
                    EnableButton(slotStartButton, false);
					// From here the next event goes to HandleErasingEvent.
					State = HandsetStateType.HANDSET_ERASING;
				break;

				case FL7Class.ProgressEventType.THREAD_END_EVENT:
					SetToWaitingState();
				break;

				case FL7Class.ProgressEventType.TARGET_NOT_BOOT_MODE_PROGRESS_EVENT:
					UpdateText(slotProgressInfoTextBox, "Remove handset from charger");
					SetToWaitingState();
                break;
				
				case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
					UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode);
					SetToWaitingState();
				break;
			}
		}

        /// <summary>
        /// Runs on a thread-pool thread; stopping first keeps the auto-resetting timer from firing
        /// again.
        /// </summary>
        private void NoResponseTimer_Tick(object sender, EventArgs e)
        {
            noResponseTimer.Stop();
            UpdateText(slotProgressInfoTextBox, "Remove handset from charger");
            SetToWaitingState();
        }

        /// <summary>
        /// Fires when erasing goes 3000 ms without the timer being re-armed.
        /// </summary>
        private void EraseTimer_Tick(object sender, EventArgs e)
        {
            eraseTimer.Stop();
            SetToWaitingState();
            UpdateText(slotProgressInfoTextBox, "No response. Please refer to the help menu");
        }

		/// <summary>
		/// Sector progress restarts the watchdog each time, but chip-erase progress only stops it,
		/// so after the first chip-erase event no timeout applies until erasing ends.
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

				break;

				case FL7Class.ProgressEventType.BEGIN_ERASE_PROGRESS_EVENT:
					UpdateProgressStatus(HandsetStateType.HANDSET_ERASING);
                    UpdateText(slotProgressInfoTextBox, "Remaining: ");
                    startTime = DateTime.Now;
                    // The first progress event must now arrive within 3000 ms.
                    eraseTimer.Start();
				break;

				case FL7Class.ProgressEventType.THREAD_END_EVENT:
                    eraseTimer.Stop();
					SetToWaitingState();
				break;

				case FL7Class.ProgressEventType.END_ERASE_PROGRESS_EVENT:
                    eraseTimer.Stop();
					State = HandsetStateType.HANDSET_APPLYING;
					break;

                case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
                    eraseTimer.Stop();
					UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode);
					SetToWaitingState();
				break;
			}
		}

		/// <summary>
		/// Programming phase. BEGIN shows the applying view, and CRC32_OK or CRC32_ERROR decide the
		/// final state. The new State is set before the panel changes, so subscribers see it first.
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
					UpdateProgressStatus(HandsetStateType.HANDSET_APPLYING);
                    UpdateText(slotProgressInfoTextBox, "Remaining: ");
                    startTime = DateTime.Now;
                break;

				case FL7Class.ProgressEventType.END_PROGRAMMING_PROGRSS_EVENT:
					// Switches only the panel view; State stays APPLYING, so the CRC32 result is
					// still handled here.
					UpdateProgressStatus(HandsetStateType.HANDSET_TRANSFERING);
				break;

                case FL7Class.ProgressEventType.CRC32_OK_PROGRESS_EVENT:
                    State = HandsetStateType.HANDSET_UPDATE_COMPLETED;
                    UpdateProgressStatus(HandsetStateType.HANDSET_UPDATE_COMPLETED);
                    UpdateText(slotProgressInfoTextBox, "");
                break;

				case FL7Class.ProgressEventType.CRC32_ERROR_PROGRESS_EVENT:
					State = HandsetStateType.HANDSET_UPDATE_FAILED;
					UpdateProgressStatus(HandsetStateType.HANDSET_UPDATE_FAILED);
                    UpdateText(slotProgressInfoTextBox, "");
				break;

				case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
					UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode);
					SetToWaitingState();
				break;

			}
		}

		/// <summary>
		/// After success, THREAD_END re-enables Boot Mode for the next handset. The slot stays
		/// COMPLETED until Boot Mode resets it to WAITING.
		/// </summary>
		private void HandleCompletedEvent(FL7Class.ProgressEventMessageType Message)
		{
			switch (Message.ProgressInd.Event)
			{
                case FL7Class.ProgressEventType.THREAD_BEGIN_EVENT:
                break;

				case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
					UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode);
				break;

				case FL7Class.ProgressEventType.TEXT_STRING_PROGRESS_EVENT:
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

		/// <summary>
		/// Mirrors the completed handler, except END_CALC_CRC32 leaves the progress text as it is.
		/// </summary>
		private void HandleFailedEvent(FL7Class.ProgressEventMessageType Message)
		{
			switch (Message.ProgressInd.Event)
			{

                case FL7Class.ProgressEventType.THREAD_BEGIN_EVENT:
				break;


				case FL7Class.ProgressEventType.ERROR_CODE_PROGRESS_EVENT:
					UpdateText(slotProgressInfoTextBox, "Error: " + Message.ProgressErrorCodeInd.ErrorCode);
				break;

				case FL7Class.ProgressEventType.TEXT_STRING_PROGRESS_EVENT:
				break;

				case FL7Class.ProgressEventType.END_CALC_CRC32_PROGRESS_EVENT:
				break;

				case FL7Class.ProgressEventType.THREAD_END_EVENT:
                    // As after a completed update, boot mode is offered for a retry or the next
                    // handset.
                    EnableButton(bootModeButton, true);
				break;
			}
		}
        #endregion
        #endregion
    }
}
