/*
 * Pairs a RosPrimitiveType value with an untyped InfoData object; the constructor sets both, and
 * both stay writable.
 */
using static Common.Ros;

namespace BRIDATIA
{
    public class ProgressInfo
    {
        public RosPrimitiveType Primitive { get; set; }
        public object InfoData { get; set; }

        public ProgressInfo(RosPrimitiveType primitive, object infoData)
        {
            Primitive = primitive;
            InfoData = infoData;
        }
    }
}
