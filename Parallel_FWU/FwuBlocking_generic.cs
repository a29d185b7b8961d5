/*
 * Fallback for handset types without their own rules: both version queries return an all-zero
 * version, and every update is reported as allowed.
 */
using System;
using UartFwuLib;

namespace Parallel_FWU
{
    class FWUBlocking_Generic : HSQueryInterface
    {
        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUFile(FwuCommunication FwuComm, string HsType)
        {
            return new FWUB_VersionIdType(0, 0, 0, 0);
        }

        FWUB_VersionIdType HSQueryInterface.GetVersionFromFWUComm(FwuCommunication FwuComm, string HsType)
        {
            return new FWUB_VersionIdType(0, 0, 0, 0);
        }
        FWUBlocking_UpdateResultType HSQueryInterface.UpdateAllowed(FWUB_VersionIdType CurrentVersion, FWUB_VersionIdType TargetVersion)
        {
            // Returned without looking at either version.
            return FWUBlocking_UpdateResultType.FWUB_UPDATE_OK;
        }
    }
}
