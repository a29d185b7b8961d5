using System.Runtime.InteropServices;

namespace BRIDATIA
{
    /// <summary>
    /// Products known to the update-blocking service; FWUBLOCK_CFG_MAX stands for any other.
    /// </summary>
    public enum ProductTypes : uint
    {
        FWUBLOCK_CFG_8262DECT,
        FWUBLOCK_CFG_I766,
        FWUBLOCK_CFG_G566,
        FWUBLOCK_CFG_MAX
    }

    /// <summary>
    /// Answer of the update-blocking service; FWUB_DLL_NOT_FOUND is set here when its DLL is missing.
    /// </summary>
    public enum FWUBlocking_UpdateResultType : uint
    {
        FWUB_UPDATE_OK,
        FWUB_BANNED,
        FWUB_INCOMPATIBLE,
        FWUB_NOT_SUPP_BY_HW,
        FWUB_DLL_NOT_FOUND
    }

    /// <summary>
    /// One model's rules: how to read the handset's and the file's versions, and whether the
    /// update from one to the other is allowed.
    /// </summary>
    interface HSQueryInterface
    {
        FWUB_VersionIdType GetVersionFromFWUFile(FwuCommunication FwuComm, string HsType);
        FWUB_VersionIdType GetVersionFromFWUComm(FwuCommunication FwuComm, string HsType);
        FWUBlocking_UpdateResultType UpdateAllowed(FWUB_VersionIdType CurrentVersion, FWUB_VersionIdType TargetVersion, ProductTypes Product);
    }

    /// <summary>
    /// The update-blocking service DLL; loaded on first call, so a missing DLL shows up as a
    /// DllNotFoundException in UpdateAllowed.
    /// </summary>
    static class NativeMethods
    {
        [DllImport("FWUService8262DECT.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FWUBlocking_InitInterfaceWrapper(ProductTypes Product);

        [DllImport("FWUService8262DECT.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern FWUBlocking_UpdateResultType FWUBlocking_UpdateAllowedWrapper(FWUB_VersionIdType CurrentVersion, FWUB_VersionIdType TargetVersion);
    }

    /// <summary>
    /// Limits of the FWU screen: how many handsets it shows, and their slot numbers (1 to 8).
    /// </summary>
    public static class ToolConfig
    {
        public const int MAX_HANDSETS_CONNECTED = 8;

        public enum BRIDATIASlotNmbType
        {
            BRIDATIA_SLOT_NOT_SET,
            BRIDATIA_SLOT_1,
            BRIDATIA_SLOT_2,
            BRIDATIA_SLOT_3,
            BRIDATIA_SLOT_4,
            BRIDATIA_SLOT_5,
            BRIDATIA_SLOT_6,
            BRIDATIA_SLOT_7,
            BRIDATIA_SLOT_8,
            BRIDATIA_SLOT_MAX
        }
    }

    /// <summary>
    /// The FWU screen's log, %APPDATA%\UnifiedSupportTool\FWU.log, a time-stamped line per entry.
    /// </summary>
    public sealed class LogWriter
    {
        private static readonly LogWriter instance = new LogWriter();
        private readonly string logFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\UnifiedSupportTool\\FWU.log";

        public static LogWriter Instance
        {
            get { return instance; }
        }

        public void WriteToLog(string text)
        {
            lock (this)
            {
                System.IO.File.AppendAllText(logFile, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + System.Environment.NewLine);
            }
        }
    }
}
