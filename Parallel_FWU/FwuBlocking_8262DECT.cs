using System;
using System.Linq;
using UartFwuLib;
using System.Runtime.InteropServices;

namespace Parallel_FWU
{
    /// <summary>
    /// Blocking for the 8262DECT handset: versions come from the handset and the selected file, and
    /// the decision comes from FWUService8262DECT.dll.
    /// </summary>
    class FWUBlocking_8262DECT : HSQueryInterface
    {
        /// <summary>
        /// The DLL is loaded on first call, not at startup, so a missing DLL shows up only as a
        /// DllNotFoundException inside UpdateAllowed.
        /// </summary>
        [DllImport("FWUService8262DECT.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern FWUBlocking_UpdateResultType FWUBlocking_UpdateAllowedWrapper(FWUB_VersionIdType CurrentVersion, FWUB_VersionIdType TargetVersion);

        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUFile(FwuCommunication FwuComm, string HsType)
        {
            // The file's version and branch strings from the local settings go through the same
            // decoder as the handset's own strings, so both sides compare on the same terms.
            FWUBlocking_GetVersIdFromSolbeTra Version = new FWUBlocking_GetVersIdFromSolbeTra(FwuComm.LocalSettings.selectedFileFwVersion,
                                                                                        FwuComm.LocalSettings.selectedFileFwBranch,
                                                                                        HsType);
            return Version.GetVersion();
        }

        /********************************************************************************
         * Function:    GetVersionFromFWUComm
         * Description: Collects the version related information from the located UART FWU 
         *              device and puts it into a format useful for blocking, then returns 
         *              that value.
         * Parameters:  NA
         * Returns:     FWUB_VersionIdType: A struct containing easily queried data
         *              about blocking.
         * Notes:       
         * ******************************************************************************/
        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUComm(FwuCommunication FwuComm, string HsType)
        {
            // This reads values already stored in LocalHSinfo and sends no UART command, so they
            // must have been filled in before blocking runs.
            FWUBlocking_GetVersIdFromSolbeTra Version = new FWUBlocking_GetVersIdFromSolbeTra(FwuComm.LocalHSinfo.Version,
                                                                                        FwuComm.LocalHSinfo.Branch,
                                                                                        HsType);
            return Version.GetVersion();
        }

        /********************************************************************************
         * Function:    UpdateAllowed
         * Description: Takes the system information and passes it into the customer DLL
         *              which in-turn determines if the update is allowed or not.
         * Parameters:  NA
         * Returns:     FWUBlocking_UpdateResultType: (enumeration): An easy enum fed back
         *              into the software which indicates allowance for the FWU.
         * Notes:       
         * ******************************************************************************/
        FWUBlocking_UpdateResultType HSQueryInterface.UpdateAllowed(FWUB_VersionIdType CurrentVersion, FWUB_VersionIdType TargetVersion)
        {
            // If the call throws anything other than DllNotFoundException, this default is never
            // returned, because the exception leaves the method.
            FWUBlocking_UpdateResultType result = FWUBlocking_UpdateResultType.FWUB_INCOMPATIBLE;

            try
            {
                // Only DllNotFoundException is caught; any other failure in the native call, such
                // as a missing entry point, passes up to the caller.
                result = FWUBlocking_UpdateAllowedWrapper(CurrentVersion, TargetVersion);
            }
            catch (DllNotFoundException)
            {
                // A missing DLL is reported as its own code rather than thrown, so the caller can
                // show the help message for it.
                result = FWUBlocking_UpdateResultType.FWUB_DLL_NOT_FOUND;
            }

            return result;
        }
    }
}
