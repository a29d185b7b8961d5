/*
 * Describes one handset entry of the XML configuration: a name, release-label keywords, and nested
 * UART and USB settings. The public parameterless constructor and public read/write properties are
 * what XmlSerializer needs to build these objects from the file. Each property simply stores or
 * returns its field.
 */
using System.Collections.Generic;

namespace Common
{
    public class Handset
    {
        //=======================================================================
        //= Variables
        //=======================================================================
        private string name;
        private List<string> releaseLabelKeywords;
        private UartConfiguration uartConfig;
        private UsbConfiguration usbConfig;

        //=======================================================================
        //= Functions
        //=======================================================================
        public Handset()
        {
            // The defaults give a new handset an empty name, an empty keyword list and non-null
            // settings objects when nothing overwrites them.
            name = "";
            releaseLabelKeywords = new List<string>();
            uartConfig = new UartConfiguration();
            usbConfig = new UsbConfiguration();
        }

        public string Name
        {
            get { return name; }
            set { name = value; }

        }

        /// <summary>
        /// The list is stored as given, with no check for duplicates, empty strings or null.
        /// </summary>
        public List<string> ReleaseLabelKeywords
        {
            get { return releaseLabelKeywords; }
            set { releaseLabelKeywords = value; }

        }

        public UartConfiguration UartConfig
        {
            get { return uartConfig; }
            set { uartConfig = value; }

        }

        public UsbConfiguration UsbConfig
        {
            get { return usbConfig; }
            set { usbConfig = value; }
        }
    }
}
