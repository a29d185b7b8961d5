/*
 * Defines the decoded version record and the per-handset strategies behind HSQueryInterface. Each
 * strategy gets the version of the selected firmware file and of the connected handset, then asks
 * a native library whether updating from one to the other is allowed. The 8262DECT class decodes
 * with the single-digit scheme, the I766 and G566 classes use the two-digit scheme, and the
 * generic class returns zero versions and always permits the update. File versions read
 * LocalSettings and take the nightly flag; handset versions read LocalHSinfo and always pass false
 * for it.
 */
namespace BRIDATIA
{
    //--------------------------------------------------------------------------------------
    // public type definitions
    //--------------------------------------------------------------------------------------
    public struct FWUB_VersionIdType
    {
        public ushort  RelMajor;
        public ushort  RelMinor;
        public ushort  Branch;
        public ushort  Project;
        public ushort  IsDevelopmentVersion;

        public FWUB_VersionIdType(ushort Maj, ushort Min, ushort Br, ushort Pr, ushort IsDevVer)
        {
            RelMajor   = Maj;
            RelMinor   = Min;
            Branch     = Br;
            Project    = Pr;
            IsDevelopmentVersion = IsDevVer; //=0 -> release, =1 -> development
        }
    }

    //--------------------------------------------------------------------------------------
    // class implementations
    //--------------------------------------------------------------------------------------
    class FWUBlocking_8262DECT : HSQueryInterface
    {
        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUFile(FwuCommunication FwuComm, string HsType)
        {
            // The nightly flag from the settings can force the file's version to development
            // regardless of its digits.
            FWUBlocking_GetVersIdFromSolbeTra FileVersion = new FWUBlocking_GetVersIdFromSolbeTra(FwuComm.LocalSettings.selectedFileFwVersion,
                                                                                                    FwuComm.LocalSettings.selectedFileFwBranch, HsType, 
                                                                                                        FwuComm.LocalSettings.isNightlyBuild);
            return FileVersion.GetVersion();
        }

        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUComm(FwuCommunication FwuComm, string HsType)
        {
            // Passes false for the nightly flag, so only the handset's version and branch digits
            // decide its development flag.
            FWUBlocking_GetVersIdFromSolbeTra HsVersion = new FWUBlocking_GetVersIdFromSolbeTra(FwuComm.LocalHSinfo.Version,
                                                                                                    FwuComm.LocalHSinfo.Branch, HsType, false);
            return HsVersion.GetVersion();
        }

        FWUBlocking_UpdateResultType HSQueryInterface.UpdateAllowed(FWUB_VersionIdType CurrentVersion, FWUB_VersionIdType TargetVersion, ProductTypes Product)
        {
            FWUBlocking_UpdateResultType RetVal = FWUBlocking_UpdateResultType.FWUB_INCOMPATIBLE;
            try
            {
                // Initialisation with the product is repeated on each call and always comes before
                // the comparison.
                NativeMethods.FWUBlocking_InitInterfaceWrapper(Product);
                RetVal = NativeMethods.FWUBlocking_UpdateAllowedWrapper(CurrentVersion, TargetVersion);
            }
            catch (System.DllNotFoundException)
            {
                // Only a missing native library is turned into a result code; any other exception
                // from the native calls propagates to the caller.
                RetVal = FWUBlocking_UpdateResultType.FWUB_DLL_NOT_FOUND;
            }
            return RetVal;
        }

    }


    class FWUBlocking_I766 : HSQueryInterface
    {
        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUFile(FwuCommunication FwuComm, string HsType)
        {
            // Passes an empty link date, so a file version becomes development only when all zero
            // or through the nightly flag.
            FWUBlocking_GetVersIdFromVersStrNEC FileVersion = new FWUBlocking_GetVersIdFromVersStrNEC(FwuComm.LocalSettings.selectedFileFwVersion,
                                                                                                    FwuComm.LocalSettings.selectedFileFwBranch, HsType,
                                                                                                        FwuComm.LocalSettings.isNightlyBuild, "");
            return FileVersion.GetVersion();
        }

        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUComm(FwuCommunication FwuComm, string HsType)
        {
            // The handset's link date is passed here, so a connected handset whose version digits
            // equal the link-date digits is reported as development; nightly is always false.
            FWUBlocking_GetVersIdFromVersStrNEC HsVersion = new FWUBlocking_GetVersIdFromVersStrNEC(FwuComm.LocalHSinfo.Version,
                                                                                                    FwuComm.LocalHSinfo.Branch, HsType, 
                                                                                                        false, FwuComm.LocalHSinfo.LinkDate);
            return HsVersion.GetVersion();
        }

        FWUBlocking_UpdateResultType HSQueryInterface.UpdateAllowed(FWUB_VersionIdType CurrentVersion, FWUB_VersionIdType TargetVersion, ProductTypes Product)
        {
            FWUBlocking_UpdateResultType RetVal = FWUBlocking_UpdateResultType.FWUB_INCOMPATIBLE;
            try
            {
                // Same sequence as the 8262DECT class: initialise for the product, then compare,
                // with a missing library reported as FWUB_DLL_NOT_FOUND.
                NativeMethods.FWUBlocking_InitInterfaceWrapper(Product);
                RetVal = NativeMethods.FWUBlocking_UpdateAllowedWrapper(CurrentVersion, TargetVersion);
            }
            catch (System.DllNotFoundException)
            {
                RetVal = FWUBlocking_UpdateResultType.FWUB_DLL_NOT_FOUND;
            }
            return RetVal;
         }

    }

    class FWUBlocking_G566 : HSQueryInterface
    {
        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUFile(FwuCommunication FwuComm, string HsType)
        {
            // Identical to the I766 class: two-digit decoding with an empty link date for the
            // file.
            FWUBlocking_GetVersIdFromVersStrNEC FileVersion = new FWUBlocking_GetVersIdFromVersStrNEC(FwuComm.LocalSettings.selectedFileFwVersion,
                                                                                                    FwuComm.LocalSettings.selectedFileFwBranch, HsType,
                                                                                                        FwuComm.LocalSettings.isNightlyBuild, "");
            return FileVersion.GetVersion();
        }

        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUComm(FwuCommunication FwuComm, string HsType)
        {
            FWUBlocking_GetVersIdFromVersStrNEC HsVersion = new FWUBlocking_GetVersIdFromVersStrNEC(FwuComm.LocalHSinfo.Version,
                                                                                                    FwuComm.LocalHSinfo.Branch, HsType, 
                                                                                                        false, FwuComm.LocalHSinfo.LinkDate);
            return HsVersion.GetVersion();
        }

        FWUBlocking_UpdateResultType HSQueryInterface.UpdateAllowed(FWUB_VersionIdType CurrentVersion, FWUB_VersionIdType TargetVersion, ProductTypes Product)
        {
            FWUBlocking_UpdateResultType RetVal = FWUBlocking_UpdateResultType.FWUB_INCOMPATIBLE;
            try
            {
                // Same initialise-then-compare sequence and exception mapping as the other handset
                // classes.
                NativeMethods.FWUBlocking_InitInterfaceWrapper(Product);
                RetVal = NativeMethods.FWUBlocking_UpdateAllowedWrapper(CurrentVersion, TargetVersion);
            }
            catch (System.DllNotFoundException)
            {
                RetVal = FWUBlocking_UpdateResultType.FWUB_DLL_NOT_FOUND;
            }
            return RetVal;
        }

    }

    class FWUBlocking_Generic : HSQueryInterface
    {
        /// <summary>
        /// Reports all-zero versions for both file and handset without reading FwuComm or HsType.
        /// </summary>
        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUFile(FwuCommunication FwuComm, string HsType)
        {
            return new FWUB_VersionIdType(0, 0, 0, 0, 0);
        }

        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUComm(FwuCommunication FwuComm, string HsType)
        {
             return new FWUB_VersionIdType(0, 0, 0, 0, 0);
        }

        FWUBlocking_UpdateResultType HSQueryInterface.UpdateAllowed(FWUB_VersionIdType CurrentVersion, FWUB_VersionIdType TargetVersion, ProductTypes Product)
        {
             // No native call is made, so updates are never blocked for handsets handled by this
             // class, even when the native library is absent.
             return FWUBlocking_UpdateResultType.FWUB_UPDATE_OK;
        }

    }
}
