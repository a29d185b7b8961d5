/*
 * Holds the UART settings of one handset: a baud rate and a target type from FL7Library. Both are
 * plain read/write properties that the XML serializer can fill. Neither value is checked, and a
 * new instance has a baud rate of 0.
 */
using FL7Library;

namespace Common
{
    public class UartConfiguration
    {
        //=======================================================================
        //= Variables
        //=======================================================================
        private uint baudrate;
        private FL7Class.TargetType targetType;

        //=======================================================================
        //= Functions
        //=======================================================================
        public uint Baudrate
        {
            get { return baudrate; }
            set { baudrate = value; }

        }

        public FL7Class.TargetType TargetType
        {
            get { return targetType; }
            set { targetType = value; }

        }

    }
}
