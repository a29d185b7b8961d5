/*
 * Runs a window that pulls a debug report from a USB HID handset through a request and confirm
 * mail exchange, then shows the report and lets the user copy it or save it as an email file. The
 * constructor clears any old report file, builds the controls and opens the first matching device.
 * If a device was found, it starts a background worker, which sends an info request and then reads
 * incoming mails, dispatching each on its leading 16-bit primitive. Clicking Get debug report
 * sends a start request; the start confirm triggers the first data request, and each data confirm
 * appends its chunk to the report file and either asks for more or sends a finish request and
 * loads the file into the text box. USB attach and detach callbacks open or close the device, set
 * the USBConnected flag that gates reading, and start or cancel the worker, while label and button
 * changes from the worker thread go through BeginInvoke helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Common;
using Common.Error;
using static Common.Ros;
using System.Linq;

namespace DebugReport
{
    public partial class DebugReport : Form
    {
        /// <summary>
        /// Every mail layout uses Pack = 1, so fields are serialized back to back with no padding,
        /// and field order is part of the byte format.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class DebugReportStartReqType
        {
            public RosPrimitiveType Primitive;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class DebugReportStartCfmType
        {
            public RosPrimitiveType Primitive;
            public RsStatusType Status;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class DebugReportDataReqType
        {
            public RosPrimitiveType Primitive;
            /// <summary>
            /// Offset the handset should send from: HandleStartCfm sends 0 and HandleDataCfm sends
            /// the running total.
            /// </summary>
            public UInt16 NumberOfReceivedBytes;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class DebugReportDataCfmType
        {
            public RosPrimitiveType Primitive;
            /// <summary>
            /// The inline array must hold exactly BUFFER_SIZE bytes for marshalling, so the
            /// initializer length and SizeConst have to agree.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = BUFFER_SIZE)]
            public Byte[] PartOfDebugReportFile = new Byte[BUFFER_SIZE];
            /// <summary>
            /// Zero tells HandleDataCfm that this chunk is the last one.
            /// </summary>
            public UInt16 RemainingBytes;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class DebugReportFinishReqType
        {
            public RosPrimitiveType Primitive;
        }

        private const Byte PROG_ID = 1;
        /// <summary>
        /// Also sets how far numberOfReceivedBytes advances per data confirm, for example 256 per
        /// chunk, so after three chunks the next request asks from offset 768.
        /// </summary>
        private const UInt16 BUFFER_SIZE = 256;
        private const UInt16 VID = 0x0D9A;
        private const UInt16 PID = 0x00C1;

        /// <summary>
        /// Created once and reused, so after a reattach StartBackgroundWorker can run the same
        /// worker again once it is no longer busy.
        /// </summary>
        private BackgroundWorker worker;

        public WFF_GenericHID_Communication_Library.Hid LocalHid
        {
            get { return hid; }
            private set { hid = value; }
        }


        WFF_GenericHID_Communication_Library.Hid hid;
        private WFF_GenericHID_Communication_Library.AlvovikEap alvovikEap;
        /// <summary>
        /// UInt16 running total, so it wraps to 0 after 65,536 bytes (256 chunks of 256).
        /// </summary>
        private UInt16 numberOfReceivedBytes;
        /// <summary>
        /// An empty string means no handset is open; IsHandsetConnected tests only this, and the
        /// detach path compares it with the removed device's path.
        /// </summary>
        private string devicePathName;
        /// <summary>
        /// Chunks are appended here; the file is deleted at construction and on every start
        /// request, so each report begins from an empty file.
        /// </summary>
        private string debugReportFile;
        private HandsetInfo localHSinfo;
        /// <summary>
        /// Gates ReceiveMailData in the worker loop; while false the loop keeps spinning without
        /// reading until it is cancelled.
        /// </summary>
        private bool USBConnected;

        public DebugReport()
        {
            this.debugReportFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\UnifiedSupportTool\\DebugReport.txt";
            this.alvovikEap = new WFF_GenericHID_Communication_Library.AlvovikEap();

            if (File.Exists(debugReportFile))
            {
                File.Delete(debugReportFile);
            }

            numberOfReceivedBytes = 0;
            devicePathName = String.Empty;

            // Must run before InitializeHid, which sets the button enabled state and status label
            // text.
            InitializeComponent();

            // Created before InitializeHid so that a handset attached right after notification
            // registration finds a worker to start.
            InitializeBackGroundWorker();

            InitializeHid(VID, PID);

            // When no device was found, the worker stays idle until the attach callback starts it.
            if (IsHandsetConnected())
            {
                USBConnected = true;
                StartBackgroundWorker();
            }
            else
            {
                USBConnected = false;
            }

        }

        /// <summary>
        /// Undoes the event subscriptions and device-notification registration made in
        /// InitializeHid and InitializeBackGroundWorker.
        /// </summary>
        ~DebugReport()
        {
            hid.unregisterForDeviceNotifications(hid.DeviceInformation.DeviceNotificationHandle);
            hid.usbEvent -= UsbEventHandlerCallback;
            worker.DoWork -= BackgroundTask;
            worker.RunWorkerCompleted -= WorkCompleted;

        }

        /// <summary>
        /// Runs on the worker thread, and the loop ends only on cancellation or an exception, which
        /// WorkCompleted then reports.
        /// </summary>
        private void BackgroundTask(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;
            Byte[] receivedMessage = null;
            bool usbEvent;

            //Send swInfoReq
            InfoReqType swInfoReq = new InfoReqType();
            swInfoReq.Primitive = RosPrimitiveType.SERIAL_FWU_INFO_REQ;
            // The reply, SERIAL_FWU_INFO_CFM, fills HSInfoLabel.
            hid.SendMail(swInfoReq, TaskIdentifier.SERIAL_FWU_TASK, typeof(InfoReqType), PROG_ID);

            while (true)
            {
                // Cancellation is only seen between receive calls, so CancelAsync takes effect
                // once the current ReceiveMailData returns.
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                // Cleared on each pass, so while disconnected a previous message is not dispatched
                // again.
                receivedMessage = null;
                if (USBConnected)
                {
                    // Wait for data from handset
                    receivedMessage = this.hid.ReceiveMailData(out usbEvent);
                }

                if (receivedMessage != null)
                {
                    // Handle received data according to command type
                    UInt16 type = BitConverter.ToUInt16(receivedMessage, 0);
                    RosPrimitiveType primitive = (RosPrimitiveType)type;

                    switch (primitive)
                    {
                        case (RosPrimitiveType.SERIAL_FWU_INFO_CFM):
                            {
                                // This mail is decoded by alvovikEap.RawDeserialize because of its
                                // variable-length tail; the others go through
                                // hid.DeserializeToMail.
                                String swInfo = HandleDebugReportInfoCfm(receivedMessage);
                                UpdateHSInfoLabel(swInfo);
                            }
                            break;

                        case (RosPrimitiveType.DEBUG_REPORT_START_CFM):
                            {
                                DebugReportStartCfmType DebugReportStartCfm = (DebugReportStartCfmType)hid.DeserializeToMail(receivedMessage, typeof(DebugReportStartCfmType));
                                HandleStartCfm(DebugReportStartCfm);
                            }
                            break;

                        case (RosPrimitiveType.DEBUG_REPORT_DATA_CFM):
                            {
                                DebugReportDataCfmType DebugReportDataCfm = (DebugReportDataCfmType)hid.DeserializeToMail(receivedMessage, typeof(DebugReportDataCfmType));
                                HandleDataCfm(DebugReportDataCfm);
                            }
                            break;
                        // Unrecognized primitives are dropped and the loop keeps reading.
                        default:
                            break;
                    }
                }
            }
        }

        private void InitializeBackGroundWorker()
        {
            worker = new BackgroundWorker();
            // Without this, CancelAsync would throw, and StopBackgroundWorker relies on it.
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += BackgroundTask;
            worker.RunWorkerCompleted += WorkCompleted;
        }

        private void StartBackgroundWorker()
        {
            // RunWorkerAsync throws if the worker is already running, so a second start request is
            // ignored instead.
            if (worker != null && !worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        private void StopBackgroundWorker()
        {
            if (worker != null && worker.WorkerSupportsCancellation == true)
            {
                // Only sets CancellationPending; BackgroundTask sees it at the top of its next
                // pass.
                worker.CancelAsync();
            }
        }

        private void WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancellation comes from a detach or application exit, which already updated the UI,
            // so nothing is done here.
            if (e.Cancelled == true)
            {

            }
            else if (e.Error != null)
            {
                // The receive loop has ended, so the handset is no longer shown as usable.
                EnableGetDebugReportButton(false);
                UpdateStatusLabel("Handset communication error: " + e.Error.Message);
            }
            else
            {

            }
        }

        /// <summary>
        /// Reads the fixed header struct, then a variable tail in this order: product,
        /// manufacturer, link date, version, branch; byteIndex advances past each field by its
        /// length taken from the header.
        /// </summary>
        public String HandleDebugReportInfoCfm(Byte[] message)
        {
            SerialFwuInfoCfmType SWInfoCfmMail = (SerialFwuInfoCfmType)alvovikEap.RawDeserialize(message, 0, typeof(SerialFwuInfoCfmType));

            //Fill HS SW info retrieved from handset 
            localHSinfo = new HandsetInfo();
            localHSinfo.iPackageSize = SWInfoCfmMail.iPackageSize;
            int byteIndex = Marshal.SizeOf(SWInfoCfmMail);
            // Reads one byte less than the field length, but byteIndex then skips the full length,
            // so the last byte of each string field is dropped.
            localHSinfo.sProduct = Encoding.ASCII.GetString(message, byteIndex, SWInfoCfmMail.iProductLength - 1);
            byteIndex += SWInfoCfmMail.iProductLength;
            localHSinfo.sManufacturer = Encoding.ASCII.GetString(message, byteIndex, SWInfoCfmMail.iManufacturerLength - 1);
            UInt32 iValueTemp = 0;
            int iValue;
            byteIndex += SWInfoCfmMail.iManufacturerLength;
            // Each link date byte becomes two hex digits and a dot, for example bytes 0x16, 0x03
            // give "16.03." with the trailing dot kept.
            for (int i = 0; i < SWInfoCfmMail.iLinkDateSize; i++)
            {
                iValueTemp = message[i + byteIndex];

                localHSinfo.LinkDate = localHSinfo.LinkDate + Convert.ToString(iValueTemp, 16).PadLeft(2, '0');
                localHSinfo.LinkDate = localHSinfo.LinkDate + ".";
            }
            iValueTemp = 0;
            iValue = 0;
            byteIndex += SWInfoCfmMail.iLinkDateSize;
            for (int i = 0; i < SWInfoCfmMail.iVersionSize; i++)
            {
                // Bytes are combined least significant first, for example 0x34, 0x12 give 0x1234,
                // which is shown as "0x1234".
                iValueTemp |= (UInt32)message[i + byteIndex] << (8 * i);
            }
            iValue = (int)iValueTemp;
            // X4 pads to at least four hex digits, so 0x12 shows as "0x0012".
            localHSinfo.Version = "0x" + iValue.ToString("X4");
            iValueTemp = 0;
            iValue = 0;
            byteIndex += SWInfoCfmMail.iVersionSize;
            for (int i = 0; i < SWInfoCfmMail.iBranchSize; i++)
            {
                iValueTemp |= (UInt32)message[i + byteIndex] << (8 * i);
            }
            iValue = (int)iValueTemp;
            localHSinfo.Branch = "0x" + iValue.ToString("X4");



            String text = "Device\t\t:  " + localHSinfo.sProduct + Environment.NewLine
                    + "SW version\t:  " + localHSinfo.Version + Environment.NewLine
                    + "SW branch\t:  " + localHSinfo.Branch;

            return text;
        }

        private void InitializeHid(UInt16 vid, UInt16 pid)
        {
            hid = new WFF_GenericHID_Communication_Library.Hid(vid, pid);
            hid.Name = "Debug Report Hid";

            // Only the first listed device is used, even when several match VID and PID.
            List<WFF_GenericHID_Communication_Library.WFF_GenericHID_Communication_Library.deviceInformationStructure> deviceInformationList = hid.listHidDevices();

            if (deviceInformationList.Any())
            {
                hid.DeviceInformation = deviceInformationList.First();
                devicePathName = hid.DeviceInformation.devicePathName;
                hid.OpenReadAndWriteHandles();
                EnableGetDebugReportButton(true);

                UpdateStatusLabel("Handset connected (SerialNo: " + hid.DeviceInformation.serialNumber.ToUpper() + ")");
            }
            else
            {
                EnableGetDebugReportButton(false);
                UpdateStatusLabel("No handsets found");
            }

            // The handler and notification registration are set up even when no device was found,
            // so a later attach is still caught.
            hid.usbEvent += new WFF_GenericHID_Communication_Library.WFF_GenericHID_Communication_Library.usbEventsHandler(UsbEventHandlerCallback);

            hid.registerForDeviceNotifications(hid.Handle);

        }

        /// <summary>
        /// An attach is acted on only when no device is open, so a second handset is ignored; a
        /// detach is acted on only when its path matches the open device.
        /// </summary>
        private void UsbEventHandlerCallback(Object o, WFF_GenericHID_Communication_Library.WFF_GenericHID_Communication_Library.UsbEventArgs e)
        {
            var info = e.Info;
            if (info.deviceAttached)
            {
                if (!IsHandsetConnected())
                {
                    hid.DeviceInformation = info;
                    devicePathName = hid.DeviceInformation.devicePathName;
                    hid.OpenReadAndWriteHandles();
                    UpdateStatusLabel("Handset connected (SerialNo: " + info.serialNumber.ToUpper() + ")");
                    EnableGetDebugReportButton(true);
                    // The worker starts before USBConnected is set, and until then its loop just
                    // skips reading; a newly started worker also sends its own info request, and
                    // each reply only rewrites the label.
                    StartBackgroundWorker();
                    USBConnected = true;
                    HSInfoLabel.Visible = true;

                    //Send swInfoReq                    
                    InfoReqType swInfoReq = new InfoReqType();
                    swInfoReq.Primitive = RosPrimitiveType.SERIAL_FWU_INFO_REQ;
                    hid.SendMail(swInfoReq, TaskIdentifier.SERIAL_FWU_TASK, typeof(InfoReqType), PROG_ID);


                }
            }
            else
            {
                // If removed handset was active then show empty state on gui
                if (devicePathName == info.devicePathName)
                {
                    // Teardown order: the button is disabled and the flag cleared so the loop
                    // stops reading, the worker is cancelled, pending I/O is cancelled, and only
                    // then are the handles closed.
                    EnableGetDebugReportButton(false);
                    UpdateStatusLabel("Handset disconnected");
                    USBConnected = false;
                    StopBackgroundWorker();
                    hid.CancelRead();
                    hid.CancelWrite();
                    hid.Cancelhid();
                    hid.CloseReadHandle();
                    hid.CloseWriteHandle();
                    hid.CloseHidHandle();
                    // Clearing the path makes IsHandsetConnected false, which lets the next attach
                    // be accepted.
                    devicePathName = String.Empty;
                    HSInfoLabel.Visible = false;
                }
            }
        }

        private void timerStartCfmTimeoutCallback(Object sender, EventArgs e)
        {
        }

        private void timerDataCfmTimeoutCallback(Object sender, EventArgs e)
        {
        }

        private Boolean HandleStartCfm(DebugReportStartCfmType mail)
        {
            Boolean succeeded = false;

            // Only RSS_SUCCESS starts the transfer. Any other status sends no data request, so nothing
            // more arrives for this report.
            if (mail.Status == RsStatusType.RSS_SUCCESS)
            {
                // Reset received bytes counter 
                numberOfReceivedBytes = 0;

                // The first data request always asks from offset 0.
                SendDataReq(numberOfReceivedBytes);
                succeeded = true;
            }

            return succeeded;
        }

        private Boolean HandleDataCfm(DebugReportDataCfmType mail)
        {
            Boolean succeeded = false;

            // The whole 256-byte buffer is decoded as UTF-16, two bytes per character, giving 128
            // characters per chunk whatever RemainingBytes says.
            String debugReportString = Encoding.Unicode.GetString(mail.PartOfDebugReportFile, 0, mail.PartOfDebugReportFile.Length);
            numberOfReceivedBytes += (ushort)mail.PartOfDebugReportFile.Length;

            DebugReportFinishReqType finishReq = new DebugReportFinishReqType();
            // The chunk is written before the next step, so the last chunk is already in the file
            // when GetDebugReportData reads it back.
            StoreDebugReportData(debugReportString);

            if (mail.RemainingBytes > 0)
            {
                // Get more
                SendDataReq(numberOfReceivedBytes);
            }
            else
            {
                // All data received send response and close the file
                finishReq.Primitive = RosPrimitiveType.DEBUG_REPORT_FINISH_REQ;
                hid.SendMail(finishReq, TaskIdentifier.DEBUG_REPORT_TASK, typeof(DebugReportFinishReqType), PROG_ID);

                // This runs on the worker thread, so the text box is normally set through
                // BeginInvoke on the UI thread.
                if (textBoxDebugReport.InvokeRequired)
                {
                    this.BeginInvoke((Action)(() => { textBoxDebugReport.Text = GetDebugReportData(); }));
                }
                else
                {
                    textBoxDebugReport.Text = GetDebugReportData();
                }   
            }

            return succeeded;
        }

        private Boolean SendStartReq()
        {
            // Removing the old file keeps a new report from being appended to the previous one.
            if (File.Exists(debugReportFile))
            {
                File.Delete(debugReportFile);
            }

            DebugReportStartReqType DebugReportStartReq = new DebugReportStartReqType();

            DebugReportStartReq.Primitive = RosPrimitiveType.DEBUG_REPORT_START_REQ;
            hid.SendMail(DebugReportStartReq, TaskIdentifier.DEBUG_REPORT_TASK, typeof(DebugReportStartReqType), PROG_ID);

            Boolean succeeded = false;

            return succeeded;
        }


        private Boolean SendDataReq(ushort index)
        {
            DebugReportDataReqType DebugReportDataReq = new DebugReportDataReqType();

            DebugReportDataReq.Primitive = RosPrimitiveType.DEBUG_REPORT_DATA_REQ;
            // Tells the handset how many bytes have arrived, so it can send the next chunk from
            // that offset.
            DebugReportDataReq.NumberOfReceivedBytes = index;
            hid.SendMail(DebugReportDataReq, TaskIdentifier.DEBUG_REPORT_TASK, typeof(DebugReportDataReqType), PROG_ID);

            Boolean succeeded = false;

            return succeeded;
        }

        private void StoreDebugReportData(String data)
        {


            // Each chunk opens the file in append mode; Encoding.Unicode writes its byte-order
            // mark only when the file is empty, and ReadAllText reads it back with the same
            // encoding.
            using (StreamWriter outputFile = new StreamWriter(debugReportFile, true, System.Text.Encoding.Unicode))
                outputFile.Write(data);
        }

        private String GetDebugReportData()
        {
            String debugReportData = null;

            try
            {
                debugReportData = System.IO.File.ReadAllText(debugReportFile, Encoding.Unicode);
            }
            catch (FileNotFoundException)
            {
                // After this message the method returns null.
                MessageBox.Show("Debug Report - Data not found");
            }

            return debugReportData;
        }

        private Boolean IsHandsetConnected()
        {
            // Only the device path is checked, not the USBConnected flag.
            return (devicePathName != String.Empty);
        }

        private void EnableGetDebugReportButton(Boolean enabled)
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke queues the change and returns at once, so the worker is never
                // blocked on the UI thread.
                this.BeginInvoke((Action)(() => { btn_GetDebugReport.Enabled = enabled; }));
                return;
            }

            btn_GetDebugReport.Enabled = enabled;
        }

        private void UpdateStatusLabel(String text)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((Action)(() => { StatusLabel.Text = text; }));
                return;
            }

            StatusLabel.Text = text;
        }

        private void UpdateHSInfoLabel(String text)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((Action)(() => { HSInfoLabel.Text = text; }));
                return;
            }

            HSInfoLabel.Text = text;
        }

        private void DebugReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing this window ends the whole application.
            Application.Exit();

        }

        /// <summary>
        /// Cancels the worker; its signature matches an application-exit event handler.
        /// </summary>
        public void OnApplicationExit(Object sender, EventArgs e)
        {
            StopBackgroundWorker();
        }

        private void btn_GetDebugReport_Click(object sender, EventArgs e)
        {
            SendStartReq();
        }

        private void btn_CopyToClipboard_Click(object sender, EventArgs e)
        {
            // Clipboard.SetText throws on an empty string, so an empty text box is skipped.
            if (textBoxDebugReport.Text != String.Empty)
            {
                Clipboard.SetText(textBoxDebugReport.Text);
            }
        }

        private void btn_SendAsEmail_Click(object sender, EventArgs e)
        {
            // Needs both shown text and the report file, because the file is attached and the text
            // is put in the body.
            if ((textBoxDebugReport.Text != String.Empty) && (File.Exists(debugReportFile)))
            {
                // Show email client
                MailMessage mail = new MailMessage();
                mail.From = new MailAddress("someone@yourdomain.com");
                mail.Subject = "Debug Report";
                mail.Body = "REMEMBER TO CHANGE FROM ADDRESS\r" + "\r\r\n" + textBoxDebugReport.Text;

                // The attachment is disposed when the using block ends, so MailUtility.Save has to
                // write the file inside the block.
                using (Attachment attachment = new Attachment(debugReportFile))
                {
                    mail.Attachments.Add(attachment);
                    string filename = "C://Temp/mymessage.eml";
                    MailUtility.Save(mail, filename, true);
                    // Starting a file path opens it with the program registered for .eml files.
                    System.Diagnostics.Process.Start(filename);
                }

            }
        }
    }
}
