/*
 * Decodes a six-character version string and a six-character branch string into a
 * FWUB_VersionIdType once, in the constructor, and GetVersion hands back that stored result. The
 * constructor drops the first two characters of each string. The decode helpers then read the
 * remaining four: digit 3 gives the major, digit 1 the minor, the whole branch gives a number, and
 * digits 0 and 2 with the handset type set the development flag. An input of any other length
 * leaves its string empty, which decodes to zeros with the development flag at 1.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Parallel_FWU
{
    //Decode version from the string from the DECT.
    class FWUBlocking_GetVersIdFromSolbeTra
    {
        private const UInt32 VersionLen = 6;
        private const UInt32 BranchLen = 6;
        private FWUB_VersionIdType DecodedVersion;
        private string version = "";
        private string branch = "";
        private string HsType = "";

        public FWUBlocking_GetVersIdFromSolbeTra(string HsVersion, string HsBranch, string HsType)
        {
            if (HsVersion.Length == VersionLen)
            {
                // For example, "xx5182" keeps "5182", which decodes to major 2 and minor 1.
                version = HsVersion.Substring(2);   
            }

            if (HsBranch.Length == BranchLen)
            {
                branch = HsBranch.Substring(2);
            }
                
            this.HsType = HsType;

            DecodedVersion = new FWUB_VersionIdType(Decode_ReleaseMajor(),
                            Decode_ReleaseMinor(),
                            Decode_Branch(),
                            Decode_DevelopmentVersion());
        }

        private UInt16 Decode_ReleaseMajor()
        {
            UInt16 releaseMajor = 0;


            // A non-numeric character, or an empty version, leaves the major at 0.
            if (version != "" && Char.IsNumber(version, 3))
            {
                Double conv = Char.GetNumericValue(version[3]);
                releaseMajor = System.Convert.ToUInt16(conv);
            }

            return releaseMajor;
        }

        private UInt16 Decode_ReleaseMinor()
        {
            UInt16 releaseMinor = 0;


            if (version != "" && Char.IsNumber(version, 1))
            {
                Double conv = Char.GetNumericValue(version[1]);
                releaseMinor = System.Convert.ToUInt16(conv);
            }
            return releaseMinor;
        }

        private UInt16 Decode_Branch()
        {
            UInt16 result;
            // Fails on an empty, non-numeric or out-of-range branch, giving 0.
            bool success = UInt16.TryParse(branch, out result);
            if (!success)
                result = 0;

            return result;
        }
        
        private UInt16 Decode_DevelopmentVersion()
        {
            UInt16 development = 1;
            char ProductId = GetProductIdforHS(HsType);

            // An all-zero version and branch keep the flag at 1.
            if (version == "0000" && branch == "0000")
            {
                development = 1;
            }
            else if (version != "" && version[0] == ProductId && version[2] == '8')
                development = 0;

            return development;
        }

        #region Get Product ID for HS type
        /*
        Description: Get the product ID based on the current running hand set type.
        Called by:  Decode_DevelopmentVersion()
        Parameters: 
        hs, current handset running the software
        Returns:
                '0' will be returned if ProductId is not found.
        */
       private char GetProductIdforHS(string hs)
        {
            // Any handset type but 8262DECT gets '0'.
            char ProductId = '0';

            switch (hs)
            {
                case "8262DECT":
                    ProductId = '5';
                    break;
            }
            return ProductId;
        }
        #endregion

        public FWUB_VersionIdType GetVersion()
        {
            return DecodedVersion;
        }
    }
}
