/*
 * Gathers the codes and message layouts used by the tool's firmware-update, debug-report and NVS
 * exchanges. The enums are backed by byte or ushort, which fixes the width of each code. The
 * packed classes fix field order and remove padding so they can be marshalled to and from raw
 * bytes. HandsetInfo is a plain class with text fields. The outer class holds no state; its nested
 * types are reached as Ros.TypeName.
 */
using System;
using System.Runtime.InteropServices;

namespace Common
{
    public class Ros
    {
        /// <summary>
        /// The constructor has nothing to set, and no instance is needed to use the nested types.
        /// </summary>
        public Ros()
        {
        }

        //---------------------------------------------------
        public enum ConfigNvsModeType : byte
        {  
            /// <summary>
            /// Values run from 0 to 4 in declaration order, and CONFIGNVS_MODE_MAX, at 4, equals
            /// the count of modes before it.
            /// </summary>
            CONFIGNVS_MODE_CFG,  
            CONFIGNVS_MODE_CFG_WO,  
            CONFIGNVS_MODE_ALL,  
            CONFIGNVS_MODE_ALL_WO,  
            CONFIGNVS_MODE_MAX
        }  

        //---------------------------------------------------
        public enum RosPrimitiveType : ushort
        {  
            /// <summary>
            /// Requests and confirmations pair up, with each CFM one above its REQ. For example,
            /// 0x9233 pairs with 0x9234.
            /// </summary>
            SERIAL_FWU_START_REQ          = 0x9233,  
            SERIAL_FWU_START_CFM          = 0x9234,  
            SERIAL_FWU_STOP_REQ           = 0x9235,  
            SERIAL_FWU_STOP_CFM           = 0x9236,  
            SERIAL_FWU_PACKET_REQ         = 0x9237,  
            SERIAL_FWU_PACKET_CFM         = 0x9238,  
            SERIAL_FWU_INFO_REQ           = 0x9239,  
            SERIAL_FWU_INFO_CFM           = 0x923A,  
            SERIAL_FWU_ERASE_REQ          = 0x923B,  
            SERIAL_FWU_ERASE_CFM          = 0x923C,  
            SERIAL_FWU_FINISH_REQ         = 0x923D,  
            SERIAL_FWU_FINISH_CFM         = 0x923E,  
            /// <summary>
            /// This pair reverses the usual order: the IND is 0x923F and the REQ one above it at
            /// 0x9240.
            /// </summary>
            SERIAL_FWU_UI_SLOT_INFO_IND   = 0x923F,  
            SERIAL_FWU_UI_SLOT_INFO_REQ   = 0x9240,  
            /// <summary>
            /// The debug-report codes form their own block from 0x9250, and the NVS codes from
            /// 0x9260, each with the same REQ-then-CFM pairing.
            /// </summary>
            DEBUG_REPORT_START_REQ        = 0x9250,  
            DEBUG_REPORT_START_CFM        = 0x9251,  
            DEBUG_REPORT_DATA_REQ         = 0x9252,  
            DEBUG_REPORT_DATA_CFM         = 0x9253,  
            DEBUG_REPORT_FINISH_REQ       = 0x9254,  
            DEBUG_REPORT_FINISH_CFM       = 0x9255,  
            /// <summary>
            /// This pair lies outside the 0x92xx blocks even though it is declared between them;
            /// enum values need not follow declaration order.
            /// </summary>
            ALVOVIK_EAP_HW_TEST_REQ           = 0xF066,  
            ALVOVIK_EAP_HW_TEST_CFM           = 0xF067,  
            NVS_START_REQ                 = 0x9260,  
            NVS_START_CFM                 = 0x9261,  
            NVS_RESTART_REQ               = 0x9262,  
            NVS_RESTART_CFM               = 0x9263,  
            NVS_READ_REQ                  = 0x9264,  
            NVS_READ_CFM                  = 0x9265,  
            NVS_WRITE_REQ                 = 0x9266,  
            NVS_WRITE_CFM                 = 0x9267,
        }

        //---------------------------------------------------
        public enum RsErrorIdType : ushort
        {  
            /// <summary>
            /// Implicit values count up from the last explicit one, so RSE_BAD_TARGET_FAMILY is 1
            /// and RSE_TIMEOUT is 13. This leaves 14 and 15 without names.
            /// </summary>
            RSE_NONE = 0, 
            RSE_BAD_TARGET_FAMILY, 
            RSE_BAD_TOOL_ID, 
            RSE_BAD_RTOS_ID, 
            RSE_BAD_ALIGN_SIZE, 
            RSE_ASSERT, 
            RSE_UNALIGNED_ADDRESS, 
            RSE_DUMMY_ISR, 
            RSE_INTERRUPTS_KILLED, 
            RSE_INTERRUPTS_HANG, 
            RSE_CALL_FROM_ISR, 
            RSE_BAD_CONFIG, 
            RSE_LICENSE_VIOLATION, 
            RSE_TIMEOUT, 
            /// <summary>
            /// Each explicit value starts a block, and the numeric suffix of a name is its offset
            /// in that block. For example, RSE_EXCEPTION_ISE_15 is 16 + 15 = 31.
            /// </summary>
            RSE_EXCEPTION_RES_00 = 16, 
            RSE_EXCEPTION_NMI_01, 
            RSE_EXCEPTION_RES_02, 
            RSE_EXCEPTION_RES_03, 
            RSE_EXCEPTION_RES_04, 
            RSE_EXCEPTION_SVC_05, 
            RSE_EXCEPTION_DVZ_06, 
            RSE_EXCEPTION_FLG_07, 
            RSE_EXCEPTION_BPT_08, 
            RSE_EXCEPTION_TRC_09, 
            RSE_EXCEPTION_UND_10, 
            RSE_EXCEPTION_RES_11, 
            RSE_EXCEPTION_IAD_12, 
            RSE_EXCEPTION_RES_13, 
            RSE_EXCEPTION_DBG_14, 
            RSE_EXCEPTION_ISE_15, 
            /// <summary>
            /// This block runs from 32 to 46, ending with RSE_CM_PENDSV_14 at 32 + 14.
            /// </summary>
            RSE_CM_STACK_00 = 32, 
            RSE_CM_RESET_01, 
            RSE_CM_NMI_02, 
            RSE_CM_HARDFAULT_03, 
            RSE_CM_MMU_04, 
            RSE_CM_BUSFAULT_05, 
            RSE_CM_USAGEFAULT_06, 
            RSE_CM_RES_07, 
            RSE_CM_RES_08, 
            RSE_CM_RES_09, 
            RSE_CM_RES_10, 
            RSE_CM_SVC_11, 
            RSE_CM_DEBUGMON_12, 
            RSE_CM_RES_13, 
            RSE_CM_PENDSV_14, 
            /// <summary>
            /// This block runs from 64 to 75, and the next block starts at 80.
            /// </summary>
            RSE_ROS_BAD_MAILQUEUE = 64, 
            RSE_ROS_MAIL_QUEUE_FULL, 
            RSE_ROS_MAIL_TOO_SMALL, 
            RSE_ROS_MAIL_TOO_LARGE, 
            RSE_ROS_TAIL_OVERWRITE, 
            RSE_ROS_MAIL_DELIVER_MISMATCH, 
            RSE_ROS_MAIL_COUNT_MISMATCH, 
            RSE_ROS_QUEUE_SIZE_MISMATCH, 
            RSE_ROS_QUEUE_STALL_TIMEOUT, 
            RSE_ROS_TASK_MAP_NEEDED, 
            RSE_ROS_MAIL_WAS_MODIFIED, 
            RSE_ROS_TOO_MANY_GROUPS, 
            /// <summary>
            /// This block runs from 80 to 89, ending with RSE_HEAP_FULL.
            /// </summary>
            RSE_HEAP_BAD_ADDRESS = 80, 
            RSE_HEAP_BAD_SIZE, 
            RSE_HEAP_BAD_HEADER, 
            RSE_HEAP_FREE_NULL, 
            RSE_HEAP_NOT_ALLOCATED, 
            RSE_HEAP_TAIL_OVERWRITE, 
            RSE_HEAP_EMPTY_OVERWRITE, 
            RSE_HEAP_BLOCK_COUNT_MISMATCH, 
            RSE_HEAP_SIZE_MISMATCH, 
            RSE_HEAP_FULL, 
            /// <summary>
            /// This block holds 112 to 114, and RSE_PROJECT_0 to RSE_PROJECT_9 below take 128 to
            /// 137.
            /// </summary>
            RSE_FOS_TOO_SMALL_STACK = 112, 
            RSE_FOS_STACK_ERROR, 
            RSE_FOS_STACK_OVERFLOW, 
            RSE_PROJECT_0 = 128, 
            RSE_PROJECT_1, 
            RSE_PROJECT_2, 
            RSE_PROJECT_3, 
            RSE_PROJECT_4, 
            RSE_PROJECT_5, 
            RSE_PROJECT_6, 
            RSE_PROJECT_7, 
            RSE_PROJECT_8, 
            RSE_PROJECT_9, 
            /// <summary>
            /// 0xFFFF is the largest ushort. A value in a gap between blocks still converts to this
            /// enum but matches no name.
            /// </summary>
            RSE_MAX = 0xFFFF,
        }

        //---------------------------------------------------
        public enum RsStatusType : byte
        {  
            /// <summary>
            /// Statuses count up from 0 with no explicit values until RSS_MAX, so inserting an
            /// entry shifts every later value.
            /// </summary>
            RSS_SUCCESS = 0, 
            RSS_NOT_SUPPORTED, 
            RSS_BAD_ARGUMENTS, 
            RSS_BAD_ADDRESS, 
            RSS_BAD_FUNCTION, 
            RSS_BAD_HANDLE, 
            RSS_BAD_DATA, 
            RSS_BAD_LENGTH, 
            RSS_NO_MEMORY, 
            RSS_NO_DEVICE, 
            RSS_NO_DATA, 
            RSS_RETRY, 
            RSS_NOT_READY, 
            RSS_IO, 
            RSS_CRC, 
            RSS_CANCELLED, 
            RSS_RESET, 
            RSS_PENDING, 
            RSS_BUSY, 
            RSS_TIMEOUT, 
            RSS_OVERFLOW, 
            RSS_NOT_FOUND, 
            RSS_STALLED, 
            RSS_DENIED, 
            RSS_REJECTED, 
            RSS_AMBIGUOUS, 
            RSS_NO_RESOURCE, 
            RSS_NOT_CONNECTED, 
            RSS_OFFLINE, 
            RSS_REMOTE_ERROR, 
            RSS_NO_CAPABILITY, 
            RSS_FILE_ACCESS, 
            RSS_DUPLICATE, 
            RSS_LOGGED_OUT, 
            RSS_ABNORMAL_TERMINATION, 
            RSS_FAILED, 
            RSS_UNKNOWN, 
            RSS_BLOCKED, 
            RSS_NOT_AUTHORIZED, 
            RSS_PROXY_CONNECT, 
            RSS_INVALID_PASSWORD, 
            RSS_FORBIDDEN, 
            RSS_MISSING_PARAMETER, 
            /// <summary>
            /// Counting from RSS_SUCCESS at 0, this entry is 43, or 0x2B. The spares fill 43 to 47,
            /// so each suffix matches its value.
            /// </summary>
            RSS_SPARE_2B, 
            RSS_SPARE_2C, 
            RSS_SPARE_2D, 
            RSS_SPARE_2E, 
            RSS_SPARE_2F, 
            RSS_UNAVAILABLE, 
            RSS_NETWORK, 
            RSS_NO_CREDITS, 
            RSS_LOW_CREDITS, 
            /// <summary>
            /// RSS_COUNT is 52 (0x34), the number of entries before it. A new status must go before
            /// it for that to stay true.
            /// </summary>
            RSS_COUNT, 
            RSS_MAX = 0xFF,
        }

        //---------------------------------------------------
        public enum TaskIdentifier : byte
        { 
            /// <summary>
            /// Only these four byte values have names.
            /// </summary>
            ALVOVIK_EAI_TASK = 0, 
            SERIAL_FWU_TASK = 0x49, 
            CONFIG_NVS_TASK = 0x62, 
            DEBUG_REPORT_TASK = 0x66, 
        }

        //---------------------------------------------------
        [StructLayout(LayoutKind.Sequential, Pack = 1)]  
        public class InfoReqType
        {  
            /// <summary>
            /// With Pack = 1 and a ushort-backed enum as its only field, this class marshals to two
            /// bytes.
            /// </summary>
            public RosPrimitiveType Primitive;  

        }

        //---------------------------------------------------
        public class HandsetInfo
        {  
            /// <summary>
            /// The class has no StructLayout attribute, and its string fields start empty rather
            /// than null.
            /// </summary>
            public UInt16 iPackageSize;  
            public string sManufacturer = "";  
            public string sProduct = "";  
            public string LinkDate = "";  
            public string Version = "";  
            public string Branch = "";  
        }

        //---------------------------------------------------
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class SerialFwuInfoCfmType
        {  
            /// <summary>
            /// Primitive has the width of RosPrimitiveType and Status has the width of
            /// RsStatusType, so each can be cast to that enum.
            /// </summary>
            public UInt16 Primitive;  
            public Byte Status;  
            /// <summary>
            /// With Pack = 1 the fields follow each other without padding: 2 + 1 + 2 + 4 + 5 × 2 =
            /// 19 bytes, so iAddressStart starts at offset 5.
            /// </summary>
            public UInt16 iPackageSize;  
            public UInt32 iAddressStart;  
            /// <summary>
            /// These five length fields share names with HandsetInfo's text fields, but they are
            /// declared in a different order.
            /// </summary>
            public UInt16 iProductLength;  
            public UInt16 iManufacturerLength;  
            public UInt16 iLinkDateSize;  
            public UInt16 iVersionSize;  
            public UInt16 iBranchSize;  

        }

    }

}
