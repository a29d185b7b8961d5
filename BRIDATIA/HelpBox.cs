/*
 * Opens a window, centred on its owner, whose only control is a read-only rich text box filling it
 * with the FWU screen's help, from choosing a model and file to what each panel message means.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BRIDATIA
{
    /// <summary>
    /// The FWU screen's help (Help menu and F1): how to update over USB and UART, and what the
    /// screen's messages mean.
    /// </summary>
    public class HelpBox : Form
    {
        public HelpBox()
        {
            Text = "Help";
            // Only the starting size; the default sizable border lets the user resize the window,
            // and the docked text box follows.
            Size = new Size(560, 460);
            StartPosition = FormStartPosition.CenterParent;
            // The help is one literal with \n breaks, not read from the menus or messages it
            // describes, so renaming a menu item, panel message or file elsewhere leaves this text
            // stale until edited here. ReadOnly still lets the user select and copy it.
            Controls.Add(new RichTextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                Text = "Firmware update\n\n"
                     + "1. Choose the handset model in File > Model.\n"
                     + "2. USB mode: choose a .bin file. Each connected handset gets a panel. Press Start on a panel, "
                     + "or turn on Preferences > Automatically start upgrade to update every handset that differs from the file.\n"
                     + "3. UART mode: choose a .hex file. Each connected dongle gets a slot. Remove the handset from the charger, "
                     + "press Boot mode, place the handset in the charger and press Start.\n\n"
                     + "Messages\n\n"
                     + "Completed: the handset runs the firmware of the file.\n"
                     + "Failed: the handset did not accept the image (for example a CRC error); the panel waits for a new attempt.\n"
                     + "Not Allowed / Incompatible / HW Not Supported: the update-blocking rules refuse this firmware for the handset.\n"
                     + "No FWU DLL: the update-blocking service of the model (FWUService8262DECT.dll) is missing; "
                     + "install it beside the program.\n"
                     + "No response: the handset did not answer while erasing; take it out of the charger and start again.\n\n"
                     + "Preferences > Configuration edits the model, baud rate and target rows used by the UART mode "
                     + "(ModelName.cfg); Restore default brings back DefaultModelName.cfg."
            });
        }
    }
}
