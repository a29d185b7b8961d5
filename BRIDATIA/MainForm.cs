/*
 * Runs a two-mode firmware update tool. USB handsets appear as PanelDevice panels on the first
 * tab, and serial devices from UartManager appear as FL7Slot controls on the second tab. The
 * constructor loads the per-user model file, picks the model that sets the USB vendor and product
 * IDs, and builds the Model menu. AddUsbManager then registers a master Hid for device
 * notifications and enumerates handsets that are already plugged in. USB attach and detach events
 * go through UsbEventHandlerCallback, and serial add and remove go through the UART callbacks.
 * Controltabs runs whenever any panel or slot raises updateCompletedEvent: it locks one mode while
 * the other has a device busy, and in auto-test mode it ends the process with a result code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using static BRIDATIA.ToolConfig;
using System.Threading.Tasks;
using WFF_GenericHID_Communication_Library;
using Common;
using FlashLoader;
using BRIDATIA.Properties;
using static FlashLoader.FL7Slot;
using System.Runtime.Hosting;

namespace BRIDATIA
{
    public class MainForm : Form
    {
        /// <summary>
        /// Top-left corner of the first panel or slot on a tab page. RedrawPanels and RedrawSlot
        /// add whole multiples of the spacings below to it.
        /// </summary>
        private const int ORIGIN_X_COORD = 7;
        private const int ORIGIN_Y_COORD = 50;

        /// <summary>
        /// Shared starting point for both layouts. With spacings of 240 and 200, column 2 of row 1
        /// (both zero-based) lands at (7 + 480, 50 + 200) = (487, 250).
        /// </summary>
        private Point Origin = new Point(ORIGIN_X_COORD, ORIGIN_Y_COORD);
        private Point locationOfLastHidPanel = new Point(ORIGIN_X_COORD, ORIGIN_Y_COORD);

        /// <summary>
        /// Distance between the left edges of neighbouring columns and the top edges of
        /// neighbouring rows, in pixels, for both USB panels and UART slots.
        /// </summary>
        private const int HORIZONTAL_SPACING = 240;
        private const int VERTICAL_SPACING = 200;

        /// <summary>
        /// Limit on serial slot numbers. DeviceAddedCallback refuses a new number once
        /// numberOfUarts has reached this, and DeviceRemovedCallback clears the warning once the
        /// count is back at or below it.
        /// </summary>
        private const int MAX_NUMBER_OF_UARTS = 8;

        /// <summary>
        /// Full path of the hex file last picked in the UART download menu. It is copied to every
        /// FL7Slot when chosen and to each new slot as it is created, and it stays null until a
        /// file is chosen.
        /// </summary>
        private string hexFile;

        /// <summary>
        /// Prefix written in front of log lines from this form, so its entries can be told apart
        /// from those of the panels.
        /// </summary>
        private string logMainId = "Main thread \t\t\t";
        /// <summary>
        /// UART slots keyed by port. Values are FL7Slot instances stored as object and cast back
        /// where used. Add and remove run under _syncRoot.
        /// </summary>
        private Dictionary<String, object> connectedDevices = new Dictionary<String, object>();

        /// <summary>
        /// Count of USB handsets seen: raised for each enumerated or attached device, lowered on
        /// detach but not below zero, and reset to zero by RemoveUsbManager. Its only reader is the
        /// detach branch, which clears the too-many-handsets warning.
        /// </summary>
        private UInt32 numberOfHandsets;
        /// <summary>
        /// Count of serial devices reported. A device refused for lack of a slot is still counted,
        /// so the later removal event, which subtracts one unconditionally, leaves the count
        /// balanced.
        /// </summary>
        private UInt16 numberOfUarts;

        /// <summary>
        /// Guards the UART slots: shared by the UART add and remove handlers, the slot layout and
        /// Controltabs, which can run off the UI thread.
        /// </summary>
        private static Object _syncRoot = new Object();
        /// <summary>
        /// Holds the set of active warning flags. Each SetWarning call in this form is followed by
        /// DisplayWarningText(GetWarningText()) so the warnings box reflects the new set.
        /// </summary>
        private ToolWarning warnings = new ToolWarning();

        /// <summary>
        /// Hid used only for device notifications and enumeration, never for a transfer.
        /// AddUsbManager creates it and RemoveUsbManager sets it to null, so those two calls must
        /// stay paired.
        /// </summary>
        private Hid masterHid;

        /// <summary>
        /// Assigned in the constructor before AddUsbManager runs, because enumeration writes to the
        /// log.
        /// </summary>
        private LogWriter writer;
        /// <summary>
        /// Static model list shared with other code. The constructor reads HandsetList[0], so the
        /// list needs at least one entry.
        /// </summary>
        public static Common.ConfigManager Config = new ConfigManager();
        /// <summary>
        /// USB panels keyed by device serial number. AddUsbManager replaces the whole dictionary
        /// and RemoveUsbManager sets it to null.
        /// </summary>
        private Dictionary<string, PanelDevice> ListOfConnectedDevices;

        /// <summary>
        /// Initial values are overwritten in the constructor from the model config. Every Hid
        /// created in this form uses the current pair.
        /// </summary>
        private UInt16 SERIAL_FWU_VID = 0x0D9A;
        private UInt16 SERIAL_FWU_PID = 0x00A3;
        /// <summary>
        /// Each list holds exactly one menu, added in the constructor. The rest of the form reaches
        /// it through First() or index 0.
        /// </summary>
        private List<SelectDownloadMenu> usbDownloadList;
        private List<SelectDownloadMenu> uartDownloadList;


        /// <summary>
        /// Chooses between the packed layout and the fixed four-column grid in RedrawPanels, and
        /// decides whether hidden UART slots leave gaps in RedrawSlot.
        /// </summary>
        private bool autoArrange = global::BRIDATIA.Properties.Settings.Default.SettingAutoReArrange;
        /// <summary>
        /// Built in the constructor with two constant arguments. Its add and remove events may fire
        /// off the UI thread, and it is disposed in Dispose.
        /// </summary>
        private FlashLoader.UartManager uartManager;

        /// <summary>
        /// Filled from the constructor arguments. A non-empty path containing ".bin" switches on
        /// auto-test mode, and a non-empty model name overrides the saved model.
        /// </summary>
        private string AutoUpdateFilePath = "";
        private string AutoUpdateModel = "";

        /// <summary>
        /// Rows of ModelName.cfg after quote removal, one string array per line split on commas.
        /// Each new FL7Slot receives this list.
        /// </summary>
        private List<string[]> modelNameArray;
        private string cfgFileName;
        private string defaultCfgFileName;

        /// <summary>
        /// Index into Config.HandsetList of the current model. Every procedure text, support check
        /// and slot model name reads it, and HsToolStripMenuItem_Click changes it.
        /// </summary>
        public static int SelectedHandsetIndex = 0;
        private SelectDownloadMenu usbSelectDownloadMenu1;
        private SelectDownloadMenu uartSelectDownloadMenu1;

        /// <summary>
        /// Hands out USB panel numbers. GetSlot returns BRIDATIA_SLOT_NOT_SET or BRIDATIA_SLOT_MAX
        /// when none is left, and FreeSlot returns a number for reuse.
        /// </summary>
        private SlotManager slotManager;

        /// <summary>
        /// The main constructor
        /// </summary>
        public MainForm(string autoUpdateFile, string autoUpdateModel)
        {
            // Empty arguments keep the "" defaults, so IsAutoTestEnabled reports false and the
            // saved model setting is used.
            if (autoUpdateFile != "")
            {
                AutoUpdateFilePath = autoUpdateFile;
            }
            if (autoUpdateModel != "")
            {
                AutoUpdateModel = autoUpdateModel;
            }
            // Both config files live in a folder under the roaming application data folder of the
            // current user. The default file is the source for RestoreDefaults.
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            cfgFileName = appData + "\\UnifiedSupportTool\\ModelName.cfg";
            defaultCfgFileName = appData + "\\UnifiedSupportTool\\DefaultModelName.cfg";

            // Must run first, because the group box, menus and tab pages used below are created
            // here.
            InitializeComponent();
            slotManager = new SlotManager();

            MaximizeBox = false;
            // Capacity 9 only reserves room. Each list receives a single menu.
            usbDownloadList = new List<SelectDownloadMenu>(9);
            uartDownloadList = new List<SelectDownloadMenu>(9);
            // The USB side takes a binary image and the UART side takes a hex file. The type
            // passed here sets which kind each menu accepts.
            usbSelectDownloadMenu1 = new SelectDownloadMenu(SelectDownloadMenu.FileType.BIN_FILE);
            uartSelectDownloadMenu1 = new SelectDownloadMenu(SelectDownloadMenu.FileType.HEX_FILE);

            // Lets the form see F1 before whichever child control has focus.
            KeyPreview = true;
            KeyDown += new System.Windows.Forms.KeyEventHandler(MainForm_KeyDown);

            //
            // usbSelectDownloadMenu1
            //
            this.usbSelectDownloadMenu1.DeviceName = "Binary file";
            this.usbSelectDownloadMenu1.Index = 0;
            this.usbSelectDownloadMenu1.Location = new System.Drawing.Point(3, 21);
            this.usbSelectDownloadMenu1.Name = "usbSelectDownloadMenu1";
            this.usbSelectDownloadMenu1.Size = new System.Drawing.Size(260, 46);
            this.usbSelectDownloadMenu1.TabIndex = 2;
            this.mainSelectDlGroupBox.Controls.Add(this.usbSelectDownloadMenu1);

            //
            // uartSelectDownloadMenu1
            //
            this.uartSelectDownloadMenu1.DeviceName = "Hex file";
            this.uartSelectDownloadMenu1.Index = 0;
            this.uartSelectDownloadMenu1.Location = new System.Drawing.Point(3, 21);
            this.uartSelectDownloadMenu1.Name = "uartSelectDownloadMenu1";
            this.uartSelectDownloadMenu1.Size = new System.Drawing.Size(260, 46);
            this.uartSelectDownloadMenu1.TabIndex = 2;
            this.mainSelectDlGroupBox.Controls.Add(this.uartSelectDownloadMenu1);

            // Add to list of selectdlmenus
            // Bin file menu
            usbDownloadList.Add(this.usbSelectDownloadMenu1);
            // Hex file menu
            uartDownloadList.Add(this.uartSelectDownloadMenu1);

            // Both menus start hidden and disabled. The USB one is turned back on below because
            // the first tab is selected at start, and the UART one is shown only when the second
            // tab is chosen.
            foreach (SelectDownloadMenu menu in uartDownloadList)
            {
                menu.Enabled = false;
                menu.Hide();
            }
            foreach (SelectDownloadMenu menu in usbDownloadList)
            {
                menu.Enabled = false;
                menu.Hide();
            }

            // A missing or empty model file is rebuilt from the default file by RestoreDefaults,
            // which also fills modelNameArray. An empty file is then read a second time, which
            // yields the same rows.
            if (!File.Exists(cfgFileName))
            {
                RestoreDefaults();
            }
            else
            {
                FileInfo file = new FileInfo(cfgFileName);
                if (file.Length == 0)
                {
                    RestoreDefaults();
                }
                ReadCfgFile(out modelNameArray, cfgFileName);
            }
            // Falls back to the first model so the IDs are valid even when the saved model name is
            // not in the list. Convert.ToUInt16 with base 16 parses a hex string ("FF" gives 255)
            // and throws on non-hex text or values above FFFF.
            SERIAL_FWU_VID = Convert.ToUInt16(Config.HandsetList[0].UsbConfig.Vid, 16);
            SERIAL_FWU_PID = Convert.ToUInt16(Config.HandsetList[0].UsbConfig.Pid, 16);
            SelectedHandsetIndex = 0;
            AddModelsToMenu();

            // Only the USB menu's file events are wired to the panel callbacks. The UART menu
            // reports new files through NewHexFileCallback alone.
            usbDownloadList.First().Enabled = true;
            usbDownloadList.First().Show();
            usbDownloadList.First().newBinFileEvent += NewBinFileCallback;
            usbDownloadList.First().clearBinFileEvent += ClearBinFileCallback;

            uartDownloadList.First().newHexFileEvent += NewHexFileCallback;

            // Logging starts only after the config has been read, so config errors are reported by
            // message box, not by the log.
            writer = LogWriter.Instance;
            writer.WriteToLog(logMainId + "Main form initialized");
            // Subscribing here means serial devices already present may be reported as soon as the
            // manager starts, which happens before the USB side is built below.
            uartManager = new FlashLoader.UartManager(0x10C4, 0xEA60);
            uartManager.deviceAddedEvent += DeviceAddedCallback;
            uartManager.deviceRemovedEvent += DeviceRemovedCallback;

            // The saved model is replaced by the command-line model when one was given. If several
            // entries share the name, the last one wins, because the loop does not stop at a
            // match.
            string model = global::BRIDATIA.Properties.Settings.Default.SettingSelectedModel;
            if (AutoUpdateModel != "")
            {
                model = AutoUpdateModel;
            }
            for (int i = 0; i < Config.HandsetList.Count; i++)
            {
                if (Config.HandsetList[i].Name == model)
                {
                    SelectedHandsetIndex = i;
                    SERIAL_FWU_VID = Convert.ToUInt16(Config.HandsetList[i].UsbConfig.Vid, 16);
                    SERIAL_FWU_PID = Convert.ToUInt16(Config.HandsetList[i].UsbConfig.Pid, 16);
                }
            }

            // Besides choosing the text, CheckUsbSupport sets the USB-not-supported warning and
            // enables or disables the binary file menu for the chosen model.
            if (CheckUsbSupport())
            {
                DisplayUsbUpdateProcedureText();
            }
            else
            {
                ClearUpdateProcedureText();
            }
            // Needs the final IDs, the model index and the writer, all set above. It enumerates
            // handsets already plugged in and starts listening for new ones.
            AddUsbManager();

            // Recheck resolution when display settings change
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        /// <summary>
        /// Hides a hid panel
        /// </summary>
        /// <param name="hidPanel">Which panel to hide</param>
        private void HideHidPanel(PanelDevice hidPanel)
        {
            // Hiding takes the panel out of RedrawPanels, which skips panels whose Visible is
            // false.
            hidPanel.Hide();
        }

        /// <summary>
        /// Shows a hid panel
        /// </summary>
        /// <param name="hidPanel">Which panel to show</param>
        private void ShowHidPanel(PanelDevice hidPanel)
        {
            // Showing puts the panel back into RedrawPanels on the next redraw.
            hidPanel.Show();
        }

        /// <summary>
        /// Positions the visible HID panels on the USB tab
        /// </summary>
        private void RedrawPanels()
        {
            // Zero-based row and column counters for the packed layout. The grid branch recomputes
            // both from each panel's number.
            int rowNumber = 0;
            int panelNumber = 0;

            // Packed layout: visible panels in ascending HidPanelId order fill each row left to
            // right and wrap when a panel's right edge would pass the tab width less the left
            // margin. Hidden panels are skipped and leave no gap.
            if (autoArrange)
            {
                foreach (PanelDevice panel in ListOfConnectedDevices.Values.OrderBy(o => o.HidPanelId).ToList())
                {
                    if (panel.Visible)
                    {
                        Point panelLocation = new Point();

                        // Calculate new X coordinate
                        panelLocation.X = Origin.X + panelNumber * HORIZONTAL_SPACING;
                        // Wrap test. With the designer tab width of 962 and a panel 220 wide, the
                        // fourth panel at X 727 ends at 947, within 955, so it stays. A fifth at X
                        // 967 wraps to X 7 on the next row.
                        if (panelLocation.X + panel.Width > usbTabPage.ClientRectangle.Width - ORIGIN_X_COORD)
                        {
                            panelLocation.X = Origin.X;
                            rowNumber++;
                            panelNumber = 0;
                        }

                        // Calculate new Y coordinate
                        panelLocation.Y = Origin.Y + rowNumber * VERTICAL_SPACING;

                        // Move panel
                        panel.Location = panelLocation;

                        // Counts the panel just placed, so after a wrap the next panel goes to
                        // column 1 of the new row.
                        panelNumber++;

                        // Make sure panel is visible
                        usbTabPage.Controls.Add(panel);
                        panel.Show();
                    }
                }
            }
            else
            {
                // Grid layout: each panel's number fixes its cell in four columns, so gaps remain
                // where numbers are unused. Dictionary order does not matter here.
                foreach (PanelDevice panel in ListOfConnectedDevices.Values)
                {
                    if (panel.Visible)
                    {
                        // Slot numbers start at 1. Panel 6 gives row 5 / 4 = 1 and column 5 % 4 =
                        // 1, placing it at (247, 250). Panel 1 goes to (7, 50).
                        rowNumber = (panel.HidPanelId - 1) / 4;
                        panelNumber = (panel.HidPanelId - 1) % 4;

                        Point panelLocation = new Point();

                        // Calculate new X coordinate
                        panelLocation.X = Origin.X + panelNumber * HORIZONTAL_SPACING;

                        // Calculate new Y coordinate
                        panelLocation.Y = Origin.Y + rowNumber * VERTICAL_SPACING;

                        // Move panel
                        panel.Location = panelLocation;

                        // Make sure panel is visible
                        usbTabPage.Controls.Add(panel);
                        panel.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Clean up the UI
        /// </summary>
        private void CleanUpUi()
        {
            // Runs backwards because entries are removed by index. Keys and Values of a Dictionary
            // enumerate in the same order, and removing an entry does not reorder the others, so
            // index i names the same entry in both. Finished, failed and hidden panels are reset
            // to waiting, their handles and workers are released, and their slots go back for
            // reuse. A hidden panel is one taken off the USB tab; Visible would also be false for
            // every panel while the UART tab is showing.
            for (int i = ListOfConnectedDevices.Count - 1; i >= 0; i--)
            {
                if (!usbTabPage.Controls.Contains(ListOfConnectedDevices.Values.ElementAt(i)) ||
                    ListOfConnectedDevices.Values.ElementAt(i).State == HandsetStateType.HANDSET_UPDATE_FAILED ||
                    ListOfConnectedDevices.Values.ElementAt(i).State == HandsetStateType.HANDSET_UPDATE_COMPLETED)
                {
                    ListOfConnectedDevices.Values.ElementAt(i).State = HandsetStateType.HANDSET_WAITING;
                    ListOfConnectedDevices.Values.ElementAt(i).FwuComm.LocalHid.CloseHidHandle();
                    ListOfConnectedDevices.Values.ElementAt(i).StopUiBackgroundWorker();
                    slotManager.FreeSlot((BRIDATIASlotNmbType)ListOfConnectedDevices.Values.ElementAt(i).HidPanelId);
                    ListOfConnectedDevices.Values.ElementAt(i).Hide();
                    usbTabPage.Controls.Remove(ListOfConnectedDevices.Values.ElementAt(i));
                    ListOfConnectedDevices.Remove(ListOfConnectedDevices.Keys.ElementAt(i));
                }
            }
            // Re-lays out the panels left after the purge. In the packed layout this closes the
            // gaps left by removed panels.
            RedrawPanels();
        }

        /// <summary>
        /// Forgets the connection to a HID
        /// </summary>
        /// <param name="hidPanel">The HID panel to get forget</param>
        public void CloseHid(PanelDevice hidPanel)
        {
            // Frees the panel's slot, takes the panel off the tab, and drops its dictionary entry.
            // It does not close handles or stop timers, which the detach path and RemoveUsbManager
            // do first.
            hidPanel.State = HandsetStateType.HANDSET_WAITING;
            slotManager.FreeSlot((BRIDATIASlotNmbType)hidPanel.HidPanelId);
            hidPanel.Hide();
            usbTabPage.Controls.Remove(hidPanel);
            // The key is read from the panel's own Hid, so the removal succeeds only while that
            // serial still matches the key the panel was stored under.
            ListOfConnectedDevices.Remove(hidPanel.FwuComm.LocalHid.DeviceInformation.serialNumber);
        }

        /// <summary>
        /// Resets the last panel location and redraws the HID panels
        /// </summary>
        /// <param name="connecting"/>
        private void RearrangeHidPanels(bool connecting)
        {
            // Sets the stored last-panel position back to the origin, then lays the panels out
            // again.
            locationOfLastHidPanel = Origin;
            RedrawPanels();
        }

        /// <summary>
        /// Adds a HID to the list of known HIDs
        /// </summary>
        /// <param name="hid">The HID to add</param>
        /// <returns>Whether addition was successfull</returns>
        private PanelDevice AddHidToList(Hid hid, BRIDATIASlotNmbType slot)
        {
            // Both callers discard devices with null or empty serials before getting here, so a
            // null return is not expected from them.
            if (hid.DeviceInformation.serialNumber == null)
            {
                writer.WriteToLog("ERROR: Device with unknown serial number");
                return null;
            }

            PanelDevice hidPanel = new PanelDevice(hid);

            // Updates that finish trigger the mode lock check in Controltabs. State changes drive
            // the forced-start button through StateChangedCallback.
            hidPanel.updateCompletedEvent += Controltabs;
            hidPanel.stateChangedEvent += StateChangedCallback;

            // A second panel for the same serial replaces the first in the dictionary. The earlier
            // panel object is not hidden or freed here.
            if (!ListOfConnectedDevices.ContainsKey(hid.DeviceInformation.serialNumber))
            {
                ListOfConnectedDevices.Add(hid.DeviceInformation.serialNumber, hidPanel);
            }
            else
            {
                ListOfConnectedDevices[hid.DeviceInformation.serialNumber] = hidPanel;
            }
            // The slot number is stored as a byte. FreeSlot callers cast it back to
            // BRIDATIASlotNmbType, so slot values must fit in a byte.
            hidPanel.HidPanelId = (byte)slot;
            return hidPanel;
        }

        /// <summary>
        /// Controls which attribute of a HID device to use for search for device
        /// </summary>
        private enum searchUsing : byte
        {
            SerialNumber = 0,
            DevicePath = 1
        }

        /// <summary>
        /// Finds a HID in the list of known HIDs.
        /// </summary>
        /// <param name="value">The device to search for</param>
        /// <param name="searchMethod">Which attribute to search for</param>
        /// <returns>A PanelDevice object if successfull; else null</returns>
        private PanelDevice FindHidInList(string value, searchUsing searchMethod)
        {
            // Linear scan over all panels that returns the last match. More than one match is only
            // logged, not rejected.
            PanelDevice hidPanel = null;
            int count = 0;

            // Serial number is the dictionary key as well. The detach path searches by device
            // path, which it reads from the event.
            if (searchMethod == searchUsing.SerialNumber)
            {
                foreach (PanelDevice panel in ListOfConnectedDevices.Values)
                {
                    if (panel.FwuComm.LocalHid.DeviceInformation.serialNumber == value)
                    {
                        count++;
                        hidPanel = panel;
                    }
                }
                if (count > 1)
                {
                    writer.WriteToLog("ERROR: " + count.ToString() + " device same serial number are connected");
                }
            }
            else
            { //devicePath
                foreach (PanelDevice panel in ListOfConnectedDevices.Values)
                {
                    if (panel.FwuComm.LocalHid.DeviceInformation.devicePathName == value)
                    {
                        count++;
                        hidPanel = panel;
                    }
                }
                if (count > 1)
                {
                    writer.WriteToLog("ERROR: " + count.ToString() + " device same device path are connected");
                }
            }
            return hidPanel;
        }

        /// <summary>
        /// Check if device is in the list of known HIDs
        /// </summary>
        /// <param name="value">The device to search for</param>
        /// <param name="searchMethod">Which attribute to search for</param>
        /// <returns>true if device is found otherwise false</returns>
        private Boolean IsHidInList(string value, searchUsing searchMethod)
        {
            // Scans the panels through FindHidInList. Callers that then call FindHidInList again
            // scan the list twice.
            if (FindHidInList(value, searchMethod) != null)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Lists all physically connected HID devices
        /// </summary>
        /// <returns>The number of detected HIDs</returns>
        private int ListConnectedHids()
        {
            // Enumerates current devices through the master Hid. Each device with a serial gets a
            // slot, a new Hid with opened handles, and a panel whose background worker is started.
            foreach (WFF_GenericHID_Communication_Library.WFF_GenericHID_Communication_Library.deviceInformationStructure device in masterHid.listHidDevices())
            {
                // A device without a serial cannot be keyed, so the user is told and the device is
                // skipped. It is not counted.
                if ((device.serialNumber == null) || (device.serialNumber == string.Empty))
                {
                    writer.WriteToLog("ERROR: Device with undefined serial number");
                    MessageBox.Show("Handset is ignored because of undefined serial number");
                    continue;
                }
                // Counted before the slot check, so a device refused for lack of a slot still adds
                // to numberOfHandsets.
                numberOfHandsets++;
                BRIDATIASlotNmbType slot = slotManager.GetSlot();
                // Running out of slots raises the warning and stops enumeration, so any remaining
                // devices get no panel until a later attach event.
                if (slot == BRIDATIASlotNmbType.BRIDATIA_SLOT_NOT_SET || slot == BRIDATIASlotNmbType.BRIDATIA_SLOT_MAX)
                {
                    warnings.SetWarning(ToolWarning.WarningId.TOO_MANY_HANDSET, true);
                    DisplayWarningText(warnings.GetWarningText());
                    break;
                }
                Hid currentHid = new Hid(SERIAL_FWU_VID, SERIAL_FWU_PID);
                currentHid.DeviceInformation = device;
                currentHid.OpenReadAndWriteHandles();
                PanelDevice hidPanel = AddHidToList(currentHid, slot);
                // The auto-start menu choice applies first. Auto-test mode then forces auto-start
                // on regardless of the menu.
                hidPanel.AutoUpgrade = automaticallyStartUpgradeToolStripMenuItem.Checked;
                if (IsAutoTestEnabled())
                {
                    hidPanel.AutoUpgrade = true;
                }
                // Firmware is handed over only once a binary file has been loaded. Otherwise the
                // panel waits until NewBinFileCallback supplies one.
                if (usbSelectDownloadMenu1.Settings != null && usbSelectDownloadMenu1.FwFileBuffer != null && usbSelectDownloadMenu1.Settings.memoryStream != null)
                {
                    hidPanel.FwuComm.LocalFwFileBuffer = usbSelectDownloadMenu1.FwFileBuffer;
                    hidPanel.FwuComm.LocalSettings = usbSelectDownloadMenu1.Settings;
                }
                hidPanel.StartUiBackgroundWorker();
                writer.WriteToLog(logMainId + hidPanel.HidPanelName + " connected");
            }
            // The count returned is the size of the dictionary that AddUsbManager has just
            // created, so it equals the number of panels added here.
            RedrawPanels();
            return ListOfConnectedDevices.Count;
        }

        /// <summary>
        /// Remove a HID device from the list of known HIDs
        /// </summary>
        /// <param name="hidPanel"></param>
        private void RemoveHidFromList(PanelDevice hidPanel)
        {
            // Only hides the panel and detaches it from the tab. The dictionary entry and the slot
            // are left as they are.
            hidPanel.Hide();
            usbTabPage.Controls.Remove(hidPanel);
            RedrawPanels();
        }

        /// <summary>
        /// Clears the list of connected HIDs
        /// </summary>
        private void ClearHidList()
        {
            // Frees every slot and hides every panel, but keeps the dictionary entries, so the
            // panels can still be found by serial.
            foreach (PanelDevice panel in ListOfConnectedDevices.Values)
            {
                slotManager.FreeSlot((BRIDATIASlotNmbType)panel.HidPanelId);
                RemoveHidFromList(panel);
            }
        }

        //***********************************************************************************
        //******************************* USB Event Handling ********************************
        //***********************************************************************************

        /// <summary>
        /// A callback function for receiving USB events.
        /// </summary>
        /// <param name="o"> An object refering to the event sender</param>
        /// <param name="e"> Args representing the received event</param>
        private void UsbEventHandlerCallback(Object o, WFF_GenericHID_Communication_Library.WFF_GenericHID_Communication_Library.UsbEventArgs e)
        {
            // The menu sets auto-start for attached devices. Auto-test mode forces it on in the
            // attach branch.
            bool autoStart = automaticallyStartUpgradeToolStripMenuItem.Checked;
            if (e.Info.deviceAttached == true) //device attached
            {
                numberOfHandsets++;
                if (IsAutoTestEnabled())
                {
                    autoStart = true;
                }
                // A known serial means a panel survived a detach, for example one kept because its
                // update was running. That panel is reused: shown again, given the new device
                // information, reopened, and its worker restarted.
                if (e.Info.serialNumber != null && ListOfConnectedDevices.ContainsKey(e.Info.serialNumber))
                {
                    PanelDevice oldPanel = ListOfConnectedDevices[e.Info.serialNumber];
                    oldPanel.Show();
                    RedrawPanels();

                    oldPanel.AutoUpgrade = autoStart;
                    // While the new image is being applied, the forced-start button is left as it
                    // is.
                    if (oldPanel.State != HandsetStateType.HANDSET_APPLYING)
                    {
                        oldPanel.EnableForcedStartButton(!autoStart);
                    }
                    oldPanel.PanelStatusFinal1.Hide();
                    // The new device information replaces the old, so later detach lookups by
                    // device path match the path of this connection.
                    oldPanel.FwuComm.LocalHid.DeviceInformation = e.Info;
                    oldPanel.FwuComm.LocalHid.OpenReadAndWriteHandles();
                    if (usbSelectDownloadMenu1.Settings.memoryStream != null)
                    {
                        oldPanel.FwuComm.LocalFwFileBuffer = usbSelectDownloadMenu1.FwFileBuffer;
                        oldPanel.FwuComm.LocalSettings = usbSelectDownloadMenu1.Settings;
                    }
                    oldPanel.StartUiBackgroundWorker();
                    writer.WriteToLog(logMainId + oldPanel.HidPanelName + " reconnected");
                    return;
                }
                // Without a serial the device cannot be keyed, so it gets no panel or slot. It was
                // still counted above.
                if ((e.Info.serialNumber == null) || (e.Info.serialNumber == string.Empty))
                {
                    writer.WriteToLog("ERROR: Device with undefined serial number");
                    MessageBox.Show("Handset is ignored because of undefined serial number");
                }
                else
                {
                    // A device refused for lack of a slot only raises the warning. It stays
                    // counted and gets no panel.
                    BRIDATIASlotNmbType slot = slotManager.GetSlot();
                    if (slot == BRIDATIASlotNmbType.BRIDATIA_SLOT_NOT_SET || slot == BRIDATIASlotNmbType.BRIDATIA_SLOT_MAX)
                    {
                        warnings.SetWarning(ToolWarning.WarningId.TOO_MANY_HANDSET, true);
                        DisplayWarningText(warnings.GetWarningText());
                    }
                    else
                    {
                        Hid hid = new Hid(SERIAL_FWU_VID, SERIAL_FWU_PID);
                        hid.DeviceInformation = e.Info;
                        hid.OpenReadAndWriteHandles();
                        PanelDevice hidPanel = AddHidToList(hid, slot);
                        // Layout happens right after the panel is added, before its start button
                        // and firmware are set.
                        RedrawPanels();
                        hidPanel.AutoUpgrade = autoStart;
                        hidPanel.EnableForcedStartButton(!autoStart);
                        hidPanel.PanelStatusFinal1.Hide();
                        if (usbSelectDownloadMenu1.Settings.memoryStream != null)
                        {
                            hidPanel.FwuComm.LocalFwFileBuffer = usbSelectDownloadMenu1.FwFileBuffer;
                            hidPanel.FwuComm.LocalSettings = usbSelectDownloadMenu1.Settings;
                        }
                        hidPanel.StartUiBackgroundWorker();
                        writer.WriteToLog(logMainId + hidPanel.HidPanelName + " connected");
                    }
                }
            }
            else //device detached
            {
                // The guard keeps the unsigned count from wrapping below zero when more detaches
                // arrive than were counted.
                if (numberOfHandsets > 0)
                {
                    numberOfHandsets--;
                }
                // The too-many-handsets warning is cleared whenever fewer than 9 are counted. For
                // example, 9 attached and 1 detached leaves 8, and the warning goes.
                if (numberOfHandsets < 9)
                {
                    warnings.SetWarning(ToolWarning.WarningId.TOO_MANY_HANDSET, false);
                    DisplayWarningText(warnings.GetWarningText());
                }
                // Matched by device path, which the detach event carries. Timers, handles and the
                // worker are stopped in every case.
                if (IsHidInList(e.Info.devicePathName, searchUsing.DevicePath))
                {
                    PanelDevice hidPanel = FindHidInList(e.Info.devicePathName, searchUsing.DevicePath);
                    hidPanel.FwuComm.TimerFwuPostLoader.Stop();
                    hidPanel.FwuComm.TimerInfoCommunication.Stop();
                    hidPanel.FwuComm.TimerEstimateTime.Stop();
                    hidPanel.FwuComm.LocalHid.CloseReadHandle();
                    hidPanel.FwuComm.LocalHid.CloseWriteHandle();
                    hidPanel.FwuComm.LocalHid.CloseHidHandle();
                    hidPanel.StopUiBackgroundWorker();
                    // An idle panel is removed completely, with its slot freed and its entry
                    // dropped. A panel with an update in progress stays visible and keyed, so the
                    // reconnect branch can resume it.
                    if (!hidPanel.UpdateInProgress)
                    {
                        // A failed panel is reset to waiting before removal, so its final state
                        // does not carry over.
                        if (hidPanel.State == HandsetStateType.HANDSET_UPDATE_FAILED)
                        {
                            hidPanel.State = HandsetStateType.HANDSET_WAITING;
                        }
                        hidPanel.FwuComm.StopTimers();
                        CloseHid(hidPanel);
                        RemoveHidFromList(hidPanel);
                    }
                    writer.WriteToLog(logMainId + hidPanel.HidPanelName + " disconnected");
                }
            }
        }

        private void ClearBinFileCallback(object sender, EventArgs e)
        {
            // Rebuilding the USB side drops every panel and enumerates again, so the panels come
            // back with no firmware buffer, matching the cleared file.
            RemoveUsbManager();
            AddUsbManager();
        }

        private void NewBinFileCallback(object sender, EventArgs e)
        {
            // Refreshes the procedure text and the USB support warning for the current model
            // whenever a file is chosen.
            if (CheckUsbSupport())
            {
                DisplayUsbUpdateProcedureText();
            }
            else
            {
                ClearUpdateProcedureText();
            }

            // Only a loaded image is handed out. Panels with an update in progress keep the image
            // they started with.
            if (usbSelectDownloadMenu1.Settings.memoryStream != null)
            {
                foreach (PanelDevice panel in ListOfConnectedDevices.Values)
                {
                    if (!panel.UpdateInProgress)
                    {
                        panel.PanelStatusFinal1.Hide();
                        panel.FwuComm.LocalFwFileBuffer = usbSelectDownloadMenu1.FwFileBuffer;
                        panel.FwuComm.LocalSettings = usbSelectDownloadMenu1.Settings;
                        // Reset to waiting so the new image can be started. Outside auto-test,
                        // each idle panel is asked for its firmware info again.
                        panel.State = HandsetStateType.HANDSET_WAITING;
                        if (!IsAutoTestEnabled())
                        {
                            panel.FwuComm.RequestSerialFwuInfo();
                        }
                    }
                }
                // This branch only sets the invalid-label warning. A later valid file does not
                // clear it here.
                if (usbSelectDownloadMenu1.Settings.releaseLabelValid == false)
                {
                    warnings.SetWarning(ToolWarning.WarningId.RELEASE_LABEL_INVALID, true);
                    DisplayWarningText(warnings.GetWarningText());
                }
            }
        }

        private void NewHexFileCallback(object sender, EventArgs e)
        {
            // The sender is the UART download menu. Its selected file path becomes the file for
            // every present slot, and for slots added later through hexFile.
            SelectDownloadMenu settingsControl = (SelectDownloadMenu)sender;
            hexFile = settingsControl.Settings.SelectedFile.FullName;
            if (CheckUartSupport())
            {
                DisplayUartUpdateProcedureText();
            }
            else
            {
                ClearUpdateProcedureText();
            }

            foreach (object obj in connectedDevices.Values)
            {
                FL7Slot slot = (FL7Slot)obj;
                // Slots also receive the current model name, so a file picked after a model change
                // is paired with that model.
                slot.DeviceName = Config.HandsetList[SelectedHandsetIndex].Name;
                slot.FileName = hexFile;
            }
        }

        private void DeviceAddedCallback(object sender, FlashLoader.UartManager.DeviceAddedEventArgs e)
        {
            lock (_syncRoot) //only one device/event handler can be created at a time
            {
                // Each slot gets its port and the model rows from ModelName.cfg. It is created
                // under the lock, so two add events cannot number their slots at the same time.
                FL7Slot newSlot = new FL7Slot(e.Port, modelNameArray);
                newSlot.deviceSelectedEvent += DeviceSelectedCallback;
                newSlot.updateCompletedEvent += Controltabs;
                newSlot.Model = Config.HandsetList[SelectedHandsetIndex].Name;
                newSlot.FileName = hexFile;


                //get slot number for the device
                bool needsNewSlot = true, slotIsFree;
                int slotNumber = 1;
                int maxCurrentSlot = 0;
                foreach (object obj in connectedDevices.Values)
                {
                    // Labels are parsed as integers, so every existing slot must carry a numeric
                    // label, or Parse throws inside the lock.
                    if (Int32.Parse(((FL7Slot)obj).SlotNumberLabel) > maxCurrentSlot)
                    {
                        maxCurrentSlot = Int32.Parse(((FL7Slot)obj).SlotNumberLabel);
                    }
                }
                while (slotNumber <= maxCurrentSlot)
                {
                    slotIsFree = true;
                    foreach (object obj in connectedDevices.Values)
                    {
                        if (slotNumber.ToString().Equals(((FL7Slot)obj).SlotNumberLabel))
                        {
                            slotIsFree = false;
                            break;
                        }
                    }
                    if (slotIsFree)
                    {
                        newSlot.SlotNumberLabel = slotNumber.ToString();
                        needsNewSlot = false;
                        numberOfUarts += 1;
                        break;
                    }
                    slotNumber++;
                }
                if (needsNewSlot)
                {
                    // At the limit the device is counted but never added or shown. Returning
                    // leaves the lock.
                    if (numberOfUarts >= MAX_NUMBER_OF_UARTS)
                    {
                        numberOfUarts += 1;
                        warnings.SetWarning(ToolWarning.WarningId.TOO_MANY_HANDSET, true);
                        DisplayWarningText(warnings.GetWarningText());
                        return;
                    }
                    numberOfUarts += 1;
                    // The label comes from the count after the increment. With labels 1 to 3 in
                    // use the count goes from 3 to 4, and the slot is labelled 4.
                    newSlot.SlotNumberLabel = numberOfUarts.ToString();
                }

                // Dictionary.Add throws ArgumentException if the same port is reported twice
                // without a removal in between.
                connectedDevices.Add(e.Port, newSlot);
                // The event can arrive off the UI thread, and the layout touches controls, so it
                // is marshalled over without waiting: the UI thread may itself be waiting for the
                // lock in Controltabs. There it takes the lock to lay out the slots.
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        lock (_syncRoot)
                        {
                            RedrawSlot();
                        }
                    }));
                }
                else
                {
                    RedrawSlot();
                }
            }
        }

        private void DeviceRemovedCallback(object sender, FlashLoader.UartManager.DeviceRemovedEventArgs e)
        {
            // Decremented for every removal, including devices refused by DeviceAddedCallback,
            // which were counted but never stored.
            numberOfUarts -= 1;
            if (numberOfUarts <= MAX_NUMBER_OF_UARTS)
            {
                warnings.SetWarning(ToolWarning.WarningId.TOO_MANY_HANDSET, false);
                DisplayWarningText(warnings.GetWarningText());
            }
            if (connectedDevices.ContainsKey(e.Port))
            {
                // Invoke waits for the UI thread. It runs before the lock is taken, so this thread
                // never holds the lock while waiting for the UI thread. The remaining slots are
                // not re-laid out here.
                if (this.InvokeRequired)
                {
                    uartTabPage.Invoke(new Action(() =>
                    {
                        uartTabPage.Controls.Remove((UserControl)connectedDevices[e.Port]);
                    }));
                }
                else
                {
                    uartTabPage.Controls.Remove((UserControl)connectedDevices[e.Port]);
                }
                lock (_syncRoot)
                {
                    connectedDevices.Remove(e.Port);
                }
            }
        }

        private void DeviceSelectedCallback(object sender, DeviceSelectedEventArgs e)
        {
            FL7Slot slot = (FL7Slot)sender;
            // Without a chosen hex file the slot keeps whatever file name it already had.
            if (uartDownloadList[0].Settings == null || uartDownloadList[0].Settings.SelectedFile == null || uartDownloadList[0].Settings.SelectedFile.FullName == null)
            {
                return;
            }
            slot.FileName = uartDownloadList[0].Settings.SelectedFile.FullName;
        }

        private void RedrawSlot()
        {
            // One-based row and column counters. The X and Y formulas subtract one, so the first
            // slot sits at the origin.
            int rowNumber = 1;
            int slotNumber = 1;
            foreach (UserControl slot in connectedDevices.Values)
            {
                // The check applies only while the UART tab is showing, because every slot reports
                // Visible false otherwise. In the grid mode a hidden slot still uses up a column
                // and leaves a gap.
                if (modeTabControl.SelectedIndex == 1 && !slot.Visible)
                {
                    if (!autoArrange)
                    {
                        slotNumber++;
                    }
                    continue;
                }
                Point slotLocation = new Point();

                // Calculate new X coordinate
                slotLocation.X = Origin.X + (slotNumber - 1) * HORIZONTAL_SPACING;
                // Wraps once a slot's right edge would pass the tab width less 25. The order
                // follows the dictionary enumeration, not SlotNumberLabel.
                if (slotLocation.X + slot.Width > uartTabPage.ClientRectangle.Width - 25)
                {
                    slotLocation.X = Origin.X;
                    rowNumber++;
                    slotNumber = 1;
                }
                // Calculate new Y coordinate
                slotLocation.Y = Origin.Y + (rowNumber - 1) * VERTICAL_SPACING;

                // Move slot
                slot.Location = slotLocation;
                slotNumber++;

                // Make sure slot is visible
                uartTabPage.Controls.Add(slot);
                slot.Show();
            }
        }

        /// <summary>
        /// The callback function for the "Clean up UI" menu item
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The arguments related to the event</param>
        private void cleanUpUIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Purges finished, failed and hidden USB panels. UART slots are not touched.
            CleanUpUi();
        }

        /// <summary>
        /// The callback function for the "Exit" menu item
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The arguments related to the event</param>
        private void exitPFWUfileToolStripMenuItem(object sender, EventArgs e)
        {
            // Closing the form goes through MainForm_FormClosing, which ends the application.
            Close();
        }

        /// <summary>
        /// The callback function for the Help's "Help" menu item
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The arguments related to the event</param>
        private void helpPFWUhelpToolStripMenuItem(object sender, EventArgs e)
        {
            // Each click opens a new non-modal help window.
            HelpBox helpBox = new HelpBox();
            helpBox.Show();
        }

        /// <summary>
        /// The callback function for the Help's "About" menu item
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The arguments related to the event</param>
        private void aboutPFWUhelpToolStripMenuItem(object sender, EventArgs e)
        {
            // Each click opens a new non-modal about window.
            AboutBox aboutBox = new AboutBox();
            aboutBox.Show();
        }

        /// <summary>
        /// The callback function for the "auto rearrange" menu item
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The arguments related to the event</param>
        private void ToggleAutoArrange(object sender, EventArgs e)
        {
            string str = logMainId + "Auto arrange changed to ";
            // The menu item does not toggle itself, so this handler flips its check state. The
            // saved setting follows the new state. Panels are not moved now; the new mode applies
            // at the next RedrawPanels.
            if (preferencesAutoToolStripMenuItem.Checked)
            {
                writer.WriteToLog(str + "OFF");
                preferencesAutoToolStripMenuItem.CheckState = CheckState.Unchecked;
                autoArrange = false;
            }
            else
            {
                writer.WriteToLog(str + "ON");
                preferencesAutoToolStripMenuItem.CheckState = CheckState.Checked;
                autoArrange = true;
            }
            Settings.Default.SettingAutoReArrange = preferencesAutoToolStripMenuItem.Checked;
            Settings.Default.Save();
        }

        /// <summary>
        /// Callback function for OnResize event. Fires continously when resizing
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The arguments related to the event</param>
        private void MainForm_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Callback function for ResizeEnd event. Fires when the resize is complete
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The arguments related to the event</param>
        private void MainForm_ResizeEnd(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Callback function for OnExit Event
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The arguments related to the event</param>
        public void OnApplicationExit(object sender, EventArgs e)
        {
            // Only writes a log line. Nothing is released here.
            writer.WriteToLog(logMainId + "User exited the application");
        }

        /// <summary>
        /// Callback function for OnKeyDown Event
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The arguments related to the event</param>
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 anywhere on the form, thanks to KeyPreview, opens a new help window.
            if (e.KeyCode == Keys.F1)
            {
                HelpBox helpBox = new HelpBox();
                helpBox.Show();
            }
        }

        /// <summary>
        /// Assigning replaces the whole info box text. The procedure methods build their text with
        /// += through the getter, one line at a time.
        /// </summary>
        public String InfoBoxText
        {
            get { return mainInfoRichTextBox.Text; }
            private set { mainInfoRichTextBox.Text = value; }
        }
        private void modeTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the USB tab and 1 is the UART tab. Each case shows only its own download
            // menu, and clears the unsupported warning of the other mode so only the current
            // mode's warning is shown.
            int index = modeTabControl.SelectedIndex;

            switch (index)
            {
                case 0:
                    //disable uart hex file setting and enable usb bin file
                    uartDownloadList.First().Enabled = false;
                    uartDownloadList.First().Hide();
                    usbDownloadList.First().Enabled = true;
                    usbDownloadList.First().Show();

                    if (CheckUsbSupport())
                    {
                        DisplayUsbUpdateProcedureText();
                    }
                    else
                    {
                        ClearUpdateProcedureText();
                    }

                    warnings.SetWarning(ToolWarning.WarningId.UART_NOT_SUPPORTED, false);
                    DisplayWarningText(warnings.GetWarningText());
                    break;
                case 1:
                    //disable usb bin file setting and enable uart hex file
                    usbDownloadList.First().Enabled = false;
                    usbDownloadList.First().Hide();
                    uartDownloadList.First().Enabled = true;
                    uartDownloadList.First().Show();

                    if (CheckUartSupport())
                    {
                        DisplayUartUpdateProcedureText();
                    }
                    else
                    {
                        ClearUpdateProcedureText();
                    }

                    // Slots take the current model name when the UART tab is shown, in case the
                    // model changed while another tab was active.
                    foreach (object obj in connectedDevices.Values)
                    {
                        FL7Slot slot = (FL7Slot)obj;
                        slot.DeviceName = Config.HandsetList[SelectedHandsetIndex].Name;
                    }

                    warnings.SetWarning(ToolWarning.WarningId.USB_NOT_SUPPORTED, false);
                    DisplayWarningText(warnings.GetWarningText());
                    break;
                default:
                    break;
            }
            // Controltabs disables a tab while the other mode is updating. Selecting it shows this
            // message in place of the procedure text.
            if (!modeTabControl.SelectedTab.Enabled)
            {
                InfoBoxText = "Can not change mode while updates are in progress. Please waiting for the remaining handsets to finish the update.";
            }

        }

        private void DisplayUartUpdateProcedureText()
        {
            // Chooses one of three procedures by model name: the ten names listed first get the
            // power-button procedure, the single name below gets its own, and every other model
            // gets the generic text.
            switch (Config.HandsetList[SelectedHandsetIndex].Name)
            {
                case "G355":
                case "G955":
                case "I755":
                case "I755x":
                case "M166":
                case "G266":
                case "G566":
                case "I766":
                case "G277":
                case "G577":
                    DisplayOnOffButtonUartUpdateProcedureText();
                    break;
                case "IntercomDECT":
                    DisplayIntercomDECTUartUpdateProcedureText();
                    break;
                default:
                    DisplayGenericUartUpdateProcedureText();
                    break;
            }
        }

        private void DisplayGenericUartUpdateProcedureText()
        {
            // Each procedure text starts by replacing the box content, then appends one line at a
            // time.
            InfoBoxText = "\n";
            InfoBoxText += "Selected model: " + Config.HandsetList[SelectedHandsetIndex].Name + "\n";
            InfoBoxText += "\n";
            InfoBoxText += "UART update procedure:\n";
            InfoBoxText += "\n";
            InfoBoxText += "1. Select handset model in the file menu\n";
            InfoBoxText += "2. Power down handset and disconnect from USB\n";
            InfoBoxText += "    power supply\n";
            InfoBoxText += "3. Select hex file\n";
            InfoBoxText += "4. Connect handset to PC via USB-to-Jack dongle\n";
            InfoBoxText += "For type A dongle (3BN67339AA):\n";
            InfoBoxText += "  5A. Press and hold button on dongle\n";
            InfoBoxText += "  5B. Insert handset in charger\n";
            InfoBoxText += "  5C. Release button on dongle\n";
            InfoBoxText += "  5D. Press boot mode in tool\n";
            InfoBoxText += "For type B dongle (3BN67339AB):\n";
            InfoBoxText += "  5A. Press boot mode\n";
            InfoBoxText += "  5B. Insert handset in charger\n";
            InfoBoxText += "  5C. Press the start button\n";
            InfoBoxText += "6. After the update completes, disconnect handset\n";
            InfoBoxText += "7. Power on the handset\n";
        }

        private void DisplayOnOffButtonUartUpdateProcedureText()
        {
            InfoBoxText = "\n";
            InfoBoxText += "Selected model: " + Config.HandsetList[SelectedHandsetIndex].Name + "\n";
            InfoBoxText += "\n";
            InfoBoxText += "UART update procedure:\n";
            InfoBoxText += "\n";
            InfoBoxText += "1. Select handset model in the file menu\n";
            InfoBoxText += "2. Select hex file\n";
            InfoBoxText += "3. Connect handset to PC via USB-to-Jack dongle\n";
            InfoBoxText += "4. Power down the handset\n";
            InfoBoxText += "For type A dongle (EU917039):\n";
            InfoBoxText += "  5A. Press and hold button on dongle\n";
            InfoBoxText += "  5B. Press and hold On/Off button on handset\n";
            InfoBoxText += "  5C. Release button on dongle\n";
            InfoBoxText += "  5D. Press boot mode in tool\n";
            InfoBoxText += "  5E. Release button on handset\n";
            InfoBoxText += "For type B dongle (EU917107):\n";
            InfoBoxText += "  5A. Press boot mode\n";
            InfoBoxText += "  5B. Insert handset in charger\n";
            InfoBoxText += "  5C. Press the start button\n";
            InfoBoxText += "6. After the update completes, disconnect handset\n";
            InfoBoxText += "7. Power on the handset\n";
        }

        private void DisplayIntercomDECTUartUpdateProcedureText()
        {
            InfoBoxText = "\n";
            InfoBoxText += "Selected model: " + Config.HandsetList[SelectedHandsetIndex].Name + "\n";
            InfoBoxText += "\n";
            InfoBoxText += "UART update procedure:\n";
            InfoBoxText += "\n";
            InfoBoxText += "1. Select device model in the file menu\n";
            InfoBoxText += "2. Disconnect from USB power supply\n";
            InfoBoxText += "3. Select hex file\n";
            InfoBoxText += "4. Connect device to PC via USB-to-Jack dongle\n";
            InfoBoxText += "For type A dongle (3BN67339AA):\n";
            InfoBoxText += "  5A. Press and hold button on dongle\n";
            InfoBoxText += "  5B. Reconnect device to USB power supply\n";
            InfoBoxText += "  5C. Release button on dongle\n";
            InfoBoxText += "  5D. Press boot mode in tool\n";
            InfoBoxText += "For type B dongle (3BN67339AB):\n";
            InfoBoxText += "  5A. Press boot mode\n";
            InfoBoxText += "  5B. Reconnect device to USB power supply\n";
            InfoBoxText += "  5C. Press the start button\n";
            InfoBoxText += "6. After the update completes, disconnect device\n";
            InfoBoxText += "7. Reconnect device to\u00A0USB\u00A0power supply\n";
        }

        private void DisplayUsbUpdateProcedureText()
        {
            // Starts with the current model name so the user can check the selection against the
            // handset.
            InfoBoxText = "\n";
            InfoBoxText += "Selected model: " + Config.HandsetList[SelectedHandsetIndex].Name + "\n";
            InfoBoxText += "\n";
            InfoBoxText += "Usb update procedure:\n";
            InfoBoxText += "\n";
            InfoBoxText += "1. Select handset model in the file menu\n";
            InfoBoxText += "2. Select file\n";
            InfoBoxText += "3. Connect handset to usb power supply\n";
            InfoBoxText += "\n";
            InfoBoxText += "\n";
            InfoBoxText += "If the handset does not respond, then please refer to the FAQ in the Help menu.";
        }

        private void ClearUpdateProcedureText()
        {
            // Leaves one newline rather than an empty box, as the procedure texts also start with
            // a newline.
            InfoBoxText = "\n";
        }

        private void DisplayWarningText(string warningText)
        {
            // UART callbacks can call this off the UI thread. Invoke runs the update on the UI
            // thread and waits for it, which keeps the clear-and-append sequence in one place.
            if (this.InvokeRequired)
            {
                warningsRichTextBox.Invoke(new Action(() =>
                {
                    warningsRichTextBox.Clear();
                    warningsRichTextBox.Text += warningText;
                    warningsRichTextBox.Text += "\n";
                }));
            }
            else
            {
                warningsRichTextBox.Clear();
                warningsRichTextBox.Text += warningText;
                warningsRichTextBox.Text += "\n";
            }
        }

        private void CheckResolution()
        {
            // Only the primary screen's width is checked. The form is fixed at 1280 wide, so a
            // 1024-wide screen turns the warning on and 1280 or more turns it off.
            if (Screen.PrimaryScreen.Bounds.Size.Width < 1280)
            {
                warnings.SetWarning(ToolWarning.WarningId.LOW_RESOLUTION, true);
            }
            else
            {
                warnings.SetWarning(ToolWarning.WarningId.LOW_RESOLUTION, false);
            }
            DisplayWarningText(warnings.GetWarningText());
        }

        private bool IsAutoTestEnabled()
        {
            // A substring test: any path containing ".bin" anywhere turns auto-test on, for
            // example "C:\fw\image.bin".
            if (AutoUpdateFilePath != "" && AutoUpdateFilePath.Contains(".bin"))
            {
                return true;
            }
            return false;
        }

        private void configurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens a new non-modal configuration window each time. This form does not reload the
            // config when it closes.
            ConfigurationForm setConfigForm = new ConfigurationForm();
            setConfigForm.Show();
        }

        private bool ReadCfgFile(out List<string[]> dataArray, string fileName)
        {
            // The output list is set before any read, so on an exception callers get the rows read
            // so far, or an empty list.
            dataArray = new List<string[]>();
            try
            {
                String line;
                int lineNumber = 0;
                using (StreamReader fileRead = new StreamReader(fileName))
                while ((line = fileRead.ReadLine()) != null)
                {
                    int nbrQuotes = 0;
                    int nbrCommas = 0;
                    lineNumber++;
                    //check format of data
                    int charLocation = 0;
                    // Counts every double quote on the line, wherever it is.
                    while ((charLocation = line.IndexOf('"', charLocation)) != -1)
                    {
                        nbrQuotes++;
                        charLocation++;
                    }
                    // Quotes are stripped before commas are counted and fields split. Spaces after
                    // commas survive, so "A", "B" gives the fields A and " B".
                    line = line.Replace("\"", "");
                    charLocation = 0;
                    while ((charLocation = line.IndexOf(',', charLocation)) != -1)
                    {
                        nbrCommas++;
                        charLocation++;
                    }

                    // Every field must be quoted, so a valid line has two quotes per field and one
                    // comma fewer than fields. For example, "A","B","C" has 6 quotes and 2 commas,
                    // and 6 == 2 * (2 + 1). A comma inside a quoted value adds a comma without
                    // adding quotes, which breaks the equality. Fewer than 6 quotes means fewer
                    // than three fields. Any bad line ends the process with exit code 1.
                    if ((nbrQuotes != 2 * (nbrCommas + 1)) || (nbrQuotes < 6)) //If a comma (,) is within a string value
                    {
                        MessageBox.Show("CFG format NOT correct in line " + lineNumber + "\nFormat: \"Model Name\",\"COM Port\", \"Flash Type\" !");
                        Environment.Exit(1);
                    }
                    // Each field becomes one array element. The row keeps as many fields as the
                    // line had commas plus one.
                    dataArray.Add(line.Split(','));
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Read CFG file exception: " + e.Message);
                return false;
            }
        }
        private bool WriteCfgFile(List<string[]> dataArray, string fileName)
        {
            // Writes exactly five quoted fields per row, so every row must have at least five
            // elements. A shorter row throws; the file is closed, the exception is caught and
            // shown, false is returned, and the rows before it are already written.
            try
            {
                using (StreamWriter fileWrite = new StreamWriter(fileName))
                for (int i = 0; i < dataArray.Count; i++)
                {
                    // A row { A, B, C, D, E } is written as "A","B","C","D","E". Any elements past
                    // the fifth are dropped.
                    string row = "\"" + dataArray[i][0] + "\",\"" + dataArray[i][1] + "\",\"" + dataArray[i][2] + "\",\"" + dataArray[i][3] + "\",\"" + dataArray[i][4] + "\"";
                    fileWrite.WriteLine(row);
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Read CFG file exception: " + e.Message);
                return false;
            }
        }

        private void RestoreDefaults()
        {
            List<string[]> dataArray;
            // Copies the default file into the per-user file, then reads it back. If the default
            // cannot be read, the list is empty, an empty file is written, and modelNameArray ends
            // up empty.
            ReadCfgFile(out dataArray, defaultCfgFileName);
            WriteCfgFile(dataArray, cfgFileName);
            ReadCfgFile(out modelNameArray, cfgFileName);
        }

        private void EnableControl(Control ctrl, bool enable)
        {
            // BeginInvoke queues the change without waiting. Controltabs calls this while holding
            // _syncRoot, so no waiting on the UI thread happens inside the lock, and the change
            // lands after the caller returns.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() =>
                {
                    ctrl.Enabled = enable;
                }));
            }
            else
            {
                ctrl.Enabled = enable;
            }
        }

        private void EnableMenu(ToolStripItem item, bool enable)
        {
            // Same queued marshalling as EnableControl, for menu items.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() =>
                {
                    item.Enabled = enable;
                }));
            }
            else
            {
                item.Enabled = enable;
            }
        }

        private void automaticallyStartUpgradeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Flipping Checked raises CheckStateChanged, which pushes the new choice to every
            // panel. The choice is then saved for the next start.
            automaticallyStartUpgradeToolStripMenuItem.Checked = !automaticallyStartUpgradeToolStripMenuItem.Checked;
            global::BRIDATIA.Properties.Settings.Default.SettingAutomaticallyStartUpgrade = automaticallyStartUpgradeToolStripMenuItem.Checked;
            global::BRIDATIA.Properties.Settings.Default.Save();
        }

        private void automaticallyStartUpgradeToolStripMenuItem_CheckStateChanged(object sender, EventArgs e)
        {
            // Every panel takes the new auto-upgrade choice. Only idle, completed or failed panels
            // get their forced-start button updated, and busy panels keep their current button
            // state.
            foreach (PanelDevice panel in ListOfConnectedDevices.Values)
            {
                // Disable forced start button
                panel.AutoUpgrade = automaticallyStartUpgradeToolStripMenuItem.Checked;
                switch (panel.State)
                {
                    case HandsetStateType.HANDSET_WAITING:
                    case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                    case HandsetStateType.HANDSET_UPDATE_FAILED:
                        panel.EnableForcedStartButton(!automaticallyStartUpgradeToolStripMenuItem.Checked);
                        break;
                    default:
                        break;
                }

            }
        }

        private void StateChangedCallback(object sender, StateChangedEventArgs e)
        {
            // In waiting, completed and failed states, the forced-start button is enabled exactly
            // when auto-start is off. Busy states leave it as it is.
            switch (e.State)
            {
                case HandsetStateType.HANDSET_WAITING:
                    (sender as PanelDevice).EnableForcedStartButton(!automaticallyStartUpgradeToolStripMenuItem.Checked);
                    break;
                case HandsetStateType.HANDSET_ERASING:
                case HandsetStateType.HANDSET_TRANSFERING:
                case HandsetStateType.HANDSET_APPLYING:
                    break;
                case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                    (sender as PanelDevice).EnableForcedStartButton(!automaticallyStartUpgradeToolStripMenuItem.Checked);
                    break;
                case HandsetStateType.HANDSET_UPDATE_FAILED:
                    (sender as PanelDevice).EnableForcedStartButton(!automaticallyStartUpgradeToolStripMenuItem.Checked);
                    break;
                default:
                    break;
            }
        }

        public void Controltabs(object sender, EventArgs e)
        {
            // Runs under the UART lock. USB panels are checked first: any erasing, transferring or
            // applying panel disables the UART tab, the file group and the model menu, then
            // returns.
            lock (_syncRoot)
            {
                foreach (PanelDevice panel in ListOfConnectedDevices.Values)
                {
                    switch (panel.State)
                    {
                        case HandsetStateType.HANDSET_ERASING:
                        case HandsetStateType.HANDSET_TRANSFERING:
                        case HandsetStateType.HANDSET_APPLYING:
                            // Disable UART mode, file settings
                            EnableControl(uartTabPage, false);
                            EnableControl(mainSelectDlGroupBox, false);
                            EnableMenu(modelToolStripMenuItem, false);
                            return;
                        default: break;
                    }
                }
                // Any busy UART slot disables the USB tab, the file group and the model menu, and
                // unregisters USB notifications, so attach and detach events stop during a UART
                // update.
                foreach (object obj in connectedDevices.Values)
                {
                    FL7Slot uartSlot = (FL7Slot)obj;
                    switch (uartSlot.State)
                    {
                        case FL7Slot.HandsetStateType.HANDSET_ERASING:
                        case FL7Slot.HandsetStateType.HANDSET_TRANSFERING:
                        case FL7Slot.HandsetStateType.HANDSET_APPLYING:
                            // Disable USB mode, file settings
                            EnableControl(usbTabPage, false);
                            EnableControl(mainSelectDlGroupBox, false);
                            EnableMenu(modelToolStripMenuItem, false);
                            if (this.InvokeRequired)
                            {
                                this.BeginInvoke(new Action(() =>
                                {
                                    masterHid.unregisterForDeviceNotifications(masterHid.DeviceInformation.DeviceNotificationHandle);
                                }));
                            }
                            else
                            {
                                masterHid.unregisterForDeviceNotifications(masterHid.DeviceInformation.DeviceNotificationHandle);
                            }
                            return;
                        default: break;
                    }
                }

                // With nothing busy, everything is enabled again. Notifications are unregistered
                // before registering, so a registration left from before is not doubled. Queued
                // calls run in posting order, so the unregister comes first there too.
                EnableControl(usbTabPage, true);
                EnableControl(uartTabPage, true);
                EnableControl(mainSelectDlGroupBox, true);
                EnableMenu(modelToolStripMenuItem, true);
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        masterHid.unregisterForDeviceNotifications(masterHid.DeviceInformation.DeviceNotificationHandle);
                    }));
                    this.BeginInvoke(new Action(() =>
                    {
                        masterHid.registerForDeviceNotifications(masterHid.Handle);
                    }));
                }
                else
                {
                    masterHid.unregisterForDeviceNotifications(masterHid.DeviceInformation.DeviceNotificationHandle);
                    masterHid.registerForDeviceNotifications(masterHid.Handle);
                }

                // In auto-test, the first failed panel in iteration order ends the process with
                // code -2. Any panel still in another state returns and waits for the next
                // completion. When every panel has completed, including when there are none, the
                // process ends with code 0.
                if (IsAutoTestEnabled())
                {
                    foreach (PanelDevice panel in ListOfConnectedDevices.Values)
                    {
                        switch (panel.State)
                        {
                            case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                                break;
                            case HandsetStateType.HANDSET_UPDATE_FAILED:
                                writer.WriteToLog("ERROR: Failed for " + panel.FwuComm.LocalHid.DeviceInformation.serialNumber);
                                Environment.Exit(-2);
                                break;
                            default:
                                return;
                        }
                    }
                    Environment.Exit(0);
                }
            }
        }
        private void HsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Tears down the USB side first, so no panel keeps running with the old vendor and
            // product IDs.
            ToolStripMenuItem menu = sender as ToolStripMenuItem;
            int newHandsetIndex = -1;

            //Unregister HIDs and stop timer
            RemoveUsbManager();
            foreach (ToolStripMenuItem item in modelToolStripMenuItem.DropDownItems)
            {
                item.Checked = false;
            }
            menu.Checked = true;
            if (menu != null)
            {
                // The item's position in the Model menu is the HandsetList index, because
                // AddModelsToMenu adds one item per entry in list order.
                newHandsetIndex = ((ToolStripMenuItem)menu.OwnerItem).DropDownItems.IndexOf(menu);
            }

            SERIAL_FWU_VID = Convert.ToUInt16(Config.HandsetList[newHandsetIndex].UsbConfig.Vid, 16);
            SERIAL_FWU_PID = Convert.ToUInt16(Config.HandsetList[newHandsetIndex].UsbConfig.Pid, 16);
            SelectedHandsetIndex = newHandsetIndex;

            // Present slots take the new model name at once, and the choice is saved as the
            // startup model.
            foreach (Object connectedSlot in connectedDevices.Values)
            {
                ((FL7Slot)connectedSlot).Model = Config.HandsetList[SelectedHandsetIndex].Name;
            }

            Settings.Default.SettingSelectedModel = Config.HandsetList[SelectedHandsetIndex].Name;
            Settings.Default.Save();

            // Refreshes the procedure text and support warning for whichever tab is showing.
            switch (modeTabControl.SelectedIndex)
            {
                case 0:
                    if (CheckUsbSupport())
                    {
                        DisplayUsbUpdateProcedureText();
                    }
                    else
                    {
                        ClearUpdateProcedureText();
                    }
                    break;
                case 1:
                    if (CheckUartSupport())
                    {
                        DisplayUartUpdateProcedureText();
                    }
                    else
                    {
                        ClearUpdateProcedureText();
                    }

                    foreach (Object connectedSlot in connectedDevices.Values)
                    {
                        ((FL7Slot)connectedSlot).DeviceName = Config.HandsetList[SelectedHandsetIndex].Name;
                    }
                    break;
                default:
                    break;
            }

            // Both file selections are cleared and every slot loses its file name, so a file
            // matching the new model must be chosen again.
            usbDownloadList.First().ClearFileSelection();
            uartDownloadList.First().ClearFileSelection();

            foreach (object connectedSlot in connectedDevices.Values)
            {
                ((FL7Slot)connectedSlot).DeviceName = Config.HandsetList[SelectedHandsetIndex].Name;
                ((FL7Slot)connectedSlot).FileName=null;
            }

            //Register HID and restart timer

            AddUsbManager();
        }

        private void AddModelsToMenu()
        {
            // Adds one item per model in list order, which HsToolStripMenuItem_Click relies on. It
            // checks the item for the saved or command-line model, or the first item if none
            // matches, the same rule the constructor uses.
            bool modelIsFound = false;
            string model = global::BRIDATIA.Properties.Settings.Default.SettingSelectedModel;
            if (AutoUpdateModel != "")
            {
                model = AutoUpdateModel;
            }
            for (int i = 0; i < Config.HandsetList.Count; i++)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(Config.HandsetList[i].Name);
                item.Click += new EventHandler(HsToolStripMenuItem_Click);

                modelToolStripMenuItem.DropDownItems.Add(item);
                if (Config.HandsetList[i].Name == model)
                {
                    item.Checked = true;
                    modelIsFound = true;
                }
            }
            if (!modelIsFound)
            {
                ((ToolStripMenuItem)modelToolStripMenuItem.DropDownItems[0]).Checked = true;
            }
        }

        private void RemoveUsbManager()
        {
            // Runs backwards because CloseHid removes each entry from the dictionary during the
            // loop. Every panel has its timers, handles and worker stopped, its slot freed, and
            // its control removed.
            for (int i = ListOfConnectedDevices.Count - 1; i >= 0; i--)
            {
                PanelDevice hidPanel = ListOfConnectedDevices.Values.ElementAt(i);
                hidPanel.FwuComm.TimerFwuPostLoader.Stop();
                hidPanel.FwuComm.TimerInfoCommunication.Stop();
                hidPanel.FwuComm.TimerEstimateTime.Stop();
                hidPanel.FwuComm.LocalHid.CloseReadHandle();
                hidPanel.FwuComm.LocalHid.CloseWriteHandle();
                hidPanel.FwuComm.LocalHid.CloseHidHandle();
                hidPanel.StopUiBackgroundWorker();
                hidPanel.FwuComm.StopTimers();
                CloseHid(hidPanel);
                RemoveHidFromList(hidPanel);
            }
            // Afterwards the dictionary and master Hid are null, so AddUsbManager must run before
            // any USB code touches them again.
            ListOfConnectedDevices.Clear();
            numberOfHandsets = 0;
            ListOfConnectedDevices = null;
            masterHid.usbEvent -= UsbEventHandlerCallback;
            masterHid.unregisterForDeviceNotifications(masterHid.DeviceInformation.DeviceNotificationHandle);
            masterHid = null;
        }
        private void AddUsbManager()
        {
            // A new dictionary and master Hid are built with the current IDs. Notifications are
            // registered and the event subscribed before enumeration, then the handsets already
            // present are listed.
            ListOfConnectedDevices = new Dictionary<String, PanelDevice>();
            masterHid = new Hid(SERIAL_FWU_VID, SERIAL_FWU_PID);
            masterHid.registerForDeviceNotifications(masterHid.Handle);
            masterHid.Name = "Master";
            masterHid.usbEvent += UsbEventHandlerCallback;
            ListConnectedHids();
            // The auto-test file is loaded after enumeration, so panels created during enumeration
            // got firmware only if an image was already loaded.
            if (IsAutoTestEnabled())
            {
                usbSelectDownloadMenu1.Settings.SelectedFile = new FileInfo(AutoUpdateFilePath);
                usbSelectDownloadMenu1.ReadFile(AutoUpdateFilePath);
            }
        }

        public void MainForm_Load(object sender, EventArgs e)
        {
            // Sets the low-resolution warning when the form first loads, and again whenever the
            // display settings change.
            CheckResolution();
        }
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            CheckResolution();
        }

        private bool CheckUsbSupport()
        {
            // The ten listed models get the USB-not-supported warning and a disabled binary menu.
            // Every other model clears both. The warnings box is refreshed on every call.
            bool returnValue = false;
            switch (Config.HandsetList[SelectedHandsetIndex].Name)
            {
                case "G355":
                case "G955":
                case "I755":
                case "I755x":
                case "M166":
                case "G266":
                case "G277":
                case "8212DECT":
                case "8232DECT":
                case "IntercomDECT":
                    warnings.SetWarning(ToolWarning.WarningId.USB_NOT_SUPPORTED, true);
                    usbSelectDownloadMenu1.Enabled = false;
                    returnValue = false;
                    break;
                default:
                    warnings.SetWarning(ToolWarning.WarningId.USB_NOT_SUPPORTED, false);
                    usbSelectDownloadMenu1.Enabled = true;
                    returnValue = true;
                    break;
            }
            DisplayWarningText(warnings.GetWarningText());
            return returnValue;
        }

        private bool CheckUartSupport()
        {
            // The three listed models get the UART-not-supported warning and a disabled hex menu.
            // Every other model clears both.
            bool returnValue = false;
            switch (Config.HandsetList[SelectedHandsetIndex].Name)
            {
                case "I766x":
                case "I766ex":
                case "8262DECT ATEX":
                    warnings.SetWarning(ToolWarning.WarningId.UART_NOT_SUPPORTED, true);
                    uartSelectDownloadMenu1.Enabled = false;
                    returnValue = false;
                    break;
                default:
                    warnings.SetWarning(ToolWarning.WarningId.UART_NOT_SUPPORTED, false);
                    uartSelectDownloadMenu1.Enabled = true;
                    returnValue = true;
                    break;
            }
            DisplayWarningText(warnings.GetWarningText());
            return returnValue;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Application.Exit closes the other open windows, such as help, about and
            // configuration, and ends the message loop.
            Application.Exit();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The UART manager is disposed before the designer components and the base form.
                uartManager.Dispose();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Generated Methods
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.modelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileExitStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cleanUpUIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencesAutoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.automaticallyStartUpgradeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpHelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.helpAboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.modeTabControl = new System.Windows.Forms.TabControl();
            this.usbTabPage = new System.Windows.Forms.TabPage();
            this.uartTabPage = new System.Windows.Forms.TabPage();
            this.mainInfoGroupBox = new System.Windows.Forms.GroupBox();
            this.mainInfoRichTextBox = new System.Windows.Forms.RichTextBox();
            this.mainSelectDlGroupBox = new System.Windows.Forms.GroupBox();
            this.warningsGroupBox = new System.Windows.Forms.GroupBox();
            this.warningsRichTextBox = new System.Windows.Forms.RichTextBox();
            this.menuStrip1.SuspendLayout();
            this.modeTabControl.SuspendLayout();
            this.mainInfoGroupBox.SuspendLayout();
            this.warningsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.modelToolStripMenuItem,
            this.fileExitStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // modelToolStripMenuItem
            // 
            this.modelToolStripMenuItem.Name = "modelToolStripMenuItem";
            this.modelToolStripMenuItem.Size = new System.Drawing.Size(108, 22);
            this.modelToolStripMenuItem.Text = "Model";
            // 
            // fileExitStripMenuItem
            // 
            this.fileExitStripMenuItem.Name = "fileExitStripMenuItem";
            this.fileExitStripMenuItem.Size = new System.Drawing.Size(108, 22);
            this.fileExitStripMenuItem.Text = "Exit";
            this.fileExitStripMenuItem.Click += new System.EventHandler(this.exitPFWUfileToolStripMenuItem);
            // 
            // preferencesToolStripMenuItem
            // 
            this.preferencesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cleanUpUIToolStripMenuItem,
            this.preferencesAutoToolStripMenuItem,
            this.automaticallyStartUpgradeToolStripMenuItem,
            this.configurationToolStripMenuItem});
            this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
            this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(80, 20);
            this.preferencesToolStripMenuItem.Text = "Preferences";
            // 
            // cleanUpUIToolStripMenuItem
            // 
            this.cleanUpUIToolStripMenuItem.Name = "cleanUpUIToolStripMenuItem";
            this.cleanUpUIToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.cleanUpUIToolStripMenuItem.Text = "Clean up UI";
            this.cleanUpUIToolStripMenuItem.Click += new System.EventHandler(this.cleanUpUIToolStripMenuItem_Click);
            // 
            // preferencesAutoToolStripMenuItem
            // 
            this.preferencesAutoToolStripMenuItem.Checked = global::BRIDATIA.Properties.Settings.Default.SettingAutoReArrange;
            this.preferencesAutoToolStripMenuItem.Name = "preferencesAutoToolStripMenuItem";
            this.preferencesAutoToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.preferencesAutoToolStripMenuItem.Text = "Auto rearrange";
            this.preferencesAutoToolStripMenuItem.Click += new System.EventHandler(this.ToggleAutoArrange);
            // 
            // automaticallyStartUpgradeToolStripMenuItem
            // 
            this.automaticallyStartUpgradeToolStripMenuItem.Checked = global::BRIDATIA.Properties.Settings.Default.SettingAutomaticallyStartUpgrade;
            this.automaticallyStartUpgradeToolStripMenuItem.Name = "automaticallyStartUpgradeToolStripMenuItem";
            this.automaticallyStartUpgradeToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.automaticallyStartUpgradeToolStripMenuItem.Text = "Automatically start upgrade";
            this.automaticallyStartUpgradeToolStripMenuItem.CheckStateChanged += new System.EventHandler(this.automaticallyStartUpgradeToolStripMenuItem_CheckStateChanged);
            this.automaticallyStartUpgradeToolStripMenuItem.Click += new System.EventHandler(this.automaticallyStartUpgradeToolStripMenuItem_Click);
            // 
            // configurationToolStripMenuItem
            // 
            this.configurationToolStripMenuItem.Name = "configurationToolStripMenuItem";
            this.configurationToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.configurationToolStripMenuItem.Text = "Configuration";
            this.configurationToolStripMenuItem.Click += new System.EventHandler(this.configurationToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpHelpToolStripMenuItem,
            this.toolStripSeparator2,
            this.helpAboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // helpHelpToolStripMenuItem
            // 
            this.helpHelpToolStripMenuItem.Name = "helpHelpToolStripMenuItem";
            this.helpHelpToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.helpHelpToolStripMenuItem.Text = "Help F1";
            this.helpHelpToolStripMenuItem.Click += new System.EventHandler(this.helpPFWUhelpToolStripMenuItem);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(111, 6);
            // 
            // helpAboutToolStripMenuItem
            // 
            this.helpAboutToolStripMenuItem.Name = "helpAboutToolStripMenuItem";
            this.helpAboutToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.helpAboutToolStripMenuItem.Text = "About";
            this.helpAboutToolStripMenuItem.Click += new System.EventHandler(this.aboutPFWUhelpToolStripMenuItem);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.preferencesToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1264, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // modeTabControl
            // 
            this.modeTabControl.Controls.Add(this.usbTabPage);
            this.modeTabControl.Controls.Add(this.uartTabPage);
            this.modeTabControl.Location = new System.Drawing.Point(12, 24);
            this.modeTabControl.Name = "modeTabControl";
            this.modeTabControl.SelectedIndex = 0;
            this.modeTabControl.Size = new System.Drawing.Size(970, 688);
            this.modeTabControl.TabIndex = 1;
            this.modeTabControl.SelectedIndexChanged += new System.EventHandler(this.modeTabControl_SelectedIndexChanged);
            // 
            // usbTabPage
            // 
            this.usbTabPage.BackColor = System.Drawing.SystemColors.Control;
            this.usbTabPage.Location = new System.Drawing.Point(4, 22);
            this.usbTabPage.Name = "usbTabPage";
            this.usbTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.usbTabPage.Size = new System.Drawing.Size(962, 662);
            this.usbTabPage.TabIndex = 0;
            this.usbTabPage.Text = "USB mode";
            // 
            // uartTabPage
            // 
            this.uartTabPage.Location = new System.Drawing.Point(4, 22);
            this.uartTabPage.Name = "uartTabPage";
            this.uartTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.uartTabPage.Size = new System.Drawing.Size(962, 662);
            this.uartTabPage.TabIndex = 1;
            this.uartTabPage.Text = "UART mode";
            // 
            // mainInfoGroupBox
            // 
            this.mainInfoGroupBox.Controls.Add(this.mainInfoRichTextBox);
            this.mainInfoGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mainInfoGroupBox.ForeColor = System.Drawing.Color.RoyalBlue;
            this.mainInfoGroupBox.Location = new System.Drawing.Point(988, 158);
            this.mainInfoGroupBox.Name = "mainInfoGroupBox";
            this.mainInfoGroupBox.Size = new System.Drawing.Size(266, 350);
            this.mainInfoGroupBox.TabIndex = 2;
            this.mainInfoGroupBox.TabStop = false;
            this.mainInfoGroupBox.Text = "Info";
            // 
            // mainInfoRichTextBox
            // 
            this.mainInfoRichTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.mainInfoRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mainInfoRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainInfoRichTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mainInfoRichTextBox.Location = new System.Drawing.Point(3, 18);
            this.mainInfoRichTextBox.Name = "mainInfoRichTextBox";
            this.mainInfoRichTextBox.Size = new System.Drawing.Size(260, 329);
            this.mainInfoRichTextBox.TabIndex = 0;
            this.mainInfoRichTextBox.Text = "";
            // 
            // mainSelectDlGroupBox
            // 
            this.mainSelectDlGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mainSelectDlGroupBox.ForeColor = System.Drawing.Color.RoyalBlue;
            this.mainSelectDlGroupBox.Location = new System.Drawing.Point(988, 38);
            this.mainSelectDlGroupBox.Name = "mainSelectDlGroupBox";
            this.mainSelectDlGroupBox.Size = new System.Drawing.Size(266, 116);
            this.mainSelectDlGroupBox.TabIndex = 3;
            this.mainSelectDlGroupBox.TabStop = false;
            this.mainSelectDlGroupBox.Text = "Select download file";
            // 
            // warningsGroupBox
            // 
            this.warningsGroupBox.Controls.Add(this.warningsRichTextBox);
            this.warningsGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.warningsGroupBox.ForeColor = System.Drawing.Color.RoyalBlue;
            this.warningsGroupBox.Location = new System.Drawing.Point(988, 514);
            this.warningsGroupBox.Name = "warningsGroupBox";
            this.warningsGroupBox.Size = new System.Drawing.Size(266, 198);
            this.warningsGroupBox.TabIndex = 4;
            this.warningsGroupBox.TabStop = false;
            this.warningsGroupBox.Text = "Warnings";
            // 
            // warningsRichTextBox
            // 
            this.warningsRichTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.warningsRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.warningsRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.warningsRichTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.warningsRichTextBox.Location = new System.Drawing.Point(3, 18);
            this.warningsRichTextBox.Name = "warningsRichTextBox";
            this.warningsRichTextBox.Size = new System.Drawing.Size(260, 177);
            this.warningsRichTextBox.TabIndex = 0;
            this.warningsRichTextBox.Text = "";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(1264, 722);
            this.Controls.Add(this.warningsGroupBox);
            this.Controls.Add(this.mainSelectDlGroupBox);
            this.Controls.Add(this.mainInfoGroupBox);
            this.Controls.Add(this.modeTabControl);
            this.Controls.Add(this.menuStrip1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximumSize = new System.Drawing.Size(1280, 760);
            this.MinimumSize = new System.Drawing.Size(1280, 760);
            this.Name = "MainForm";
            this.Text = "Parallel Firmware Update";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResizeEnd += new System.EventHandler(this.MainForm_ResizeEnd);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.modeTabControl.ResumeLayout(false);
            this.mainInfoGroupBox.ResumeLayout(false);
            this.warningsGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components = null;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem fileExitStripMenuItem;
        private ToolStripMenuItem preferencesToolStripMenuItem;
        private ToolStripMenuItem preferencesAutoToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem helpHelpToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem helpAboutToolStripMenuItem;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem cleanUpUIToolStripMenuItem;
        /// <summary>
        /// Tab 0 holds the USB panels and tab 1 the UART slots. SelectedIndexChanged switches the
        /// download menu, the procedure text and the support warnings.
        /// </summary>
        private TabControl modeTabControl;
        private TabPage usbTabPage;
        private TabPage uartTabPage;
        private GroupBox mainInfoGroupBox;
        /// <summary>
        /// Holds both download menus. Controltabs disables it while any device is updating, so the
        /// file cannot change mid-update.
        /// </summary>
        private GroupBox mainSelectDlGroupBox;
        private RichTextBox mainInfoRichTextBox;
        private ToolStripMenuItem configurationToolStripMenuItem;
        private ToolStripMenuItem automaticallyStartUpgradeToolStripMenuItem;
        /// <summary>
        /// Its drop-down is filled at run time by AddModelsToMenu. Controltabs disables it during
        /// updates.
        /// </summary>
        private ToolStripMenuItem modelToolStripMenuItem;
        private GroupBox warningsGroupBox;
        /// <summary>
        /// Written only through DisplayWarningText, which replaces the whole text with the current
        /// warning set.
        /// </summary>
        private RichTextBox warningsRichTextBox;
    }
}
