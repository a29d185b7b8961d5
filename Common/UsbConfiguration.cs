/*
 * Holds the USB identifiers of one handset as two strings, set by the XML serializer or by code.
 * Both start null, unlike Handset's name, and each is stored as given with no format check.
 */
namespace Common
{
    public class UsbConfiguration
    {
        //=======================================================================
        //= Variables
        //=======================================================================
        private string vid;
        private string pid;

        //=======================================================================
        //= Functions
        //=======================================================================
        public string Vid
        {
            get { return vid; }
            set { vid = value; }

        }

        public string Pid
        {
            get { return pid; }
            set { pid = value; }

        }

    }
}
