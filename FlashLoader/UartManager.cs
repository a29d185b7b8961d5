using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace FlashLoader
{
    public class UartManager
    {
        private ushort vid;              // vendor ID
        private ushort pid;              // product ID
        private String hardwareId;       // hardware ID e.g. USB\\VID_2B7E&PID_2101

        private int numberOfSlots;
        private List<string> comPortList;       // port name list e.g. comX

        private System.Timers.Timer comPortTimer;

        public class DeviceAddedEventArgs : EventArgs
        {
            public string Port;
        }

        public class DeviceRemovedEventArgs : EventArgs
        {
            public string Port;
        }

        public delegate void deviceAddedEventsHandler(object sender, DeviceAddedEventArgs e);
        public delegate void deviceRemovedEventsHandler(object sender, DeviceRemovedEventArgs e);

        public event deviceAddedEventsHandler deviceAddedEvent;
        public event deviceRemovedEventsHandler deviceRemovedEvent;

        public UartManager(ushort Vid, ushort Pid)
        {
            vid = Vid;
            pid = Pid;
            // X4 writes four uppercase hex digits padded with zeros, so Vid 0x2B7E and Pid 0x2101
            // give USB\VID_2B7E&PID_2101. This prefix is matched against each port's instance
            // name.
            hardwareId = "USB\\VID_" + String.Format("{0:X4}", vid) + "&PID_" + String.Format("{0:X4}", pid);

            numberOfSlots = 0;
            comPortList = new List<string>();

            comPortTimer = new System.Timers.Timer();
            comPortTimer.Elapsed += new System.Timers.ElapsedEventHandler(comPortTimer_Tick);
            // Scans repeat every 2000 ms, because the timer's AutoReset stays at its default of
            // true.
            comPortTimer.Interval = 2000;
            comPortTimer.Enabled = true;
            comPortTimer.Start();
        }

        /// <summary>
        /// This function scans for available port based on hardware ID and updates the port list to UI
        /// </summary>
        public void ScanComPorts()
        {
            List<String> list;
            // The timer's scans and a direct call share the port list, so one scan runs at a time.
            lock (comPortList)
            {
                // Find available Com ports
                list = FindComPorts();

                UpdateComPortList(list);
            }
        }

        /// <summary>
        /// This function finds out the available Com ports in the system, and search for Com port
        /// hardware ID for deciding if the port is used or not.
        /// </summary>
        /// <returns>names of the ports whose hardware Id matches.</returns>
        private List<string> FindComPorts()
        {
            List<string> portNames = new List<string>();
            string port = string.Empty;

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSSerial_PortName"))
                using (ManagementObjectCollection ports = searcher.Get())
                foreach (ManagementObject portObject in ports)
                {
                    port = portObject["InstanceName"].ToString();
                    // The length check comes first so that Substring cannot throw on instance
                    // names shorter than the prefix. Hex letters are compared without regard to
                    // case.
                    if (port.Length >= hardwareId.Length && port.Substring(0, hardwareId.Length).Equals(hardwareId, StringComparison.OrdinalIgnoreCase))
                    {
                        portNames.Add(portObject["PortName"].ToString());                        
                    }                    
                    portObject.Dispose();
                }
            }
            catch (ManagementException e)
            {
                // An unsupported WMI class gives an empty list. Any other ManagementException
                // keeps the ports of the last scan, so a failed query reports no change.
                if (e.ErrorCode == ManagementStatus.NotSupported)
                {
                    portNames.Clear();
                }
                else
                {
                    portNames = new List<string>(comPortList);
                }
            }

            return (portNames);
        }

        private void UpdateComPortList(List<string> list)
        {
            if (list.Count == 0 && list == null)
            {
                return;
            }

            // Except also drops duplicates, so a port reported twice is added and announced only
            // once.
            var newPortAdded = list.Except(comPortList);
            foreach (var port in newPortAdded)
            {
                numberOfSlots++;
                comPortList.Add(port);
                OnDeviceAddedEvent(port);
            }

            var removedPorts = comPortList.Except(list);
            // Except is lazy over comPortList, so it is copied first. Removing from the list while
            // enumerating it would throw InvalidOperationException.
            foreach (var port in removedPorts.ToList())
            {
                comPortList.Remove(port);
                OnDeviceRemovedEvent(port);
            }
        }

        public void Dispose()
        {
            comPortTimer.Dispose();
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread, so subscribers receive the added and removed
        /// events on that thread, not the caller's.
        /// </summary>
        private void comPortTimer_Tick(object sender, EventArgs e)
        {
            if (comPortTimer.Enabled == false)
            {
                return;
            }

            ScanComPorts();
        }
        /// <summary>
        /// This function raises the device added event with the port name.
        /// </summary>
        /// <param name="port"></param>
        private void OnDeviceAddedEvent(string port)
        {
            // The event is null while nothing is subscribed, and then no notice is raised.
            if (deviceAddedEvent != null)
            {
                deviceAddedEvent(this, new DeviceAddedEventArgs { Port = port });
            }
        }

        /// <summary>
        /// This function raises the device removed event with the port name.
        /// </summary>
        /// <param name="port"></param>
        private void OnDeviceRemovedEvent(string port)
        {
            if (deviceRemovedEvent != null)
            {
                deviceRemovedEvent(this, new DeviceRemovedEventArgs { Port = port });
            }
        }
    }
}
