// Stand-in for the outside USB HID library WFF_GenericHID_Communication_Library: only the members
// the program calls. Its devices are the simulated handsets of SimulatedHandset.cs, found in the
// folder that the environment variable UST_HANDSETS names; a handset file added or removed there
// is an attach or a detach.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace WFF_GenericHID_Communication_Library
{
    public class WFF_GenericHID_Communication_Library : Control
    {
        public struct deviceInformationStructure
        {
            public string devicePathName;
            public string serialNumber;
            public bool deviceAttached;
            public IntPtr DeviceNotificationHandle;
        }

        public class UsbEventArgs : EventArgs
        {
            public deviceInformationStructure Info;
        }

        public delegate void usbEventsHandler(object sender, UsbEventArgs e);

        /// <summary>Raised on the thread that registered for notifications.</summary>
        public event usbEventsHandler usbEvent;

        public deviceInformationStructure DeviceInformation;

        private readonly int vid;
        private readonly int pid;
        private readonly string folder = SimulatedHandset.Folder;
        private SimulatedHandset device;
        private volatile bool readOpen, writeOpen;
        private System.Windows.Forms.Timer watcher;
        private List<deviceInformationStructure> known;

        public WFF_GenericHID_Communication_Library(int vid, int pid)
        {
            this.vid = vid;
            this.pid = pid;
        }

        public List<deviceInformationStructure> listHidDevices()
        {
            return SimulatedHandset.List(folder, vid, pid).Select(h => new deviceInformationStructure
            {
                devicePathName = h.Path, serialNumber = h.Serial, deviceAttached = true
            }).ToList();
        }

        public bool OpenReadAndWriteHandles()
        {
            if (DeviceInformation.devicePathName == null || !SimulatedHandset.Attached(DeviceInformation.devicePathName))
                return false;
            device = SimulatedHandset.Open(DeviceInformation.devicePathName);
            readOpen = writeOpen = true;
            return true;
        }

        public void CloseReadHandle() { readOpen = false; }
        public void CloseWriteHandle() { writeOpen = false; }
        public void CloseHidHandle() { readOpen = writeOpen = false; }
        public void CancelRead() { readOpen = false; }
        public void CancelWrite() { writeOpen = false; }
        public void Cancelhid() { readOpen = writeOpen = false; }

        public bool writeSingleReportToDevice(byte[] report)
        {
            return writeOpen && device.Attached() && device.Receive(report);
        }

        public bool writeMultipleReportsToDevice(byte[] reports, int count)
        {
            for (int i = 0; i < count; i++)
            {
                byte[] report = new byte[AlvovikEap.REPORT_SIZE];
                Array.Copy(reports, i * AlvovikEap.REPORT_SIZE, report, 0, AlvovikEap.REPORT_SIZE);
                if (!writeSingleReportToDevice(report))
                    return false;
            }
            return true;
        }

        /// <summary>Waits for the handset's next report; false once the handle is closed or the handset is gone.</summary>
        public bool readSingleReportFromDevice(ref byte[] report)
        {
            while (readOpen && device.Attached())
            {
                byte[] next = device.Take(50);
                if (next != null)
                {
                    Array.Copy(next, report, Math.Min(next.Length, report.Length));
                    return true;
                }
            }
            return false;
        }

        public bool readMultipleReportsFromDevice(ref byte[] reports, int count)
        {
            byte[] report = new byte[AlvovikEap.REPORT_SIZE];
            for (int i = 0; i < count; i++)
            {
                if (!readSingleReportFromDevice(ref report))
                    return false;
                Array.Copy(report, 0, reports, i * AlvovikEap.REPORT_SIZE, AlvovikEap.REPORT_SIZE);
            }
            return true;
        }

        /// <summary>Watches the handset folder from the calling (UI) thread and raises usbEvent on changes.</summary>
        public void registerForDeviceNotifications(IntPtr handle)
        {
            DeviceInformation.DeviceNotificationHandle = handle;
            known = listHidDevices();
            watcher = new System.Windows.Forms.Timer { Interval = 300 };
            watcher.Tick += (s, e) => CheckDevices();
            watcher.Start();
        }

        public void unregisterForDeviceNotifications(IntPtr handle)
        {
            if (watcher != null)
                watcher.Stop();
        }

        private void CheckDevices()
        {
            List<deviceInformationStructure> now = listHidDevices();
            List<deviceInformationStructure> gone = known.Where(k => !now.Any(n => n.devicePathName == k.devicePathName)).ToList();
            List<deviceInformationStructure> added = now.Where(n => !known.Any(k => k.devicePathName == n.devicePathName)).ToList();
            known = now;
            foreach (deviceInformationStructure info in gone)
                Raise(new deviceInformationStructure { devicePathName = info.devicePathName, serialNumber = info.serialNumber, deviceAttached = false });
            foreach (deviceInformationStructure info in added)
                Raise(info);
        }

        private void Raise(deviceInformationStructure info)
        {
            if (usbEvent != null)
                usbEvent(this, new UsbEventArgs { Info = info });
        }
    }

    /// <summary>Mail level over the HID reports: a mail is the packed bytes of a marshalled class.</summary>
    public class Hid : WFF_GenericHID_Communication_Library
    {
        private readonly AlvovikEap alvovikEap = new AlvovikEap();

        public Hid(int vid, int pid) : base(vid, pid)
        {
        }

        public bool SendMail(object mail, Enum task, Type mailType, byte progId)
        {
            byte[] frame = alvovikEap.EncodeFrame(AlvovikEap.RawSerialize(mail, mailType), Convert.ToByte(task), progId);
            return alvovikEap.SplitFrame(frame).All(writeSingleReportToDevice);
        }

        /// <summary>Waits for a whole mail; connected turns false when the handset can no longer be read.</summary>
        public byte[] ReceiveMailData(out bool connected)
        {
            byte[] report = new byte[AlvovikEap.REPORT_SIZE];
            while (readSingleReportFromDevice(ref report))
            {
                byte[] frame = alvovikEap.AssembleFrame(report);
                if (frame != null)
                {
                    connected = true;
                    return alvovikEap.DecodeFrame(frame);
                }
            }
            connected = false;
            return null;
        }

        public object DeserializeToMail(byte[] mail, Type mailType)
        {
            return alvovikEap.RawDeserialize(mail, 0, mailType);
        }
    }
}
