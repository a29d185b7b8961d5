/*
 * Drives one handset's firmware update as an exchange of mails: info request, erase, start,
 * numbered image packets, a finish request carrying the CRC16, and optionally an EEPROM reset.
 * Mails are packed sequential classes marshalled byte for byte. Several Handle methods decode a
 * confirm and send the next request themselves, so the exchange moves on from confirm to confirm.
 * Steps share LocalSettings (start address, image stream, CRC, current package, start time) and
 * LocalHSinfo (package size). Four timers repeat the info request, estimate the remaining time,
 * fill the apply bar and delay the post-loader check, writing results to the owning panel.
 */
using System;
using System.Runtime.InteropServices;
using WFF_GenericHID_Communication_Library;
using static Common.Ros;

namespace BRIDATIA
{
    /// <summary>
    /// States of one handset's update, shown by its panel.
    /// </summary>
    public enum HandsetStateType : ushort
    {
        HANDSET_WAITING,
        HANDSET_ERASING,
        HANDSET_TRANSFERING,
        HANDSET_APPLYING,
        HANDSET_UPDATE_COMPLETED,
        HANDSET_UPDATE_FAILED,
        HANDSET_RESET_EEPROM,
        HANDSET_MAX
    }

    /// <summary>
    /// How much of the handset's EEPROM goes back to defaults after an update.
    /// </summary>
    public enum EepromReset : byte
    {
        None,
        SelectiveReset,
        MasterReset
    }

    /// <summary>
    /// Pack = 1 removes padding so fields sit back to back as on the wire; the ByValArray keeps
    /// Data at a fixed MAX_PACKET_SIZE bytes in the marshalled layout whatever iLength says, and
    /// iLength tells how many of them are image bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SerialFwuPacketReqType
    {
        public RosPrimitiveType Primitive;
        public UInt32 iPackageNr;
        public UInt16 iLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FwuCommunication.MAX_PACKET_SIZE)]
        public byte[] Data = new byte[FwuCommunication.MAX_PACKET_SIZE];
    }

    /// <summary>
    /// The serial FWU engine of one handset: asks for its info, erases, starts, sends the image
    /// in packets of the handset's package size, finishes with the image's CRC16, and keeps the
    /// timers of the update. Mails are framed with AlvovikEap and written through LocalHid.
    /// </summary>
    public class FwuCommunication : IDisposable
    {
        public const int MAX_PACKET_SIZE = 256;
        private const byte PROG_ID = 1;
        /// <summary>Ticks of TimerFWUMirrorCopyProgress while the handset applies the image.</summary>
        private const int MIRROR_COPY_TICKS = 20;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SerialFwuEraseReqType
        {
            public RosPrimitiveType Primitive;
            public UInt32 iAddressStart;
            public UInt32 iLength;
        }

        /// <summary>
        /// iProgress is read as a percentage: HandleSerialFwuEraseCfm moves on only when Status is
        /// success and iProgress is 100 or more.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SerialFwuEraseCfmType
        {
            public RosPrimitiveType Primitive;
            public RsStatusType Status;
            public UInt16 iProgress;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SerialFwuStartReqType
        {
            public RosPrimitiveType Primitive;
            public UInt32 iLength;
            public UInt16 iVersion;
            public UInt16 iBranch;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SerialFwuCfmType
        {
            public RosPrimitiveType Primitive;
            public RsStatusType Status;
        }

        /// <summary>
        /// The handset names the package it wants next, so a repeated or earlier number makes
        /// SendPackage send that package again.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SerialFwuPacketCfmType
        {
            public RosPrimitiveType Primitive;
            public RsStatusType Status;
            public UInt32 iNextPackageNr;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SerialFwuFinishReqType
        {
            public RosPrimitiveType Primitive;
            public UInt16 iCrc16;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SerialFwuUiSlotInfoIndType
        {
            public RosPrimitiveType Primitive;
            public UInt16 iSlot;
            public Byte iProgress;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class HwTestReqType
        {
            public RosPrimitiveType Primitive;
            public EepromReset Reset;
        }

        private readonly PanelDevice panel;

        public FwuCommunication(Hid hid, PanelDevice panel)
        {
            this.panel = panel;
            LocalHid = hid;
            LocalHSinfo = new SerialFwuHS();
            LocalSettings = new FwuControlSettings();
            AlvovikEap = new AlvovikEap();
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so all four handlers run
            // off the UI thread; of them, only MirrorCopyTick calls Invoke itself before touching
            // a control.
            TimerInfoCommunication = new System.Timers.Timer(1000);
            TimerInfoCommunication.Elapsed += (s, e) => RequestSerialFwuInfo();
            TimerEstimateTime = new System.Timers.Timer(1000);
            TimerEstimateTime.Elapsed += (s, e) => ShowEstimatedTime();
            // Ticks every 100 ms, so MIRROR_COPY_TICKS of 20 fill the apply bar in about 2 s.
            TimerFWUMirrorCopyProgress = new System.Timers.Timer(100);
            TimerFWUMirrorCopyProgress.Elapsed += (s, e) => MirrorCopyTick();
            // AutoReset false makes this a one-shot one-second delay that calls PostLoaderDone
            // once per Start.
            TimerFwuPostLoader = new System.Timers.Timer(1000) { AutoReset = false };
            TimerFwuPostLoader.Elapsed += (s, e) => PostLoaderDone();
        }

        public Hid LocalHid { get; set; }
        public SerialFwuHS LocalHSinfo { get; set; }
        public FwuControlSettings LocalSettings { get; set; }
        public byte[] LocalFwFileBuffer { get; set; }
        public AlvovikEap AlvovikEap { get; private set; }
        public System.Timers.Timer TimerInfoCommunication { get; private set; }
        public System.Timers.Timer TimerEstimateTime { get; private set; }
        public System.Timers.Timer TimerFWUMirrorCopyProgress { get; private set; }
        public System.Timers.Timer TimerFwuPostLoader { get; private set; }
        public int MirrorCopyTickCounter { get; set; }

        private bool SendMail(object mail, TaskIdentifier task)
        {
            // The mail's raw bytes are wrapped in a frame tagged with the task and PROG_ID, then
            // split into HID reports; the first failed write returns false and the later reports
            // of that frame are not sent.
            byte[] frame = AlvovikEap.EncodeFrame(AlvovikEap.RawSerialize(mail, mail.GetType()), (byte)task, PROG_ID);
            foreach (byte[] report in AlvovikEap.SplitFrame(frame))
            {
                LocalHid.OutputBuffer = report;
                if (!LocalHid.WriteSingleReport())
                    return false;
            }
            return true;
        }

        private T Mail<T>(byte[] frame)
        {
            // Reads T from offset 0 of the frame; bytes past T's marshalled size are left for the
            // caller, as HandleSerialFwuInfoCfm does with its variable fields.
            return (T)AlvovikEap.RawDeserialize(frame, 0, typeof(T));
        }

        public void StopTimers()
        {
            TimerInfoCommunication.Stop();
            TimerEstimateTime.Stop();
            TimerFWUMirrorCopyProgress.Stop();
            TimerFwuPostLoader.Stop();
        }

        public void Dispose()
        {
            StopTimers();
            TimerInfoCommunication.Dispose();
            TimerEstimateTime.Dispose();
            TimerFWUMirrorCopyProgress.Dispose();
            TimerFwuPostLoader.Dispose();
        }

        /// <summary>Asks for the handset's info, again each second until its confirm stops the timers.</summary>
        public void RequestSerialFwuInfo()
        {
            // The timer starts before the send and its tick calls this method again, so the
            // request repeats each second until StopTimers stops it; starting an already running
            // timer changes nothing.
            TimerInfoCommunication.Start();
            SendMail(new InfoReqType { Primitive = RosPrimitiveType.SERIAL_FWU_INFO_REQ }, TaskIdentifier.SERIAL_FWU_TASK);
        }

        /// <summary>Reads the info confirm into LocalHSinfo (as 001 and 002 parse it) and returns its text for the panel.</summary>
        public string HandleSerialFwuInfoCfm(byte[] frame)
        {
            // After the fixed part come product, manufacturer, link date, version and branch, each
            // sized by a length field of the fixed part.
            SerialFwuInfoCfmType cfm = Mail<SerialFwuInfoCfmType>(frame);
            SerialFwuHS info = new SerialFwuHS();
            info.iPackageSize = cfm.iPackageSize;
            LocalSettings.iAddressStart = cfm.iAddressStart;
            int index = Marshal.SizeOf(cfm);
            // Text lengths include one terminating byte: e.g. iProductLength 6 reads five
            // characters and moves index on by 6.
            info.sProduct = System.Text.Encoding.ASCII.GetString(frame, index, cfm.iProductLength - 1);
            index += cfm.iProductLength;
            info.sManufacturer = System.Text.Encoding.ASCII.GetString(frame, index, cfm.iManufacturerLength - 1);
            index += cfm.iManufacturerLength;
            for (int i = 0; i < cfm.iLinkDateSize; i++)
                info.LinkDate += frame[index + i].ToString("x2") + ".";
            index += cfm.iLinkDateSize;
            // Little-endian: bytes 0x34 0x12 give 0x1234; X4 pads to at least four digits.
            info.Version = "0x" + LittleEndian(frame, index, cfm.iVersionSize).ToString("X4");
            index += cfm.iVersionSize;
            info.Branch = "0x" + LittleEndian(frame, index, cfm.iBranchSize).ToString("X4");
            // LocalHSinfo is swapped in only after parsing succeeds, though iAddressStart in
            // LocalSettings was already updated above.
            LocalHSinfo = info;
            return "Device\t\t:  " + info.sProduct + Environment.NewLine
                 + "SW version\t:  " + info.Version + Environment.NewLine
                 + "SW branch\t:  " + info.Branch + Environment.NewLine
                 + "Link date\t:  " + info.LinkDate;
        }

        /// <summary>
        /// Builds the value lowest byte first; size 0 returns 0.
        /// </summary>
        private static uint LittleEndian(byte[] frame, int index, int size)
        {
            uint value = 0;
            for (int i = 0; i < size; i++)
                value |= (uint)frame[index + i] << (8 * i);
            return value;
        }

        public void RequestSerialFwuErase()
        {
            // The start time is set here and again at the start confirm, so the estimate measures
            // only the transfer.
            LocalSettings.StartDateTime = DateTime.Now;
            SendMail(new SerialFwuEraseReqType { Primitive = RosPrimitiveType.SERIAL_FWU_ERASE_REQ, iAddressStart = LocalSettings.iAddressStart,
                                                 iLength = (uint)LocalSettings.memoryStream.Length }, TaskIdentifier.SERIAL_FWU_TASK);
        }

        /// <summary>Returns the erase progress (0 to 100); at 100 the transfer is started.</summary>
        public UInt16 HandleSerialFwuEraseCfm(byte[] frame)
        {
            SerialFwuEraseCfmType cfm = Mail<SerialFwuEraseCfmType>(frame);
            // Progress is returned whatever the status, so a failed erase at 40% returns 40 just
            // like a successful partial one.
            if (cfm.Status == RsStatusType.RSS_SUCCESS && cfm.iProgress >= 100)
            {
                // Convert.ToUInt16 with base 16 accepts the 0x prefix, so "0x0123" becomes 0x0123.
                SendMail(new SerialFwuStartReqType { Primitive = RosPrimitiveType.SERIAL_FWU_START_REQ, iLength = (uint)LocalSettings.memoryStream.Length,
                                                     iVersion = Convert.ToUInt16(LocalSettings.selectedFileFwVersion, 16),
                                                     iBranch = Convert.ToUInt16(LocalSettings.selectedFileFwBranch, 16) }, TaskIdentifier.SERIAL_FWU_TASK);
            }
            return cfm.iProgress;
        }

        public void HandleSerialFwuStartCfm(byte[] frame)
        {
            LocalSettings.StartDateTime = DateTime.Now;
            // The estimate timer runs only during the transfer; SendPackage stops it before the
            // finish request.
            TimerEstimateTime.Start();
            SendPackage(0);
        }

        public void HandleSerialFwuStopCfm(byte[] frame)
        {
            StopTimers();
        }

        /// <summary>Sends the package the handset asks for next, or the finish request after the last one; returns its number.</summary>
        public int HandleSerialFwuPackageCfm(byte[] frame)
        {
            SerialFwuPacketCfmType cfm = Mail<SerialFwuPacketCfmType>(frame);
            SendPackage(cfm.iNextPackageNr);
            return (int)cfm.iNextPackageNr;
        }

        private void SendPackage(uint packageNr)
        {
            // A packet holds at most 256 bytes, so a handset package size of 512 still gives
            // 256-byte packets.
            int size = Math.Min((int)LocalHSinfo.iPackageSize, MAX_PACKET_SIZE);
            // Computed in long, e.g. package 10 at 200 bytes starts at byte 2000.
            long offset = (long)packageNr * size;
            LocalSettings.iPackageNr = packageNr;
            // Once the offset reaches the image end, the finish request goes instead of a packet:
            // a 1000-byte image at 256 bytes finishes when package 4 (offset 1024) is asked for.
            if (offset >= LocalSettings.memoryStream.Length)
            {
                TimerEstimateTime.Stop();
                SendMail(new SerialFwuFinishReqType { Primitive = RosPrimitiveType.SERIAL_FWU_FINISH_REQ, iCrc16 = LocalSettings.iFwuCrc16 }, TaskIdentifier.SERIAL_FWU_TASK);
                return;
            }
            SerialFwuPacketReqType packet = new SerialFwuPacketReqType();
            packet.Primitive = RosPrimitiveType.SERIAL_FWU_PACKET_REQ;
            packet.iPackageNr = packageNr;
            // The last packet is shorter: in that example package 3 carries 1000 - 768 = 232
            // bytes.
            packet.iLength = (UInt16)Math.Min(size, LocalSettings.memoryStream.Length - offset);
            LocalSettings.memoryStream.Position = offset;
            LocalSettings.memoryStream.Read(packet.Data, 0, packet.iLength);
            LocalSettings.LastTxPackage = packet;
            SendMail(packet, TaskIdentifier.SERIAL_FWU_TASK);
        }

        /// <summary>Returns the finish status: RSS_SUCCESS when the handset's CRC16 matched, RSS_CRC when not.</summary>
        public byte HandleSerialFwuFinishCfm(byte[] frame)
        {
            return (byte)Mail<SerialFwuCfmType>(frame).Status;
        }

        /// <summary>Shows the slot number and the progress on the handset's own display.</summary>
        public void HandleSerialFwuUiSlotInfoInd(UInt16 slot, int percent)
        {
            SendMail(new SerialFwuUiSlotInfoIndType { Primitive = RosPrimitiveType.SERIAL_FWU_UI_SLOT_INFO_IND, iSlot = slot, iProgress = (byte)percent }, TaskIdentifier.SERIAL_FWU_TASK);
        }

        public void HandleSerialFwuUiSlotInfoReq(UInt16 slot, int percent)
        {
            HandleSerialFwuUiSlotInfoInd(slot, percent);
        }

        /// <summary>Asks the handset, through its HW test task, to set its EEPROM back to defaults.</summary>
        public void RequestResetEepromToDefaultLevel(EepromReset reset)
        {
            SendMail(new HwTestReqType { Primitive = RosPrimitiveType.ALVOVIK_EAP_HW_TEST_REQ, Reset = reset }, TaskIdentifier.ALVOVIK_EAI_TASK);
        }

        /// <summary>The EEPROM reset is done: the update is completed, shown with the next info.</summary>
        public void HandleProdTestCfm(byte[] frame)
        {
            // Completion is set first, so the panel shows it while the new info is being
            // requested.
            panel.State = HandsetStateType.HANDSET_UPDATE_COMPLETED;
            RequestSerialFwuInfo();
        }

        /// <summary>Waits for the post loader to copy the image, then asks for the new info.</summary>
        public void GetFwuPostLoaderStatusReq()
        {
            TimerFwuPostLoader.Start();
        }

        private void PostLoaderDone()
        {
            panel.UpdateInProgress = false;
            panel.State = HandsetStateType.HANDSET_WAITING;
            RequestSerialFwuInfo();
        }

        /// <summary>The handset copies the new image into place; after that it answers info with its new version.</summary>
        private void MirrorCopyTick()
        {
            MirrorCopyTickCounter++;
            // Invoke runs the bar update on the UI thread; e.g. tick 7 shows 7 × 100 / 20 = 35%.
            panel.PanelStatusProgress.Invoke(new Action(() => panel.PanelStatusProgress.SetProgressValue(Math.Min(100, MirrorCopyTickCounter * 100 / MIRROR_COPY_TICKS))));
            // At tick 20 the timer stops and one info request reads the handset's state again.
            if (MirrorCopyTickCounter >= MIRROR_COPY_TICKS)
            {
                TimerFWUMirrorCopyProgress.Stop();
                RequestSerialFwuInfo();
            }
        }

        private void ShowEstimatedTime()
        {
            // The package count rounds up, e.g. 1000 bytes at 256 gives 4; Max keeps a zero
            // package size from dividing by zero.
            long total = (LocalSettings.memoryStream.Length + LocalHSinfo.iPackageSize - 1) / Math.Max((int)LocalHSinfo.iPackageSize, 1);
            double elapsed = (DateTime.Now - LocalSettings.StartDateTime).TotalSeconds;
            // Remaining time scales elapsed seconds by packages left per package done, e.g. 30 s
            // after 100 of 400 gives 30 × 300 / 100 = 90 s; nothing is shown before package 1,
            // avoiding a division by zero.
            if (LocalSettings.iPackageNr > 0)
                panel.TextBoxProgressInfoText = "Remaining: " + (int)(elapsed * (total - LocalSettings.iPackageNr) / LocalSettings.iPackageNr) + " s";
        }
    }
}
