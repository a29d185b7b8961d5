/*
 * Decides whether a firmware update may go ahead for the connected handset and turns the outcome
 * into long or short text. The constructor reads the product string from the communication object
 * once and picks a product configuration value and a matching HSQueryInterface implementation.
 * Later calls hand the work to that implementation. UpdateAllowed compares the version read over
 * the USB link with the version from the update control settings, and the message helpers map the
 * resulting code to text. Methods that take no code argument rerun the whole check on each call.
 */
using System;

namespace BRIDATIA
{
    internal class FwuBlocking
    {
        /// <summary>
        /// Product-specific implementation chosen in the constructor; every version query and the
        /// allow decision go through it.
        /// </summary>
        HSQueryInterface hs;
        String HsType;
        FwuCommunication FwuInfo;
        ProductTypes Product;

        public FwuBlocking(FwuCommunication fwuCommunication)
        {

            // The product string is read only here, so a later change to LocalHSinfo doesn't
            // switch the implementation.
            HsType = fwuCommunication.LocalHSinfo.sProduct;
            FwuInfo = fwuCommunication;
            switch (HsType)
            {
                case "8262DECT":
                    Product = ProductTypes.FWUBLOCK_CFG_8262DECT;
                    hs = new FWUBlocking_8262DECT();
                    break;
                // Both product strings share one configuration, so "NEC I766x" gets the same I766
                // handling as "NEC I766".
                case "NEC I766":
                case "NEC I766x":
                    Product = ProductTypes.FWUBLOCK_CFG_I766;
                    hs = new FWUBlocking_I766();
                    break;
                case "NEC G566":
                    Product = ProductTypes.FWUBLOCK_CFG_G566;
                    hs = new FWUBlocking_G566();
                    break;
                // Any unlisted product string, null included, falls to the generic implementation
                // with FWUBLOCK_CFG_MAX as the product value.
                default:
                    Product = ProductTypes.FWUBLOCK_CFG_MAX;
                    hs = new FWUBlocking_Generic();
                    break;
            }
        }

        public FWUB_VersionIdType GetVersionFromFWUCtrlSettings()
        {
            return hs.GetVersionFromFWUFile(FwuInfo, HsType);
        }

        public FWUB_VersionIdType GetVersionFromUSBComm()
        {
            return hs.GetVersionFromFWUComm(FwuInfo, HsType);
        }

        public FWUBlocking_UpdateResultType UpdateAllowed()
        {
            // C# evaluates arguments left to right, so the USB version is queried before the
            // settings version, and both are read afresh on every call.
            return hs.UpdateAllowed(GetVersionFromUSBComm(),
                                    GetVersionFromFWUCtrlSettings(),
                                    Product);
        }

        /// <summary>
        /// True for every code other than FWUB_UPDATE_OK, so a missing DLL or an unknown code also
        /// blocks the update.
        /// </summary>
        public Boolean UpdateNotAllowed()
        {
            return UpdateAllowed() != FWUBlocking_UpdateResultType.FWUB_UPDATE_OK;
        }

        public String Get_ErrorMessage(FWUBlocking_UpdateResultType code)
        {
            return Get_ErrorMessageFromCode(code);
        }

        /// <summary>
        /// Runs a full UpdateAllowed check, so calling this after UpdateNotAllowed queries both
        /// versions a second time.
        /// </summary>
        public String Get_ErrorMessage()
        {
            var code = UpdateAllowed();
            return Get_ErrorMessageFromCode(code);
        }

        /// <summary>
        /// Codes with no case of their own get a generic unknown-error text rather than an empty
        /// string.
        /// </summary>
        public String Get_ErrorMessageFromCode(FWUBlocking_UpdateResultType code)
        {
            String str = "";
            switch (code)
            {
                case FWUBlocking_UpdateResultType.FWUB_BANNED:
                    str = "Selected firmware is not allowed to be used.";
                    break;
                case FWUBlocking_UpdateResultType.FWUB_INCOMPATIBLE:
                    str = "Selected firmware is not compatible with current firmware.";
                    break;
                case FWUBlocking_UpdateResultType.FWUB_NOT_SUPP_BY_HW:
                    str = "Selected firmware is not support by this hardware version.";
                    break;
                case FWUBlocking_UpdateResultType.FWUB_DLL_NOT_FOUND:
                    str = "FWU service dll for the project is missing. Please consult Help file.";
                    break;
                case FWUBlocking_UpdateResultType.FWUB_UPDATE_OK:
                    str = "Selected firmware ok.";
                    break;
                default:
                    str = "Selected firmware generated unknown error code.";
                    break;
            }
            return str;
        }

        /// <summary>
        /// Also reruns UpdateAllowed, so the result can differ from an earlier check if either
        /// version source changed in between.
        /// </summary>
        public String Get_ShortErrorMessage()
        {
            var code = UpdateAllowed();
            return Get_ShortErrorMessageFromCode(code);
        }

        /// <summary>
        /// Mirrors the cases of Get_ErrorMessageFromCode one for one, so a new result code needs a
        /// case in both switches.
        /// </summary>
        public String Get_ShortErrorMessageFromCode(FWUBlocking_UpdateResultType code)
        {
            String str = "";
            switch (code)
            {
                case FWUBlocking_UpdateResultType.FWUB_BANNED:
                    str = "Not Allowed";
                    break;
                case FWUBlocking_UpdateResultType.FWUB_INCOMPATIBLE:
                    str = "Incompatible";
                    break;
                case FWUBlocking_UpdateResultType.FWUB_NOT_SUPP_BY_HW:
                    str = "HW Not Supported";
                    break;
                case FWUBlocking_UpdateResultType.FWUB_DLL_NOT_FOUND:
                    str = "No FWU DLL";
                    break;
                case FWUBlocking_UpdateResultType.FWUB_UPDATE_OK:
                    str = "OK";
                    break;
                default:
                    str = "Unknown";
                    break;
            }
            return str;
        }
    }
}
