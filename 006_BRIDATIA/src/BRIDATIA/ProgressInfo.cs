namespace BRIDATIA
{
    public class ProgressInfo
    {
        /// <summary>
        /// Says how InfoData should be read.
        /// </summary>
        public PrimitiveType Primitive { get; set; }
        public object InfoData { get; set; }

        public ProgressInfo(PrimitiveType primitive, object infoData)
        {
            Primitive = primitive;
            InfoData = infoData;
        }
    }
}
