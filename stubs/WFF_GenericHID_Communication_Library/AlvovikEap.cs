// Stand-in for the outside HID library's framing (AlvovikEap): a frame is task id, program id,
// mail length (2 bytes, little-endian) and the mail; it travels in 63-byte reports whose first
// byte counts the frame bytes that follow in that report.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WFF_GenericHID_Communication_Library
{
    public class AlvovikEap
    {
        public const int REPORT_SIZE = 63;
        public const int HEADER_SIZE = 4;
        private readonly List<byte> pending = new List<byte>();

        public static byte[] RawSerialize(object mail, Type mailType)
        {
            byte[] bytes = new byte[Marshal.SizeOf(mailType)];
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.StructureToPtr(mail, ptr, false);
                Marshal.Copy(ptr, bytes, 0, bytes.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }

        /// <summary>Builds an object of mailType from the bytes at offset; missing bytes read as zero.</summary>
        public object RawDeserialize(byte[] data, int offset, Type mailType)
        {
            int size = Marshal.SizeOf(mailType);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(new byte[size], 0, ptr, size);
                Marshal.Copy(data, offset, ptr, Math.Min(size, data.Length - offset));
                return Marshal.PtrToStructure(ptr, mailType);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public byte[] EncodeFrame(byte[] mail, byte task, byte progId)
        {
            byte[] frame = new byte[HEADER_SIZE + mail.Length];
            frame[0] = task;
            frame[1] = progId;
            frame[2] = (byte)mail.Length;
            frame[3] = (byte)(mail.Length >> 8);
            mail.CopyTo(frame, HEADER_SIZE);
            return frame;
        }

        public List<byte[]> SplitFrame(byte[] frame)
        {
            List<byte[]> reports = new List<byte[]>();
            for (int offset = 0; offset < frame.Length; offset += REPORT_SIZE - 1)
            {
                byte[] report = new byte[REPORT_SIZE];
                report[0] = (byte)Math.Min(REPORT_SIZE - 1, frame.Length - offset);
                Array.Copy(frame, offset, report, 1, report[0]);
                reports.Add(report);
            }
            return reports;
        }

        /// <summary>Adds one report; returns the whole frame once its last report is in, else null.</summary>
        public byte[] AssembleFrame(byte[] report)
        {
            for (int i = 1; i <= Math.Min((int)report[0], REPORT_SIZE - 1); i++)
                pending.Add(report[i]);
            if (pending.Count < HEADER_SIZE || pending.Count < HEADER_SIZE + (pending[2] | pending[3] << 8))
                return null;
            byte[] frame = pending.GetRange(0, HEADER_SIZE + (pending[2] | pending[3] << 8)).ToArray();
            pending.Clear();
            return frame;
        }

        /// <summary>The mail of a frame; its primitive is at offset 0.</summary>
        public byte[] DecodeFrame(byte[] frame)
        {
            byte[] mail = new byte[frame.Length - HEADER_SIZE];
            Array.Copy(frame, HEADER_SIZE, mail, 0, mail.Length);
            return mail;
        }
    }
}
