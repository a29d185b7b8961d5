/*
 * Runs parallel firmware updates for handsets over two paths: the USB tab, where each HID device
 * with the selected model's VID and PID gets a PanelDevice in a numbered slot, and the UART tab,
 * where ports reported by a UartManager each get an FL7Slot. The constructor loads the model
 * config file, picks the model saved in settings and builds the USB manager, whose master Hid
 * lists devices already present and then reports attach and removal events. File choices flow from
 * the two SelectDownloadMenu controls into each panel's FwuComm or each slot's FileName.
 * Controltabs locks out the other mode, the file box and the model menu while any device is
 * mid-update. Changing model tears down and rebuilds the USB side, because VID and PID are read
 * whenever a Hid is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using WFF_Handset_FWU_Lib;
using Microsoft.Win32;
using Parallel_FWU.Support;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Common;
using UartFwuLib;

namespace Parallel_FWU
{
    /// <summary>
    /// Main form class
    /// </summary>
    public partial class MainForm : Form
    {
        //---------------Global Constants------------------------------------------------
        // ------- These constants contains information of the product ----------------
        ushort SERIAL_FWU_VID = 0x0D9A;
        ushort SERIAL_FWU_PID = 0x00A3;
        #region consts

        // ------ These constants are for screen format information -------
        public static ConfigManager Config = new ConfigManager();
        /// <summary>
        /// Top-left corner of the first panel or slot inside either tab page; both layout methods
        /// add column and row offsets to it.
        /// </summary>
        private const int ORIGIN_X_COORD = 7;
        private const int ORIGIN_Y_COORD = 50;
        /// <summary>
        /// Both RedrawPanels and RedrawSlot step by these amounts, so a panel in zero-based column
        /// 2, row 1 sits at (7 + 2*240, 50 + 1*200) = (487, 250).
        /// </summary>
        private const int HORIZONTAL_SPACING = 240;         // Spacing betwen HID panels
        private const int VERTICAL_SPACING = 200;           // Spacing betwen HID panels
        /// <summary>
        /// DeviceAddedCallback refuses a new slot number beyond this count unless it can reuse a
        /// gap left by a removed port.
        /// </summary>
        private const int MAX_NUMBER_OF_UARTS = 8;
        /// <summary>
        /// Index into Config.HandsetList of the model chosen in the Model menu; the info texts,
        /// CheckUsbSupport and the UART slot names all read it.
        /// </summary>
        public static int SelectedHandsetIndex = 0;

        #endregion


        //-------------- Global variables --------------------------------------------
        private Boolean autoArrange = Properties.Settings.Default.SettingAutoReArrange; // load the Default state of re-arrange panels
        /// <summary>
        /// Base point for all layout; both redraw methods read it and never change it.
        /// </summary>
        private Point Origin = new Point(ORIGIN_X_COORD, ORIGIN_Y_COORD);
        private Point locationOfLastHidPanel = new Point(ORIGIN_X_COORD, ORIGIN_Y_COORD);
        /// <summary>
        /// Full path of the last selected hex file; each FL7Slot created afterwards starts with it.
        /// </summary>
        private string hexFile;
        private string logMainId = "Main thread \t\t\t"; // used for log writer
        /// <summary>
        /// Raised for every listed or attached device that has a serial number, even one later
        /// refused for lack of a slot, and lowered on removal but never below zero.
        /// </summary>
        private uint numberOfHandsets = 0;
        /// <summary>
        /// Counts UART ports seen, including one refused at the limit, so that the unconditional
        /// decrement on removal keeps it matched to the ports still plugged in.
        /// </summary>
        private ushort numberOfUarts = 0;
        private Hid masterHid = null;                   // Used to detect all HIDs and create others Hid classes
        private LogWriter writer = null;                // Log file writer
        /// <summary>
        /// UART slots keyed by port name; the values are FL7Slot controls stored as object, and
        /// additions and removals take lock(this).
        /// </summary>
        private Dictionary<string, object> connectedDevices = new Dictionary<string, object>();
        /// <summary>
        /// USB panels keyed by device serial number; RemoveUsbManager sets it to null and
        /// AddUsbManager creates a new one, so it must not be used between those two calls.
        /// </summary>
        private Dictionary<string, PanelDevice> ListOfConnectedDevices = null;

        /// <summary>
        /// Holds the on or off state of each warning; after each change, DisplayWarningText shows
        /// its combined text.
        /// </summary>
        private ToolWarning warnings = new ToolWarning();

        /// <summary>
        /// Each list only ever holds the single menu added in the constructor, which the rest of
        /// the form reaches through First() or [0].
        /// </summary>
        private List<SelectDownloadMenu> usbDownloadList;
        private List<SelectDownloadMenu> uartDownloadList;

        private SelectDownloadMenu usbSelectDownloadMenu1;
        private SelectDownloadMenu uartSelectDownloadMenu1;
        /// <summary>
        /// Hands out USB slot numbers; the number a panel gets becomes its HidPanelId, which fixes
        /// its grid position when auto arrange is off and must be given back with FreeSlot when the
        /// panel goes.
        /// </summary>
        private SlotManager slotManager;

        // for Uart
        UartFwuLib.UartManager uartManager;

        /// <summary>
        /// Picks the field FindHidInList compares: the serial number, or the device path, which
        /// removal events use.
        /// </summary>
        enum searchUsing : byte
        {
            SerialNumber = 0,
            DevicePath
        }

        /// <summary>
        /// First command-line argument. When it contains ".bin", every listed device auto-upgrades
        /// with that file, and any handset reaching completed or failed ends the application.
        /// </summary>
        private string AutoUpdateFilePath = "";
        /// <summary>
        /// One entry per config line, holding that line's fields after quotes are removed; each new
        /// FL7Slot gets the whole list.
        /// </summary>
        List<string[]> modelNameArray = null;

        /// <summary>
        /// Per-user model list under the roaming application data folder; RestoreDefaults rebuilds
        /// it from the default file beside it.
        /// </summary>
        string cfgFileName;
        string defaultCfgFileName;
        
        #region MainForm()
        /// <summary>
        /// Main form constructor
        /// </summary>
        public MainForm(string AutoUpdateFile)
        {
            // An empty argument leaves the path empty, which turns the auto-update behaviour off.
            if (AutoUpdateFile != "")
            {
                AutoUpdateFilePath = AutoUpdateFile;
            }

            cfgFileName = Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData)
                + @"\UnifiedSupportTool\ModelName.cfg";

            defaultCfgFileName = Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData)
                + @"\UnifiedSupportTool\DefaultModelName.cfg";

            // Must run before the download menus are added, because mainSelectDlGroupBox and the
            // menu items only exist afterwards.
            InitializeComponent();

            slotManager = new SlotManager();

            this.MaximizeBox = false;

            // Capacity 9 only reserves room; just one entry is ever added to each list.
            usbDownloadList = new List<SelectDownloadMenu>(9);
            uartDownloadList = new List<SelectDownloadMenu>(9);
            
            // The USB menu only accepts binary files and the UART menu hex files; which one is
            // visible follows the selected tab.
            usbSelectDownloadMenu1 = new SelectDownloadMenu(SelectDownloadMenu.FileType.BIN_FILE);
            uartSelectDownloadMenu1 = new SelectDownloadMenu(SelectDownloadMenu.FileType.HEX_FILE);

            // KeyPreview lets F1 reach MainForm_KeyDown even when a child control has focus.
            this.KeyPreview = true;
            // KeyPreview, set above, lets this handler see F1 before the focused child control
            // does.
            this.KeyDown += new KeyEventHandler(MainForm_KeyDown);
            // Both menus share the same position in the group box, so they overlap and only one
            // may be shown at a time.
            usbSelectDownloadMenu1.DeviceName = "Binary file";
            usbSelectDownloadMenu1.Index = 0;
            usbSelectDownloadMenu1.Location = new System.Drawing.Point(3, 21);
            usbSelectDownloadMenu1.Name = "usbSelectDownloadMenu1";
            usbSelectDownloadMenu1.Size = new System.Drawing.Size(260, 46);
            usbSelectDownloadMenu1.TabIndex = 2;
            this.mainSelectDlGroupBox.Controls.Add(this.usbSelectDownloadMenu1);

            uartSelectDownloadMenu1.DeviceName = "Hex file";
            uartSelectDownloadMenu1.Index = 0;
            uartSelectDownloadMenu1.Location = new System.Drawing.Point(3, 21);
            uartSelectDownloadMenu1.Name = "uartSelectDownloadMenu1";
            uartSelectDownloadMenu1.Size = new System.Drawing.Size(260, 46);
            uartSelectDownloadMenu1.TabIndex = 2;
            this.mainSelectDlGroupBox.Controls.Add(this.uartSelectDownloadMenu1);
          
            usbDownloadList.Add(usbSelectDownloadMenu1);
            uartDownloadList.Add(uartSelectDownloadMenu1);

            // Both menus start disabled and hidden; the USB one is turned on below once the
            // configuration is known.
            foreach (SelectDownloadMenu selectDownloadMenuUart in uartDownloadList)
            {
                selectDownloadMenuUart.Enabled = false;
                selectDownloadMenuUart.Hide();

            }
            foreach (SelectDownloadMenu selectDownloadMenuUsb in usbDownloadList)
            {
                selectDownloadMenuUsb.Enabled = false;
                selectDownloadMenuUsb.Hide();

            }

            // A missing config file is rebuilt from the default file, which also loads
            // modelNameArray.
            if (File.Exists(cfgFileName) == false)
            {
                RestoreDefaults();
            }
            else
            {
                // An empty file is also rebuilt from the default, then read again on the next
                // line.
                if (new FileInfo(cfgFileName).Length == 0)
                {
                    RestoreDefaults();
                }

                // The boolean result is ignored; a malformed line has already ended the process
                // inside ReadCfgFile.
                ReadCfgFile(out modelNameArray, cfgFileName);
            }

            // IDs are stored as hex text, so "1A2B" becomes 6699; this throws if the handset list
            // is empty or the text is not valid hex, and these first-handset values stand if no
            // saved model matches later.
            SERIAL_FWU_VID = Convert.ToUInt16(Config.HandsetList[0].UsbConfig.Vid, 16);
            SERIAL_FWU_PID = Convert.ToUInt16(Config.HandsetList[0].UsbConfig.Pid, 16);
            SelectedHandsetIndex = 0;

            AddModelsToMenu();

            // enable Usb item only
            usbDownloadList.First().Enabled = true;
            // The USB mode tab is selected at start, so only the USB file menu is shown.
            usbDownloadList.First().Show();

            // Choosing a binary file pushes it to idle panels; clearing it rebuilds the whole USB
            // side.
            usbDownloadList.First().newBinFileEvent += NewBinFileCallback;
            usbDownloadList.First().clearBinFileEvent += ClearBinFileCallback;

            // The UART menu only reports new files; its current selection is also read directly in
            // DeviceSelectedCallback.
            uartDownloadList.First().newHexFileEvent += NewHexFileCallback;

            // Shared log writer; the constructor's first log line comes after the config and menus
            // are in place.
            writer = LogWriter.Instance;
            writer.WriteToLog(logMainId + "Main form initialized");
  
            //Init Uart
            uartManager = new UartFwuLib.UartManager(0x10c4, 0xea60);
            // Port events may be raised off the UI thread, which is why both handlers check
            // InvokeRequired and share lock(this) with Controltabs.
            uartManager.deviceAddedEvent += new UartFwuLib.UartManager.deviceAddedEventsHandler(DeviceAddedCallback);
            uartManager.deviceRemovedEvent += new UartFwuLib.UartManager.deviceRemovedEventsHandler(DeviceRemovedCallback);

            // Switches to the model saved in settings; if names repeat, the last match wins, and
            // with no match index 0 stays.
            for(int i = 0;  i < Config.HandsetList.Count; i++)
            {
                if(Config.HandsetList[i].Name == Properties.Settings.Default.SettingSelectedModel)
                {
                    SelectedHandsetIndex = i;
                    SERIAL_FWU_VID = Convert.ToUInt16(Config.HandsetList[i].UsbConfig.Vid, 16);
                    SERIAL_FWU_PID = Convert.ToUInt16(Config.HandsetList[i].UsbConfig.Pid, 16);
                }
            }

            

            // Besides its result, this call sets or clears the USB warning and enables or disables
            // the USB file menu.
            if (CheckUsbSupport())
            {
                DisplayUsbUpdateProcedureText();
            }
            else
            {
                ClearUsbUpdateProcedureText();
            }
            // Must come after the model loop above, because the master Hid and every device Hid
            // take the VID and PID current at creation.
            AddUsbManager();
            
            // Re-checks the screen width whenever display settings change, not only at load.
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);


        }
        #endregion

        #region HideHidPanel()
        /// <summary>
        /// Hides the panel of the specified HID
        /// </summary>
        /// <param name="hidPanel"></param>
        private void HideHidPanel(PanelDevice hidPanel)
        {
            hidPanel.Hide();
        }
        #endregion

        #region ShowHidPanel()
        private void ShowHidPanel(PanelDevice hidPanel)
        {
            hidPanel.Show();
        }
        #endregion

        #region RedrawPanels()
        /// <summary>
        /// Redraw exising panels in main window
        /// </summary>
        private void RedrawPanels()
        {
            // Row and column start at zero here; RedrawSlot counts from one instead.
            Int32 row = 0;
            Int32 col = 0;
            Point location;

            // Auto arrange packs visible panels tightly in id order, so gaps left by removed
            // handsets close up; otherwise each panel keeps the fixed cell given by its id.
            if (autoArrange == true)
            {
                // Sort panels by id
                List<PanelDevice> sortedHidPanelList =
                    ListOfConnectedDevices.Values.OrderBy(o => o.HidPanelId).ToList();
                // Draw panels in order
                foreach (PanelDevice hidPanel in sortedHidPanelList)
                {
                    if (hidPanel.Visible == true) 
                    {
                        location = new Point();
                        // Columns advance only for visible panels, so a hidden one takes no space
                        // in this mode.
                        location.X = Origin.X + (col * HORIZONTAL_SPACING);
                        //if object bound out of the area, start a new row at the origin X
                        if ((location.X + hidPanel.Width) > (this.usbTabPage.ClientRectangle.Width - 7))
                        {
                            // Wrapping happens when the right edge passes the tab width minus 7;
                            // with the 962-pixel page and a 200-pixel panel, column 3 at x=727
                            // still fits (927) but column 4 at x=967 moves to the next row.
                            location.X = Origin.X;
                            row++;
                            col = 0;
                        }
                        location.Y = Origin.Y + (row * VERTICAL_SPACING);
                        hidPanel.Location = location;
                     
                        // The column counter grows after placing, so a wrapped panel takes column
                        // 0 and the next one column 1.
                        col++;
                        // Adding also puts back panels that a reconnect made visible again.
                        this.usbTabPage.Controls.Add(hidPanel);
                        hidPanel.Show();
                    }
                } // foreach
            } // if(autoArrange == True)
            else
            {
                // Dictionary order does not matter here, because each panel's position depends
                // only on its own id.
                foreach (PanelDevice hidPanel in ListOfConnectedDevices.Values)
                {
                    if (hidPanel.Visible == true) // do not display overtaken IDs (ie. unplugged HIDs)
                    {
                        // Four cells per row for ids counted from 1: id 6 gives row 1, column 1,
                        // so the panel goes to (247, 250).
                        row = ((hidPanel.HidPanelId - 1) / 4);
                        col = ((hidPanel.HidPanelId - 1)% 4);
                        
                        location = new Point();
                        location.X = Origin.X + (col * HORIZONTAL_SPACING);
                        location.Y = Origin.Y + (row * VERTICAL_SPACING);
                        hidPanel.Location = location;
                        this.usbTabPage.Controls.Add(hidPanel);
                        hidPanel.Show();
                    }
                }
            }
        }
        #endregion


        #region cleanUpUI()
        /// <summary>
        /// Cleans the UI of old panels
        /// </summary>
        private void CleanUpUi()
        {
            // Remove inactive HIDs // Overtaken HID no more visible
            for (int HidNo = (ListOfConnectedDevices.Count - 1); HidNo >= 0; HidNo--)
            {
                // check if device is still connected or has not started the update process; a
                // hidden panel is one taken off the USB tab (Visible is false for all of them
                // while the UART tab shows)
                if ((usbTabPage.Controls.Contains(ListOfConnectedDevices.Values.ElementAt(HidNo)) == false)
                     || (ListOfConnectedDevices.Values.ElementAt(HidNo).State == HandsetStateType.HANDSET_UPDATE_FAILED)
                     || (ListOfConnectedDevices.Values.ElementAt(HidNo).State == HandsetStateType.HANDSET_UPDATE_COMPLETED))
                {
                    // Idle state is set before the handle is closed and the worker stopped, so the
                    // panel ends in a clean state.
                    ListOfConnectedDevices.Values.ElementAt(HidNo).State = HandsetStateType.HANDSET_WAITING;
                    // release its handles and worker, even while the handset is still plugged in
                    ListOfConnectedDevices.Values.ElementAt(HidNo).FwuComm.LocalHid.CloseHidHandle();
                    // The slot is freed below so a newly attached handset can reuse this panel's
                    // position.
                    ListOfConnectedDevices.Values.ElementAt(HidNo).StopUiBackgroundWorker();
                    // device is not connected - remove it from list ofconnected devices
                    slotManager.FreeSlot((ToolConfig.BRIDATIASlotNmbType)ListOfConnectedDevices.Values.ElementAt(HidNo).HidPanelId);
                    // Hide panel
                    ListOfConnectedDevices.Values.ElementAt(HidNo).Hide();
                    // Remove panel from main window
                    usbTabPage.Controls.Remove(ListOfConnectedDevices.Values.ElementAt(HidNo));
                    // Remove HID from list of connected devices
                    ListOfConnectedDevices.Remove(ListOfConnectedDevices.Keys.ElementAt(HidNo));
                }
            }
            // Redraw panels on screen
            RedrawPanels();
        }
        #endregion

        #region closeBRIDATIAHandle()
        /// <summary>
        /// Close the selected device
        /// </summary>
        public void CloseHid(PanelDevice hidPanel)
        {
            // Only frees the slot, hides the panel and drops it from the tab and the dictionary;
            // callers close the HID handles and stop timers and workers beforehand.
            hidPanel.State = HandsetStateType.HANDSET_WAITING;
            slotManager.FreeSlot((ToolConfig.BRIDATIASlotNmbType)hidPanel.HidPanelId);
            hidPanel.Hide();
            usbTabPage.Controls.Remove(hidPanel);    // Remove panel from main window
            // Remove HID from list of connected HIDs
            ListOfConnectedDevices.Remove(hidPanel.FwuComm.LocalHid.DeviceInformation.serialNumber);
        }
        #endregion

        #region reArrangePanels()
        /// <summary>
        /// change arrangement of HID panels
        /// </summary>
        /// <param name="connecting"></param>
        private void RearrangeHidPanels(Boolean connecting)
        {
            locationOfLastHidPanel = Origin;
            RedrawPanels();
        }
        #endregion

        #region AddHidToListBRIDATIA()
        /// <summary>
        /// Adds HID object to Hid list
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="hid"></param>
        /// <returns></returns>
        private PanelDevice AddHidToList(Hid hid, ToolConfig.BRIDATIASlotNmbType slot)
        {
            // Devices without a serial number cannot be keyed, so no panel is made and null is
            // returned; both callers check for missing serials before getting here.
            if (hid.DeviceInformation.serialNumber == null)
            {
                writer.WriteToLog("ERROR: Device with unknown serial number");
                return null;
            }
            PanelDevice hidPanel = new PanelDevice(hid);
            // Each panel's completion event runs Controltabs, so the mode lock is reviewed
            // whenever any handset finishes.
            hidPanel.updateCompletedEvent += Controltabs;
            hidPanel.stateChangedEvent += new PanelDevice.stateChangedEventsHandler(StateChangedCallback);

            // A second device with an existing serial replaces the stored panel; the earlier panel
            // leaves the dictionary but is not removed from the tab here.
            if (!ListOfConnectedDevices.ContainsKey(hid.DeviceInformation.serialNumber))
            {
                ListOfConnectedDevices.Add(hid.DeviceInformation.serialNumber, hidPanel);
            }
            else
            {
                ListOfConnectedDevices[hid.DeviceInformation.serialNumber] = hidPanel;
            }

            // The slot number is cast to byte and becomes the panel's id, used for layout and for
            // returning the slot to slotManager.
            hidPanel.HidPanelId = (byte)slot;
            
            return hidPanel;
        }
        #endregion

        #region searchHidList()
        /// <summary>
        /// Linear scan that returns the last match and logs an error when more than one panel
        /// matches, since duplicates would make the result ambiguous.
        /// </summary>
        private PanelDevice FindHidInList(string value, searchUsing searchMethod)
        {
            PanelDevice foundDevice = null;
            int matchCount = 0;
            if (searchMethod == searchUsing.SerialNumber)
            {
                foreach (var device in ListOfConnectedDevices.Values)
                {
                    if (device.FwuComm.LocalHid.DeviceInformation.serialNumber == value)
                    {
                        matchCount++;
                        foundDevice = device;
                    }
                }
                if (matchCount > 1)
                {
                    writer.WriteToLog("ERROR: " + matchCount.ToString() + " device same serial number are connected");
                }
            }
            else
            {
                foreach (var device in ListOfConnectedDevices.Values)
                {
                    if (device.FwuComm.LocalHid.DeviceInformation.devicePathName == value)
                    {
                        matchCount++;
                        foundDevice = device;
                    }
                }
                if (matchCount > 1)
                {
                    writer.WriteToLog("ERROR: " + matchCount.ToString() + " device same device path are connected");
                }
            }
            return foundDevice;
        }
        #endregion

        #region IsHidInList()
        /// <summary>
        /// Search for an exsisting HID in list of known HIDs
        /// </summary>
        /// <param name="value"></param>
        /// <param name="searchMethod"></param>
        /// <returns></returns>
        private bool IsHidInList(string value, searchUsing searchMethod)
        {
            // Runs the same scan as FindHidInList, so callers that follow up with FindHidInList
            // scan the list twice.
            if (FindHidInList(value, searchMethod) != null)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region ListConnectedHids()
        /// <summary>
        /// Finds all HIDs with speciffied VID and PID
        /// and creates  new instances of Hid class for all HIDs found
        /// and creates panels accordingly to each HID
        /// </summary>
        /// <returns></returns>
        private int ListConnectedHids()
        {
            // Enumeration comes through the master Hid, which only detects devices; each one found
            // gets its own Hid below.
            List<WFF_GenericHID_Communication_Library.WFF_GenericHID_Communication_Library.deviceInformationStructure> localListOfHidDevices;
            localListOfHidDevices = masterHid.listHidDevices();
            foreach (var info in localListOfHidDevices)
            {
                // A device without a serial number cannot be keyed, so the user is told and the
                // device is skipped.
                if (info.serialNumber == null || info.serialNumber == string.Empty)
                {
                    writer.WriteToLog("ERROR: Device with undefined serial number");
                    MessageBox.Show("Handset is ignored because of undefined serial number");
                    continue;
                }
                // Counted before the slot check, so a device refused for lack of a slot still
                // raises the count.
                numberOfHandsets++;
                ToolConfig.BRIDATIASlotNmbType slot = slotManager.GetSlot();
                // Either value means no free slot; the warning is shown and the devices still to
                // be listed are left out.
                if ((slot == ToolConfig.BRIDATIASlotNmbType.BRIDATIA_SLOT_NOT_SET) || (slot == ToolConfig.BRIDATIASlotNmbType.BRIDATIA_SLOT_MAX))
                {
                    warnings.SetWarning(ToolWarning.WarningId.TOO_MANY_HANDSET, true);
                    DisplayWarningText(warnings.GetWarningText());
                    break;
                }
                else
                {
                    // The device gets its own Hid with the current IDs, takes the enumerated
                    // device information and opens its read and write handles before its panel
                    // exists.
                    Hid hid = new Hid(SERIAL_FWU_VID, SERIAL_FWU_PID);
                    hid.DeviceInformation = info;
                    hid.OpenReadAndWriteHandles();
                    PanelDevice foundHidPanel = AddHidToList(hid, slot);
                    // The menu setting is applied first, and an auto-update .bin path then forces
                    // it on and reloads that file into the USB menu for each device listed.
                    foundHidPanel.AutoUpgrade = automaticallyStartUpgradeToolStripMenuItem.Checked;
                    if (AutoUpdateFilePath.Contains(@".bin"))
                    {
                        foundHidPanel.AutoUpgrade = true;
                        usbSelectDownloadMenu1.Settings.SelectedFile = new FileInfo(AutoUpdateFilePath);
                        usbSelectDownloadMenu1.ReadFile(AutoUpdateFilePath);

                    }

                    // The shared file buffer and settings are handed over only once a file has
                    // been read; otherwise the panel starts without firmware data.
                    if (usbSelectDownloadMenu1.Settings != null && usbSelectDownloadMenu1.FwFileBuffer != null && usbSelectDownloadMenu1.Settings.memoryStream != null)
                    {
                        foundHidPanel.FwuComm.LocalFwFileBuffer = usbSelectDownloadMenu1.FwFileBuffer;
                        foundHidPanel.FwuComm.LocalSettings = usbSelectDownloadMenu1.Settings;
                    }
                    // The UI worker starts only after the panel has its handles and any file data.
                    foundHidPanel.StartUiBackgroundWorker();
                    writer.WriteToLog(logMainId + foundHidPanel.HidPanelName + " connected");
                }
            }
            // Returns the size of the whole dictionary, not the number just added.
            RedrawPanels();
            return ListOfConnectedDevices.Count;
        }
        #endregion

        /// <summary>
        /// Only detaches the panel from the screen and redraws; the dictionary entry and slot are
        /// not touched here.
        /// </summary>
        private void RemoveHidFromList(PanelDevice hidPanel)
        {
            hidPanel.Hide();
            usbTabPage.Controls.Remove(hidPanel);
            RedrawPanels();
        }

        #region ClearHIDsConnectedBRIDATIA()
        /// <summary>
        /// Clear the list of connected HIDs
        /// </summary>
        private void ClearHidList()
        {
            // Frees slots and detaches panels but leaves every entry in the dictionary.
            foreach (var hidPanelDevice in ListOfConnectedDevices.Values)
            {
                slotManager.FreeSlot((ToolConfig.BRIDATIASlotNmbType)hidPanelDevice.HidPanelId);
                RemoveHidFromList(hidPanelDevice);
            }
        }
        #endregion

        // *****************************************************************
        #region WinEventProc()
        /// <summary>
        /// Callback function from the HID library, triggers
        /// an event when USB devices are connected or removed
        /// </summary>
        /// <param name="code"></param>
        private void UsbEventHandlerCallback(Object o, WFF_GenericHID_Communication_Library.WFF_GenericHID_Communication_Library.deviceInformationStructure info )
        {
                // Attached
                if (info.deviceAttached == true)
                {
                    // Every attach event raises the count, even for a reconnect or a refused
                    // device.
                    numberOfHandsets++;
                    PanelDevice lastUpdatedHidPanel;
                    // check if HID exists in list of HIDs
                    if (info.serialNumber != null && ListOfConnectedDevices.ContainsKey(info.serialNumber))
                    {
                        //HID already in list (reconnected device) just selct HID
                        // find panel corresponding to connected HID and add it to the main window
                        lastUpdatedHidPanel = ListOfConnectedDevices[info.serialNumber];
                        // A known serial means the same handset came back: the old panel, its slot
                        // and its state are reused rather than creating a new one.
                        lastUpdatedHidPanel.Show();
                        RedrawPanels();
                        // Apply current settings in main window
                        lastUpdatedHidPanel.AutoUpgrade = automaticallyStartUpgradeToolStripMenuItem.Checked;
                        // While the handset is applying, the forced-start button is left as the
                        // update set it.
                        if (lastUpdatedHidPanel.State != HandsetStateType.HANDSET_APPLYING)
                            lastUpdatedHidPanel.EnableForcedStartButton(!automaticallyStartUpgradeToolStripMenuItem.Checked);
                        lastUpdatedHidPanel.PanelStatusFinal1.Hide();
                        // Open communication
                        lastUpdatedHidPanel.FwuComm.LocalHid.DeviceInformation = info;
                        // The reconnected device may have a new path, so its new information is
                        // stored before the handles are opened again.
                        lastUpdatedHidPanel.FwuComm.LocalHid.OpenReadAndWriteHandles();
                        // The current file is handed over again in case it changed while the
                        // handset was unplugged.
                        if (usbSelectDownloadMenu1.Settings.memoryStream != null)
                        {
                            lastUpdatedHidPanel.FwuComm.LocalFwFileBuffer = usbSelectDownloadMenu1.FwFileBuffer;
                            lastUpdatedHidPanel.FwuComm.LocalSettings = usbSelectDownloadMenu1.Settings;
                        }
                        lastUpdatedHidPanel.StartUiBackgroundWorker();
                        writer.WriteToLog(logMainId + lastUpdatedHidPanel.HidPanelName + " reconnected");
                    }
                    else
                    {
                        // Checked only on the new-device path; a null serial never reaches this
                        // branch's dictionary lookup above.
                        if (info.serialNumber == null || info.serialNumber == string.Empty)
                        {
                            writer.WriteToLog("ERROR: Device with undefined serial number");
                            MessageBox.Show("Handset is ignored because of undefined serial number");
                            return;
                        }

                        // Unlike ListConnectedHids there is no loop to stop, so a refused device
                        // just gets the warning and no panel.
                        ToolConfig.BRIDATIASlotNmbType slot = slotManager.GetSlot();
                        if ((slot == ToolConfig.BRIDATIASlotNmbType.BRIDATIA_SLOT_NOT_SET) || (slot == ToolConfig.BRIDATIASlotNmbType.BRIDATIA_SLOT_MAX))
                        {
                            warnings.SetWarning(ToolWarning.WarningId.TOO_MANY_HANDSET, true);
                            DisplayWarningText(warnings.GetWarningText());
                        }
                        else
                        {
                            //HID not in list (new hid) add it to list and create a HID panel
                            Hid hid = new Hid(SERIAL_FWU_VID, SERIAL_FWU_PID);
                            hid.DeviceInformation = info;
                            hid.OpenReadAndWriteHandles();
                            // The panel is created and placed before settings are applied, so
                            // RedrawPanels sees it in the dictionary.
                            lastUpdatedHidPanel = AddHidToList(hid, slot);

                            RedrawPanels();
                            // Apply current settings in main window
                            lastUpdatedHidPanel.AutoUpgrade = automaticallyStartUpgradeToolStripMenuItem.Checked;
                            lastUpdatedHidPanel.EnableForcedStartButton(!automaticallyStartUpgradeToolStripMenuItem.Checked);

                            lastUpdatedHidPanel.PanelStatusFinal1.Hide();

                            if (usbSelectDownloadMenu1.Settings.memoryStream != null)
                            {
                                lastUpdatedHidPanel.FwuComm.LocalFwFileBuffer = usbSelectDownloadMenu1.FwFileBuffer;
                                lastUpdatedHidPanel.FwuComm.LocalSettings = usbSelectDownloadMenu1.Settings;
                            }
                            lastUpdatedHidPanel.StartUiBackgroundWorker();
                            writer.WriteToLog(logMainId + lastUpdatedHidPanel.HidPanelName + " connected");
                        }
                    }
                }
                else // handset removed
                {
                    // The count never drops below zero, so it cannot wrap around from zero.
                    if (numberOfHandsets > 0)
                        numberOfHandsets--;
                    // Once the count falls below 9, the too-many warning is cleared; after 9
                    // attaches, one removal leaves 8 and clears it.
                    if (numberOfHandsets < 9)
                    {
                        warnings.SetWarning(ToolWarning.WarningId.TOO_MANY_HANDSET, false);
                        DisplayWarningText(warnings.GetWarningText());
                    }
                    // Removal is matched by device path; a removed device that no panel knows is
                    // only logged through the count change.
                    if (IsHidInList(info.devicePathName, searchUsing.DevicePath))
                    {
                        PanelDevice lastUpdatedHidPanel = FindHidInList(info.devicePathName, searchUsing.DevicePath);
                        // Stop updating UI

                        lastUpdatedHidPanel.FwuComm.TimerFwuPostLoader.Stop();
                        // Timers, handles and the UI worker are stopped for every removed handset,
                        // whether or not an update is running.
                        lastUpdatedHidPanel.FwuComm.TimerInfoCommunication.Stop();
                        lastUpdatedHidPanel.FwuComm.TimerEstimateTime.Stop();
                        lastUpdatedHidPanel.FwuComm.LocalHid.CloseReadHandle();
                        lastUpdatedHidPanel.FwuComm.LocalHid.CloseWriteHandle();
                        lastUpdatedHidPanel.FwuComm.LocalHid.CloseHidHandle();

                        lastUpdatedHidPanel.StopUiBackgroundWorker();

                        // A handset unplugged mid-update keeps its panel, its slot and its
                        // dictionary entry, so plugging it back in takes the reconnect path above.
                        if (lastUpdatedHidPanel.UpdateInProgress == false)
                        {
                            // reset state if user want to see error message later
                            if (lastUpdatedHidPanel.State == HandsetStateType.HANDSET_UPDATE_FAILED)
                            {
                                // Resetting the failed state lets the panel start clean if the
                                // same handset is attached again.
                                lastUpdatedHidPanel.State = HandsetStateType.HANDSET_WAITING;
                            }
                            // Stop any background workers
                            lastUpdatedHidPanel.FwuComm.StopTimers();
                            // Close device
                            CloseHid(lastUpdatedHidPanel);
                            // Remove HID from associated panel
                            RemoveHidFromList(lastUpdatedHidPanel);
                        }
                        // Logged in both cases, including when the panel is kept because an update
                        // was in progress.
                        writer.WriteToLog(logMainId + lastUpdatedHidPanel.HidPanelName + " disconnected");

                    }
                }
        }
        #endregion

        // *****************************************************************

        #region NewBinFileCallback()
        private void ClearBinFileCallback(Object sender)
        {
            // Clearing the file rebuilds the USB side: every panel is torn down and devices are
            // listed again with no file attached.
            RemoveUsbManager();
            AddUsbManager();
        }
        /// <summary>
        /// Refreshes the info text and warning, then gives a newly loaded file to every handset
        /// that is not updating.
        /// </summary>
        private void NewBinFileCallback(Object sender)
        {
            SelectDownloadMenu sdm = (SelectDownloadMenu)sender;

            if (CheckUsbSupport())
            {
                DisplayUsbUpdateProcedureText();
            }
            else
            {
                ClearUsbUpdateProcedureText();
            }

            // Panels that are updating keep the file they started with; only idle panels get the
            // new buffer and settings.
            if (usbSelectDownloadMenu1.Settings.memoryStream != null)
            {
                foreach (PanelDevice lastUpdatedHidPanel in ListOfConnectedDevices.Values)
                {
                    if (lastUpdatedHidPanel.UpdateInProgress == false)
                    {
                        lastUpdatedHidPanel.PanelStatusFinal1.Hide();
                        lastUpdatedHidPanel.FwuComm.LocalFwFileBuffer = usbSelectDownloadMenu1.FwFileBuffer;
                        lastUpdatedHidPanel.FwuComm.LocalSettings = usbSelectDownloadMenu1.Settings;
                        // Each idle panel is reset to waiting and asked for its device information
                        // again with the new file in place.
                        lastUpdatedHidPanel.State = HandsetStateType.HANDSET_WAITING;
                        lastUpdatedHidPanel.FwuComm.RequestSerialFwuInfo();

                    }
                }
            }
        }
        #endregion

        #region NewHexFileCallback()
        private void NewHexFileCallback(Object sender)
        {
            SelectDownloadMenu sdm = (SelectDownloadMenu)sender;

            // Stored so that ports attached later also start with this file.
            hexFile = sdm.Settings.SelectedFile.FullName;
            DisplayUartUpdateProcedureText();


            // Update file for all device
            foreach (var device in connectedDevices.Values)
            {
                FL7Slot slot = (FL7Slot)device;
                slot.DeviceName = Config.HandsetList[SelectedHandsetIndex].Name;
                slot.FileName = hexFile;
            }
        }
        #endregion

        // *****************************************************************

        // *****************************************************************
        #region DeviceAddCallback()
        /// <summary>
        /// uart device add callback
        /// </summary>
        private void DeviceAddedCallback(object sender, string port)
        {
            // Shares the lock with Controltabs and DeviceRemovedCallback so the slot dictionary is
            // not changed while another thread walks it.
            lock (this)
            {
                // Every slot gets the config rows, the current model and the last selected hex
                // file from the start.
                FL7Slot control = new FL7Slot(port, modelNameArray);
                control.deviceSelectedEvent += DeviceSelectedCallback;
                control.updateCompletedEvent += Controltabs;
                control.Model = Config.HandsetList[SelectedHandsetIndex].Name;
                control.FileName = hexFile;

                // fillhole stays true until a free number at or below the highest label in use is
                // found; isDuplicate stays true when no slot carries slotIndex.
                bool fillhole = true;
                bool isDuplicate = true;
                int slotIndex = 1;
                int max = 0;

                foreach (FL7Slot a in connectedDevices.Values)
                {
                    // Labels are always written from integers in this method, so parsing them back
                    // is safe here; with no slots, max stays 0 and the search below is skipped.
                    if(int.Parse( a.SlotNumberLabel ) > max)
                    {
                        max = int.Parse(a.SlotNumberLabel);
                    }
                }

                // Looks for the lowest unused number up to max: labels {1, 3} give slot "2", and
                // reusing a gap skips the limit check below.
                while (slotIndex <= max) //Find slot
                {

                    foreach (FL7Slot a in connectedDevices.Values)
                    {
                        isDuplicate = true;
                        if ( slotIndex.ToString().Equals ( a.SlotNumberLabel ) ) //if duplicat the break
                        {
                            isDuplicate = false;
                            break;
                        }
                    }

                    if (isDuplicate == true) //if there no duplicat we success
                    {
                        control.SlotNumberLabel = slotIndex.ToString();
                        fillhole = false;
                        numberOfUarts++;
                        break;
                    }

                    slotIndex++;
                }

                // With no gap the new slot goes after the others: with labels {1, 2} and a count
                // of 2, the count becomes 3 and the label "3".
                if (fillhole == true)
                {
                    // At the limit the port is counted but gets no slot, so the rejected port's
                    // later removal, which decrements the count, keeps it matched.
                    if (numberOfUarts >= MAX_NUMBER_OF_UARTS )
                    {
                        numberOfUarts++;
                        warnings.SetWarning(ToolWarning.WarningId.TOO_MANY_HANDSET, true);
                        DisplayWarningText(warnings.GetWarningText());
                        return;
                    }

                    numberOfUarts++;
                    control.SlotNumberLabel = numberOfUarts.ToString();
                }

                // The slot joins the dictionary before layout, so RedrawSlot places it along with
                // the others.
                connectedDevices.Add(port, control);

                // Layout must run on the UI thread. BeginInvoke does not wait for it, because the UI
                // thread may itself be waiting for the lock in Controltabs; it takes the lock there.
                if (this.InvokeRequired)
                {
                    // The queued redraw takes the same lock, so it cannot run while another add or
                    // removal is changing the dictionary.
                    this.BeginInvoke((MethodInvoker)(() => { lock (this) { RedrawSlot(); } })); 
                }
                else
                {
                    RedrawSlot();
                }
                
            } // End Lock
        }
        /// <summary>
        /// uart device remove callback
        /// </summary>
        private void DeviceRemovedCallback(object sender, string port)
        {
            // Lowered for every removed port, including one refused at the limit, which
            // DeviceAddedCallback counted too.
            numberOfUarts--;
            // The too-many warning clears as soon as the count is back at or under the limit of 8.
            if (numberOfUarts <= MAX_NUMBER_OF_UARTS)
            {
                warnings.SetWarning(ToolWarning.WarningId.TOO_MANY_HANDSET, false);
                DisplayWarningText(warnings.GetWarningText());
            }
            if (connectedDevices.ContainsKey(port))
            {
                // Invoke waits for the UI thread; the control is removed before the dictionary
                // entry, which needs the lock.
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)(() => uartTabPage.Controls.Remove((UserControl)connectedDevices[port])));
                }
                else
                {
                    uartTabPage.Controls.Remove((UserControl)connectedDevices[port]);
                }
                lock (this)
                {
                    connectedDevices.Remove(port);
                }
            }
        }
        /// <summary>
        /// Runs when a slot raises its selected event and gives it the UART menu's current file;
        /// with no file chosen, the slot keeps the file it had.
        /// </summary>
        private void DeviceSelectedCallback(object sender, int index)
        {
            FL7Slot control = (FL7Slot)sender;

            if (uartDownloadList[0].Settings == null)
            {
                return;
            }

            if (uartDownloadList[0].Settings.SelectedFile == null)
            {
                return;
            }

            if (uartDownloadList[0].Settings.SelectedFile.FullName == null)
            {
                return;
            }


            control.FileName = uartDownloadList[0].Settings.SelectedFile.FullName;
        }
        #endregion

        /// <summary>
        /// Lays out UART slots in dictionary order, not by slot number, and wraps them into rows
        /// across the UART tab.
        /// </summary>
        private void RedrawSlot()
        {
            // Both counters start at 1, so the first slot sits at Origin.
            int row = 1;
            int col = 1;
            
            foreach (var devices in connectedDevices.Values)
            {
                // Stored values are FL7Slot instances, which this method uses only as UserControl
                // for position and visibility.
                UserControl control = (UserControl)devices;

                // Skip hidden slots in uart mode
                if ((modeTabControl.SelectedIndex == 1) && (control.Visible == false))
                {
                    // With auto arrange off, a hidden slot still takes up its column, so the slots
                    // after it keep their positions.
                    if (autoArrange == false)
                    {
                        // keep the position of the hidden slot free
                        col++;
                    }
                    continue;
                }

                Point location = new Point();
                location.X = Origin.X + ((col - 1) * HORIZONTAL_SPACING);
                // The wrap margin is 25 pixels here against 7 on the USB tab: with the 962-pixel
                // page and a 200-pixel slot, column 4 at x=727 ends at 927 and fits, column 5 at
                // x=967 wraps.
                if (location.X + control.Width > uartTabPage.ClientRectangle.Width - 25)
                {
                    location.X = Origin.X;
                    row++;
                    col = 1;
                }
                location.Y = Origin.Y + ((row - 1) * VERTICAL_SPACING);
                control.Location = location;

                // After a wrap, col is reset to 1 and then incremented, so the next slot takes
                // column 2 of the new row.
                col++;
                uartTabPage.Controls.Add(control);
                control.Show();
            }
        }


        #region Menus
        // **********************************
        private void cleanUpUIToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
        {
            CleanUpUi();
        }

        /// <summary>
        /// Function to handle the File->Exit menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exitPFWUfileToolStripMenuItem(object sender, EventArgs e)
        {
            // Closing the main form runs MainForm_FormClosing, which exits the whole application.
            Close();
        }

        /// <summary>
        /// Function to open help information menu box  /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void helpPFWUhelpToolStripMenuItem(object sender, EventArgs e)
        {
            // A new non-modal help window opens on each click, so several can be open at once.
            HelpBox helpBox = new HelpBox();
            helpBox.Show();
        }

        /// <summary>
        /// Function to open About information menu box  ///
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void aboutPFWUhelpToolStripMenuItem(object sender, EventArgs e)
        {
            AboutBox aboutBox = new AboutBox();
            aboutBox.Show();
        }

        /// <summary>
        /// Function to Toggle between Manual and Auto arrangement of HID panels
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleAutoArrange(object sender, EventArgs e)
        {
            // The menu item does not toggle itself, so this handler flips the check state and the
            // field, then saves the new value to settings.
            string logText = logMainId + "Auto arrange changed to ";

            if (preferencesAutoToolStripMenuItem.Checked == true)
            {
                writer.WriteToLog(logText + "OFF");
                this.preferencesAutoToolStripMenuItem.CheckState = CheckState.Unchecked;
                autoArrange = false;
            }
            else
            {
                writer.WriteToLog(logText + "ON");
                this.preferencesAutoToolStripMenuItem.CheckState = CheckState.Checked;
                autoArrange = true;
            }
            // Layout is not redrawn here; the new mode takes effect at the next RedrawPanels or
            // RedrawSlot call.
            Properties.Settings.Default.SettingAutoReArrange = preferencesAutoToolStripMenuItem.Checked;
            Properties.Settings.Default.Save();

        }
        #endregion

        /// <summary>
        /// Called when the main windows is resized.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e)
        {
        }

        private void MainForm_ResizeEnd(object sender, EventArgs e)
        {
        }

        
        public void OnApplicationExit(object sender, EventArgs e)
        {
            writer.WriteToLog(logMainId + "User exited the application");
        }

        /// <summary>
        /// Handle key down event from the main form.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // open help box if F1 is pressed
            if (e.KeyCode == Keys.F1)
            {
                // Reached even with a child control focused because the constructor set
                // KeyPreview.
                HelpBox helpBox = new HelpBox();
                helpBox.Show();
            }
        }

        #region InfoBoxText
        /// <summary>
        /// Every += on this property reads the whole RichTextBox text and writes it back, so each
        /// procedure method rebuilds the box line by line.
        /// </summary>
        public string InfoBoxText
        {
            private set
            {
                mainInfoRichTextBox.Text = value;
            }
            get
            {
                return mainInfoRichTextBox.Text;
            }
        }
        #endregion

        private void modeTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // CheckUsbSupport runs for both tabs, so it always refreshes the USB warning and the
            // USB menu's Enabled state first.
            bool isUsbSupport = CheckUsbSupport();
            FL7Slot slot;

            switch (modeTabControl.SelectedIndex)
            {
                case 0:
                    // Only the file menu that matches the selected mode stays enabled and visible.
                    uartDownloadList.First().Enabled = false;//for selectDownloadMenu
                    uartDownloadList.First().Hide();         //for selectDownloadMenu
                    usbDownloadList.First().Enabled = true;  //for selectDownloadMenu
                    usbDownloadList.First().Show();          //for selectDownloadMenu

                    if (isUsbSupport)
                    {
                        DisplayUsbUpdateProcedureText();
                    }
                    else
                    {
                        ClearUsbUpdateProcedureText();
                    }
                    break;

                case 1:
                    usbDownloadList.First().Enabled = false;      //for selectDownloadMenu
                    usbDownloadList.First().Hide();               //for selectDownloadMenu
                    uartDownloadList.First().Enabled = true;      //for selectDownloadMenu
                    uartDownloadList.First().Show();              //for selectDownloadMenu

                    // UART slots take the current model name, and the USB warning is cleared
                    // because it does not apply in this mode.
                    DisplayUartUpdateProcedureText();

                    foreach (var device in connectedDevices.Values)// update device name
                    {
                        slot = (FL7Slot)device;
                        slot.DeviceName = Config.HandsetList[SelectedHandsetIndex].Name;
                    }

                    warnings.SetWarning(ToolWarning.WarningId.USB_NOT_SUPPORTED, false);
                    DisplayWarningText(warnings.GetWarningText());
                    break;
            }

            // A tab that Controltabs disabled can still be selected, so this message replaces the
            // procedure text just written.
            if (modeTabControl.SelectedTab.Enabled == false)
            {
                InfoBoxText = @"Can not change mode while updates are in progress. Please waiting for the remaining handsets to finish the update.";
            }
        }
        
        private void DisplayUartUpdateProcedureText()
        {
            // A char plus string.Empty is the string "\n", so the box starts with a blank line
            // before the model name.
            this.InfoBoxText = '\n' + string.Empty;

            InfoBoxText += "Selected model: " + Config.HandsetList[SelectedHandsetIndex].Name + '\n';

            InfoBoxText += '\n' + string.Empty;
            InfoBoxText += "Uart update procedure:" + '\n' + string.Empty;
            InfoBoxText += '\n' + string.Empty;
            InfoBoxText += "1. Select handset model in the file menu" + '\n' + string.Empty;
            InfoBoxText += "2. Power down handset and disconnect from usb" + '\n' + string.Empty;
            InfoBoxText += "    power supply" + '\n' + string.Empty;
            InfoBoxText += "3. Select hex file" + '\n' + string.Empty;
            InfoBoxText += "4. Connect handset to PC via USB-to-Jack dongle" + '\n' + string.Empty;
            InfoBoxText += "For type A dongle (3BN67339AA):" + '\n' + string.Empty;
            InfoBoxText += "  5A. Press and hold button on dongle" + '\n' + string.Empty;
            InfoBoxText += "  5B. Press and hold On/Off button on handset" + '\n' + string.Empty;
            InfoBoxText += "  5C. Release button on dongle" + '\n' + string.Empty;
            InfoBoxText += "  5D. Press boot mode in tool" + '\n' + string.Empty;
            InfoBoxText += "  5E. Release button on handset" + '\n' + string.Empty;
            InfoBoxText += "For type B dongle (3BN67339AB):" + '\n' + string.Empty;
            InfoBoxText += "  5A. Press boot mode" + '\n' + string.Empty;
            InfoBoxText += "  5B. Insert handset in charger" + '\n' + string.Empty;
            InfoBoxText += "  5C. Press the start button" + '\n' + string.Empty;
            InfoBoxText += "6. After update complete, unconnect handet and power on" + '\n' + string.Empty;
        }

        /// <summary>
        /// Rebuilds the USB instructions from scratch, with the current model name at the top.
        /// </summary>
        private void DisplayUsbUpdateProcedureText()
        {
            this.InfoBoxText = '\n' + string.Empty;

            InfoBoxText += "Selected model: " + Config.HandsetList[SelectedHandsetIndex].Name + '\n';

            InfoBoxText += '\n' + string.Empty;
            InfoBoxText += "Usb update procedure:" + '\n' + string.Empty;
            InfoBoxText += '\n' + string.Empty;
            InfoBoxText += "1. Select handset model in the file menu" + '\n' + string.Empty;
            InfoBoxText += "2. Select file" + '\n' + string.Empty;
            InfoBoxText += "3. Connect handset to usb power supply" + '\n' + string.Empty;
            InfoBoxText += '\n' + string.Empty;
            InfoBoxText += '\n' + string.Empty;

            InfoBoxText += "If the handset does not respond, then please refer to the FAQ in the Help menu.";
        }

        /// <summary>
        /// Leaves only the leading newline, so the info box looks empty for models without USB
        /// support.
        /// </summary>
        private void ClearUsbUpdateProcedureText()
        {
            this.InfoBoxText = '\n' + string.Empty;
        }

        /// <summary>
        /// Invoke waits for the UI thread, so the warnings box shows the new text before a
        /// worker-thread caller goes on.
        /// </summary>
        private void DisplayWarningText(string warningText)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => {
                    warningsRichTextBox.Clear();
                    warningsRichTextBox.Text += warningText;
                    warningsRichTextBox.Text += '\n' + string.Empty;
                }));
                return;
            }

            warningsRichTextBox.Clear();
            warningsRichTextBox.Text += warningText;
            warningsRichTextBox.Text += '\n' + string.Empty;
        }

        #region *** Support ***

        private void CheckResolution()
        {
            // The form's minimum and maximum width are both 1280, so narrower primary screens get
            // the warning.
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

        private void configurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new ConfigurationForm().Show();
        }

        #region file
        /// <summary>
        /// Reads one row per line: it counts quotes, strips them and counts commas, and needs 2
        /// quotes per field and at least 2 fields; "A","B","C" passes with 6 quotes and 2 commas.
        /// </summary>
        private bool ReadCfgFile(out List<string[]> dataArray, string fileName)
        {
            int repeatLength = 0;

            dataArray = new List<string[]>();

            try {
                string line;
                int lineCount = 0;

                StreamReader sr = new StreamReader(fileName);

                while ((line = sr.ReadLine()) != null)
                {
                    int quotationMarkCount = 0;
                    int searchFrom = 0;

                    lineCount++;

                    while ((searchFrom = line.IndexOf('"', searchFrom)) != -1)
                    {
                        quotationMarkCount++;
                        searchFrom++;
                    }

                    // Fields are split at commas only and not trimmed, so "A", "B" passes (4
                    // quotes, 1 comma) and gives "A" and " B".
                    line = line.Replace("\"",string.Empty);

                    int commaCount = 0;
                    searchFrom = 0;

                    while ((searchFrom = line.IndexOf(',', searchFrom)) != -1)
                    {
                        commaCount++;
                        searchFrom++;
                    }

                    // A single quoted field has 2 quotes and fails the minimum of 3; a malformed
                    // line shows its line number and ends the whole process with exit code 1.
                    if(quotationMarkCount != (2* (1+ commaCount)) || quotationMarkCount < 3)
                    {
                        MessageBox.Show("CFG format NOT correct in line " + lineCount.ToString() + "\nFormat: \"Model Name\",\"COM Port\", \"Flash Type\" !");
                        Environment.Exit(1);
                    }

                    dataArray.Add(line.Split(','));
                    repeatLength++;
                }

                sr.Close();
                return true;
            }
            catch(Exception ex)
            {
                // Other read failures, such as a missing file, only show a message; dataArray
                // keeps whatever rows were read before the failure.
                MessageBox.Show("Read CFG file exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes exactly five quoted, comma-separated fields per row; extra fields are dropped,
        /// and a row with fewer than five throws, which the catch turns into a message and a false
        /// result.
        /// </summary>
        private bool WriteCfgFile(List<string[]> dataArray, string fileName)
        {

            try
            {
                StreamWriter sw = new StreamWriter(fileName);
                for (int j = 0; j < dataArray.Count; j++)
                {
                    string line = '"' + dataArray[j][0] + "\","
                                  + "\"" + dataArray[j][1] + "\","
                                  + "\"" + dataArray[j][2] + "\","
                                  + "\"" + dataArray[j][3] + "\","
                                  + "\"" + dataArray[j][4] + "\"";
                    sw.WriteLine(line);
                }
                sw.Close();
                return true;
            }

            catch (Exception ex)
            {
                MessageBox.Show("Read CFG file exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies the default file into the user file, rewriting every row in the five-field form,
        /// then reloads modelNameArray from the copy.
        /// </summary>
        void RestoreDefaults()
        {
            List<string[]> dataArray;
            ReadCfgFile(out dataArray, defaultCfgFileName);
            WriteCfgFile(dataArray, cfgFileName);
            ReadCfgFile(out modelNameArray, cfgFileName);
        }
        #endregion

        
        private void EnableControl(Control ctrl, bool enable)
        {
            // BeginInvoke does not wait, so Controltabs can call this while holding lock(this)
            // without blocking on a UI thread that may be waiting for that lock.
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)(() => { ctrl.Enabled = enable; }));
                return;
            }
            ctrl.Enabled = enable;
        }

        private void EnableMenu(ToolStripItem item, bool enable)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)(() => { item.Enabled = enable; }));
                return;
            }
            item.Enabled = enable;
        }

        #endregion

        private void automaticallyStartUpgradeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item does not toggle itself; setting Checked here raises CheckStateChanged,
            // which pushes the new value to every panel.
            automaticallyStartUpgradeToolStripMenuItem.Checked = !automaticallyStartUpgradeToolStripMenuItem.Checked;
            Properties.Settings.Default.SettingAutomaticallyStartUpgrade = automaticallyStartUpgradeToolStripMenuItem.Checked;
            Properties.Settings.Default.Save();
        }

        private void automaticallyStartUpgradeToolStripMenuItem_CheckStateChanged(object sender, EventArgs e)
        {
            // Every panel gets the new auto-upgrade value; the forced-start button is only touched
            // for panels that are idle or finished.
            foreach (PanelDevice hidPanel in ListOfConnectedDevices.Values)
            {
                hidPanel.AutoUpgrade = automaticallyStartUpgradeToolStripMenuItem.Checked;
                switch (hidPanel.State)
                {
                    case HandsetStateType.HANDSET_WAITING:
                    case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                    case HandsetStateType.HANDSET_UPDATE_FAILED:
                        hidPanel.EnableForcedStartButton(!automaticallyStartUpgradeToolStripMenuItem.Checked);
                        // In auto-update mode, toggling the setting while any handset has finished
                        // also ends the application.
                        if (AutoUpdateFilePath != "")
                        {
                            if (hidPanel.State == HandsetStateType.HANDSET_UPDATE_COMPLETED || hidPanel.State == HandsetStateType.HANDSET_UPDATE_FAILED)
                            {
                                Application.Exit();
                            }
                        }
                        break;


                }
            }
        }
        
        /// <summary>
        /// Erasing, transferring and applying need no action; once a handset is idle or finished,
        /// the forced-start button is shown only when auto upgrade is off.
        /// </summary>
        private void StateChangedCallback(object sender, HandsetStateType state)
        {
            switch (state)
            {
                case HandsetStateType.HANDSET_ERASING:
                case HandsetStateType.HANDSET_TRANSFERING:
                case HandsetStateType.HANDSET_APPLYING:
                    break;

                case HandsetStateType.HANDSET_WAITING:
                case HandsetStateType.HANDSET_UPDATE_COMPLETED:
                case HandsetStateType.HANDSET_UPDATE_FAILED:
                    ((PanelDevice)sender).EnableForcedStartButton(!automaticallyStartUpgradeToolStripMenuItem.Checked);

                    // With an auto-update file, the first handset to complete or fail ends the
                    // application, whatever the other handsets are doing.
                    if (AutoUpdateFilePath != "")
                    {
                        if (state == HandsetStateType.HANDSET_UPDATE_COMPLETED || state == HandsetStateType.HANDSET_UPDATE_FAILED)
                        {
                            Application.Exit();
                        }
                    }
                    break;

                default:
                    break;
            }
        }
        
        public void Controltabs(object sender)
        {
            // Shares lock(this) with the UART add and remove callbacks; USB panels are checked
            // first, so an active USB update decides before any UART slot is looked at.
            lock (this)
            {

                // Any USB panel erasing, transferring or applying locks the UART tab, the file box
                // and the model menu, then returns without enabling anything.
                foreach (PanelDevice hidPanel in ListOfConnectedDevices.Values)
                {
                    switch (hidPanel.State)
                    {
                        case HandsetStateType.HANDSET_ERASING:
                        case HandsetStateType.HANDSET_TRANSFERING:
                        case HandsetStateType.HANDSET_APPLYING:
                            EnableControl(uartTabPage, false);
                            EnableControl(mainSelectDlGroupBox, false);
                            EnableMenu(modelToolStripMenuItem, false);
                            return;

                        default: break;
                    }

                }

                // Any UART slot in progress or in HEX_SUCCESS locks the USB tab and stops USB
                // device notifications, so no USB attach events arrive during a UART update.
                foreach (FL7Slot device in connectedDevices.Values)              
                {
                    switch (device.State)
                    {
                        case (FL7Slot.HandsetStateType.HEX_PROGRESS_HANDSET):
                        case (FL7Slot.HandsetStateType.HEX_PROGRESS_DONGLE):
                        case (FL7Slot.HandsetStateType.HEX_SUCCESS):
                            EnableControl(usbTabPage, false);
                            EnableControl(mainSelectDlGroupBox, false);
                            EnableMenu(modelToolStripMenuItem, false);
                            if (this.InvokeRequired)
                            {
                                this.BeginInvoke((MethodInvoker)(() => { masterHid.unregisterForDeviceNotifications(masterHid.DeviceInformation.deviceNotificationHandle); }));
                            }
                            else
                            {
                                masterHid.unregisterForDeviceNotifications(masterHid.DeviceInformation.deviceNotificationHandle);
                            }
                            return;
                        default: break;
                    }
                }

                // No device is busy, so everything is enabled again and USB notifications are
                // renewed.
                EnableControl(usbTabPage, true);
                EnableControl(uartTabPage, true);
                EnableControl(mainSelectDlGroupBox, true);
                EnableMenu(modelToolStripMenuItem, true);
                // Both queued calls run on the UI thread in the order posted, so unregistering
                // always comes before registering again.
                if (this.InvokeRequired)
                {
                    // hide hid
                    this.BeginInvoke((MethodInvoker)(() => { masterHid.unregisterForDeviceNotifications(masterHid.DeviceInformation.deviceNotificationHandle); }));
                    // show hid
                    this.BeginInvoke((MethodInvoker)(() => { masterHid.registerForDeviceNotifications(masterHid.Handle); }));
                }
                else
                {
                    // hide hid
                    masterHid.unregisterForDeviceNotifications(masterHid.DeviceInformation.deviceNotificationHandle);
                    // show hid
                    masterHid.registerForDeviceNotifications(masterHid.Handle);
                }
                
            } // End Lock
        }

        private void HsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Tied to each model item that AddModelsToMenu creates; sender is the clicked item.
            ToolStripMenuItem menu = sender as ToolStripMenuItem;

            int newHandsetIndex = -1;

            bool isUsbSupport = false;

            // The USB side is torn down first, while the master Hid still belongs to the old
            // model.
            RemoveUsbManager();

            // Only one model item stays checked: the one that was clicked.
            foreach (ToolStripMenuItem hsMenu in this.modelToolStripMenuItem.DropDownItems)
            {
                hsMenu.Checked = false;
            }
            menu.Checked = true;

            // The item's position in the Model menu is used as the handset index, which works
            // because AddModelsToMenu adds one item per handset in list order.
            if (menu != null)
            {
                ToolStripDropDownItem dropDownMenu = menu.OwnerItem as ToolStripDropDownItem;
                newHandsetIndex = dropDownMenu.DropDownItems.IndexOf(menu);
            }

            // New IDs are parsed as hex before the USB side is rebuilt, so the new master Hid and
            // device Hids use them.
            SERIAL_FWU_VID = Convert.ToUInt16(Config.HandsetList[newHandsetIndex].UsbConfig.Vid, 16);
            SERIAL_FWU_PID = Convert.ToUInt16(Config.HandsetList[newHandsetIndex].UsbConfig.Pid, 16);
            SelectedHandsetIndex = newHandsetIndex;

            FL7Slot slot;

            // Connected UART slots take the new model name straight away.
            foreach (var device in connectedDevices.Values)// update device name
            {
                slot = (FL7Slot)device;
                slot.Model = Config.HandsetList[SelectedHandsetIndex].Name;
            }

            // Saved by name, so the constructor and AddModelsToMenu can select this model at the
            // next start.
            Properties.Settings.Default.SettingSelectedModel = Config.HandsetList[SelectedHandsetIndex].Name;
            Properties.Settings.Default.Save();


            // Refreshes the USB warning and menu state for the new model before the procedure text
            // is chosen.
            isUsbSupport = CheckUsbSupport();

            switch (modeTabControl.SelectedIndex)
            {
                case 0:
                    if (isUsbSupport)
                    {
                        DisplayUsbUpdateProcedureText();
                    }
                    else
                    {
                        ClearUsbUpdateProcedureText();
                    }
                    break;

                case 1:
                    DisplayUartUpdateProcedureText();

                    foreach (var device in connectedDevices.Values)// update device name
                    {
                        slot = (FL7Slot)device;
                        slot.DeviceName = Config.HandsetList[SelectedHandsetIndex].Name;
                    }
                    break;
            }
            // File choices are cleared for both modes, so a file picked for the previous model is
            // never used for the new one.
            usbDownloadList.First().ClearFileSelection();
            uartDownloadList.First().ClearFileSelection();

            // Slots lose their file name, so each needs a new file before it can update.
            foreach (var device in connectedDevices.Values)// update device name
            {
                slot = (FL7Slot)device;
                slot.DeviceName = Config.HandsetList[SelectedHandsetIndex].Name;
                slot.FileName = null;
            }

            // Rebuilding lists and watches only devices with the new model's IDs.
            AddUsbManager();
        }

        private void AddModelsToMenu()
        {
            // One item per handset in list order; the saved model is checked, and with no match
            // the first item is, matching the default index 0.
            bool match = false;
            for (int i = 0; i < Config.HandsetList.Count; i++)
            {
                ToolStripMenuItem hsMramenu = new ToolStripMenuItem(Config.HandsetList[i].Name);
                hsMramenu.Click += new System.EventHandler(HsToolStripMenuItem_Click);
                this.modelToolStripMenuItem.DropDownItems.Add(hsMramenu);

                if(Config.HandsetList[i].Name == Properties.Settings.Default.SettingSelectedModel)
                {
                    hsMramenu.Checked = true;
                    match = true;
                }
            }
            if (!match)
            {
                ((ToolStripMenuItem)this.modelToolStripMenuItem.DropDownItems[0]).Checked = true;
            }
        }

        private void RemoveUsbManager()
        {
            
            {
                // Walking backwards keeps ElementAt valid while CloseHid removes the current
                // entry.
                for (int HidIndex = ListOfConnectedDevices.Count - 1; HidIndex >= 0; HidIndex--)
                {
                    // Every panel is stopped the same way as on removal, including ones in the
                    // middle of an update.
                    PanelDevice lastUpdatedHidPanel = ListOfConnectedDevices.Values.ElementAt(HidIndex);
                    // Stop updating UI
                    lastUpdatedHidPanel.FwuComm.TimerFwuPostLoader.Stop();
                    // Timers stop before the handles close, then the UI worker stops.
                    lastUpdatedHidPanel.FwuComm.TimerInfoCommunication.Stop();
                    lastUpdatedHidPanel.FwuComm.TimerEstimateTime.Stop();
                    lastUpdatedHidPanel.FwuComm.LocalHid.CloseReadHandle();
                    lastUpdatedHidPanel.FwuComm.LocalHid.CloseWriteHandle();
                    lastUpdatedHidPanel.FwuComm.LocalHid.CloseHidHandle();

                    lastUpdatedHidPanel.StopUiBackgroundWorker();

                    lastUpdatedHidPanel.FwuComm.StopTimers();
                    // Close device
                    CloseHid(lastUpdatedHidPanel);
                    // Remove HID from associated panel
                    RemoveHidFromList(lastUpdatedHidPanel);
                }
            }
            // Left null until AddUsbManager runs; every caller of this method calls AddUsbManager
            // afterwards.
            ListOfConnectedDevices.Clear();
            ListOfConnectedDevices = null;
            // The handler is detached and notifications unregistered before the master Hid is
            // dropped, so no event reaches a dictionary that is now null.
            masterHid.usbEvent -= UsbEventHandlerCallback;
            masterHid.unregisterForDeviceNotifications(masterHid.DeviceInformation.deviceNotificationHandle);
            masterHid = null;
        }

        private void AddUsbManager()
        {
            // A fresh dictionary must exist before ListConnectedHids fills it and before attach
            // events arrive.
            ListOfConnectedDevices = new Dictionary<string, PanelDevice>();
            // Create a "master" HID that will never by used for communication, to register for HID events
            masterHid = new Hid(SERIAL_FWU_VID, SERIAL_FWU_PID);
            // Registers for device notifications, then subscribes; devices already present come
            // from the listing below, later ones from events.
            masterHid.registerForDeviceNotifications(masterHid.Handle);
            masterHid.Name = "Master";
            masterHid.usbEvent += UsbEventHandlerCallback;
            // The returned count is not used.
            ListConnectedHids();
        }
        /// <summary>
        /// Runs once after the form loads; display setting changes run the same check again.
        /// </summary>
        public void MainForm_Load(object sender, EventArgs e)
        {
            CheckResolution();
        }

        private void SystemEvents_DisplaySettingsChanged(Object sender, EventArgs e)
        {
            CheckResolution();
        }

        /// <summary>
        /// A fixed list of eight model names has no USB support: the warning is set, the USB file
        /// menu disabled and false returned; any other name is supported. Names must match exactly.
        /// </summary>
        private bool CheckUsbSupport()
        {
            bool isUsbSupport = false;

            switch (Config.HandsetList[ SelectedHandsetIndex ].Name)
            {
                case "G266":
                case "G355":
                case "G955":
                case "I755":
                case "I755x":
                case "M166":
                case "8212DECT":
                case "8232DECT":
                    warnings.SetWarning(ToolWarning.WarningId.USB_NOT_SUPPORTED, true);
                    
                    usbSelectDownloadMenu1.Enabled = false;
                    isUsbSupport = false;
                    break;
                default:
                    warnings.SetWarning(ToolWarning.WarningId.USB_NOT_SUPPORTED, false);
                    
                    usbSelectDownloadMenu1.Enabled = true;
                    isUsbSupport = true;
                    break;
            }

            // The warnings box is refreshed on every call, whichever branch ran.
            DisplayWarningText(warnings.GetWarningText());
            return isUsbSupport;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Application.Exit closes every open form, so any help, about or configuration windows
            // close with the main window.
            Application.Exit();
            
        }
    }
}
