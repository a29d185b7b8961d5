/*
 * Maintains a per-user list of device configurations (name, baud rate, target type), stored one
 * per line as quoted, comma-separated fields in a cfg file under the application data folder. The
 * constructor fills the baud and target combo boxes, then either reseeds the working file from the
 * default file or reads it as it is. RefreshUi re-reads the file into ModelNameArray and rebuilds
 * the device list. Save, Remove and Restore write the file first and then call RefreshUi, so after
 * each change the list matches the file. A format error found while reading ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BRIDATIA
{
    public partial class ConfigurationForm : Form
    {
        #region Private Variables
        // <list> contains all found models and their info from cfg file
        private List<string[]> ModelNameArray;

        /// <summary>
        /// Stored in the cfg file as these exact strings and matched back with FindString when a
        /// device is selected.
        /// </summary>
        private string[] baudRates = { "230400", "115200", "57600", "19200", "9600" };

        /// <summary>
        /// Working file that Save, Remove and Restore write; the default file below is only read,
        /// to reseed it.
        /// </summary>
        private string cfgFileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\UnifiedSupportTool\\ModelName.cfg";

        private string defaultCfgFileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\UnifiedSupportTool\\DefaultModelName.cfg";

        private string modelName;

        /// <summary>
        /// IsValidFilename builds its regex from this array, so it must be set before any save.
        /// </summary>
        private char[] invalidFileChars;
        #endregion

        public ConfigurationForm()
        {
            InitializeComponent();

            invalidFileChars = Path.GetInvalidFileNameChars();
            AddAllBaudRatesToComboBox();
            AddAllTargetTypesToComboBox();

            // A missing file and a zero-length file are both reseeded from the defaults; any other
            // file is read unchanged.
            if (!File.Exists(cfgFileName))
            {               
                RestoreDefaults();
            }
            else if (new System.IO.FileInfo(cfgFileName).Length == 0)
            {
                RestoreDefaults();
            }
            else
            {
                RefreshUi();
            }
        }

        #region Private Methods
        // Populate device model names combo box
        private void SetupModelName()
        {
            try
            {
                deviceComboBox.Items.Clear();
                // Column 0 of each row is the model name, and the list keeps the file's line
                // order.
                for (int i = 0; i < ModelNameArray.Count; i++)
                {
                    deviceComboBox.Items.Add(ModelNameArray[i][0]);
                }
            }
            catch (Exception ex)
            {
                // Any exception while filling the list ends the whole process, not just this form.
                MessageBox.Show(ex.Message + "\nCFG file empty or not filled in correctly!");
                Environment.Exit(1);
            }
        }

        // Read values from .cfg file and store them to list
        private bool ReadCfgFile(out List<string[]> dataArray, string fileName)
        {
            // The list is created before the try, so if reading fails the caller still gets the
            // rows read so far, possibly none, along with false.
            dataArray = new List<string[]>();
            try
            {
                string strLine;
                int lines = 0;
                int idx;
                using (System.IO.StreamReader file = new System.IO.StreamReader(fileName))
                while ((strLine = file.ReadLine()) != null)
                {
                    int quoteCount = 0;
                    int index = 0;

                    lines++;

                    //count num of "
                    while ((idx = strLine.IndexOf('"', index)) != -1)
                    {
                        quoteCount++;
                        index = idx + 1;
                    }
                    //remove ""
                    strLine = strLine.Replace("\"", "");
                    int commaCount = 0;
                    index = 0;
                    //count num of ,
                    while ((idx = strLine.IndexOf(',', index)) != -1)
                    {
                        commaCount++;
                        index = idx + 1;
                    }
                    //each cfg item should be enclosed in "" and items separated by , (at least three items)
                    if (quoteCount != 2 * (commaCount + 1) || quoteCount < 6)
                    {
                        MessageBox.Show("CFG format NOT correct in line " + lines +
                                        "\nFormat: \"Model Name\",\"COM Port\", \"Flash Type\" !");
                        // The process exits at the first bad line, so nothing after it is read.
                        Environment.Exit(1);
                    }

                    // Spaces beside the commas stay in the fields, and extra fields beyond three
                    // are kept here but dropped on write.
                    dataArray.Add(strLine.Split(','));
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Read CFG file exception: " + ex.Message);
                return false;
            }
        }

        // Writes the models' parameters to the .cfg file
        private bool WriteCfgFile(List<string[]> dataArray, string fileName, bool append)
        {
            try
            {
                // When append is false the file is truncated and rewritten; when true, only the
                // given rows are added at the end.
                using (StreamWriter file = new StreamWriter(fileName, append))
                for (int i = 0; i < dataArray.Count; ++i)
                {
                    // Null rows are skipped, which is how Remove drops an entry from the file.
                    if(dataArray[i] != null)
                    {
                        string s = "\"" + dataArray[i][0] + "\",\"" + dataArray[i][1] + "\",\"" + dataArray[i][2] + "\"";
                        file.WriteLine(s);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Read CFG file exception: " + ex.Message);
                return false;
            }
        }

        // Copy default cfg file to custom cfg file.
        private void RestoreDefaults()
        {
            List<string[]> defaultArrayList;
            // Return values are ignored: if the default file cannot be read, a partial or empty
            // list is written and the working file ends up short or empty.
            ReadCfgFile(out defaultArrayList, defaultCfgFileName);
            WriteCfgFile(defaultArrayList, cfgFileName, false);
            RefreshUi();
        }

        // Check if input characters are illegal
        private bool IsValidFilename(string testName)
        {
            // Escaping turns every invalid character into a literal member of the character class,
            // so one occurrence rejects the name; an empty name has no characters and passes.
            Regex containsABadCharacter = new Regex("[" + Regex.Escape(new string(invalidFileChars)) + "]");
            if (containsABadCharacter.IsMatch(testName))
            {
                return false;
            }

            return true;
        }

        // Find the index of the cfg string that match the input
        private bool FindCfgMatch(out int index, int ComboBoxNo, string ComboBoxName)
        {
            // Linear scan with an exact, case-sensitive comparison on the given column; the first
            // match wins, and index ends at Count when nothing matches.
            index = 0;
            bool found = false;
            while (index < ModelNameArray.Count)
            {
                if (ModelNameArray[index][ComboBoxNo] == ComboBoxName)
                {
                    found = true;
                    break; //match
                }
                ++index;
            }
            return found;
        }
        #endregion

        #region Public Methods

        public void AddAllTargetTypesToComboBox()
        {
            targetTypeComboBox.DataSource = null;
            // Items are the enum values; Save stores their ToString names, and device selection
            // finds them again by those names.
            targetTypeComboBox.DataSource = Enum.GetValues(typeof(FL7Library.FL7Class.TargetType));
        }

        public void AddAllBaudRatesToComboBox()
        {
            baudRateComboBox.Items.Clear();
            foreach (string s in baudRates)
            {
                baudRateComboBox.Items.Add(s);
            }
        }
        #endregion

        #region UIEventHandlers
        private void saveButton_Click(object sender, EventArgs e)
        {
            List<string[]> newModels = new List<string[]>();
            string[] newModel = new string[3];
            newModel[0] = enterDeviceNameTextBox.Text;
            if (MessageBox.Show("Save this configuration?", "Save", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                newModel[0] = enterDeviceNameTextBox.Text;
                newModel[1] = (string)baudRateComboBox.SelectedItem;
                newModel[2] = targetTypeComboBox.SelectedItem.ToString();

                // A comma would split the name into two fields of the cfg line.
                if (IsValidFilename(newModel[0]) == false || newModel[0].Contains(","))
                {
                    MessageBox.Show("Invalid characters in name");
                    return;
                }

                int idx;
                // An existing name causes the whole file to be rewritten with that row replaced,
                // while a new name is only appended. Declining the override writes nothing, but
                // the list is still refreshed and the restart notice is still shown.
                if (FindCfgMatch(out idx, 0, newModel[0]) == true)
                {
                    if (MessageBox.Show("The name " + newModel[0] + " already exist in cfg file. Override it the configuration?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // Replacing the row drops any extra fields it had beyond the first three.
                        ModelNameArray[idx] = newModel;
                        WriteCfgFile(ModelNameArray, cfgFileName, false);
                    }
                }
                else
                {
                    newModels.Add(newModel);
                    WriteCfgFile(newModels, cfgFileName, true);
                }

                RefreshUi();

                MessageBox.Show("Changes will be available in the update process after the tool is restarted");
            }
        }

        private void RefreshUi()
        {
            ReadCfgFile(out ModelNameArray, cfgFileName);
            SetupModelName();
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            DialogResult answer = MessageBox.Show("If this is a custom configuration, it can not be restored, when removed. Remove this configuration?", "Remove", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // Read whatever the answer; with no selection this is null, matches no row, and
            // nothing is removed.
            string modelNameToDelete = (string)deviceComboBox.SelectedItem;
            int index;

            if (answer == DialogResult.Yes)
            {
                if (FindCfgMatch(out index, 0, modelNameToDelete) == true)
                {
                    // The null row is skipped on write, and RefreshUi reloads the list from the
                    // file, so no null row stays in ModelNameArray for later scans.
                    ModelNameArray[index] = null;
                    WriteCfgFile(ModelNameArray, cfgFileName, false);

                    RefreshUi();

                    MessageBox.Show("Changes will be available in the update process after the tool is restarted");
                }
            }
        }

        private void restoreDefaultButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("All custom configurations will be lost. Restore defaults configuration?", "Restore defaults", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                RestoreDefaults();
                MessageBox.Show("Changes will be available in the update process after the tool is restarted");
            }
        }

        private void deviceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Shadows the field of the same name; it reads the same control through sender.
            ComboBox deviceComboBox = (ComboBox)sender;
            modelName = (string)deviceComboBox.SelectedItem;

            // Copying the name into the edit box means that saving without renaming overwrites
            // this entry.
            enterDeviceNameTextBox.Text = modelName;

            int idx;
            if (FindCfgMatch(out idx, 0, modelName) == true)
            {
                // FindString returns the first item that starts with the given text, ignoring
                // case, or -1 when none does; in that case the current selection is left as it
                // was. For example, a stored "115200" selects index 1.
                int i = baudRateComboBox.FindString(ModelNameArray[idx][1]);
                if ((i < baudRateComboBox.Items.Count) && (i >= 0))
                {
                    baudRateComboBox.SelectedIndex = i;
                }

                i = targetTypeComboBox.FindString(ModelNameArray[idx][2]);
                if ((i < targetTypeComboBox.Items.Count) && (i >= 0))
                {
                    targetTypeComboBox.SelectedIndex = i;
                }
            }
        }
        private void targetTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Save is enabled whenever the target type selection changes, including when device
            // selection sets it.
            this.saveButton.Enabled = true;
        }

        private void baudRateComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Enables Save the same way, whenever the baud rate selection changes.
            this.saveButton.Enabled = true;
        }

        #endregion
    }
}
