using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FL7Library;
using FlashLoader;
using Xunit;

namespace UnifiedSupportTool.Tests
{
    public class UartTests
    {
        private static string Record(int type, int address, byte[] data)
        {
            var bytes = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
            bytes.AddRange(data);
            bytes.Add((byte)(-bytes.Sum(b => b) & 0xFF));
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>An Intel hex file of the data at 0x00010000 (extended linear address record), and its image folder.</summary>
        private static string WriteHex(byte[] data, out string images, bool badChecksum = false)
        {
            images = Path.Combine(Path.GetTempPath(), "ust-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(images);
            Environment.SetEnvironmentVariable("UST_FL7_IMAGES", images);
            var lines = new List<string> { Record(4, 0, new byte[] { 0, 1 }) };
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
                Assert.Equal(new[] { ErrorCodeType.IH_RECORD_CHECKSUM_ERROR }, errors.ToArray());
                Assert.Equal("Error: IH_RECORD_CHECKSUM_ERROR", Ui.Field<TextBox>(slot, "slotProgressInfoTextBox").Text);
                Assert.Equal(FL7Slot.HandsetStateType.HANDSET_WAITING, slot.State);
                Assert.False(File.Exists(Path.Combine(images, "COM7.img")));
            }
        }

        [Fact]
        public void UartManagerReportsDonglesOfItsVidAndPidComingAndGoing()
        {
            Environment.SetEnvironmentVariable("UST_DONGLES", @"USB\VID_10C4&PID_EA60\0001=COM5;USB\VID_10C4&PID_EA61\0002=COM6;usb\vid_10c4&pid_ea60\0003=COM9");
            var manager = new UartManager(0x10C4, 0xEA60);
            manager.Dispose();
            var added = new List<string>();
            var removed = new List<string>();
            manager.deviceAddedEvent += (s, e) => added.Add(e.Port);
            manager.deviceRemovedEvent += (s, e) => removed.Add(e.Port);
            manager.ScanComPorts();
            Assert.Equal(new[] { "COM5", "COM9" }, added);
            Environment.SetEnvironmentVariable("UST_DONGLES", @"USB\VID_10C4&PID_EA60\0003=COM9");
            manager.ScanComPorts();
            Assert.Equal(new[] { "COM5" }, removed);
            Assert.Equal(2, added.Count);
            Environment.SetEnvironmentVariable("UST_DONGLES", null);
        }
    }
}
