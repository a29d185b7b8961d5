/*
 * Hands out slot numbers 1 to 8, lowest free first, and takes them back, tracking occupancy in a
 * flag array.
 */
namespace BRIDATIA
{
    internal class SlotManager
    {
        private bool[] isOccupied;

        public SlotManager()
        {
            // One extra element lets slot values index the array directly; GetSlot never marks
            // element 0, NOT_SET.
            isOccupied = new bool[ToolConfig.MAX_HANDSETS_CONNECTED+1];
            for (int i = 1; i < isOccupied.Length; i++)
            {
                isOccupied[i] = false;
            }
        }

        public ToolConfig.BRIDATIASlotNmbType GetSlot()
        {
            // E.g. with slots 1 and 2 taken and 3 freed, returns 3.
            for (ToolConfig.BRIDATIASlotNmbType slot = ToolConfig.BRIDATIASlotNmbType.BRIDATIA_SLOT_1; (int)slot < isOccupied.Length; slot++)
            {
                if (!isOccupied[(int)slot])
                {
                    isOccupied[(int)slot] = true;
                    return slot;
                }
            }
            // All slots are occupied; callers get BRIDATIA_SLOT_NOT_SET instead of a slot number.
            return ToolConfig.BRIDATIASlotNmbType.BRIDATIA_SLOT_NOT_SET;
        }

        public void FreeSlot(ToolConfig.BRIDATIASlotNmbType slot)
        {
            isOccupied[(int)slot] = false;
        }
    }
}
