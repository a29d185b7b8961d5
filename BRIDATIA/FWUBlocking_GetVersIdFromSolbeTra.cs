/*
 * Turns a six-character version string and branch string into an FWUB_VersionIdType once, in the
 * constructor, and GetVersion returns that stored value. Inputs of any other length leave the
 * field empty, so the digit decoders return 0 and the branch parses as 0. The development flag
 * combines the version digits, the handset type and the nightly flag.
 */
using System;

namespace BRIDATIA
{
    //--------------------------------------------------------------------------------------
    // class implementations
    //--------------------------------------------------------------------------------------
    class FWUBlocking_GetVersIdFromSolbeTra
    {
        const uint VersionLen = 6;
        const uint BranchLen  = 6;
        private string version = "";
        private string branch  = "";
        private string HsType = "";
        private bool isNightlyBuild;
        private FWUB_VersionIdType DecodedVersion;

        public FWUBlocking_GetVersIdFromSolbeTra(string HsVersion, string HsBranch, string HsType, bool isNightlyBuild)
        {
            if (HsVersion.Length == VersionLen)
            {
                version = HsVersion.Substring(2); // drop the first two characters
            }
            if (HsBranch.Length == BranchLen)
            {
                branch = HsBranch.Substring(2); // drop the first two characters
            }
            this.HsType = HsType;
            this.isNightlyBuild = isNightlyBuild;
            // Must come after the assignments above, because every decoder reads version, branch,
            // HsType or isNightlyBuild. Example: version "AB5182" becomes "5182", which gives
            // project 5, minor 1 and major 2.
            DecodedVersion =   new FWUB_VersionIdType(Decode_ReleaseMajor(), Decode_ReleaseMinor(), Decode_Branch(), Decode_Project(), Decode_DevelopmentVersion());
        }

        private ushort Decode_ReleaseMajor()
        {
            ushort RetVal = 0;
            if ((version != "") && Char.IsNumber(version, 3))
            {
                RetVal = Convert.ToUInt16(Char.GetNumericValue(version[3]));
            }
            return RetVal;
        }

        private ushort Decode_ReleaseMinor()
        {
            ushort RetVal = 0;
            if ((version != "") && Char.IsNumber(version, 1))
            {
                RetVal = Convert.ToUInt16(Char.GetNumericValue(version[1]));
            }
            return RetVal;
        }

        private ushort Decode_Branch()
        {
            ushort RetVal;
            // TryParse fails on an empty branch or on non-numeric text, so both give 0; "0012"
            // gives 12.
            if (!ushort.TryParse(branch, out RetVal))
            {
                RetVal = 0;
            }
            return RetVal;
        }

        private ushort Decode_Project()
        {
            ushort RetVal = 0;
            if ((version != "") && Char.IsNumber(version, 0))
            {
                RetVal = Convert.ToUInt16(Char.GetNumericValue(version[0]));
            }
            return RetVal;
        }

        private ushort Decode_DevelopmentVersion()
        {
            // All-zero version and branch, or a nightly build, give 1 first. Otherwise the result
            // is 0 only when the version starts with the handset's product character and has '8'
            // third, e.g. "5182" with HsType "8262DECT"; anything else stays 1.
            ushort RetVal = 1;
            char diffChar = GetProductIdforHS(HsType);
            if (((version == "0000") && (branch == "0000")) || (isNightlyBuild))
            {
                RetVal = 1;
            }
            else
            {
                if ((version != "") && (version[0] == diffChar) && (version[2] == '8'))
                {
                    RetVal = 0;
                }
            }
            return RetVal;
        }

        private char GetProductIdforHS(string hs)
        {
            // Only HsType "8262DECT" maps to '5'; every other type returns '0'.
            char ret = '0';

            if (hs == "8262DECT")
                ret = '5';
            return ret;
        }

        public FWUB_VersionIdType GetVersion()
        {
            return DecodedVersion;
        }
    }
}
