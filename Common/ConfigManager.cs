/*
 * Loads a list of handset definitions from an XML file in the user's application-data folder and
 * exposes it through HandsetList. The constructor reads the file at once and stores the result in
 * a static field. All instances therefore share one list, and each new instance replaces it for
 * the others. A missing file or folder shows a message box and ends the process; other read errors
 * leave the constructor as exceptions. A private method can serialize a list back to the same
 * path.
 */
using System.Collections.Generic;
using System.Xml;

namespace Common
{
    public class ConfigManager
    {
        //=======================================================================
        //= Variables
        //=======================================================================
        static List<Handset> handsetList;
        /// <summary>
        /// The full path is built once in the constructor, and reading and writing both use it.
        /// </summary>
        private string configFile;

        //=======================================================================
        //= Functions
        //=======================================================================
        public ConfigManager()
        {
            configFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\UnifiedSupportTool\\HandsetConfig.xml";
            // If the file or its folder is missing, ReadConfigurations exits the process and never
            // returns. Otherwise this may still be null when the XML does not match List<Handset>.
            handsetList = ReadConfigurations();
        }

        public List<Handset> HandsetList
        {
            get { return handsetList; }
            private set { handsetList = value; }
        }

        /// <summary>
        /// Returns null if the root element is not a serialized List&lt;Handset&gt;. Only a missing
        /// file or folder is caught; other IO or XML errors propagate to the caller.
        /// </summary>
        private List<Handset> ReadConfigurations()
        {
            System.Xml.Serialization.XmlSerializer serializer = null;
            XmlReader xmlReader = null;
            List<Handset> handsetConfig = null;

            try
            {
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Handset>));
                // FileMode.Open needs an existing file, so this is the line that raises the two
                // exceptions the catch filter accepts.
                System.IO.Stream file = new System.IO.FileStream(configFile, System.IO.FileMode.Open);
                // With DTD processing prohibited, a file that declares a DTD makes reading throw
                // an XmlException instead of processing the DTD.
                xmlReader = new XmlTextReader(file) { DtdProcessing = DtdProcessing.Prohibit };
                // CanDeserialize tests the root element against the one the serializer expects,
                // and Deserialize then reads from that same reader.
                if (serializer.CanDeserialize(xmlReader))
                {
                    handsetConfig = (List<Handset>)serializer.Deserialize(xmlReader);
                }
            }
            catch (System.IO.IOException e) when (e is System.IO.FileNotFoundException || e is System.IO.DirectoryNotFoundException)
            {
                // handsetConfig is assigned only as the last step of the try, so it is still null
                // whenever this catch runs.
                if (handsetConfig == null)
                {
                            System.Windows.Forms.MessageBox.Show("Config file not found. Closing tool. (" + e.Message + ")");
                            // MessageBox.Show blocks until the user closes it, and the process
                            // then exits with code 0.
                            System.Environment.Exit(0);
                }

            }
            finally
            {
                // The reader is null if building the serializer or the file stream threw, so only
                // a reader that was created gets closed.
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
            }

            return handsetConfig;
        }

        /// <summary>
        /// Replaces the file's contents with the serialized list and builds the serializer from the
        /// list's runtime type. StreamWriter creates a missing file but needs the folder to exist.
        /// </summary>
        private void WriteConfiguration(List<Handset> handsets)
        {
            System.IO.TextWriter textWriter = null;
            System.Xml.Serialization.XmlSerializer serializer = null;

            try
            {
                textWriter = new System.IO.StreamWriter(configFile);
                serializer = new System.Xml.Serialization.XmlSerializer(handsets.GetType());
                serializer.Serialize(textWriter, handsets);
                textWriter.Close();
            }
            catch (System.IO.FileNotFoundException e)
            {
                System.Windows.Forms.MessageBox.Show("Config file not found. Closing tool. (" + e.Message + ")");
            }
            finally
            {
                if (textWriter != null)
                {
                    // This repeats the Close in the try for the path where Serialize threw; a
                    // second Close on a StreamWriter has no further effect.
                    textWriter.Close();
                }
            }
        }
    }
}
