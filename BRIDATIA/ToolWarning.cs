/*
 * Keeps a fixed set of warning messages, each with an on/off flag, and joins the active ones into
 * one string. The constructor builds every message once; SetWarning toggles a flag by enum value,
 * and GetWarningText reads the flags in enum order.
 */
using System.Windows.Forms;

namespace BRIDATIA
{
    internal class ToolWarning
    {
        /// <summary>
        /// WARNING_MAX is not a warning but sizes both arrays and bounds both loops, so new
        /// warnings belong before it.
        /// </summary>
        public enum WarningId : byte
        {
            LOW_RESOLUTION,
            TOO_MANY_HANDSET,
            USB_NOT_SUPPORTED,
            UART_NOT_SUPPORTED,
            RELEASE_LABEL_INVALID,
            WARNING_MAX
        }
        private bool[] warningStatus;
        private string[] warningText;

        public ToolWarning()
        {
            warningStatus = new bool[(int)WarningId.WARNING_MAX];
            warningText = new string[(int)WarningId.WARNING_MAX];

            // The resolution is read once at construction, so a later display change leaves this
            // text stale.
            warningText[(int)WarningId.LOW_RESOLUTION] = "Your resolution is " + Screen.PrimaryScreen.Bounds.Size.Width.ToString() + "x" + Screen.PrimaryScreen.Bounds.Size.Height.ToString() + ". Switching to 1280x800 is recommended to get the best experience.";
            warningText[(int)WarningId.TOO_MANY_HANDSET] = "More than " + ToolConfig.MAX_HANDSETS_CONNECTED.ToString() + " handsets are connected."
                                                           + " Only " + ToolConfig.MAX_HANDSETS_CONNECTED.ToString() + " will be shown.";
            warningText[(int)WarningId.USB_NOT_SUPPORTED] = "Usb mode is not supported on the selected handset."
                                                             + " The handset can be updated using the Uart mode instead.";
            warningText[(int)WarningId.UART_NOT_SUPPORTED] = "Uart mode is not supported on the selected handset."
                                                             + " The handset can be updated using the Usb mode instead.";
            warningText[(int)WarningId.RELEASE_LABEL_INVALID] = "Release label of selected file invalid for handset. Auto start disabled.";

            // Every flag starts off, so nothing shows until SetWarning turns one on.
            for (WarningId w = WarningId.LOW_RESOLUTION; w < WarningId.WARNING_MAX; w++)
            {
                warningStatus[(int)w] = false;
            }
        }

        public void SetWarning(WarningId warning, bool status)
        {
            warningStatus[(int)warning] = status;
        }

        public string GetWarningText()
        {
            // With no flag set the result is just "\n"; with LOW_RESOLUTION and UART_NOT_SUPPORTED
            // set, both texts follow in enum order, each ending in a blank line.
            string ret = "\n";
            for (WarningId w = WarningId.LOW_RESOLUTION; w < WarningId.WARNING_MAX; w++)
            {
                if (warningStatus[(int)w])
                {
                    ret = ret + warningText[(int)w] + "\n\n";
                }
            }
            return ret;
        }
    }
}
