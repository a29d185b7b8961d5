using System;
using System.IO;

namespace BRIDATIA
{
    public class FwuControlSettings
    {
        public FileInfo SelectedFile;
        public uint iPackageNr;
        public uint iAddressStart;
        public DateTime StartDateTime;
        public MemoryStream memoryStream;
        public uint iBinDataLocationStart;
        public ushort iFwuCrc16;
        public SerialFwuPacketReqType LastTxPackage;
        public string selectedFileFwVersion;
        public string selectedFileFwBranch;
        public bool isNightlyBuild;
        //true if the new firmware releases label is valid(not 4.0.0.), false if is invalid(4.0.0.)
        public bool releaseLabelValid = true; // New and correct format by default.
        public bool rebootsOnCompletion;
        public EepromReset defaultEepromOnCompletion;
        /// <summary>
        /// Placeholder id kept until a device id is assigned.
        /// </summary>
        public uint deviceId = 0x0BAD0BAD;
        public ushort slotNumber;
        //if it is an old FlashLoader
        public bool isOldLoader;
        public bool EnableFwuOverRadio;
    }
}
