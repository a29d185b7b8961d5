using System;
using System.Linq;
using System.Windows.Forms;
using UartFwuLib;

namespace Parallel_FWU
{
    class FwuBlocking
    {
        HSQueryInterface hs = null;
        string HsType;
        FwuCommunication FwuInfo;

        /// <summary>
        /// The handset's product string picks the blocking strategy, and it stays fixed for the
        /// life of this object.
        /// </summary>
        public FwuBlocking(FwuCommunication Fi)
        {
            HsType = Fi.LocalHSinfo.sProduct;
            FwuInfo = Fi;

            // Only an exact "8262DECT" match gets DLL blocking. Any other product string,
            // including different letter case, falls to the generic strategy, which allows every
            // update.
            switch(HsType)
            {
                case "8262DECT":
                    hs = new FWUBlocking_8262DECT();
                    break;
                default:
                    hs = new FWUBlocking_Generic();
                    break;
            }
        }

        /********************************************************************************
         * Function:    GetVersionFromFWUCtrlSettings
         * Description: Collects the version off the selected file and stuffs it into a 
         *              struct suitable for blocking.
         * Parameters:  NA
         * Returns:     FWUB_VersionIdType: A struct containing queryable information
         *              for blocking. (Used by the DLL)
         * Notes:       
         * ******************************************************************************/
        public FWUB_VersionIdType GetVersionFromFWUCtrlSettings()
        {
            FWUB_VersionIdType Version = hs.GetVersionFromFWUFile(FwuInfo, HsType);
            return Version;
        }


        /********************************************************************************
         * Function:    GetVersionFromUSBComm
         * Description: Collects the version off the connected HS and stuffs it into a 
         *              struct suitable for blocking.  This value is populated later and 
         *              stored in the UART interface.  This function does not initiate a
         *              UART command.
         * Parameters:  NA
         * Returns:     FWUB_VersionIdType: A struct containing queryable information
         *              for blocking. (Used by the DLL)
         * Notes:       
         * ******************************************************************************/
        public FWUB_VersionIdType GetVersionFromUSBComm()
        {
            FWUB_VersionIdType Version = hs.GetVersionFromFWUComm(FwuInfo, HsType);
            return Version;
        }


        /********************************************************************************
         * Function:    UpdateAllowed
         * Description: Takes the versions of the firmware  to  perform blocking. This is 
         *              the main function used (outside of blocking_C) by the update
         *              software for blocking.
         * Parameters:  NA
         * Returns:     FwuBlocking_ResultType: An enumeration uint type with results:
         *                      -FWUB_INVALID,
         *                      -FWUB_INCOMPATIBLE,
         *                      -FWUB_NOT_SUPP_BY_HW,
         *                      -FWUB_BANNED,
         *                      -FWUB_UPDATE_OK
         * Notes:       
         * ******************************************************************************/
        public FWUBlocking_UpdateResultType UpdateAllowed()
        {
            // The handset's current version goes first and the file's target version second, to
            // match the wrapper's parameter order.
            FWUBlocking_UpdateResultType result = hs.UpdateAllowed(GetVersionFromUSBComm(), GetVersionFromFWUCtrlSettings());
            return result;
        }


        /********************************************************************************
         * Function:    UpdateNotAllowed (public)
         * Description: Evaluates the boolean status of UpdateAllowed and
         *              acts the opposite.
         * Parameters:  NA
         * Returns:     TRUE: Update is NOT allowed.
         *              FALSE: Update is allowed.
         * Notes:       
         * ******************************************************************************/
        public bool UpdateNotAllowed()
        {
            // Any code other than UPDATE_OK blocks the update, including DLL_NOT_FOUND and unknown
            // codes.
            return !(UpdateAllowed() == FWUBlocking_UpdateResultType.FWUB_UPDATE_OK);
        }


        /********************************************************************************
         * Function:    Get_ErrorMessage (overloaded)
         * Description: Passes the code and sends it to the private version of the function
         *              which returns a string.
         * Parameters:  NA
         * Returns:     string containing the message.
         * Notes:       
         * ******************************************************************************/
        public string Get_ErrorMessage(FWUBlocking_UpdateResultType code)
        {
            return Get_ErrorMessageFromCode(code);
        }


        /********************************************************************************
         * Function:    Get_ErrorMessage (overloaded)
         * Description: Forces an update on the error code and passes it to the private 
         *              version of the function which returns a string.
         * Parameters:  NA
         * Returns:     string containing the message.
         * Notes:       
         * ******************************************************************************/
        public string Get_ErrorMessage()
        {
            // This runs the DLL check again each time it is called rather than reusing an earlier
            // result.
            FWUBlocking_UpdateResultType code = UpdateAllowed();
            return Get_ErrorMessageFromCode(code);
        }


        /********************************************************************************
         * Function:    Get_ErrorMessageFromCode (public)
         * Description: Formats the result code returned from the UpdateAllowed() into 
         *              into a string useable with a MessageBox.
         * Parameters:  ResultType (enumeration):  The result code from UpdateAllowed.
         * Returns:     string containing the message.
         * Notes:       Function is public because it is used by the main update module
         *              to show reason for fwu blocking.
         * ******************************************************************************/
        public string Get_ErrorMessageFromCode(FWUBlocking_UpdateResultType code)
        {
            // The long text is shown in a message box. Codes with no case here, such as
            // FWUB_INVALID, fall to the unknown-code text.
            switch (code)
            {
                case FWUBlocking_UpdateResultType.FWUB_BANNED:
                    return "Selected firmware is not allowed to be used.";
                case FWUBlocking_UpdateResultType.FWUB_INCOMPATIBLE:
                    return "Selected firmware is not compatible with current firmware.";
                case FWUBlocking_UpdateResultType.FWUB_NOT_SUPP_BY_HW:
                    return "Selected firmware is not support by this hardware version.";
                case FWUBlocking_UpdateResultType.FWUB_DLL_NOT_FOUND:
                    return "FWU service dll for the project is missing. " +
                            "Please consult Help file.";
                case FWUBlocking_UpdateResultType.FWUB_UPDATE_OK:
                    return "Selected firmware ok.";
                default:
                    return "Selected firmware generated unknown error code.";
            }
        }


        /********************************************************************************
         * Function:    Get_ShortErrorMessage (public)
         * Description: Forces UpdateAllowed to run and passes it's value directy to the
         *              short error messaging function. This function determines the 
         *              string to return. 
         * Parameters:  NA
         * Returns:     string containing the message.
         * Notes:       
         * ******************************************************************************/
        public string Get_ShortErrorMessage()
        {
            // This runs the check again, so the reason shown always reflects the current file and
            // handset versions.
            FWUBlocking_UpdateResultType code = UpdateAllowed();
            return Get_ShortErrorMessageFromCode(code);
        }


        /********************************************************************************
         * Function:    Get_ShortErrorMessageFromCode (public)
         * Description: Formats the result code returned from the UpdateAllowed() into 
         *              into a string useable with the file select dialog. The select
         *              dialog exhibits the file and as a tag reason.
         * Parameters:  ResultType (enumeration):  The result code from UpdateAllowed.
         * Returns:     string containing the short message.
         * Notes:       
         * ******************************************************************************/
        public string Get_ShortErrorMessageFromCode(FWUBlocking_UpdateResultType code)
        {
            // The short text appears as a tag beside each file in the select dialog, so keep it
            // brief. The cases should match Get_ErrorMessageFromCode.
            switch (code)
            {
                case FWUBlocking_UpdateResultType.FWUB_BANNED:
                    return "Not Allowed";
                case FWUBlocking_UpdateResultType.FWUB_INCOMPATIBLE:
                    return "Incompatible";
                case FWUBlocking_UpdateResultType.FWUB_NOT_SUPP_BY_HW:
                    return "HW Not Supported";
                case FWUBlocking_UpdateResultType.FWUB_DLL_NOT_FOUND:
                    return "No FWU DLL";
                case FWUBlocking_UpdateResultType.FWUB_UPDATE_OK:
                    return "OK";
                default:
                    return "Unknown";
            }
        }
    }
}
