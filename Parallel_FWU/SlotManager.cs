namespace Parallel_FWU
{
    /// <summary>
    /// Hands out numbered slots from BRIDATIA_SLOT_1 up to MAX_NBR_OF_BRIDATIA_SLOTS, first free one first.
    /// </summary>
    class SlotManager
    {
        private bool[] isOccupied;

        public SlotManager()
        {
            isOccupied = new bool[(int)ToolConfig.BRIDATIASlotNmbType.MAX_NBR_OF_BRIDATIA_SLOTS];
            for (int i = 1; i < isOccupied.Length; ++i )
            {
                isOccupied[i] = false;
            }
        }

        /// <summary>
        /// Marks the lowest free slot as taken and returns it, or BRIDATIA_SLOT_NOT_SET when all are in
        /// use; index 0 is never handed out.
        /// </summary>
        public ToolConfig.BRIDATIASlotNmbType GetSlot()
        {
            for (ToolConfig.BRIDATIASlotNmbType index = ToolConfig.BRIDATIASlotNmbType.BRIDATIA_SLOT_1; index < ToolConfig.BRIDATIASlotNmbType.MAX_NBR_OF_BRIDATIA_SLOTS; ++index)
            {
                if (!isOccupied[(byte)index])
                {
                    isOccupied[(byte)index] = true;
                    return index;
                }
            }
            return ToolConfig.BRIDATIASlotNmbType.BRIDATIA_SLOT_NOT_SET;
        }

        /// <summary>
        /// Freeing a slot that is already free has no effect.
        /// </summary>
        public void FreeSlot(ToolConfig.BRIDATIASlotNmbType slot)
        {
            isOccupied[(byte)slot] = false;
        }
    }
}
