/*
 * Wraps a native flash programming library behind one options record, programOptions, which the
 * constructor seeds with defaults and the properties edit field by field. Patch commands are
 * queued in a linked list. FL7Program copies the options and patch list into unmanaged memory,
 * calls the native entry point synchronously, frees that memory, and raises ErrorEvent on a
 * nonzero result. While that call runs, the native side can invoke the stored callback delegate,
 * which copies each message into ProgressEventMessageType and raises EventCB. Set properties and
 * add patch codes before calling FL7Program, because both are read when it starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;


namespace FL7Library
{
    public class FL7Class
    {
        /// <summary>
        /// Carries a by-value copy of the overlaid progress message, so handlers can read it after
        /// the native buffer is gone.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            public ProgressEventMessageType Message;

            /// <summary>
            /// Callers are expected to read Message.ProgressEventInd.Event first to decide which
            /// overlaid view applies.
            /// </summary>
            public ProgressEventArgs(ProgressEventMessageType message)
            {
                Message = message;
            }
        }
        public class ErrorEventArgs : EventArgs
        {
            public ErrorCodeType Error;

            public ErrorEventArgs(ErrorCodeType error)
            {
                Error = error;
            }
        }

        /* Datatypes */
        /* Target type */
        public enum TargetType : uint
        {
            SC14428_BMC,
            SC14428_EXT_FLASH_BMC,
            SC1443X_BMC,
            SC1443X_EXT_FLASH_BMC,
            SC14480_BMC,
            SC14450_EXT_FLASH_BMC,
            SC14441_EXT_QSPI_FLASH_BMC,
            SC14452_EXT_SPI_FLASH_BMC,
            SC14450_EXT_SPI_FLASH_BMC,
            SC14452_EXT_FLASH_BMC,
        }
        /* Target clock frequency */
        public enum TargetFreqType : uint
        {
            /// <summary>
            /// Values 0 to 3 are passed through unchanged; the constructor defaults to
            /// FREQ_AUTO_DETECT, the all-ones value.
            /// </summary>
            FREQ_10_368MHZ = 0,
            FREQ_20_736MHZ = 1,
            FREQ_24MHZ     = 2,
            FREQ_12MHZ     = 3,
            FREQ_AUTO_DETECT = 0xFFFFFFFF,
        }
        /* Type of reset after programming */
        public enum ResetModeType : uint
        {
            SW_RESET_MODE,
            POWER_OFF_RESET_MODE,
            JUMP2START_ADDR_MODE,
            DO_NOT_RESET_MODE,
        }
        /* Erase memory method */
        public enum EraseMethodType : uint
        {
            CHIP_ERASE_METHOD     = 0,
            SECTOR_ERASE_METHOD   = 1,
            PATCH_ERASE_METHOD    = 2
        };
        public struct PatchCodeCmdType
        {
            /// <summary>
            /// Three 4-byte fields give each record a marshalled size of 12 bytes, which sets the
            /// stride used when FL7Program packs the array.
            /// </summary>
            public PatchCodePrimType Prim;
            public UInt32 Address;
            public UInt32 Data;
        };
        public enum PatchCodePrimType : uint
        {
            WRITE16_REG_PC_CMD,
            READ16_REG_PC_CMD,
            WRITE32_REG_PC_CMD,
            READ32_REG_PC_CMD,
            UNKNOWN_PC_CMD
        };
        /* Progress Event Entry Points */
        /* Events reported by the callback function */
        public enum ProgressEventType : uint
        {
            DUMMY_PROGRSS_EVENT,
            BEGIN_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT,
            DOWNLOAD_FLASHLOADER_PROGRSS_EVENT,
            END_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT,
            BEGIN_PROGRAMMING_PROGRSS_EVENT,
            PROGRAMMING_PROGRSS_EVENT,
            END_PROGRAMMING_PROGRSS_EVENT,
            BEGIN_READ_BACK_PROGRSS_EVENT,
            READ_BACK_PROGRSS_EVENT,
            END_READ_BACK_PROGRSS_EVENT,
            BEGIN_ERASE_PROGRESS_EVENT,
            ERASE_CHIP_PROGRESS_EVENT,
            ERASE_SECTOR_PROGRESS_EVENT,
            END_ERASE_PROGRESS_EVENT,
            BEGIN_CALC_CRC32_PROGRESS_EVENT,
            CALC_CRC32_PROGRESS_EVENT,
            CRC32_RESULT_PROGRESS_EVENT,
            CRC32_OK_PROGRESS_EVENT,
            CRC32_ERROR_PROGRESS_EVENT,
            END_CALC_CRC32_PROGRESS_EVENT,        
            TEXT_STRING_PROGRESS_EVENT,        
            ERROR_CODE_PROGRESS_EVENT,        
            THREAD_BEGIN_EVENT,
            THREAD_END_EVENT,
            TARGET_NOT_BOOT_MODE_PROGRESS_EVENT,
            TARGET_IN_BOOT_MODE_PROGRESS_EVENT,
            NUMBER_OF_PROGRSS_EVENT
        };
        /* Generic progress indication message to callback function */
        public struct ProgressIndType
        {
            public UInt32 SessionId;
            public ProgressEventType Event;
            public UInt32 Start;
            public UInt32 Size;
            public UInt32 CurrentAddr;
            public UInt32 Percent;
        };
        /* Text indication message to callback function */
        public struct ProgressTextType
        {
            public UInt32 SessionId;
            public ProgressEventType Event;
            /// <summary>
            /// Held as a raw 32-bit value, not a managed string, so any text it refers to is not
            /// converted by the marshaller.
            /// </summary>
            public UInt32 str;
        };
        /* Generic event indication message to callback function */
        public struct ProgressEventIndType
        {
            public UInt32 SessionId;
            public ProgressEventType Event;
        };
        /* Generic error code indication message to callback function */
        public struct ProgressErrorCodeIndType
        {
            public UInt32 SessionId;
            public ProgressEventType Event;
            public ErrorCodeType ErrorCode;
        };
        /* Specific generic event indication message to callback function */
        public struct ProgressEventCrc32IndType
        {
            public UInt32 SessionId;
            public ProgressEventType Event;
            public UInt32 TargetCrc;
            public UInt32 FileCrc;
        };
        /* Callback function entry point */
        /* Datatypes used for the callback function indications */
        [StructLayout(LayoutKind.Explicit)]
        public struct ProgressEventMessageType
        {
            /// <summary>
            /// All five views start at offset 0 and share SessionId and Event as their first two
            /// fields, so Event can be read through any view before choosing the one that matches
            /// it.
            /// </summary>
            [FieldOffset(0)]
            public ProgressIndType ProgressInd;
            [FieldOffset(0)]
            public ProgressTextType ProgressText;
            [FieldOffset(0)]
            public ProgressEventIndType ProgressEventInd;
            [FieldOffset(0)]
            public ProgressErrorCodeIndType ProgressErrorCodeInd;
            [FieldOffset(0)]
            public ProgressEventCrc32IndType ProgressEventCrc32Ind;
        };
        /// <summary>
        /// The marshalled layout of this struct is the contract with the native entry point, so
        /// field order, types and packing must stay in step with it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct ProgramOptionsType
        {
            /* Session identifier for multi tasking environment */
            public UInt32 SessionId;
            /* Com Port Settings */
            public UInt32 Comport;
            public UInt32 Baudrate;
            /* Flash loader Settings */
            public String IntelHexFileName;
            public UInt32 HexFileStartAddress;
            public UInt32 HexFileSize;
            public UInt32 HardCodedStartAddress;
            public UInt32 StartAddressIsHardCoded;
            public EraseMethodType OnlyProgramInUseRegions;
            public UInt32 DontChangeInfoBlocks;
            public String ReadBackBinFileName;
            public UInt32 ReadBackStartAddress;
            public UInt32 ReadBackSize;
            public TargetType Target;
            public TargetFreqType TargetFreq;
            /// <summary>
            /// Marshalled as a native function pointer, which lets native code call back into
            /// Callback during FL7Program.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public ProgressCallBackFuncType ProgressCallBackFunc;
            public String LogFileName;
            public UInt32 MailLogOn; 
            public UInt32 ScreenLogOn;
            public UInt32 DebugRawDataLogOn;
            public UInt32 OptionalConfig;
            public UInt32 FlashMemoryIsRAM;
            public UInt32 NumberOfPatchCodeRecord;
            /// <summary>
            /// The getter is private, but StructureToPtr marshals the compiler-generated backing
            /// field, so the pointer set here still reaches the native side.
            /// </summary>
            public IntPtr PatchCodeRecord
            {
                private get; set;
            }
        };
        public delegate void BeginCalcCRC32ProgressEventHandler();
        public delegate void BeginDwlLoaderEventHandler();
        public delegate void BeginEraseProgressEventHandler();
        public delegate void BeginProgrammingProgressEventHandler();
        public delegate void BeginReadBackProgressEventHandler();
        public delegate void CRC32ErrorProgressEventHandler();
        public delegate void CRC32OkProgressEventHandler();
        public delegate void CRC32ResultProgressEventHandler();
        public delegate void CalcCRC32ProgressEventHandler();
        public delegate void DownLoadFlashLoadProgressEventHandler();
        public delegate void EndCalcCRC32ProgressEventHandler();
        public delegate void EndDownloadFlashLoaderProgressEventHandler();
        public delegate void EndEraseProgressEventHandler();
        public delegate void EndProgrammingProgressEventHandler();
        public delegate void EndReadBackProgressEventHandler();
        public delegate void EraseChipProgressEventHandler();
        public delegate void EraseSectorProgressEventHandler();
        public delegate void ErrorCodeProgressEventHandler();

        public delegate void ProgrammingProgressEventHandler();
        /// <summary>
        /// Matches the callback signature the native side invokes, taking a pointer to a
        /// ProgressEventMessageType.
        /// </summary>
        public delegate void ProgressCallBackFuncType(IntPtr MessagePtr);
        public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
        public delegate void ReadBackProgressEventHandler();
        public delegate void TargetInBootModeProgressEventHandler();
        public delegate void TargetNotBootModeProgressEventHandler();
        public delegate void TextStringProgressEventHandler();
        public delegate void ThreadBeginEventHandler();
        public delegate void ThreadEndEventHandler();
        public delegate void TreadEndEventHandler();

        public event ProgressEventHandler EventCB;
        public event ErrorEventHandler ErrorEvent;

        /// <summary>
        /// Raises EventCB with a copy of the message, or does nothing when no handler is attached.
        /// </summary>
        public void OnProgressEvent(ProgressEventMessageType Message)
        {
            if (EventCB != null)
                EventCB(this, new ProgressEventArgs(Message));
        }
        /* Callback function, called externally on events */
        public void Callback(IntPtr MessagePtr)
        {
            // PtrToStructure copies the native message into managed memory, so the pointer is not
            // needed after this line.
            ProgressEventMessageType eventMessage = (ProgressEventMessageType)Marshal.PtrToStructure(MessagePtr, typeof(ProgressEventMessageType));
            OnProgressEvent(eventMessage);
        }

        /// <summary>
        /// Single source of truth for every setting; the properties below read and write its fields
        /// directly.
        /// </summary>
        ProgramOptionsType programOptions;

        public TargetType Target
        {
            get { return programOptions.Target; }
            set { programOptions.Target = value; }
        }

        public UInt32 ComPort
        {
            get { return programOptions.Comport; }
            set { programOptions.Comport = value; }
        }

        public UInt32 Baudrate
        {
            get { return programOptions.Baudrate; }
            set { programOptions.Baudrate = value; }
        }

        /// <summary>
        /// Exposes only bit 0 of MailLogOn; the setter keeps the other bits, so setting 3 stores
        /// just the low bit 1.
        /// </summary>
        public UInt32 LogOn
        {
            get { return programOptions.MailLogOn & 1; }
            set { programOptions.MailLogOn = (programOptions.MailLogOn & ~1u) | (value & 1); }
        }

        public EraseMethodType OnlyProgramInUseRegions
        {
            get { return programOptions.OnlyProgramInUseRegions; }
            set { programOptions.OnlyProgramInUseRegions = value; }
        }

        public TargetFreqType TargetFreq
        {
            get { return programOptions.TargetFreq; }
            set { programOptions.TargetFreq = value; }
        }

        /// <summary>
        /// Uses only the low two bits of OptionalConfig, and the setter overwrites every other bit;
        /// JUMP2START_ADDR_MODE (2) leaves OptionalConfig equal to 2.
        /// </summary>
        public ResetModeType ResetMode
        {
            get { return (ResetModeType)(programOptions.OptionalConfig & 3); }
            set { programOptions.OptionalConfig = (UInt32)(value) & 3; }
        }

		// feasibility to generate time/date stamped log file names for the current session
        public void AutoNameLogFile()
        {
            // The fields are concatenated without zero padding, so hour 9 and minute 5 give "95"
            // in the name.
            DateTime dt = DateTime.Now;
            programOptions.LogFileName = "FL7_" + dt.Year + "_" + dt.Month + "_" +
                dt.Day + "_" + dt.Hour + dt.Minute + "_" + dt.Second + ".log";
        }

		// feasibility to add various patch codes for ERASE, PROGRAM or READ_BACK
        private LinkedList<PatchCodeCmdType> linkedPatchCodeRecords = new LinkedList<PatchCodeCmdType>();

        /// <summary>
        /// Records are sent to the native side in insertion order by the next FL7Program call;
        /// duplicates are kept.
        /// </summary>
        public void AddPatchCode(PatchCodePrimType Prim, UInt32 Address, UInt32 Data)
        {
            PatchCodeCmdType PatchCode;
            PatchCode.Prim = Prim;
            PatchCode.Address = Address;
            PatchCode.Data = Data;

            linkedPatchCodeRecords.AddLast(PatchCode);
        }

        /// <summary>
        /// Once the list is empty, the next FL7Program call sends a zero count and a null pointer.
        /// </summary>
        public void ClearPatchCodeList()
        {
            linkedPatchCodeRecords.Clear();
        }

        public int SizeOfPatchCodeList()
        {
            return linkedPatchCodeRecords.Count();
        }

        /// <summary>
        /// Assigning Callback here stores the delegate in an instance field, so it stays referenced
        /// as long as this object does.
        /// </summary>
        public FL7Class(UInt32 SessionID)
        {
            programOptions.SessionId = SessionID;
            programOptions.Comport = 1;
            programOptions.TargetFreq = TargetFreqType.FREQ_AUTO_DETECT;
            programOptions.Baudrate = 115200;
            programOptions.MailLogOn = 0;
            programOptions.ScreenLogOn = 0;
            programOptions.OnlyProgramInUseRegions = EraseMethodType.CHIP_ERASE_METHOD;
            programOptions.LogFileName = "FL7.log";
            programOptions.OptionalConfig = 0;
            programOptions.NumberOfPatchCodeRecord = 0;
            programOptions.ProgressCallBackFunc = Callback;
        }

        /// <summary>
        /// Blocks until the native entry point returns, and progress events raised by Callback
        /// arrive during this call; any nonzero result surfaces through ErrorEvent, and nothing is
        /// returned.
        /// </summary>
        public void FL7Program(String HexFile)
        {
            int ProgramOptionsStructSize;
            IntPtr ProgramOptionsPtr;

            ErrorCodeType ErrorCode;

            IntPtr PatchRecordPtr = IntPtr.Zero;

            programOptions.IntelHexFileName = HexFile;
            programOptions.DebugRawDataLogOn = 0;

            // The count and pointer are rebuilt on every call from the current list, so earlier
            // values never leak into a later session.
            if (linkedPatchCodeRecords.Any())
            {
                programOptions.NumberOfPatchCodeRecord = (UInt32)linkedPatchCodeRecords.Count();
                // Copying into an array gives indexed access for the packing loop that follows.
                PatchCodeCmdType[] PatchRecord = new PatchCodeCmdType[programOptions.NumberOfPatchCodeRecord];
                linkedPatchCodeRecords.CopyTo(PatchRecord, 0);

                // One contiguous block of count times record size bytes; three records take 3 × 12
                // = 36 bytes.
                PatchRecordPtr = Marshal.AllocHGlobal(Marshal.SizeOf(PatchRecord[0]) * PatchRecord.Length);

                // Walks the block in record-size steps, writing records at offsets 0, 12 and 24
                // for a three-record list.
                IntPtr tempPtr = new IntPtr(PatchRecordPtr.ToInt32());
                for (int i = 0; i < PatchRecord.Length; i++)
                {
                    Marshal.StructureToPtr(PatchRecord[i], tempPtr, true);
                    tempPtr = new IntPtr(tempPtr.ToInt32() + Marshal.SizeOf(PatchRecord[0]));
                }

                // This buffer must stay allocated until the native call returns, and it is freed
                // only after that.
                programOptions.PatchCodeRecord = PatchRecordPtr;
            }
            else
            {
                // Clears any count and pointer left by an earlier call, whose buffer has already
                // been freed.
                programOptions.NumberOfPatchCodeRecord = 0;
                programOptions.PatchCodeRecord = IntPtr.Zero;
            }

            // Set the FL7 Interface ProgramOptions Data Structure
            ProgramOptionsStructSize = Marshal.SizeOf(programOptions);
            // Allocated fresh on each call and released right after the native call, so native
            // code must not keep this pointer.
            ProgramOptionsPtr = Marshal.AllocHGlobal(ProgramOptionsStructSize);
            // The marshalled copy holds native copies of the string fields; DestroyStructure below
            // releases them before FreeHGlobal frees the block.
            Marshal.StructureToPtr(programOptions, ProgramOptionsPtr, false);

            //Call the main program entry
            ErrorCode = NativeMethods.ProgramEntryPoint(ProgramOptionsPtr);
            // Must run before FreeHGlobal, because DestroyStructure reads the block to find the
            // native string copies.
            Marshal.DestroyStructure(ProgramOptionsPtr, typeof(ProgramOptionsType));
            Marshal.FreeHGlobal(ProgramOptionsPtr);

            if (PatchRecordPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(PatchRecordPtr);
            }

            // _NO_ERROR is 0, so any other code counts as a failure, and the event is skipped when
            // nobody subscribes.
            if (ErrorCode > ErrorCodeType._NO_ERROR)
            {
                if (ErrorEvent != null)
                    ErrorEvent(this, new ErrorEventArgs(ErrorCode));
            }
        }
    }

    /* Error codes */
    public enum ErrorCodeType : uint
    {
        /// <summary>
        /// The first member takes value 0, and each later one is one more than the member before
        /// it.
        /// </summary>
        _NO_ERROR,
        NO_CONFIRM_RECEIVED_ERROR,
        NACK_CONFIRM_RECEIVED_ERROR,
        OPEN_SIO_LAYER_ERROR,
        WRITE_DATA2SIO_LAYER_ERROR,
        CHANGE_TRANSFER_SETTING_ERROR,
        SIO_PORT_NOT_OPEN_ERROR,
        SIO_PORT_ALLREADY_OPEN_ERROR,
        LOG_FILE_ACCESS_ERROR,
        UNSUPPORTED_BMC_TYPE_ERROR,
        DOWNLOAD_FLASHLOADER_00_ERROR,
        DOWNLOAD_FLASHLOADER_01_ERROR,
        DOWNLOAD_FLASHLOADER_02_ERROR,
        DOWNLOAD_FLASHLOADER_03_ERROR,
        DOWNLOAD_FLASHLOADER_04_ERROR,
        NO_BOOT_MODE_DETECTED_ERROR,
        IH_CREATE_FILE_ERROR,
        IH_OPEN_INPUT_FILE_ERROR,
        IH_RECORD_CHECKSUM_ERROR,
        IH_BUFFER_SIZE_ERROR,
        IH_UNSUPPORTED_RECORD_TYPE_ERROR,
        IH_UNKNOWN_RECORD_TYPE_ERROR,
        IH_SYNTAX_ERROR,
        IH_TEMP_FILE_ERROR,
        IH_BUFFER_OVERFLOW_ERROR,
        IH_MEMORY_ALLOCATION_ERRROR2_RHF,
        IH_MEMORY_ALLOCATION_ERRROR3_RHF,
        IH_HEX_SYNTAX_ERROR1_RHF,
        IH_HEX_SYNTAX_ERROR2_RHF,
        FLASH_QRY_AVAILABLE00_ERROR,
        FLASH_QRY_AVAILABLE01_ERROR,
        FLASH_QRY_AVAILABLE02_ERROR,
        FLASH_QRY_AVAILABLE03_ERROR,
        UNSUPPORTED_FLASH_ERROR,
        CRC32_IMAGE_ERROR,
        WAIT_FOR_BIT_TIMEOUT_ERROR,
        CREATE_BIN_FILE_ERROR,
        UNKNOWN_EXTERNAL_FLASH_ERROR,
        CREATE_THREAD_ERROR,
        START_THREAD_ERROR,
        PROGRAM_OPTION_MUTEX_ERROR,
        VAR_ALLOC_ERROR,
        UNSUPPORTED_FREQ_ERROR,
        UNSUPPORTED_FREQ_TARGET_ERROR,
        UNSUPPORTED_RESET_CMD_ERROR,
        DOWNLOAD_PRELOADER_01_ERROR,
        DOWNLOAD_PRELOADER_02_ERROR,
        NO_OF_ERROR_CODES_ERROR
    }

    /// <summary>
    /// Filled by the native ReadFlashLoaderCapability through its out parameter.
    /// </summary>
    public struct FlashLoaderCapabilityType
    {
        public UInt32 CapabilityVersion;
        public UInt32 Version;
        public UInt32 Revision;
        public UInt32 ProjectId;
        public UInt32 BuildYear;
        public UInt32 BuildMonth;
        public UInt32 BuildDay;
        public UInt32 BuildHour;
        public UInt32 BuildMin;
        public UInt32 BuildSec;
        /// <summary>
        /// The native side supplies this as a pointer to a UTF-16 string, which is converted to a
        /// managed string when the struct is unmarshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string NameStr;
    }

}
