/*
 * Declares the two stdcall entry points imported from FL7.dll: one runs a programming session from
 * a marshalled options block, and the other fills a capability record.
 */
using System;
using System.Runtime.InteropServices;

namespace FL7Library
{
    // FL7 flashloader function prototypes
    static class NativeMethods
    {
        [DllImport("FL7.dll", EntryPoint = "ProgramEntryPoint", CallingConvention = CallingConvention.StdCall)]
        internal static extern ErrorCodeType ProgramEntryPoint(IntPtr ProgramOptions);

        [DllImport("FL7.dll", EntryPoint = "ReadFlashLoaderCapability", CallingConvention = CallingConvention.StdCall)]
        internal static extern ErrorCodeType ReadFlashLoaderCapability(out FlashLoaderCapabilityType cap);
    }
}
