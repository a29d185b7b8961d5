/*
 * Creates the update screen's internal types by name with Activator.CreateInstance from the
 * MainForm assembly and invokes their members through Ui.Call. Each test is therefore bound to
 * those exact type and member names.
 */
using System;
using System.Linq;
using BRIDATIA;
using Xunit;

namespace UnifiedSupportTool.Tests
{
    /// <summary>The rules the FWU screen rests on: version decoding, blocking, slot numbers.</summary>
    public class FwuRuleTests
    {
        private static object New(string type, params object[] args)
        {
            // The BRIDATIA namespace is prefixed to the name. args must match a constructor's
            // parameters in order and type.
            return Activator.CreateInstance(typeof(MainForm).Assembly.GetType("BRIDATIA." + type), args);
        }

        private static FWUB_VersionIdType NecVersion(string version, string branch, bool nightly, string linkDate)
        {
            // The project is fixed to G566. Only the version, branch, nightly flag and link date
            // vary between calls.
            return (FWUB_VersionIdType)Ui.Call(New("FWUBlocking_GetVersIdFromVersStrNEC", version, branch, "G566", nightly, linkDate), "GetVersion");
        }

        [Fact]
        public void NecVersionsDecodeReleaseBranchAndDevelopmentBuilds()
        {
            FWUB_VersionIdType release = NecVersion("0x1234", "0x0005", false, "");
            // 0x1234 splits into major 12 and minor 34, and branch 0x0005 gives 5. A non-nightly
            // build with no link date has IsDevelopmentVersion 0.
            Assert.Equal(new ushort[] { 12, 34, 5, 0, 0 }, new[] { release.RelMajor, release.RelMinor, release.Branch, release.Project, release.IsDevelopmentVersion });
            Assert.Equal(1, NecVersion("0x1234", "0x0005", true, "").IsDevelopmentVersion);
            // A non-empty link date marks a development build even with nightly false.
            Assert.Equal(1, NecVersion("0x2401", "0x0005", false, "20.24.01.15.").IsDevelopmentVersion);
            FWUB_VersionIdType malformed = NecVersion("0x12", "0x5", false, "");
            // Strings too short to split decode to all zeros instead of throwing.
            Assert.Equal(0, malformed.RelMajor + malformed.RelMinor + malformed.Branch);
        }

        [Fact]
        public void BlockingAllowsUnlistedProductsAndRefusesWithoutTheServiceDll()
        {
            var comm = new FwuCommunication(null, null);
            comm.LocalHSinfo.sProduct = "8242DECT";
            object generic = New("FwuBlocking", comm);
            // 8242DECT is blocked by nothing: the check reports the update as allowed.
            Assert.Equal(false, Ui.Call(generic, "UpdateNotAllowed"));
            comm.LocalHSinfo.sProduct = "8262DECT";
            comm.LocalHSinfo.Version = "0x5581";
            comm.LocalHSinfo.Branch = "0x0005";
            comm.LocalSettings.selectedFileFwVersion = "0x5590";
            comm.LocalSettings.selectedFileFwBranch = "0x0005";
            object dect = New("FwuBlocking", comm);
            // 8262DECT, with a newer file on the same branch, still gets FWUB_DLL_NOT_FOUND. Its
            // short and long messages come from that code.
            Assert.Equal(FWUBlocking_UpdateResultType.FWUB_DLL_NOT_FOUND, Ui.Call(dect, "UpdateAllowed"));
            Assert.Equal("No FWU DLL", Ui.Call(dect, "Get_ShortErrorMessage"));
            // A code outside the known values (99) gets the generic unknown-error text.
            Assert.Equal("Selected firmware generated unknown error code.", Ui.Call(dect, "Get_ErrorMessageFromCode", (FWUBlocking_UpdateResultType)99));
        }

        [Fact]
        public void SlotsAreHandedOutLowestFirstUpToEight()
        {
            object slots = New("SlotManager");
            var taken = Enumerable.Range(0, 9).Select(i => (ToolConfig.BRIDATIASlotNmbType)Ui.Call(slots, "GetSlot")).ToList();
            // On a fresh manager, nine requests give slots 1 to 8 in order, and the ninth gets
            // BRIDATIA_SLOT_NOT_SET. After slot 3 is freed, the next request gets 3 back, the
            // lowest free slot.
            Assert.Equal(Enumerable.Range(1, 8), taken.Take(8).Select(s => (int)s));
            Assert.Equal(ToolConfig.BRIDATIASlotNmbType.BRIDATIA_SLOT_NOT_SET, taken[8]);
            Ui.Call(slots, "FreeSlot", ToolConfig.BRIDATIASlotNmbType.BRIDATIA_SLOT_3);
            Assert.Equal(ToolConfig.BRIDATIASlotNmbType.BRIDATIA_SLOT_3, Ui.Call(slots, "GetSlot"));
        }
    }
}
