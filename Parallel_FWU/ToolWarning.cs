/*
 * Keeps on/off flags for a fixed set of tool warnings and joins the texts of those switched on
 * into one message.
 */
using System.Windows;
using System.Windows.Forms;

namespace Parallel_FWU
{
    class ToolWarning
    {
        public enum WarningId : byte
        {
            LOW_RESOLUTION = 0,
            TOO_MANY_HANDSET = 1,
            USB_NOT_SUPPORTED = 2,
            /// <summary>
            /// A count, not a warning: it sizes both arrays, so each id indexes them by its byte
            /// value.
            /// </summary>
            WARNING_MAX
        }

        private bool[] warningStatus = new bool[(byte)WarningId.WARNING_MAX];
        private string[] warningText = new string[(byte)WarningId.WARNING_MAX];

        public ToolWarning()
        {
            // The resolution is read from the primary screen once, here, so the text keeps that
            // size even if the display changes later.
            warningText[(byte)WarningId.LOW_RESOLUTION] = "Your resolution is " + Screen.PrimaryScreen.Bounds.Size.Width + "x" + Screen.PrimaryScreen.Bounds.Size.Height + ". Switching to 1280x800 is recommended to get the best experience.";
            warningText[(byte)WarningId.TOO_MANY_HANDSET] = "More than " + 8 + " handsets are connected. Only " + 8 + " will be shown.";
            warningText[(byte)WarningId.USB_NOT_SUPPORTED] = "Usb mode is not supported on the selected handset. The handset can be updated using the Uart mode instead.";


            for (WarningId warning = WarningId.LOW_RESOLUTION; warning < WarningId.WARNING_MAX; ++warning)
            {
                warningStatus[(byte)warning] = false;
            }
        }

        public void SetWarning(WarningId warning, bool status)
        {
            warningStatus[(byte)warning] = status;
        }

        public string GetWarningText()
        {
            // Starts with a newline and adds each switched-on text plus a blank line in enum
            // order; with none set the result is just a newline.
            string warningMessage = "" + "\n";
            for (WarningId warning = WarningId.LOW_RESOLUTION; warning < WarningId.WARNING_MAX; ++warning)
            {
                if (warningStatus[(byte)warning])
                {
                    warningMessage += warningText[(byte)warning] + "\n" + "\n";
                }
            }
            return warningMessage;
        }
    }
}
