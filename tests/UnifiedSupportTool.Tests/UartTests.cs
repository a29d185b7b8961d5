/*
 * Tests the UART flashing slot FL7Slot and the dongle manager. Intel hex files are written into a
 * fresh folder that UST_FL7_IMAGES points at, and a completed run leaves a COM7.img there. Slots
 * are driven either by a full FL7Program call or by feeding progress events straight into their
 * FL7Class, so text, state and buttons can be checked after each event. Dongles are listed in
 * UST_DONGLES as id=port entries joined by semicolons, which tests set and clear around each scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FL7Library;
using FlashLoader;
using Xunit;
using Ev = FL7Library.FL7Class.ProgressEventType;

namespace UnifiedSupportTool.Tests
{
    public class UartTests
    {
        private static string Record(int type, int address, byte[] data)
        {
            // A record holds the length, a big-endian 16-bit address, the type and the data, then
            // a checksum byte.
            var bytes = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
            bytes.AddRange(data);
            // The checksum makes all bytes sum to zero mod 256. For example, the end record's
            // bytes 00 00 00 01 sum to 1, so the checksum is -1 & 0xFF = 0xFF, as in :00000001FF
            // below.
            bytes.Add((byte)(-bytes.Sum(b => b) & 0xFF));
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>An Intel hex file of the data at 0x00010000 (extended linear address record), and its image folder.</summary>
        private static string WriteHex(byte[] data, out string images, bool badChecksum = false)
        {
            images = Path.Combine(Path.GetTempPath(), "ust-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(images);
            Environment.SetEnvironmentVariable("UST_FL7_IMAGES", images);
            // A type 4 record with data 00 01 sets the upper 16 address bits to 0x0001, so each
            // data record's 16-bit offset is added to 0x00010000.
            var lines = new List<string> { Record(4, 0, new byte[] { 0, 1 }) };
            // Data goes out 16 bytes per record. Only the low 16 bits of the offset are written,
            // so images must stay under 64 KiB to keep addresses distinct.
            for (int offset = 0; offset < data.Length; offset += 16)
                lines.Add(Record(0, offset, data.Skip(offset).Take(16).ToArray()));
            lines.Add(":00000001FF");
            if (badChecksum)
                lines[2] = lines[2].Substring(0, lines[2].Length - 2) + "00";
            string hex = Path.Combine(images, "fw.hex");
            File.WriteAllLines(hex, lines);
            return hex;
        }

        private static FL7Slot NewSlot(string hex)
        {
            // A single config row for 8242DECT: name, baud rate, target type and two empty fields.
            // It matches the model set on the slot.
            var rows = new List<string[]> { new[] { "8242DECT", "115200", "SC14441_EXT_QSPI_FLASH_BMC", "", "" } };
            var slot = new FL7Slot("COM7", rows) { Model = "8242DECT" };
            slot.FileName = hex;
            // Boot mode would set the port from the slot's name, then open the serial port, which
            // a pseudo-terminal here cannot hold in boot mode (no RTS line).
            Ui.Field<FL7Class>(slot, "fl7").ComPort = 7;
            return slot;
        }

        [Fact]
        public void ProgrammingAGoodHexFileCompletesTheSlot()
        {
            byte[] data = FwuTests.Image(1000);
            string images;
            string hex = WriteHex(data, out images);
            using (FL7Slot slot = NewSlot(hex))
            {
                Ui.Field<FL7Class>(slot, "fl7").FL7Program(hex);
                Assert.Equal(FL7Slot.HandsetStateType.HANDSET_UPDATE_COMPLETED, slot.State);
                Assert.Equal("Update completed", Ui.Field<TextBox>(slot, "slotProgressInfoTextBox").Text);
                Assert.Equal("Completed", FwuTests.Result(Ui.Field<SlotStatusFinal>(slot, "slotStatusFinal")));
                // The completed run writes the image under the port's name, equal byte for byte to
                // the hex file's data.
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(images, "COM7.img")));
            }
        }

        [Fact]
        public void ABrokenHexFileShowsItsErrorAndTheSlotWaits()
        {
            string images;
            string hex = WriteHex(FwuTests.Image(100), out images, badChecksum: true);
            using (FL7Slot slot = NewSlot(hex))
            {
                var errors = new List<ErrorCodeType>();
                FL7Class fl7 = Ui.Field<FL7Class>(slot, "fl7");
                fl7.ErrorEvent += (s, e) => errors.Add(e.Error);
                fl7.FL7Program(hex);
                // The checksum error is raised exactly once through ErrorEvent and shown as text.
                // The slot returns to waiting with no image written.
                Assert.Equal(new[] { ErrorCodeType.IH_RECORD_CHECKSUM_ERROR }, errors.ToArray());
                Assert.Equal("Error: IH_RECORD_CHECKSUM_ERROR", Ui.Field<TextBox>(slot, "slotProgressInfoTextBox").Text);
                Assert.Equal(FL7Slot.HandsetStateType.HANDSET_WAITING, slot.State);
                Assert.False(File.Exists(Path.Combine(images, "COM7.img")));
            }
        }

        /// <summary>Raises the library's progress events on the slot, as its callback does.</summary>
        private static void Raise(FL7Slot slot, params Ev[] events)
        {
            // Events are raised one call each, in the order given, so a sequence reproduces the
            // steps of a run.
            foreach (Ev e in events)
                Ui.Field<FL7Class>(slot, "fl7").OnProgressEvent(new FL7Class.ProgressEventMessageType { ProgressInd = new FL7Class.ProgressIndType { Event = e } });
        }

        private static void RaiseError(FL7Slot slot)
        {
            Ui.Field<FL7Class>(slot, "fl7").OnProgressEvent(new FL7Class.ProgressEventMessageType { ProgressErrorCodeInd = new FL7Class.ProgressErrorCodeIndType { Event = Ev.ERROR_CODE_PROGRESS_EVENT, ErrorCode = ErrorCodeType.IH_SYNTAX_ERROR } });
        }

        [Fact]
        public void ARunThatEndsWithoutCompletingLeavesBootModeReady()
        {
            string images;
            string hex = WriteHex(FwuTests.Image(100), out images);
            using (FL7Slot ended = NewSlot(hex), notInBootMode = NewSlot(hex), crcError = NewSlot(hex), eraseError = NewSlot(hex), startError = NewSlot(hex))
            {
                // THREAD_BEGIN disables boot mode while a run is going. Each way a run can end
                // without completing must re-enable it: a plain end, a target not in boot mode, or
                // a CRC32 error.
                Raise(ended, Ev.THREAD_BEGIN_EVENT);
                Assert.False(Ui.Field<Button>(ended, "bootModeButton").Enabled);
                Raise(ended, Ev.THREAD_END_EVENT);
                Raise(notInBootMode, Ev.THREAD_BEGIN_EVENT, Ev.BEGIN_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT, Ev.TARGET_NOT_BOOT_MODE_PROGRESS_EVENT);
                Assert.Equal("Remove handset from charger", Ui.Field<TextBox>(notInBootMode, "slotProgressInfoTextBox").Text);
                Raise(crcError, Ev.THREAD_BEGIN_EVENT, Ev.END_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT, Ev.END_ERASE_PROGRESS_EVENT, Ev.CRC32_ERROR_PROGRESS_EVENT, Ev.THREAD_END_EVENT);
                Assert.Equal("Failed", FwuTests.Result(Ui.Field<SlotStatusFinal>(crcError, "slotStatusFinal")));
                foreach (FL7Slot slot in new[] { ended, notInBootMode, crcError })
                    Assert.True(Ui.Field<Button>(slot, "bootModeButton").Enabled);

                // An error stops the erase and no-response timers, so its text stays.
                Raise(eraseError, Ev.THREAD_BEGIN_EVENT, Ev.END_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT, Ev.BEGIN_ERASE_PROGRESS_EVENT);
                RaiseError(eraseError);
                // Start is enabled by hand so the click can run. The click must disable it again
                // before the error arrives.
                Ui.Field<Button>(startError, "slotStartButton").Enabled = true;
                Ui.Field<Button>(startError, "slotStartButton").PerformClick();
                Assert.False(Ui.Field<Button>(startError, "slotStartButton").Enabled);
                RaiseError(startError);
                // Idles 3.5 s so a timer left running would have had time to replace the error
                // text.
                Ui.WaitFor(() => false, 3500);
                Assert.Equal("Error: IH_SYNTAX_ERROR", Ui.Field<TextBox>(eraseError, "slotProgressInfoTextBox").Text);
                Assert.Equal("Error: IH_SYNTAX_ERROR", Ui.Field<TextBox>(startError, "slotProgressInfoTextBox").Text);
            }
        }

        [Fact]
        public void BootModeOnAPortThatCannotBeOpenedKeepsStartOff()
        {
            string images;
            using (FL7Slot slot = NewSlot(WriteHex(FwuTests.Image(100), out images)))
            {
                // Opening the port fails here, so the slot shows the dongle message, leaves Start
                // disabled and lets boot mode be tried again.
                Ui.Field<Button>(slot, "bootModeButton").PerformClick();
                Assert.Equal("Please remove dongle and try again", Ui.Field<TextBox>(slot, "slotProgressInfoTextBox").Text);
                Assert.False(Ui.Field<Button>(slot, "slotStartButton").Enabled);
                Assert.True(Ui.Field<Button>(slot, "bootModeButton").Enabled);
            }
        }

        [Fact]
        public void EachDongleGetsASlotUntilTheScreenIsClosed()
        {
            AppData.Install();
            Ui.NewHandsetFolder();
            // One dongle on COM5 is listed before the form opens, so a slot is created for it and
            // numbered 1.
            Environment.SetEnvironmentVariable("UST_DONGLES", @"USB\VID_10C4&PID_EA60\0001=COM5");
            var form = new BRIDATIA.MainForm("", "");
            form.Show();
            var slots = Ui.Field<Dictionary<string, object>>(form, "connectedDevices");
            Assert.True(Ui.WaitFor(() => slots.Count == 1));
            Assert.Equal("1", ((FL7Slot)slots["COM5"]).SlotNumberLabel);
            FwuTests.Release(form);
            // After Release, a second dongle is listed and 2.5 s pass. The same dictionary must
            // still hold one slot, so a closed screen adds none.
            Environment.SetEnvironmentVariable("UST_DONGLES", @"USB\VID_10C4&PID_EA60\0001=COM5;USB\VID_10C4&PID_EA60\0002=COM6");
            Ui.WaitFor(() => false, 2500);
            // Cleared so later tests and child processes see no dongles.
            Environment.SetEnvironmentVariable("UST_DONGLES", null);
            Assert.Single(slots);
        }

        [Fact]
        public void UartManagerReportsDonglesOfItsVidAndPidComingAndGoing()
        {
            // The first entry matches the manager's VID and PID. The second differs only in PID,
            // and the third matches only when case is ignored.
            Environment.SetEnvironmentVariable("UST_DONGLES", @"USB\VID_10C4&PID_EA60\0001=COM5;USB\VID_10C4&PID_EA61\0002=COM6;usb\vid_10c4&pid_ea60\0003=COM9");
            var manager = new UartManager(0x10C4, 0xEA60);
            // The manager is disposed before any handler is attached. The scans below are called
            // directly and must still raise events.
            manager.Dispose();
            var added = new List<string>();
            var removed = new List<string>();
            manager.deviceAddedEvent += (s, e) => added.Add(e.Port);
            manager.deviceRemovedEvent += (s, e) => removed.Add(e.Port);
            manager.ScanComPorts();
            // COM5 and COM9 are added, so the id match ignores case. COM6, with the other PID, is
            // skipped.
            Assert.Equal(new[] { "COM5", "COM9" }, added);
            Environment.SetEnvironmentVariable("UST_DONGLES", @"USB\VID_10C4&PID_EA60\0003=COM9");
            manager.ScanComPorts();
            // With COM5 gone from the list, the next scan reports it removed. COM9 is already
            // known and is not added again, so added stays at two.
            Assert.Equal(new[] { "COM5" }, removed);
            Assert.Equal(2, added.Count);
            Environment.SetEnvironmentVariable("UST_DONGLES", null);
        }
    }
}
