using System;
using System.Runtime.InteropServices;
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

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SerialFwuPacketReqType
    {
        public RosPrimitiveType Primitive;
        public UInt32 iPackageNr;
        public UInt16 iLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FwuCommunication.MAX_PACKET_SIZE)]
        public byte[] Data = new byte[FwuCommunication.MAX_PACKET_SIZE];
    }

    public partial class FwuCommunication
    {
        public const int MAX_PACKET_SIZE = 256;

        /// <summary>CRC-16/CCITT (polynomial 0x1021, start 0xFFFF) of a firmware image.</summary>
        public static ushort Crc16(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (ushort)((crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1);
            }
            return crc;
        }
    }
}
