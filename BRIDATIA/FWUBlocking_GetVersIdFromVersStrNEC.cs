/*
 * Decodes a version string, a branch string and an optional link-date string into an
 * FWUB_VersionIdType in the constructor, and GetVersion returns the stored result. Major and minor
 * are each two-digit numbers, the project is always 0, and the development flag starts as 0
 * (release). Version and branch inputs are used only when they are exactly six characters long,
 * after dropping the first two.
 */
using System;

namespace BRIDATIA
{
    //--------------------------------------------------------------------------------------
    // class implementations
    //--------------------------------------------------------------------------------------
    class FWUBlocking_GetVersIdFromVersStrNEC
    {
        private const uint VersionLen = 6;
        private const uint BranchLen  = 6;
        private string version = "";
        private string branch  = "";
        private string HsType = "";
        private string LinkDate = "";
        private bool isNightlyBuild;
        private FWUB_VersionIdType DecodedVersion;

        public FWUBlocking_GetVersIdFromVersStrNEC(string HsVersion, string HsBranch, string HsType, bool isNightlyBuild, string HsLinkDate)
        {
            if (HsVersion.Length == VersionLen)
            {
                version = HsVersion.Substring(2); // drop the first two characters
            }
            if (HsBranch.Length == BranchLen)
            {
                branch = HsBranch.Substring(2); // drop the first two characters
            }
            if (HsLinkDate != "") 
            {
                // Keeps the two characters at offsets 3–4 and 6–7, so a non-empty link date needs
                // at least eight characters; "abc12d34" yields "1234", which
                // Decode_DevelopmentVersion compares with the version digits.
                LinkDate = HsLinkDate.Substring(3, 2) + HsLinkDate.Substring(6, 2);     
            }
            this.HsType = HsType;
            this.isNightlyBuild = isNightlyBuild;
            // Runs last because the decoders read the fields set above; with version "0312" this
            // gives major 3 and minor 12.
            DecodedVersion =   new FWUB_VersionIdType(Decode_ReleaseMajor(), Decode_ReleaseMinor(), 
                                                      Decode_Branch(), Decode_Project(), Decode_DevelopmentVersion());
        }

        private ushort Decode_ReleaseMajor()
        {
            ushort RetVal = 0;
            // Both characters must be numeric, otherwise major stays 0; the value is the tens
            // digit times ten plus the units digit, e.g. '1','5' gives 15.
            if ((version != "") && (Char.IsNumber(version, 0)) && (Char.IsNumber(version, 1)))
            {
                double vMajorTens = Char.GetNumericValue(version[0]);
                double vMajorUnits = Char.GetNumericValue(version[1]);
                RetVal = Convert.ToUInt16((vMajorTens * 10) + vMajorUnits);
            }
            return RetVal;
        }

        private ushort Decode_ReleaseMinor()
        {
            ushort RetVal = 0;
            if ((version != "") && (Char.IsNumber(version, 2)) && (Char.IsNumber(version, 3)))
            {
                double vMinorTens = Char.GetNumericValue(version[2]);
                double vMinorUnits = Char.GetNumericValue(version[3]);
                RetVal = Convert.ToUInt16((vMinorTens * 10) + vMinorUnits);
            }
            return RetVal;
        }

        private ushort Decode_Branch()
        {
            ushort RetVal;
            // An empty branch (input not six characters) or non-numeric text fails TryParse and
            // gives 0.
            if (!ushort.TryParse(branch, out RetVal))
            {
                RetVal = 0;
            }
            return RetVal;
        }

        private ushort Decode_Project()
        {
            return 0;
        }

        private ushort Decode_DevelopmentVersion()
        {
            ushort RetVal = 0;
            // Defaults to release; development when version and branch are all zero, when nightly,
            // or when the version digits equal the link-date digits (both present).
            if ((version == "0000") && (branch == "0000") || isNightlyBuild || (version != "" && version == LinkDate))
            {
                RetVal = 1;
            }
            return RetVal;
        }

        private char GetProductIdforHS(string hs)
        {
            char ret = '0';

            return ret;
        }

        public FWUB_VersionIdType GetVersion()
        {
            return DecodedVersion;
        }
    }
}
