/*
 * Shows one connected handset in a panel and drives its firmware update over HID. A background
 * worker, created after a 100 ms timer, reads HID reports in a loop, assembles and decodes frames,
 * and acts on each primitive code. It updates the shared fields (state, packageNr,
 * packagesPerPercentage) and posts ProgressInfo objects to ProgressChanged, which runs in the UI
 * context captured at start. The handset state moves through waiting, erasing, transferring,
 * applying and then completed or failed, and each SERIAL_FWU_INFO_CFM reply decides the next step.
 * The Start button and the automatic upgrade both run the downgrade-blocking check before they
 * choose an EEPROM reset and request an erase.
 */
using System;
using static Common.Ros;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BRIDATIA
{
    /// <summary>
    /// A user control for one handset slot. It owns a FwuCommunication built for the given Hid and
    /// passes itself to it, and Dispose releases that object together with the control.
    /// </summary>
    public class PanelDevice : System.Windows.Forms.UserControl
   {
        /// <summary>
        /// Erase confirmations are posted to the UI only when the erase progress value is a
        /// multiple of this, so values 0, 5 and 10 are shown and 3 is not. The worker also sleeps
        /// this many milliseconds after each erase confirmation.
        /// </summary>
        private const int PACKAGES_PER_ERASE_PROGRESS_BAR_TICK = 5;

        public delegate void updateCompletedEventsHandler(object sender, EventArgs e);
        /// <summary>
        /// SetState raises this with null EventArgs on every state change, before
        /// stateChangedEvent, so handlers must not read e.
        /// </summary>
        public event updateCompletedEventsHandler updateCompletedEvent;
        public delegate void stateChangedEventsHandler(object sender, StateChangedEventArgs e);
        /// <summary>
        /// Raised after updateCompletedEvent, with the new state in the arguments.
        /// </summary>
        public event stateChangedEventsHandler stateChangedEvent;

        /// <summary>
        /// Holds the HID link, the selected-file settings and the handset info that the worker loop
        /// and the UI handlers both read and write.
        /// </summary>
        private FwuCommunication fwuComm;
        /// <summary>
        /// A new instance is built on each start, and its handlers are removed again in
        /// WorkCompleted.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// Set on the UI thread at the first erase confirmation. Cleared on failure, or when
        /// applying ends on a handset type other than "8242 DECT".
        /// </summary>
        private bool updateInProgress = false;
        /// <summary>
        /// Holds UInt16.MaxValue until the HidPanelId setter assigns a slot.
        /// </summary>
        private UInt16 hidPanelId;

        /// <summary>
        /// Packets per one percent of progress, set on each start confirmation as the ceiling of
        /// file length / (package size * 100). Example: a 12345-byte file with 64-byte packages
        /// gives 12345 / 6400 = 1.93, which rounds up to 2.
        /// </summary>
        private int packagesPerPercentage;
        /// <summary>
        /// The packet number returned by the last packet confirmation. Start, stop and info
        /// confirmations reset it to 0.
        /// </summary>
        private int packageNr = 0;
        /// <summary>
        /// Read by both the worker and the UI thread. Writes go through the State property, so the
        /// events are raised on the UI thread.
        /// </summary>
        private HandsetStateType state;
        /// <summary>
        /// Set when an erase is requested from the Start button or by auto upgrade. Cleared when
        /// matching firmware is reported with no EEPROM reset pending, or after the completion text
        /// is shown.
        /// </summary>
        private bool updateRequired = false;

        /// <summary>
        /// A one-shot delay before the worker is created. Its own handler stops it, disposes it and
        /// sets it to null.
        /// </summary>
        private System.Timers.Timer timerWorkerStart;
        /// <summary>
        /// Captured on the thread that calls StartUiBackgroundWorker. It is made current only while
        /// RunWorkerAsync runs, so the worker's progress and completion callbacks are posted to
        /// that context.
        /// </summary>
        private System.Threading.SynchronizationContext uiContext;
        /// <summary>
        /// When true, an info confirmation whose version or branch differs from the selected file
        /// starts an erase without the Start button.
        /// </summary>
        private bool autoUpgrade = false;



        /// <summary>
        /// The final status panel stays hidden until an update ends. The id holds MaxValue until a
        /// slot is assigned.
        /// </summary>
        public PanelDevice(Hid hid)
        {
            InitializeComponent();
            hidPanelId = UInt16.MaxValue;
            fwuComm = new FwuCommunication(hid, this);
            panelStatusFinal1.Hide();

            DeviceInfoTextBox.TabStop = false;
            PanelStatusProgress.TabStop = false;
            TextBoxProgressInfo.TabStop = false;

        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RichTextBox deviceInfoTextBox;
        private BRIDATIA.PanelStatusProgress panelStatusProgress;
        private System.Windows.Forms.TextBox textBoxProgressInfo;
        private BRIDATIA.PanelStatusFinal panelStatusFinal1;
        public System.Windows.Forms.Label labelDeviceNumber;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button buttonForcedStart;
        private System.Windows.Forms.RichTextBox deviceInfoDataTextBox;

        /// <summary>
        /// Lays out the panel. deviceInfoTextBox keeps the fixed labels, and deviceInfoDataTextBox
        /// gets the handset values, which are replaced on each info confirmation. The Start button
        /// is the only control wired to a handler here.
        /// </summary>
        private void InitializeComponent()
        {
            this.deviceInfoTextBox = new System.Windows.Forms.RichTextBox();
            this.textBoxProgressInfo = new System.Windows.Forms.TextBox();
            this.labelDeviceNumber = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonForcedStart = new System.Windows.Forms.Button();
            this.panelStatusFinal1 = new BRIDATIA.PanelStatusFinal();
            this.panelStatusProgress = new BRIDATIA.PanelStatusProgress();
            this.deviceInfoDataTextBox = new System.Windows.Forms.RichTextBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // deviceInfoTextBox
            // 
            this.deviceInfoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.deviceInfoTextBox.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.deviceInfoTextBox.Location = new System.Drawing.Point(3, 18);
            this.deviceInfoTextBox.Name = "deviceInfoTextBox";
            this.deviceInfoTextBox.ReadOnly = true;
            this.deviceInfoTextBox.Size = new System.Drawing.Size(61, 46);
            this.deviceInfoTextBox.TabIndex = 1;
            this.deviceInfoTextBox.Text = "Device:\nSW:\nSW branch:";
            // 
            // textBoxProgressInfo
            // 
            this.textBoxProgressInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxProgressInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxProgressInfo.Location = new System.Drawing.Point(7, 129);
            this.textBoxProgressInfo.Name = "textBoxProgressInfo";
            this.textBoxProgressInfo.ReadOnly = true;
            this.textBoxProgressInfo.Size = new System.Drawing.Size(153, 11);
            this.textBoxProgressInfo.TabIndex = 3;
            // 
            // labelDeviceNumber
            // 
            this.labelDeviceNumber.AutoSize = true;
            this.labelDeviceNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceNumber.Location = new System.Drawing.Point(22, 0);
            this.labelDeviceNumber.Name = "labelDeviceNumber";
            this.labelDeviceNumber.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.labelDeviceNumber.Size = new System.Drawing.Size(40, 31);
            this.labelDeviceNumber.TabIndex = 0;
            this.labelDeviceNumber.Text = "xx";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.labelDeviceNumber, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(152, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(65, 46);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // buttonForcedStart
            // 
            this.buttonForcedStart.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonForcedStart.Location = new System.Drawing.Point(161, 124);
            this.buttonForcedStart.Name = "buttonForcedStart";
            this.buttonForcedStart.Size = new System.Drawing.Size(53, 23);
            this.buttonForcedStart.TabIndex = 6;
            this.buttonForcedStart.Text = "Start";
            this.buttonForcedStart.UseVisualStyleBackColor = true;
            this.buttonForcedStart.Click += new System.EventHandler(this.buttonForcedStart_Click);
            // 
            // panelStatusFinal1
            // 
            this.panelStatusFinal1.Location = new System.Drawing.Point(3, 75);
            this.panelStatusFinal1.Name = "panelStatusFinal1";
            this.panelStatusFinal1.Size = new System.Drawing.Size(219, 48);
            this.panelStatusFinal1.TabIndex = 4;
            // 
            // panelStatusProgress
            // 
            this.panelStatusProgress.Location = new System.Drawing.Point(7, 78);
            this.panelStatusProgress.MinimumSize = new System.Drawing.Size(210, 60);
            this.panelStatusProgress.Name = "panelStatusProgress";
            this.panelStatusProgress.Size = new System.Drawing.Size(210, 60);
            this.panelStatusProgress.TabIndex = 2;
            // 
            // deviceInfoDataTextBox
            // 
            this.deviceInfoDataTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.deviceInfoDataTextBox.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.deviceInfoDataTextBox.Location = new System.Drawing.Point(70, 18);
            this.deviceInfoDataTextBox.Name = "richTextBox2";
            this.deviceInfoDataTextBox.ReadOnly = true;
            this.deviceInfoDataTextBox.Size = new System.Drawing.Size(90, 46);
            this.deviceInfoDataTextBox.TabIndex = 7;
            this.deviceInfoDataTextBox.Text = "Device:\nSW:\nSW branch:";
            // 
            // PanelDevice
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.deviceInfoDataTextBox);
            this.Controls.Add(this.buttonForcedStart);
            this.Controls.Add(this.panelStatusFinal1);
            this.Controls.Add(this.textBoxProgressInfo);
            this.Controls.Add(this.panelStatusProgress);
            this.Controls.Add(this.deviceInfoTextBox);
            this.Controls.Add(this.tableLayoutPanel1);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(25);
            this.MinimumSize = new System.Drawing.Size(225, 155);
            this.Name = "PanelDevice";
            this.Size = new System.Drawing.Size(225, 155);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// fwuComm is disposed only on explicit disposal, not on the finalizer path, and before the
        /// base control is torn down.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                fwuComm.Dispose();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public PanelStatusFinal PanelStatusFinal1
        {
            get { return panelStatusFinal1; }
            set { panelStatusFinal1 = value; }
        }
        public System.Windows.Forms.TableLayoutPanel TableLayoutPanel1
        {
            get { return tableLayoutPanel1; }
            set { tableLayoutPanel1 = value; }
        }
        public System.Windows.Forms.RichTextBox DeviceInfoTextBox
        {
            get { return deviceInfoTextBox; }
            set { deviceInfoTextBox = value; }
        }
        public System.Windows.Forms.RichTextBox DeviceInfoDataTextBox
        {
            get { return deviceInfoDataTextBox; }
            set { deviceInfoDataTextBox = value; }
        }
        public UInt16 HidPanelId
        {
            get
            {
                return hidPanelId;
            }
            // Assigning a slot updates three places: the visible number, the HID name (which also
            // includes the serial number from the device information), and the slot number stored
            // in the settings.
            set
            {
                hidPanelId = value;
                labelDeviceNumber.Text = hidPanelId.ToString();
                this.fwuComm.LocalHid.Name = "Handset " + hidPanelId.ToString() + " (" + this.fwuComm.LocalHid.DeviceInformation.serialNumber + ")";
                fwuComm.LocalSettings.slotNumber = hidPanelId;
            }
        }
        
        
        public PanelStatusProgress PanelStatusProgress
        {
            get
            {
               return panelStatusProgress;
            }
            // Replacing the reference is marshalled to the control's thread when called from the
            // worker.
            set
            {
                if (panelStatusProgress.InvokeRequired)
                    panelStatusProgress.Invoke(new Action(() => panelStatusProgress = value));
                else
                    panelStatusProgress = value;
            }
        }

        /// <summary>
        /// Lets the worker thread or the UI thread hide the progress panel, using a blocking Invoke
        /// when needed.
        /// </summary>
        public void PanelStatusProgressHide()
        {
            if (panelStatusProgress.InvokeRequired)
                panelStatusProgress.Invoke(new Action(() => panelStatusProgress.Hide()));
            else
                panelStatusProgress.Hide();
        }

        public TextBox TextBoxProgressInfo
        {
            get
            {
                return textBoxProgressInfo;
            }
            set
            {
                if (textBoxProgressInfo.InvokeRequired)
                    textBoxProgressInfo.Invoke(new Action(() => textBoxProgressInfo = value));
                else
                    textBoxProgressInfo = value;
            }
        }
        /// <summary>
        /// Write-only. From the worker thread, Invoke blocks the loop until the text is set on the
        /// UI thread.
        /// </summary>
        public string TextBoxProgressInfoText
        {
            set
            {
                if (TextBoxProgressInfo.InvokeRequired)
                    TextBoxProgressInfo.Invoke(new Action(() => TextBoxProgressInfo.Text = value));
                else
                    TextBoxProgressInfo.Text = value;
            }
        }
        /// <summary>
        /// The value is set by the HidPanelId setter.
        /// </summary>
        public String HidPanelName
        {
            get
            {
                return fwuComm.LocalHid.Name;
            }
        }

        public FwuCommunication FwuComm
        {
            get { return this.fwuComm; }
            set { this.fwuComm = value; }
        }

        /// <summary>
        /// A plain field access with no marshalling, used from both threads.
        /// </summary>
        public Boolean UpdateInProgress
        {
            get { return updateInProgress; }
            set { updateInProgress = value; }
        }

        private void OnUpdateCompletedEvent()
        {
            if (updateCompletedEvent != null)
                updateCompletedEvent(this, null);
        }

        /// <summary>
        /// The arguments are built only when there are subscribers, so nothing is allocated when
        /// none are attached.
        /// </summary>
        private void OnStateChangedEvent(HandsetStateType state)
        {
            if (stateChangedEvent != null)
            {
                StateChangedEventArgs args = new StateChangedEventArgs();
                args.State = state;
                stateChangedEvent(this, args);
            }
        }
        
        /// <summary>
        /// The state is stored before the events are raised, so handlers that read State see the
        /// new value.
        /// </summary>
        private void SetState(HandsetStateType value)
        {
            state = value;
            OnUpdateCompletedEvent();
            OnStateChangedEvent(value);
        }
        
        /// <summary>
        /// Changes the state without raising either event.
        /// </summary>
        private void SetStateNoPanelUpdate(HandsetStateType value)
        {
            state = value;
        }

        public HandsetStateType State
        {
            get { return state; }
            // From the worker thread, Invoke waits until SetState and all event handlers have run
            // on the UI thread before the loop continues.
            set
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() => SetState(value)));
                }
                else
                {
                    SetState(value);
                }
            }
        }

        /// <summary>
        /// Starts from a generic message. When the blocking feature is enabled and the blocking
        /// check refuses the file, the check's short message replaces it.
        /// </summary>
        private string GetBRIDATIANotSupportedMsg()
        {
            string msg = "Not supported by this firmware";
            
            if (Common.FeatureCfg.FeatCfg_IsAllowed(Common.FeatureCfg.Features.FEATURE_FWU_BLOCKING))
            {
                FwuBlocking fwub = new FwuBlocking(FwuComm);
                if (fwub.UpdateNotAllowed())
                    msg = fwub.Get_ShortErrorMessage();
            }

            return msg;
        }

        /// <summary>
        /// this.Invoke runs the update synchronously from either thread, so this works both from
        /// the Start button and from the worker loop.
        /// </summary>
        private void NotifyBRIDATIANotSupportedMsg()
        {
            string msg = GetBRIDATIANotSupportedMsg();
            
            // The final status panel shows the error only when the FWU blocking feature is on. The progress
            // text is always set.
            if (Common.FeatureCfg.FeatCfg_IsAllowed(Common.FeatureCfg.Features.FEATURE_FWU_BLOCKING))
                this.Invoke(new Action(() => PanelStatusFinal1.SetToFWUFileError(msg)));

            TextBoxProgressInfoText = msg;
        }
        /// <summary>
        /// Chooses the EEPROM reset stored in defaultEepromOnCompletion. It is used later, when an
        /// info confirmation shows the new firmware and the state becomes HANDSET_RESET_EEPROM.
        /// </summary>
        private void HandleBgrProjectChange()
        {
            

            // The third character of a version string separates the two projects. When the handset
            // is on the 'A' project and the file is not, the major number is built from the file
            // version's characters 5 and 3 in that order, and the minor number from the branch
            // after its first two characters. Both are parsed as hex and compared with hex limits
            // (0x10, 0x6). Example: major 0x0F gives a master reset, while major 0x10 with minor
            // 0x6 gives a selective reset. This throws if either string is too short or not hex.
            if ((FwuComm.LocalHSinfo.Version[2] == 'A') && (FwuComm.LocalSettings.selectedFileFwVersion[2] != 'A'))
            {
                Int16 major = Convert.ToInt16("" + FwuComm.LocalSettings.selectedFileFwVersion[5]
                                                 + FwuComm.LocalSettings.selectedFileFwVersion[3], 16);
                // Substring(2) drops the first two characters of the branch, and the rest is
                // parsed as hex. A remainder of "06" gives 6.
                Int16 minor = Convert.ToInt16(FwuComm.LocalSettings.selectedFileFwBranch.Substring(2), 16);
                Int16 majorLimit = 0x10;
                Int16 minorLimit = 0x6;
                // Example: major 0x10 with minor 0x5 is below the limit pair, so it gives a master
                // reset.
                if ((major < majorLimit) || ((major == majorLimit) && (minor < minorLimit)))
                    FwuComm.LocalSettings.defaultEepromOnCompletion = EepromReset.MasterReset;
                else
                    FwuComm.LocalSettings.defaultEepromOnCompletion = EepromReset.SelectiveReset;
            }
            else if((FwuComm.LocalHSinfo.Version[2] != 'A') && (FwuComm.LocalSettings.selectedFileFwVersion[2] == 'A'))

                FwuComm.LocalSettings.defaultEepromOnCompletion = EepromReset.SelectiveReset;

            else
                FwuComm.LocalSettings.defaultEepromOnCompletion = EepromReset.None;
        }

        /// <summary>
        /// Force Start button's callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonForcedStart_Click(object sender, EventArgs e)
        {
            // With no file selected the click is ignored, and the button stays enabled.
            if (FwuComm.LocalSettings.SelectedFile == null)
                return;

            // The button is disabled for the whole update. EnableForcedStartButton is the only
            // other place that changes it.
            if (IsBridatiaSupported())
            {
                buttonForcedStart.Enabled = false;
                panelStatusFinal1.Hide();
                panelStatusProgress.SetProgressToErasing(0);
                // Erasing must be set before the erase request so that info confirmations arriving
                // during the erase are handled by the erasing branch of the worker.
                State = HandsetStateType.HANDSET_ERASING;
                updateRequired = true;

                // Check if we should reset the EEPROM when finalizing the update
                HandleBgrProjectChange();

                // The erase confirmations that follow come back through the worker as
                // SERIAL_FWU_ERASE_CFM.
                FwuComm.RequestSerialFwuErase();
            }
            else
            {
                // When the blocking check refuses the file, the full error is shown in a dialog,
                // and the short message also goes to the panel.
                if (Common.FeatureCfg.FeatCfg_IsAllowed(Common.FeatureCfg.Features.FEATURE_FWU_BLOCKING))
                {
                    FwuBlocking fwub = new FwuBlocking(FwuComm);

                    if (fwub.UpdateNotAllowed())
                        MessageBox.Show(fwub.Get_ErrorMessage(), "Selected binary file error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                NotifyBRIDATIANotSupportedMsg();
            }
        }

        /// <summary>
        /// Runs on a timer thread-pool thread. Stopping and disposing the timer makes it fire only
        /// once.
        /// </summary>
        public void StartUiBackgroundWorker_Internal(Object source, System.Timers.ElapsedEventArgs e)
        {
            timerWorkerStart.Stop();
            timerWorkerStart.Dispose();
            timerWorkerStart = null;

            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(BackgroundTask);
            worker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkCompleted);

            // The worker was created just above and has not started, so this check passes.
            if (worker.IsBusy != true)
            {
                // The worker reports progress to the UI thread, whose context it takes here.
                System.Threading.SynchronizationContext.SetSynchronizationContext(uiContext);
                worker.RunWorkerAsync(); // Start the asynchronous operation.
                // Clearing the context again leaves the pool thread without the UI context once
                // the worker has started.
                System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            }
        }

        /// <summary>
        /// Must be called on the UI thread so that Current is the Windows Forms context. Otherwise
        /// uiContext is null and the progress callbacks run on pool threads.
        /// </summary>
        public void StartUiBackgroundWorker()
        {
            uiContext = System.Threading.SynchronizationContext.Current;
            timerWorkerStart = new System.Timers.Timer(100);
            timerWorkerStart.Elapsed += new System.Timers.ElapsedEventHandler(this.StartUiBackgroundWorker_Internal);
            timerWorkerStart.Start();
        }

        /// <summary>
        /// Only requests a stop. The read loop sees the request at the start of its next pass, then
        /// ends with e.Cancel set.
        /// </summary>
        public void StopUiBackgroundWorker()
        {
            if (worker != null && worker.WorkerSupportsCancellation == true)
            {
                // Cancel the asynchronous operation.
                worker.CancelAsync();
            }
        }

        /// <summary>
        /// Detaches the handlers so a finished worker holds no references to this panel. A read
        /// loop that ended on an error ends the update as failed, with the error shown.
        /// </summary>
        private void WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Delegates compare equal by target and method, so the new instances remove the
            // handlers that were added at start.
            worker.DoWork -= new DoWorkEventHandler(BackgroundTask);
            worker.ProgressChanged -= new ProgressChangedEventHandler(ProgressChanged);
            worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(WorkCompleted);
            // A cancelled or normal end leaves the panel unchanged. Only an exception that escapes
            // the read loop marks the update as failed.
            if (e.Error != null)
            {
                updateInProgress = false;
                panelStatusFinal1.SetToFailed();
                State = HandsetStateType.HANDSET_UPDATE_FAILED;
                TextBoxProgressInfoText = e.Error.Message;
                PanelStatusProgressHide();
            }
        }


        /// <summary>
        /// Runs in the captured UI context. UserState always holds the ProgressInfo built in
        /// BackgroundTask.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressInfo pi = (ProgressInfo)e.UserState;

            switch (pi.Primitive)
            {
                case RosPrimitiveType.SERIAL_FWU_START_CFM:
                    panelStatusProgress.SetProgressToTransfering();
                    State = HandsetStateType.HANDSET_TRANSFERING;
                    break;
                case RosPrimitiveType.SERIAL_FWU_PACKET_CFM:
                    // The percentage comes from packageNr at the moment the UI handles it, not
                    // from the packet number carried in InfoData.
                    panelStatusProgress.SetProgressValue(GetProgressPercentage());
                    break;
                case RosPrimitiveType.SERIAL_FWU_ERASE_CFM:
                    UpdateInProgress = true;
                    // InfoData holds a boxed UInt16 and is clamped to 100, so a value of 130 shows
                    // as 100.
                    panelStatusProgress.SetProgressToErasing((UInt16)Math.Min((UInt16)pi.InfoData, (UInt16)100));
                    break;
                case RosPrimitiveType.SERIAL_FWU_INFO_CFM:
                    {
                        // The device text is fully replaced with the text from the info
                        // confirmation, and the progress line is cleared.
                        String infoNew = (String)pi.InfoData;
                        this.TextBoxProgressInfoText = "";
                        if (DeviceInfoDataTextBox.InvokeRequired)
                        {
                            DeviceInfoDataTextBox.Invoke(new Action(() => DeviceInfoDataTextBox.Clear()));
                            DeviceInfoDataTextBox.Invoke(new Action(() => DeviceInfoDataTextBox.AppendText(infoNew)));
                        }
                        else
                        {
                            DeviceInfoDataTextBox.Clear();
                            DeviceInfoDataTextBox.AppendText(infoNew);
                        }

                        // This reads State when the UI handles the message, after the worker has
                        // already applied its own transition for the same confirmation.
                        switch (State)
                        {
                            case HandsetStateType.HANDSET_WAITING:
                            case HandsetStateType.HANDSET_TRANSFERING:
                            case HandsetStateType.HANDSET_APPLYING:
                                break;
                            // The completion panel is shown. The reboot hint appears only when
                            // this panel requested the update and the settings say the handset
                            // reboots.
                            case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                                {
                                    PanelStatusProgressHide();
                                    panelStatusFinal1.SetToCompleted();

                                    if (updateRequired)
                                    {
                                        string restartmsg = "";

                                        if (FwuComm.LocalSettings.rebootsOnCompletion)
                                        {
                                            restartmsg = "Handset will reboot when removed";
                                        }

                                        this.TextBoxProgressInfoText = restartmsg;
                                        updateRequired = false;
                                    }
                                    else
                                    {
                                        this.TextBoxProgressInfoText = "";
                                    }
                                }


                                break;
                            case HandsetStateType.HANDSET_ERASING:
                                panelStatusProgress.SetProgressToErasing(0);
                                panelStatusFinal1.Hide();
                                break;
                            // The failed marker stays on the final panel, but the state returns to
                            // waiting and a new info request is sent, so the next reply is judged
                            // as a fresh waiting state.
                            case HandsetStateType.HANDSET_UPDATE_FAILED:
                                updateInProgress = false;
                                panelStatusFinal1.SetToFailed();
                                State = HandsetStateType.HANDSET_WAITING;
                                TextBoxProgressInfoText = "";
                                PanelStatusProgressHide();
                                FwuComm.RequestSerialFwuInfo();
                                break;
                            // The worker leaves HANDSET_RESET_EEPROM untouched on later info
                            // confirmations, so this reset request runs once per info reply that
                            // reaches this state.
                            case HandsetStateType.HANDSET_RESET_EEPROM:
                                // If a reset of the EEPROM is required we send off a message to do that
                                FwuComm.RequestResetEepromToDefaultLevel(fwuComm.LocalSettings.defaultEepromOnCompletion);
                                // We clear the flag so that we don't do the EEPROM reset repeatedly. This should only be 
                                // done once after the first reboot after FW upgrade)
                                fwuComm.LocalSettings.defaultEepromOnCompletion = EepromReset.None;
                                break;
                        }
                    }
                    break;
                case RosPrimitiveType.SERIAL_FWU_FINISH_CFM:
                    {
                        // InfoData holds the boxed status byte returned by
                        // HandleSerialFwuFinishCfm.
                        Byte finishStatus = (Byte)pi.InfoData;

                        TransferStatus(finishStatus);
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles the transfer status
        /// </summary>
        /// <param name="status"></param>
        private void TransferStatus(Byte status)
        {
            // A CRC status ends the update as failed. Success starts the mirror-copy progress
            // timer. All other statuses are ignored.
            RsStatusType reason = (RsStatusType)status;
            switch (reason)
            {
                case RsStatusType.RSS_CRC:
                    updateInProgress = false;
                    panelStatusFinal1.SetToFailed();
                    State = HandsetStateType.HANDSET_UPDATE_FAILED;
                    TextBoxProgressInfoText = "Handset stopped responding";
                    PanelStatusProgressHide();
                    break;
                case RsStatusType.RSS_SUCCESS:
                    // An enabled timer means a success was already handled, so a repeated success
                    // does not restart the applying phase.
                    if (!fwuComm.TimerFWUMirrorCopyProgress.Enabled)
                    {
                        // The tick counter is zeroed before the timer starts so that the applying
                        // progress begins from zero.
                        fwuComm.MirrorCopyTickCounter = 0;
                        fwuComm.TimerFWUMirrorCopyProgress.Start();
                        panelStatusProgress.SetProgressToApplying();
                        State = HandsetStateType.HANDSET_APPLYING;
                    }
                    else
                    {
                        // If we enter this we got a second SERIAL_FWU_FINISH_CFM
                        // with RSS_SUCCESS which we should ignore
                    }

                    break;
                case RsStatusType.RSS_CANCELLED:
                case RsStatusType.RSS_RESET:
                    break;
                case RsStatusType.RSS_PENDING:
                    break;
                default:
                    break;
            }
        }

        private int GetProgressPercentage()
        {
            // Integer division, so the percentage rounds down. Example: package 59 with 20
            // packages per percent shows 2. Before any start confirmation packagesPerPercentage is
            // still 0, and the progress is 0.
            return packagesPerPercentage == 0 ? 0 : packageNr / packagesPerPercentage;
        }

        public void Exit()
        {
        }


        /// <summary>
        /// Runs on the worker thread and loops until cancelled or until an exception escapes to
        /// WorkCompleted. The 63-byte buffer is reused for every report. AssembleFrame returns null
        /// until a whole frame has arrived.
        /// </summary>
        private void BackgroundTask(object sender, DoWorkEventArgs e)
        {
            byte[] bytes = new byte[63];
            byte[] decoded = null;

            BackgroundWorker workerOwn = (BackgroundWorker)sender;

            //This request must be after updatetimer startup
            this.FwuComm.RequestSerialFwuInfo();

            while (true)
            {
                if (workerOwn.CancellationPending == true)
                {
                    e.Cancel = true;
                    break;
                }

                // A failed read leads straight to the next pass of the loop.
                if (FwuComm.LocalHid.ReadSingleReport(ref bytes) == true)
                {
                    if ((decoded = FwuComm.AlvovikEap.AssembleFrame(bytes)) != null)
                    {
                        byte[] receiveFrame = FwuComm.AlvovikEap.DecodeFrame(decoded);
                        // The first two bytes of the decoded frame hold the primitive code, read
                        // in the machine's byte order.
                        RosPrimitiveType primitive = (RosPrimitiveType)BitConverter.ToUInt16(receiveFrame, 0);

                        switch (primitive)
                        {
                            case RosPrimitiveType.SERIAL_FWU_START_CFM:
                                State = HandsetStateType.HANDSET_TRANSFERING;
                                packageNr = 0;
                                // Math.Ceiling gives at least 1 for any non-empty file, so the
                                // modulo checks on packet confirmations have a non-zero divisor
                                // after a start.
                                packagesPerPercentage = (int)Math.Ceiling(fwuComm.LocalSettings.memoryStream.Length
                                                                         / ((double)fwuComm.LocalHSinfo.iPackageSize * 100));

                                FwuComm.HandleSerialFwuStartCfm(receiveFrame);
                                workerOwn.ReportProgress(0, new ProgressInfo(RosPrimitiveType.SERIAL_FWU_START_CFM, null));
                                break;
                            case RosPrimitiveType.SERIAL_FWU_STOP_CFM:
                                State = HandsetStateType.HANDSET_WAITING;
                                packageNr = 0;
                                FwuComm.HandleSerialFwuStopCfm(receiveFrame);
                                break;
                            case RosPrimitiveType.SERIAL_FWU_PACKET_CFM:
                                // Example with 20 packets per percent: progress is posted at
                                // packets 0, 20 and 40, and the slot indication at 0, 40 and 80,
                                // each indication followed by a 200 ms pause. These checks use the
                                // number from the previous confirmation.
                                if (packageNr % packagesPerPercentage == 0)
                                    workerOwn.ReportProgress(0, new ProgressInfo(RosPrimitiveType.SERIAL_FWU_PACKET_CFM, packageNr));

                                if (packageNr % (packagesPerPercentage * 2) == 0)
                                {
                                    FwuComm.HandleSerialFwuUiSlotInfoInd(hidPanelId, GetProgressPercentage());
                                    System.Threading.Thread.Sleep(200); // Sleep a little in order to give the handset time to handle the user interface indication event
                                }

                                //We use request package, only packages with pagenr equal and larger than 2 are acked, this is to insure enough time for buffer copy
                                packageNr = FwuComm.HandleSerialFwuPackageCfm(receiveFrame);
                                break;
                            case RosPrimitiveType.SERIAL_FWU_INFO_CFM:
                                {
                                    FwuComm.StopTimers(); // Make sure no timers are running
                                    String infoTxt = FwuComm.HandleSerialFwuInfoCfm(receiveFrame);
                                    packageNr = 0;
                                    int progress = 0;

                                    // With no file loaded, info confirmations only refresh the
                                    // device text.
                                    if (fwuComm.LocalSettings.memoryStream != null)
                                    {
                                        switch (State)
                                        {
                                            case HandsetStateType.HANDSET_RESET_EEPROM:
                                                break;
                                            case HandsetStateType.HANDSET_WAITING:
                                                // A version or branch that differs from the selected
                                                // file means an update is needed. An exact match
                                                // means the update has finished.
                                                if ((FwuComm.LocalHSinfo.Version != fwuComm.LocalSettings.selectedFileFwVersion)
                                                  || (FwuComm.LocalHSinfo.Branch != fwuComm.LocalSettings.selectedFileFwBranch))
                                                {
                                                    // Auto upgrade also needs a valid release label.
                                                    // Otherwise a mismatch is only shown, with no
                                                    // action.
                                                    if (this.AutoUpgrade && fwuComm.LocalSettings.releaseLabelValid)
                                                    {
                                                        if (IsBridatiaSupported())
                                                        {
                                                            State = HandsetStateType.HANDSET_ERASING;
                                                            updateRequired = true;

                                                            FwuComm.RequestSerialFwuErase();
                                                        }
                                                        else
                                                        {
                                                            NotifyBRIDATIANotSupportedMsg();
                                                        }

                                                    }
                                                    // else Do nothing because we don't want to do any automatic upgrade or the release label is not set
                                                }
                                                else
                                                {
                                                    // If the Firmware is right the update is completed
                                                    if (fwuComm.LocalSettings.defaultEepromOnCompletion != EepromReset.None)
                                                    {
                                                        // We show that the update is done but set the status to HANDSET_RESET_EEPROM so that
                                                        // the complete defaulting of the EEPROM can be done
                                                        State = HandsetStateType.HANDSET_RESET_EEPROM;
                                                    }
                                                    else
                                                    {
                                                        // When no defaulting of the EEPROM is required we can proceed as usual
                                                        State = HandsetStateType.HANDSET_UPDATE_COMPLETED;
                                                        updateRequired = false;
                                                    }
                                                }
                                                break;
                                            case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                                                FwuComm.StopTimers(); // Make sure no timers are running
                                                break;
                                            case HandsetStateType.HANDSET_UPDATE_FAILED:
                                                FwuComm.StopTimers(); // Make sure no timers are running
                                                break;
                                            // An info reply during erasing returns the state to
                                            // waiting and asks again, so the next reply goes
                                            // through the version comparison.
                                            case HandsetStateType.HANDSET_ERASING:
                                                FwuComm.StopTimers(); // Make sure no timers are running
                                                State = HandsetStateType.HANDSET_WAITING;
                                                FwuComm.RequestSerialFwuInfo();
                                                break;
                                            // An info reply during transfer marks the update as
                                            // failed. The UI handler then returns to waiting and
                                            // requests info again.
                                            case HandsetStateType.HANDSET_TRANSFERING:
                                                FwuComm.StopTimers(); // Make sure no timers are running
                                                State = HandsetStateType.HANDSET_UPDATE_FAILED;
                                                break;
                                            // For the handset type named "8242 DECT", the bar is
                                            // hidden and the post-loader status is requested.
                                            // Other types end the update and ask for info again,
                                            // so the next reply finds matching firmware and
                                            // reports completion.
                                            case HandsetStateType.HANDSET_APPLYING:
                                                if (MainForm.Config.HandsetList[MainForm.SelectedHandsetIndex].Name == "8242 DECT")
                                                {
                                                    if (this.InvokeRequired)
                                                    {
                                                        this.PanelStatusProgress.ColorProgressbar1.Invoke(new Action(() => {
                                                            this.PanelStatusProgress.ColorProgressbar1.Hide();
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        this.PanelStatusProgress.ColorProgressbar1.Hide();
                                                    }

                                                    this.FwuComm.GetFwuPostLoaderStatusReq();
                                                }
                                                else
                                                {
                                                    this.UpdateInProgress = false;
                                                    State = HandsetStateType.HANDSET_WAITING;
                                                    FwuComm.RequestSerialFwuInfo();
                                                }
                                                break;
                                        }

                                    }

                                    // The percentage argument is always 0 here. The UI uses only
                                    // the info text.
                                    workerOwn.ReportProgress(progress, new ProgressInfo(RosPrimitiveType.SERIAL_FWU_INFO_CFM, infoTxt));
                                }
                                break;
                            case RosPrimitiveType.SERIAL_FWU_ERASE_CFM:
                                {
                                    // Each erase confirmation is followed by a 5 ms pause before
                                    // the modulo check.
                                    UInt16 eraseProgress = FwuComm.HandleSerialFwuEraseCfm(receiveFrame);
                                    System.Threading.Thread.Sleep(PACKAGES_PER_ERASE_PROGRESS_BAR_TICK);

                                    if (eraseProgress % PACKAGES_PER_ERASE_PROGRESS_BAR_TICK == 0)
                                        workerOwn.ReportProgress(0, new ProgressInfo(RosPrimitiveType.SERIAL_FWU_ERASE_CFM, eraseProgress));
                                }
                                break;
                            case RosPrimitiveType.SERIAL_FWU_FINISH_CFM:
                                {
                                    byte transferStatus = FwuComm.HandleSerialFwuFinishCfm(receiveFrame);
                                    // The status byte is passed to TransferStatus on the UI
                                    // thread.
                                    workerOwn.ReportProgress(0, new ProgressInfo(RosPrimitiveType.SERIAL_FWU_FINISH_CFM, transferStatus));
                                }
                                break;
                            case RosPrimitiveType.SERIAL_FWU_UI_SLOT_INFO_REQ:
                                {
                                    // The handset asks for slot information and is answered with
                                    // the current percentage from packageNr.
                                    FwuComm.HandleSerialFwuUiSlotInfoReq(hidPanelId, GetProgressPercentage());
                                }
                                break;
                            case RosPrimitiveType.ALVOVIK_EAP_HW_TEST_CFM:
                                FwuComm.HandleProdTestCfm(receiveFrame);
                                break;

                            default:
                            break;
                        }
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// Stored in the communication settings, not in the panel.
        /// </summary>
        public Boolean EnableFwuOverRadio
        {
            get { return fwuComm.LocalSettings.EnableFwuOverRadio; }
            set { fwuComm.LocalSettings.EnableFwuOverRadio = value; }
        }

        public Boolean AutoUpgrade
        {
            get { return autoUpgrade; }
            set { autoUpgrade = value; }
        }

        /// <summary>
        /// Enables or disables the "Start"-button
        /// </summary>
        /// <param name="enabled"></param>
        public void EnableForcedStartButton(Boolean enabled)
        {
            // BeginInvoke does not wait, so a worker-thread caller continues before the button
            // changes.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => buttonForcedStart.Enabled = enabled));
            }
            else
            {
                buttonForcedStart.Enabled = enabled;
            }
        }

        #region Old Downgrade prevention with HW revision resolved downgrade block
        /// <summary>
        /// Checks if the firmware version on the handset is one that requires HW revision blocking
        /// </summary>
        /// <returns>True if the firmware supports BRIDATIA. False if the handset firmware is too old.</returns>
        private bool OldDowngradeBlockCheck()
        {
            UInt32 vers = 0;
            UInt32 branch = 0;
            bool isSupported = true;

            if (!string.IsNullOrEmpty(FwuComm.LocalHSinfo.Version))
            {
                vers = Convert.ToUInt32(FwuComm.LocalHSinfo.Version.Remove(0, 2), 16);
            }

            if (!string.IsNullOrEmpty(FwuComm.LocalHSinfo.Branch))
            {
                branch = Convert.ToUInt32(FwuComm.LocalHSinfo.Branch.Remove(0, 2), 16);
            }

            if ((vers < 0x110) && (vers != 0) && (branch < 0x20))
            {
                isSupported = false;
            }

            return isSupported;
        }
        #endregion

        #region BRIDATIA downgrade prevention
        /// <summary>
        /// Checks if the selected handset type and its FW version allow a firmware update.
        /// </summary>
        /// <returns>Returns True if FW version is acceptable, else False</returns>
        private bool IsBridatiaSupported()
        {
            bool res = true;
            switch (MainForm.Config.HandsetList[MainForm.SelectedHandsetIndex].Name)
            {
                case "G566":
                    // If OldDowngradeblock is not satisfied the BRIDATIA version is deemed as not supported
                    res = OldDowngradeBlockCheck();
                    
                    if (!res || !Common.FeatureCfg.FeatCfg_IsAllowed(Common.FeatureCfg.Features.FEATURE_FWU_BLOCKING))
                        break;

                    FwuBlocking fwubG566 = new FwuBlocking(FwuComm);

                    res = !fwubG566.UpdateNotAllowed();

                    break;
                
                case "I766":
                case "I766x":
                    // If OldDowngradeblock is not satisfied the BRIDATIA version is deemed as not supported
                    res = OldDowngradeBlockCheck();
                    
                    if (!res || !Common.FeatureCfg.FeatCfg_IsAllowed(Common.FeatureCfg.Features.FEATURE_FWU_BLOCKING))
                        break;

                    FwuBlocking fwubI766 = new FwuBlocking(FwuComm);

                    res = !fwubI766.UpdateNotAllowed();

                    break;

                case "8262DECT":
                    // There is no need to perform an OldDowngradeblock check as the 8262 FW update is not compatible in any way with older 8262 firmware revision
                    if (!Common.FeatureCfg.FeatCfg_IsAllowed(Common.FeatureCfg.Features.FEATURE_FWU_BLOCKING))
                        break;

                    FwuBlocking fwub8262 = new FwuBlocking(FwuComm);

                    res = !fwub8262.UpdateNotAllowed();
                    
                    break;

                default:
                    res = true;
                    break;
            }

            return res;
        }
        #endregion
    }

}
