/*
 * Wraps the base HID library for one device picked by vendor and product id; callers fill or read
 * fixed buffers through properties around the calls: single writes send the 63-byte buffer,
 * multiple writes send the 567-byte buffer as 9 reports, and multiple reads fill the input buffer.
 */
using System;

namespace BRIDATIA
{
    public class Hid : WFF_GenericHID_Communication_Library.WFF_GenericHID_Communication_Library
    {
        private byte[] outputBuffer = new byte[63];
        private byte[] inputBuffer = new byte[126];
        private byte[] outputBuffer2 = new byte[567]; //9x63

        public Hid(int vid, int pid) : base(vid, pid)
        {

        }

        public byte[] OutputBuffer
        {
            get
            {
                return outputBuffer;
            }
            set
            {
                // Copies into the existing 63-byte array, so a longer value throws and a shorter
                // one leaves the tail bytes as they were.
                value.CopyTo(outputBuffer, 0);
            }
        }

        public byte[] OutputBuffer2
        {
            get
            {
                return outputBuffer2;
            }
            set
            {
                value.CopyTo(outputBuffer2, 0);
            }
        }

        public byte[] InputBuffer
        {
            get
            {
                return inputBuffer;
            }
            set
            {
                // Replaces the array itself, unlike the output setters, which copy.
                inputBuffer = value;
            }
        }

        public bool WriteSingleReport()
        {
            return base.writeSingleReportToDevice(outputBuffer);            
        }

        public bool ReadSingleReport(ref byte[] buf)
        {
            return base.readSingleReportFromDevice(ref buf);
        }

        public bool ReadMultipleReports(int numberOfReports)
        {
            return base.readMultipleReportsFromDevice(ref inputBuffer, numberOfReports);
        }

        public bool WriteMultipleReport()
        {
            return base.writeMultipleReportsToDevice(outputBuffer2, 9);
        }
    }
}
