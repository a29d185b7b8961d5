/*
 * Shows one connected handset as a panel and drives its firmware update over HID from a background
 * worker. BackgroundTask reads reports, assembles and decodes frames, and switches on the
 * primitive in each payload. From that it moves the State field through waiting, erasing,
 * transferring, applying, completed or failed, and sends follow-up requests through FwuComm. It
 * passes UI work to ProgressChanged through ReportProgress with a ProgressInfo, and
 * ProgressChanged and TransferStatus update the progress and final-status panels and may move
 * State again. The worker, ProgressChanged and the Start button share State, updateRequired,
 * packageNr and packagesPerPercentage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using Common;
using System.IO.Ports;

namespace Parallel_FWU
{
    public class PanelDevice : UserControl
    {
        public delegate void updateCompletedEventsHandler(object sender);
        /// <summary>
        /// Raised by the State setter on every assignment, not only when an update finishes;
        /// subscribers get this panel as sender.
        /// </summary>
        public event updateCompletedEventsHandler updateCompletedEvent;
        private void OnUpdateCompletedEvent()
        {
            if (updateCompletedEvent != null)
            {
                updateCompletedEvent(this);
            }
        }

        public delegate void stateChangedEventsHandler(object sender, HandsetStateType state);
        /// <summary>
        /// Raised right after updateCompletedEvent with the new state; when State is set inside
        /// BackgroundTask, both events fire on the worker thread.
        /// </summary>
        public event stateChangedEventsHandler stateChangedEvent;
        private void OnStateChangedEvent(HandsetStateType state)
        {
            if (stateChangedEvent != null)
            {
                stateChangedEvent(this, state);
            }
        }

        public PanelStatusFinal PanelStatusFinal1
        {
            get { return panelStatusFinal1; }
            set { panelStatusFinal1 = value; }
        }

        public TableLayoutPanel TableLayoutPanel1
        {
            get { return tableLayoutPanel1; }
            set { tableLayoutPanel1 = value; }
        }
        public RichTextBox DeviceInfoTextBox
        {
            get { return deviceInfoTextBox; }
            set { deviceInfoTextBox = value; }
        }

        /// <summary>
        /// Setting the id shows it in the label and renames the HID as "Handset &lt;id&gt;
        /// (&lt;serial&gt;)"; the constructor writes the field directly, so the label keeps its
        /// designer text until this setter runs.
        /// </summary>
        public ushort HidPanelId
        {
            get { return hidPanelId; }
            set {   
                    hidPanelId = value;
                    labelDeviceNumber.Text = hidPanelId.ToString();
                    fwuComm.LocalHid.Name = "Handset " + hidPanelId.ToString() + " (" + fwuComm.LocalHid.DeviceInformation.serialNumber + ")";
            }
        }

        public PanelStatusProgress PanelStatusProgress
        {
            get { return panelStatusProgress; }
            set { panelStatusProgress = value; }
        }

        public TextBox TextBoxProgressInfo
        {
            get { return textBoxProgressInfo; }
            set { textBoxProgressInfo = value; }
        }

        /// <summary>
        /// Returns the name the HidPanelId setter gave the HID.
        /// </summary>
        public string HidPanelName
        {
            get { return fwuComm.LocalHid.Name; }
        }

        /// <summary>
        /// Used twice in the erase branch: as a sleep of that many milliseconds per erase
        /// confirmation and as the stride for erase progress reports, so only counters 0, 5, 10 and
        /// so on reach the UI.
        /// </summary>
        private const int PACKAGES_PER_ERASE_PROGRESS_BAR_TICK = 5;

        private FwuCommunication fwuComm;

        private BackgroundWorker worker;

        private bool updateInProgress;

        private ushort hidPanelId;

        /// <summary>
        /// Packages per one percent of the image, set on the start confirmation; zero until then,
        /// which GetProgressPercentage turns into 0%.
        /// </summary>
        private int packagesPerPercentage;

        /// <summary>
        /// Package count last returned for a packet confirmation; reset to 0 on start, stop and
        /// info confirmations.
        /// </summary>
        private int packageNr;

        private HandsetStateType state;
        
        /// <summary>
        /// True once an erase was requested for this panel, automatically or by the Start button;
        /// ProgressChanged reads it on completion to decide on the reboot note, then clears it.
        /// </summary>
        private bool updateRequired;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RichTextBox deviceInfoTextBox;
        private PanelStatusProgress panelStatusProgress;
        private System.Windows.Forms.TextBox textBoxProgressInfo;
        private PanelStatusFinal panelStatusFinal1;
        public System.Windows.Forms.Label labelDeviceNumber;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button buttonForcedStart;

        public FwuCommunication FwuComm
        {
            get { return fwuComm; }
            set { fwuComm = value; }
        }

        public bool UpdateInProgress
        {
            get { return updateInProgress; }
            set { updateInProgress = value; }
        }

        public HandsetStateType State
        {
            get { return state; }
            // Every assignment, even of the same value, raises updateCompletedEvent and then
            // stateChangedEvent on whichever thread sets it.
            set 
            { 
                state = value;
                OnUpdateCompletedEvent();
                OnStateChangedEvent(value);
            }
        }

        // Function determining what message to show for not used feature, both in miniview and on selected file
        private string GetBRIDATIANotSupportedMsg()
        {
            // Default text; replaced by the blocker's short message only when the stop-updates
            // feature is on and the blocker reports the update as not allowed.
            string msg = "Not supported by this firmware";

            if(FeatureCfg.FeatCfg_IsAllowed(FeatureCfg.Features.SupportStopFwUpdatesSupport))
            {
                FwuBlocking fwuBlock = new FwuBlocking(FwuComm);
                if(fwuBlock.UpdateNotAllowed())
                {
                    msg = fwuBlock.Get_ShortErrorMessage();
                }
            }

            return msg;
        }

        //Function to the notification for BRIDATIA not supported update
        private void NotifyBRIDATIANotSupportedMsg()
        {
            // The final panel gets the message only when the stop-updates feature is on; the
            // progress text box always gets it, marshalled to its thread when needed.
            string msg = GetBRIDATIANotSupportedMsg();

            if (FeatureCfg.FeatCfg_IsAllowed(FeatureCfg.Features.SupportStopFwUpdatesSupport))
            {
                PanelStatusFinal1.Invoke(new System.Action(() => PanelStatusFinal1.SetToFWUFileError(msg)));
            }                

            if (TextBoxProgressInfo.InvokeRequired)
            {
                TextBoxProgressInfo.Invoke(new System.Action(() => TextBoxProgressInfo.Text = msg)); 
            }
            else
            {
                TextBoxProgressInfo.Text = msg;
            }
        }

        /// <summary>
        /// Lays out the controls, marks the id as unset with ushort.MaxValue without going through
        /// the setter, creates the communication object with this panel, hides the final-status
        /// panel and takes the three status displays out of the tab order.
        /// </summary>
        public PanelDevice(Hid hid)
        {
            InitializeComponent();
            hidPanelId = ushort.MaxValue;
            fwuComm = new FwuCommunication(hid, this);
            panelStatusFinal1.Hide();

            DeviceInfoTextBox.TabStop = false;
            PanelStatusProgress.TabStop = false;
            TextBoxProgressInfo.TabStop = false;
        }

        /// <summary>
        /// Designer layout: the final-status panel overlaps the progress panel, so the code shows
        /// one of them and hides the other.
        /// </summary>
        private void InitializeComponent()
        {
            this.deviceInfoTextBox = new System.Windows.Forms.RichTextBox();
            this.textBoxProgressInfo = new System.Windows.Forms.TextBox();
            this.labelDeviceNumber = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonForcedStart = new System.Windows.Forms.Button();
            this.panelStatusFinal1 = new PanelStatusFinal();
            this.panelStatusProgress = new PanelStatusProgress();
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
            this.deviceInfoTextBox.Size = new System.Drawing.Size(167, 46);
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
            // PanelDevice
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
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
        /// Runs on the worker thread until cancelled. It first asks the handset for its firmware
        /// info, then reads one HID report per pass into a 63-byte buffer; AssembleFrame gives null
        /// until a whole frame is collected, so most passes end there. Each decoded payload starts
        /// with a two-byte primitive read in the machine's byte order.
        /// </summary>
        private void BackgroundTask(object sender, DoWorkEventArgs e)
        {
            bool rxDataAvailable;
            byte[] rx_usb_buf = new byte[63];
            byte[] rxFrame = null;
            BackgroundWorker worker = (BackgroundWorker)sender;

            FwuComm.RequestSerialFwuInfo();

            for (; ; )
            {
                // Check for canceling
                if (worker.CancellationPending)
                {
                    // Setting Cancel makes the run finish as cancelled; a request from
                    // StopUiBackgroundWorker is seen only at the top of a pass.
                    e.Cancel = true;
                    return;
                }

                // Receive rapport
                rxDataAvailable = FwuComm.LocalHid.ReadSingleReport(ref rx_usb_buf);

                // Parse rappport
                if (rxDataAvailable)
                {
                    rxFrame = FwuComm.AlvovikEap.AssembleFrame(rx_usb_buf);

                    // Handle frame
                    if (rxFrame != null)
                    {
                        byte[] rxPayload = FwuComm.AlvovikEap.DecodeFrame(rxFrame);
                        var primitive = (PrimitiveType)BitConverter.ToUInt16(rxPayload, 0);

                            switch (primitive)
                            {
                                case PrimitiveType.SERIAL_FWU_START_CFM:

                                    // The state goes to transferring here and again in
                                    // ProgressChanged when the report arrives.
                                    State = HandsetStateType.HANDSET_TRANSFERING;

                                    packageNr = 0;
                                    // Packages per percent, rounded up: a 256000-byte image with
                                    // 128-byte packages gives 256000 / 12800 = 20; a 100000-byte
                                    // image with 256-byte packages gives 3.9, rounded to 4.
                                    packagesPerPercentage = (int)Math.Ceiling(fwuComm.LocalSettings.memoryStream.Length / (fwuComm.LocalHSinfo.iPackageSize * 100.0));
                                    FwuComm.HandleSerialFwuStartCfm(rxPayload);
                                    worker.ReportProgress(0, new ProgressInfo(PrimitiveType.SERIAL_FWU_START_CFM, null));
                                    break;

                                case PrimitiveType.SERIAL_FWU_STOP_CFM:

                                    // A stop confirmation returns the panel to waiting without
                                    // reporting to the UI.
                                    State = HandsetStateType.HANDSET_WAITING;

                                    packageNr = 0;
                                    FwuComm.HandleSerialFwuStopCfm(rxPayload);
                                    break;

                                case PrimitiveType.SERIAL_FWU_PACKET_CFM:

                                    // Reports once every packagesPerPercentage packages; packageNr
                                    // still holds the value from the previous confirmation because
                                    // it is updated only at the end of this case.
                                    if (packageNr % packagesPerPercentage == 0)
                                    {
                                        worker.ReportProgress(0, new ProgressInfo(PrimitiveType.SERIAL_FWU_PACKET_CFM, packageNr));
                                    }

                                    // Every second percent the handset gets this panel's id and
                                    // the progress, then this thread pauses 200 ms before reading
                                    // on; with 20 packages per percent this fires at 0, 40, 80 and
                                    // so on.
                                    if (packageNr % (packagesPerPercentage * 2) == 0)
                                    {
                                        FwuComm.HandleSerialFwuUiSlotInfoInd(hidPanelId, GetProgressPercentage());
                                        Thread.Sleep(200);
                                    }

                                    packageNr = FwuComm.HandleSerialFwuPackageCfm(rxPayload);
                                    break;

                                case PrimitiveType.SERIAL_FWU_INFO_CFM:

                                    // An info confirmation ends any pending timers; what it means
                                    // depends on the state the panel was in when it arrived.
                                    FwuComm.StopTimers();

                                    string infoText = FwuComm.HandleSerialFwuInfoCfm(rxPayload);
                                    packageNr = 0;

                                    // Stays 0; ProgressChanged uses only the info text from this
                                    // report.
                                    int percentage = 0;

                                    // Without a loaded image no state changes, but the info text
                                    // is still reported.
                                    if (fwuComm.LocalSettings.memoryStream != null)
                                    {
                                        switch (State)
                                        {
                                            case HandsetStateType.HANDSET_WAITING:
                                                // Version or branch differ from the selected file,
                                                // so an update is needed; identical firmware falls
                                                // through to completed with no update required.
                                                if (FwuComm.LocalHSinfo.Version != fwuComm.LocalSettings.selectedFileFwVersion ||
                                                    FwuComm.LocalHSinfo.Branch != fwuComm.LocalSettings.selectedFileFwBranch)
                                                {
                                                    
                                                    // Check if the Fw is different
                                                    if (AutoUpgrade)
                                                    {
                                                        // Automatic upgrade erases first and flags the
                                                        // update as required; when the handset firmware
                                                        // cannot take it, the reason is shown instead and
                                                        // the state stays waiting.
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
                                                    // Leaves the state switch, so a differing handset
                                                    // without auto upgrade stays in waiting.
                                                    break;
                                                }
                                                State = HandsetStateType.HANDSET_UPDATE_COMPLETED;
                                                updateRequired = false;
                                                break;
                                            case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                                                FwuComm.StopTimers();
                                                break;
                                            // Info after erasing: back to waiting and ask again,
                                            // so the next confirmation is compared with the
                                            // selected file once more.
                                            case HandsetStateType.HANDSET_ERASING:
                                                FwuComm.StopTimers();
                                                State = HandsetStateType.HANDSET_WAITING;
                                                FwuComm.RequestSerialFwuInfo();
                                                break;
                                            // An info confirmation while transferring counts as a
                                            // failed update; ProgressChanged then shows failure,
                                            // returns to waiting and asks for info again.
                                            case HandsetStateType.HANDSET_TRANSFERING:
                                                FwuComm.StopTimers();
                                                State = HandsetStateType.HANDSET_UPDATE_FAILED;
                                                break;
                                            case HandsetStateType.HANDSET_UPDATE_FAILED:
                                                FwuComm.StopTimers();
                                                break;
                                            case HandsetStateType.HANDSET_APPLYING:

                                                // Only the handset named "8242 DECT" hides the bar
                                                // and asks for the post-loader status; any other
                                                // model ends applying at once, clears the
                                                // in-progress flag, returns to waiting and requests
                                                // info, which compares versions again.
                                                if (MainForm.Config.HandsetList[MainForm.SelectedHandsetIndex].Name == "8242 DECT")
                                                {
                                                    // This code runs on the worker thread, so the hide
                                                    // is normally marshalled to the progress bar's
                                                    // thread.
                                                    if (this.InvokeRequired)
                                                    {
                                                        this.PanelStatusProgress.ColorProgressbar1.Invoke(new System.Action(() => this.PanelStatusProgress.ColorProgressbar1.Hide()));
                                                    }
                                                    else
                                                    {
                                                        this.PanelStatusProgress.ColorProgressbar1.Hide();
                                                    }

                                                    FwuComm.GetFwuPostLoaderStatusReq();
                                                }
                                                else
                                                {
                                                    UpdateInProgress = false;
                                                    State = HandsetStateType.HANDSET_WAITING;
                                                    FwuComm.RequestSerialFwuInfo();
                                                }

                                                break;
                                        }
                                    }

                                    worker.ReportProgress(percentage, new ProgressInfo(PrimitiveType.SERIAL_FWU_INFO_CFM, infoText));
                                    break;

                                case PrimitiveType.SERIAL_FWU_ERASE_CFM:

                                    // The returned counter drives the erase bar; ProgressChanged
                                    // caps it at 100.
                                    ushort swCounter = FwuComm.HandleSerialFwuEraseCfm(rxPayload);

                                    System.Threading.Thread.Sleep(PACKAGES_PER_ERASE_PROGRESS_BAR_TICK);

                                    if (swCounter % PACKAGES_PER_ERASE_PROGRESS_BAR_TICK == 0)
                                    {
                                        worker.ReportProgress(0, new ProgressInfo(PrimitiveType.SERIAL_FWU_ERASE_CFM, swCounter));
                                    }
                                    break;

                                case PrimitiveType.SERIAL_FWU_FINISH_CFM:

                                    byte status = FwuComm.HandleSerialFwuFinishCfm(rxPayload);
                                    // The status byte is interpreted on the UI side by
                                    // TransferStatus.
                                    worker.ReportProgress(0, new ProgressInfo(PrimitiveType.SERIAL_FWU_FINISH_CFM, status));
                                    break;

                                case PrimitiveType.SERIAL_FWU_UI_SLOT_INFO_REQ:

                                    // The handset asks for slot info; the reply carries this
                                    // panel's id and the current percentage.
                                    FwuComm.HandleSerialFwuUiSlotInfoReq(hidPanelId, GetProgressPercentage());
                                    break;

                                case PrimitiveType.ALVOVIK_EAP_HW_TEST_CFM:

                                    // Hardware-test confirmation: the payload is deserialized from
                                    // offset 0 into the NVS structure and handed on.
                                    NvsCfmType nvsCfm = (NvsCfmType)FwuComm.AlvovikEap.RawDeserialize(rxPayload, 0, typeof(NvsCfmType));
                                    FwuComm.HandleNvsCfm(nvsCfm);
                                    break;
                            }
                    }
                }
            }
        }

        // Control function for starting the background worker
        public void StartUiBackgroundWorker()
        {
            // Builds a new worker on each call and wires its handlers; ProgressChanged and
            // RunWorkerCompleted are raised on the synchronization context of the calling thread,
            // so when called from the UI thread they may touch controls.
            this.worker = new BackgroundWorker();
            this.worker.WorkerReportsProgress = true;
            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += new DoWorkEventHandler(BackgroundTask);
            this.worker.ProgressChanged += ProgressChanged;
            this.worker.RunWorkerCompleted += WorkCompleted;
            if (this.worker.IsBusy != true)
            {
                this.worker.RunWorkerAsync();
            }
        }

        // Control function for stopping the background worker
        public void StopUiBackgroundWorker()
        {
            // Only requests cancellation; BackgroundTask stops at the top of its next pass and
            // WorkCompleted then detaches the handlers.
            if (this.worker.WorkerSupportsCancellation == true)
            {
                this.worker.CancelAsync();
            }
        }

        private void WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Detaches the three handlers so the finished worker no longer calls into this panel.
            worker.DoWork -= BackgroundTask;
            worker.ProgressChanged -= ProgressChanged;
            worker.RunWorkerCompleted -= WorkCompleted;
        }

        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Every report from BackgroundTask carries a ProgressInfo; InfoData is null, int,
            // string, ushort or byte depending on the primitive, and the casts below must match.
            ProgressInfo pInfo = (ProgressInfo)e.UserState;

            switch (pInfo.Primitive)
            {
                case PrimitiveType.SERIAL_FWU_START_CFM:
                    PanelStatusProgress.SetProgressToTransfering();
                    State = HandsetStateType.HANDSET_TRANSFERING;
                    break;
                case PrimitiveType.SERIAL_FWU_PACKET_CFM:
                    // The bar follows GetProgressPercentage read now, not the package number sent
                    // with the report.
                    PanelStatusProgress.ColorProgressbar1.Value = GetProgressPercentage();
                    break;

                case PrimitiveType.SERIAL_FWU_INFO_CFM:
                    {
                        // Shows the latest info text, then updates the panels for the State that
                        // BackgroundTask holds now, which it may already have changed again.
                        TextBoxProgressInfo.Text = "";
                        string infoText = (string)pInfo.InfoData;
                        DeviceInfoTextBox.Clear();
                        DeviceInfoTextBox.AppendText(infoText);

                        switch (State)
                        {
                            case HandsetStateType.HANDSET_UPDATE_COMPLETED:

                                PanelStatusProgress.Hide();
                                this.PanelStatusFinal1.SetToCompleted();
                                // The reboot note appears only when this panel asked for the
                                // update and the settings say the handset reboots on completion;
                                // the flag is cleared so a later matching info does not show it
                                // again.
                                if (updateRequired)
                                {

                                    if (FwuComm.LocalSettings.rebootsOnCompletion)
                                    {
                                        TextBoxProgressInfo.Text = "Handset will reboot when removed";
                                    }
                                    updateRequired = false;
                                }
                                else
                                {
                                    TextBoxProgressInfo.Text = "";
                                }
                                break;

                            case HandsetStateType.HANDSET_ERASING:
                                PanelStatusProgress.SetProgressToErasing();
                                PanelStatusFinal1.Hide();
                                PanelStatusProgress.Visible = true;
                                break;

                            case HandsetStateType.HANDSET_WAITING:
                            case HandsetStateType.HANDSET_TRANSFERING:
                            case HandsetStateType.HANDSET_APPLYING:
                                break;

                            case HandsetStateType.HANDSET_UPDATE_FAILED:
                                // Failure reset: clear the in-progress flag, show failed, go back
                                // to waiting and request info to start the check over.
                                updateInProgress = false;
                                this.PanelStatusFinal1.SetToFailed();
                                State = HandsetStateType.HANDSET_WAITING;
                                TextBoxProgressInfo.Text = "";
                                PanelStatusProgress.Hide();
                                FwuComm.RequestSerialFwuInfo();
                                break;
                        }
                    }
                    break;

                case PrimitiveType.SERIAL_FWU_ERASE_CFM:
                    {
                        UpdateInProgress = true;
                        // Erase counter capped at 100, so a counter of 130 shows as 100.
                        this.PanelStatusProgress.ColorProgressbar1.Value = Math.Min((ushort)pInfo.InfoData, 100);
                        this.PanelStatusProgress.TextBoxProgressText.Text = "Handset is erasing";
                    }
                    break;

                case PrimitiveType.SERIAL_FWU_FINISH_CFM:

                    TransferStatus((byte)pInfo.InfoData);

                    break;
            }
        }

        private void TransferStatus(byte status)
        {
            // Maps the finish status onto the panel: CRC marks the update failed with a message,
            // success starts the mirror-copy timer and moves to applying, and cancelled, reset and
            // pending leave everything unchanged.
            switch ((RsStatusType)status)
            {
                case RsStatusType.RSS_CRC:
                    UpdateInProgress = false;
                    this.PanelStatusFinal1.SetToFailed();
                    State = HandsetStateType.HANDSET_UPDATE_FAILED;
                    TextBoxProgressInfo.Text = "Handset stopped responding";
                    PanelStatusProgress.Hide();
                    break;

                case RsStatusType.RSS_SUCCESS:

                    // Only the first success starts the timer from a zero tick count; a repeated
                    // success while it runs changes nothing.
                    if (FwuComm.TimerFWUMirrorCopyProgress.Enabled == false)
                    {
                        FwuComm.MirrorCopyTickCounter = 0;
                        FwuComm.TimerFWUMirrorCopyProgress.Start();
                        PanelStatusProgress.SetProgressToApplying();
                        State = HandsetStateType.HANDSET_APPLYING;
                    }
                    break;

                case RsStatusType.RSS_CANCELLED:
                case RsStatusType.RSS_RESET:
                case RsStatusType.RSS_PENDING:
                    break;
            }
        }

        /// <summary>
        /// Whole percent done, truncated: package 430 with 20 per percent gives 21; returns 0
        /// before a start confirmation has set the divisor.
        /// </summary>
        private int GetProgressPercentage()
        {
            if (packagesPerPercentage == 0)
            {
                return 0;
            }
            return packageNr / packagesPerPercentage;
        }

        public void Exit()
        {
            Hid hid = FwuComm.LocalHid;
        }

        private void buttonForcedStart_Click(object sender, EventArgs e)
        {
            // Manual start: nothing happens without a selected file; otherwise it erases first and
            // flags the update as required like the automatic path, and disables the button until
            // EnableForcedStartButton turns it back on.
            if (FwuComm.LocalSettings.SelectedFile == null)
            {
                return;
            }

            if (IsBridatiaSupported())
            {

                buttonForcedStart.Enabled = false;
                this.panelStatusFinal1.Hide();
                this.panelStatusProgress.SetProgressToErasing();
                this.panelStatusProgress.Show();

                State = HandsetStateType.HANDSET_ERASING;
                updateRequired = true;
                FwuComm.RequestSerialFwuErase();
            }
            else
            {

                // Check if restriction is due to user confirm
                if (Common.FeatureCfg.FeatCfg_IsAllowed(Common.FeatureCfg.Features.SupportStopFwUpdatesSupport))
                {
                    FwuBlocking fwuBlock = new FwuBlocking(FwuComm);
                    if (fwuBlock.UpdateNotAllowed())
                    {
                        // The full blocker message goes into a dialog, and the short one into the
                        // panel through the call below.
                        MessageBox.Show(fwuBlock.Get_ErrorMessage(), "Selected binary file error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                NotifyBRIDATIANotSupportedMsg();
            }
        }

        /// <summary>
        /// Decides whether the selected handset model can take the update. For G566 and I766 the
        /// version and branch text lose their first two characters and are parsed as hex; version
        /// 0x10F with branch 0x05 is refused, while an empty or zero version passes. For 8262DECT
        /// the blocker decides when the stop-updates feature is on; other models pass.
        /// </summary>
        private bool IsBridatiaSupported()
        {
            bool retVal = true;

            switch (MainForm.Config.HandsetList[MainForm.SelectedHandsetIndex].Name)
            {
                case "G566":
                case "I766":
                    uint version = 0;
                    uint branch = 0;
                    if (!string.IsNullOrEmpty(FwuComm.LocalHSinfo.Version))
                    {
                        version = Convert.ToUInt32(FwuComm.LocalHSinfo.Version.Remove(0, 2), 16);
                    }
                    if (!string.IsNullOrEmpty(FwuComm.LocalHSinfo.Branch))
                    {
                        branch = Convert.ToUInt32(FwuComm.LocalHSinfo.Branch.Remove(0, 2), 16);
                    }
                    if (version < 0x110 && version != 0 && branch < 0x20)
                    {
                        retVal = false;
                    }
                    break;

                case "8262DECT":
                    if (FeatureCfg.FeatCfg_IsAllowed(FeatureCfg.Features.SupportStopFwUpdatesSupport))
                    {
                        FwuBlocking fwuBlock = new FwuBlocking(FwuComm);
                        retVal = (!fwuBlock.UpdateNotAllowed());
                    }
                    break;

                default:

                    retVal = true;
                    break;
            }

            return retVal;
        }

        public void EnableForcedStartButton(bool enabled)
        {
            // From another thread the change is posted with BeginInvoke and applied later without
            // waiting.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Action(() => buttonForcedStart.Enabled = enabled));
            }
            else
            {
                buttonForcedStart.Enabled = enabled;
            }
        }

        /// <summary>
        /// Read by BackgroundTask to decide whether a handset with different firmware is erased
        /// without pressing Start.
        /// </summary>
        private bool autoUpgrade;

        public bool AutoUpgrade
        {
            get { return autoUpgrade; }
            set { autoUpgrade = value; }
        }

        protected override void Dispose(bool disposing)
        {
            // The communication object is disposed whether or not designer components exist.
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
    }
}
